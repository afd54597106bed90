/*
 * Reads and writes AppSettings as indented JSON, with enums stored as names, by default in
 * settings.json inside a FenleLia folder under the user's roaming application data. Load never
 * throws. A missing, unreadable or unparseable file gives fresh defaults, and a loaded object has
 * its null members replaced and its macro maps rebuilt to ignore case. ImportBackup repairs fewer
 * members and throws on bad input. ExportBackup is Save with a path the caller chooses.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenleLia.Core.Models;

public static class SettingsStore
{
    /// <summary>
    /// Enums are written as names such as "Telex" rather than numbers.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string GetAppDataDirectory()
    {
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenleLia");
        // The folder is created on every call, so even asking for the path creates it.
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string GetDefaultSettingsPath()
    {
        return Path.Combine(GetAppDataDirectory(), "settings.json");
    }

    public static AppSettings Load(string? path = null)
    {
        string filePath = path ?? GetDefaultSettingsPath();
        try
        {
            if (File.Exists(filePath))
            {
                string content = File.ReadAllText(filePath);
                // A file holding the JSON literal null yields null here and falls through to
                // defaults.
                var settings = JsonSerializer.Deserialize<AppSettings>(content, JsonOptions);
                if (settings != null)
                {
                    // This must run before IgnoreCaseInMacroKeys, which loops over Macros.
                    settings.Macros ??= new(StringComparer.OrdinalIgnoreCase);
                    IgnoreCaseInMacroKeys(settings);
                    settings.ExcludedProcesses ??= [];
                    settings.Hotkeys ??= new HotkeyConfig();
                    settings.CustomKeymap ??= new CustomKeymapConfig();
                    // An empty or whitespace engine id is set back to "vi".
                    if (string.IsNullOrWhiteSpace(settings.ActiveEngineId))
                    {
                        settings.ActiveEngineId = "vi";
                    }
                    return settings;
                }
            }
        }
        catch
        {
            // Trả về cài đặt mặc định nếu có lỗi khi đọc file
        }
        // This is reached when the file is missing, when it parses to null, or after any exception
        // above.
        return new AppSettings();
    }

    public static void Save(AppSettings settings, string? path = null)
    {
        string filePath = path ?? GetDefaultSettingsPath();
        // A bare file name gives an empty directory, so the file is written relative to the
        // current directory.
        string? dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        string json = JsonSerializer.Serialize(settings, JsonOptions);
        File.WriteAllText(filePath, json);
    }

    public static void ExportBackup(AppSettings settings, string filePath)
    {
        Save(settings, filePath);
    }

    /// <summary>
    /// Unlike Load, read and parse exceptions pass to the caller, and a null result becomes
    /// InvalidDataException. Only Macros, the macro maps' comparer and ExcludedProcesses are
    /// repaired here.
    /// </summary>
    public static AppSettings ImportBackup(string filePath)
    {
        string content = File.ReadAllText(filePath);
        var settings = JsonSerializer.Deserialize<AppSettings>(content, JsonOptions);
        if (settings == null)
        {
            throw new InvalidDataException("Tệp cấu hình không hợp lệ.");
        }
        settings.Macros ??= new(StringComparer.OrdinalIgnoreCase);
        IgnoreCaseInMacroKeys(settings);
        settings.ExcludedProcesses ??= [];
        return settings;
    }

    /// <summary>
    /// JSON gives the macro maps back with case-sensitive keys, while macro triggers compare
    /// ignoring case (smart case expands "VN" through the key "vn"), so the maps are rebuilt with
    /// that comparer. Keys that differ only in case ("Ngay", "ngay") become one, the later winning.
    /// </summary>
    internal static void IgnoreCaseInMacroKeys(AppSettings settings)
    {
        settings.Macros = IgnoringCase(settings.Macros);
        // The names are copied to a list first so the loop does not enumerate the dictionary it is
        // writing to.
        foreach (var name in settings.MacroProfiles.Keys.ToList())
        {
            settings.MacroProfiles[name] = IgnoringCase(settings.MacroProfiles[name]);
        }
    }

    private static Dictionary<string, string> IgnoringCase(Dictionary<string, string> map)
    {
        var merged = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in map) merged[pair.Key] = pair.Value;
        return merged;
    }
}
