// Stand-in for .NET Framework's Windows speech synthesis (System.Speech.Synthesis), which Mono does
// not have. It holds only the members that TextToSpeechService calls, and hands the text on to
// espeak-ng (Debian's espeak-ng package): one espeak-ng process per reading, fed the text on its
// standard input; cancelling ends that process. The voices are the ones `espeak-ng --voices` lists,
// read once, named by their espeak-ng language ("vi" for Vietnamese), and none where espeak-ng is
// missing.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace System.Speech.Synthesis;

public sealed class SpeechSynthesizer : IDisposable
{
    private static readonly Lazy<ReadOnlyCollection<InstalledVoice>> Installed = new(ListEspeakVoices);

    private string? _voice;
    private Process? _reading;

    public ReadOnlyCollection<InstalledVoice> GetInstalledVoices() => Installed.Value;

    private static ReadOnlyCollection<InstalledVoice> ListEspeakVoices()
    {
        var voices = new List<InstalledVoice>();
        try
        {
            using var list = Process.Start(new ProcessStartInfo("espeak-ng", "--voices") { UseShellExecute = false, RedirectStandardOutput = true })!;
            // The first line is the column header: Pty, Language, Age/Gender, VoiceName, File.
            foreach (var line in list.StandardOutput.ReadToEnd().Split('\n').Skip(1))
            {
                var columns = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length > 1) voices.Add(new InstalledVoice(new VoiceInfo(columns[1])));
            }
            list.WaitForExit();
        }
        catch (Win32Exception)
        {
            // espeak-ng is not installed, so there is no voice.
        }
        return voices.AsReadOnly();
    }

    public void SelectVoice(string name) => _voice = name;

    public void SpeakAsync(string textToSpeak)
    {
        var start = new ProcessStartInfo("espeak-ng", _voice is null ? "" : "-v " + _voice)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
        };
        var reading = Process.Start(start)!;
        reading.StandardInput.Write(textToSpeak);
        reading.StandardInput.Close();
        _reading = reading;
    }

    public void SpeakAsyncCancelAll()
    {
        var reading = _reading;
        _reading = null;
        if (reading is null) return;
        try
        {
            if (!reading.HasExited) reading.Kill();
            reading.WaitForExit();
        }
        catch (InvalidOperationException)
        {
            // The reading ended on its own in the meantime.
        }
        reading.Dispose();
    }

    public void Dispose() => SpeakAsyncCancelAll();
}

public sealed class InstalledVoice
{
    internal InstalledVoice(VoiceInfo voiceInfo) => VoiceInfo = voiceInfo;

    public VoiceInfo VoiceInfo { get; }
}

public sealed class VoiceInfo
{
    internal VoiceInfo(string name) => Name = name;

    public string Name { get; }

    /// <summary>The culture of the voice's language; the invariant culture where .NET has none.</summary>
    public CultureInfo Culture
    {
        get
        {
            try { return CultureInfo.GetCultureInfo(Name); }
            catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
        }
    }
}
