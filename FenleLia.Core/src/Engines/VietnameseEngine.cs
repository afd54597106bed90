/*
 * Turns keystrokes into Vietnamese text one word at a time, keeping the word as shown (_display)
 * alongside the keys actually pressed (_raw). ProcessChar routes each key. Whitespace and
 * non-letter keys that are not modifiers of the current method end the word through
 * ProcessWordBoundary, except inside ':' symbol words. Letters and modifier keys go to the Telex,
 * VNI, VIQR or custom-keymap handler, which edits _display in place. The mark handlers and the
 * plain-letter path call RebalanceToneMark so an existing tone sits where FindToneTargetIndex
 * says. Each change is reported as PassThrough or as a Replace built by ComputeDiffResult, and
 * Reset clears all word state except the sentence-capitalization flag.
 */
using FenleLia.Core.Models;
using FenleLia.Core.Macros;

namespace FenleLia.Core.Engines;

public sealed class VietnameseEngine : IInputEngine
{
    /// <summary>
    /// Characters currently shown for the word, with tone and vowel marks applied; handlers rewrite
    /// entries in place, not only at the end.
    /// </summary>
    private readonly List<char> _display = new();
    /// <summary>
    /// Every key that reached the word, in order, including modifier keys. Restores write it back.
    /// It can be longer than _display: Telex 'b','a','a' leaves raw "baa" but display "bâ".
    /// </summary>
    private readonly List<char> _raw = new();
    /// <summary>
    /// Keys whose mark was toggled off in this word; a handler that finds its key here returns
    /// false, so pressing the key again types it literally. Most handlers store the key lowercased,
    /// but the any-vowel circumflex and single-vowel horn toggles store it as typed.
    /// </summary>
    private readonly HashSet<char> _undoneModifiers = new();
    /// <summary>
    /// While set, ProcessChar appends letters with no mark handling. RestoreRawWord sets it, and so
    /// does a leading ':' when symbol shortcuts are on.
    /// </summary>
    private bool _wordLocked;
    /// <summary>
    /// Armed when a word ends on '.', '!' or '?'. Reset does not touch it, so it carries into the
    /// next word.
    /// </summary>
    private bool _pendingSentenceCap;

    public string Id => "vi";
    public string DisplayName => "Tiếng Việt (FenleLia)";
    public string ShortBadge => "V";
    public string CurrentWord => new(_display.ToArray());
    public string RawWord => new(_raw.ToArray());

    /// <summary>
    /// Clears everything except _pendingSentenceCap, which has to outlive the word that armed it.
    /// </summary>
    public void Reset()
    {
        _display.Clear();
        _raw.Clear();
        _undoneModifiers.Clear();
        _wordLocked = false;
    }

    /// <summary>
    /// Puts the typed keys back in place of the shown word, e.g. shown "bâ" from raw "baa" gives
    /// Replace(1, "aa"). Returns PassThrough when either list is empty or the two already match.
    /// </summary>
    public InputProcessResult RestoreRawWord()
    {
        if (_display.Count == 0 || _raw.Count == 0)
        {
            return InputProcessResult.PassThrough;
        }

        var oldWord = CurrentWord;
        var raw = RawWord;
        if (oldWord == raw)
        {
            return InputProcessResult.PassThrough;
        }

        _display.Clear();
        _display.AddRange(_raw);
        // Without the lock, the next key would run through the handlers against the restored
        // letters, and "baa" + 'a' would become "baâ".
        _wordLocked = true;
        return ComputeDiffResult(oldWord, raw);
    }

