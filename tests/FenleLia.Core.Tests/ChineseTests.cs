/*
 * Tests the Chinese input engine through TypingHost, along with the dictionaries, the
 * simplified/traditional converter and the saved user dictionary. Engine tests feed key strings
 * and compare the committed text, and the paging test calls ProcessChar and the page methods
 * directly. The user-dictionary tests depend on static state in ChineseUserDictionary. StartAgain
 * clears that state through reflection so the next call behaves like a fresh run. While a data
 * file is held open with FileShare.None, the tests check that it is not saved over.
 */
using System.Reflection;
using FenleLia.Core.Conversion;
using FenleLia.Core.Engines;
using FenleLia.Core.Models;
using FenleLia.Typing;

namespace FenleLia.Core.Tests;

public class ChineseTests
{
    /// <summary>
    /// One default settings object is shared by every test here, and none of them change it.
    /// </summary>
    private static readonly AppSettings Settings = new();

    /// <summary>
    /// A digit picks the candidate at that position on the current page, and a space picks the
    /// first candidate.
    /// </summary>
    [Theory]
    [InlineData(ChineseInputMode.PinyinSimplified, "nihao1", "你好")]
    [InlineData(ChineseInputMode.PinyinSimplified, "xiexie ", "谢谢")]
    [InlineData(ChineseInputMode.PinyinTraditional, "xiexie ", "謝謝")]
    [InlineData(ChineseInputMode.HanVietTraditional, "viet1", "越")]
    public void Candidates_are_picked_by_digit_or_space(ChineseInputMode mode, string keys, string expected)
    {
        Assert.Equal(expected, TypingHost.Type(new ChinesePinyinEngine(mode), keys, Settings));
    }

    [Fact]
    public void Paging_turns_with_equals_and_minus_and_digits_pick_on_the_shown_page()
    {
        var engine = new ChinesePinyinEngine(ChineseInputMode.PinyinSimplified);
        TypingHost.Type(engine, "zh", Settings);
        // The short prefix "zh" gives more than one page of candidates, which the paging steps
        // need.
        Assert.True(engine.TotalPages > 1);
        // Index PageSize is the first candidate on the second page. It is kept to check the digit
        // pick at the end.
        var second = engine.CurrentCandidates[engine.PageSize];

        // Turning a page removes nothing and inserts nothing, shown as Replace(0, "").
        Assert.Equal(InputProcessResult.Replace(0, ""), engine.ProcessChar('=', Settings));
        Assert.Equal(1, engine.PageIndex);
        engine.ProcessChar('-', Settings);
        engine.ProcessChar('-', Settings);
        // From page 1, two presses of '-' stop at page 0 instead of going below it.
        Assert.Equal(0, engine.PageIndex);
        engine.NextPage();
        // Digit 1 picks the first candidate on the page now shown and replaces the two typed keys
        // "zh".
        Assert.Equal(InputProcessResult.Replace(2, second), engine.ProcessChar('1', Settings));
    }

    [Fact]
    public void A_picked_candidate_moves_to_the_front_next_time()
    {
        var engine = new ChinesePinyinEngine(ChineseInputMode.PinyinSimplified);
        Assert.Equal("认", TypingHost.Type(engine, "ren2", Settings));
        // After "认" is picked with digit 2, a plain space picks it as well, so the pick moved it
        // to the front.
        Assert.Equal("认", TypingHost.Type(engine, "ren ", Settings));

        // A frequency file that is locked when the next run first reads it is read again at the
        // next pick instead of being overwritten.
        var count = ChineseUserDictionary.GetFrequency("ren", "认");
        // Clearing the loaded flag and the Frequencies map makes the next pick read
        // chinese_freq.json again.
        StartAgain("Frequencies");
        using (File.Open(Path.Combine(SettingsStore.GetAppDataDirectory(), "chinese_freq.json"), FileMode.Open, FileAccess.Read, FileShare.None))
        {
            // While the file is locked, the stored counts are unavailable, so "人" comes first
            // again.
            Assert.Equal("人", TypingHost.Type(engine, "ren ", Settings));
        }
        Assert.Equal("认", TypingHost.Type(engine, "ren ", Settings));
        // The count read after unlocking is the earlier one, and this pick adds exactly one to it.
        Assert.Equal(count + 1, ChineseUserDictionary.GetFrequency("ren", "认"));
    }

