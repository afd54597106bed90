/*
 * Tests the native services end to end: OCR on bitmaps drawn by the test, and reading aloud,
 * checked by looking for espeak-ng processes.
 */
using System.Diagnostics;
using FenleLia.App.Native;

namespace FenleLia.App.Tests;

public class NativeTests
{
    [Fact]
    public async Task Ocr_reads_a_line_of_text_from_a_bitmap()
    {
        static Bitmap Draw(string text)
        {
            // A wide white canvas with large black text gives recognition a clean line to read.
            var bitmap = new Bitmap(900, 140);
            using var g = Graphics.FromImage(bitmap);
            using var font = new Font("DejaVu Sans", 40);
            g.Clear(Color.White);
            g.DrawString(text, font, Brushes.Black, 20, 30);
            return bitmap;
        }

        using (var vietnamese = Draw("Tiếng Việt rất hay"))
            Assert.Equal("Tiếng Việt rất hay", await WindowsOcrService.RecognizeBitmapAsync(vietnamese, "vi"));
        // Without a tag, the user's language or else the first installed language reads it.
        using (var plain = Draw("FenleLia 2026"))
            Assert.Equal("FenleLia 2026", await WindowsOcrService.RecognizeBitmapAsync(plain));
        Assert.Contains(WindowsOcrService.GetAvailableLanguages(), l => l.Tag == "vi");
    }

    [Fact]
    public void Read_aloud_starts_espeak_on_text_and_stop_ends_it()
    {
        static Process[] Readers() => Process.GetProcessesByName("espeak-ng");

        // Whitespace-only text returns false before any voice lookup happens.
        Assert.False(TextToSpeechService.Speak("  "));
        Assert.True(TextToSpeechService.Speak("Xin chào, đây là FenleLia đang đọc một câu tiếng Việt khá dài."));
        // The new process takes its name once espeak-ng has been started in it.
        Assert.True(SpinWait.SpinUntil(() => Readers().Length > 0, 3000));

        TextToSpeechService.Stop();
        // Stop waits for the reading process to end, so none is left right after it returns.
        Assert.Empty(Readers());
    }
}
