/*
 * Provides static helpers that move RSA keys in and out of XML, turn bytes into hex or
 * base32-style text and back, and sign, verify and encrypt with RSA and a symmetric algorithm. A
 * caller gets an RSA provider from xam, wraps a symmetric key and IV with xap and unwraps them
 * with xaq. That symmetric algorithm then encrypts a settings table as XML through xar and xas, or
 * single strings through xat and xau. xak and xal pick a text encoding by the bwn value. Two
 * static flags set in the static constructor change behaviour: zco governs how xaw handles
 * deletion failures, and zcp governs which key store xam uses.
 */
#define TRACE
#pragma warning disable

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

/// <summary>
/// Chooses the text encoding for xak and xal. wyx selects the base32-style pair xai and xaj; any
/// other value, wyy included, falls through to hex.
/// </summary>
internal enum bwn
{
	wyx =  1,
	wyy =  2
}

internal static class bwk
{
	/// <summary>
	/// Backs zco. When true, a deletion failure in xaw goes to xax instead of being rethrown. The
	/// static constructor starts it as true.
	/// </summary>
	private static bool suppressErrors;
	
	/// <summary>
	/// Backs zcp. When true, xam skips the default container and goes straight to the machine key
	/// store, a path that exists only on Windows.
	/// </summary>
	private static bool forceMachineKeyStore;
	
	private const string Base32Alphabet =  "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

	public static bool zco
	{
		get { return suppressErrors; }
		set { suppressErrors =  value; }
	}
	
	public static bool zcp
	{
		get { return forceMachineKeyStore; }
		set { forceMachineKeyStore =  value; }
	}

