namespace FenleLia.Core.Engines;

/// <summary>
/// Quick symbol codes. With SymbolShortcutsEnabled, a word typed as ':' plus a code (any
/// characters but whitespace) becomes its symbol at the next word boundary, e.g. ":tm " gives
/// "™ ". Codes keep their leading ':' and compare ignoring case.
/// </summary>
public static class SymbolShortcutTable
{
    public static IReadOnlyDictionary<string, string> Symbols { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        [":tm"] = "™", [":(c)"] = "©", [":(r)"] = "®",
        [":deg"] = "°", [":+-"] = "±", [":x"] = "×", [":/"] = "÷",
        [":!="] = "≠", [":<="] = "≤", [":>="] = "≥", [":~"] = "≈", [":inf"] = "∞",
        [":->"] = "→", [":<-"] = "←", [":^"] = "↑", [":v"] = "↓", [":<>"] = "↔",
        [":*"] = "•", [":..."] = "…", [":sec"] = "§",
        [":vnd"] = "₫", [":eur"] = "€", [":gbp"] = "£", [":yen"] = "¥",
        [":ok"] = "✓", [":star"] = "★", [":tim"] = "♥",
    };

    public static bool TryResolve(string code, out string symbol)
    {
        if (Symbols.TryGetValue(code, out var found))
        {
            symbol = found;
            return true;
        }

        symbol = string.Empty;
        return false;
    }
}
