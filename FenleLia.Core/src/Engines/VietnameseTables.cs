using System.Runtime.CompilerServices;

namespace FenleLia.Core.Engines;

/// <summary>
/// Immutable information about a single Vietnamese vowel character.
/// </summary>
public readonly record struct VowelInfo(VowelBase Base, VowelMod Mod, ToneMark Tone, bool IsUpper);

/// <summary>
/// Canonical Vietnamese vowel inventory with full diacritic matrix and
/// reverse-lookup table.
///
/// Each (base, modifier) row holds the six tone forms in NFC precomposed form.
/// </summary>
public static class VietnameseTables
{
    /// <summary>
    /// Lowercase vowel rows keyed by (base, modifier).
    /// Each row holds the forms in tone order:
    ///   0=base, 1=sắc, 2=huyền, 3=hỏi, 4=ngã, 5=nặng
    /// </summary>
    private static readonly Dictionary<(VowelBase, VowelMod), string> LowerRows = new()
    {
        [(VowelBase.A, VowelMod.None)]        = "aáàảãạ",
        [(VowelBase.A, VowelMod.Breve)]       = "ăắằẳẵặ",
        [(VowelBase.A, VowelMod.Circumflex)]  = "âấầẩẫậ",
        [(VowelBase.E, VowelMod.None)]        = "eéèẻẽẹ",
        [(VowelBase.E, VowelMod.Circumflex)]  = "êếềểễệ",
        [(VowelBase.I, VowelMod.None)]        = "iíìỉĩị",
        [(VowelBase.O, VowelMod.None)]        = "oóòỏõọ",
        [(VowelBase.O, VowelMod.Circumflex)]  = "ôốồổỗộ",
        [(VowelBase.O, VowelMod.Horn)]        = "ơớờởỡợ",
        [(VowelBase.U, VowelMod.None)]        = "uúùủũụ",
        [(VowelBase.U, VowelMod.Horn)]        = "ưứừửữự",
        [(VowelBase.Y, VowelMod.None)]        = "yýỳỷỹỵ",
    };

    /// <summary>
    /// This must hold the same keys as LowerRows with rows in the same tone order, since both are
    /// indexed by the same ToneMark value.
    /// </summary>
    private static readonly Dictionary<(VowelBase, VowelMod), string> UpperRows = new()
    {
        [(VowelBase.A, VowelMod.None)]        = "AÁÀẢÃẠ",
        [(VowelBase.A, VowelMod.Breve)]       = "ĂẮẰẲẴẶ",
        [(VowelBase.A, VowelMod.Circumflex)]  = "ÂẤẦẨẪẬ",
        [(VowelBase.E, VowelMod.None)]        = "EÉÈẺẼẸ",
        [(VowelBase.E, VowelMod.Circumflex)]  = "ÊẾỀỂỄỆ",
        [(VowelBase.I, VowelMod.None)]        = "IÍÌỈĨỊ",
        [(VowelBase.O, VowelMod.None)]        = "OÓÒỎÕỌ",
        [(VowelBase.O, VowelMod.Circumflex)]  = "ÔỐỒỔỖỘ",
        [(VowelBase.O, VowelMod.Horn)]        = "ƠỚỜỞỠỢ",
        [(VowelBase.U, VowelMod.None)]        = "UÚÙỦŨỤ",
        [(VowelBase.U, VowelMod.Horn)]        = "ƯỨỪỬỮỰ",
        [(VowelBase.Y, VowelMod.None)]        = "YÝỲỶỸỴ",
    };

    /// <summary>char → (base, mod, tone, case)</summary>
    private static readonly Dictionary<char, VowelInfo> CharToVowel = new();

    /// <summary>Concatenation of the accented lowercase vowel characters and đ for quick membership tests.</summary>
    public static readonly string AllAccentedLower;

    /// <summary>Concatenation of the accented uppercase vowel characters and Đ.</summary>
    public static readonly string AllAccentedUpper;

