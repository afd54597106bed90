/*
 * Process runs one pipeline per ToolkitOptions: source charset to Unicode, then optional
 * whitespace, case and diacritic steps, then the target charset. DetectCharset guesses a charset
 * by checking NCR entities, combining marks and Vietnamese Unicode letters, then scoring VNI,
 * TCVN3 and VIQR patterns. ConvertFile wraps Process around a UTF-8 read and write.
 */
using System.Text.RegularExpressions;
using FenleLia.Core.Models;

namespace FenleLia.Core.Conversion
{
    /// <summary>Options controlling a single conversion-toolkit run.</summary>
    public sealed class ToolkitOptions
    {
        public VietnameseCharset SourceCharset { get; set; } = VietnameseCharset.Unicode;
        public VietnameseCharset TargetCharset { get; set; } = VietnameseCharset.Unicode;
        public CaseConversionMode CaseMode { get; set; } = CaseConversionMode.None;
        public bool RemoveDiacritics { get; set; }
        public bool NormalizeWhitespace { get; set; }
    }

    /// <summary>
    /// Vietnamese charset conversion toolkit (encoding detection/conversion
    /// and case conversion).
    /// </summary>
    public static partial class ToolkitService
    {
        /// <summary>
        /// Culture used for every case change in this class, so upper and lower forms follow vi-VN
        /// rules rather than the thread culture.
        /// </summary>
        private static readonly System.Globalization.CultureInfo ViCulture = System.Globalization.CultureInfo.GetCultureInfo("vi-VN");

        // ---------------------------------------------------------------
        // Core pipeline
        // ---------------------------------------------------------------
        public static string Process(string input, ToolkitOptions options)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // Every later step works on the Unicode form, and the target charset is applied once
            // at the end; case changes run before diacritic removal.
            var normalized = CharsetConverter.ToUnicode(input, options.SourceCharset);

            if (options.NormalizeWhitespace)
                normalized = NormalizeWhitespace(normalized);

            if (options.CaseMode != CaseConversionMode.None)
                normalized = ConvertCase(normalized, options.CaseMode);

            if (options.RemoveDiacritics)
                normalized = CharsetConverter.RemoveDiacritics(normalized);

            return CharsetConverter.FromUnicode(normalized, options.TargetCharset);
        }

        // ---------------------------------------------------------------
        // Detection (char table scanning + regex scoring)
        // ---------------------------------------------------------------
        [GeneratedRegex("&#\\d+;")]
        private static partial Regex NcrDecDetectRegex();

        [GeneratedRegex("&#[xX][0-9a-fA-F]+;")]
        private static partial Regex NcrHexDetectRegex();

        [GeneratedRegex(@"[aAeEoOuUyY][\u00F9\u00F8\u00FB\u00F5\u00EF\u00EA\u00E9\u00E8\u00FA\u00FC\u00EB\u00E2\u00E1\u00E0\u00E5\u00E3\u00E4\u00D9\u00D8\u00DB\u00D5\u00CF\u00CA\u00C9\u00C8\u00DA\u00DC\u00CB\u00C2\u00C1\u00C0\u00C5\u00C3\u00C4]")]
        private static partial Regex VniDetectRegex();

        [GeneratedRegex(@"(?:[aAeEoOuUyYiI][\^\(\+]['`?~.]?|dd|DD)")]
        private static partial Regex ViqrDetectRegex();

