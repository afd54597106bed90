/*
 * Tests the plain-text helpers, Pali transliteration and the offline glossary against fixed inputs
 * and expected outputs. Most script conversions are checked in both directions, so each mapping
 * must agree with its reverse. The glossary tests check that each known word is listed only once.
 */
using FenleLia.Core.Conversion;
using FenleLia.Core.Models;

namespace FenleLia.Core.Tests;

public class TextAndScriptTests
{
    [Fact]
    public void Quick_fixes_swap_case_and_retype_forgotten_Vietnamese()
    {
        Assert.Equal("Hello Việt", TextUtilities.FixCapsLock("hELLO vIỆT"));
        // Only words with mark keys change, while "Nam" and "2" stay as typed. Without a method
        // argument, Telex keys are used.
        Assert.Equal("xin chào Việt Nam 2", TextUtilities.RetroConvertRawTyping("xin chaof Vieejt Nam 2"));
        Assert.Equal("tiếng việt", TextUtilities.RetroConvertRawTyping("tie61ng vie65t", InputMethod.Vni));
    }

    /// <summary>
    /// The rows cover several reading rules. A final 1 after twenty reads "mốt" and a 5 after ten
    /// reads "lăm". A zero tens digit reads "lẻ", and a zero hundreds digit in a larger number
    /// reads "không trăm". Currency adds "đồng".
    /// </summary>
    [Theory]
    [InlineData(0, false, "Không")]
    [InlineData(0, true, "Không đồng")]
    [InlineData(15, false, "Mười lăm")]
    [InlineData(21, false, "Hai mươi mốt")]
    [InlineData(105, false, "Một trăm lẻ năm")]
    [InlineData(2005, false, "Hai nghìn không trăm lẻ năm")]
    [InlineData(1000005, true, "Một triệu không trăm lẻ năm đồng")]
    [InlineData(-5, false, "Âm năm")]
    public void Numbers_to_words(long number, bool currency, string expected)
    {
        Assert.Equal(expected, TextUtilities.NumberToVietnameseWords(number, currency));
    }

    [Fact]
    public void Duplicate_lines_html_and_statistics()
    {
        var nl = Environment.NewLine;
        // By default duplicates are compared case-sensitively and blank lines are dropped. Each
        // kept line ends with Environment.NewLine, whatever line ending the input used.
        Assert.Equal($"a{nl}A{nl}", TextUtilities.RemoveDuplicateLines("a\r\nA\na\n\n"));
        Assert.Equal($"a{nl}", TextUtilities.RemoveDuplicateLines("a\nA\n", ignoreCase: true));
        Assert.Equal("x & <i>", TextUtilities.StripHtmlTags("<b>x</b> &amp; &lt;i&gt;"));
        Assert.Equal(new TextStats(6, 3, 3, 3), TextUtilities.ComputeStats("a b\nc\n"));
    }

    [Fact]
    public void Velthuis_and_iast_convert_both_ways()
    {
        const string iast = "Buddhaṃ saraṇaṃ gacchāmi ñāṇa";
        // Velthuis marks retroflex letters and the nasal with a leading '.', long vowels by
        // doubling, and ñ with '~'.
        Assert.Equal(iast, PaliScriptConverter.VelthuisToIast("Buddha.m sara.na.m gacchaami ~naa.na"));
        Assert.Equal("Buddha.m sara.na.m gacchaami ~naa.na", PaliScriptConverter.IastToVelthuis(iast));
    }

    [Theory]
    [InlineData("dhamma", "धम्म")]
    [InlineData("kai", "कै")]
    [InlineData("buddhaṃ", "बुद्धं")]
    [InlineData("ārya", "आर्य")]
    public void Iast_and_devanagari_convert_both_ways(string iast, string devanagari)
    {
        Assert.Equal(devanagari, PaliScriptConverter.IastToDevanagari(iast));
        Assert.Equal(iast, PaliScriptConverter.DevanagariToIast(devanagari));
    }

    [Fact]
    public void Iast_converts_to_the_southern_scripts()
    {
        // In the Thai result, the vowel sign for "e" stands before its consonant.
        Assert.Equal("เตธมฺม", PaliScriptConverter.IastToThai("tedhamma"));
        Assert.Equal("ဗုဒ္ဓ", PaliScriptConverter.IastToMyanmar("buddha"));
        Assert.Equal("ពុទ្ធ", PaliScriptConverter.IastToKhmer("buddha"));
        Assert.Equal("බුද්ධ", PaliScriptConverter.IastToSinhala("buddha"));
        // Empty input gives empty output.
        Assert.Equal("", PaliScriptConverter.IastToSinhala(""));
    }

    [Fact]
    public void Glossary_lists_each_known_word_once()
    {
        var hanzi = OfflineGlossary.LookupHanziGlossary("佛法佛x");
        // 佛 appears twice but is listed once, and x is not in the glossary, so there are two lines
        // in input order.
        Assert.Equal(2, hanzi.Count);
        Assert.Equal("  佛 : Phật (bậc giác ngộ)", hanzi[0]);
        // The Pali lookup ignores case and the trailing comma, and lists "Namo" once in the
        // glossary's spelling.
        Assert.Equal(["  Namo : Đảnh lễ, kính lễ, quy kính"], OfflineGlossary.LookupPaliGlossary("Namo namo, xyz."));
        // A word followed directly by a colon is not matched.
        Assert.Empty(OfflineGlossary.LookupPaliGlossary("namo:"));
    }
}
