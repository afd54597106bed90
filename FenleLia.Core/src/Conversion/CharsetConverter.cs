/*
 * Converts Vietnamese text between encodings by always going through Unicode NFC: Convert decodes
 * with ToUnicode, then encodes with FromUnicode. Unicode forms are handled by normalization, and
 * NCR forms by regex decoding and per-code-point encoding. Table-driven charsets use a TableMap
 * from the static Maps dictionary. Each TableMap pairs each CharsetTables Unicode vowel with the
 * charset's string at the same index. Encoding swaps a char for its string, while decoding does a
 * greedy longest match; in both directions, unmapped characters pass through unchanged.
 */
using System.Text;
using System.Text.RegularExpressions;
using FenleLia.Core.Engines;
using FenleLia.Core.Models;

namespace FenleLia.Core.Conversion;

/// <summary>
/// Vietnamese charset converter. Handles Unicode precomposed / Unicode compound /
/// No-diacritics / NCR decimal and hex plus table-driven charsets (VNI, VISCII,
/// TCVN3, VIQR, VPS, BK HCM 1/2, VietWare X/F).
///
/// All conversions behave as true transcoders between text encodings.
/// They never reinterpret Vietnamese spellings or tone placement.
/// </summary>
public static partial class CharsetConverter
{
    /// <summary>Convert text from one charset to another.</summary>
    public static string Convert(string input, VietnameseCharset source, VietnameseCharset target)
    {
        // A null input comes back as null and an empty one as empty, in every public method.
        if (string.IsNullOrEmpty(input)) return input;
        // The shortcut skips normalization, so a Unicode-to-Unicode call returns decomposed input
        // still decomposed.
        if (source == target) return input;
        // For example, VNI to TCVN3 first turns VNI tokens into precomposed vowels, then replaces
        // each vowel with its TCVN3 string.
        return FromUnicode(ToUnicode(input, source), target);
    }

    /// <summary>Decode text in a Vietnamese charset and return Unicode NFC.</summary>
    public static string ToUnicode(string input, VietnameseCharset source)
    {
        if (string.IsNullOrEmpty(input)) return input;
        // Map-decoded text is not normalized again, and a charset with neither a case here nor a
        // map is returned unchanged.
        return source switch
        {
            VietnameseCharset.Unicode => input.Normalize(NormalizationForm.FormC),
            VietnameseCharset.UnicodeCompound => input.Normalize(NormalizationForm.FormC),
            VietnameseCharset.NoDiacritics => input, // no-diacritics text is taken as is
            VietnameseCharset.NcrDecimal => DecodeNcrDecimal(input).Normalize(NormalizationForm.FormC),
            VietnameseCharset.NcrHex => DecodeNcrHex(input).Normalize(NormalizationForm.FormC),
            _ when Maps.TryGetValue(source, out var map) => DecodeWithMap(input, map),
            _ => input,
        };
    }

    /// <summary>Encode Unicode NFC text into the target Vietnamese charset.</summary>
    public static string FromUnicode(string unicodeNfc, VietnameseCharset target)
    {
        if (string.IsNullOrEmpty(unicodeNfc)) return unicodeNfc;
        // This normalizes again because callers may pass decomposed text. For the compound target
        // it then decomposes, so 'ạ' becomes 'a' plus a combining dot below.
        string nfc = unicodeNfc.Normalize(NormalizationForm.FormC);
        return target switch
        {
            VietnameseCharset.Unicode => nfc,
            VietnameseCharset.UnicodeCompound => nfc.Normalize(NormalizationForm.FormD),
            VietnameseCharset.NoDiacritics => RemoveDiacritics(nfc),
            VietnameseCharset.NcrDecimal => EncodeNcrDecimal(nfc),
            VietnameseCharset.NcrHex => EncodeNcrHex(nfc),
            _ when Maps.TryGetValue(target, out var map) => EncodeWithMap(nfc, map),
            _ => nfc,
        };
    }

