/*
 * Tests OfficeDocumentConverter and SubtitleConverter on small files built in fresh temporary
 * folders. WriteZip builds a package from alternating entry names and XML strings, and ReadEntry
 * reads one entry back, so Office formats are checked at the XML level. The checks cover four
 * things. TCVN3 text must come out as Unicode, and legacy font names must be replaced by the
 * chosen font or kept for a legacy target. RTF escapes and SRT and ASS subtitles must convert
 * correctly. Folder runs must report the right counts, make backups and list errors.
 */
using System.IO.Compression;
using System.Text;
using FenleLia.Core.Conversion;
using FenleLia.Core.Models;

namespace FenleLia.Core.Tests;

public class FileConversionTests
{
    /// <summary>
    /// Namespace URIs for WordprocessingML, SpreadsheetML and DrawingML, so the sample parts use
    /// real Office element names.
    /// </summary>
    private const string Wml = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private const string Sml = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private const string Dml = "http://schemas.openxmlformats.org/drawingml/2006/main";

    /// <summary>
    /// Only the source charset is set. The tests using these options expect Unicode output, so that
    /// is the default target.
    /// </summary>
    private static readonly ToolkitOptions Tcvn3ToUnicode = new() { SourceCharset = VietnameseCharset.Tcvn3 };

