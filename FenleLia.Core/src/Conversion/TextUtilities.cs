using System.Globalization;
using System.Text.RegularExpressions;
using FenleLia.Core.Models;

namespace FenleLia.Core.Conversion
{
    /// <summary>Snapshot of basic text statistics.</summary>
    public readonly record struct TextStats(int Characters, int CharactersNoSpaces, int Words, int Lines);

    /// <summary>
    /// Pure text utilities: caps-lock fix, raw-typing retro conversion,
    /// number-to-words (for numerals/currency), remove duplicate lines, strip HTML tags,
    /// and simple document statistics.
    /// </summary>
    public static partial class TextUtilities
    {
        /// <summary>
        /// Casing uses vi-VN rather than the current culture, so results do not depend on the
        /// machine's locale.
        /// </summary>
        private static readonly CultureInfo ViCulture = CultureInfo.GetCultureInfo("vi-VN");

        // -----------------------------------------------------------------
        // FixCapsLock — swaps the case of each letter.
        // -----------------------------------------------------------------
        public static string FixCapsLock(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            var sb = new System.Text.StringBuilder(text.Length);
            foreach (var ch in text)
            {
                // Digits, punctuation and letters without case are copied as they are.
                if (char.IsUpper(ch))
                    sb.Append(char.ToLower(ch, ViCulture));
                else if (char.IsLower(ch))
                    sb.Append(char.ToUpper(ch, ViCulture));
                else
                    sb.Append(ch);
            }

            return sb.ToString();
        }

        // -----------------------------------------------------------------
        // RetroConvertRawTyping
        //
        // Takes raw text produced by typing with the Vietnamese engine turned
        // OFF (e.g. "coong") and reinterprets it through the Telex/VNI
        // keyboard rules so it becomes proper Vietnamese (e.g. "công").
        //
        // The raw text is re-fed character by character into a fresh engine
        // instance. Characters the engine does not handle are appended
        // unchanged.
        // -----------------------------------------------------------------
        public static string RetroConvertRawTyping(string rawText, InputMethod method = InputMethod.Telex, ToneRule toneRule = ToneRule.Modern)
        {
            if (string.IsNullOrEmpty(rawText)) return rawText;

            // A new engine per call, so no composition state from earlier text carries over.
            var engine = new FenleLia.Core.Engines.VietnameseEngine();
            // Fixed here regardless of the user's settings; macros and symbol shortcuts are off so
            // only the keyboard rules reshape the text.
            var settings = new AppSettings
            {
                VietnameseEnabled = true,
                InputMethod = method,
                ToneRule = toneRule,
                FreeToneMarking = true,
                SpellCheckEnabled = true,
                AutoRestoreInvalidWord = true,
                MacroEnabled = false,
                SymbolShortcutsEnabled = false
            };

            var sb = new System.Text.StringBuilder(rawText.Length);
            foreach (var ch in rawText)
            {
                var result = engine.ProcessChar(ch, settings);
                if (!result.Handled)
                {
                    sb.Append(ch);
                    continue;
                }

                // Clamped to what has been emitted so far, so a count larger than the buffer
                // cannot make Remove throw.
                if (result.BackspaceCount > 0)
                {
                    var removeLen = Math.Min(result.BackspaceCount, sb.Length);
                    sb.Remove(sb.Length - removeLen, removeLen);
                }

                sb.Append(result.ReplacementText);
            }

            return sb.ToString();
        }

        // -----------------------------------------------------------------
        // NumberToVietnameseWords (integer-only).
        // -----------------------------------------------------------------