        /// <summary>
        /// Checks run in priority order and the first match wins, so text containing any hex NCR is
        /// reported as NcrHex whatever else it holds.
        /// </summary>
        public static VietnameseCharset DetectCharset(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return VietnameseCharset.Unicode;

            if (NcrHexDetectRegex().IsMatch(text)) return VietnameseCharset.NcrHex;
            if (NcrDecDetectRegex().IsMatch(text)) return VietnameseCharset.NcrDecimal;

            // Unicode having combining marks
            foreach (var ch in text)
            {
                if (ch >= 0x0300 && ch <= 0x036F)
                    return VietnameseCharset.UnicodeCompound;
            }

            // Unicode Latin Extended-A/B Vietnamese block detection
            int unicodeScore = 0;
            foreach (var ch in text)
            {
                // 'Ạ' to 'ỹ' spans U+1EA0 to U+1EF9, the precomposed Vietnamese letters; one hit
                // settles on Unicode before any legacy scoring.
                if (ch is 'Ă' or 'ă' or 'Đ' or 'đ' or 'Ơ' or 'ơ' or 'Ư' or 'ư' ||
                    (ch >= 'Ạ' && ch <= 'ỹ'))
                {
                    unicodeScore++;
                }
            }
            if (unicodeScore > 0) return VietnameseCharset.Unicode;

            int vniHits = VniDetectRegex().Matches(text).Count;
            int tcvnHits = 0;
            foreach (var ch in text)
            {
                if (ch is 'µ' or '¸' or '¹' or '¾' or 'Ê' or 'Õ' or 'ã' or 'è' or
                    '¨' or '©' or 'ª' or '«' or '¬' or '\u00AD' or '®')
                    tcvnHits++;
            }

            // A tie between the VNI and TCVN3 counts goes to VNI; TCVN3 wins only with strictly
            // more hits, e.g. 2 VNI against 3 TCVN3.
            if (vniHits > 0 && vniHits >= tcvnHits) return VietnameseCharset.VniWindows;
            if (tcvnHits > 0) return VietnameseCharset.Tcvn3;

            int viqrHits = ViqrDetectRegex().Matches(text).Count;
            // Each vowel-plus-mark sequence or each 'dd'/'DD' counts as one hit, and two are
            // needed, so a single such sequence in ASCII text still reports Unicode.
            if (viqrHits >= 2) return VietnameseCharset.Viqr;

            return VietnameseCharset.Unicode;
        }

        // ---------------------------------------------------------------
        // Case conversion
        // ---------------------------------------------------------------
        public static string ConvertCase(string text, CaseConversionMode mode)
        {
            if (string.IsNullOrEmpty(text)) return text;

            return mode switch
            {
                CaseConversionMode.UpperCase => text.ToUpper(ViCulture),
                CaseConversionMode.LowerCase => text.ToLower(ViCulture),
                CaseConversionMode.TitleCase => ToTitleCase(text),
                CaseConversionMode.SentenceCase => ToSentenceCase(text),
                _ => text
            };
        }

        /// <summary>
        /// Lowercases all text, then capitalizes letters after whitespace, a listed opening mark, a
        /// hyphen or a slash: "xin CHÀO-bạn" becomes "Xin Chào-Bạn". Digits end a word start, so
        /// "3rd" stays "3rd".
        /// </summary>
        private static string ToTitleCase(string text)
        {
            var lower = text.ToLower(ViCulture);
            var sb = new System.Text.StringBuilder(lower.Length);
            bool startOfWord = true;

            foreach (var ch in lower)
            {
                if (char.IsLetter(ch))
                {
                    sb.Append(startOfWord ? char.ToUpper(ch, ViCulture) : ch);
                    startOfWord = false;
                }
                else
                {
                    sb.Append(ch);
                    startOfWord = char.IsWhiteSpace(ch) || ch is '"' or '(' or '-' or '/' or '[' or '“';
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The flag stays set across non-letters until a letter appears, so "1. hello. WORLD"
        /// becomes "1. Hello. World"; only '.', '!', '?' and line breaks set it again.
        /// </summary>
        private static string ToSentenceCase(string text)
        {
            var lower = text.ToLower(ViCulture);
            var sb = new System.Text.StringBuilder(lower.Length);
            bool startOfSentence = true;

            foreach (var ch in lower)
            {
                if (startOfSentence && char.IsLetter(ch))
                {
                    sb.Append(char.ToUpper(ch, ViCulture));
                    startOfSentence = false;
                }
                else
                {
                    sb.Append(ch);
                    if (ch is '.' or '!' or '?' or '\n' or '\r')
                        startOfSentence = true;
                }
            }
            return sb.ToString();
        }

        // ---------------------------------------------------------------
        // Whitespace normalization + file conversion helpers
        // ---------------------------------------------------------------
        [GeneratedRegex(@"[ \t]{2,}")]
        private static partial Regex MultiSpaceRegex();

        /// <summary>
        /// Trims each line and collapses inner runs to one space; empty lines are kept, and text
        /// must not be null. Line endings come out as Environment.NewLine.
        /// </summary>
        public static string NormalizeWhitespace(string text)
        {
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (var i = 0; i < lines.Length; i++)
                lines[i] = MultiSpaceRegex().Replace(lines[i].Trim(), " ");
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// The input is decoded as UTF-8 and the output is written as UTF-8 without a byte order
        /// mark.
        /// </summary>
        public static void ConvertFile(string inputPath, string outputPath, ToolkitOptions options)
        {
            var content = File.ReadAllText(inputPath, System.Text.Encoding.UTF8);
            var converted = Process(content, options);
            File.WriteAllText(outputPath, converted, new System.Text.UTF8Encoding(false));
        }
    }
}
