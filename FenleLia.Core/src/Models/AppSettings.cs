/*
 * Holds every user setting as public read/write properties with defaults, which is the shape
 * SettingsStore writes to and reads from JSON. Macros live in named profiles plus a separate
 * Macros map. GetActiveMacroMap picks the profile named by ActiveMacroProfile and falls back to
 * Macros. HotkeyBinding pairs modifier flags with a virtual-key code, where code 0 means off, and
 * HotkeyConfig holds one binding per action. CustomKeymapConfig holds one character per tone or
 * mark key.
 */
namespace FenleLia.Core.Models;

public sealed class AppSettings
{
    // Trạng thái gõ
    public bool VietnameseEnabled { get; set; } = true;
    public string ActiveEngineId { get; set; } = "vi";

    // Tùy chọn gõ
    public InputMethod InputMethod { get; set; } = InputMethod.Telex;
    public VietnameseCharset Charset { get; set; } = VietnameseCharset.Unicode;
    public SwitchKeyMode SwitchKey { get; set; } = SwitchKeyMode.CtrlShift;
    public ToneRule ToneRule { get; set; } = ToneRule.Modern;
    public bool FreeToneMarking { get; set; }
    public bool SpellCheckEnabled { get; set; } = true;
    public bool AllowWAsU { get; set; } = true;
    public bool TelexBracketKeys { get; set; }

    // Phím tắt & Tiện ích
    public bool QuickTelexEnabled { get; set; }
    public bool AutoCapitalizeSentence { get; set; } = true;
    public bool AutoRestoreInvalidWord { get; set; }
    public bool EnglishDictionaryExclusion { get; set; }
    public bool EscRestoreWord { get; set; } = true;

    // Macro
    public bool MacroEnabled { get; set; }
    public bool MacroWhenEnglish { get; set; }
    public bool SymbolShortcutsEnabled { get; set; }
    public string ActiveMacroProfile { get; set; } = "Mặc định";
    /// <summary>
    /// The outer dictionary uses the default comparer, so profile names match case-sensitively.
    /// Each profile map ignores case in its triggers, and IgnoreCaseInMacroKeys restores that after
    /// JSON loading.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> MacroProfiles { get; set; } = new()
    {
        ["Mặc định"] = new(StringComparer.OrdinalIgnoreCase)
        {
            ["vn"] = "Việt Nam",
            ["mtk"] = "FenleLia",
            ["eml"] = "email@example.com",
            ["sdt"] = "0912345678",
            ["date"] = "{date}"
        }
    };

    /// <summary>
    /// Macros is the map used when ActiveMacroProfile names no existing profile, and it is also
    /// searched second by MacroManager.TryExpand.
    /// </summary>
    public Dictionary<string, string> Macros { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, string> GetActiveMacroMap()
    {
        // This returns the stored dictionary itself, so edits to the result change the settings.
        if (MacroProfiles.TryGetValue(ActiveMacroProfile, out var map))
        {
            return map;
        }
        return Macros;
    }

    // Vùng ứng dụng
    public bool BrowserFixMode { get; set; }
    public bool UseClipboardForSending { get; set; }
    public bool AppExclusionEnabled { get; set; } = true;
    public bool RememberPerAppMode { get; set; }
    public List<string> ExcludedProcesses { get; set; } = [];

    // Giao diện & Phím tắt
    public HotkeyConfig Hotkeys { get; set; } = new();
    public CustomKeymapConfig CustomKeymap { get; set; } = new();
    public bool ClipboardHistoryEnabled { get; set; } = true;
    public bool PersistClipboardHistory { get; set; }
    public int MaxClipboardHistory { get; set; } = 200;
    public bool ShowFloatingBar { get; set; } = true;
    public AppThemeMode ThemeMode { get; set; } = AppThemeMode.System;

    // Hệ thống
    public bool StartWithWindows { get; set; }
    public bool StartMinimized { get; set; } = true;
    public bool AlwaysShowTrayIcon { get; set; }
    public bool ExplorerContextMenuEnabled { get; set; }

    /// <summary>
    /// Deep copy by JSON round-trip with default options. Only public read/write properties carry
    /// over, and a null result gives fresh defaults. The macro maps get back their case-insensitive
    /// keys, as in SettingsStore.Load.
    /// </summary>
    public AppSettings Clone()
    {
        var json = System.Text.Json.JsonSerializer.Serialize(this);
        var clone = System.Text.Json.JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
        SettingsStore.IgnoreCaseInMacroKeys(clone);
        return clone;
    }
}

/// <summary>
/// A key combination that is off whenever VkCode is 0, whatever the modifier flags hold.
/// </summary>
public sealed class HotkeyBinding
{
    public bool Ctrl { get; set; }
    public bool Shift { get; set; }
    public bool Alt { get; set; }
    public ushort VkCode { get; set; }

