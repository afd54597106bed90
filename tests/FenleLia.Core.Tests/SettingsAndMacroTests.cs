/*
 * Tests how SettingsStore saves, loads, backs up and repairs settings, how MacroManager looks up
 * macros and expands tokens, and how hotkeys are displayed and matched. A malformed or null
 * settings file gives defaults through Load but throws through ImportBackup. Macro keys match
 * without regard to case. The active profile's map is checked before the general Macros map, and
 * Macros is used only when the key is absent from the profile or the profile does not exist.
 */
using System.Text.Json;
using FenleLia.Core.Macros;
using FenleLia.Core.Models;

namespace FenleLia.Core.Tests;

public class SettingsAndMacroTests
{
    private static string TempFile(string content)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public void Settings_survive_save_and_load_and_a_backup()
    {
        var settings = new AppSettings { InputMethod = InputMethod.Vni, ThemeMode = AppThemeMode.Dark };
        // Stored as lower-case "ko" but read back as "KO", so the macro map ignores key case.
        settings.GetActiveMacroMap()["ko"] = "không";
        // The arguments are ctrl, shift, alt and a virtual-key code, so this binding is Alt alone.
        settings.Hotkeys.OpenToolkit = new HotkeyBinding(false, false, true, 0x54);
        var path = Path.GetTempFileName();

        SettingsStore.Save(settings, path);
        // Enums are written by name, not by number.
        Assert.Contains("\"Dark\"", File.ReadAllText(path));
        var loaded = SettingsStore.Load(path);
        Assert.Equal((InputMethod.Vni, AppThemeMode.Dark, "không"), (loaded.InputMethod, loaded.ThemeMode, loaded.GetActiveMacroMap()["KO"]));
        Assert.Equal("Alt + T", loaded.Hotkeys.OpenToolkit.FormatDisplay());
        // Clone keeps the macro map's case-insensitive lookup.
        Assert.Equal("không", settings.Clone().GetActiveMacroMap()["KO"]);

        SettingsStore.ExportBackup(settings, path);
        Assert.Equal(InputMethod.Vni, SettingsStore.ImportBackup(path).InputMethod);
    }

    [Theory]
    [InlineData("{ not json")]
    [InlineData("null")]
    public void A_bad_settings_file_gives_defaults(string content)
    {
        // Malformed JSON and a literal null both give a default settings object. ThemeMode System
        // shows that the defaults were used.
        Assert.Equal(AppThemeMode.System, SettingsStore.Load(TempFile(content)).ThemeMode);
    }

    [Fact]
    public void Explicit_nulls_in_the_file_are_repaired()
    {
        // Explicit nulls and a blank engine id are replaced by defaults, and "vi" is the default
        // engine id.
        var loaded = SettingsStore.Load(TempFile("{\"Macros\":null,\"Hotkeys\":null,\"CustomKeymap\":null,\"ActiveEngineId\":\" \"}"));
        Assert.NotNull(loaded.Macros);
        Assert.NotNull(loaded.Hotkeys);
        Assert.NotNull(loaded.CustomKeymap);
        Assert.Equal("vi", loaded.ActiveEngineId);

        // Keys that differ only in case become one instead of costing the whole file.
        loaded = SettingsStore.Load(TempFile("{\"ThemeMode\":\"Dark\",\"Macros\":{\"Ngay\":\"a\",\"ngay\":\"b\"}}"));
        // The later key's value ("b") wins, and the rest of the file, such as ThemeMode, still
        // loads.
        Assert.Equal((AppThemeMode.Dark, "b"), (loaded.ThemeMode, loaded.Macros["NGAY"]));
    }

    [Fact]
    public void A_bad_backup_import_throws()
    {
        // Unlike Load, ImportBackup does not fall back to defaults. A null document raises
        // InvalidDataException, and bad JSON raises a JsonException or a subtype of it.
        Assert.Throws<InvalidDataException>(() => SettingsStore.ImportBackup(TempFile("null")));
        Assert.ThrowsAny<JsonException>(() => SettingsStore.ImportBackup(TempFile("{ not json")));
    }

    [Fact]
    public void Macro_lookup_prefers_the_active_profile_and_falls_back_to_Macros()
    {
        var settings = new AppSettings { MacroEnabled = true };
        settings.Macros["x"] = "from macros";
        settings.Macros["y"] = "only in macros";
        settings.GetActiveMacroMap()["x"] = "";

        // An empty value in the active profile makes the lookup for x fail without falling back to
        // Macros. y is absent from the profile, so it falls back.
        Assert.False(MacroManager.TryExpand("x", settings, out _));
        Assert.True(MacroManager.TryExpand("y", settings, out var expanded));
        Assert.Equal("only in macros", expanded);

        settings.ActiveMacroProfile = "missing";
        // A profile name with no map of its own sends every lookup to Macros.
        Assert.True(MacroManager.TryExpand("x", settings, out expanded));
        Assert.Equal("from macros", expanded);
    }

    [Fact]
    public void Macro_tokens_resolve_date_newline_and_clipboard()
    {
        try
        {
            // With no ClipboardTextProvider set, the {clipboard} token is left as written.
            Assert.Equal("{clipboard}", MacroManager.ResolveDynamicTokens("{clipboard}"));
            MacroManager.ClipboardTextProvider = () => "clip {date}";
            // The two characters \n become a newline. Clipboard text is inserted as is, so the
            // {date} inside it is not resolved.
            Assert.Equal(DateTime.Now.Year + Environment.NewLine + "clip {date}", MacroManager.ResolveDynamicTokens("{year}\\n{clipboard}"));
            MacroManager.ClipboardTextProvider = () => throw new InvalidOperationException();
            // A provider that throws gives an empty string for the token.
            Assert.Equal("[]", MacroManager.ResolveDynamicTokens("[{clipboard}]"));
        }
        finally
        {
            // The provider is static, so it is reset so that other tests do not see it.
            MacroManager.ClipboardTextProvider = null;
        }
    }

    /// <summary>
    /// Key codes with no name are shown in hex. Key code 0 shows "(Tắt)" whatever the modifiers.
    /// </summary>
    [Theory]
    [InlineData(true, true, false, 0x75, "Ctrl + Shift + F6")]
    [InlineData(true, false, true, 0x20, "Ctrl + Alt + Space")]
    [InlineData(false, true, true, 0xBA, "Alt + Shift + 0xBA")]
    [InlineData(true, false, false, 0x00, "(Tắt)")]
    public void Hotkeys_display_their_keys(bool ctrl, bool shift, bool alt, int vk, string expected)
    {
        Assert.Equal(expected, new HotkeyBinding(ctrl, shift, alt, (ushort)vk).FormatDisplay());
    }

    [Fact]
    public void Hotkeys_match_only_the_exact_modifiers_and_never_when_off()
    {
        var binding = new HotkeyConfig().OpenToolkit;
        Assert.True(binding.Matches(true, true, false, 0x75));
        // The default OpenToolkit binding matches only with exactly Ctrl and Shift held, so an
        // extra Alt makes it fail.
        Assert.False(binding.Matches(true, true, true, 0x75));
        binding.VkCode = 0;
        // With VkCode 0 the binding is off and matches nothing, not even key code 0.
        Assert.False(binding.Matches(true, true, false, 0));
    }
}
