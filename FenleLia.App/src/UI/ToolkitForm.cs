/*
 * A Windows Forms window that gathers several text tools around one shared conversion setup: a
 * source charset, a target charset, a case mode and two cleanup checkboxes. The constructor builds
 * three tabs (pasted text with quick fixes, single-file and whole-folder conversion, and
 * number-to-words with a symbol table) and wires every handler as a lambda. Each conversion path
 * reads the current settings through BuildOptions at click time, so changing a combo box affects
 * the next run without any extra refresh. Text results go to the read-only output box, and most
 * handlers then report through the status label at the bottom.
 */
using FenleLia.App.Native;
using FenleLia.Core.Conversion;
using FenleLia.Core.Engines;
using FenleLia.Core.Models;

namespace FenleLia.App.UI;

/// <summary>
/// Holds no conversion logic of its own: every handler takes text from a box, the clipboard or a
/// path, passes it to a static service, and writes the result back to a box or the status label.
/// </summary>
public sealed class ToolkitForm : Form
{
    /// <summary>
    /// Supplies the starting source charset, the input method and tone rule used to repair raw
    /// typing, and the theme mode applied at the end of the constructor.
    /// </summary>
    private readonly AppSettings _settings;
    /// <summary>
    /// Index table shared by both charset combos: CreateCharsetCombo adds display names in this
    /// same enum order, so a combo's SelectedIndex is also the position of its charset in this
    /// list, and any charset-to-index lookup must go through IndexOf here.
    /// </summary>
    private readonly List<VietnameseCharset> _charsets = Enum.GetValues<VietnameseCharset>().ToList();
    /// <summary>
    /// The case combo's item order is the contract with CaseConversionMode, because BuildOptions
    /// casts the selected position straight to that enum.
    /// </summary>
    private readonly ComboBox _cboSource, _cboTarget, _cboCase;
    private readonly CheckBox _chkRemoveDiacritics, _chkNormalizeSpaces;
    private readonly TextBox _txtInput, _txtOutput;
    private readonly Label _lblStatus;

    // File Tab Controls
    private readonly TextBox _txtSourceFile, _txtTargetFile;
    /// <summary>
    /// Left as an editable drop-down, so its Text can be one of the listed font names or any name
    /// the user types, and that text is what both file conversions receive.
    /// </summary>
    private readonly ComboBox _cboUnicodeFont;
    private readonly TextBox _txtSourceFolder, _txtTargetFolder;
    /// <summary>
    /// Both are read only by ConvertBatchFolder, which passes them on to the folder converter.
    /// </summary>
    private readonly CheckBox _chkSubfolders, _chkBackup;

    // Number Tab Controls
    private readonly TextBox _txtNumberInput;
    /// <summary>
    /// Toggling this reruns the number conversion at once, just as editing the number text does.
    /// </summary>
    private readonly CheckBox _chkCurrency;
    private readonly TextBox _txtNumberWords;

    /// <summary>
    /// Builds the whole control tree before any handler can run, which matters because several
    /// lambdas read fields assigned further down (for example the drop handlers use the file and
    /// folder boxes of the second tab).
    /// </summary>
    public ToolkitForm(AppSettings settings)
    {
        _settings = settings;
        Text = "FenleLia Toolkit 5.0 — 14 bảng mã, Office, Chữ Hán, Pāli Đa hệ chữ & TTS";
        Size = new Size(940, 660);
        MinimumSize = new Size(800, 560);
        StartPosition = FormStartPosition.CenterScreen;
        Font = new Font("Segoe UI", 9.5f);
        AllowDrop = true;

        var mainLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 3,
            ColumnCount = 1,
            Padding = new Padding(12)
        };
        // Row sizing for the main layout: the settings group and the status label take only the
        // height they need, and the tab control fills everything left over.
        mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var group = new GroupBox
        {
            Text = "Cấu hình chuyển mã (14 bảng mã)",
            Dock = DockStyle.Fill,
            AutoSize = true,
            Padding = new Padding(10)
        };

