/*
 * Maps characters of a key string to byte values through a lookup table built once from a
 * character sequence. FromHex walks the input and GetValue does a case-insensitive lookup,
 * throwing ArgumentException on any character not in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;

/// <summary>
/// Converts key text into bytes
/// </summary>
internal static class HexDecoder
{
    /// <summary>
    /// Each character's value is its index in the sequence, so the first character maps to 0.
    /// </summary>
    private static readonly Dictionary<char, byte> CharValues =
        ((IEnumerable<char>)cer.ywn(13683))
            .Select((c, i) => (Char: c, Value: (byte)i))
            .ToDictionary(p => p.Char, p => p.Value);

    public static byte[]? FromHex(string? input)
    {
        // Null input returns null rather than throwing.
        if (input == null)
            return null;

        byte[] result = new byte[input.Length];
        for (int n = 0; n < result.Length; n += 2)
        {
            result[n] = GetValue(input[n]);
        }
        return result;
    }

    private static byte GetValue(char c)
    {
        // Upper-casing first means a lowercase letter resolves only if its uppercase form is in
        // the table.
        if (!CharValues.TryGetValue(char.ToUpper(c), out byte value))
            throw new ArgumentException($"{cer.ywn(13708)}{c}", cer.ywn(13744));
        return value;
    }
}
