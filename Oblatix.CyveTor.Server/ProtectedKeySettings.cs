/*
 * Holds settings for a named key (name, password, iteration count, mode flags, an RSA provider and
 * a cached derived key and IV) and converts them to and from XML. The derived key and IV are
 * computed lazily: their getters call bwf.wyy(this) only when the cached array is null. Changing
 * Password or Iterations clears both caches, so the next read recomputes them. Changing Password
 * also replaces the RSA provider with a new bwk.xam() result. ReadXml assigns fields directly from
 * child elements, while WriteXml reads DerivedKey and DerivedIv through their getters and so may
 * trigger derivation before writing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

internal class ProtectedKeySettings
  {
    private string keyName;

    private string password;

    private int iterations;

    private bool isEnabled;

    private bwn mode;

    private bool useLargeKey;

    private RSACryptoServiceProvider rsa;

    private byte[] derivedKey;

    private byte[] derivedIv;

    public string Name
    {
      get
      {
        return keyName;
      }
      set
      {
        keyName = value;
      }
    }

    public string Password
    {
      get
      {
        return password;
      }
      set
      {
        // Setting the same password leaves the caches and the RSA provider untouched; any other
        // value, null included, resets all three.
        bool num =value!=password;
        if (num)
        {
          password = value;
          derivedKey = null;
          rsa = bwk.xam();
          derivedIv = null;
        }
      }
    }

    public int Iterations
    {
      get
      {
        return iterations;
      }
      set
      {
        // Both bounds are inclusive: a value equal to ceu.ywt(7) or ceu.ywt(8) is accepted, and
        // anything outside throws before any state changes.
        bool num =value < ceu.ywt(7) || value > ceu.ywt(8);
        if (num)
        {
          throw new ArgumentOutOfRangeException(cer.ywn(12802), cer.ywn(12848));
        }
        // Only a real change clears the derived values, so reassigning the current count keeps the
        // cached key and IV.
        bool num2 = value!=iterations;
        if (num2)
        {
          derivedIv = null;
          derivedKey = null;
          iterations = value;
        }
      }
    }

    public bwn Mode
    {
      get
      {
        return mode;
      }
      set
      {
        mode = value;
      }
    }

    public bool IsEnabled
    {
      get
      {
        return isEnabled;
      }
      set
      {
        isEnabled = value;
      }
    }

    public bool UseLargeKey
    {
      get
      {
        return useLargeKey;
      }
      set
      {
        useLargeKey = value;
      }
    }

    public int KeySize
    {
      get
      {
        bool largeKey =useLargeKey;
        bool num = largeKey;
        bool num2 = num;
        int result;
        if (!num2)
        {
          // KeySize has no backing field; it is picked from two constants according to UseLargeKey
          // on every read.
          result = ceu.ywt(9);
        }
        else
        {
          result = ceu.ywt(10);
        }
        return result;
      }
    }

    internal RSACryptoServiceProvider Rsa
    {
      get
      {
        return rsa;
      }
    }

    internal byte[] DerivedKey
    {
      get
      {
        // When the cache is empty, bwf.wyy(this) is called and the field is returned afterwards,
        // so the result is still null if that call did not set it.
        bool num = derivedKey==null;
        bool num2 = num;
        bool num3 = num2;
        if (num3)
        {
          bwf.wyy(this);
        }
        return derivedKey;
      }
      set
      {
        derivedKey = value;
      }
    }

    internal byte[] DerivedIv
    {
      get
      {
        bool num = derivedIv==null;
        bool num2 = num;
        bool num3 = num2;
        if (num3)
        {
          bwf.wyy(this);
        }
        return derivedIv;
      }
      set
      {
        derivedIv = value;
      }
    }

    public virtual void FromXmlString(string xml)
    {
      // The string is parsed as XML content rather than as a file name, and DTDs are refused.
      XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.None, null) { DtdProcessing = DtdProcessing.Prohibit };
      ReadXml(reader);
      reader.Close();
    }

    public virtual string ToXmlString(bool includePrivate)
    {
      StringWriter stringWriter = new StringWriter();
      XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
      WriteXml(xmlWriter,includePrivate);
      string result = stringWriter.ToString();
      xmlWriter.Close();
      stringWriter.Close();
      return result;
    }

    public virtual void ReadXml(XmlReader reader)
    {
      // Consumes the outer wrapper element, whatever its name, then reads child elements until
      // none remain.
      reader.ReadStartElement();
      while (reader.IsStartElement())
      {
        string name = reader.Name;
        bool num = name!=null;
        bool num2 = num;
        bool num3 = num2;
        if (num3)
        {
          if (name==cer.ywn(12913))
          {
            // Parsed with invariant culture, so a non-numeric value throws FormatException; the
            // range check of the Iterations setter is not applied here.
            iterations = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
            continue;
          }
          if (name==cer.ywn(12901))
          {
            password = reader.ReadElementString();
            continue;
          }
          if (name==cer.ywn(12925))
          {
            bwk.xaf(rsa, reader, cer.ywn(12925));
            continue;
          }
          if (name==cer.ywn(12949))
          {
            derivedKey = bwk.xac(reader, cer.ywn(12949));
            continue;
          }
          if (name==cer.ywn(12933))
          {
            derivedIv = bwk.xac(reader, cer.ywn(12933));
            continue;
          }
          if (name==cer.ywn(13015))
          {
            useLargeKey = bool.Parse(reader.ReadElementString());
            continue;
          }
          if (name==cer.ywn(12873))
          {
            keyName = reader.ReadElementString();
            continue;
          }
          if (name==cer.ywn(12982))
          {
            isEnabled = bool.Parse(reader.ReadElementString());
            continue;
          }
          if (name==cer.ywn(12962))
          {
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name not
            // defined in bwn.
            mode = (bwn)Enum.Parse(typeof(bwn), reader.ReadElementString());
            continue;
          }
        }
        // Reached for any child whose name matches none of the known elements; the read stops with
        // InvalidOperationException naming that element, so unknown elements are never skipped.
        string text = cer.ywn(12997);
        throw new InvalidOperationException(string.Format(text, reader.Name));
      }
      reader.ReadEndElement();
    }

    public virtual void WriteXml(XmlWriter writer,bool includePrivate)
    {
      writer.WriteStartElement(cer.ywn(13066));
      writer.WriteElementString(cer.ywn(13096), Name);
      bool flag = includePrivate;
      bool flag2 = flag;
      if (flag2)
      {
        // The password is written only when includePrivate is true; the same flag is passed on for
        // the RSA element.
        writer.WriteElementString(cer.ywn(13132), Password);
      }
      bwk.xae(Rsa, writer, cer.ywn(13180), includePrivate);
      // Reading DerivedKey through its getter may run the derivation; if it still yields null,
      // Convert.ToBase64String throws ArgumentNullException.
      writer.WriteElementString(cer.ywn(13152), Convert.ToBase64String(DerivedKey));
      writer.WriteElementString(cer.ywn(13200), Iterations.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString(cer.ywn(13244), Convert.ToBase64String(DerivedIv));
      // Optional elements are written only in one state each: IsEnabled only when true, Mode only
      // when not zero, UseLargeKey only when false.
      bool flag3 = IsEnabled;
      bool flag4 = flag3;
      bool flag5 = flag4;
      if (flag5)
      {
        writer.WriteElementString(cer.ywn(13276), IsEnabled.ToString(CultureInfo.InvariantCulture));
      }
      bool flag6 =Mode!=0;
      bool flag7 = flag6;
      bool flag8 = flag7;
      if (flag8)
      {
        writer.WriteElementString(cer.ywn(13305), Mode.ToString());
      }
      bool num = UseLargeKey;
      bool num2 = num;
      bool num3 = !num2;
      bool flag9 = num3;
      bool flag10 = flag9;
      if (flag10)
      {
        writer.WriteElementString(cer.ywn(13285), UseLargeKey.ToString(CultureInfo.InvariantCulture));
      }
      writer.WriteEndElement();
    }

    public ProtectedKeySettings()
    {
      // Iterations starts at the lower bound that the Iterations setter accepts.
      iterations = ceu.ywt(7);
      // The large-key flag is true exactly when ceu.ywt(2) is nonzero.
      useLargeKey = (ceu.ywt(2) != 0);
      rsa = bwk.xam();
    }
  }
