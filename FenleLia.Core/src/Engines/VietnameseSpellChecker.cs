namespace FenleLia.Core.Engines;

/// <summary>
/// Vietnamese syllable validator.
///
/// A syllable is recognized as the structural sequence
///   syllable = Onset + VowelNucleus + Coda
/// where:
///   • Onset       ∈ {"" , "b", "c", "ch", "d", "đ", "g", "gh", "gi", "h", "k",
///                    "kh", "l", "m", "n", "ng", "ngh", "nh", "p", "ph", "qu",
///                    "r", "s", "t", "th", "tr", "v", "x"}
///   • Vowel nucleus is a sequence of A–I/E/Ê/O/Ô/Ơ/U/Ư/Y chars (each may
///     carry a tone); it must appear in the cluster table.
///   • Coda        ∈ {"", "c", "ch", "m", "n", "ng", "nh", "p", "t"} and is
///     compatible with the tone.
/// </summary>
public static class VietnameseSpellChecker
{
    private static readonly HashSet<string> ValidOnsets = new HashSet<string>(StringComparer.Ordinal)
    {
        "", "b", "c", "ch", "d", "đ", "g", "gh", "gi", "h", "k", "kh",
        "l", "m", "n", "ng", "ngh", "nh", "p", "ph", "qu", "r", "s", "t",
        "th", "tr", "v", "x"
    };

    private static readonly HashSet<string> ValidCodas = new HashSet<string>(StringComparer.Ordinal)
    {
        "", "c", "ch", "m", "n", "ng", "nh", "p", "t"
    };

    private static readonly HashSet<string> StopCodas = new HashSet<string>(StringComparer.Ordinal)
    {
        "c", "ch", "p", "t"
    };

    /// <summary>
    /// Set of valid Vietnamese vowel clusters (nuclei), written without tone.
    /// </summary>
    private static readonly HashSet<string> ValidVowelClusters = new HashSet<string>(StringComparer.Ordinal)
    {
        // single vowels (12)
        "a", "ă", "â", "e", "ê", "i", "o", "ô", "ơ", "u", "ư", "y",
        // 2-vowel diphthongs
        "ai", "ao", "au", "ay", "âu", "ây",
        "eo", "êu",
        "ia", "iê",
        "iu",
        "oa", "oă", "oe", "oi", "oo", "ôi", "ơi",
        "ua", "uâ", "uê", "ui", "uô", "uơ", "uy",
        "ưa", "ưi", "ươ", "ưu",
        "yê",
        // 3-vowel triphthongs
        "iêu",
        "oai", "oao", "oay", "oeo",
        "uay", "uây", "uôi", "uya", "uyê", "uyu",
        "ươi", "ươu",
        "yêu"
    };

    /// <summary>
    /// Returns <c>true</c> if <paramref name="word"/> is a structurally valid
    /// Vietnamese syllable. Lower-cases first.
    /// </summary>
    public static bool IsValidVietnameseSyllable(string word)
    {
        // Null, empty and anything longer than 9 chars is rejected before any parsing.
        if (string.IsNullOrEmpty(word) || word.Length > 9)
            return false;

        // Onset, coda and cluster tables are all lowercase, so matching needs a lowercase word.
        string lower = word.ToLowerInvariant();

        // Must consist of Vietnamese letters only.
        foreach (char c in lower)
            if (!VietnameseTables.IsVietnameseLetter(c)) return false;

        int i = 0;
        int n = lower.Length;

        // Parse onset.
        string onset;
        // "qu" and "gi" are onsets only when another vowel follows. For example "quê" splits as qu
        // + ê, while "gì" (toned i) falls through to onset "g" + nucleus "ì".
        if (n >= 3 && lower[0] == 'q' && lower[1] == 'u' && VietnameseTables.IsVowel(lower[2]))
        {
            onset = "qu"; i = 2;
        }
        else if (n >= 3 && lower[0] == 'g' && lower[1] == 'i' && VietnameseTables.IsVowel(lower[2]))
        {
            onset = "gi"; i = 2;
        }
        else
        {
            // Otherwise the onset is every char before the first vowel. A word with no vowel ends
            // up with an empty nucleus below.
            int start = i;
            while (i < n && !VietnameseTables.IsVowel(lower[i])) i++;
            onset = lower[start..i];
        }

        if (!ValidOnsets.Contains(onset)) return false;

        // Parse nucleus: sequence of vowel characters; find total tone.
        ToneMark tone = ToneMark.None;
        var nucleus = new char[n];
        int nucleusLength = 0;

        // The nucleus is the longest run of vowels. It stops at the first consonant, and đ counts
        // as a consonant.
        while (i < n && VietnameseTables.TryGetVowelInfo(lower[i], out var info))
        {
            if (info.Tone != ToneMark.None)
            {
                // Only one vowel in the nucleus may carry a tone.
                if (tone != ToneMark.None) return false; // multiple tones
                tone = info.Tone;
            }
            // Accumulate form without tone for cluster-table matching.
            nucleus[nucleusLength++] = VietnameseTables.ComposeVowel(info.Base, info.Mod, ToneMark.None, false);
            i++;
        }

        // This rejects vowel-less words such as "ng", whose onset alone would pass.
        if (nucleusLength == 0) return false;

        string nucleusStr = new string(nucleus, 0, nucleusLength);

        if (!ValidVowelClusters.Contains(nucleusStr)) return false;

        // Remaining is the coda.
        string coda = lower[i..];

        // Any trailing text that is not exactly one listed coda fails here, including a vowel
        // after a consonant.
        if (!ValidCodas.Contains(coda)) return false;

        // Vowel-softening check: gh/ngh require front vowel.
        // Only the first nucleus vowel decides this. "ghi" and "ca" pass, while "gha" and "ci"
        // fail.
        bool frontVowel = nucleusStr[0] is 'e' or 'i' or 'y' or 'ê';

        if ((onset == "gh" || onset == "ngh") && !frontVowel) return false;

        // `c` onset avoids front vowels (e, ê, i, y).
        if (onset == "c" && frontVowel) return false;

        // Tone-coda compatibility: a word with a stop coda (c, ch, p, t) cannot
        // carry huyền, hỏi or ngã.
        if (StopCodas.Contains(coda) &&
            tone is ToneMark.Grave or ToneMark.Hook or ToneMark.Tilde)
        {
            // For example "bát" passes but "bàt" fails.
            return false;
        }

        // Open-syllable rule: bare "ă" or "â" needs a coda.
        if ((nucleusStr == "ă" || nucleusStr == "â") && coda.Length == 0) return false;

        // Constraint: these back/round or modified nuclei cannot precede the
        // ch/nh coda.
        if (coda == "ch" || coda == "nh")
        {
            // For example "anh", "ich" and "ênh" pass, while "ônh" and "ach" with nucleus "ă"
            // fail.
            switch (nucleusStr)
            {
                case "ươ": case "uô": case "o": case "u":
                case "â": case "ô": case "ă": case "ơ": case "ư":
                    return false;
                default:
                    break;
            }
        }

        return true;
    }
}
