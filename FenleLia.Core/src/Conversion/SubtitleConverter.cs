/*
 * Converts the charset of subtitle text while leaving its structure untouched, sending only spoken
 * text through ToolkitService.Process with the caller's options. For SRT, lines that are blank,
 * integer indices or timestamp ranges are skipped whole. For ASS, only Dialogue lines change: the
 * text after the ninth comma is split around {...} override blocks, and only the pieces between
 * those blocks are processed.
 */
using System.Text.RegularExpressions;

namespace FenleLia.Core.Conversion
{
    /// <summary>
    /// Subtitle .srt / .ass Vietnamese charset conversion that preserves the
    /// structural content (timestamps, ASS override tags, indices).
    /// </summary>
    public static partial class SubtitleConverter
    {
        [GeneratedRegex(@"^\d{2}:\d{2}:\d{2}[,\.]\d{3}\s*-->\s*\d{2}:\d{2}:\d{2}[,\.]\d{3}")]
        private static partial Regex SrtTimestampRegex();

        /// <summary>
        /// The capture group makes Split keep each tag in the result, so "a{\b1}b" yields "a",
        /// "{\b1}", "b" and the line can be rebuilt in order.
        /// </summary>
        [GeneratedRegex(@"(\{[^}]*\})")]
        private static partial Regex AssTagRegex();

        // ---------------------------------------------------------------
        // SRT
        // ---------------------------------------------------------------
        public static string ConvertSrtContent(string content, ToolkitOptions options)
        {
            if (string.IsNullOrEmpty(content)) return content;

            var lines = content.Replace("\r\n", "\n").Split('\n');

            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (string.IsNullOrEmpty(line)) continue;
                // Any trimmed line that parses as an int counts as an index, not as text.
                if (int.TryParse(line, out _)) continue;          // subtitle index
                if (SrtTimestampRegex().IsMatch(line)) continue;  // timestamp

                // The untrimmed line is passed, so any surrounding spaces also go through Process.
                lines[i] = ToolkitService.Process(lines[i], options);
            }

            // Output uses Environment.NewLine whatever line endings the input used.
            return string.Join(Environment.NewLine, lines);
        }

        // ---------------------------------------------------------------
        // ASS
        // ---------------------------------------------------------------
        public static string ConvertAssContent(string content, ToolkitOptions options)
        {
            if (string.IsNullOrEmpty(content)) return content;

            var lines = content.Replace("\r\n", "\n").Split('\n');

            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (!line.StartsWith("Dialogue:", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Locate the 9th comma — the text field begins right after it.
                var commaCount = 0;
                var textStart = -1;
                for (var c = 0; c < line.Length; c++)
                {
                    if (line[c] != ',') continue;
                    commaCount++;
                    if (commaCount == 9)
                    {
                        textStart = c + 1;
                        break;
                    }
                }

                // Lines with fewer than nine commas, or with an empty text field, are left alone.
                if (textStart < 0 || textStart >= line.Length)
                    continue;

                // The prefix keeps the ninth comma, and commas inside the text itself stay in
                // textPart.
                var prefix = line[..textStart];
                var textPart = line[textStart..];

                var parts = AssTagRegex().Split(textPart);
                var sb = new System.Text.StringBuilder(textPart.Length);

                foreach (var part in parts)
                {
                    if (part.StartsWith('{') && part.EndsWith('}'))
                        sb.Append(part);
                    else
                        sb.Append(ToolkitService.Process(part, options));
                }

                lines[i] = prefix + sb;
            }

            return string.Join(Environment.NewLine, lines);
        }
    }
}
