/*
 * Checks the Vietnamese charset converter, charset detection, case modes and the toolkit pipeline
 * against fixed samples. Each legacy charset is tested two ways. First, the phrase "Tiếng Việt" is
 * encoded from Unicode and decoded back. Second, each of the 73 lower- and upper-case Unicode
 * letters in CharsetTables makes a round trip. Other tests cover decomposed Unicode and numeric
 * character references. The last test runs ToolkitService.Process, which decodes the source
 * charset, applies the whitespace, case and diacritic options, and encodes to the target charset.
 */
using FenleLia.Core.Conversion;
using FenleLia.Core.Models;

namespace FenleLia.Core.Tests;

public class CharsetTests
{
    [Theory]
    [InlineData(VietnameseCharset.VniWindows, "Tieáng Vieät")]
    [InlineData(VietnameseCharset.Tcvn3, "TiÕng ViÖt")]
    [InlineData(VietnameseCharset.Viqr, "Tie^'ng Vie^.t")]
    [InlineData(VietnameseCharset.Viscii, "Tiªng Vi®t")]
    [InlineData(VietnameseCharset.Vps, "Ti\u0089ng Vi\u008Ct")]
    [InlineData(VietnameseCharset.BkHcm1, "Tiäng Vièt")]
    [InlineData(VietnameseCharset.BkHcm2, "Tiïëng Viïåt")]
    [InlineData(VietnameseCharset.VietWareX, "Tiãúng Viãût")]
    [InlineData(VietnameseCharset.VietWareF, "TiÕng ViÖt")]
    [InlineData(VietnameseCharset.NcrDecimal, "Ti&#7871;ng Vi&#7879;t")]
    [InlineData(VietnameseCharset.NcrHex, "Ti&#x1EBF;ng Vi&#x1EC7;t")]
    [InlineData(VietnameseCharset.NoDiacritics, "Tieng Viet")]
    public void Known_word_converts_both_ways(VietnameseCharset charset, string encoded)
    {
        Assert.Equal(encoded, CharsetConverter.Convert("Tiếng Việt", VietnameseCharset.Unicode, charset));
        // Decoding is skipped for NoDiacritics because stripping marks loses information: "Tieng
        // Viet" cannot say which letters carried marks.
        if (charset != VietnameseCharset.NoDiacritics)
            Assert.Equal("Tiếng Việt", CharsetConverter.Convert(encoded, charset, VietnameseCharset.Unicode));
    }

    /// <summary>
    /// Each table-based legacy charset, with its lower- and upper-case code tables. The theory
    /// below only compares the two tables index by index.
    /// </summary>
    public static TheoryData<VietnameseCharset, string[], string[]> Tables => new()
    {
        { VietnameseCharset.VniWindows, CharsetTables.VniLower, CharsetTables.VniUpper },
        { VietnameseCharset.Tcvn3, CharsetTables.Tcvn3Lower, CharsetTables.Tcvn3Upper },
        { VietnameseCharset.Viqr, CharsetTables.ViqrLower, CharsetTables.ViqrUpper },
        { VietnameseCharset.Viscii, CharsetTables.VisciiLower, CharsetTables.VisciiUpper },
        { VietnameseCharset.Vps, CharsetTables.VpsLower, CharsetTables.VpsUpper },
        { VietnameseCharset.BkHcm1, CharsetTables.BkHcm1Lower, CharsetTables.BkHcm1Upper },
        { VietnameseCharset.BkHcm2, CharsetTables.BkHcm2Lower, CharsetTables.BkHcm2Upper },
        { VietnameseCharset.VietWareX, CharsetTables.VietWareXLower, CharsetTables.VietWareXUpper },
        { VietnameseCharset.VietWareF, CharsetTables.VietWareFLower, CharsetTables.VietWareFUpper },
    };

    [Theory]
    [MemberData(nameof(Tables))]
    public void Every_letter_survives_a_round_trip(VietnameseCharset charset, string[] lower, string[] upper)
    {
        // The loop bound is fixed at 73, so this guard makes the test fail at once if the Unicode
        // table changes size, instead of skipping letters or indexing past the end.
        Assert.Equal(73, CharsetTables.UnicodeLower.Length);
        for (int i = 0; i < 73; i++)
        {
            char l = CharsetTables.UnicodeLower[i], u = CharsetTables.UnicodeUpper[i];
            // A lower-case letter must come back exactly after encoding and decoding.
            Assert.Equal(l.ToString(), CharsetConverter.ToUnicode(CharsetConverter.FromUnicode(l.ToString(), charset), charset));
            // A capital written with the lower-case code decodes to the lower-case letter.
            var expected = upper[i] == lower[i] ? l : u;
            Assert.Equal(expected.ToString(), CharsetConverter.ToUnicode(CharsetConverter.FromUnicode(u.ToString(), charset), charset));
        }
    }

