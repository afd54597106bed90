using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using FenleLia.Core.Models;

namespace FenleLia.Core.Conversion;

/// <summary>
/// Converters for Office document formats (DOCX, XLSX, PPTX, RTF).
/// Uses direct ZIP/XML manipulation to avoid third-party dependencies.
/// </summary>
public static class OfficeDocumentConverter
{
    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private static readonly XNamespace S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
    /// <summary>
    /// IsLegacyVietnameseFont tests these against the trimmed, lower-cased name with an ordinal
    /// prefix match, so every entry must stay lower-case. "abc" catches any name that starts with
    /// those three letters.
    /// </summary>
    private static readonly string[] LegacyFontPrefixes = { ".vn", "vni-", "vni ", "vps ", "vps-", "bk ", "bkhcm", "vietware", "viscii", "abc" };

    #region DOCX (Word Document)

    /// <summary>
    /// Text is always converted. Font replacement runs only when the target charset is Unicode
    /// (precomposed) and targetUnicodeFont is not blank.
    /// </summary>
    public static void ConvertDocx(string inputPath, string outputPath, ToolkitOptions options,
        string targetUnicodeFont = "Times New Roman")
    {
        // Input and output resolving to the same file (ignoring case) cannot go straight to the
        // internal method, whose first step copies input onto output. The work goes to a sibling
        // file instead, e.g. "report.docx.mtkey_tmp".
        if (Path.GetFullPath(inputPath).Equals(Path.GetFullPath(outputPath), StringComparison.OrdinalIgnoreCase))
        {
            var temp = outputPath + ".mtkey_tmp";
            ConvertDocxInternal(inputPath, temp, options, targetUnicodeFont);
            // The original is replaced only after the temp archive has been fully written and
            // closed.
            File.Move(temp, outputPath, true);
        }
        else
        {
            ConvertDocxInternal(inputPath, outputPath, options, targetUnicodeFont);
        }
    }