    /// <summary>Strip all diacritics from Unicode NFC, returning base Latin characters.</summary>
    public static string RemoveDiacritics(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;
        // Composing first lets decomposed marks merge into vowels found in the tables. Characters
        // outside those tables, other than đ and Đ, are kept unchanged.
        string nfc = input.Normalize(NormalizationForm.FormC);
        var sb = new StringBuilder(nfc.Length);
        foreach (char ch in nfc)
            sb.Append(VietnameseTables.RemoveDiacritics(ch));
        return sb.ToString();
    }

    // ========================================================================
    // Generic table-driven encoder/decoder.

    private sealed class TableMap
    {
        public Dictionary<char, string> Encode { get; } = new();
        public List<(string Source, char Target)> DecodeEntries { get; } = new();
        public int MaxTokenLength { get; private set; }

        /// <summary>
        /// Both tables must have at least as many entries as CharsetTables.UnicodeLower, or
        /// indexing throws. If two Unicode chars share a source string, the first one added wins on
        /// decode. Lowercase is added before uppercase at each index, so a string used for both
        /// cases decodes to lowercase.
        /// </summary>
        public TableMap(string[] lowerTable, string[] upperTable)
        {
            var seenSources = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < CharsetTables.UnicodeLower.Length; i++)
            {
                char unicodeL = CharsetTables.UnicodeLower[i];
                string srcL = lowerTable[i];
                Encode[unicodeL] = srcL;
                if (seenSources.Add(srcL)) DecodeEntries.Add((srcL, unicodeL));

                char unicodeU = CharsetTables.UnicodeUpper[i];
                string srcU = upperTable[i];
                Encode[unicodeU] = srcU;
                if (seenSources.Add(srcU)) DecodeEntries.Add((srcU, unicodeU));
            }
            // Sorting longest first makes entry 0 the longest source, which is what sets
            // MaxTokenLength.
            DecodeEntries.Sort((a, b) => b.Source.Length.CompareTo(a.Source.Length));
            // An empty table falls back to 1 so the decoder still scans one char at a time.
            MaxTokenLength = DecodeEntries.Count == 0 ? 1 : DecodeEntries[0].Source.Length;
        }
    }

    /// <summary>
    /// These are built once during static initialization. The charsets absent here are handled by
    /// the explicit switch cases above.
    /// </summary>
    private static readonly Dictionary<VietnameseCharset, TableMap> Maps = new()
    {
        [VietnameseCharset.VniWindows] = new(CharsetTables.VniLower, CharsetTables.VniUpper),
        [VietnameseCharset.Tcvn3] = new(CharsetTables.Tcvn3Lower, CharsetTables.Tcvn3Upper),
        [VietnameseCharset.Viqr] = new(CharsetTables.ViqrLower, CharsetTables.ViqrUpper),
        [VietnameseCharset.Viscii] = new(CharsetTables.VisciiLower, CharsetTables.VisciiUpper),
        [VietnameseCharset.Vps] = new(CharsetTables.VpsLower, CharsetTables.VpsUpper),
        [VietnameseCharset.BkHcm1] = new(CharsetTables.BkHcm1Lower, CharsetTables.BkHcm1Upper),
        [VietnameseCharset.BkHcm2] = new(CharsetTables.BkHcm2Lower, CharsetTables.BkHcm2Upper),
        [VietnameseCharset.VietWareX] = new(CharsetTables.VietWareXLower, CharsetTables.VietWareXUpper),
        [VietnameseCharset.VietWareF] = new(CharsetTables.VietWareFLower, CharsetTables.VietWareFUpper),
    };

    private static string EncodeWithMap(string input, TableMap map)
    {
        var sb = new StringBuilder(input.Length + 16);
        foreach (char c in input)
        {
            // Chars with no entry, such as ASCII punctuation, are copied as they are.
            if (map.Encode.TryGetValue(c, out var s))
                sb.Append(s);
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

    private static string DecodeWithMap(string input, TableMap map)
    {
        // The lookup is rebuilt from DecodeEntries on each call. TryAdd keeps the first entry for
        // a repeated source string.
        var lookup = new Dictionary<string, char>(map.DecodeEntries.Count, StringComparer.Ordinal);
        foreach (var (source, target) in map.DecodeEntries)
            lookup.TryAdd(source, target);

        var sb = new StringBuilder(input.Length);
        int pos = 0;
        while (pos < input.Length)
        {
            bool matched = false;
            // This tries windows from the longest token length down to 1, so a longer match wins.
            // For instance, if a table mapped both "a" and "a2", then "a2" would decode as one
            // char rather than 'a' followed by '2'.
            int maxLen = Math.Min(map.MaxTokenLength, input.Length - pos);
            for (int len = maxLen; len >= 1; len--)
            {
                string window = input.Substring(pos, len);
                if (lookup.TryGetValue(window, out var c))
                {
                    sb.Append(c);
                    pos += len;
                    matched = true;
                    break;
                }
            }
            // A position that no window matches is copied literally and skipped, which guarantees
            // the loop advances.
            if (!matched)
            {
                sb.Append(input[pos]);
                pos++;
            }
        }
        return sb.ToString();
    }

    // ------------------------------------------------------------------------
    // NCR codecs.

    private static string EncodeNcrDecimal(string input)
    {
        var sb = new StringBuilder(input.Length * 2);
        for (int i = 0; i < input.Length; i++)
        {
            // Each non-ASCII code point becomes one entity, e.g. 'ạ' (U+1EA1) gives "&#7841;" and a
            // surrogate pair such as U+1F600 gives "&#128512;". ASCII stays literal.
            int cp = char.IsSurrogatePair(input, i) ? char.ConvertToUtf32(input, i++) : input[i];
            // Anything above 0x7F becomes an entity, while ASCII, including '&', is written
            // literally.
            if (cp > 0x7F) sb.Append("&#").Append(cp).Append(';');
            else sb.Append((char)cp);
        }
        return sb.ToString();
    }

    [GeneratedRegex(@"&#(\d+);")]
    private static partial Regex NcrDecRegex();

    private static string DecodeNcrDecimal(string input)
    {
        // "&#7841;" decodes to 'ạ'. The match needs digits and a closing semicolon.
        return NcrDecRegex().Replace(input, m =>
        {
            if (int.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out int cp) && cp >= 0 && cp <= 0x10FFFF
                && (cp < 0xD800 || cp > 0xDFFF))
                return char.ConvertFromUtf32(cp);
            // Values that overflow int, exceed 0x10FFFF or fall in the surrogate range are left as
            // the original entity text.
            return m.Value;
        });
    }

    private static string EncodeNcrHex(string input)
    {
        var sb = new StringBuilder(input.Length * 2);
        for (int i = 0; i < input.Length; i++)
        {
            // X4 pads to at least four uppercase hex digits, so 'é' gives "&#x00E9;", 'ạ' gives
            // "&#x1EA1;" and a surrogate pair one entity for its code point, e.g. "&#x1F600;".
            int cp = char.IsSurrogatePair(input, i) ? char.ConvertToUtf32(input, i++) : input[i];
            if (cp > 0x7F) sb.Append("&#x").Append(cp.ToString("X4", System.Globalization.CultureInfo.InvariantCulture)).Append(';');
            else sb.Append((char)cp);
        }
        return sb.ToString();
    }

    [GeneratedRegex(@"&#[xX]([0-9a-fA-F]+);")]
    private static partial Regex NcrHexRegex();

    private static string DecodeNcrHex(string input)
    {
        // Both x and X are accepted, as is hex of either case, so "&#x1ea1;" also gives 'ạ'.
        // "&#xFFFFFFFF;" parses as -1 and is rejected by the range check.
        return NcrHexRegex().Replace(input, m =>
        {
            if (int.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out int cp) && cp >= 0 && cp <= 0x10FFFF
                && (cp < 0xD800 || cp > 0xDFFF))
                return char.ConvertFromUtf32(cp);
            // Like the decimal decoder, this keeps any entity it cannot turn into a code point.
            return m.Value;
        });
    }
}
