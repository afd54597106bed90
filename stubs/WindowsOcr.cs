// Stand-in for the Windows Runtime OCR API (Windows.Media.Ocr with the language, imaging, stream and
// buffer types it takes), which .NET Framework under Mono does not have. It holds only the members
// that WindowsOcrService calls. Recognition is handed on to tesseract (Debian's tesseract-ocr, with
// tesseract-ocr-vie): the image goes to tesseract as it was encoded, and a result's lines are
// tesseract's non-empty text lines. The available languages are the ones `tesseract --list-langs`
// reports, as language tags (vie ⇄ vi, eng ⇄ en, …); names with no .NET culture, such as osd, are
// left out.
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using Windows.Globalization;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source) => new ByteBuffer(source);
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    internal sealed class ByteBuffer(byte[] bytes) : IBuffer
    {
        public byte[] Bytes { get; } = bytes;
    }

    public sealed class InMemoryRandomAccessStream : IDisposable
    {
        internal MemoryStream Stream { get; } = new();

        public Task<uint> WriteAsync(IBuffer buffer)
        {
            var bytes = ((ByteBuffer)buffer).Bytes;
            Stream.Write(bytes, 0, bytes.Length);
            return Task.FromResult((uint)bytes.Length);
        }

        public void Seek(ulong position) => Stream.Position = (long)position;

        public void Dispose() => Stream.Dispose();
    }
}

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat
    {
        Bgra8 = 87
    }

    public enum BitmapAlphaMode
    {
        Premultiplied = 0
    }

    /// <summary>Holds the image still encoded: tesseract reads the encoded file itself.</summary>
    public sealed class SoftwareBitmap : IDisposable
    {
        internal SoftwareBitmap(byte[] encoded) => Encoded = encoded;

        internal byte[] Encoded { get; }

        public void Dispose()
        {
        }
    }

    public sealed class BitmapDecoder
    {
        private readonly byte[] _encoded;

        private BitmapDecoder(byte[] encoded) => _encoded = encoded;

        /// <summary>Reads the stream from its current position to its end.</summary>
        public static Task<BitmapDecoder> CreateAsync(InMemoryRandomAccessStream stream)
        {
            using var rest = new MemoryStream();
            stream.Stream.CopyTo(rest);
            return Task.FromResult(new BitmapDecoder(rest.ToArray()));
        }

        public Task<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat format, BitmapAlphaMode alphaMode)
            => Task.FromResult(new SoftwareBitmap(_encoded));
    }
}

namespace Windows.Globalization
{
    public sealed class Language(string languageTag)
    {
        public string LanguageTag { get; } = languageTag;

        public string DisplayName => CultureInfo.GetCultureInfo(LanguageTag).DisplayName;
    }
}

namespace Windows.Media.Ocr
{
    public sealed class OcrEngine
    {
        /// <summary>Language tag → tesseract language, read once from tesseract.</summary>
        private static readonly Lazy<Dictionary<string, string>> Installed = new(ListTesseractLanguages);

        private readonly string _tesseractLanguage;

        private OcrEngine(string tesseractLanguage) => _tesseractLanguage = tesseractLanguage;

        public static IReadOnlyList<Language> AvailableRecognizerLanguages
            => Installed.Value.Keys.Select(tag => new Language(tag)).ToList();

        public static bool IsLanguageSupported(Language language) => Installed.Value.ContainsKey(language.LanguageTag);

        public static OcrEngine? TryCreateFromLanguage(Language language)
            => Installed.Value.TryGetValue(language.LanguageTag, out var code) ? new OcrEngine(code) : null;

        /// <summary>The language of the user's UI culture where tesseract has it, else null.</summary>
        public static OcrEngine? TryCreateFromUserProfileLanguages()
            => TryCreateFromLanguage(new Language(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));

        public Task<OcrResult> RecognizeAsync(SoftwareBitmap bitmap) => Task.Run(() =>
        {
            var imagePath = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(imagePath, bitmap.Encoded);
                var text = RunTesseract($"\"{imagePath}\" stdout -l {_tesseractLanguage}");
                var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).Select(l => new OcrLine(l)).ToList();
                return new OcrResult(lines);
            }
            finally
            {
                File.Delete(imagePath);
            }
        });

        private static Dictionary<string, string> ListTesseractLanguages()
        {
            var installed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string listing;
            try
            {
                listing = RunTesseract("--list-langs");
            }
            catch (Win32Exception)
            {
                // tesseract is not installed, so no language is available.
                return installed;
            }

            var cultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
            // The first line names the data folder; each following line is one language.
            foreach (var code in listing.Split('\n').Skip(1).Select(l => l.Trim()))
            {
                var culture = cultures.FirstOrDefault(c => c.ThreeLetterISOLanguageName == code);
                if (culture != null && !installed.ContainsKey(culture.Name)) installed[culture.Name] = code;
            }
            return installed;
        }

        private static string RunTesseract(string arguments)
        {
            var start = new ProcessStartInfo("tesseract", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using var process = Process.Start(start)!;
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException($"tesseract {arguments} exited with code {process.ExitCode}.");
            return output;
        }
    }

    public sealed class OcrResult
    {
        internal OcrResult(IReadOnlyList<OcrLine> lines)
        {
            Lines = lines;
            Text = string.Join(" ", lines.Select(l => l.Text));
        }

        public IReadOnlyList<OcrLine> Lines { get; }

        public string Text { get; }
    }

    public sealed class OcrLine
    {
        internal OcrLine(string text) => Text = text;

        public string Text { get; }
    }
}