    /// <summary>
    /// A GUID folder name gives each test its own empty folder.
    /// </summary>
    private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Expects an even number of strings: an entry name, then that entry's text, repeated.
    /// </summary>
    private static void WriteZip(string path, params string[] namesAndXml)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        for (int i = 0; i < namesAndXml.Length; i += 2)
        {
            using var writer = new StreamWriter(zip.CreateEntry(namesAndXml[i]).Open());
            writer.Write(namesAndXml[i + 1]);
        }
    }

    private static string ReadEntry(string path, string name)
    {
        using var zip = ZipFile.OpenRead(path);
        using var reader = new StreamReader(zip.GetEntry(name)!.Open());
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Each row gives the part that holds the text and the part where the new font should appear.
    /// For .xlsx that second part is xl/styles.xml, while Word and PowerPoint name the font inline
    /// in the text part.
    /// </summary>
    [Theory]
    [InlineData(".docx", "word/document.xml", $"<w:document xmlns:w=\"{Wml}\"><w:r><w:rPr><w:rFonts w:ascii=\".VnTime\" w:cs=\"Arial\"/></w:rPr><w:t>TiÕng ViÖt</w:t></w:r></w:document>", "word/document.xml", "Times New Roman")]
    [InlineData(".xlsx", "xl/sharedStrings.xml", $"<sst xmlns=\"{Sml}\"><si><t>TiÕng ViÖt</t></si></sst>", "xl/styles.xml", "Arial")]
    [InlineData(".pptx", "ppt/slides/slide1.xml", $"<p:sld xmlns:p=\"p\" xmlns:a=\"{Dml}\"><a:rPr><a:latin typeface=\".VnArial\"/></a:rPr><a:t>TiÕng ViÖt</a:t></p:sld>", "ppt/slides/slide1.xml", "Arial")]
    public void Office_documents_come_out_in_unicode_with_the_legacy_font_replaced(string ext, string textPart, string xml, string fontPart, string font)
    {
        var source = Path.Combine(NewFolder(), "in" + ext);
        // A styles.xml naming a VNI font is added to every package, so for .docx and .pptx it is
        // just an extra part.
        WriteZip(source, textPart, xml, "xl/styles.xml", $"<styleSheet xmlns=\"{Sml}\"><font><name val=\"VNI-Times\"/></font></styleSheet>");
        var target = Path.ChangeExtension(source, ".out" + ext);

        OfficeDocumentConverter.ConvertAnyFile(source, target, Tcvn3ToUnicode, font);

        Assert.Contains("Tiếng Việt", ReadEntry(target, textPart));
        var fonts = ReadEntry(target, fontPart);
        Assert.Contains(font, fonts);
        Assert.DoesNotContain(".Vn", fonts);
        Assert.DoesNotContain("VNI-", fonts);
    }

    [Fact]
    public void Font_is_kept_when_the_target_is_a_legacy_charset_and_in_place_conversion_works()
    {
        var path = Path.Combine(NewFolder(), "a.docx");
        WriteZip(path, "word/document.xml", $"<w:document xmlns:w=\"{Wml}\"><w:rFonts w:ascii=\".VnTime\"/><w:t>Tiếng</w:t></w:document>");

        // Source and target are the same path, which tests in-place conversion. The source charset
        // keeps its default, so Unicode is encoded to TCVN3.
        OfficeDocumentConverter.ConvertDocx(path, path, new ToolkitOptions { TargetCharset = VietnameseCharset.Tcvn3 });

        var xml = ReadEntry(path, "word/document.xml");
        Assert.Contains("TiÕng", xml);
        // With a legacy target, the .VnTime font name stays.
        Assert.Contains(".VnTime", xml);
    }

    [Fact]
    public void Rtf_escapes_are_decoded_and_unicode_written_as_escapes()
    {
        var folder = NewFolder();
        // Written as ASCII so that \'d5 stays a hex byte escape in the file.
        File.WriteAllText(Path.Combine(folder, "a.rtf"), @"{\rtf1{\fonttbl{\f0 .VnTime;}}\f0 Ti\'d5ng}", Encoding.ASCII);

        OfficeDocumentConverter.ConvertAnyFile(Path.Combine(folder, "a.rtf"), Path.Combine(folder, "b.rtf"), Tcvn3ToUnicode);

        Assert.Equal(@"{\rtf1{\fonttbl{\f0 Times New Roman;}}\f0 Ti\u7871?ng}", File.ReadAllText(Path.Combine(folder, "b.rtf")));

        // Bytes the charset leaves are read in the declared code page, and only the font table
        // takes the new font name.
        File.WriteAllText(Path.Combine(folder, "c.rtf"), @"{\rtf1\ansi\ansicpg1252{\fonttbl{\f0 VNI-Times;}}\f0 \'93Vie\'e4t\'94 at site.vn now;}", Encoding.ASCII);
        OfficeDocumentConverter.ConvertAnyFile(Path.Combine(folder, "c.rtf"), Path.Combine(folder, "d.rtf"), new ToolkitOptions { SourceCharset = VietnameseCharset.VniWindows });
        // \'93 and \'94 have no VNI meaning, so they are read as cp1252 curly quotes (8220 and
        // 8221). The "e" before \'e4 combines with that byte under VNI to give "ệ" (7879).
        Assert.Equal(@"{\rtf1\ansi\ansicpg1252{\fonttbl{\f0 Times New Roman;}}\f0 \u8220?Vi\u7879?t\u8221? at site.vn now;}", File.ReadAllText(Path.Combine(folder, "d.rtf")));
    }

    [Fact]
    public void Subtitles_keep_indices_timings_and_tags()
    {
        var srt = string.Join("\n", "1", "00:00:01,000 --> 00:00:02,500", "TiÕng ViÖt", "");
        // The input uses bare \n, but output lines are joined with Environment.NewLine. The index
        // and timing lines pass through unconverted.
        Assert.Equal(string.Join(Environment.NewLine, "1", "00:00:01,000 --> 00:00:02,500", "Tiếng Việt", ""),
            SubtitleConverter.ConvertSrtContent(srt, Tcvn3ToUnicode));

        var ass = "Style: Õ\r\nDialogue: 0,0:00:01.00,0:00:02.00,Default,,0,0,0,,{\\fnÕ}TiÕng, ViÖt\r\nDialogue: short,Õ";
        // Only the text field of a full Dialogue line is converted, and the comma inside it does
        // not split it. The Style line, the {\fn…} override tag and the Dialogue line with too few
        // fields all keep their Õ.
        Assert.Equal(string.Join(Environment.NewLine, "Style: Õ", "Dialogue: 0,0:00:01.00,0:00:02.00,Default,,0,0,0,,{\\fnÕ}Tiếng, Việt", "Dialogue: short,Õ"),
            SubtitleConverter.ConvertAssContent(ass, Tcvn3ToUnicode));
    }

    [Fact]
    public void Folder_run_counts_files_backs_up_in_place_and_records_failures()
    {
        var folder = NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "a.txt"), "TiÕng");
        File.WriteAllText(Path.Combine(folder, "sub", "b.srt"), "1\nViÖt");
        File.WriteAllText(Path.Combine(folder, "bad.docx"), "not a zip");
        File.WriteAllText(Path.Combine(folder, "c.png"), "ignored");

        // sub/b.srt is counted because subfolders are included, and the .png is not counted. That
        // gives 3 files in total: 2 converted and 1 failed, since bad.docx is not a zip.
        var report = OfficeDocumentConverter.ConvertFolder(folder, folder, Tcvn3ToUnicode);

        Assert.Equal((3, 2, 1), (report.TotalFiles, report.ConvertedFiles, report.FailedFiles));
        // The single error starts with the failing file's name followed by ": ".
        Assert.StartsWith("bad.docx: ", Assert.Single(report.Errors));
        Assert.Equal("Tiếng", File.ReadAllText(Path.Combine(folder, "a.txt")));
        // Converting into the same folder overwrites the file and keeps the original as a.txt.bak.
        Assert.Equal("TiÕng", File.ReadAllText(Path.Combine(folder, "a.txt.bak")));

        var target = Path.Combine(folder, "out");
        // With includeSubfolders false, only files directly in the given folder are converted. The
        // target folder "out" did not exist beforehand.
        var topOnly = OfficeDocumentConverter.ConvertFolder(Path.Combine(folder, "sub"), target, Tcvn3ToUnicode, includeSubfolders: false);
        Assert.Equal(1, topOnly.ConvertedFiles);
        Assert.Equal("1" + Environment.NewLine + "Việt", File.ReadAllText(Path.Combine(target, "b.srt")));
    }
}
