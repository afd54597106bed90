/*
 * Keeps two per-user stores in static state shared by all callers: counts of how often each
 * candidate was picked for a typed key, saved as JSON, and extra key-to-character entries read
 * from a plain text file. Both are loaded lazily by EnsureLoaded, which every public method calls
 * before touching them. A selection updates its count in memory and rewrites the whole JSON file.
 * An import merges another text file into the custom entries and copies the merged set back to the
 * app's own file. File errors are swallowed and leave that store as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using FenleLia.Core.Models;

namespace FenleLia.Core.Engines;

public static class ChineseUserDictionary
{
    private static readonly string FreqPath = Path.Combine(SettingsStore.GetAppDataDirectory(), "chinese_freq.json");
    private static readonly string CustomDictPath = Path.Combine(SettingsStore.GetAppDataDirectory(), "custom_chinese.txt");

    /// <summary>
    /// Keys have the form lowercased key, '|', candidate, e.g. "ni|你"; an ordinal comparer is
    /// enough because the key part is lowercased before use.
    /// </summary>
    private static readonly Dictionary<string, int> Frequencies = new(StringComparer.Ordinal);
    /// <summary>
    /// Looked up ignoring case; each list keeps insertion order and gets no repeated strings from
    /// LoadCustomFile.
    /// </summary>
    private static readonly Dictionary<string, List<string>> CustomEntries = new(StringComparer.OrdinalIgnoreCase);
    private static bool _loaded;

    public static void EnsureLoaded()
    {
        if (_loaded)
        {
            return;
        }

        // Set before loading, so a corrupt file is not read again during this run; one that could
        // not be read is, before a save could overwrite its counts.
        _loaded = true;
        try
        {
            // A missing file is not an error; counts simply start at zero.
            if (File.Exists(FreqPath))
            {
                var saved = JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FreqPath));
                if (saved is not null)
                {
                    foreach (var kvp in saved)
                    {
                        // Merged into the existing map rather than replacing it, so counts in
                        // memory for keys absent from the file survive a retried load.
                        Frequencies[kvp.Key] = kvp.Value;
                    }
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _loaded = false;
        }
        catch
        {
            // Ignore corrupt frequency stats
        }

        // Runs whichever way the frequency load ended; on a retried load the duplicate check in
        // LoadCustomFile keeps entries from being added twice.
        LoadCustomFile(CustomDictPath);
    }

    public static int ImportCustomDictionary(string filePath)
    {
        // Loading first puts the app's own entries in memory, so the save below writes them back
        // together with the imported ones.
        EnsureLoaded();
        var count = LoadCustomFile(filePath);
        // Skips the save when nothing new was added, or when the import is the app's own file
        // (full paths compared ignoring case), since that file already holds those entries.
        if (count > 0 && !Path.GetFullPath(filePath).Equals(Path.GetFullPath(CustomDictPath), StringComparison.OrdinalIgnoreCase))
        {
            SaveCustomFile();
        }

        return count;
    }

    private static int LoadCustomFile(string path)
    {
        if (!File.Exists(path))
        {
            return 0;
        }

        var count = 0;
        try
        {
            // ReadAllLines reads the whole file before the loop runs, so a read failure adds no
            // entries.
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (string.IsNullOrEmpty(line) || line.StartsWith("#") || line.StartsWith(";"))
                {
                    continue;
                }

                // Format: key=H1,H2 or key:H1 H2 or key\tH1,H2
                var sepIdx = line.IndexOfAny(new[] { '=', ':', '\t' });
                // -1 means no separator and 0 means an empty key; both lines are skipped.
                if (sepIdx <= 0)
                {
                    continue;
                }

                // Lowercased so "Ni=你" is stored under "ni", the same form as the engine's
                // lowercased buffer.
                var key = line[..sepIdx].Trim().ToLowerInvariant();
                var valuesRaw = line[(sepIdx + 1)..].Trim();
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(valuesRaw))
                {
                    continue;
                }

                if (!CustomEntries.TryGetValue(key, out var list))
                {
                    list = new List<string>();
                    CustomEntries[key] = list;
                }

                // "ni=你,尼 你" yields 你, 尼 and 你 again; the repeat is skipped, so this line adds 2
                // to the count.
                foreach (var item in valuesRaw.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!list.Contains(item, StringComparer.Ordinal))
                    {
                        list.Add(item);
                        count++;
                    }
                }
            }
        }
        catch (Exception ex) when (path == CustomDictPath && ex is IOException or UnauthorizedAccessException)
        {
            // The app's own file is read again on the next call, before an import could save over it.
            _loaded = false;
        }
        catch
        {
            // Ignore file read errors
        }

        return count;
    }

    private static void SaveCustomFile()
    {
        try
        {
            var lines = new List<string>
            {
                "# FenleLia Custom Hanzi / Nom Dictionary (format: key=char1,char2)"
            };

            // Sorted output in the key=char1,char2 form that LoadCustomFile reads back.
            foreach (var kvp in CustomEntries.OrderBy(k => k.Key, StringComparer.OrdinalIgnoreCase))
            {
                lines.Add($"{kvp.Key}={string.Join(",", kvp.Value)}");
            }

            File.WriteAllLines(CustomDictPath, lines);
        }
        catch
        {
            // Ignore storage exceptions
        }
    }

    public static IReadOnlyList<string> GetCustomMatches(string key)
    {
        EnsureLoaded();
        if (CustomEntries.TryGetValue(key, out var list))
        {
            // The stored list itself is returned, so later imports show up in it.
            return list;
        }

        return Array.Empty<string>();
    }

    public static void RecordSelection(string key, string candidate)
    {
        if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(candidate))
        {
            return;
        }

        EnsureLoaded();
        // Built the same way as in GetFrequency, so a pick recorded here is the one GetFrequency
        // reads.
        var statKey = key.ToLowerInvariant() + "|" + candidate;
        Frequencies[statKey] = Frequencies.TryGetValue(statKey, out var c) ? c + 1 : 1;

        try
        {
            // The whole map is written on every selection.
            var json = JsonSerializer.Serialize(Frequencies);
            File.WriteAllText(FreqPath, json);
        }
        catch
        {
            // Ignore save exceptions
        }
    }

    public static int GetFrequency(string key, string candidate)
    {
        EnsureLoaded();
        var statKey = key.ToLowerInvariant() + "|" + candidate;
        // A pair that was never picked reports 0.
        return Frequencies.TryGetValue(statKey, out var freq) ? freq : 0;
    }
}
