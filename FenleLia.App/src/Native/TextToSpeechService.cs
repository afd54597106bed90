using System.Speech.Synthesis;

namespace FenleLia.App.Native;

/// <summary>
/// Reads text aloud through the Windows speech API, one reading at a time. A Vietnamese voice is
/// used where one is installed, otherwise the system's default voice.
/// </summary>
internal static class TextToSpeechService
{
    private static SpeechSynthesizer? _synthesizer;

    /// <summary>
    /// Cancels any reading under way and starts reading the text without waiting for it. Returns
    /// false for blank text or when no voice is installed.
    /// </summary>
    public static bool Speak(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;

        _synthesizer ??= new SpeechSynthesizer();
        var voices = _synthesizer.GetInstalledVoices();
        if (voices.Count == 0) return false;

        _synthesizer.SpeakAsyncCancelAll();
        var vietnamese = voices.FirstOrDefault(v => v.VoiceInfo.Culture.TwoLetterISOLanguageName == "vi");
        if (vietnamese != null) _synthesizer.SelectVoice(vietnamese.VoiceInfo.Name);
        _synthesizer.SpeakAsync(text);
        return true;
    }

    public static void Stop() => _synthesizer?.SpeakAsyncCancelAll();
}