	/// <summary>
	/// Hashes the name with ComputeStringHash, with null hashing to 0, and reduces it modulo
	/// ceu.ywt(25). Because % keeps the dividend's sign, Math.Abs folds negative hashes into the
	/// same range: a remainder of -3 yields "3".
	/// </summary>
	public static string wzz(string username)
	{
		int code = username == null ? 0 : ComputeStringHash(username);

		code = Math.Abs(code % ceu.ywt(25));
		return code.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Copies input but drops every character that appears in charsToIgnore. Null input returns
	/// null, and empty input returns "" without touching charsToIgnore. Example: "AB-CD" with "-"
	/// gives "ABCD".
	/// </summary>
	public static string xaa(string input, string charsToIgnore)
	{
		if (input == null)
		{
			return null;
		}

		StringBuilder output = new StringBuilder();

		for (int i = 0; i < input.Length; i += 1)
		{
			char c = input[i];

			if (charsToIgnore.IndexOf(c, 0) < 0)
			{
				output.Append(c);
			}
		}

		return output.ToString();
	}

	/// <summary>
	/// Strips the characters in cer.ywn(12831) from the element text before base64 decoding. It
	/// also advances the reader past the element, which the loop in xaf depends on.
	/// </summary>
	public static byte[] xab(XmlReader reader)
	{
		string element = reader.ReadElementString();

		return Convert.FromBase64String(xaa(element, cer.ywn(12831)));
	}

	/// <summary>
	/// Same as xab, except ReadElementString(elementName) throws an XmlException when the current
	/// element has a different name.
	/// </summary>
	public static byte[] xac(XmlReader reader,
		string elementName)
	{
		string element = reader.ReadElementString(elementName);

		return Convert.FromBase64String(xaa(element, cer.ywn(12820)));
	}

	public static void xad(XmlWriter writer,
		string name,
		byte[] binary)
	{
		writer.WriteElementString(name, Convert.ToBase64String(binary));
	}

	/// <summary>
	/// Writes a className element holding Modulus and Exponent, plus P, Q, DP, DQ, InverseQ and D
	/// when private parameters are requested, each base64 encoded through xad. xaf reads this
	/// layout back.
	/// </summary>
	public static void xae(RSACryptoServiceProvider rsaKey,
		XmlWriter writer,
		string className,
		bool includePrivateParameters)
	{
		RSAParameters rsaParameters = rsaKey.ExportParameters(includePrivateParameters);

		writer.WriteStartElement(className);
		xad(writer, cer.ywn(12817), rsaParameters.Modulus);
		xad(writer, cer.ywn(12809), rsaParameters.Exponent);

		if (includePrivateParameters)
		{
			xad(writer, cer.ywn(12854), rsaParameters.P);
			xad(writer, cer.ywn(13136), rsaParameters.Q);
			xad(writer, cer.ywn(13148), rsaParameters.DP);
			xad(writer, cer.ywn(13101), rsaParameters.DQ);
			xad(writer, cer.ywn(13151), rsaParameters.InverseQ);
			xad(writer, cer.ywn(13138), rsaParameters.D);
		}

		writer.WriteEndElement();
	}

	/// <summary>
	/// Parses the block written by xae, accepting child elements in any order. Parameters missing
	/// from the XML stay null, so a public-only block imports as a public key. Any unrecognised
	/// name throws InvalidOperationException, with the element name formatted into cer.ywn(13360).
	/// </summary>
	public static void xaf(RSACryptoServiceProvider rsaKey,
		XmlReader reader,
		string className)
	{
		RSAParameters rsaParameters = default(RSAParameters);

		reader.ReadStartElement(className);

		while (reader.IsStartElement())
		{
			string elementName = reader.Name;
			// One-character names are matched by comparing their first char with ceu.ywt values,
			// not by string equality.
			bool singleLetter = (elementName != null) && (elementName.Length == 1);

			if (elementName == cer.ywn(13188))
			{
				rsaParameters.Modulus = xab(reader);
			}
			else if (elementName == cer.ywn(13229))
			{
				rsaParameters.Exponent = xab(reader);
			}
			else if (elementName == cer.ywn(13256))
			{
				rsaParameters.InverseQ = xab(reader);
			}
			else if (elementName == cer.ywn(13339))
			{
				rsaParameters.DP = xab(reader);
			}
			else if (elementName == cer.ywn(13368))
			{
				rsaParameters.DQ = xab(reader);
			}
			else if (singleLetter && (elementName[0] == ceu.ywt(15)))
			{
				rsaParameters.D = xab(reader);
			}
			else if (singleLetter && (elementName[0] == ceu.ywt(13)))
			{
				rsaParameters.P = xab(reader);
			}
			else if (singleLetter && (elementName[0] == ceu.ywt(28)))
			{
				rsaParameters.Q = xab(reader);
			}
			else
			{
				string exceptionMessage = cer.ywn(13360);

				throw new InvalidOperationException(string.Format(
					exceptionMessage,
					reader.Name));
			}
		}

		// ImportParameters runs only after the whole block has parsed, so a throw part-way through
		// leaves rsaKey unchanged.
		reader.ReadEndElement();
		rsaKey.ImportParameters(rsaParameters);
	}

	/// <summary>
	/// Formats each byte with format cer.ywn(13503) and inserts cer.ywn(13501) before every even
	/// index after 0, so bytes come out in pairs. With four bytes the separator appears once,
	/// between bytes 1 and 2.
	/// </summary>
	public static string xag(byte[] bytes)
	{
		StringBuilder buffer = new StringBuilder();

		for (int i = 0; i < bytes.Length; i += 1)
		{
			if (i > 0)
			{
				if ((i % 2) == 0)
				{
					buffer.Append(cer.ywn(13501));
				}
			}

			buffer.Append(bytes[i].ToString(cer.ywn(13503), CultureInfo.InvariantCulture));
		}

		return buffer.ToString();
	}

	/// <summary>
	/// Reverses xag. It strips the characters in cer.ywn(13498) and requires an even count of what
	/// remains; null input also raises the FormatException. Each character pair is then parsed as a
	/// hex byte, and a non-hex pair throws from byte.Parse.
	/// </summary>
	public static byte[] xah(string input)
	{
		string cleanedInput = xaa(input, cer.ywn(13498));

		if ((cleanedInput == null) ||
			((cleanedInput.Length % 2) != 0))
		{
			throw new FormatException(cer.ywn(13488));
		}

		// xaz returns its argument unchanged, so the array holds one byte per character pair.
		byte[] output = new byte[xaz(cleanedInput.Length / 2)];

		for (int pos = 0, index = 0; pos < cleanedInput.Length; index += 1)
		{
			string current = cleanedInput.Substring(pos, 2);

			output[index] = 
				byte.Parse(
					current, 
					NumberStyles.AllowHexSpecifier, 
					CultureInfo.InvariantCulture);

			pos += 2;
		}

		return output;
	}
	
	/// <summary>
	/// Cuts the bytes into 5-bit groups from the least significant bit upward, letting a group span
	/// two bytes, and maps each value 0..31 through cer.ywn(13531). bitsInQueue is the bit position
	/// within bytes[index] just past the next group. At 10, for example, the group is bits 5..7 of
	/// the current byte plus bits 0..1 of the next byte. A single byte 0xFF yields 31 and then 7,
	/// because no next byte is OR'd into the top three bits.
	/// </summary>
	public static string xai(byte[] bytes)
	{
		int bitsInQueue = 5;
		int index = 0;
		StringBuilder buffer = new StringBuilder();

		while (index < bytes.Length)
		{
			byte current;

			if (bitsInQueue > 8)
			{
				current = (byte)(bytes[index++] >> (bitsInQueue - 5));

				if (index != bytes.Length)
				{
					current = (byte)(((byte)(bytes[index] << (16 - bitsInQueue)) >> 3) | current);
				}

				bitsInQueue -= 3;
			}
			else if (bitsInQueue == 8)
			{
				current = (byte)(bytes[index++] >> 3);
				bitsInQueue -= 3;
			}
			else
			{
				current = (byte)((byte)(bytes[index] << (8 - bitsInQueue)) >> 3);
				bitsInQueue += 5;
			}

			buffer.Append(cer.ywn(13531)[current]);

			// length counts the buffer as if one more char were present, so the char ceu.ywt(33)
			// is appended after every fourth encoded character.
			int length = buffer.Length + 1;

			if (length <= 0)
			{
				continue;
			}

			if ((length % 5) == 0)
			{
				buffer.Append((char)ceu.ywt(33));
			}
		}

		// Removes one trailing separator, so the output never ends with it.
		if ((buffer.Length > 0) &&
			(buffer[buffer.Length - 1] == ceu.ywt(33)))
		{
			buffer.Remove(buffer.Length - 1, 1);
		}

		return buffer.ToString();
	}

	/// <summary>
	/// Decodes xai output. It strips cer.ywn(13556), upper-cases the text, and looks up each
	/// character's index in cer.ywn(13554) as a 5-bit value. The output length is characters*5/8
	/// rounded down, so the padding bits of xai's final partial group are dropped: 2 characters
	/// carry 10 bits, which gives 1 byte.
	/// </summary>
	public static byte[] xaj(string input)
	{
		input = xaa(input, cer.ywn(13556));
		input = input.ToUpper();

		int c = input.Length * 5 / 8;
		byte[] output = new byte[c];

		// Exactly two characters make up one byte, so that case is assembled directly. For [31,7]
		// this is 31 | 7<<5 = 255.
		if (input.Length < 3)
		{
			output[0] = (byte)(cer.ywn(13554).IndexOf(input[0]) |
				(cer.ywn(13554).IndexOf(input[1]) << 5));

			return output;
		}

		int buffer = cer.ywn(13554).IndexOf(input[0]) |
			(cer.ywn(13554).IndexOf(input[1]) << 5);
		// bitsInBuffer counts the valid low bits in buffer. Each round emits the low 8 bits and
		// shifts them out. It then adds 5-bit values above the remaining bits until at least 8 are
		// held or the input runs out, for example 10 bits, then 2, then 7, then 12.
		int bitsInBuffer = 10;
		int index = 2;

		for (int i = 0; i < output.Length; i += 1)
		{
			output[i] = (byte)buffer;

			buffer = buffer >> 8;
			bitsInBuffer -= 8;

			for (;
				(bitsInBuffer < 8) &&
				(index < input.Length);
				bitsInBuffer += 5)
			{
				buffer |=
					cer.ywn(13554).IndexOf(
						input[index++])
						<< bitsInBuffer;
			}
		}

		return output;
	}

	public static string xak(byte[] bytes,
		bwn encoding)
	{
		if (encoding == bwn.wyx)
		{
			return xai(bytes);
		}

		return xag(bytes);
	}

	/// <summary>
	/// Needs the same bwn value that xak used, because hex and base32-style text do not decode each
	/// other.
	/// </summary>
	public static byte[] xal(string input,
		bwn encoding)
	{
		if (encoding == bwn.wyx)
		{
			return xaj(input);
		}

		return xah(input);
	}

	/// <summary>
	/// Unless zcp is set, first tries a default provider with key size ceu.ywt(34) and swallows any
	/// failure. The fallback uses the machine key store on Windows and throws
	/// InvalidOperationException on every other platform.
	/// </summary>
	public static RSACryptoServiceProvider xam()
	{
		RSACryptoServiceProvider rsaKey = null;

		if (!zcp)
		{
			try
			{
				rsaKey = new RSACryptoServiceProvider(ceu.ywt(34));
			}
			catch
			{}
		}

		if (rsaKey == null)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				CspParameters parameters = new CspParameters();

				parameters.Flags = CspProviderFlags.UseMachineKeyStore;
				rsaKey = new RSACryptoServiceProvider(ceu.ywt(34), parameters);
			}
			else
			{
				throw new InvalidOperationException(cer.ywn(13587));
			}
		}