    /// <summary>
    /// One character is removed from each list separately. Modifier keys add to _raw but not to
    /// _display, so the two lists can have different lengths; then the last key need not be the
    /// letter removed, and _raw becomes the word as shown so no restore types a deleted letter
    /// back. Lock and undo state reset only once _display is empty.
    /// </summary>
    public void ProcessBackspace()
    {
        var keyPerLetter = _raw.Count == _display.Count;
        if (_display.Count > 0)
        {
            _display.RemoveAt(_display.Count - 1);
        }

        if (!keyPerLetter)
        {
            _raw.Clear();
            _raw.AddRange(_display);
        }
        else if (_raw.Count > 0)
        {
            _raw.RemoveAt(_raw.Count - 1);
        }

        if (_display.Count == 0)
        {
            _undoneModifiers.Clear();
            _wordLocked = false;
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins: symbol shortcut, macro, English
    /// exclusion, invalid-syllable restore, then PassThrough. Every path calls Reset, so the next
    /// key starts a new word.
    /// </summary>
    public InputProcessResult ProcessWordBoundary(char boundaryChar, AppSettings settings)
    {
        var word = CurrentWord;
        var raw = RawWord;

        if (settings.SymbolShortcutsEnabled && word.Length >= 2 && word[0] == ':'
            && SymbolShortcutTable.TryResolve(word, out var symbol))
        {
            Reset();
            // Deletes the whole shown word and inserts the result followed by boundaryChar. This
            // path and the macro path leave the sentence-capitalization flag unchanged.
            return InputProcessResult.Replace(word.Length, symbol + boundaryChar);
        }

        if (word.Length > 0 && MacroManager.TryExpand(word, settings, out var expandedMacro))
        {
            Reset();
            return InputProcessResult.Replace(word.Length, expandedMacro + boundaryChar);
        }

        // Applies only when marks changed the word (word != raw); the raw keys are then looked up
        // in the English list and written back unchanged.
        if (settings.VietnameseEnabled
            && settings.EnglishDictionaryExclusion
            && word.Length > 0
            && word != raw
            && EnglishWordExclusion.IsExcludedEnglishWord(raw))
        {
            UpdateSentenceCapState(boundaryChar);
            Reset();
            return InputProcessResult.Replace(word.Length, raw + boundaryChar);
        }

        // Same restore as the English case, chosen when the marked word fails the syllable check.
        if (settings.VietnameseEnabled && settings.AutoRestoreInvalidWord && word.Length > 0
            && word != raw && !VietnameseSpellChecker.IsValidVietnameseSyllable(word))
        {
            UpdateSentenceCapState(boundaryChar);
            Reset();
            return InputProcessResult.Replace(word.Length, raw + boundaryChar);
        }

        UpdateSentenceCapState(boundaryChar);
        Reset();
        return InputProcessResult.PassThrough;
    }

    /// <summary>
    /// '.', '!' and '?' arm capitalization, whitespace keeps the flag as it is, and any other
    /// boundary character disarms it. For example, "xong." followed by a space leaves it armed.
    /// </summary>
    private void UpdateSentenceCapState(char boundaryChar)
    {
        if (boundaryChar is '.' or '!' or '?')
        {
            _pendingSentenceCap = true;
        }
        else if (!char.IsWhiteSpace(boundaryChar))
        {
            _pendingSentenceCap = false;
        }
    }

    public InputProcessResult ProcessChar(char ch, AppSettings settings)
    {
        if (char.IsWhiteSpace(ch))
        {
            return ProcessWordBoundary(ch, settings);
        }

        // A ':' typed first opens a symbol word. From then on every non-whitespace key is stored
        // unchanged until a whitespace boundary tries SymbolShortcutTable.
        if (settings.SymbolShortcutsEnabled)
        {
            if (_display.Count == 0 && ch == ':')
            {
                _display.Add(ch);
                _raw.Add(ch);
                _wordLocked = true;
                return InputProcessResult.PassThrough;
            }

            if (_display.Count > 0 && _display[0] == ':')
            {
                _display.Add(ch);
                _raw.Add(ch);
                return InputProcessResult.PassThrough;
            }
        }

        // With Vietnamese input off, letters and digits are still collected unchanged, so symbol
        // shortcuts and macros can match at the boundary. Any other character ends the word.
        if (!settings.VietnameseEnabled)
        {
            if (char.IsLetterOrDigit(ch))
            {
                _display.Add(ch);
                _raw.Add(ch);
            }
            else
            {
                return ProcessWordBoundary(ch, settings);
            }

            return InputProcessResult.PassThrough;
        }

        // Telex bracket keys type ơ/Ơ and ư/Ư directly. The bracket goes into _raw so a restore
        // gives back the key, and the tone is rebalanced because a new vowel can move it.
        if (settings.InputMethod == InputMethod.Telex && settings.TelexBracketKeys
            && ch is '[' or ']' or '{' or '}')
        {
            var oldText = CurrentWord;
            _raw.Add(ch);
            var mapped = ch switch
            {
                '[' => 'ơ',
                '{' => 'Ơ',
                ']' => 'ư',
                '}' => 'Ư',
                _ => ch
            };

            _display.Add(mapped);
            RebalanceToneMark(settings.ToneRule);
            return ComputeDiffResult(oldText, CurrentWord);
        }

        // Digits and punctuation end the word unless the method uses them as modifiers, such as
        // VNI '0' to '9'.
        if (!char.IsLetter(ch) && !IsMethodModifierChar(ch, settings))
        {
            return ProcessWordBoundary(ch, settings);
        }

        var oldWord = CurrentWord;
        // Kept before auto-capitalization, so the PassThrough test at the end compares against the
        // key actually pressed.
        var originalTyped = ch;

        // Example: after "xong." and a space, typing 'b' stores 'B'. Since "" + 'b' differs from
        // "B", the result is Replace(0, "B") rather than PassThrough.
        if (settings.AutoCapitalizeSentence && _pendingSentenceCap && _display.Count == 0 && char.IsLower(ch))
        {
            ch = char.ToUpperInvariant(ch);
            _pendingSentenceCap = false;
        }
        else if (char.IsLetter(ch))
        {
            _pendingSentenceCap = false;
        }

        // The key enters _raw before any handler runs; TryApplyTelexW depends on this when it
        // checks _raw.Count == 2 for a second 'w'.
        _raw.Add(ch);

        // A locked word, or one already 12 characters long, takes further letters literally.
        if (_wordLocked || _display.Count >= 12)
        {
            _display.Add(ch);
            return InputProcessResult.PassThrough;
        }

        // With spell checking on, a word starting with f, j or z skips every handler, so Telex 's'
        // or 'f' stays a letter in it.
        if (settings.SpellCheckEnabled && HasNonVietnamesePrefix(_display))
        {
            _display.Add(ch);
            return InputProcessResult.PassThrough;
        }

        var handled = settings.InputMethod switch
        {
            InputMethod.Telex => TryApplyTelex(ch, settings),
            InputMethod.Vni => TryApplyVni(ch, settings),
            InputMethod.Viqr => TryApplyViqr(ch, settings),
            InputMethod.Custom => TryApplyCustom(ch, settings),
            _ => false
        };

        // No handler took the key, so it is appended as a plain letter. It may then complete a ư+o
        // pair into ươ and shift where the tone belongs.
        if (!handled)
        {
            _display.Add(ch);
            TryAutoNormalizeUoToUow();
            RebalanceToneMark(settings.ToneRule);
        }

        var newWord = CurrentWord;
        // PassThrough when the word simply grew by the pressed key. Example: "b" + 'a' passes
        // through, while "ba" + Telex 's' gives "bá", which differs from "bas" and becomes
        // Replace(1, "á").
        return oldWord + originalTyped == newWord
            ? InputProcessResult.PassThrough
            : ComputeDiffResult(oldWord, newWord);
    }

    /// <summary>
    /// Decides whether a non-letter key still belongs to the word. Telex returns false because all
    /// its modifiers are letters. The custom keymap is compared case-insensitively against every
    /// configured key.
    /// </summary>
    private static bool IsMethodModifierChar(char ch, AppSettings settings)
    {
        if (settings.InputMethod == InputMethod.Custom)
        {
            var lc = char.ToLowerInvariant(ch);
            var km = settings.CustomKeymap;
            return lc == char.ToLowerInvariant(km.AcuteKey)
                || lc == char.ToLowerInvariant(km.GraveKey)
                || lc == char.ToLowerInvariant(km.HookKey)
                || lc == char.ToLowerInvariant(km.TildeKey)
                || lc == char.ToLowerInvariant(km.DotBelowKey)
                || lc == char.ToLowerInvariant(km.RemoveToneKey)
                || lc == char.ToLowerInvariant(km.CircumflexKey)
                || lc == char.ToLowerInvariant(km.HornKey)
                || lc == char.ToLowerInvariant(km.BreveKey)
                || lc == char.ToLowerInvariant(km.DStrokeKey);
        }

        return settings.InputMethod switch
        {
            InputMethod.Telex => false,
            InputMethod.Vni => ch is >= '0' and <= '9',
            InputMethod.Viqr => ch is '.' or '\'' or '`' or '?' or '~' or '^' or '*' or '+' or '(',
            _ => false
        };
    }

    /// <summary>
    /// Keys are tested in a fixed order: remove tone, the five tones, circumflex, horn, breve, đ.
    /// If one key is bound twice, the earlier binding decides the result. Tone keys also need
    /// CanApplyToneInCurrentWord.
    /// </summary>
    private bool TryApplyCustom(char ch, AppSettings settings)
    {
        if (_display.Count == 0)
        {
            return false;
        }

        var lower = char.ToLowerInvariant(ch);
        var km = settings.CustomKeymap;

        if (lower == char.ToLowerInvariant(km.RemoveToneKey))
        {
            return TryRemoveTone(ch);
        }

        if (lower == char.ToLowerInvariant(km.AcuteKey))
        {
            return CanApplyToneInCurrentWord(settings) && TryApplyTone(ToneMark.Acute, ch, settings.ToneRule);
        }

        if (lower == char.ToLowerInvariant(km.GraveKey))
        {
            return CanApplyToneInCurrentWord(settings) && TryApplyTone(ToneMark.Grave, ch, settings.ToneRule);
        }

        if (lower == char.ToLowerInvariant(km.HookKey))
        {
            return CanApplyToneInCurrentWord(settings) && TryApplyTone(ToneMark.Hook, ch, settings.ToneRule);
        }

        if (lower == char.ToLowerInvariant(km.TildeKey))
        {
            return CanApplyToneInCurrentWord(settings) && TryApplyTone(ToneMark.Tilde, ch, settings.ToneRule);
        }

        if (lower == char.ToLowerInvariant(km.DotBelowKey))
        {
            return CanApplyToneInCurrentWord(settings) && TryApplyTone(ToneMark.DotBelow, ch, settings.ToneRule);
        }

        if (lower == char.ToLowerInvariant(km.CircumflexKey))
        {
            return TryToggleAnyCircumflex(ch, settings.FreeToneMarking, settings.ToneRule);
        }

        // Horn tries the u+o pair as a whole first and then a single o or u, as VNI '7' and VIQR
        // '*'/'+' also do.
        if (lower == char.ToLowerInvariant(km.HornKey))
        {
            return TryToggleUoHorn(ch, settings.ToneRule)
                   || TryToggleHornVni(ch, settings.FreeToneMarking, settings.ToneRule);
        }

        if (lower == char.ToLowerInvariant(km.BreveKey))
        {
            return TryToggleVowelMod(VowelBase.A, VowelMod.Breve, ch, settings.FreeToneMarking, settings.ToneRule);
        }

        if (lower == char.ToLowerInvariant(km.DStrokeKey))
        {
            return TryToggleD(ch, settings.FreeToneMarking);
        }

        return false;
    }

    /// <summary>
    /// Looks only at the first character; an empty word never counts.
    /// </summary>
    private static bool HasNonVietnamesePrefix(List<char> chars)
    {
        if (chars.Count == 0)
        {
            return false;
        }

        var first = char.ToLowerInvariant(chars[0]);
        return first is 'f' or 'j' or 'z';
    }

    /// <summary>
    /// Rules apply in order: tone keys s f r x j (z removes the tone), quick-Telex doubled
    /// consonants, dd to đ, aa/ee/oo to a circumflex, then w. A false return makes ProcessChar
    /// append the key as a plain letter.
    /// </summary>
    private bool TryApplyTelex(char ch, AppSettings settings)
    {
        var lower = char.ToLowerInvariant(ch);

        var tone = lower switch
        {
            's' => ToneMark.Acute,
            'f' => ToneMark.Grave,
            'r' => ToneMark.Hook,
            'x' => ToneMark.Tilde,
            'j' => ToneMark.DotBelow,
            'z' => ToneMark.None,
            _ => (ToneMark?)null
        };

        // 'z' returns the removal result directly, so with no tone to remove it becomes a literal
        // z. A tone key that cannot apply here falls through rules that never match s, f, r, x or
        // j, so it is typed literally.
        if (tone.HasValue && _display.Count > 0)
        {
            if (tone.Value == ToneMark.None)
            {
                return TryRemoveTone(ch);
            }

            if (CanApplyToneInCurrentWord(settings))
            {
                return TryApplyTone(tone.Value, ch, settings.ToneRule);
            }
        }

        // Doubling the only letter of the word expands it: "n" + 'n' gives "ng", and "q" + 'q'
        // gives "qu". The suffix follows the case of the pressed key ("N" + 'N' gives "NG"), while
        // _raw keeps "nn".
        if (settings.QuickTelexEnabled && _display.Count == 1
            && char.ToLowerInvariant(_display[0]) == lower
            && !_undoneModifiers.Contains(lower))
        {
            var suffix = lower switch
            {
                'c' => 'h',
                'g' => 'i',
                'k' => 'h',
                'n' => 'g',
                'p' => 'h',
                't' => 'h',
                'q' => 'u',
                _ => (char?)null
            };

            if (suffix.HasValue)
            {
                _display.Add(char.IsUpper(ch) ? char.ToUpperInvariant(suffix.Value) : suffix.Value);
                return true;
            }
        }

        // 'd' becomes đ only under TryToggleD's rules; otherwise it falls through and is typed as
        // a letter.
        if (lower == 'd' && _display.Count > 0)
        {
            if (TryToggleD(ch, settings.FreeToneMarking))
            {
                return true;
            }
        }

        // A doubled a, e or o puts a circumflex on a vowel of the same base: "ba" + 'a' gives
        // "bâ". Pressing it again on "bâ" gives "baa" and marks 'a' undone.
        if (lower is 'a' or 'e' or 'o' && _display.Count > 0)
        {
            var targetBase = lower switch
            {
                'a' => VowelBase.A,
                'e' => VowelBase.E,
                'o' => VowelBase.O,
                _ => VowelBase.None
            };

            if (TryToggleVowelMod(targetBase, VowelMod.Circumflex, ch, settings.FreeToneMarking, settings.ToneRule))
            {
                return true;
            }
        }

        if (lower == 'w')
        {
            return TryApplyTelexW(ch, settings);
        }

        return false;
    }

    /// <summary>
    /// Tries, in turn, a horn on a u+o pair, a breve or horn on a single vowel, and ư on its own.
    /// After one 'w' has been undone in the word, every later 'w' is literal.
    /// </summary>
    private bool TryApplyTelexW(char ch, AppSettings settings)
    {
        if (_undoneModifiers.Contains('w'))
        {
            return false;
        }

        if (TryToggleUoHorn(ch, settings.ToneRule))
        {
            return true;
        }

        // Without free marking only the last two characters are scanned. "ban" + 'w' reaches the a
        // and gives "băn", while "bang" + 'w' finds no vowel in "ng".
        var searchFrom = settings.FreeToneMarking ? _display.Count : Math.Min(2, _display.Count);
        for (var i = _display.Count - 1; i >= _display.Count - searchFrom; i--)
        {
            if (!VietnameseTables.TryGetVowelInfo(_display[i], out var info))
            {
                continue;
            }

            // The u of a leading "qu" that has a vowel after it never takes the horn here.
            if (info.Base == VowelBase.U && IsQuPrefix(i) && HasVowelAfter(i))
            {
                continue;
            }

            // A 'w' on ă removes the breve, types the w itself and marks 'w' undone.
            if (info.Base == VowelBase.A && info.Mod == VowelMod.Breve)
            {
                _display[i] = VietnameseTables.ComposeVowel(VowelBase.A, VowelMod.None, info.Tone, info.IsUpper);
                _display.Add(ch);
                _undoneModifiers.Add('w');
                RebalanceToneMark(settings.ToneRule);
                return true;
            }

            if (info is { Base: VowelBase.A, Mod: VowelMod.None })
            {
                _display[i] = VietnameseTables.ComposeVowel(VowelBase.A, VowelMod.Breve, info.Tone, info.IsUpper);
                RebalanceToneMark(settings.ToneRule);
                return true;
            }

            if (info.Base is VowelBase.O or VowelBase.U && info.Mod == VowelMod.Horn)
            {
                // Handles "ww": a first 'w' typed at word start became ư through AllowWAsU, so
                // _raw is "ww". The ư is replaced by a plain w in the first key's case, and no
                // second w is added.
                if (_display.Count == 1 && _raw.Count == 2 && char.ToLowerInvariant(_raw[0]) == 'w')
                {
                    _display[0] = char.IsUpper(_raw[0]) ? 'W' : 'w';
                    _undoneModifiers.Add('w');
                    return true;
                }

                _display[i] = VietnameseTables.ComposeVowel(info.Base, VowelMod.None, info.Tone, info.IsUpper);
                _display.Add(ch);
                _undoneModifiers.Add('w');
                RebalanceToneMark(settings.ToneRule);
                return true;
            }

            if (info.Base is VowelBase.O or VowelBase.U && info.Mod == VowelMod.None)
            {
                _display[i] = VietnameseTables.ComposeVowel(info.Base, VowelMod.Horn, info.Tone, info.IsUpper);
                RebalanceToneMark(settings.ToneRule);
                return true;
            }
        }

        // With AllowWAsU, a 'w' that marked nothing types ư when the word is empty or ends in a
        // non-vowel: "tr" + 'w' gives "trư".
        if (settings.AllowWAsU && (_display.Count == 0 || !VietnameseTables.IsVowel(_display[^1])))
        {
            _display.Add(char.IsUpper(ch) ? 'Ư' : 'ư');
            return true;
        }

        return false;
    }

    /// <summary>
    /// Digits 1 to 5 set acute, grave, hook, tilde and dot below; 0 removes the tone; 6 is
    /// circumflex on a, e or o; 7 horn; 8 breve; 9 đ. An empty word takes none of them, and a false
    /// return makes the digit literal.
    /// </summary>
    private bool TryApplyVni(char ch, AppSettings settings)
    {
        if (_display.Count == 0)
        {
            return false;
        }

        var tone = ch switch
        {
            '1' => ToneMark.Acute,
            '2' => ToneMark.Grave,
            '3' => ToneMark.Hook,
            '4' => ToneMark.Tilde,
            '5' => ToneMark.DotBelow,
            '0' => ToneMark.None,
            _ => (ToneMark?)null
        };

        if (tone.HasValue)
        {
            if (tone.Value == ToneMark.None)
            {
                return TryRemoveTone(ch);
            }

            return CanApplyToneInCurrentWord(settings) && TryApplyTone(tone.Value, ch, settings.ToneRule);
        }

        return ch switch
        {
            '6' => TryToggleAnyCircumflex(ch, settings.FreeToneMarking, settings.ToneRule),
            '7' => TryToggleUoHorn(ch, settings.ToneRule)
                   || TryToggleHornVni(ch, settings.FreeToneMarking, settings.ToneRule),
            '8' => TryToggleVowelMod(VowelBase.A, VowelMod.Breve, ch, settings.FreeToneMarking, settings.ToneRule),
            '9' => TryToggleD(ch, settings.FreeToneMarking),
            _ => false
        };
    }

    /// <summary>
    /// Punctuation after the vowel sets tones (' ` ? ~ .), ^ gives a circumflex, * or + a horn, ( a
    /// breve, and a second d gives đ. There is no remove-tone key.
    /// </summary>
    private bool TryApplyViqr(char ch, AppSettings settings)
    {
        if (_display.Count == 0)
        {
            return false;
        }

        var tone = ch switch
        {
            '\'' => ToneMark.Acute,
            '`' => ToneMark.Grave,
            '?' => ToneMark.Hook,
            '~' => ToneMark.Tilde,
            '.' => ToneMark.DotBelow,
            _ => (ToneMark?)null
        };

        if (tone.HasValue)
        {
            return CanApplyToneInCurrentWord(settings) && TryApplyTone(tone.Value, ch, settings.ToneRule);
        }

        if (char.ToLowerInvariant(ch) == 'd')
        {
            return TryToggleD(ch, settings.FreeToneMarking);
        }

        return ch switch
        {
            '^' => TryToggleAnyCircumflex(ch, settings.FreeToneMarking, settings.ToneRule),
            '*' or '+' => TryToggleUoHorn(ch, settings.ToneRule)
                          || TryToggleHornVni(ch, settings.FreeToneMarking, settings.ToneRule),
            '(' => TryToggleVowelMod(VowelBase.A, VowelMod.Breve, ch, settings.FreeToneMarking, settings.ToneRule),
            _ => false
        };
    }

    /// <summary>
    /// Only index 0 ever changes: a word-initial d becomes đ, and a word-initial đ goes back to d
    /// with the key appended and marked undone. Without free marking only the last character is
    /// scanned, so "d" + 'd' gives "đ" but "ad" + 'd' stays literal. With free marking, "do" + 'd'
    /// gives "đo".
    /// </summary>
    private bool TryToggleD(char triggerChar, bool freeMode)
    {
        var lower = char.ToLowerInvariant(triggerChar);
        var searchStart = freeMode ? 0 : Math.Max(0, _display.Count - 1);

        if (_undoneModifiers.Contains(lower))
        {
            return false;
        }

        for (var i = _display.Count - 1; i >= searchStart; i--)
        {
            if (_display[i] is 'D' or 'd')
            {
                if (i == 0)
                {
                    _display[i] = _display[i] == 'D' ? 'Đ' : 'đ';
                    return true;
                }

                continue;
            }

            if (_display[i] is 'Đ' or 'đ' && i == 0)
            {
                _display[i] = _display[i] == 'Đ' ? 'D' : 'd';
                _display.Add(triggerChar);
                _undoneModifiers.Add(lower);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans backward for a vowel of targetBase, covering only the last character unless freeMode.
    /// A vowel already carrying mod is reverted, the trigger is appended and marked undone, and a
    /// vowel with a different mod is passed over. Example: "ban" + Telex 'a' is typed literally
    /// without free marking and gives "bân" with it.
    /// </summary>
    private bool TryToggleVowelMod(
        VowelBase targetBase,
        VowelMod mod,
        char triggerChar,
        bool freeMode,
        ToneRule toneRule)
    {
        var lower = char.ToLowerInvariant(triggerChar);
        var searchStart = freeMode ? 0 : Math.Max(0, _display.Count - 1);

        if (_undoneModifiers.Contains(lower))
        {
            return false;
        }

        for (var i = _display.Count - 1; i >= searchStart; i--)
        {
            if (!VietnameseTables.TryGetVowelInfo(_display[i], out var info) || info.Base != targetBase)
            {
                continue;
            }

            if (info.Mod == mod)
            {
                _display[i] = VietnameseTables.ComposeVowel(info.Base, VowelMod.None, info.Tone, info.IsUpper);
                _display.Add(triggerChar);
                _undoneModifiers.Add(lower);
                RebalanceToneMark(toneRule);
                return true;
            }

            if (info.Mod != VowelMod.None)
            {
                continue;
            }

            _display[i] = VietnameseTables.ComposeVowel(info.Base, mod, info.Tone, info.IsUpper);
            RebalanceToneMark(toneRule);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Works like TryToggleVowelMod but accepts any of a, e or o, so one key such as VNI '6' or
    /// VIQR '^' serves all three.
    /// </summary>
    private bool TryToggleAnyCircumflex(char triggerChar, bool freeMode, ToneRule toneRule)
    {
        var searchStart = freeMode ? 0 : Math.Max(0, _display.Count - 1);

        if (_undoneModifiers.Contains(triggerChar))
        {
            return false;
        }

        for (var i = _display.Count - 1; i >= searchStart; i--)
        {
            if (!VietnameseTables.TryGetVowelInfo(_display[i], out var info))
            {
                continue;
            }

            if (info.Base is not (VowelBase.A or VowelBase.E or VowelBase.O))
            {
                continue;
            }

            if (info.Mod == VowelMod.Circumflex)
            {
                _display[i] = VietnameseTables.ComposeVowel(info.Base, VowelMod.None, info.Tone, info.IsUpper);
                _display.Add(triggerChar);
                _undoneModifiers.Add(triggerChar);
                RebalanceToneMark(toneRule);
                return true;
            }

            if (info.Mod != VowelMod.None)
            {
                continue;
            }

            _display[i] = VietnameseTables.ComposeVowel(info.Base, VowelMod.Circumflex, info.Tone, info.IsUpper);
            RebalanceToneMark(toneRule);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Single-vowel horn for o or u, with the same scan and undo rules as TryToggleVowelMod. It
    /// skips the u of a leading "qu" that has a vowel after it.
    /// </summary>
    private bool TryToggleHornVni(char triggerChar, bool freeMode, ToneRule toneRule)
    {
        var searchStart = freeMode ? 0 : Math.Max(0, _display.Count - 1);

        if (_undoneModifiers.Contains(triggerChar))
        {
            return false;
        }

        for (var i = _display.Count - 1; i >= searchStart; i--)
        {
            if (!VietnameseTables.TryGetVowelInfo(_display[i], out var info))
            {
                continue;
            }

            if (info.Base is not (VowelBase.O or VowelBase.U))
            {
                continue;
            }

            if (info.Base == VowelBase.U && IsQuPrefix(i) && HasVowelAfter(i))
            {
                continue;
            }

            if (info.Mod == VowelMod.Horn)
            {
                _display[i] = VietnameseTables.ComposeVowel(info.Base, VowelMod.None, info.Tone, info.IsUpper);
                _display.Add(triggerChar);
                _undoneModifiers.Add(triggerChar);
                RebalanceToneMark(toneRule);
                return true;
            }

            if (info.Mod != VowelMod.None)
            {
                continue;
            }

            _display[i] = VietnameseTables.ComposeVowel(info.Base, VowelMod.Horn, info.Tone, info.IsUpper);
            RebalanceToneMark(toneRule);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the first adjacent u+o pair anywhere in the word, regardless of free marking, and
    /// horns both letters together. If both already carry the horn they revert, and the trigger is
    /// appended and marked undone. A pair with another mod, or with its u after a leading q, is
    /// passed over. Example: "thuo" + Telex 'w' gives "thươ".
    /// </summary>
    private bool TryToggleUoHorn(char triggerChar, ToneRule toneRule)
    {
        if (_undoneModifiers.Contains(char.ToLowerInvariant(triggerChar)))
        {
            return false;
        }

        for (var i = 0; i < _display.Count - 1; i++)
        {
            if (!VietnameseTables.TryGetVowelInfo(_display[i], out var first)
                || !VietnameseTables.TryGetVowelInfo(_display[i + 1], out var second))
            {
                continue;
            }

            if (first.Base != VowelBase.U || second.Base != VowelBase.O)
            {
                continue;
            }

            if (IsQuPrefix(i))
            {
                continue;
            }

            if (first.Mod == VowelMod.Horn && second.Mod == VowelMod.Horn)
            {
                _display[i] = VietnameseTables.ComposeVowel(VowelBase.U, VowelMod.None, first.Tone, first.IsUpper);
                _display[i + 1] = VietnameseTables.ComposeVowel(VowelBase.O, VowelMod.None, second.Tone, second.IsUpper);
                _display.Add(triggerChar);
                _undoneModifiers.Add(char.ToLowerInvariant(triggerChar));
                RebalanceToneMark(toneRule);
                return true;
            }

            if (first.Mod is VowelMod.None or VowelMod.Horn && second.Mod is VowelMod.None or VowelMod.Horn)
            {
                _display[i] = VietnameseTables.ComposeVowel(VowelBase.U, VowelMod.Horn, first.Tone, first.IsUpper);
                _display[i + 1] = VietnameseTables.ComposeVowel(VowelBase.O, VowelMod.Horn, second.Tone, second.IsUpper);
                RebalanceToneMark(toneRule);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Any ư directly followed by a plain o gets the o horned, but only when at least one character
    /// follows the pair, since the loop stops two short of the end. "thưo" + 'n' gives "thươn",
    /// while "thưo" alone is left unchanged.
    /// </summary>
    private void TryAutoNormalizeUoToUow()
    {
        for (var i = 0; i < _display.Count - 2; i++)
        {
            if (!VietnameseTables.TryGetVowelInfo(_display[i], out var first)
                || !VietnameseTables.TryGetVowelInfo(_display[i + 1], out var second))
            {
                continue;
            }

            if (first.Base == VowelBase.U
                && first.Mod == VowelMod.Horn
                && second.Base == VowelBase.O
                && second.Mod == VowelMod.None
                && !IsQuPrefix(i))
            {
                _display[i + 1] = VietnameseTables.ComposeVowel(VowelBase.O, VowelMod.Horn, second.Tone, second.IsUpper);
            }
        }
    }

    /// <summary>
    /// A tone needs at least one effective vowel. Without free marking the last character must also
    /// be a vowel, so "ba" + 's' applies and "ban" + 's' does not.
    /// </summary>
    private bool CanApplyToneInCurrentWord(AppSettings settings)
    {
        if (GetEffectiveVowelIndices().Count == 0)
        {
            return false;
        }

        return settings.FreeToneMarking || VietnameseTables.IsVowel(_display[^1]);
    }

    /// <summary>
    /// The existing tone is taken from the first effective vowel that has one. Pressing the same
    /// tone again removes it, types the key and marks it undone ("bá" + 's' gives "bas"). A
    /// different tone replaces it at the vowel FindToneTargetIndex picks.
    /// </summary>
    private bool TryApplyTone(ToneMark newTone, char triggerChar, ToneRule toneRule)
    {
        var lower = char.ToLowerInvariant(triggerChar);
        if (_undoneModifiers.Contains(lower))
        {
            return false;
        }

        var vowels = GetEffectiveVowelIndices();
        if (vowels.Count == 0)
        {
            return false;
        }

        var existing = ToneMark.None;
        var existingIndex = -1;

        foreach (var index in vowels)
        {
            if (VietnameseTables.TryGetVowelInfo(_display[index], out var info) && info.Tone != ToneMark.None)
            {
                existing = info.Tone;
                existingIndex = index;
                break;
            }
        }

        if (existing == newTone && existingIndex >= 0)
        {
            _display[existingIndex] = VietnameseTables.SetTone(_display[existingIndex], ToneMark.None);
            _display.Add(triggerChar);
            _undoneModifiers.Add(lower);
            return true;
        }

        if (existingIndex >= 0)
        {
            _display[existingIndex] = VietnameseTables.SetTone(_display[existingIndex], ToneMark.None);
        }

        var targetIndex = FindToneTargetIndex(vowels, toneRule);
        if (targetIndex < 0)
        {
            return false;
        }

        _display[targetIndex] = VietnameseTables.SetTone(_display[targetIndex], newTone);
        return true;
    }

    /// <summary>
    /// Clears the tone on every vowel. It returns false when there was none, so the caller types
    /// the key literally, and it neither appends the key nor marks it undone.
    /// </summary>
    private bool TryRemoveTone(char triggerChar)
    {
        var removed = false;
        for (var i = 0; i < _display.Count; i++)
        {
            if (VietnameseTables.TryGetVowelInfo(_display[i], out var info) && info.Tone != ToneMark.None)
            {
                _display[i] = VietnameseTables.SetTone(_display[i], ToneMark.None);
                removed = true;
            }
        }

        return removed;
    }

    /// <summary>
    /// Moves an existing tone to the vowel FindToneTargetIndex now picks, searching the whole word
    /// for the tone. Example under Traditional: "hóa" + 'n' gives "hoán", because the second vowel
    /// is now followed by a consonant.
    /// </summary>
    private void RebalanceToneMark(ToneRule toneRule)
    {
        var vowels = GetEffectiveVowelIndices();
        if (vowels.Count == 0)
        {
            return;
        }

        var existing = ToneMark.None;
        var existingIndex = -1;
        for (var i = 0; i < _display.Count; i++)
        {
            if (VietnameseTables.TryGetVowelInfo(_display[i], out var info) && info.Tone != ToneMark.None)
            {
                existing = info.Tone;
                existingIndex = i;
                break;
            }
        }

        if (existing == ToneMark.None)
        {
            return;
        }

        var target = FindToneTargetIndex(vowels, toneRule);
        if (target < 0 || target == existingIndex)
        {
            return;
        }

        _display[existingIndex] = VietnameseTables.SetTone(_display[existingIndex], ToneMark.None);
        _display[target] = VietnameseTables.SetTone(_display[target], existing);
    }

    /// <summary>
    /// Lists the vowels that can carry a tone. A plain u after a leading q, or any i after a
    /// leading g, is left out when a vowel follows it: "qua" and "gia" yield only the a, while "gi"
    /// keeps its i.
    /// </summary>
    private List<int> GetEffectiveVowelIndices()
    {
        var indices = new List<int>();
        for (var i = 0; i < _display.Count; i++)
        {
            if (!VietnameseTables.TryGetVowelInfo(_display[i], out var info))
            {
                continue;
            }

            if (info is { Base: VowelBase.U, Mod: VowelMod.None } && IsQuPrefix(i) && HasVowelAfter(i))
            {
                continue;
            }

            if (info is { Base: VowelBase.I } && IsGiPrefix(i) && HasVowelAfter(i))
            {
                continue;
            }

            indices.Add(i);
        }

        return indices;
    }

    /// <summary>
    /// Picks the tone vowel in this order: a lone vowel, the ơ of ươ, the first vowel with any mod,
    /// the second of three or more vowels. For two vowels it picks the second when any character
    /// follows it, then applies the oa/oe/uy rule, and otherwise the first.
    /// </summary>
    private int FindToneTargetIndex(List<int> vowels, ToneRule toneRule)
    {
        if (vowels.Count == 0)
        {
            return -1;
        }

        if (vowels.Count == 1)
        {
            return vowels[0];
        }

        for (var i = 0; i < vowels.Count - 1; i++)
        {
            var first = GetVowel(vowels[i]);
            var second = GetVowel(vowels[i + 1]);

            if (first.Base == VowelBase.U && first.Mod == VowelMod.Horn
                && second.Base == VowelBase.O && second.Mod == VowelMod.Horn)
            {
                return vowels[i + 1];
            }
        }

        foreach (var index in vowels)
        {
            if (GetVowel(index).Mod != VowelMod.None)
            {
                return index;
            }
        }

        // Example: "ngoai" has effective vowels o, a, i, so the a is picked.
        if (vowels.Count >= 3)
        {
            return vowels[1];
        }

        var firstIndex = vowels[0];
        var secondIndex = vowels[1];

        if (secondIndex < _display.Count - 1)
        {
            return secondIndex;
        }

        var firstVowel = GetVowel(firstIndex);
        var secondVowel = GetVowel(secondIndex);

        // A final oa, oe or uy takes the tone on the first vowel under Traditional and on the
        // second otherwise: "hoa" gives hòa or hoà. "mua" reaches the last line and gives múa.
        if ((firstVowel.Base == VowelBase.O && (secondVowel.Base == VowelBase.A || secondVowel.Base == VowelBase.E))
            || (firstVowel.Base == VowelBase.U && secondVowel.Base == VowelBase.Y))
        {
            return toneRule == ToneRule.Traditional ? firstIndex : secondIndex;
        }

        return firstIndex;
    }

    /// <summary>
    /// Index must come from the effective vowel list, where the lookup already succeeded; the
    /// result is not checked again here.
    /// </summary>
    private VowelInfo GetVowel(int index)
    {
        VietnameseTables.TryGetVowelInfo(_display[index], out var info);
        return info;
    }

    /// <summary>
    /// True only when the u is at index 1 and a q is at index 0, so a u anywhere else is never
    /// treated as part of "qu".
    /// </summary>
    private bool IsQuPrefix(int uIndex)
        => uIndex == 1 && char.ToLowerInvariant(_display[0]) == 'q';

    private bool IsGiPrefix(int iIndex)
        => iIndex == 1 && char.ToLowerInvariant(_display[0]) == 'g';

    /// <summary>
    /// Checks every later character, not just the next one.
    /// </summary>
    private bool HasVowelAfter(int index)
    {
        for (var i = index + 1; i < _display.Count; i++)
        {
            if (VietnameseTables.IsVowel(_display[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps the longest common prefix, deletes the rest of oldText and inserts the rest of
    /// newText. Example: "thuo" to "thươ" keeps "th", deletes 2 and inserts "ươ".
    /// </summary>
    private static InputProcessResult ComputeDiffResult(string oldText, string newText)
    {
        var prefix = 0;
        while (prefix < oldText.Length && prefix < newText.Length && oldText[prefix] == newText[prefix])
        {
            prefix++;
        }

        var deleteCount = oldText.Length - prefix;
        var insert = newText[prefix..];
        return InputProcessResult.Replace(deleteCount, insert);
    }
}
