using System.Text;
using FenleLia.Core.Engines;
using FenleLia.Core.Models;

namespace FenleLia.Typing;

/// <summary>
/// The host's part of typing: each key goes to the engine, and each result is applied to the text
/// (BackspaceCount characters deleted, then ReplacementText inserted; a pass-through inserts the key
/// itself). '\b' is backspace, and ESC restores the typed keys when EscRestoreWord is on.
/// </summary>
public static class TypingHost
{
    public static string Type(IInputEngine engine, string keys, AppSettings settings)
    {
        var text = new StringBuilder();
        foreach (var key in keys)
        {
            if (key == '\b')
            {
                engine.ProcessBackspace();
                if (text.Length > 0) text.Length--;
                continue;
            }

            var escape = key == '\x1b';
            var result = escape && settings.EscRestoreWord ? engine.RestoreRawWord() : engine.ProcessChar(key, settings);
            if (!result.Handled)
            {
                if (!escape) text.Append(key);
                continue;
            }

            text.Length -= Math.Min(result.BackspaceCount, text.Length);
            text.Append(result.ReplacementText);
        }
        return text.ToString();
    }
}
