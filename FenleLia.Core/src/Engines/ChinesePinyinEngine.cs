/*
 * Turns typed Latin letters into Chinese character candidates for one of three modes fixed at
 * construction. Each letter is lowercased into a buffer and passed through to the screen, and the
 * candidate list is looked up again from the whole buffer. The list is shown nine per page. A
 * digit 1–9, or space for the first entry, picks a candidate, and the result asks the host to
 * delete as many characters as the buffer holds and insert the choice. Picks are counted through
 * ChineseUserDictionary, then Reset clears the buffer, the candidates and the page index together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenleLia.Core.Models;

namespace FenleLia.Core.Engines;

public sealed class ChinesePinyinEngine : ICandidateEngine
{
    private readonly ChineseInputMode _mode;
    private string _buffer = string.Empty;
    private IReadOnlyList<string> _candidates = Array.Empty<string>();
    /// <summary>
    /// Zero-based page into _candidates; every new lookup puts it back to 0.
    /// </summary>
    private int _pageIndex;

    public ChinesePinyinEngine(ChineseInputMode mode)
    {
        _mode = mode;
    }

    /// <summary>
    /// A mode outside the three listed falls back to the simplified id, though RefreshCandidates
    /// gives such a mode no candidates.
    /// </summary>
    public string Id => _mode switch
    {
        ChineseInputMode.PinyinSimplified => "zh-hans",
        ChineseInputMode.PinyinTraditional => "zh-hant",
        ChineseInputMode.HanVietTraditional => "zh-hv",
        _ => "zh-hans"
    };

    public string DisplayName => _mode switch
    {
        ChineseInputMode.PinyinSimplified => "Chữ Hán Giản thể (Pinyin 简体)",
        ChineseInputMode.PinyinTraditional => "Chữ Hán Phồn thể (Pinyin 繁體)",
        ChineseInputMode.HanVietTraditional => "Chữ Hán từ âm Hán-Việt (漢越)",
        _ => "Chữ Hán"
    };

    public string ShortBadge => _mode switch
    {
        ChineseInputMode.PinyinSimplified => "简",
        ChineseInputMode.PinyinTraditional => "繁",
        ChineseInputMode.HanVietTraditional => "漢",
        _ => "中"
    };

    /// <summary>
    /// Both report the lowercased letters typed so far; the engine keeps no separate raw form.
    /// </summary>
    public string CurrentWord => _buffer;
    public string RawWord => _buffer;
    public IReadOnlyList<string> CurrentCandidates => _candidates;
    public int PageIndex => _pageIndex;
    /// <summary>
    /// Nine per page matches the digit keys 1–9 that ProcessChar maps to positions on the page.
    /// </summary>
    public int PageSize => 9;

    public int TotalPages
    {
        get
        {
            if (_candidates.Count == 0)
            {
                return 0;
            }

            // Ceiling division: 20 candidates give (20 + 8) / 9 = 3 pages.
            return (_candidates.Count + PageSize - 1) / PageSize;
        }
    }

    public IReadOnlyList<string> GetCurrentPageCandidates()
    {
        if (_candidates.Count == 0)
        {
            return Array.Empty<string>();
        }

        // For page 2 of 20 candidates: skip 18, take Min(9, 2) = 2.
        var skip = _pageIndex * PageSize;
        var take = Math.Min(PageSize, _candidates.Count - skip);
        // take is zero or negative only if the page index runs past the list, which NextPage does
        // not allow.
        if (take <= 0)
        {
            return Array.Empty<string>();
        }

        return _candidates.Skip(skip).Take(take).ToList();
    }

    public void NextPage()
    {
        // Stops at the last page; with no candidates TotalPages is 0, so the index stays put.
        if (_pageIndex + 1 < TotalPages)
        {
            _pageIndex++;
        }
    }

    public void PrevPage()
    {
        if (_pageIndex > 0)
        {
            _pageIndex--;
        }
    }

    public void Reset()
    {
        _buffer = string.Empty;
        _candidates = Array.Empty<string>();
        _pageIndex = 0;
    }

    /// <summary>
    /// Nothing is written back because the typed letters already reached the screen as they were
    /// typed; only the engine's state is dropped.
    /// </summary>
    public InputProcessResult RestoreRawWord()
    {
        Reset();
        return InputProcessResult.PassThrough;
    }

    public void ProcessBackspace()
    {
        if (_buffer.Length > 0)
        {
            // Each deletion runs the lookup again, which also returns to the first page.
            _buffer = _buffer[..^1];
            RefreshCandidates();
        }
    }

    public InputProcessResult SelectCandidate(int indexInPage)
    {
        var page = GetCurrentPageCandidates();
        // An index past the end of the page leaves the buffer intact and lets the key through.
        if (indexInPage < 0 || indexInPage >= page.Count)
        {
            return InputProcessResult.PassThrough;
        }

        var chosen = page[indexInPage];
        // Capture the delete count before Reset clears the buffer. Typing "ni" then picking 你
        // gives Replace(2, "你"), which erases the two pass-through letters.
        var backspaces = _buffer.Length;

        // Recorded before Reset, since the statistic is keyed by the buffer that Reset empties.
        ChineseUserDictionary.RecordSelection(_buffer, chosen);
        Reset();

        return InputProcessResult.Replace(backspaces, chosen);
    }

    public InputProcessResult ProcessWordBoundary(char boundaryChar, AppSettings settings)
    {
        // If user presses space while candidates are open, select candidate 1 as convenience.
        if (_buffer.Length > 0 && _candidates.Count > 0 && boundaryChar == ' ')
        {
            return SelectCandidate(0);
        }

        // Any other boundary, or a space with nothing to pick, drops the composition and leaves
        // the boundary key to the host.
        Reset();
        return InputProcessResult.PassThrough;
    }

    public InputProcessResult ProcessChar(char ch, AppSettings settings)
    {
        // With this setting off the engine neither buffers nor consumes anything.
        if (!settings.VietnameseEnabled)
        {
            return InputProcessResult.PassThrough;
        }

        // Handle digit key selection if candidates are active
        if (_buffer.Length > 0 && _candidates.Count > 0)
        {
            // A digit beyond the current page's size falls through to the non-letter branch below
            // and cancels the composition, e.g. '7' on a page of three.
            if (ch >= '1' && ch <= '9')
            {
                var index = ch - '1';
                var page = GetCurrentPageCandidates();
                if (index < page.Count)
                {
                    return SelectCandidate(index);
                }
            }

            // Navigation keys for pages: '=' (next page), '-' (prev page)
            if (ch == '=')
            {
                NextPage();
                // Replace(0, empty) marks the key as handled so '=' or '-' is not typed, without
                // editing any text.
                return InputProcessResult.Replace(0, string.Empty);
            }

            if (ch == '-')
            {
                PrevPage();
                return InputProcessResult.Replace(0, string.Empty);
            }
        }

        // Word boundary (space or punctuation can finish logical segments, but we process alphanumeric keys)
        if (char.IsWhiteSpace(ch))
        {
            return ProcessWordBoundary(ch, settings);
        }

        // Digits, punctuation and symbols end the composition and are typed as they are.
        if (!char.IsLetter(ch))
        {
            Reset();
            return InputProcessResult.PassThrough;
        }

        // Lowercasing makes the buffer the same whatever the case: 'N' then 'i' builds "ni".
        _buffer += char.ToLowerInvariant(ch);
        RefreshCandidates();

        // Do not consume key messages; let them pass through to displays (e.g. "a", "ai", "aic") 
        // while candidate list is displayed in the workspace overlay
        return InputProcessResult.PassThrough;
    }

    private void RefreshCandidates()
    {
        // Any change to the buffer makes the old page position meaningless.
        _pageIndex = 0;
        if (string.IsNullOrEmpty(_buffer))
        {
            _candidates = Array.Empty<string>();
            return;
        }

        // Each keystroke queries the dictionary with the whole buffer, not just the new letter.
        _candidates = _mode switch
        {
            ChineseInputMode.PinyinSimplified => ChineseDictionary.LookupPinyin(_buffer, traditional: false),
            ChineseInputMode.PinyinTraditional => ChineseDictionary.LookupPinyin(_buffer, traditional: true),
            ChineseInputMode.HanVietTraditional => ChineseDictionary.LookupHanViet(_buffer),
            _ => Array.Empty<string>()
        };
    }
}