    /// <summary>
    /// Works on a copy, so the source file is never opened for writing. Every XML part under word/
    /// is scanned, not only the main document.
    /// </summary>
    private static void ConvertDocxInternal(string inputPath, string outputPath, ToolkitOptions options,
        string targetUnicodeFont)
    {
        File.Copy(inputPath, outputPath, true);
        using var archive = ZipFile.Open(outputPath, ZipArchiveMode.Update);
        // The matching entries are collected into a list before any of them is opened.
        foreach (var entry in archive.Entries.Where(e => e.FullName.StartsWith("word/", StringComparison.OrdinalIgnoreCase) &&
                                                         e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList())
        {
            XDocument? doc;
            // PreserveWhitespace, together with DisableFormatting on save, keeps rewritten parts
            // free of added or dropped whitespace, including spaces inside text elements.
            using (var s = entry.Open()) doc = XDocument.Load(s, LoadOptions.PreserveWhitespace);

            bool changed = false;
            // Each w:t is converted on its own, so a word whose characters are split over several
            // runs is processed piece by piece.
            foreach (var tEl in doc.Descendants(W + "t"))
            {
                var original = tEl.Value;
                if (string.IsNullOrEmpty(original)) continue;
                var converted = ToolkitService.Process(original, options);
                // Only parts with an actual change are written back; the others keep their
                // original bytes.
                if (converted != original)
                {
                    tEl.Value = converted;
                    changed = true;
                }
            }

            if (options.TargetCharset is VietnameseCharset.Unicode && !string.IsNullOrWhiteSpace(targetUnicodeFont))
            {
                foreach (var fonts in doc.Descendants(W + "rFonts"))
                {
                    // The four rFonts slots are checked separately, so a run can end up with some
                    // slots replaced and others kept.
                    foreach (var attrName in new[] { W + "ascii", W + "hAnsi", W + "cs", W + "eastAsia" })
                    {
                        var attr = fonts.Attribute(attrName);
                        if (attr != null && IsLegacyVietnameseFont(attr.Value))
                        {
                            attr.Value = targetUnicodeFont;
                            changed = true;
                        }
                    }
                }
            }

            if (changed)
            {
                using var s = entry.Open();
                // The entry stream opens over the old contents. Without truncating, a shorter
                // document would leave the tail of the old XML after the new root.
                s.SetLength(0);
                doc.Save(s, SaveOptions.DisableFormatting);
            }
        }
    }

    #endregion

    #region XLSX (Excel Spreadsheet)

    public static void ConvertXlsx(string inputPath, string outputPath, ToolkitOptions options,
        string targetUnicodeFont = "Arial")
    {
        if (Path.GetFullPath(inputPath).Equals(Path.GetFullPath(outputPath), StringComparison.OrdinalIgnoreCase))
        {
            var temp = outputPath + ".mtkey_tmp";
            ConvertXlsxInternal(inputPath, temp, options, targetUnicodeFont);
            File.Move(temp, outputPath, true);
        }
        else
        {
            ConvertXlsxInternal(inputPath, outputPath, options, targetUnicodeFont);
        }
    }

    /// <summary>
    /// Same flow as Word: shared strings and worksheet parts (inline strings) are converted first,
    /// then font names in xl/styles.xml.
    /// </summary>
    private static void ConvertXlsxInternal(string inputPath, string outputPath, ToolkitOptions options,
        string targetUnicodeFont)
    {
        File.Copy(inputPath, outputPath, true);
        using var archive = ZipFile.Open(outputPath, ZipArchiveMode.Update);

        // Process shared strings and worksheets
        foreach (var entry in archive.Entries.Where(e => e.FullName.Equals("xl/sharedStrings.xml", StringComparison.OrdinalIgnoreCase) ||
                                                         e.FullName.StartsWith("xl/worksheets/", StringComparison.OrdinalIgnoreCase) &&
                                                         e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList())
        {
            XDocument? doc;
            using (var s = entry.Open()) doc = XDocument.Load(s, LoadOptions.PreserveWhitespace);

            bool changed = false;
            foreach (var tEl in doc.Descendants(S + "t"))
            {
                var original = tEl.Value;
                if (string.IsNullOrEmpty(original)) continue;
                var converted = ToolkitService.Process(original, options);
                if (converted != original)
                {
                    tEl.Value = converted;
                    changed = true;
                }
            }

            if (changed)
            {
                using var s = entry.Open();
                s.SetLength(0);
                doc.Save(s, SaveOptions.DisableFormatting);
            }
        }

        // Styles are handled once after the loop, because font names live in styles.xml and not in
        // the text parts. A workbook without that part keeps its fonts.
        if (options.TargetCharset is VietnameseCharset.Unicode && !string.IsNullOrWhiteSpace(targetUnicodeFont))
        {
            var stylesEntry = archive.GetEntry("xl/styles.xml");
            if (stylesEntry != null)
            {
                XDocument? stylesDoc;
                using (var s = stylesEntry.Open()) stylesDoc = XDocument.Load(s, LoadOptions.PreserveWhitespace);

                bool stylesChanged = false;
                // Font names sit in the val attribute of name elements in the spreadsheet
                // namespace.
                foreach (var nameEl in stylesDoc.Descendants(S + "name"))
                {
                    var attr = nameEl.Attribute("val");
                    if (attr != null && IsLegacyVietnameseFont(attr.Value))
                    {
                        attr.Value = targetUnicodeFont;
                        stylesChanged = true;
                    }
                }

                if (stylesChanged)
                {
                    using var s = stylesEntry.Open();
                    s.SetLength(0);
                    stylesDoc.Save(s, SaveOptions.DisableFormatting);
                }
            }
        }
    }

    #endregion

    #region PPTX (PowerPoint Presentation)

    public static void ConvertPptx(string inputPath, string outputPath, ToolkitOptions options,
        string targetUnicodeFont = "Arial")
    {
        if (Path.GetFullPath(inputPath).Equals(Path.GetFullPath(outputPath), StringComparison.OrdinalIgnoreCase))
        {
            var temp = outputPath + ".mtkey_tmp";
            ConvertPptxInternal(inputPath, temp, options, targetUnicodeFont);
            File.Move(temp, outputPath, true);
        }
        else
        {
            ConvertPptxInternal(inputPath, outputPath, options, targetUnicodeFont);
        }
    }

    /// <summary>
    /// Covers slides, notes pages and slide layouts. Typefaces are read from a:latin, a:ea and
    /// a:cs.
    /// </summary>
    private static void ConvertPptxInternal(string inputPath, string outputPath, ToolkitOptions options,
        string targetUnicodeFont)
    {
        File.Copy(inputPath, outputPath, true);
        using var archive = ZipFile.Open(outputPath, ZipArchiveMode.Update);

        foreach (var entry in archive.Entries.Where(e => (e.FullName.StartsWith("ppt/slides/", StringComparison.OrdinalIgnoreCase) ||
                                                          e.FullName.StartsWith("ppt/notesSlides/", StringComparison.OrdinalIgnoreCase) ||
                                                          e.FullName.StartsWith("ppt/slideLayouts/", StringComparison.OrdinalIgnoreCase)) &&
                                                         e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList())
        {
            XDocument? doc;
            using (var s = entry.Open()) doc = XDocument.Load(s, LoadOptions.PreserveWhitespace);

            bool changed = false;
            foreach (var tEl in doc.Descendants(A + "t"))
            {
                var original = tEl.Value;
                if (string.IsNullOrEmpty(original)) continue;
                var converted = ToolkitService.Process(original, options);
                if (converted != original)
                {
                    tEl.Value = converted;
                    changed = true;
                }
            }

            if (options.TargetCharset is VietnameseCharset.Unicode && !string.IsNullOrWhiteSpace(targetUnicodeFont))
            {
                foreach (var name in new[] { A + "latin", A + "ea", A + "cs" })
                {
                    foreach (var el in doc.Descendants(name))
                    {
                        // Theme references such as "+mn-lt" match no legacy prefix and are left as
                        // they are.
                        var attr = el.Attribute("typeface");
                        if (attr != null && IsLegacyVietnameseFont(attr.Value))
                        {
                            attr.Value = targetUnicodeFont;
                            changed = true;
                        }
                    }
                }
            }

            if (changed)
            {
                using var s = entry.Open();
                s.SetLength(0);
                doc.Save(s, SaveOptions.DisableFormatting);
            }
        }
    }

    #endregion

    #region RTF (Rich Text Format)

    /// <summary>
    /// After hex escapes are decoded, the whole file goes through ToolkitService.Process, control
    /// words included.
    /// </summary>
    public static void ConvertRtf(string inputPath, string outputPath, ToolkitOptions options,
        string targetUnicodeFont = "Times New Roman")
    {
        // RTF uses ANSI or \'xx hex codepage tables for Vietnamese legacy encodings.
        // We read as ANSI/Latin1 to parse escapes, process, then write back ASCII-safe.
        var text = File.ReadAllText(inputPath, Encoding.Latin1);

        // Decode RTF hex codepage \'xx back to Latin1 chars, preserving rest of text
        text = System.Text.RegularExpressions.Regex.Replace(text, @"\\'([0-9a-fA-F]{2})", m =>
        {
            // Latin1 maps each byte to the char with the same code, so \'e0 yields U+00E0, as if
            // the byte had been raw in the file.
            int b = Convert.ToInt32(m.Groups[1].Value, 16);
            return ((char)b).ToString();
        });

        // Replace legacy font names inside \fonttbl with target unicode font when converting to Unicode
        if (options.TargetCharset is VietnameseCharset.Unicode && !string.IsNullOrWhiteSpace(targetUnicodeFont))
        {
            // Applies inside the {\fonttbl ...} group (its braces balanced) where a name starting
            // ".Vn" or "VNI-" (any case) is directly followed by ';', e.g. "{\f0 .VnTime;}" becomes
            // "{\f0 Times New Roman;}". Body text such as "site.vn now;" stays as it is.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\{\\fonttbl(?>[^{}]+|\{(?<d>)|\}(?<-d>))*(?(d)(?!))\}",
                table => System.Text.RegularExpressions.Regex.Replace(table.Value,
                    @"(?i)(\.Vn[A-Za-z0-9\s\-]*|VNI-[A-Za-z0-9\s\-]*)(?=;)", targetUnicodeFont));
        }

        var processed = ToolkitService.Process(text, options);

        // Bytes 0x80-0x9F that the source charset did not take, such as \'93 for a left quote, are
        // read in the declared ANSI code page (\ansicpgN, else 1252) rather than as C1 controls.
#if NET
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
#endif
        var codePage = System.Text.RegularExpressions.Regex.Match(text, @"\\ansicpg(\d+)");
        var ansi = Encoding.GetEncoding(codePage.Success ? int.Parse(codePage.Groups[1].Value) : 1252);

        // Encode processed Unicode text to RTF unicode escapes with ? fallback chars
        var sb = new StringBuilder(processed.Length + 64);
        foreach (var c in processed)
        {
            var ch = c is >= '\u0080' and <= '\u009F' ? ansi.GetChars(new[] { (byte)c })[0] : c;
            if (ch > 127)
            {
                sb.Append("\\u").Append((int)ch).Append('?');
            }
            else
            {
                sb.Append(ch);
            }
        }

        // ASCII encoding loses nothing here because the loop above escaped every char above 127.
        File.WriteAllText(outputPath, sb.ToString(), Encoding.ASCII);
    }

    #endregion

    #region Batch File Processing & Folder Sync

    /// <summary>
    /// Picks the converter by extension, ignoring case. Any extension not listed falls through to
    /// ToolkitService.ConvertFile.
    /// </summary>
    public static void ConvertAnyFile(string inputPath, string outputPath, ToolkitOptions options,
        string targetUnicodeFont = "Times New Roman")
    {
        switch (Path.GetExtension(inputPath).ToLowerInvariant())
        {
            case ".docx":
                ConvertDocx(inputPath, outputPath, options, targetUnicodeFont);
                break;
            case ".xlsx":
                ConvertXlsx(inputPath, outputPath, options, targetUnicodeFont);
                break;
            case ".pptx":
                ConvertPptx(inputPath, outputPath, options, targetUnicodeFont);
                break;
            case ".rtf":
                ConvertRtf(inputPath, outputPath, options, targetUnicodeFont);
                break;
            case ".srt":
                {
                    // Subtitles are read as UTF-8, with a BOM honoured if present, and written
                    // back as UTF-8 without a BOM.
                    var content = File.ReadAllText(inputPath, Encoding.UTF8);
                    var converted = SubtitleConverter.ConvertSrtContent(content, options);
                    File.WriteAllText(outputPath, converted, new UTF8Encoding(false));
                }
                break;
            case ".ass":
            case ".ssa":
                {
                    var content = File.ReadAllText(inputPath, Encoding.UTF8);
                    var converted = SubtitleConverter.ConvertAssContent(content, options);
                    File.WriteAllText(outputPath, converted, new UTF8Encoding(false));
                }
                break;
            default:
                // Text-based & JSON files route through ToolkitService.ConvertFile
                ToolkitService.ConvertFile(inputPath, outputPath, options);
                break;
        }
    }

    /// <summary>
    /// Returns counts rather than throwing. A failing file is recorded and the rest still run, so
    /// total always equals successCount + failCount.
    /// </summary>
    public static BatchConvertReport ConvertFolder(string sourceFolder, string targetFolder, ToolkitOptions options,
        bool includeSubfolders = true, bool createBackupIfInPlace = true, string targetUnicodeFont = "Times New Roman")
    {
        var supportedExts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".txt", ".csv", ".md", ".html", ".htm", ".xml",
            ".srt", ".ass", ".ssa",
            ".json",
            ".docx", ".xlsx", ".pptx", ".rtf"
        };

        var searchOption = includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        // The file list is fixed before any conversion. Outputs and .bak files written during the
        // run are never picked up, even when the target lies inside the source.
        var files = Directory.EnumerateFiles(sourceFolder, "*.*", searchOption)
                             .Where(f => supportedExts.Contains(Path.GetExtension(f)))
                             .ToList();

        int total = files.Count;
        int successCount = 0;
        int failCount = 0;
        var errors = new List<string>();

        // Trailing backslashes are trimmed so "C:\Docs\" and "C:\Docs" count as the same folder.
        bool inPlace = Path.GetFullPath(sourceFolder).TrimEnd('\\').Equals(Path.GetFullPath(targetFolder).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);

        foreach (var file in files)
        {
            try
            {
                // Keeps the subfolder layout in the target. In place, destPath equals file, and
                // the per-format converters handle that case.
                var relPath = Path.GetRelativePath(sourceFolder, file);
                var destPath = Path.Combine(targetFolder, relPath);
                var destDir = Path.GetDirectoryName(destPath);
                if (!string.IsNullOrEmpty(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                if (inPlace && createBackupIfInPlace)
                {
                    // The backup is taken before conversion and overwrites any earlier one, e.g.
                    // "notes.docx.bak". A second in-place run therefore backs up the already
                    // converted file.
                    File.Copy(file, file + ".bak", overwrite: true);
                }

                ConvertAnyFile(file, destPath, options, targetUnicodeFont);
                successCount++;
            }
            catch (Exception ex)
            {
                // Only the file name and message are kept; the exception itself is discarded.
                failCount++;
                errors.Add($"{Path.GetFileName(file)}: {ex.Message}");
            }
        }

        return new BatchConvertReport(total, successCount, failCount, errors);
    }

    #endregion

    /// <summary>
    /// Null or blank names are never legacy. The name is trimmed and lower-cased first, so "
    /// .VnTime" and "VNI-Times" both match.
    /// </summary>
    public static bool IsLegacyVietnameseFont(string fontName)
    {
        if (string.IsNullOrWhiteSpace(fontName)) return false;
        var f = fontName.Trim().ToLowerInvariant();
        foreach (var p in LegacyFontPrefixes)
        {
            if (f.StartsWith(p, StringComparison.Ordinal)) return true;
        }
        return false;
    }
}