    /// <summary>
    /// JSON deserialization uses this parameterless constructor.
    /// </summary>
    public HotkeyBinding()
    {
    }

    public HotkeyBinding(bool ctrl, bool shift, bool alt, ushort vkCode)
    {
        Ctrl = ctrl;
        Shift = shift;
        Alt = alt;
        VkCode = vkCode;
    }

    public bool IsEnabled => VkCode != 0;

    /// <summary>
    /// Every modifier must match exactly, so Ctrl+Shift+F6 does not match a press of
    /// Ctrl+Shift+Alt+F6. A disabled binding never matches, even when 0 is passed in.
    /// </summary>
    public bool Matches(bool ctrl, bool shift, bool alt, ushort vkCode)
    {
        return IsEnabled && Ctrl == ctrl && Shift == shift && Alt == alt && VkCode == vkCode;
    }

    public string FormatDisplay()
    {
        if (!IsEnabled)
        {
            return "(Tắt)";
        }

        // The parts always come in the order Ctrl, Alt, Shift, then the key, so (true, true,
        // false, 0x75) shows as "Ctrl + Shift + F6".
        var parts = new List<string>(4);
        if (Ctrl) parts.Add("Ctrl");
        if (Alt) parts.Add("Alt");
        if (Shift) parts.Add("Shift");

        parts.Add(VkToName(VkCode));
        return string.Join(" + ", parts);
    }

    private static string VkToName(ushort vk)
    {
        if (vk >= 0x41 && vk <= 0x5A) return ((char)vk).ToString(); // A-Z
        if (vk >= 0x30 && vk <= 0x39) return ((char)vk).ToString(); // 0-9
        // For example, 0x75 - 0x6F = 6, which gives "F6".
        if (vk >= 0x70 && vk <= 0x7B) return $"F{vk - 0x6F}";       // F1-F12
        if (vk == 0x20) return "Space";
        // Any other key shows as two or more hex digits, for example 0xBA gives "0xBA".
        return $"0x{vk:X2}";
    }
}

/// <summary>
/// Each value below is a Windows virtual-key code passed to the HotkeyBinding constructor.
/// </summary>
public sealed class HotkeyConfig
{
    public HotkeyBinding OpenToolkit { get; set; } = new(ctrl: true, shift: true, alt: false, vkCode: 0x75);       // Ctrl+Shift+F6 (Bảng công cụ)
    public HotkeyBinding RetroFixVietnamese { get; set; } = new(ctrl: true, shift: true, alt: false, vkCode: 0x77); // Ctrl+Shift+F8 (Retro-fix/Clipboard)
    public HotkeyBinding QuickConvertClipboard { get; set; } = new(ctrl: true, shift: true, alt: false, vkCode: 0x78); // Ctrl+Shift+F9 (Quick Convert)
    public HotkeyBinding OpenClipboardHistory { get; set; } = new(ctrl: true, shift: true, alt: false, vkCode: 0x56);   // Ctrl+Shift+V (Lịch sử Clipboard)
    public HotkeyBinding OpenEmojiPicker { get; set; } = new(ctrl: true, shift: true, alt: false, vkCode: 0x45);         // Ctrl+Shift+E (Emoji Picker)
    public HotkeyBinding OpenQuickLookup { get; set; } = new(ctrl: true, shift: true, alt: false, vkCode: 0x44);     // Ctrl+Shift+D (Tra từ nhanh)
    public HotkeyBinding ScreenOcr { get; set; } = new(ctrl: true, shift: true, alt: false, vkCode: 0x4F);       // Ctrl+Shift+O (Chuyển văn bản từ ảnh)
    public HotkeyBinding CycleEngine { get; set; } = new(ctrl: true, shift: false, alt: true, vkCode: 0x20);   // Ctrl+Alt+Space
}

/// <summary>
/// Each property holds one character that is typed for the tone or mark it names.
/// </summary>
public sealed class CustomKeymapConfig
{
    public char AcuteKey { get; set; } = 's';
    public char GraveKey { get; set; } = 'f';
    public char HookKey { get; set; } = 'r';
    public char TildeKey { get; set; } = 'x';
    public char DotBelowKey { get; set; } = 'j';
    public char RemoveToneKey { get; set; } = 'z';
    public char CircumflexKey { get; set; } = '6';
    public char HornKey { get; set; } = '7';
    public char BreveKey { get; set; } = '8';
    public char DStrokeKey { get; set; } = '9';
}