        /// <summary>
        /// Converts an integer to Vietnamese words, e.g.
        /// <c>21</c> -> "Hai mươi mốt", <c>105</c> -> "Một trăm lẻ năm".
        /// Optionally appends the currency suffix " đồng" (e.g. <c>5000</c> ->
        /// "Năm nghìn đồng").
        /// </summary>
        public static string NumberToVietnameseWords(long number, bool appendCurrency = false)
        {
            // Zero needs its own case because the group loop below would produce no groups.
            if (number == 0L) return appendCurrency ? "Không đồng" : "Không";

            bool negative = number < 0;
            ulong remaining = (ulong)(negative ? -number : number);
            // Indexed by group position: group 0 has no suffix, group 4 is "nghìn tỷ" (10^12) and
            // group 6 "tỷ tỷ" (10^18), the largest a long reaches.
            string[] suffixes = { "", " nghìn", " triệu", " tỷ", " nghìn tỷ", " triệu tỷ", " tỷ tỷ" };

            List<int> groups = new();
            while (remaining > 0)
            {
                // Groups are stored least significant first, e.g. 1 234 567 -> [567, 234, 1].
                groups.Add((int)(remaining % 1000));
                remaining /= 1000;
            }

            var parts = new List<string>();
            for (int g = groups.Count - 1; g >= 0; g--)
            {
                int value = groups[g];
                // Zero groups are dropped whole, e.g. 1 000 005 -> "Một triệu không trăm lẻ năm".
                if (value == 0) continue;
                // Only the leading group omits "không trăm", e.g. 2005 -> "Hai nghìn không trăm lẻ
                // năm".
                bool readZeroHundred = g < groups.Count - 1;
                parts.Add(ReadThreeDigits(value, readZeroHundred) + suffixes[g]);
            }

            string result = string.Join(" ", parts).Trim();
            if (negative) result = "âm " + result;

            // Runs after the sign is added, so negatives start with "Âm".
            if (result.Length > 0)
                result = char.ToUpper(result[0], ViCulture) + result[1..];

            if (appendCurrency) result += " đồng";
            return result;
        }

        private static string ReadThreeDigits(int number, bool readZeroHundred)
        {
            string[] basic = { "không", "một", "hai", "ba", "bốn", "năm", "sáu", "bảy", "tám", "chín" };

            int hundreds = number / 100;
            int tens = (number % 100) / 10;
            int units = number % 10;

            var sb = new System.Text.StringBuilder();

            if (hundreds > 0 || readZeroHundred)
            {
                sb.Append(basic[hundreds]).Append(" trăm");
                // "lẻ" marks a zero tens digit before a nonzero unit: 105 -> "một trăm lẻ năm"; a
                // bare 5 stays "năm".
                if (tens == 0 && units > 0) sb.Append(" lẻ");
            }

            if (tens > 1)
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(basic[tens]).Append(" mươi");
            }
            else if (tens == 1)
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append("mười");
            }

            if (units > 0)
            {
                if (sb.Length > 0) sb.Append(' ');
                // 21 -> "hai mươi mốt" but 11 -> "mười một"; 15 -> "mười lăm" and 25 -> "hai mươi
                // lăm", while 105 keeps "năm" because tens is 0.
                if (units == 1 && tens > 1) sb.Append("mốt");
                else if (units == 5 && tens >= 1) sb.Append("lăm");
                else sb.Append(basic[units]);
            }

            return sb.ToString();
        }

        // -----------------------------------------------------------------
        // RemoveDuplicateLines — keep the first occurrence of each line.
        // -----------------------------------------------------------------
        public static string RemoveDuplicateLines(string text, bool ignoreCase = false)
        {
            if (string.IsNullOrEmpty(text)) return text;

            var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            var seen = new HashSet<string>(comparer);
            var kept = new List<string>();

            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
            {
                // Add returns false for a repeat, so order of first occurrences is kept; blank
                // lines are deduplicated too, and with ignoreCase the first spelling wins.
                if (seen.Add(line))
                    kept.Add(line);
            }

            return string.Join(Environment.NewLine, kept);
        }

        // -----------------------------------------------------------------
        // StripHtmlTags — removes <...> sections and decodes HTML entities.
        // -----------------------------------------------------------------
        [GeneratedRegex("<[^>]+>")]
        private static partial Regex HtmlTagRegex();

        public static string StripHtmlTags(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Tags are removed before entities are decoded, so "&lt;b&gt;" ends up as a literal
            // "<b>"; "<>" is not matched because at least one character is required inside.
            return System.Net.WebUtility.HtmlDecode(HtmlTagRegex().Replace(text, string.Empty));
        }

        // -----------------------------------------------------------------
        // ComputeStats — lightweight character/word/line counters.
        // -----------------------------------------------------------------
        [GeneratedRegex(@"\S+")]
        private static partial Regex WordTokenRegex();

        public static TextStats ComputeStats(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new TextStats(0, 0, 0, 0);

            // Counts UTF-16 code units, so a combining mark or a surrogate pair adds to the total
            // separately.
            int characters = text.Length;
            int charactersNoSpaces = text.Count(c => !char.IsWhiteSpace(c));
            int words = WordTokenRegex().Matches(text).Count;
            // A trailing newline adds an empty last line: "a\nb\n" counts 3; a lone '\r' is not a
            // break.
            int lines = text.Replace("\r\n", "\n").Split('\n').Length;

            return new TextStats(characters, charactersNoSpaces, words, lines);
        }
    }
}