        var configLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            ColumnCount = 5,
            RowCount = 2,
            AutoSize = true
        };
        // The two labels and the swap button size to their content, and the two combos split the
        // remaining width evenly at 45% each.
        configLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        configLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
        configLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        configLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        configLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));

        _cboSource = CreateCharsetCombo();
        _cboTarget = CreateCharsetCombo();
        // IndexOf returns -1 when a charset is not in the list, and Math.Max turns that into 0 so
        // the combo still starts with a valid selection instead of none.
        _cboSource.SelectedIndex = Math.Max(0, _charsets.IndexOf(_settings.Charset));
        _cboTarget.SelectedIndex = Math.Max(0, _charsets.IndexOf(VietnameseCharset.Unicode));

        var swapButton = new Button { Text = "⇄ Đảo", AutoSize = true, FlatStyle = FlatStyle.Flat, Margin = new Padding(6, 2, 6, 2) };
        // Swaps the two selected positions instead of the charsets themselves, which works because
        // both combos list the same items in the same order.
        swapButton.Click += (_, _) =>
        {
            var source = _cboSource.SelectedIndex;
            var target = _cboTarget.SelectedIndex;
            _cboSource.SelectedIndex = target;
            _cboTarget.SelectedIndex = source;
        };

        configLayout.Controls.Add(new Label { Text = "Bảng mã nguồn:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        configLayout.Controls.Add(_cboSource, 1, 0);
        configLayout.Controls.Add(swapButton, 2, 0);
        configLayout.Controls.Add(new Label { Text = "Bảng mã đích:", AutoSize = true, Anchor = AnchorStyles.Left }, 3, 0);
        configLayout.Controls.Add(_cboTarget, 4, 0);

        var optionFlow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoSize = true,
            WrapContents = true,
            Margin = new Padding(0, 8, 0, 0)
        };

        optionFlow.Controls.Add(new Label { Text = "Đổi chữ HOA/thường:", AutoSize = true, Padding = new Padding(0, 5, 4, 0) });
        // DropDownList stops free typing, so SelectedIndex is always one of the five positions
        // once SelectedIndex is set to 0 below.
        _cboCase = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 165 };
        _cboCase.Items.AddRange(new object[] { "Giữ nguyên", "CHỮ IN HOA", "chữ in thường", "Viết hoa đầu câu", "Viết Hoa Mỗi Từ" });
        _cboCase.SelectedIndex = 0;
        optionFlow.Controls.Add(_cboCase);

        _chkRemoveDiacritics = new CheckBox { Text = "Loại bỏ dấu tiếng Việt", AutoSize = true, Margin = new Padding(14, 4, 6, 0) };
        _chkNormalizeSpaces = new CheckBox { Text = "Chuẩn hóa khoảng trắng", AutoSize = true, Margin = new Padding(10, 4, 6, 0) };
        optionFlow.Controls.Add(_chkRemoveDiacritics);
        optionFlow.Controls.Add(_chkNormalizeSpaces);
        configLayout.Controls.Add(optionFlow, 0, 1);
        configLayout.SetColumnSpan(optionFlow, 5);

        group.Controls.Add(configLayout);

        var tabs = new TabControl { Dock = DockStyle.Fill, Margin = new Padding(0, 10, 0, 8) };

        // TAB 1: TEXT CONVERT & QUICK FIXES
        var tabText = new TabPage("Văn bản & Sửa lỗi nhanh") { Padding = new Padding(8) };
        var textLayout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3, ColumnCount = 1 };
        textLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        textLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        textLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        // Stacks the input and output boxes vertically, each wrapped with a bold header by
        // WrapWithHeader.
        var textSplit = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 420 };
        _txtInput = new TextBox
        {
            Multiline = true,
            ScrollBars = ScrollBars.Vertical,
            Dock = DockStyle.Fill,
            Font = new Font("Consolas", 10.5f),
            PlaceholderText = "Nhập hoặc dán văn bản cần chuyển mã / sửa lỗi vào đây..."
        };
        _txtOutput = new TextBox
        {
            Multiline = true,
            ScrollBars = ScrollBars.Vertical,
            Dock = DockStyle.Fill,
            ReadOnly = true,
            Font = new Font("Consolas", 10.5f),
            PlaceholderText = "Kết quả sẽ hiển thị tại đây..."
        };
        textSplit.Panel1.Controls.Add(WrapWithHeader("Văn bản nguồn", _txtInput));
        textSplit.Panel2.Controls.Add(WrapWithHeader("Kết quả", _txtOutput));

        var actionRow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(0, 8, 0, 2) };
        var convertButton = CreateAccentButton("Chuyển mã ngay", ThemeManager.Light.AccentBlue);
        var detectButton = CreateNormalButton("Tự nhận diện nguồn");
        var pasteButton = CreateNormalButton("Dán Clipboard");
        var copyButton = CreateAccentButton("Sao chép kết quả", Color.FromArgb(16, 185, 129));
        var speakButton = CreateNormalButton("🔊 Đọc to");
        var stopSpeakButton = CreateNormalButton("⏹ Dừng");
        var clearButton = CreateNormalButton("Xóa");

        // Options are rebuilt on every click, so the conversion always uses what the combos and
        // checkboxes show at that moment; the stats in the status line describe the output, not
        // the input.
        convertButton.Click += (_, _) =>
        {
            var opts = BuildOptions();
            _txtOutput.Text = ToolkitService.Process(_txtInput.Text, opts);
            UpdateStatsStatus($"Đã chuyển mã ({opts.SourceCharset.GetDisplayName()} → {opts.TargetCharset.GetDisplayName()})", _txtOutput.Text);
        };

        // Blank input returns at once, leaving the source combo unchanged; otherwise the detected
        // charset becomes the source selection, falling back to the first entry if it is not in
        // the list.
        detectButton.Click += (_, _) =>
        {
            if (string.IsNullOrWhiteSpace(_txtInput.Text)) return;
            var detected = ToolkitService.DetectCharset(_txtInput.Text);
            _cboSource.SelectedIndex = Math.Max(0, _charsets.IndexOf(detected));
            SetStatus($"Đã nhận diện bảng mã nguồn: {detected.GetDisplayName()}");
        };

        // Replaces the input box's contents, not adds to them, and does nothing at all when the
        // clipboard holds no text.
        pasteButton.Click += (_, _) =>
        {
            if (Clipboard.ContainsText())
            {
                _txtInput.Text = Clipboard.GetText();
                UpdateStatsStatus("Đã dán từ Clipboard", _txtInput.Text);
            }
        };

        // Skips empty output because Clipboard.SetText rejects an empty string.
        copyButton.Click += (_, _) =>
        {
            if (!string.IsNullOrEmpty(_txtOutput.Text))
            {
                Clipboard.SetText(_txtOutput.Text);
                SetStatus("Đã sao chép kết quả vào Clipboard.");
            }
        };

        // Reads the result when it holds something other than whitespace and falls back to the
        // source text otherwise; the status message depends only on the boolean that Speak
        // returns.
        speakButton.Click += (_, _) =>
        {
            var textToSpeak = !string.IsNullOrWhiteSpace(_txtOutput.Text) ? _txtOutput.Text : _txtInput.Text;
            if (TextToSpeechService.Speak(textToSpeak))
                SetStatus("Đang đọc văn bản (Windows Speech offline)...");
            else
                SetStatus("Không có văn bản hoặc hệ thống chưa bật giọng đọc.");
        };

        stopSpeakButton.Click += (_, _) =>
        {
            TextToSpeechService.Stop();
            SetStatus("Đã dừng đọc.");
        };

        // Empties both boxes but keeps the charset, case and checkbox settings.
        clearButton.Click += (_, _) =>
        {
            _txtInput.Clear();
            _txtOutput.Clear();
            SetStatus("Đã xóa.");
        };

        actionRow.Controls.AddRange(new Control[] { convertButton, detectButton, pasteButton, copyButton, speakButton, stopSpeakButton, clearButton });

        var quickFixRow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, WrapContents = true, Padding = new Padding(0, 2, 0, 0) };
        var fixCapsBtn = CreateNormalButton("Sửa Caps Lock");
        var fixTelexBtn = CreateNormalButton("Sửa quên TV");
        var toTraditionalBtn = CreateNormalButton("Hán 简→繁");
        var toSimplifiedBtn = CreateNormalButton("Hán 繁→简");
        var pinyinBtn = CreateNormalButton("Hán→Pinyin");
        var hanVietBtn = CreateNormalButton("Hán→Hán-Việt");
        var palVelthuisBtn = CreateNormalButton("Pāli→IAST");
        var palDevaBtn = CreateNormalButton("IAST→Deva");
        var devaIastBtn = CreateNormalButton("Deva→IAST");
        var thaiBtn = CreateNormalButton("Pāli→Thái");
        var burmeseBtn = CreateNormalButton("Pāli→Myanmar");
        var khmerBtn = CreateNormalButton("Pāli→Khmer");
        var sinhalaBtn = CreateNormalButton("Pāli→Sinhala");
        var removeDuplicatesBtn = CreateNormalButton("Xóa trùng");
        var stripHtmlBtn = CreateNormalButton("Bỏ HTML");

        // Each quick fix reads the input box and overwrites the output box without touching the
        // charset options, so these tools ignore the source/target selection above.
        fixCapsBtn.Click += (_, _) =>
        {
            _txtOutput.Text = TextUtilities.FixCapsLock(_txtInput.Text);
            UpdateStatsStatus("Đã đảo ngược lỗi Caps Lock", _txtOutput.Text);
        };

        // Rebuilds Vietnamese from text typed with the Vietnamese input method switched off, using
        // the input method and tone rule taken from the settings passed to the constructor.
        fixTelexBtn.Click += (_, _) =>
        {
            _txtOutput.Text = TextUtilities.RetroConvertRawTyping(_txtInput.Text, _settings.InputMethod, _settings.ToneRule);
            UpdateStatsStatus($"Đã khôi phục tiếng Việt theo kiểu {_settings.InputMethod}", _txtOutput.Text);
        };

        // The four Chinese tools pass the raw input straight to the converter or dictionary, with
        // no preprocessing step.
        toTraditionalBtn.Click += (_, _) => { _txtOutput.Text = ChineseConverter.ToTraditional(_txtInput.Text); UpdateStatsStatus("Đã chuyển Chữ Hán Giản thể → Phồn thể", _txtOutput.Text); };
        toSimplifiedBtn.Click += (_, _) => { _txtOutput.Text = ChineseConverter.ToSimplified(_txtInput.Text); UpdateStatsStatus("Đã chuyển Chữ Hán Phồn thể → Giản thể", _txtOutput.Text); };
        pinyinBtn.Click += (_, _) => { _txtOutput.Text = ChineseDictionary.HanziToPinyin(_txtInput.Text); UpdateStatsStatus("Đã phiên âm Chữ Hán → Pinyin", _txtOutput.Text); };
        hanVietBtn.Click += (_, _) => { _txtOutput.Text = ChineseDictionary.HanziToHanViet(_txtInput.Text); UpdateStatsStatus("Đã phiên âm Chữ Hán → Hán-Việt", _txtOutput.Text); };

        // Runs Velthuis-to-IAST on its own; the IAST-to-Devanagari and Devanagari-to-IAST buttons
        // that follow also take the input unchanged.
        palVelthuisBtn.Click += (_, _) => { _txtOutput.Text = PaliScriptConverter.VelthuisToIast(_txtInput.Text); UpdateStatsStatus("Đã chuyển Pāli Velthuis → Unicode IAST", _txtOutput.Text); };
        palDevaBtn.Click += (_, _) => { _txtOutput.Text = PaliScriptConverter.IastToDevanagari(_txtInput.Text); UpdateStatsStatus("Đã chuyển Pāli IAST → Devanāgarī", _txtOutput.Text); };
        devaIastBtn.Click += (_, _) => { _txtOutput.Text = PaliScriptConverter.DevanagariToIast(_txtInput.Text); UpdateStatsStatus("Đã chuyển Devanāgarī → Unicode IAST", _txtOutput.Text); };
        // The four Southeast and South Asian script buttons chain two steps, Velthuis to IAST and
        // then IAST to the script, so input written either as Velthuis or as IAST can be passed
        // through.
        thaiBtn.Click += (_, _) => { _txtOutput.Text = PaliScriptConverter.IastToThai(PaliScriptConverter.VelthuisToIast(_txtInput.Text)); UpdateStatsStatus("Đã chuyển Pāli → Chữ Thái (ไทย)", _txtOutput.Text); };
        burmeseBtn.Click += (_, _) => { _txtOutput.Text = PaliScriptConverter.IastToMyanmar(PaliScriptConverter.VelthuisToIast(_txtInput.Text)); UpdateStatsStatus("Đã chuyển Pāli → Chữ Myanmar (မြန်မာ)", _txtOutput.Text); };
        khmerBtn.Click += (_, _) => { _txtOutput.Text = PaliScriptConverter.IastToKhmer(PaliScriptConverter.VelthuisToIast(_txtInput.Text)); UpdateStatsStatus("Đã chuyển Pāli → Chữ Khmer (ខ្មែរ)", _txtOutput.Text); };
        sinhalaBtn.Click += (_, _) => { _txtOutput.Text = PaliScriptConverter.IastToSinhala(PaliScriptConverter.VelthuisToIast(_txtInput.Text)); UpdateStatsStatus("Đã chuyển Pāli → Chữ Sinhala (සිංහල)", _txtOutput.Text); };

        removeDuplicatesBtn.Click += (_, _) => { _txtOutput.Text = TextUtilities.RemoveDuplicateLines(_txtInput.Text); UpdateStatsStatus("Đã xóa các dòng trùng lặp", _txtOutput.Text); };
        stripHtmlBtn.Click += (_, _) => { _txtOutput.Text = TextUtilities.StripHtmlTags(_txtInput.Text); UpdateStatsStatus("Đã loại bỏ thẻ HTML", _txtOutput.Text); };

        // Adding in this order sets the left-to-right order of the buttons in the wrapping row.
        quickFixRow.Controls.AddRange(new Control[] { fixCapsBtn, fixTelexBtn, toTraditionalBtn, toSimplifiedBtn, pinyinBtn, hanVietBtn, palVelthuisBtn, palDevaBtn, devaIastBtn, thaiBtn, burmeseBtn, khmerBtn, sinhalaBtn, removeDuplicatesBtn, stripHtmlBtn });

        textLayout.Controls.Add(textSplit, 0, 0);
        textLayout.Controls.Add(actionRow, 0, 1);
        textLayout.Controls.Add(quickFixRow, 0, 2);
        tabText.Controls.Add(textLayout);

        // TAB 2: FILES & BATCH
        var tabFiles = new TabPage("Word/Excel/PPTX/RTF & Hàng loạt (Kéo thả)") { Padding = new Padding(12) };
        // Nine rows, numbered 0 to 8: clipboard button, font, single-file heading, source, target,
        // convert button, batch heading, source folder and target folder; the batch checkboxes sit
        // in a separate panel below this grid.
        var fileLayout = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 3, RowCount = 9 };
        fileLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        fileLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        fileLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        // The same action as the public ConvertClipboardNow, so the button and any outside caller
        // share one code path.
        var clipboardConvertBtn = CreateAccentButton("Chuyển mã Clipboard ngay (Ctrl+Shift+F9)", ThemeManager.Light.AccentRed);
        clipboardConvertBtn.Click += (_, _) => ConvertClipboardNow();
        fileLayout.Controls.Add(clipboardConvertBtn, 0, 0);
        fileLayout.SetColumnSpan(clipboardConvertBtn, 3);

        fileLayout.Controls.Add(new Label { Text = "Font Unicode thay thế (khi chuyển Word/Excel):", AutoSize = true, Padding = new Padding(0, 12, 8, 4) }, 0, 1);
        _cboUnicodeFont = new ComboBox { Width = 220, Margin = new Padding(0, 8, 0, 4) };
        _cboUnicodeFont.Items.AddRange(new object[] { "Times New Roman", "Arial", "Calibri", "Segoe UI", "Tahoma", "Verdana" });
        _cboUnicodeFont.SelectedIndex = 0;
        fileLayout.Controls.Add(_cboUnicodeFont, 1, 1);

        fileLayout.Controls.Add(new Label { Text = "1) Chuyển mã 1 tệp (.docx, .xlsx, .pptx, .rtf, .txt, .csv, .md, .html, .srt) — có thể kéo thả vào cửa sổ:", Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), AutoSize = true, Padding = new Padding(0, 12, 0, 4) }, 0, 2);
        // Controls[^1] is the heading label added on the line above, so this call must stay
        // directly after that Add for the span to reach the right control.
        fileLayout.SetColumnSpan(fileLayout.Controls[^1], 3);

        _txtSourceFile = new TextBox { Dock = DockStyle.Fill };
        _txtTargetFile = new TextBox { Dock = DockStyle.Fill };
        var browseSourceBtn = CreateNormalButton("Chọn tệp...");
        // Fills the target path only when it is blank, so a path the user already chose is kept;
        // for example picking C:\docs\report.docx with an empty target gives
        // C:\docs\report_unicode.docx.
        browseSourceBtn.Click += (_, _) =>
        {
            using var d = new OpenFileDialog { Filter = "Tài liệu, Phụ đề & Văn bản (*.docx;*.xlsx;*.pptx;*.rtf;*.srt;*.ass;*.txt;*.csv;*.md;*.html)|*.docx;*.xlsx;*.pptx;*.rtf;*.srt;*.ass;*.txt;*.csv;*.md;*.html|Tất cả (*.*)|*.*" };
            if (d.ShowDialog(this) == DialogResult.OK)
            {
                _txtSourceFile.Text = d.FileName;
                if (string.IsNullOrWhiteSpace(_txtTargetFile.Text))
                {
                    // GetDirectoryName can return null for a root path, and the empty string makes
                    // Combine produce a bare file name in that case.
                    var dir = Path.GetDirectoryName(d.FileName) ?? "";
                    var name = Path.GetFileNameWithoutExtension(d.FileName);
                    var ext = Path.GetExtension(d.FileName);
                    _txtTargetFile.Text = Path.Combine(dir, $"{name}_unicode{ext}");
                }
            }
        };

        var saveTargetBtn = CreateNormalButton("Lưu tại...");
        saveTargetBtn.Click += (_, _) =>
        {
            // Accepts any extension, so the chosen name decides the output path exactly as typed.
            using var d = new SaveFileDialog { Filter = "Tất cả (*.*)|*.*" };
            if (d.ShowDialog(this) == DialogResult.OK) _txtTargetFile.Text = d.FileName;
        };

        var convertFileBtn = CreateAccentButton("Chuyển mã tệp (Giữ nguyên định dạng)", ThemeManager.Light.AccentBlue);
        convertFileBtn.Click += (_, _) => ConvertSingleFile();

        fileLayout.Controls.Add(new Label { Text = "Tệp nguồn:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 3);
        fileLayout.Controls.Add(_txtSourceFile, 1, 3);
        fileLayout.Controls.Add(browseSourceBtn, 2, 3);
        fileLayout.Controls.Add(new Label { Text = "Tệp đích:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 4);
        fileLayout.Controls.Add(_txtTargetFile, 1, 4);
        fileLayout.Controls.Add(saveTargetBtn, 2, 4);
        fileLayout.Controls.Add(convertFileBtn, 1, 5);

        fileLayout.Controls.Add(new Label { Text = "2) Chuyển mã hàng loạt cả thư mục:", Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), AutoSize = true, Padding = new Padding(0, 16, 0, 4) }, 0, 6);
        fileLayout.SetColumnSpan(fileLayout.Controls[^1], 3);

        _txtSourceFolder = new TextBox { Dock = DockStyle.Fill };
        _txtTargetFolder = new TextBox { Dock = DockStyle.Fill };
        var browseFolderBtn = CreateNormalButton("Chọn thư mục...");
        // Like the file picker, this proposes a target only when none is set: choosing D:\texts
        // gives D:\texts_converted as a sibling folder.
        browseFolderBtn.Click += (_, _) =>
        {
            using var d = new FolderBrowserDialog();
            if (d.ShowDialog(this) == DialogResult.OK)
            {
                _txtSourceFolder.Text = d.SelectedPath;
                if (string.IsNullOrWhiteSpace(_txtTargetFolder.Text)) _txtTargetFolder.Text = d.SelectedPath + "_converted";
            }
        };

        var saveFolderBtn = CreateNormalButton("Thư mục đích...");
        saveFolderBtn.Click += (_, _) =>
        {
            using var d = new FolderBrowserDialog();
            if (d.ShowDialog(this) == DialogResult.OK) _txtTargetFolder.Text = d.SelectedPath;
        };

        var batchFlow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        _chkSubfolders = new CheckBox { Text = "Gồm thư mục con", Checked = true, AutoSize = true, Margin = new Padding(0, 4, 12, 0) };
        // Both options start checked and are passed to the folder converter as given.
        _chkBackup = new CheckBox { Text = "Tự sao lưu (.bak) nếu ghi đè", Checked = true, AutoSize = true, Margin = new Padding(0, 4, 12, 0) };
        var batchBtn = CreateAccentButton("Chuyển mã cả thư mục", Color.FromArgb(16, 185, 129));
        batchBtn.Click += (_, _) => ConvertBatchFolder();
        batchFlow.Controls.AddRange(new Control[] { _chkSubfolders, _chkBackup, batchBtn });

        fileLayout.Controls.Add(new Label { Text = "Thư mục nguồn:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 7);
        fileLayout.Controls.Add(_txtSourceFolder, 1, 7);
        fileLayout.Controls.Add(browseFolderBtn, 2, 7);
        fileLayout.Controls.Add(new Label { Text = "Thư mục đích:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 8);
        fileLayout.Controls.Add(_txtTargetFolder, 1, 8);
        fileLayout.Controls.Add(saveFolderBtn, 2, 8);

        // Stacks the file grid and the batch row, each at its natural height, leaving spare space
        // at the bottom of the tab.
        var filePanelContainer = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
        filePanelContainer.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        filePanelContainer.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        filePanelContainer.Controls.Add(fileLayout, 0, 0);
        filePanelContainer.Controls.Add(batchFlow, 0, 1);
        tabFiles.Controls.Add(filePanelContainer);

        // TAB 3: NUMBERS & SYMBOLS
        var tabTools = new TabPage("Đổi Số → Chữ & Bảng Ký hiệu nhanh") { Padding = new Padding(12) };
        var toolLayout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
        toolLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        toolLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var numGroup = new GroupBox { Text = "Đổi số tiền / số nguyên sang chữ tiếng Việt", Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(10) };
        var numLayout = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 3, RowCount = 2, AutoSize = true };
        numLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        numLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        numLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        // Any text is allowed here; UpdateNumberToWords strips everything except digits and minus
        // signs before it parses.
        _txtNumberInput = new TextBox { Dock = DockStyle.Fill, PlaceholderText = "Nhập số, vd: 1250000" };
        _chkCurrency = new CheckBox { Text = "Thêm 'đồng'", Checked = true, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(8, 3, 8, 0) };
        var copyWordsBtn = CreateNormalButton("Sao chép chữ");
        _txtNumberWords = new TextBox { Dock = DockStyle.Fill, ReadOnly = true, Margin = new Padding(0, 8, 0, 0) };

        // Recomputes on every keystroke, so the words box follows the input without a button.
        _txtNumberInput.TextChanged += (_, _) => UpdateNumberToWords();
        _chkCurrency.CheckedChanged += (_, _) => UpdateNumberToWords();
        copyWordsBtn.Click += (_, _) =>
        {
            // Guards against an empty result for the same reason as the main copy button: SetText
            // rejects an empty string.
            if (!string.IsNullOrEmpty(_txtNumberWords.Text)) { Clipboard.SetText(_txtNumberWords.Text); SetStatus("Đã sao chép số bằng chữ."); }
        };

        numLayout.Controls.Add(_txtNumberInput, 0, 0);
        numLayout.Controls.Add(_chkCurrency, 1, 0);
        numLayout.Controls.Add(copyWordsBtn, 2, 0);
        numLayout.Controls.Add(_txtNumberWords, 0, 1);
        numLayout.SetColumnSpan(_txtNumberWords, 3);
        numGroup.Controls.Add(numLayout);

        var symbolGroup = new GroupBox { Text = "Bảng gõ ký hiệu nhanh (Gõ mã rồi bấm Space, hoặc nhấn đúp để sao chép)", Dock = DockStyle.Fill, Padding = new Padding(8), Margin = new Padding(0, 10, 0, 0) };
        // Read-only with whole-row selection and no blank new-row line, so every row shown comes
        // from the symbol table.
        var gridView = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        gridView.Columns.Add("Code", "Mã gõ nhanh");
        gridView.Columns.Add("Sym", "Ký hiệu");

        // Rows follow the enumeration order of SymbolShortcutTable.Symbols, with the key in the
        // first column and the symbol in the second.
        foreach (var kv in SymbolShortcutTable.Symbols)
        {
            gridView.Rows.Add(kv.Key, kv.Value);
        }

        // A RowIndex of -1 means the header was double-clicked, which the check excludes; the cell
        // value may be null, and the null-coalescing fallback plus the empty check keep SetText
        // from receiving an empty string.
        gridView.CellDoubleClick += (_, e) =>
        {
            if (e.RowIndex >= 0)
            {
                var sym = gridView.Rows[e.RowIndex].Cells[1].Value?.ToString() ?? "";
                if (!string.IsNullOrEmpty(sym)) { Clipboard.SetText(sym); SetStatus($"Đã sao chép ký hiệu: {sym}"); }
            }
        };

        symbolGroup.Controls.Add(gridView);

        toolLayout.Controls.Add(numGroup, 0, 0);
        toolLayout.Controls.Add(symbolGroup, 0, 1);
        tabTools.Controls.Add(toolLayout);

        tabs.TabPages.Add(tabText);
        tabs.TabPages.Add(tabFiles);
        tabs.TabPages.Add(tabTools);

        // The tags "Secondary" and "AccentButton" are not read anywhere in this class; they are
        // set on controls that something else may style.
        _lblStatus = new Label
        {
            Text = "Sẵn sàng. Hỗ trợ 14 bảng mã, Word (.docx), Excel (.xlsx), sửa lỗi quên bật tiếng Việt & đọc số thành chữ.",
            AutoSize = true,
            Tag = "Secondary",
            Padding = new Padding(2, 4, 2, 2)
        };

        mainLayout.Controls.Add(group, 0, 0);
        mainLayout.Controls.Add(tabs, 0, 1);
        mainLayout.Controls.Add(_lblStatus, 0, 2);

        Controls.Add(mainLayout);

        // Only file drops get the Copy effect; other data keeps the default effect, so the cursor
        // shows a drop is refused.
        DragEnter += (_, e) =>
        {
            if (e.Data?.GetDataPresent(DataFormats.FileDrop) == true) e.Effect = DragDropEffects.Copy;
        };

        DragDrop += (_, e) =>
        {
            // Only the first dropped path is used, and anything else dropped with it is ignored.
            if (e.Data?.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0)
            {
                var path = files[0];
                if (Directory.Exists(path))
                {
                    _txtSourceFolder.Text = path;
                    // Unlike the folder picker, a drop always overwrites the target folder and
                    // switches to the file tab, even when a target was already filled in.
                    _txtTargetFolder.Text = path + "_converted";
                    tabs.SelectedTab = tabFiles;
                    SetStatus($"Đã nhận thư mục kéo thả: {path}");
                }
                else if (File.Exists(path))
                {
                    // Always sets the _unicode target next to the dropped file, for example
                    // D:\a\b.xlsx gives D:\a\b_unicode.xlsx, replacing any earlier target.
                    _txtSourceFile.Text = path;
                    var dir = Path.GetDirectoryName(path) ?? "";
                    var name = Path.GetFileNameWithoutExtension(path);
                    var ext = Path.GetExtension(path);
                    _txtTargetFile.Text = Path.Combine(dir, $"{name}_unicode{ext}");
                    tabs.SelectedTab = tabFiles;
                    SetStatus($"Đã nhận tệp kéo thả: {Path.GetFileName(path)}");
                }
            }
        };

        // Runs last so the theme call receives the form with every control already attached.
        ThemeManager.ApplyToForm(this, _settings.ThemeMode);
    }

    /// <summary>
    /// SelectedIndex is -1 when nothing is selected, and Math.Max maps that to position 0 so the
    /// list index and the enum cast never see a negative value; the case cast gives position n the
    /// enum member whose underlying value is n.
    /// </summary>
    public ToolkitOptions BuildOptions() => new()
    {
        SourceCharset = _charsets[Math.Max(0, _cboSource.SelectedIndex)],
        TargetCharset = _charsets[Math.Max(0, _cboTarget.SelectedIndex)],
        CaseMode = (CaseConversionMode)Math.Max(0, _cboCase.SelectedIndex),
        RemoveDiacritics = _chkRemoveDiacritics.Checked,
        NormalizeWhitespace = _chkNormalizeSpaces.Checked
    };

    /// <summary>
    /// Public entry point: returns false without touching the clipboard or the boxes when no text
    /// is present, and otherwise converts with the current options and writes the result back to
    /// the clipboard.
    /// </summary>
    public bool ConvertClipboardNow()
    {
        if (!Clipboard.ContainsText()) { SetStatus("Clipboard hiện không chứa văn bản."); return false; }
        var input = Clipboard.GetText();
        var options = BuildOptions();
        var output = ToolkitService.Process(input, options);
        // SetText refuses an empty string, so an empty result (e.g. only spaces, normalised)
        // empties the clipboard instead.
        if (output.Length > 0) Clipboard.SetText(output);
        else Clipboard.Clear();
        // Mirrors the clipboard input and output into the text tab after the clipboard is updated,
        // so the user can check what was converted.
        _txtInput.Text = input;
        _txtOutput.Text = output;
        SetStatus($"Đã chuyển mã Clipboard ({options.SourceCharset.GetDisplayName()} → {options.TargetCharset.GetDisplayName()}).");
        return true;
    }

    /// <summary>
    /// Checks that the source exists and that the target is not blank before converting; the target
    /// is only checked for blank, so its folder and any existing file are left to the converter.
    /// </summary>
    private void ConvertSingleFile()
    {
        if (string.IsNullOrWhiteSpace(_txtSourceFile.Text) || !File.Exists(_txtSourceFile.Text))
        {
            MessageBox.Show(this, "Vui lòng chọn tệp nguồn hợp lệ.", "FenleLia Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        if (string.IsNullOrWhiteSpace(_txtTargetFile.Text))
        {
            MessageBox.Show(this, "Vui lòng chọn đường dẫn tệp đích.", "FenleLia Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        try
        {
            // Options are built at the moment of conversion, and the font text is passed on
            // exactly as shown in the combo, typed or picked.
            OfficeDocumentConverter.ConvertAnyFile(_txtSourceFile.Text, _txtTargetFile.Text, BuildOptions(), _cboUnicodeFont.Text);
            SetStatus($"Đã chuyển mã thành công: {_txtTargetFile.Text}");
            MessageBox.Show(this, $"Đã chuyển mã tệp thành công!\nLưu tại: {_txtTargetFile.Text}", "FenleLia Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // Any exception from the converter is shown as a message box and the status label
            // keeps its earlier text.
            MessageBox.Show(this, $"Lỗi khi chuyển mã tệp: {ex.Message}", "FenleLia Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Same validation pattern as the single-file path, then one call converts the whole folder and
    /// the returned report drives the summary.
    /// </summary>
    private void ConvertBatchFolder()
    {
        if (string.IsNullOrWhiteSpace(_txtSourceFolder.Text) || !Directory.Exists(_txtSourceFolder.Text))
        {
            MessageBox.Show(this, "Vui lòng chọn thư mục nguồn hợp lệ.", "FenleLia Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        if (string.IsNullOrWhiteSpace(_txtTargetFolder.Text))
        {
            MessageBox.Show(this, "Vui lòng chọn thư mục đích.", "FenleLia Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // The subfolder and backup checkboxes and the font text pass straight through; this class
        // does no per-file work of its own.
        var report = OfficeDocumentConverter.ConvertFolder(_txtSourceFolder.Text, _txtTargetFolder.Text, BuildOptions(), _chkSubfolders.Checked, _chkBackup.Checked, _cboUnicodeFont.Text);
        var msg = $"Hoàn tất chuyển mã hàng loạt!\nTổng tệp: {report.TotalFiles}\nThành công: {report.ConvertedFiles}\nLỗi: {report.FailedFiles}";
        if (report.Errors.Count > 0)
        {
            // Shows at most the first five error entries so the message box stays a readable size,
            // while the counts above still cover every file.
            msg += "\n\nChi tiết lỗi:\n" + string.Join("\n", report.Errors.Take(5));
        }
        SetStatus($"Batch: {report.ConvertedFiles}/{report.TotalFiles} tệp thành công.");
        // Uses the information icon only when no file failed, and the warning icon otherwise.
        MessageBox.Show(this, msg, "FenleLia Toolkit", MessageBoxButtons.OK, report.FailedFiles == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
    }

    /// <summary>
    /// Builds each item from the display name of the _charsets entry at the same position, which is
    /// what lets index and charset be used interchangeably.
    /// </summary>
    private ComboBox CreateCharsetCombo()
    {
        var combo = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        foreach (var charset in _charsets) combo.Items.Add(charset.GetDisplayName());
        return combo;
    }

    /// <summary>
    /// The inner control is added before the header label on purpose: WinForms docks the last added
    /// control first, so the label claims its 22 pixels at the top before the Fill control takes
    /// the rest; reversing the order would let the inner control cover the header.
    /// </summary>
    private static Control WrapWithHeader(string title, Control inner)
    {
        var panel = new Panel { Dock = DockStyle.Fill };
        var label = new Label { Text = title, Dock = DockStyle.Top, Height = 22, Font = new Font("Segoe UI", 9f, FontStyle.Bold), Tag = "Secondary" };
        panel.Controls.Add(inner);
        panel.Controls.Add(label);
        return panel;
    }

    /// <summary>
    /// White text on the given back color, with the AccentButton tag to mark it.
    /// </summary>
    private static Button CreateAccentButton(string text, Color backColor) => new()
    {
        Text = text, AutoSize = true, Padding = new Padding(10, 4, 10, 4),
        BackColor = backColor, ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand,
        Tag = "AccentButton"
    };

    /// <summary>
    /// Flat style and hand cursor, the same as accent buttons, but with slightly smaller horizontal
    /// padding and default colors.
    /// </summary>
    private static Button CreateNormalButton(string text) => new()
    {
        Text = text, AutoSize = true, Padding = new Padding(8, 4, 8, 4), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand
    };

    /// <summary>
    /// Appends the word, character, non-space character and line counts of the given text to the
    /// prefix, separated by a bullet.
    /// </summary>
    private void UpdateStatsStatus(string prefix, string text)
    {
        var stats = TextUtilities.ComputeStats(text);
        _lblStatus.Text = $"{prefix}  •  {stats.Words} từ, {stats.Characters} ký tự ({stats.CharactersNoSpaces} không dấu cách), {stats.Lines} dòng.";
    }

    private void SetStatus(string msg) => _lblStatus.Text = msg;

    /// <summary>
    /// Keeps only digits and minus signs before parsing, so "1.250.000 đ" becomes 1250000 and "-42"
    /// stays -42.
    /// </summary>
    private void UpdateNumberToWords()
    {
        var numText = new string(_txtNumberInput.Text.Where(c => char.IsDigit(c) || c == '-').ToArray());
        // Parsing fails and the words box is cleared when nothing is left, when a minus sign is
        // not at the start (as in "5-3"), or when the digits exceed the range of long.
        if (long.TryParse(numText, out var n))
        {
            _txtNumberWords.Text = TextUtilities.NumberToVietnameseWords(n, _chkCurrency.Checked);
        }
        else
        {
            _txtNumberWords.Text = string.Empty;
        }
    }
}
