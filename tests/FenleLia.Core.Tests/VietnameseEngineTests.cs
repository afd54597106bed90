/*
 * Runs VietnameseEngine through TypingHost.Type with a key string and compares the text produced
 * under different AppSettings. In most tests a single setting is changed against the defaults. The
 * tests cover input methods, tone placement, undo by repeated keys, Backspace (\b) and Esc (\x1b),
 * restoring invalid or English words, sentence capitals, macros, symbol shortcuts and the engine
 * registry.
 */
using FenleLia.Core.Engines;
using FenleLia.Core.Models;
using FenleLia.Typing;

namespace FenleLia.Core.Tests;

public class VietnameseEngineTests
{
    /// <summary>
    /// Each call gets a new engine, so no composing state carries over between cases.
    /// </summary>
    private static string Type(string keys, AppSettings settings) => TypingHost.Type(new VietnameseEngine(), keys, settings);

    /// <summary>
    /// The Custom row shows that the default custom keymap uses VNI digits for vowel and đ marks
    /// and Telex letters for tones.
    /// </summary>
    [Theory]
    [InlineData(InputMethod.Telex, "tieesng vieejt dduwowfng ", "tiếng việt đường ")]
    [InlineData(InputMethod.Vni, "tie61ng vie65t d9u7o72ng ", "tiếng việt đường ")]
    [InlineData(InputMethod.Viqr, "tie^'ng vie^.t ddu+o+`ng ", "tiếng việt đường ")]
    [InlineData(InputMethod.Custom, "tie6sng vie6jt d9u7o7fng ", "tiếng việt đường ")]
    public void Input_methods_type_Vietnamese(InputMethod method, string keys, string expected)
    {
        Assert.Equal(expected, Type(keys, new AppSettings { InputMethod = method }));
    }

    [Fact]
    public void Custom_keymap_uses_the_configured_keys()
    {
        var settings = new AppSettings { InputMethod = InputMethod.Custom };
        settings.CustomKeymap.AcuteKey = '1';
        settings.CustomKeymap.CircumflexKey = 'q';
        Assert.Equal("tiếng ", Type("tieq1ng ", settings));
    }

    /// <summary>
    /// For a final "oa" or "uy", the modern rule puts the mark on the last vowel and the
    /// traditional rule on the first.
    /// </summary>
    [Theory]
    [InlineData(ToneRule.Modern, "hoà thuý ")]
    [InlineData(ToneRule.Traditional, "hòa thúy ")]
    public void Tone_rule_places_the_mark_on_final_oa_and_uy(ToneRule rule, string expected)
    {
        Assert.Equal(expected, Type("hoaf thuys ", new AppSettings { ToneRule = rule }));
    }

    [Fact]
    public void Tone_moves_when_the_word_grows()
    {
        // "hoaf" gives "hòa" under the traditional rule. The n then makes "oa" no longer final, so
        // the mark moves to "a".
        Assert.Equal("hoàn ", Type("hoafn ", new AppSettings { ToneRule = ToneRule.Traditional }));
    }

    /// <summary>
    /// Without free marking, an 's' after the final consonant is typed as a plain letter.
    /// </summary>
    [Theory]
    [InlineData(false, "ans ")]
    [InlineData(true, "án ")]
    public void Free_tone_marking_allows_a_tone_after_the_final_consonant(bool free, string expected)
    {
        Assert.Equal(expected, Type("ans ", new AppSettings { FreeToneMarking = free }));
    }

    [Theory]
    [InlineData(false, "cc nn ")]
    [InlineData(true, "ch ng ")]
    public void Quick_telex_expands_a_doubled_first_consonant(bool quick, string expected)
    {
        Assert.Equal(expected, Type("cc nn ", new AppSettings { QuickTelexEnabled = quick }));
    }

    [Fact]
    public void Repeating_a_modifier_undoes_it_and_types_the_key()
    {
        // Pressing a modifier key again undoes its mark and types the key: "ass" gives "as", "aaa"
        // gives "aa" and "ddd" gives "dd".
        Assert.Equal("as aa dd ", Type("ass aaa ddd ", new AppSettings()));
    }

