/*
 * Runs a two-tab dialog that edits the global hotkeys and the ten single-character keys of the
 * custom keymap held in a shared AppSettings instance. Each hotkey row edits a detached
 * HotkeyBinding copy stored in _hotkeyBoxes under a string id, so the settings stay untouched
 * until Save. Reset overwrites those copies and the keymap boxes from freshly constructed default
 * config objects. Save moves the copies and the first character of each keymap box into the
 * settings, then calls the onSaved callback and closes. Cancel closes without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FenleLia.Core.Models;

namespace FenleLia.App.UI;

public sealed class HotkeyAndKeymapForm : Form
{
    private readonly AppSettings _settings;
    private readonly Action _onSaved;
    /// <summary>
    /// Keyed by the ids passed to AddHotkeyRow; ApplyToBox and SaveAndClose look entries up with
    /// the same literal strings, so a mismatched id throws KeyNotFoundException from the indexer.
    /// </summary>
    private readonly Dictionary<string, (HotkeyBinding Copy, TextBox Box)> _hotkeyBoxes = new();

    // Custom keymap character boxes
    private readonly TextBox _txtAcute;
    private readonly TextBox _txtGrave;
    private readonly TextBox _txtHook;
    private readonly TextBox _txtTilde;
    private readonly TextBox _txtDot;
    private readonly TextBox _txtRemove;
    private readonly TextBox _txtCirc;
    private readonly TextBox _txtHorn;
    private readonly TextBox _txtBreve;
    private readonly TextBox _txtD;

    /// <summary>
    /// The settings object is mutated in place, and only inside SaveAndClose; onSaved runs after
    /// those writes and before the form closes.
    /// </summary>
    public HotkeyAndKeymapForm(AppSettings settings, Action onSaved)
    {
        _settings = settings;
        _onSaved = onSaved;

        // Sizes below are written for a 96 DPI baseline and are scaled from it at higher DPI.
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;

        Text = "FenleLia — Tùy chỉnh Phím tắt & Kiểu gõ Tự định nghĩa";
        ClientSize = new Size(640, 520);
        MinimumSize = new Size(580, 460);
        FormBorderStyle = FormBorderStyle.Sizable;
        MaximizeBox = true;
        StartPosition = FormStartPosition.CenterParent;
        Font = new Font("Segoe UI", 9.5f);

        // The percent row gives the tabs all remaining height, while the AutoSize row shrinks to
        // the footer buttons.
        var root = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1, Padding = new Padding(12) };
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var tabs = new TabControl { Dock = DockStyle.Fill };

        // Tab 1: Hotkeys
        var tabHotkeys = new TabPage("Phím tắt toàn hệ thống") { Padding = new Padding(12) };
        var hotkeysGrid = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 3 };
        hotkeysGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55f));
        hotkeysGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35f));
        hotkeysGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        // Each call builds one grid row and registers its id, so row indexes 0 to 7 must stay
        // unique to avoid stacking controls in one cell.
        var hk = _settings.Hotkeys;
        AddHotkeyRow(hotkeysGrid, 0, "Mở Công cụ chuyển mã (Toolkit):", "OpenToolkit", hk.OpenToolkit);
        AddHotkeyRow(hotkeysGrid, 1, "Chụp màn hình OCR (nhận dạng chữ):", "ScreenOcr", hk.ScreenOcr);
        AddHotkeyRow(hotkeysGrid, 2, "Tra cứu & Phiên âm nhanh:", "OpenQuickLookup", hk.OpenQuickLookup);
        AddHotkeyRow(hotkeysGrid, 3, "Xoay vòng bộ gõ (Việt/Pāli/Hán/Nhật):", "CycleEngine", hk.CycleEngine);
        AddHotkeyRow(hotkeysGrid, 4, "Chuyển mã nhanh Clipboard:", "QuickConvertClipboard", hk.QuickConvertClipboard);
        AddHotkeyRow(hotkeysGrid, 5, "Sửa quên bật tiếng Việt Clipboard:", "RetroFixVietnamese", hk.RetroFixVietnamese);
        AddHotkeyRow(hotkeysGrid, 6, "Mở Lịch sử Clipboard:", "OpenClipboardHistory", hk.OpenClipboardHistory);
        AddHotkeyRow(hotkeysGrid, 7, "Mở Popup Emoji & Ký hiệu:", "OpenEmojiPicker", hk.OpenEmojiPicker);

        var hkHint = new Label 
        { 
            Text = "Mẹo: Click vào ô phím tắt rồi nhấn tổ hợp phím mới (phải có Ctrl hoặc Alt). Bấm 'Tắt' để vô hiệu hóa phím tắt đó.",
            AutoSize = true,
            MaximumSize = new Size(490, 0),
            Tag = "Secondary",
            Padding = new Padding(0, 10, 0, 0)
        };

        var tabHkLayout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
        tabHkLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tabHkLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tabHkLayout.Controls.Add(hotkeysGrid, 0, 0);
        tabHkLayout.Controls.Add(hkHint, 0, 1);
        tabHotkeys.Controls.Add(tabHkLayout);

        // Tab 2: Custom Keymap
        var tabKeymap = new TabPage("Kiểu gõ Tự định nghĩa (Custom)") { Padding = new Padding(12) };
        var kmGrid = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 4 };
        kmGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32f));
        kmGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 18f));
        kmGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32f));
        kmGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 18f));

        // The readonly boxes must be created here in the constructor, each showing the current key
        // from the settings.
        var km = _settings.CustomKeymap;
        _txtAcute = CreateSingleCharBox(km.AcuteKey);
        _txtGrave = CreateSingleCharBox(km.GraveKey);
        _txtHook = CreateSingleCharBox(km.HookKey);
        _txtTilde = CreateSingleCharBox(km.TildeKey);
        _txtDot = CreateSingleCharBox(km.DotBelowKey);
        _txtRemove = CreateSingleCharBox(km.RemoveToneKey);
        _txtCirc = CreateSingleCharBox(km.CircumflexKey);
        _txtHorn = CreateSingleCharBox(km.HornKey);
        _txtBreve = CreateSingleCharBox(km.BreveKey);
        _txtD = CreateSingleCharBox(km.DStrokeKey);

        AddKmPair(kmGrid, 0, "Dấu sắc (á):", _txtAcute, "Mũ ^ (â, ê, ô):", _txtCirc);
        AddKmPair(kmGrid, 1, "Dấu huyền (à):", _txtGrave, "Móc (ơ, ư, ươ):", _txtHorn);
        AddKmPair(kmGrid, 2, "Dấu hỏi (ả):", _txtHook, "Trăng (ă):", _txtBreve);
        AddKmPair(kmGrid, 3, "Dấu ngã (ã):", _txtTilde, "Chữ Đ (đ):", _txtD);
        AddKmPair(kmGrid, 4, "Dấu nặng (ạ):", _txtDot, "Xóa dấu:", _txtRemove);

        var kmHint = new Label 
        { 
            Text = "Sau khi lưu, hãy chọn Kiểu gõ = 'Tự định nghĩa (Custom)' ở cửa sổ chính để sử dụng bảng phím này.",
            AutoSize = true,
            MaximumSize = new Size(490, 0),
            Tag = "Secondary",
            Padding = new Padding(0, 12, 0, 0)
        };

        var tabKmLayout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
        tabKmLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tabKmLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tabKmLayout.Controls.Add(kmGrid, 0, 0);
        tabKmLayout.Controls.Add(kmHint, 0, 1);
        tabKeymap.Controls.Add(tabKmLayout);

        tabs.TabPages.Add(tabHotkeys);
        tabs.TabPages.Add(tabKeymap);

        // RightToLeft flow places the first added control at the right edge, so Save sits
        // rightmost, then Cancel, then Reset.
        var footer = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(0, 8, 0, 0) };
        var btnSave = new Button 
        { 
            Text = "Lưu thay đổi", 
            AutoSize = true, 
            Padding = new Padding(12, 4, 12, 4), 
            BackColor = ThemeManager.Light.AccentBlue, 
            ForeColor = Color.White, 
            FlatStyle = FlatStyle.Flat, 
            Tag = "AccentButton" 
        };
        btnSave.Click += (_, _) => { SaveAndClose(); };

        var btnCancel = new Button { Text = "Hủy", AutoSize = true, Padding = new Padding(10, 4, 10, 4), FlatStyle = FlatStyle.Flat };
        // Closing here drops the edited copies, leaving the settings exactly as they were.
        btnCancel.Click += (_, _) => Close();

        var btnReset = new Button { Text = "Khôi phục mặc định", AutoSize = true, Padding = new Padding(10, 4, 10, 4), FlatStyle = FlatStyle.Flat };
        btnReset.Click += (_, _) => ResetDefaults();

        footer.Controls.AddRange(new Control[] { btnSave, btnCancel, btnReset });

        root.Controls.Add(tabs, 0, 0);
        root.Controls.Add(footer, 0, 1);
        Controls.Add(root);

        ThemeManager.ApplyToForm(this, _settings.ThemeMode);
    }

    /// <summary>
    /// The row's KeyDown and clear handlers both capture the same local copy and box, which is why
    /// later updates must mutate that copy rather than replace it.
    /// </summary>
    private void AddHotkeyRow(TableLayoutPanel grid, int row, string label, string id, HotkeyBinding source)
    {
        // Only Ctrl, Shift, Alt and VkCode are carried over, so editing never touches the binding
        // object the settings still hold.
        var copy = new HotkeyBinding(source.Ctrl, source.Shift, source.Alt, source.VkCode);
        var box = new TextBox 
        { 
            Dock = DockStyle.Fill, 
            ReadOnly = true, 
            Text = copy.FormatDisplay(), 
            TextAlign = HorizontalAlignment.Center, 
            Cursor = Cursors.Hand 
        };

        box.KeyDown += (_, e) =>
        {
            // Suppressing the key press keeps the keystroke from reaching the box or any other
            // handler as ordinary input.
            e.SuppressKeyPress = true;
            e.Handled = true;

            // Pressing a modifier on its own raises KeyDown with its own KeyCode (Keys.Menu is
            // Alt); ignoring it lets the user keep holding modifiers until the real key arrives.
            if (e.KeyCode is Keys.ShiftKey or Keys.ControlKey or Keys.Menu or Keys.LWin or Keys.RWin)
            {
                return;
            }

            // Combinations without Ctrl or Alt are rejected silently, so Shift+F5 or a bare letter
            // leaves the binding and its text unchanged.
            if (!e.Control && !e.Alt)
            {
                return;
            }

            copy.Ctrl = e.Control;
            copy.Shift = e.Shift;
            copy.Alt = e.Alt;
            // KeyCode excludes the modifier bits, so for ordinary keys it is the Windows
            // virtual-key code; Ctrl+Shift+K stores Ctrl and Shift true, Alt false, VkCode 75.
            copy.VkCode = (ushort)e.KeyCode;
            box.Text = copy.FormatDisplay();
        };

        var btnClear = new Button { Text = "Tắt", AutoSize = true, FlatStyle = FlatStyle.Flat };
        btnClear.Click += (_, _) =>
        {
            // A VkCode of 0 marks the hotkey as disabled; the modifier flags are left as they
            // were.
            copy.VkCode = 0;
            box.Text = copy.FormatDisplay();
        };

        // Indexer assignment means a repeated id would replace the earlier row's entry.
        _hotkeyBoxes[id] = (copy, box);

        grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(0, 4, 0, 4) }, 0, row);
        grid.Controls.Add(box, 1, row);
        grid.Controls.Add(btnClear, 2, row);
    }

    /// <summary>
    /// MaxLength of 1 limits typing to one character but still allows an empty box, which
    /// SaveAndClose handles by keeping the old key.
    /// </summary>
    private static TextBox CreateSingleCharBox(char initial)
    {
        return new TextBox 
        { 
            Width = 56, 
            MaxLength = 1, 
            Text = initial.ToString(), 
            TextAlign = HorizontalAlignment.Center 
        };
    }

    /// <summary>
    /// Fills one grid row with two label and box pairs across the four columns; the right label
    /// gets extra left padding to separate the halves.
    /// </summary>
    private static void AddKmPair(TableLayoutPanel grid, int row, string leftLabel, TextBox leftBox, string rightLabel, TextBox rightBox)
    {
        grid.Controls.Add(new Label { Text = leftLabel, AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(0, 5, 0, 5) }, 0, row);
        grid.Controls.Add(leftBox, 1, row);

        grid.Controls.Add(new Label { Text = rightLabel, AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(12, 5, 0, 5) }, 2, row);
        grid.Controls.Add(rightBox, 3, row);
    }

    /// <summary>
    /// Only the form's copies and boxes change here; the settings keep their old values unless Save
    /// follows, so Cancel after Reset discards the defaults.
    /// </summary>
    private void ResetDefaults()
    {
        // Default bindings come from whatever a new HotkeyConfig initializes its members to.
        var defHk = new HotkeyConfig();
        ApplyToBox("OpenToolkit", defHk.OpenToolkit);
        ApplyToBox("ScreenOcr", defHk.ScreenOcr);
        ApplyToBox("OpenQuickLookup", defHk.OpenQuickLookup);
        ApplyToBox("CycleEngine", defHk.CycleEngine);
        ApplyToBox("QuickConvertClipboard", defHk.QuickConvertClipboard);
        ApplyToBox("RetroFixVietnamese", defHk.RetroFixVietnamese);
        ApplyToBox("OpenClipboardHistory", defHk.OpenClipboardHistory);
        ApplyToBox("OpenEmojiPicker", defHk.OpenEmojiPicker);

        var defKm = new CustomKeymapConfig();
        _txtAcute.Text = defKm.AcuteKey.ToString();
        _txtGrave.Text = defKm.GraveKey.ToString();
        _txtHook.Text = defKm.HookKey.ToString();
        _txtTilde.Text = defKm.TildeKey.ToString();
        _txtDot.Text = defKm.DotBelowKey.ToString();
        _txtRemove.Text = defKm.RemoveToneKey.ToString();
        _txtCirc.Text = defKm.CircumflexKey.ToString();
        _txtHorn.Text = defKm.HornKey.ToString();
        _txtBreve.Text = defKm.BreveKey.ToString();
        _txtD.Text = defKm.DStrokeKey.ToString();
    }

    private void ApplyToBox(string id, HotkeyBinding def)
    {
        // Field values are copied into the existing copy object because the row's closures hold
        // that exact instance; storing a new object would leave later key presses editing a
        // binding that Save never reads.
        var (copy, box) = _hotkeyBoxes[id];
        copy.Ctrl = def.Ctrl;
        copy.Shift = def.Shift;
        copy.Alt = def.Alt;
        copy.VkCode = def.VkCode;
        box.Text = copy.FormatDisplay();
    }

    private void SaveAndClose()
    {
        // Save hotkeys
        _settings.Hotkeys.OpenToolkit = _hotkeyBoxes["OpenToolkit"].Copy;
        // The copy objects themselves are assigned, so the settings end up referencing the
        // instances this form edited.
        _settings.Hotkeys.ScreenOcr = _hotkeyBoxes["ScreenOcr"].Copy;
        _settings.Hotkeys.OpenQuickLookup = _hotkeyBoxes["OpenQuickLookup"].Copy;
        _settings.Hotkeys.CycleEngine = _hotkeyBoxes["CycleEngine"].Copy;
        _settings.Hotkeys.QuickConvertClipboard = _hotkeyBoxes["QuickConvertClipboard"].Copy;
        _settings.Hotkeys.RetroFixVietnamese = _hotkeyBoxes["RetroFixVietnamese"].Copy;
        _settings.Hotkeys.OpenClipboardHistory = _hotkeyBoxes["OpenClipboardHistory"].Copy;
        _settings.Hotkeys.OpenEmojiPicker = _hotkeyBoxes["OpenEmojiPicker"].Copy;

        // Save custom keymaps
        var km = _settings.CustomKeymap;
        // An empty or null box falls back to the current key; with a cleared acute box, AcuteKey
        // keeps its previous character.
        char FirstOr(string s, char fallback) => string.IsNullOrEmpty(s) ? fallback : s[0];
        km.AcuteKey = FirstOr(_txtAcute.Text, km.AcuteKey);
        km.GraveKey = FirstOr(_txtGrave.Text, km.GraveKey);
        km.HookKey = FirstOr(_txtHook.Text, km.HookKey);
        km.TildeKey = FirstOr(_txtTilde.Text, km.TildeKey);
        km.DotBelowKey = FirstOr(_txtDot.Text, km.DotBelowKey);
        km.RemoveToneKey = FirstOr(_txtRemove.Text, km.RemoveToneKey);
        km.CircumflexKey = FirstOr(_txtCirc.Text, km.CircumflexKey);
        km.HornKey = FirstOr(_txtHorn.Text, km.HornKey);
        km.BreveKey = FirstOr(_txtBreve.Text, km.BreveKey);
        km.DStrokeKey = FirstOr(_txtD.Text, km.DStrokeKey);

        // The callback runs only after every hotkey and keymap field is written, so it sees the
        // complete new settings.
        _onSaved();
        Close();
    }
}