    [Fact]
    public void Compound_unicode_and_ncr_decode_to_precomposed_text()
    {
        // NFD splits each precomposed letter into a base letter plus combining marks. For example,
        // "ế" becomes "e" + U+0302 + U+0301, and the UnicodeCompound output must equal that.
        var nfd = "Tiếng Việt".Normalize(System.Text.NormalizationForm.FormD);
        Assert.Equal(nfd, CharsetConverter.Convert("Tiếng Việt", VietnameseCharset.Unicode, VietnameseCharset.UnicodeCompound));
        Assert.Equal("Tiếng Việt", CharsetConverter.ToUnicode(nfd, VietnameseCharset.UnicodeCompound));
        // A negative number and a lone surrogate (D800) are not valid characters, so those
        // references are left as written.
        Assert.Equal("ạ &#-1; &#xD800;", CharsetConverter.ToUnicode("&#7841; &#-1; &#xD800;", VietnameseCharset.NcrDecimal));
        // The hex prefix is also accepted with a capital X.
        Assert.Equal("é", CharsetConverter.ToUnicode("&#Xe9;", VietnameseCharset.NcrHex));
        // A character outside the Basic Multilingual Plane is written as one reference to its full
        // code point, not as two surrogate references.
        Assert.Equal("&#128512;", CharsetConverter.FromUnicode("😀", VietnameseCharset.NcrDecimal));
        Assert.Equal("😀", CharsetConverter.ToUnicode(CharsetConverter.FromUnicode("😀", VietnameseCharset.NcrHex), VietnameseCharset.NcrHex));
    }

    /// <summary>
    /// The TCVN3 sample is spelled the same as the VietWareF sample above, so detection must choose
    /// Tcvn3 for it. Plain ASCII and whitespace-only input are reported as Unicode.
    /// </summary>
    [Theory]
    [InlineData("TiÕng ViÖt", VietnameseCharset.Tcvn3)]
    [InlineData("Tieáng Vieät", VietnameseCharset.VniWindows)]
    [InlineData("Tie^'ng Vie^.t", VietnameseCharset.Viqr)]
    [InlineData("ddi", VietnameseCharset.Unicode)]
    [InlineData("Ti&#x1EBF;ng &#7879;", VietnameseCharset.NcrHex)]
    [InlineData("Ti&#7871;ng", VietnameseCharset.NcrDecimal)]
    [InlineData("Tie\u0302\u0301ng", VietnameseCharset.UnicodeCompound)]
    [InlineData("Tiếng Việt", VietnameseCharset.Unicode)]
    [InlineData("  ", VietnameseCharset.Unicode)]
    public void Detection_recognises_the_charset(string text, VietnameseCharset expected)
    {
        Assert.Equal(expected, ToolkitService.DetectCharset(text));
    }

    /// <summary>
    /// The input mixes cases so each mode shows. Neither sentence nor title case capitalises the
    /// "s" after an apostrophe or the "d" after a digit, and None returns the input unchanged.
    /// </summary>
    [Theory]
    [InlineData(CaseConversionMode.UpperCase, "ĐƯỜNG ĐI. IT'S 3D")]
    [InlineData(CaseConversionMode.LowerCase, "đường đi. it's 3d")]
    [InlineData(CaseConversionMode.SentenceCase, "Đường đi. It's 3d")]
    [InlineData(CaseConversionMode.TitleCase, "Đường Đi. It's 3d")]
    [InlineData(CaseConversionMode.None, "đường ĐI. it's 3D")]
    public void Case_modes(CaseConversionMode mode, string expected)
    {
        Assert.Equal(expected, ToolkitService.ConvertCase("đường ĐI. it's 3D", mode));
    }

    [Fact]
    public void Process_decodes_then_cleans_then_encodes()
    {
        var options = new ToolkitOptions
        {
            SourceCharset = VietnameseCharset.Tcvn3,
            TargetCharset = VietnameseCharset.VniWindows,
            NormalizeWhitespace = true,
            CaseMode = CaseConversionMode.UpperCase,
        };
        // Trace: the ends are trimmed, runs of spaces and tabs collapse to one space, and the CRLF
        // with its surrounding spaces becomes a single Environment.NewLine. The decoded text is
        // then upper-cased and encoded as VNI.
        Assert.Equal("TIEÁNG" + Environment.NewLine + "VIEÄT NAM", ToolkitService.Process("  TiÕng \r\n ViÖt \t  Nam ", options));
        // With RemoveDiacritics on, no marks are left in the output, only plain capitals.
        options.RemoveDiacritics = true;
        Assert.Equal("TIENG", ToolkitService.Process("TiÕng", options));
    }
}