    static VietnameseTables()
    {
        // These are literal strings, not built from the rows, so editing the rows does not update
        // them.
        AllAccentedLower = "áàảãạăắằẳẵặâấầẩẫậđéèẻẽẹêếềểễệíìỉĩịóòỏõọôốồổỗộơớờởỡợúùủũụưứừửữựýỳỷỹỵ";
        AllAccentedUpper = "ÁÀẢÃẠĂẮẰẲẴẶÂẤẦẨẪẬĐÉÈẺẼẸÊẾỀỂỄỆÍÌỈĨỊÓÒỎÕỌÔỐỒỔỖỘƠỚỜỞỠỢÚÙỦŨỤƯỨỪỬỮỰÝỲỶỸỴ";

        // This builds the reverse lookup. Each row position is cast straight to ToneMark, so row
        // order must match the ToneMark enum values. A char appearing twice keeps its last
        // mapping.
        foreach (var ((baseV, mod), row) in LowerRows)
        {
            for (int tone = 0; tone < row.Length; tone++)
            {
                CharToVowel[row[tone]] = new VowelInfo(baseV, mod, (ToneMark)tone, false);
            }
        }
        foreach (var ((baseV, mod), row) in UpperRows)
        {
            for (int tone = 0; tone < row.Length; tone++)
            {
                CharToVowel[row[tone]] = new VowelInfo(baseV, mod, (ToneMark)tone, true);
            }
        }
    }

    /// <summary>
    /// Try to look up the structural info of a character.
    /// </summary>
    public static bool TryGetVowelInfo(char c, out VowelInfo info)
        => CharToVowel.TryGetValue(c, out info);

    /// <summary>
    /// Returns true if the character is a Vietnamese vowel character
    /// (including modified vowels ă â ê ô ơ ư).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsVowel(char c) => CharToVowel.ContainsKey(c);

    /// <summary>
    /// Compose a single accented vowel from structural parts.
    /// </summary>
    public static char ComposeVowel(VowelBase @base, VowelMod mod, ToneMark tone, bool isUpper)
    {
        var rows = isUpper ? UpperRows : LowerRows;
        // isUpper picks the case table, so the result's case comes from the argument, not from any
        // input char.
        if (rows.TryGetValue((@base, mod), out var row))
            return row[(int)tone];
        // Fall back to unmodified base form if requested combination isn't valid.
        if (rows.TryGetValue((@base, VowelMod.None), out var baseRow))
            return baseRow[(int)tone];
        // This is reached only when the base has no row at all.
        return '?';
    }

    /// <summary>
    /// Set the tone on an existing vowel character. Returns the input unchanged
    /// if it's not a vowel.
    /// </summary>
    public static char SetTone(char c, ToneMark tone)
    {
        // Consonants, including đ, come back unchanged.
        if (!TryGetVowelInfo(c, out var info)) return c;
        // Base, modifier and case are kept, so 'ầ' with the tone at index 3 becomes 'ẩ'.
        return ComposeVowel(info.Base, info.Mod, tone, info.IsUpper);
    }

    /// <summary>
    /// Set the diacritic modifier (circumflex/breve/horn). Falls back to the
    /// unmodified base if the combination is invalid (e.g. breve on 'o').
    /// </summary>
    public static char SetMod(char c, VowelMod mod)
    {
        if (!TryGetVowelInfo(c, out var info)) return c;
        // The tone and case are kept. A modifier the base can't take falls back to the bare base,
        // so 'ờ' with Breve gives 'ò'.
        return ComposeVowel(info.Base, mod, info.Tone, info.IsUpper);
    }

    /// <summary>
    /// Remove all diacritics from a single character. Returns the base unmodified form.
    /// </summary>
    public static char RemoveDiacritics(char c)
    {
        // đ/Đ are not in the vowel rows, so they are mapped here.
        if (c == 'đ') return 'd';
        if (c == 'Đ') return 'D';
        if (TryGetVowelInfo(c, out var info))
            return ComposeVowel(info.Base, VowelMod.None, ToneMark.None, info.IsUpper);
        return c;
    }

    /// <summary>
    /// True if a non-tone modifier (circ/breve/horn) can validly be applied to a base.
    /// </summary>
    public static bool CanApplyMod(VowelBase @base, VowelMod mod) => mod switch
    {
        VowelMod.None => true,
        VowelMod.Circumflex => @base is VowelBase.A or VowelBase.E or VowelBase.O,
        VowelMod.Breve => @base == VowelBase.A,
        VowelMod.Horn => @base is VowelBase.O or VowelBase.U,
        _ => false,
    };

    /// <summary>
    /// Vietnamese-specific character validation.
    /// Covers a–z, A–Z, đ, Đ and all vowel forms in the tables.
    /// </summary>
    public static bool IsVietnameseLetter(char c)
    {
        // Any ASCII letter passes, including f, j, w and z. The syllable check rejects those
        // through its onset set.
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
            return true;
        if (c == 'đ' || c == 'Đ')
            return true;
        return IsVowel(c);
    }
}