		return rsaKey;
	}

	/// <summary>
	/// Signs the SHA-1 hash of the data rather than the data itself. xao recomputes the same hash
	/// to check the signature.
	/// </summary>
	public static byte[] xan(RSACryptoServiceProvider key,
		byte[] bytes)
	{
		SHA1 sha = SHA1.Create();
		byte[] hash = sha.ComputeHash(bytes);

		return key.SignHash(hash, null);
	}

	/// <summary>
	/// Recomputes the SHA-1 hash and checks the signature against it with the same null algorithm
	/// argument as xan. A mismatch returns false instead of throwing.
	/// </summary>
	public static bool xao(RSACryptoServiceProvider key,
		byte[] bytes,
		byte[] signature)
	{
		SHA1 sha = SHA1.Create();
		byte[] hash = sha.ComputeHash(bytes);

		return key.VerifyHash(hash, null, signature);
	}

	/// <summary>
	/// RSA-encrypts the key and the IV separately with PKCS#1 v1.5 padding. It frames them as a
	/// 4-byte length, the key ciphertext, a 4-byte length and the IV ciphertext, then
	/// base64-encodes the result. With a 1024-bit RSA key that is 4+128+4+128 = 264 bytes. The
	/// lengths use machine byte order through BitConverter, and xaq reads the same framing.
	/// </summary>
	public static string xap(RSACryptoServiceProvider rsaKey,
		SymmetricAlgorithm symAlgorithm)
	{
		MemoryStream stream = new MemoryStream();
		byte[] encryptedBytes = rsaKey.Encrypt(symAlgorithm.Key, false);
		byte[] bytes = rsaKey.Encrypt(symAlgorithm.IV, false);
		int cipherKeyLength = encryptedBytes.Length;

		stream.Write(BitConverter.GetBytes(cipherKeyLength), 0, 4);
		stream.Write(encryptedBytes, 0, encryptedBytes.Length);

		int ivLength = bytes.Length;

		stream.Write(BitConverter.GetBytes(ivLength), 0, 4);
		stream.Write(bytes, 0, bytes.Length);
		stream.Flush();

		return Convert.ToBase64String(stream.ToArray());
	}

	/// <summary>
	/// Undoes xap, so it needs the private half of the RSA key whose public half encrypted the
	/// data. Only the decrypted values are assigned to symAlgorithm.
	/// </summary>
	public static void xaq(RSACryptoServiceProvider rsaKey,
		SymmetricAlgorithm symAlgorithm,
		string b64KeyAndIv)
	{
		byte[] allBytes = Convert.FromBase64String(b64KeyAndIv);
		MemoryStream stream = new MemoryStream(allBytes);
		byte[] buffer = new byte[4];

		stream.Read(buffer, 0, 4);

		int cipherKeyLength = BitConverter.ToInt32(buffer, 0);
		byte[] encryptedBytes = new byte[cipherKeyLength];

		stream.Read(encryptedBytes, 0, cipherKeyLength);
		stream.Read(buffer, 0, 4);

		int ivLength = BitConverter.ToInt32(buffer, 0);
		byte[] iv = new byte[ivLength];

		stream.Read(iv, 0, iv.Length);

		symAlgorithm.Key = rsaKey.Decrypt(encryptedBytes, false);
		symAlgorithm.IV = rsaKey.Decrypt(iv, false);
	}

	/// <summary>
	/// Writes one child element per table entry under root cer.ywn(13607), named by the key's text
	/// and holding the value's text. Everything passes through a CryptoStream, so the returned
	/// bytes are encrypted XML. Keys must be valid XML names or WriteElementString throws.
	/// </summary>
	public static byte[] xar(SymmetricAlgorithm symAlgorithm,
		Hashtable settings)
	{
		MemoryStream outStream = new MemoryStream();
		CryptoStream encryptStream = new CryptoStream(
			outStream,
			symAlgorithm.CreateEncryptor(),
			CryptoStreamMode.Write);
		XmlTextWriter xmlTextWriter = new XmlTextWriter(encryptStream, Encoding.UTF8);

		xmlTextWriter.WriteStartElement(cer.ywn(13607));

		IDictionaryEnumerator enumerator = settings.GetEnumerator();

		try
		{
			while (enumerator.MoveNext())
			{
				DictionaryEntry entry = (DictionaryEntry)enumerator.Current;

				xmlTextWriter.WriteElementString(
					entry.Key.ToString(), entry.Value.ToString());
			}
		}
		finally
		{
			IDisposable disposable = enumerator as IDisposable;

			if (disposable != null)
			{
				disposable.Dispose();
			}
		}

		xmlTextWriter.WriteEndElement();
		// Closing the writer and the CryptoStream writes the final padded block before ToArray
		// reads the data; ToArray still works on a closed MemoryStream.
		xmlTextWriter.Close();
		encryptStream.Close();
		outStream.Flush();

		return outStream.ToArray();
	}

	/// <summary>
	/// Decrypts while reading and requires root cer.ywn(13662). Each child's name and text go into
	/// the table; a repeated name keeps its last value, and every value returns as a string. A
	/// wrong key or damaged bytes surface as a cryptographic or XML exception.
	/// </summary>
	public static Hashtable xas(SymmetricAlgorithm symAlgorithm,
		byte[] bytes)
	{
		Hashtable table = new Hashtable();
		MemoryStream stream = new MemoryStream(bytes);

		try
		{
			CryptoStream cryptoStream = new CryptoStream(
				stream,
				symAlgorithm.CreateDecryptor(),
				CryptoStreamMode.Read);

			try
			{
				XmlTextReader xr = new XmlTextReader(cryptoStream, XmlNodeType.Element, null) ;

				try
				{
					// With a null resolver, external resources referenced by the XML are not
					// fetched.
					xr.XmlResolver = null;
					xr.ReadStartElement(cer.ywn(13662));
					while (xr.IsStartElement())
					{
						table[xr.Name] = xr.ReadElementString();
					}

					xr.ReadEndElement();
				}
				finally
				{
					if (xr != null)
					{
						((IDisposable)xr).Dispose();
					}
				}
			}
			finally
			{
				if (cryptoStream != null)
				{
					((IDisposable)cryptoStream).Dispose();
				}
			}
		}
		finally
		{
			if (stream != null)
			{
				((IDisposable)stream).Dispose();
			}
		}

		return table;
	}

	/// <summary>
	/// Encrypts the UTF-8 bytes in a single TransformFinalBlock call, which also applies the
	/// padding. xau reverses it with the same key and IV.
	/// </summary>
	public static byte[] xat(SymmetricAlgorithm symAlgorithm,
		string input)
	{
		byte[] unencryptedByteArray = Encoding.UTF8.GetBytes(input);
		ICryptoTransform encryptor = symAlgorithm.CreateEncryptor();

		return encryptor.TransformFinalBlock(
			unencryptedByteArray, 0, unencryptedByteArray.Length);
	}

	public static string xau(SymmetricAlgorithm symAlgorithm,
		byte[] bytes)
	{
		ICryptoTransform encryptor = symAlgorithm.CreateDecryptor();
		byte[] unencryptedByteArray = encryptor.TransformFinalBlock(
			bytes, 0, bytes.Length);

		return Encoding.UTF8.GetString(unencryptedByteArray);
	}

	/// <summary>
	/// Tries the resource named after the assembly plus cer.ywn(13653), and the second suffix only
	/// when the first is missing. It deserializes an object array and scans the Hashtable at index
	/// 1. It returns the string value of the first key that, once trimmed, starts with paramType's
	/// full name, or null if none matches.
	/// </summary>
	[Obsolete("BinaryFormatter is obsolete on .net 5")]
	internal static string xav(Assembly ownerAssembly,
		Type paramType)
	{
		string filePath = null;
		string configName = ownerAssembly.GetName().Name;
		string resourceName = configName + cer.ywn(13653);
		Stream stream = ownerAssembly.GetManifestResourceStream(resourceName);

		if (stream == null)
		{
			resourceName = configName + cer.ywn(13643);
			stream = ownerAssembly.GetManifestResourceStream(resourceName);
		}

		if (stream != null)
		{
			IFormatter formatter = new BinaryFormatter();
			object[] data = formatter.Deserialize(stream) as object[];

			if (data != null)
			{
				Hashtable table = data[1] as Hashtable;

				if (table != null)
				{
					IDictionaryEnumerator enumerator = table.GetEnumerator();

					try
					{
						while (enumerator.MoveNext())
						{
							DictionaryEntry entry = (DictionaryEntry)enumerator.Current;
							string name1 = entry.Key as string;

							if (name1 != null)
							{
								name1 = name1.Trim();
								if (name1.IndexOf(paramType.FullName) == 0)
								{
									filePath = entry.Value as string;
									break;
								}
							}
						}
					}
					finally
					{
						IDisposable disposable = enumerator as IDisposable;

						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
			}

			stream.Close();
		}

		return filePath;
	}

	/// <summary>
	/// Deletes the file if it exists. While zco is true, any failure is formatted with bwj.wzn and
	/// sent to xax under title bwj.wzo instead of being thrown.
	/// </summary>
	internal static void xaw(string filePath)
	{
		try
		{
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
		}
		catch (Exception ex)
		{
			if (!zco)
			{
				throw;
			}

			string message = string.Format(bwj.wzn, ex.Message, filePath);

			xax(bwj.wzo, message);
		}
	}

	/// <summary>
	/// Traces only when the process is not user-interactive, as in a service, so interactive runs
	/// drop the message. The #define TRACE at the top keeps the Trace call compiled in.
	/// </summary>
	internal static void xax(string title,
		string message)
	{
		if (!Environment.UserInteractive)
		{
			Trace.WriteLine(title + cer.ywn(13689) + message);
		}
	}

	/// <summary>
	/// Prefers the directory that the license context's ITypeResolutionService reports for type's
	/// assembly. Without a context, type, service or path, it falls back to the assembly Location's
	/// directory, or to the application base directory when type is null.
	/// </summary>
	internal static string xay(LicenseContext context,
		Type type)
	{
		string path = null;

		if (context != null)
		{
			if (type != null)
			{
				ITypeResolutionService contextService = (ITypeResolutionService)
					context.GetService(typeof(ITypeResolutionService));

				if (contextService != null)
				{
					path = contextService.GetPathOfAssembly(type.Assembly.GetName());
					path = Path.GetDirectoryName(path);
				}
			}
		}

		if (path == null)
		{
			if (type == null)
			{
				path = AppDomain.CurrentDomain.BaseDirectory;
			}
			else
			{
				path = Path.GetDirectoryName(type.Assembly.Location);
			}
		}

		return path;
	}

	internal static int xaz(int a)
	{
		return a;
	}

	/// <summary>
	/// The same reference, including both null, counts as equal, and exactly one null is unequal.
	/// Otherwise the lengths must match and then every byte, stopping at the first difference.
	/// </summary>
	internal static bool xba(byte[] a,
		byte[] b)
	{
		if (a == b)
		{
			return true;
		}

		if ((a == null) ||
			(b == null))
		{
			return false;
		}

		if (a.Length != b.Length)
		{
			return false;
		}

		for (int i = 0; i < a.Length; i += 1)
		{
			if (a[i] != b[i])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Runs the step code*33 XOR byte from seed ceu.ywt(35), with int overflow wrapping, and
	/// reduces the result modulo ceu.ywt(10). A negative remainder wraps when cast to ushort: -1
	/// becomes 65535.
	/// </summary>
	internal static ushort xbb(byte[] data)
	{
		int code = ceu.ywt(35);

		for (int i = 0; i < data.Length; i += 1)
		{
			int b = data[i];

			code = ((code << 5) + code) ^ b;
		}

		code %= ceu.ywt(10);

		return (ushort)code;
	}

	/// <summary>
	/// (code &lt;&lt; 5) + code equals code*33, so each character computes code*33 XOR the
	/// character, wrapping on overflow. wzz folds the result into a range.
	/// </summary>
	private static int ComputeStringHash(string input)
	{
		int code = ceu.ywt(35);

		for (int i = 0; i < input.Length; i += 1)
		{
			int letter = input[i];

			code = ((code << 5) + code) ^ letter;
		}

		return code;
	}

	/// <summary>
	/// Loads the XML, which throws XmlException if it is malformed, re-serializes it indented, and
	/// splits the text on any of three cer.ywn delimiters.
	/// </summary>
	private static string[] SplitFormattedXml(string xml)
	{
		string[] delimiterItems =
		{
			cer.ywn(13684),
			cer.ywn(13687),
			cer.ywn(13681)
		};
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
		XmlDocument document = new XmlDocument();

		document.LoadXml(xml);
		xmlWriter.Formatting = Formatting.Indented;
		document.WriteTo(xmlWriter);

		return stringWriter.ToString().Split(
			delimiterItems,
			StringSplitOptions.None);
	}

	/// <summary>
	/// Defaults: xaw reports failures rather than throwing them, and xam tries the default key
	/// container first.
	/// </summary>
	static bwk()
	{
		suppressErrors = true;
		forceMachineKeyStore = false;
	}
}
