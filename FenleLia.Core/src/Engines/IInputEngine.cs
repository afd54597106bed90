using FenleLia.Core.Models;

namespace FenleLia.Core.Engines;

/// <summary>
/// Contract implemented by every input engine (Vietnamese Telex/VNI/VIQR and
/// the Chinese engine). Higher layers only talk to this interface.
/// </summary>
public interface IInputEngine
{
    /// <summary>Stable engine identifier, e.g. "vietnamese" or "chinese".</summary>
    string Id { get; }

    /// <summary>Human readable engine name shown in the UI indicator.</summary>
    string DisplayName { get; }

    /// <summary>Short 1-2 letter label for the tray/UI indicator.</summary>
    string ShortBadge { get; }

    /// <summary>Word currently being composed (may be empty).</summary>
    string CurrentWord { get; }

    /// <summary>Raw keystrokes that generated the current word (used for restore).</summary>
    string RawWord { get; }

    /// <summary>
    /// Handles a single typed character. The text to emit is returned in
    /// <see cref="InputProcessResult.ReplacementText"/>.
    /// </summary>
    InputProcessResult ProcessChar(char ch, AppSettings settings);

    /// <summary>
    /// Handles a word-boundary key (space/punctuation/enter).
    /// </summary>
    InputProcessResult ProcessWordBoundary(char boundaryChar, AppSettings settings);

    /// <summary>Restores the raw typed keystrokes for the word currently being composed.</summary>
    InputProcessResult RestoreRawWord();

    /// <summary>Applies backspace semantics to the word currently being composed.</summary>
    void ProcessBackspace();

    /// <summary>Clears any in-flight word state.</summary>
    void Reset();
}