    [Fact]
    public void Imported_custom_entries_come_first_and_are_counted_once()
    {
        var file = Path.GetTempFileName();
        // Only "Qwzx=甲,乙" is a valid entry. The comment line and the line with no '=' are skipped,
        // which gives 2 imported candidates.
        File.WriteAllLines(file, ["# comment", "Qwzx=甲,乙", "no separator"]);

        Assert.Equal(2, ChineseUserDictionary.ImportCustomDictionary(file));
        // Importing the same file again adds nothing, since both entries already exist.
        Assert.Equal(0, ChineseUserDictionary.ImportCustomDictionary(file));
        // The mixed-case key "Qwzx" is found by the lower-case lookup "qwzx".
        Assert.Equal(["甲", "乙"], ChineseDictionary.LookupPinyin("qwzx", traditional: false));

        // The app's own file, locked when the next run first reads it, is not saved over by an import.
        StartAgain("CustomEntries");
        using (File.Open(Path.Combine(SettingsStore.GetAppDataDirectory(), "custom_chinese.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
        {
            // While custom_chinese.txt is locked, nothing loads, so no custom matches are found.
            Assert.Empty(ChineseUserDictionary.GetCustomMatches("qwzx"));
        }
        File.WriteAllLines(file, ["qwzy=丙"]);
        Assert.Equal(1, ChineseUserDictionary.ImportCustomDictionary(file));
        // The later import read the existing file first, so the earlier entries remain next to the
        // new one.
        Assert.Equal(["甲", "乙"], ChineseUserDictionary.GetCustomMatches("qwzx"));
    }

    /// <summary>Forgets what the user dictionary has loaded, as a new run of the program would.</summary>
    private static void StartAgain(string loadedMap)
    {
        // The _loaded flag is cleared first and then the named private static map, so the next
        // call finds neither the loaded marker nor the old entries.
        typeof(ChineseUserDictionary).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
        ((System.Collections.IDictionary)typeof(ChineseUserDictionary).GetField(loadedMap, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Clear();
    }

    [Fact]
    public void Converter_maps_simplified_and_traditional_characters_and_keeps_others()
    {
        Assert.Equal("漢字", ChineseConverter.ToTraditional("汉字"));
        Assert.Equal("汉字", ChineseConverter.ToSimplified("漢字"));
        // Characters with no mapping, including accented Latin letters, pass through unchanged.
        Assert.Equal("Hán 漢 x", ChineseConverter.ToTraditional("Hán 汉 x"));
        // Null input returns null instead of throwing.
        Assert.Null(ChineseConverter.ToSimplified(null!));
    }

    [Fact]
    public void Traditional_pinyin_lookup_offers_traditional_characters()
    {
        var engine = new ChinesePinyinEngine(ChineseInputMode.PinyinTraditional);
        TypingHost.Type(engine, "hanzi", Settings);
        Assert.Equal("漢字", engine.GetCurrentPageCandidates()[0]);
    }

    [Fact]
    public void Hanzi_readings_cover_both_scripts()
    {
        Assert.Equal("han tu", ChineseDictionary.HanziToHanViet("汉字"));
        Assert.Equal("ni hao shi jie", ChineseDictionary.HanziToPinyin("你好 世界"));
        // Each character is read separately and the readings are joined by single spaces. A space
        // in the input adds no extra separator, and "!" is kept as its own item.
        Assert.Equal("viet nam !", ChineseDictionary.HanziToHanViet("越南!"));
    }
}
