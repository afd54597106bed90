/*
 * Transliterates Pali text between romanizations and scripts: Velthuis ASCII and IAST in both
 * directions, IAST to Devanagari and back, and IAST to Thai, Myanmar, Khmer and Sinhala. Each
 * converter makes one left-to-right scan and writes into a StringBuilder. The IAST-side converters
 * read the longest consonant first, because their tables list two-letter aspirates ahead of single
 * letters. A consonant then takes a following vowel as its dependent sign, takes a following a as
 * its unwritten inherent vowel, or otherwise gets a virama. Myanmar, Khmer and Sinhala share
 * ConvertIndicScript, fed with per-script tables and lambdas, while Thai has its own loop. The
 * only shared state is static read-only tables, so calls carry nothing over from one to the next.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FenleLia.Core.Conversion;

public static class PaliScriptConverter
{
    /// <summary>
    /// Standalone vowel letters, used when no consonant comes before the vowel. Both the macron
    /// form and a doubled ASCII form are accepted (ā and aa). IastToDevanagari looks up two-letter
    /// keys before one-letter keys, so "ai" becomes ऐ rather than अ followed by इ.
    /// </summary>
    private static readonly Dictionary<string, string> IastIndependentVowels =
        new(StringComparer.Ordinal)
        {
            ["aa"] = "आ", ["ā"] = "आ",
            ["ii"] = "ई", ["ī"] = "ई",
            ["uu"] = "ऊ", ["ū"] = "ऊ",
            ["ai"] = "ऐ", ["au"] = "औ",
            ["ṛ"] = "ऋ", ["ṝ"] = "ॠ", ["ḷ"] = "ऌ",
            ["a"] = "अ", ["i"] = "इ", ["u"] = "उ",
            ["e"] = "ए", ["o"] = "ओ"
        };

    /// <summary>
    /// Dependent vowel signs written after a consonant. There is no key for a, because a bare a
    /// after a consonant is the inherent vowel and emits nothing; IastToDevanagari handles it in
    /// its own branch.
    /// </summary>
    private static readonly Dictionary<string, string> IastMatras =
        new(StringComparer.Ordinal)
        {
            ["ā"] = "ा", ["i"] = "ि", ["ī"] = "ी",
            ["u"] = "ु", ["ū"] = "ू", ["ṛ"] = "ृ", ["ṝ"] = "ॄ",
            ["e"] = "े", ["ai"] = "ै", ["o"] = "ो", ["au"] = "ौ",
            ["aa"] = "ा", ["ii"] = "ी", ["uu"] = "ू"
        };

    /// <summary>
    /// An ordered array rather than a dictionary, because matching takes the first entry that is a
    /// prefix of the remaining text. Each aspirate such as "kh" sits before its single letter "k",
    /// so "kh" is read as one letter. If "k" came first, "kh" would become क् followed by ह.
    /// </summary>
    private static readonly (string Iast, string Devanagari)[] IastConsonants =
    [
        ("kh", "ख"), ("gh", "घ"), ("ch", "छ"), ("jh", "झ"),
        ("ṭh", "ठ"), ("ḍh", "ढ"), ("th", "थ"), ("dh", "ध"), ("ph", "फ"), ("bh", "भ"),
        ("k", "क"), ("g", "ग"), ("ṅ", "ङ"), ("c", "च"), ("j", "ज"), ("ñ", "ञ"),
        ("ṭ", "ट"), ("ḍ", "ड"), ("ṇ", "ण"), ("t", "त"), ("d", "द"), ("n", "न"),
        ("p", "प"), ("b", "ब"), ("m", "म"), ("y", "य"), ("r", "र"), ("l", "ल"),
        ("ḷ", "ळ"), ("v", "व"), ("ś", "श"), ("ṣ", "ष"), ("s", "स"), ("h", "ह")
    ];

    /// <summary>
    /// Greedy pair scan: at each position the next two characters are tested against the Velthuis
    /// digraphs. A hit replaces both characters with one IAST letter; otherwise one character is
    /// copied. "Aa", "Ii" and "Uu" also give capitals. Example: "raama" copies r, turns "aa" into
    /// ā, copies m, and copies the final a because no pair remains, giving "rāma".
    /// </summary>
    public static string VelthuisToIast(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        var sb = new StringBuilder(input.Length);
        int i = 0;
        while (i < input.Length)
        {
            // A lone last character cannot start a pair, so it always falls through to the plain
            // copy.
            if (i + 1 < input.Length)
            {
                var pair = input.Substring(i, 2);
                var converted = pair switch
                {
                    "aa" => "ā", "AA" => "Ā", "Aa" => "Ā",
                    "ii" => "ī", "II" => "Ī", "Ii" => "Ī",
                    "uu" => "ū", "UU" => "Ū", "Uu" => "Ū",
                    ".t" => "ṭ", ".T" => "Ṭ",
                    ".d" => "ḍ", ".D" => "Ḍ",
                    ".n" => "ṇ", ".N" => "Ṇ",
                    ".l" => "ḷ", ".L" => "Ḷ",
                    ".m" => "ṃ", ".M" => "Ṃ",
                    ".h" => "ḥ", ".H" => "Ḥ",
                    ".r" => "ṛ", ".R" => "Ṛ",
                    ".s" => "ṣ", ".S" => "Ṣ",
                    "\"n" => "ṅ", "\"N" => "Ṅ",
                    "\"m" => "ṁ", "\"M" => "Ṁ",
                    "~n" => "ñ",  "~N" => "Ñ",
                    "'s" => "ś",  "'S" => "Ś",
                    _ => null
                };
                if (converted != null)
                {
                    sb.Append(converted);
                    i += 2;
                    continue;
                }
            }
            sb.Append(input[i]);
            i++;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Per-character mapping the other way: each diacritic letter expands to its two-character
    /// ASCII form, and every other character is copied. The extra 16 only pre-sizes the builder for
    /// that growth. ṃ and ṁ stay distinct as ".m" and "\"m", so VelthuisToIast brings back the same
    /// letter.
    /// </summary>
    public static string IastToVelthuis(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        var sb = new StringBuilder(input.Length + 16);
        foreach (char c in input)
        {
            sb.Append(c switch
            {
                'ā' => "aa", 'Ā' => "AA",
                'ī' => "ii", 'Ī' => "II",
                'ū' => "uu", 'Ū' => "UU",
                'ṭ' => ".t", 'Ṭ' => ".T",
                'ḍ' => ".d", 'Ḍ' => ".D",
                'ṇ' => ".n", 'Ṇ' => ".N",
                'ḷ' => ".l", 'Ḷ' => ".L",
                'ṃ' => ".m", 'Ṃ' => ".M",
                'ṁ' => "\"m", 'Ṁ' => "\"M",
                'ḥ' => ".h", 'Ḥ' => ".H",
                'ṛ' => ".r", 'Ṛ' => ".R",
                'ṣ' => ".s", 'Ṣ' => ".S",
                'ṅ' => "\"n", 'Ṅ' => "\"N",
                'ñ' => "~n",  'Ñ' => "~N",
                'ś' => "'s",  'Ś' => "'S",
                _   => c.ToString()
            });
        }
        return sb.ToString();
    }

    /// <summary>
    /// The input is lower-cased first because Devanagari has no case and every table key is
    /// lower-case. Each step tries, in order: anusvara or visarga, then a consonant with the vowel
    /// after it, then a standalone vowel, then a plain copy. Example: "dhamma" gives ध (dh with
    /// inherent a), then म् (m followed by m, so a virama), then म (m with inherent a), making
    /// धम्म.
    /// </summary>
    public static string IastToDevanagari(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        var lower = input.ToLowerInvariant();
        var sb = new StringBuilder(lower.Length);
        int i = 0;

        while (i < lower.Length)
        {
            // ṃ and ṁ both become the same anusvara, so DevanagariToIast returns ṃ for either.
            if (lower[i] is 'ṃ' or 'ṁ') { sb.Append('ं'); i++; continue; }
            if (lower[i] == 'ḥ') { sb.Append('ः'); i++; continue; }

            bool handled = false;
            // The break after the first hit ends this scan, so only the earliest matching table
            // entry is used.
            foreach (var (iast, deva) in IastConsonants)
            {
                if (i + iast.Length <= lower.Length &&
                    lower.AsSpan(i, iast.Length).SequenceEqual(iast.AsSpan()))
                {
                    sb.Append(deva);
                    i += iast.Length;
                    handled = true;

                    // Two-letter vowels ("ai", "au" and the doubled "aa", "ii", "uu") are tested
                    // before a bare 'a'. Otherwise "kai" would take the inherent a and then emit an
                    // independent इ instead of कै, and "kaa" would give कअ instead of का.
                    if (i + 1 < lower.Length && IastMatras.TryGetValue(lower.Substring(i, 2), out var pairMatra))
                    {
                        sb.Append(pairMatra);
                        i += 2;
                    }
                    else if (i < lower.Length && lower[i] == 'a')
                    {
                        // The inherent a is consumed and nothing is appended, as in the ध of धम्म.
                        i++;
                    }
                    else if (i < lower.Length && IastMatras.TryGetValue(lower[i].ToString(), out var matra))
                    {
                        sb.Append(matra);
                        i++;
                    }
                    else
                    {
                        // No vowel follows (another consonant, a space, punctuation or the end of
                        // input), so the virama marks the consonant as having no vowel.
                        sb.Append('्');
                    }
                    break;
                }
            }

            // No consonant matched here, so the character is either a standalone vowel, as at the
            // start of a word, or something to copy.
            if (!handled)
            {
                if (i + 1 < lower.Length && IastIndependentVowels.TryGetValue(lower.Substring(i, 2), out var pairVowel))
                {
                    sb.Append(pairVowel);
                    i += 2;
                }
                else if (IastIndependentVowels.TryGetValue(lower[i].ToString(), out var vowel))
                {
                    sb.Append(vowel);
                    i++;
                }
                else
                {
                    // The copy comes from input rather than lower, so unmapped characters keep
                    // their original case.
                    sb.Append(input[i]);
                    i++;
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Reverses IastConsonants. The key is a single char because each of these Devanagari
    /// consonants is one UTF-16 code unit.
    /// </summary>
    private static readonly Dictionary<char, string> DevaToIastConsonant = new()
    {
        ['क'] = "k", ['ख'] = "kh", ['ग'] = "g", ['घ'] = "gh", ['ङ'] = "ṅ",
        ['च'] = "c", ['छ'] = "ch", ['ज'] = "j", ['झ'] = "jh",  ['ञ'] = "ñ",
        ['ट'] = "ṭ", ['ठ'] = "ṭh", ['ड'] = "ḍ", ['ढ'] = "ḍh",  ['ण'] = "ṇ",
        ['त'] = "t", ['थ'] = "th", ['द'] = "d", ['ध'] = "dh",  ['न'] = "n",
        ['प'] = "p", ['फ'] = "ph", ['ब'] = "b", ['भ'] = "bh",  ['म'] = "m",
        ['य'] = "y", ['र'] = "r",  ['ल'] = "l", ['ळ'] = "ḷ",   ['व'] = "v",
        ['श'] = "ś", ['ष'] = "ṣ",  ['स'] = "s", ['ह'] = "h"
    };

    private static readonly Dictionary<char, string> DevaToIastIndependentVowel = new()
    {
        ['अ'] = "a", ['आ'] = "ā", ['इ'] = "i", ['ई'] = "ī", ['उ'] = "u",
        ['ऊ'] = "ū", ['ऋ'] = "ṛ", ['ॠ'] = "ṝ", ['ऌ'] = "ḷ",
        ['ए'] = "e", ['ऐ'] = "ai", ['ओ'] = "o", ['औ'] = "au"
    };

    private static readonly Dictionary<char, string> DevaToIastMatra = new()
    {
        ['ा'] = "ā", ['ि'] = "i", ['ी'] = "ī", ['ु'] = "u",
        ['ू'] = "ū", ['ृ'] = "ṛ", ['ॄ'] = "ṝ",
        ['े'] = "e", ['ै'] = "ai", ['ो'] = "o", ['ौ'] = "au"
    };

    /// <summary>
    /// Each consonant letter is read with at most one following mark. A virama means no vowel, a
    /// dependent sign supplies the vowel, and anything else means the inherent a is written out.
    /// Example: धम्म gives "dha" (ध with no mark), then "m" (म with ्, both consumed), then "ma" at
    /// the end, so "dhamma". Standalone vowels, anusvara and visarga map one to one, and anything
    /// else is copied.
    /// </summary>
    public static string DevanagariToIast(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        // Doubling is only a sizing hint, since a consonant grows into a letter plus a.
        var sb = new StringBuilder(input.Length * 2);
        int i = 0;

        while (i < input.Length)
        {
            char c = input[i];

            if (c == 'ं') { sb.Append('ṃ'); i++; continue; }
            if (c == 'ः') { sb.Append('ḥ'); i++; continue; }

            if (DevaToIastIndependentVowel.TryGetValue(c, out var vowel))
            {
                sb.Append(vowel);
                i++;
                continue;
            }

            if (DevaToIastConsonant.TryGetValue(c, out var consonant))
            {
                sb.Append(consonant);
                if (i + 1 < input.Length && input[i + 1] == '्')
                {
                    // Both characters are consumed so that the virama is not copied on the next
                    // pass.
                    i += 2;
                }
                else if (i + 1 < input.Length && DevaToIastMatra.TryGetValue(input[i + 1], out var matra))
                {
                    sb.Append(matra);
                    i += 2;
                }
                else
                {
                    sb.Append('a');
                    i++;
                }
                continue;
            }

            sb.Append(c);
            i++;
        }
        return sb.ToString();
    }

    private static readonly (string Iast, string Thai)[] IastToThaiConsonants =
    [
        ("kh", "ข"), ("gh", "ฆ"), ("ch", "ฉ"), ("jh", "ฌ"),
        ("ṭh", "ฐ"), ("ḍh", "ฒ"), ("th", "ถ"), ("dh", "ธ"), ("ph", "ผ"), ("bh", "ภ"),
        ("k", "ก"), ("g", "ค"), ("ṅ", "ง"), ("c", "จ"), ("j", "ช"), ("ñ", "ญ"),
        ("ṭ", "ฏ"), ("ḍ", "ฑ"), ("ṇ", "ณ"), ("t", "ต"), ("d", "ท"), ("n", "น"),
        ("p", "ป"), ("b", "พ"), ("m", "ม"), ("y", "ย"), ("r", "ร"), ("l", "ล"),
        ("ḷ", "ฬ"), ("v", "ว"), ("s", "ส"), ("h", "ห")
    ];

    /// <summary>
    /// Thai needs its own loop because Unicode stores the Thai vowels เ and โ before the consonant
    /// they are spoken after. For e and o, the vowel is therefore appended first. Example: "deva"
    /// gives เท (d with e, vowel first) and then ว (v with inherent a), making เทว. A consonant
    /// with no vowel after it gets the phinthu ฺ, so "dhamma" becomes ธมฺม.
    /// </summary>
    public static string IastToThai(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        var lower = input.ToLowerInvariant();
        var sb = new StringBuilder(lower.Length);
        int i = 0;

        while (i < lower.Length)
        {
            // Anusvara becomes the nikhahit ํ. There is no branch for ḥ, so it falls through and
            // is copied.
            if (lower[i] is 'ṃ' or 'ṁ') { sb.Append('ํ'); i++; continue; }

            bool handled = false;
            foreach (var (iast, thai) in IastToThaiConsonants)
            {
                if (i + iast.Length <= lower.Length &&
                    lower.AsSpan(i, iast.Length).SequenceEqual(iast.AsSpan()))
                {
                    // The consonant is not appended yet, because where it goes depends on the
                    // vowel that follows.
                    i += iast.Length;
                    handled = true;

                    if (i < lower.Length && lower[i] == 'e') { sb.Append('เ').Append(thai); i++; }
                    else if (i < lower.Length && lower[i] == 'o') { sb.Append('โ').Append(thai); i++; }
                    else if (i < lower.Length && lower[i] == 'a') { sb.Append(thai); i++; }
                    else if (i < lower.Length && lower[i] is 'i' or 'u' or 'ā' or 'ī' or 'ū')
                    {
                        sb.Append(thai).Append(lower[i] switch
                        {
                            'ā' => "า", 'i' => "ิ", 'ī' => "ี", 'u' => "ุ", 'ū' => "ู",
                            _ => ""
                        });
                        i++;
                    }
                    else
                    {
                        sb.Append(thai).Append('ฺ');
                    }
                    break;
                }
            }

            if (!handled)
            {
                // A vowel with no consonant before it is written on the silent carrier อ, again
                // with เ and โ placed before it.
                string? thaiVowel = lower[i] switch
                {
                    'a' => "อ", 'ā' => "อา", 'i' => "อิ", 'ī' => "อี",
                    'u' => "อุ", 'ū' => "อู", 'e' => "เอ", 'o' => "โอ",
                    _ => null
                };
                if (thaiVowel != null) { sb.Append(thaiVowel); i++; }
                else { sb.Append(input[i]); i++; }
            }
        }
        return sb.ToString();
    }

    private static readonly (string Iast, string Myanmar)[] IastToMyanmarConsonants =
    [
        ("kh", "ခ"), ("gh", "ဃ"), ("ch", "ဆ"), ("jh", "ဈ"),
        ("ṭh", "ဌ"), ("ḍh", "ဎ"), ("th", "ထ"), ("dh", "ဓ"), ("ph", "ဖ"), ("bh", "ဘ"),
        ("k", "က"), ("g", "ဂ"), ("ṅ", "င"), ("c", "စ"), ("j", "ဇ"), ("ñ", "ည"),
        ("ṭ", "ဋ"), ("ḍ", "ဍ"), ("ṇ", "ဏ"), ("t", "တ"), ("d", "ဒ"), ("n", "န"),
        ("p", "ပ"), ("b", "ဗ"), ("m", "မ"), ("y", "ယ"), ("r", "ရ"), ("l", "လ"),
        ("ḷ", "ဠ"), ("v", "ဝ"), ("s", "သ"), ("h", "ဟ")
    ];

    /// <summary>
    /// Passes the Myanmar tables to ConvertIndicScript. The first lambda gives dependent signs and
    /// the second gives standalone vowels; null from either means no mapping. The o sign is the
    /// two-character sequence ော.
    /// </summary>
    public static string IastToMyanmar(string input)
        => ConvertIndicScript(input, IastToMyanmarConsonants, "္", "ံ", c => c switch
        {
            'ā' => "ာ", 'i' => "ိ", 'ī' => "ီ", 'u' => "ု", 'ū' => "ူ", 'e' => "ေ", 'o' => "ော",
            _ => null
        }, c => c switch
        {
            'a' => "အ", 'ā' => "အာ", 'i' => "ဣ", 'ī' => "ဤ", 'u' => "ဥ", 'ū' => "ဦ", 'e' => "ဧ", 'o' => "ဩ",
            _ => null
        });

    /// <summary>
    /// Same shape as IastToMyanmar, using Khmer signs. The consonant array it passes is declared
    /// further down, which is fine: static initializers run before any static method, so the array
    /// is ready when the method reads it.
    /// </summary>
    public static string IastToKhmer(string input)
        => ConvertIndicScript(input, IastToKhmerConsonants, "្", "ំ", c => c switch
        {
            'ā' => "ា", 'i' => "ិ", 'ī' => "ី", 'u' => "ុ", 'ū' => "ូ", 'e' => "េ", 'o' => "ោ",
            _ => null
        }, c => c switch
        {
            'a' => "អ", 'ā' => "អា", 'i' => "ឥ", 'ī' => "ឦ", 'u' => "ឧ", 'ū' => "ឩ", 'e' => "ឯ", 'o' => "ឱ",
            _ => null
        });

    /// <summary>
    /// Same shape again. The e and o signs ෙ and ො are stored after the consonant, following
    /// Unicode's logical order. Because these scripts keep that order, unlike Thai, they can share
    /// one scanner.
    /// </summary>
    public static string IastToSinhala(string input)
        => ConvertIndicScript(input, IastToSinhalaConsonants, "්", "ං", c => c switch
        {
            'ā' => "ා", 'i' => "ි", 'ī' => "ී", 'u' => "ු", 'ū' => "ූ", 'e' => "ෙ", 'o' => "ො",
            _ => null
        }, c => c switch
        {
            'a' => "අ", 'ā' => "ආ", 'i' => "ඉ", 'ī' => "ඊ", 'u' => "උ", 'ū' => "ඌ", 'e' => "එ", 'o' => "ඔ",
            _ => null
        });

    private static readonly (string Iast, string Khmer)[] IastToKhmerConsonants =
    [
        ("kh", "ខ"), ("gh", "ឃ"), ("ch", "ឆ"), ("jh", "ឈ"),
        ("ṭh", "ឋ"), ("ḍh", "ឍ"), ("th", "ថ"), ("dh", "ធ"), ("ph", "ផ"), ("bh", "ភ"),
        ("k", "ក"), ("g", "គ"), ("ṅ", "ង"), ("c", "ច"), ("j", "ជ"), ("ñ", "ញ"),
        ("ṭ", "ដ"), ("ḍ", "ឌ"), ("ṇ", "ណ"), ("t", "ត"), ("d", "ទ"), ("n", "ន"),
        ("p", "ប"), ("b", "ព"), ("m", "ម"), ("y", "យ"), ("r", "រ"), ("l", "ល"),
        ("ḷ", "ឡ"), ("v", "វ"), ("s", "ស"), ("h", "ហ")
    ];

    private static readonly (string Iast, string Sinhala)[] IastToSinhalaConsonants =
    [
        ("kh", "ඛ"), ("gh", "ඝ"), ("ch", "ඡ"), ("jh", "ඣ"),
        ("ṭh", "ඨ"), ("ḍh", "ඪ"), ("th", "ථ"), ("dh", "ධ"), ("ph", "ඵ"), ("bh", "භ"),
        ("k", "ක"), ("g", "ග"), ("ṅ", "ඞ"), ("c", "ච"), ("j", "ජ"), ("ñ", "ඤ"),
        ("ṭ", "ට"), ("ḍ", "ඩ"), ("ṇ", "ණ"), ("t", "ත"), ("d", "ද"), ("n", "න"),
        ("p", "ප"), ("b", "බ"), ("m", "ම"), ("y", "ය"), ("r", "ර"), ("l", "ල"),
        ("ḷ", "ළ"), ("v", "ව"), ("s", "ස"), ("h", "හ")
    ];

    /// <summary>
    /// Shared scanner for scripts whose vowel signs follow the consonant in storage. It follows the
    /// IastToDevanagari pattern but tests only one-letter vowels and has no visarga branch. The
    /// consonants array must list digraphs before their single letters. Example, Sinhala "buddha":
    /// b with u gives බු, then d before another d takes the virama (ද්), then dh with inherent a
    /// gives ධ, making බුද්ධ.
    /// </summary>
    private static string ConvertIndicScript(
        string input,
        (string Iast, string Local)[] consonants,
        string virama,
        string anusvara,
        Func<char, string?> matras,
        Func<char, string?> indVowels)
    {
        if (string.IsNullOrEmpty(input)) return input;

        var lower = input.ToLowerInvariant();
        var sb = new StringBuilder(lower.Length);
        int i = 0;

        while (i < lower.Length)
        {
            if (lower[i] is 'ṃ' or 'ṁ') { sb.Append(anusvara); i++; continue; }

            bool handled = false;
            foreach (var (iast, local) in consonants)
            {
                if (i + iast.Length <= lower.Length &&
                    lower.AsSpan(i, iast.Length).SequenceEqual(iast.AsSpan()))
                {
                    sb.Append(local);
                    i += iast.Length;
                    handled = true;

                    if (i < lower.Length && lower[i] == 'a')
                    {
                        i++;
                    }
                    else if (i < lower.Length && matras(lower[i]) is var matra && matra != null)
                    {
                        sb.Append(matra);
                        i++;
                    }
                    else
                    {
                        sb.Append(virama);
                    }
                    break;
                }
            }

            if (!handled)
            {
                // Characters that are neither consonants nor vowels are copied from input, so
                // their case is kept.
                var vowel = indVowels(lower[i]);
                if (vowel != null) { sb.Append(vowel); i++; }
                else { sb.Append(input[i]); i++; }
            }
        }
        return sb.ToString();
    }
}
