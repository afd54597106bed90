/*
 * Shows a topmost lookup window that re-runs Analyze on every edit of the input box and writes a
 * plain-text report into a read-only box. Analyze picks report sections from two character-range
 * tests: a Hanzi block, a Pali block built by AppendPaliSection from an IAST string, and a
 * Vietnamese legacy-charset block. The buttons copy the report, speak the input through the
 * text-to-speech service or stop it, and closing the window also stops speech.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FenleLia.Core.Conversion;
using FenleLia.Core.Engines;
using FenleLia.Core.Models;

namespace FenleLia.App.UI;

public sealed class QuickLookupForm : Form
{
    private readonly TextBox _txtInput;
    private readonly TextBox _txtResult;

    public QuickLookupForm(string initialText, AppThemeMode theme)
    {
        Text = "FenleLia 5.0 — Tra cứu, Phiên âm, Nghĩa & Đọc văn bản";
        Size = new Size(660, 500);
        MinimumSize = new Size(520, 380);
        StartPosition = FormStartPosition.CenterScreen;
        TopMost = true;
        Font = new Font("Segoe UI", 9.5F);

        // The input and button rows size to their content, and the 100% middle row gives the
        // result box all remaining height.
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3, ColumnCount = 1, Padding = new Padding(12) };
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        _txtInput = new TextBox
        {
            Dock = DockStyle.Fill,
            Text = initialText,
            Font = new Font("Segoe UI", 11F),
            PlaceholderText = "Nhập hoặc dán Chữ Hán, Pāli (Velthuis/IAST/Devanāgarī), hoặc văn bản tiếng Việt..."
        };
        // Attached after the initializer has set Text, so initialText raises no event; the Analyze
        // call at the end of the constructor fills the report for the starting text.
        _txtInput.TextChanged += (_, _) => Analyze();

        _txtResult = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Font = new Font("Segoe UI", 10F),
            Margin = new Padding(0, 10, 0, 10)
        };

        // RightToLeft flow puts the first added control at the right edge, so the buttons appear
        // as Read, Stop, Copy, Close from left to right.
        var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };

        var btnClose = new Button { Text = "Đóng", AutoSize = true, Padding = new Padding(10, 4, 10, 4), FlatStyle = FlatStyle.Flat };
        btnClose.Click += (_, _) => Close();

        var btnCopy = new Button { Text = "Sao chép kết quả", AutoSize = true, Padding = new Padding(10, 4, 10, 4), BackColor = ThemeManager.Light.AccentBlue, ForeColor = Color.White, Tag = "AccentButton", FlatStyle = FlatStyle.Flat };
        // Clipboard.SetText throws on an empty string, so nothing is copied while the result box
        // is empty.
        btnCopy.Click += (_, _) => { if (!string.IsNullOrEmpty(_txtResult.Text)) Clipboard.SetText(_txtResult.Text); };

        var btnStop = new Button { Text = "⏹ Dừng", AutoSize = true, Padding = new Padding(8, 4, 8, 4), FlatStyle = FlatStyle.Flat };
        btnStop.Click += (_, _) => Native.TextToSpeechService.Stop();

        var btnRead = new Button { Text = "🔊 Đọc văn bản", AutoSize = true, Padding = new Padding(8, 4, 8, 4), FlatStyle = FlatStyle.Flat };
        // Speaks the raw input, not the trimmed text that Analyze works on.
        btnRead.Click += (_, _) => Native.TextToSpeechService.Speak(_txtInput.Text);

        buttonPanel.Controls.AddRange(new Control[] { btnClose, btnCopy, btnStop, btnRead });

        layout.Controls.Add(_txtInput, 0, 0);
        layout.Controls.Add(_txtResult, 0, 1);
        layout.Controls.Add(buttonPanel, 0, 2);
        Controls.Add(layout);

        FormClosing += (_, _) => Native.TextToSpeechService.Stop();

        ThemeManager.ApplyToForm(this, theme);
        Analyze();
    }

    /// <summary>
    /// Rebuilds the whole report from scratch on each call.
    /// </summary>
    private void Analyze()
    {
        var input = _txtInput.Text.Trim();
        if (string.IsNullOrEmpty(input))
        {
            _txtResult.Text = "Hãy copy hoặc nhập văn bản cần tra cứu (Chữ Hán, Pāli/Sanskrit, Devanāgarī, hoặc Tiếng Việt bảng mã cũ).";
            return;
        }

        var resLines = new List<string>();
        // 0x4E00–0x9FFF is the CJK Unified Ideographs block and 0x0900–0x097F the Devanagari
        // block; "法" sets hasHanzi, while plain Latin text sets neither flag.
        bool hasHanzi = input.Any(c => c >= 0x4E00 && c <= 0x9FFF);
        bool hasDevanagari = input.Any(c => c >= 0x0900 && c <= 0x097F);

        // 1. Chinese Hanzi
        if (hasHanzi)
        {
            resLines.Add("=== CHỮ HÁN (HANZI) ===");
            resLines.Add("• Giản thể (简体):  " + ChineseConverter.ToSimplified(input));
            resLines.Add("• Phồn thể (繁體):  " + ChineseConverter.ToTraditional(input));
            resLines.Add("• Phiên âm Pinyin: " + ChineseDictionary.HanziToPinyin(input));
            resLines.Add("• Âm Hán-Việt:     " + ChineseDictionary.HanziToHanViet(input));
            var glosses = OfflineGlossary.LookupHanziGlossary(input);
            if (glosses.Count > 0)
            {
                resLines.Add("• Nghĩa tiếng Việt (Offline):");
                resLines.AddRange(glosses);
            }
            resLines.Add("");
        }

        // 2. Pali & Sanskrit (Auto-detect Script)
        if (hasDevanagari)
        {
            // Devanagari is handled even when Hanzi is also present, so mixed input gets both
            // sections but no Vietnamese one.
            var iast = PaliScriptConverter.DevanagariToIast(input);
            AppendPaliSection(resLines, iast);
        }
        else if (!hasHanzi)
        {
            // Could be Pali Velthuis, IAST, or Vietnamese
            var iast = PaliScriptConverter.VelthuisToIast(input);
            // Text with neither Hanzi nor Devanagari gets both a Pali reading and a Vietnamese
            // reading, because the code does not choose between Velthuis/IAST and Vietnamese Latin
            // text.
            AppendPaliSection(resLines, iast);
            
            // 3. Vietnamese Legacy Charsets
            var charset = ToolkitService.DetectCharset(input);
            var unicodeStr = CharsetConverter.ToUnicode(input, charset);
            resLines.Add("=== TIẾNG VIỆT (Nhận diện: " + CharsetMetadata.GetDisplayName(charset) + ") ===");
            resLines.Add("• Unicode NFC:     " + unicodeStr);
            resLines.Add("• Không dấu:       " + CharsetConverter.RemoveDiacritics(unicodeStr));
        }

        // Each section ends with an empty entry, which becomes a blank separating line.
        _txtResult.Text = string.Join(Environment.NewLine, resLines);
    }

    /// <summary>
    /// Every script line is derived from the same IAST string, so callers convert their input to
    /// IAST first. The glossary heading is added only when the lookup returns entries.
    /// </summary>
    private static void AppendPaliSection(List<string> lines, string iast)
    {
        lines.Add("=== PĀLI / SANSKRIT ĐA HỆ CHỮ ===");
        lines.Add("• Unicode IAST:    " + iast);
        lines.Add("• Velthuis ASCII:  " + PaliScriptConverter.IastToVelthuis(iast));
        lines.Add("• Devanāgarī:      " + PaliScriptConverter.IastToDevanagari(iast));
        lines.Add("• Chữ Thái (ไทย):  " + PaliScriptConverter.IastToThai(iast));
        lines.Add("• Myanmar (မြန်မာ): " + PaliScriptConverter.IastToMyanmar(iast));
        lines.Add("• Khmer (ខ្មែរ):     " + PaliScriptConverter.IastToKhmer(iast));
        lines.Add("• Sinhala (සිංහල):  " + PaliScriptConverter.IastToSinhala(iast));
        var glosses = OfflineGlossary.LookupPaliGlossary(iast);
        if (glosses.Count > 0)
        {
            lines.Add("• Nghĩa thuật ngữ Pāli (Offline):");
            lines.AddRange(glosses);
        }
        lines.Add("");
    }
}