    [Fact]
    public void Backspace_edits_the_word_being_composed()
    {
        // Backspace removes the t from "viêt", and j then puts the dot below on the remaining
        // "viê".
        Assert.Equal("việ", Type("vieet\bj", new AppSettings()));
    }

    [Fact]
    public void Esc_restores_the_typed_keys_and_locks_the_word()
    {
        var settings = new AppSettings();
        // Esc turns "việt" back into the typed keys "vieejt", and the word takes no more marks, so
        // s stays a plain letter.
        Assert.Equal("vieejts ", Type("vieejt\x1bs ", settings));
        settings.EscRestoreWord = false;
        Assert.Equal("việt ", Type("vieejt\x1b ", settings));
    }

    [Fact]
    public void Word_boundary_restores_invalid_and_English_words()
    {
        Assert.Equal("text ", Type("text ", new AppSettings { AutoRestoreInvalidWord = true }));
        // Without auto restore, the x in "text" acts as a tone key and stays applied.
        Assert.Equal("tẽt ", Type("text ", new AppSettings()));
        // A letter removed with backspace after a tone key is not typed back by the restore.
        Assert.Equal("mặ ", Type("mawtj\b ", new AppSettings { AutoRestoreInvalidWord = true, FreeToneMarking = true }));
        Assert.Equal("case ", Type("case ", new AppSettings { EnglishDictionaryExclusion = true }));
    }

    [Fact]
    public void Spell_check_leaves_words_starting_with_f_j_z_alone()
    {
        // Spell checking is on by default and keeps tone keys out of words starting with f. With
        // it off, "fas" takes the acute.
        Assert.Equal("fas ", Type("fas ", new AppSettings()));
        Assert.Equal("fá ", Type("fas ", new AppSettings { SpellCheckEnabled = false }));
    }

    [Fact]
    public void Sentence_capitals_follow_a_terminator()
    {
        // After '.' or '!' and a space, the first letter of the next word is capitalised.
        Assert.Equal("xin chào. Bạn! Tôi", Type("xin chaof. bajn! tooi", new AppSettings()));
        Assert.Equal("chào. bạn", Type("chaof. bajn", new AppSettings { AutoCapitalizeSentence = false }));
    }

    [Theory]
    [InlineData("vn ", "Việt Nam ")]
    [InlineData("Vn ", "Việt Nam ")]
    [InlineData("VN ", "VIỆT NAM ")]
    public void Macros_expand_with_smart_case(string keys, string expected)
    {
        // new AppSettings already holds a "vn" macro. A lower-case or capitalised key gives the
        // stored text, and all capitals gives all capitals.
        Assert.Equal(expected, Type(keys, new AppSettings { MacroEnabled = true }));
    }

    [Fact]
    public void Macros_stay_off_unless_enabled_and_follow_the_English_setting()
    {
        Assert.Equal("vn ", Type("vn ", new AppSettings()));
        // With Vietnamese typing off, macros expand only when MacroWhenEnglish is also set.
        var english = new AppSettings { MacroEnabled = true, VietnameseEnabled = false };
        Assert.Equal("vn ", Type("vn ", english));
        english.MacroWhenEnglish = true;
        Assert.Equal("Việt Nam ", Type("vn ", english));
    }

    [Fact]
    public void Symbol_shortcuts_resolve_known_codes_only()
    {
        // Only known codes after ':' are replaced, and only when SymbolShortcutsEnabled is set.
        var settings = new AppSettings { SymbolShortcutsEnabled = true };
        Assert.Equal("™ ", Type(":tm ", settings));
        Assert.Equal(":zzz ", Type(":zzz ", settings));
        Assert.Equal(":tm ", Type(":tm ", new AppSettings()));
    }

    [Fact]
    public void Registry_hands_the_engine_to_a_host_by_case_insensitive_id()
    {
        var registry = new InputEngineRegistry();
        registry.Register(new VietnameseEngine());
        registry.Register(new ChinesePinyinEngine(ChineseInputMode.PinyinSimplified));

        // Lookup by upper-case "VI" still finds the Vietnamese engine, and an unregistered id
        // gives null.
        Assert.Equal("Việt Nam ", TypingHost.Type(registry.Get("VI")!, "Vieejt Nam ", new AppSettings()));
        Assert.Null(registry.Get("ja"));
    }
}
