namespace FenleLia.Core.Engines
{
    /// <summary>Reading and script used by a candidate-based input engine.</summary>
    public enum ChineseInputMode
    {
        /// <summary>
        /// Each member fixes both the reading that is typed and the script the candidates are in.
        /// </summary>
        PinyinSimplified,      // Pinyin -> Simplified Chinese
        PinyinTraditional,     // Pinyin -> Traditional Chinese
        /// <summary>
        /// The one mode with a Hán Việt reading; its candidates are Traditional.
        /// </summary>
        HanVietTraditional     // Hán Việt reading -> Traditional Chinese
    }

    /// <summary>
    /// An IME engine that produces a list of candidate words for the current
    /// input, shown page by page for the user to pick from.
    /// </summary>
    public interface ICandidateEngine : IInputEngine
    {
        /// <summary>The full candidate list for the current input (not paged).</summary>
        IReadOnlyList<string> CurrentCandidates { get; }

        /// <summary>Zero-based index of the page currently displayed.</summary>
        int PageIndex { get; }

        /// <summary>Candidates shown per page.</summary>
        int PageSize { get; }

        /// <summary>Total number of pages for the current candidate list.</summary>
        int TotalPages { get; }

        /// <summary>Candidates visible on the current page, in order (at most PageSize).</summary>
        IReadOnlyList<string> GetCurrentPageCandidates();

        /// <summary>
        /// Confirms the candidate at <paramref name="indexInPage"/> (0-based within the current page).
        /// </summary>
        InputProcessResult SelectCandidate(int indexInPage);

        /// <summary>Advances to the next page of candidates.</summary>
        void NextPage();

        /// <summary>Returns to the previous page of candidates.</summary>
        void PrevPage();
    }
}
