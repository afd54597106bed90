/*
 * Expands a typed word into its macro text. TryExpand checks the macro and language switches, then
 * looks the word up in the active profile map and after that in the plain Macros map. It fills in
 * date, time, newline and clipboard tokens through ResolveDynamicTokens, then matches the result's
 * case to the trigger through ApplySmartCase. Clipboard text comes only from
 * ClipboardTextProvider, which callers set; while it is null, "{clipboard}" stays in the text as
 * written.
 */
using FenleLia.Core.Models;

namespace FenleLia.Core.Macros;

public static class MacroManager
{
    public static Func<string>? ClipboardTextProvider { get; set; }

    public static bool TryExpand(string word, AppSettings settings, out string expanded)
    {
        expanded = string.Empty;
        if (!settings.MacroEnabled || string.IsNullOrEmpty(word))
        {
            return false;
        }

        // With Vietnamese typing off, macros run only if MacroWhenEnglish is set.
        if (!settings.VietnameseEnabled && !settings.MacroWhenEnglish)
        {
            return false;
        }

        var activeMacros = settings.GetActiveMacroMap();
        // An empty template in the active map still counts as found, so the fallback to Macros is
        // skipped and the method returns false.
        if ((activeMacros.TryGetValue(word, out var template) ||
             settings.Macros.TryGetValue(word, out template)) && !string.IsNullOrEmpty(template))
        {
            expanded = ApplySmartCase(word, ResolveDynamicTokens(template));
            return true;
        }

        return false;
    }

    public static string ResolveDynamicTokens(string template)
    {
        // This is a quick exit when there is nothing to replace. "\\n" here is the two characters
        // backslash and n, which are turned into a real line break below.
        if (!template.Contains('{') && !template.Contains("\\n"))
        {
            return template;
        }

        // One DateTime.Now is read so that every token shows the same instant.
        var now = DateTime.Now;
        string result = template
            .Replace("{date}", now.ToString("dd/MM/yyyy"))
            .Replace("{date_iso}", now.ToString("yyyy-MM-dd"))
            .Replace("{time}", now.ToString("HH:mm"))
            .Replace("{datetime}", now.ToString("dd/MM/yyyy HH:mm"))
            .Replace("{year}", now.ToString("yyyy"))
            .Replace("\\n", Environment.NewLine);

        // If the provider throws, the token is removed rather than left in the text.
        if (result.Contains("{clipboard}") && ClipboardTextProvider != null)
        {
            try
            {
                result = result.Replace("{clipboard}", ClipboardTextProvider());
            }
            catch
            {
                result = result.Replace("{clipboard}", string.Empty);
            }
        }

        return result;
    }

    private static string ApplySmartCase(string trigger, string replacement)
    {
        if (string.IsNullOrEmpty(replacement))
        {
            return replacement;
        }

        // A trigger of two or more characters whose letters are all capitals gives an all-capitals
        // result, so "VN" gives "VIỆT NAM". A one-letter trigger such as "V" goes to the next rule
        // instead.
        if (trigger.Length > 1 && trigger.All(c => !char.IsLetter(c) || char.IsUpper(c)))
        {
            return replacement.ToUpperInvariant();
        }

        // A capital first letter with only lowercase letters after it capitalises just the first
        // character, so "Vn" gives "Việt Nam".
        if (trigger.Length >= 1 && char.IsUpper(trigger[0]) &&
            trigger.Skip(1).All(c => !char.IsLetter(c) || char.IsLower(c)))
        {
            char[] chars = replacement.ToCharArray();
            chars[0] = char.ToUpper(chars[0]);
            return new string(chars);
        }

        return replacement;
    }
}
