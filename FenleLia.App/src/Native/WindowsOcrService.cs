/*
 * Runs the built-in Windows OCR on a GDI+ bitmap and lists the installed recognizer languages.
 * RecognizeBitmapAsync picks an engine, re-encodes the bitmap as PNG into a WinRT stream, decodes
 * it to a SoftwareBitmap and returns the recognized lines joined by newlines. No state is kept
 * between calls.
 */
using System.Drawing;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;

namespace FenleLia.App.Native;

internal static class WindowsOcrService
{
  /// <summary>
  /// Any exception while querying the installed languages yields an empty list instead of
  /// propagating.
  /// </summary>
  public static IReadOnlyList<(string Tag, string DisplayName)> GetAvailableLanguages()
  {
    try
    {
      return OcrEngine.AvailableRecognizerLanguages
          .Select(l => (l.LanguageTag, l.DisplayName))
          .ToList();
    }
    catch
    {
      return Array.Empty<(string, string)>();
    }
  }

  public static async Task<string> RecognizeBitmapAsync(Bitmap bitmap, string? languageTag = null)
  {
    OcrEngine? engine = null;
    // Engines are tried in order: the requested tag if it is supported, then the user's profile
    // languages, then the first installed language. A null or blank tag skips the first step.
    if (!string.IsNullOrWhiteSpace(languageTag))
    {
      var lang = new Windows.Globalization.Language(languageTag);
      if (OcrEngine.IsLanguageSupported(lang))
        engine = OcrEngine.TryCreateFromLanguage(lang);
    }

    engine ??= OcrEngine.TryCreateFromUserProfileLanguages();
    if (engine is null)
    {
      var firstLang = OcrEngine.AvailableRecognizerLanguages.FirstOrDefault();
      if (firstLang is not null)
        engine = OcrEngine.TryCreateFromLanguage(firstLang);
    }
    if (engine is null)
      throw new InvalidOperationException("Không tìm thấy bộ ngôn ngữ Windows OCR nào trên máy. Hãy cài thêm gói ngôn ngữ trong Windows Settings → Time & Language.");

    using var memStream = new MemoryStream();
    bitmap.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);

    using var ras = new InMemoryRandomAccessStream();
    await ras.WriteAsync(memStream.ToArray().AsBuffer());
    // Writing leaves the position at the end, so rewinding lets the decoder read from the start.
    ras.Seek(0);

    var decoder = await BitmapDecoder.CreateAsync(ras);
    var swBitmap = await decoder.GetSoftwareBitmapAsync(
        BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

    using (swBitmap)
    {
      var result = await engine.RecognizeAsync(swBitmap);

      // With no lines, the whole result text is returned, or an empty string when it is null.
      if (result.Lines.Count == 0)
        return result.Text ?? string.Empty;

      return string.Join(Environment.NewLine, result.Lines.Select(l => l.Text));
    }
  }
}
