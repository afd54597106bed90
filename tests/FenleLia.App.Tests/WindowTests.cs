/*
 * Opens each window directly and drives it through Ui's reflection helpers: toolkit conversions
 * and fixes, the symbol grid and the clipboard, dropped files and folders, quick lookup sections,
 * macro editing with import and export, and hotkey capture. Assertions check both what the
 * controls show and what reaches AppSettings, files or the clipboard. File dialogs are answered
 * with a path by Ui.AnsweringModals, and any other modal window is closed.
 */
using FenleLia.App.UI;
using FenleLia.Core.Models;

namespace FenleLia.App.Tests;

public class WindowTests
{
    /// <summary>
    /// Each call returns a new uniquely named temp folder, so tests never see each other's files.
    /// </summary>
    private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    [Fact]
    public void Toolkit_detects_converts_fixes_and_reads_numbers()
    {
        using var form = new ToolkitForm(new AppSettings());
        form.Show();
        var input = Ui.Field<TextBox>(form, "_txtInput");
        var output = Ui.Field<TextBox>(form, "_txtOutput");
        var charsetGroup = Ui.Find<GroupBox>(form, "Cấu hình chuyển mã (14 bảng mã)");
        // The height is recorded before any click, to check later that status changes don't resize
        // the group.
        var groupHeight = charsetGroup.Height;

        input.Text = "TiÕng ViÖt";
        // Detection must recognise this input as TCVN3, which the next conversion turns into the
        // Unicode text asserted below.
        Ui.Click(form, "Tự nhận diện nguồn");
        Assert.Equal("TCVN3 (ABC)", Ui.Field<ComboBox>(form, "_cboSource").Text);
        Ui.Click(form, "Chuyển mã ngay");
        Assert.Equal("Tiếng Việt", output.Text);
        // The swap button exchanges source and target, so the former source, TCVN3, becomes the
        // target.
        Ui.Click(form, "⇄ Đảo");
        Assert.Equal("TCVN3 (ABC)", Ui.Field<ComboBox>(form, "_cboTarget").Text);

        // Each tuple holds a button label, the input and the expected output; every tool writes
        // into the same output box.
        foreach (var (button, text, expected) in new[]
        {
            ("Sửa Caps Lock", "hELLO", "Hello"),
            ("Sửa quên TV", "xin chaof", "xin chào"),
            ("Hán 简→繁", "汉字", "漢字"),
            ("Hán 繁→简", "漢字", "汉字"),
            ("Hán→Hán-Việt", "汉字", "han tu"),
            ("IAST→Deva", "dhamma", "धम्म"),
            ("Pāli→Thái", "dhamma", "ธมฺม"),
            ("Xóa trùng", "a\na", "a"),
            ("Bỏ HTML", "<b>x</b>", "x"),
        })
        {
            input.Text = text;
            Ui.Click(form, button);
            Assert.Equal(expected, output.Text);
        }
        // The status line changed with each click; the option group keeps its height and the
        // source box keeps room to type in at the window's own size.
        Assert.Equal(groupHeight, charsetGroup.Height);
        Assert.True(input.Height >= 50, $"source box is {input.Height} px high");

        // The words follow the number as it is typed, with no button click. The currency checkbox
        // only adds or drops the trailing currency word.
        Ui.Field<TextBox>(form, "_txtNumberInput").Text = "1.250.000";
        Assert.Equal("Một triệu hai trăm năm mươi nghìn đồng", Ui.Field<TextBox>(form, "_txtNumberWords").Text);
        Ui.Field<CheckBox>(form, "_chkCurrency").Checked = false;
        Assert.Equal("Một triệu hai trăm năm mươi nghìn", Ui.Field<TextBox>(form, "_txtNumberWords").Text);
    }

    [Fact]
    public void Toolkit_lists_the_symbols_and_a_double_click_copies_one()
    {
        using var form = new ToolkitForm(new AppSettings());
        form.Show();
        var grid = Ui.Descendants(form).OfType<DataGridView>().Single();
        // The grid's first column holds the codes; the row for ":tm" is found by its value.
        var row = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == ":tm");

        Ui.Raise(grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, row.Index));

        Assert.Equal("™", Clipboard.GetText());
        Assert.Equal("Đã sao chép ký hiệu: ™", Ui.Field<Label>(form, "_lblStatus").Text);

        // The clipboard button converts what the clipboard holds.
        Clipboard.SetText("TiÕng  ViÖt");
        // TCVN3 is set as source and space normalising is turned on, so the double space in the
        // clipboard text collapses to one in the result.
        Ui.Field<ComboBox>(form, "_cboSource").SelectedIndex = Ui.Field<ComboBox>(form, "_cboSource").FindStringExact("TCVN3 (ABC)");
        Ui.Field<CheckBox>(form, "_chkNormalizeSpaces").Checked = true;
        Ui.Click(form, "Chuyển mã Clipboard ngay (Ctrl+Shift+F9)");
        Assert.Equal("Tiếng Việt", Clipboard.GetText());
    }

    [Fact]
    public void Toolkit_converts_a_dropped_file_and_a_folder()
    {
        var folder = NewFolder();
        var file = Path.Combine(folder, "a.txt");
        File.WriteAllText(file, "TiÕng ViÖt");
        // The file holds the same TCVN3 text that the first test converts, and the settings name
        // TCVN3 as the charset.
        using var form = new ToolkitForm(new AppSettings { Charset = VietnameseCharset.Tcvn3 });
        form.Show();

        // Dropping a file proposes a target beside it, with "_unicode" added before the extension.
        Ui.Raise(form, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        Assert.Equal(Path.Combine(folder, "a_unicode.txt"), Ui.Field<TextBox>(form, "_txtTargetFile").Text);
        // No path is given, so the message window shown after the conversion is simply closed.
        Ui.AnsweringModals(() => Ui.Click(form, "Chuyển mã tệp (Giữ nguyên định dạng)"));
        Assert.Equal("Tiếng Việt", File.ReadAllText(Path.Combine(folder, "a_unicode.txt")));

        // Dropping a folder proposes a sibling folder with "_converted" appended to its name.
        Ui.Raise(form, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { folder }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        Assert.Equal(folder + "_converted", Ui.Field<TextBox>(form, "_txtTargetFolder").Text);
        Ui.AnsweringModals(() => Ui.Click(form, "Chuyển mã cả thư mục"));
        // The folder now holds a.txt and the a_unicode.txt written above, hence 2/2 files.
        Assert.Equal("Batch: 2/2 tệp thành công.", Ui.Field<Label>(form, "_lblStatus").Text);
        Assert.Equal("Tiếng Việt", File.ReadAllText(Path.Combine(folder + "_converted", "a.txt")));
    }

    [Fact]
    public void Quick_lookup_shows_the_hanzi_pali_and_vietnamese_sections()
    {
        // The window is never shown; its result text is built at construction and rebuilt on each
        // input change.
        using var form = new QuickLookupForm("汉字", AppThemeMode.Light);
        var result = Ui.Field<TextBox>(form, "_txtResult");
        Assert.Contains("• Phồn thể (繁體):  漢字", result.Text);
        Assert.Contains("• Âm Hán-Việt:     han tu", result.Text);
        // Han input gives no Pāli section.
        Assert.DoesNotContain("PĀLI", result.Text);

        // Latin input gives a Devanāgarī rendering and also a Vietnamese section naming the
        // detected charset.
        Ui.Field<TextBox>(form, "_txtInput").Text = "dhamma.m";
        Assert.Contains("• Devanāgarī:      धम्मं", result.Text);
        Assert.Contains("TIẾNG VIỆT (Nhận diện: Unicode (Dựng sẵn - NFC))", result.Text);

        // Devanāgarī input is converted back to IAST and gets no Vietnamese section.
        Ui.Field<TextBox>(form, "_txtInput").Text = "धम्म";
        Assert.Contains("• Unicode IAST:    dhamma", result.Text);
        Assert.DoesNotContain("TIẾNG VIỆT", result.Text);
    }

    [Fact]
    public void Macro_window_adds_deletes_imports_and_exports()
    {
        var settings = new AppSettings();
        var saves = 0;
        using var form = new MacroForm(settings, () => saves++);
        form.Show();
        var grid = Ui.Field<DataGridView>(form, "_grid");
        // The counter is reset after showing, so only the edits below are counted.
        saves = 0;

        // The key is trimmed and looked up ignoring case: " ko " is stored as "ko" and found as
        // "KO".
        Ui.Field<TextBox>(form, "_txtKey").Text = " ko ";
        Ui.Field<TextBox>(form, "_txtValue").Text = "không";
        Ui.Click(form, "Thêm / Cập nhật");
        Assert.Equal("không", settings.GetActiveMacroMap()["KO"]);
        Assert.Equal(1, saves);

        grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == "ko").Selected = true;
        Ui.Click(form, "Xóa mục chọn");
        Assert.False(settings.GetActiveMacroMap().ContainsKey("ko"));

        var import = Path.Combine(NewFolder(), "in.txt");
        // The valid line keeps its second colon in the value, so a line is split at its first
        // colon only. Only that line is asserted.
        File.WriteAllLines(import, [";header", "ngay:Hôm nay: {date}", "no colon", ":empty key"]);
        Ui.AnsweringModals(() => Ui.Click(form, "Nhập (.txt)"), import);
        Assert.Equal("Hôm nay: {date}", settings.GetActiveMacroMap()["ngay"]);

        var export = Path.Combine(NewFolder(), "out.txt");
        Ui.AnsweringModals(() => Ui.Click(form, "Xuất (.txt)"), export);
        Assert.Contains("ngay:Hôm nay: {date}", File.ReadAllLines(export));
        // Three saves are counted over the four steps since the reset: add, delete, import and
        // export.
        Assert.Equal(3, saves);

        // With no profiles yet, keys that differ only in case become one in the seeded profile.
        settings = new AppSettings { MacroProfiles = [], Macros = new() { ["Ngay"] = "a", ["ngay"] = "b" } };
        using var seeded = new MacroForm(settings, () => { });
        Assert.Equal("b", settings.GetActiveMacroMap()["NGAY"]);
    }

    [Fact]
    public void Hotkey_window_captures_turns_off_resets_and_saves()
    {
        var settings = new AppSettings();
        // ScreenOcr starts away from its default, so the reset can be seen restoring Ctrl+Shift+O
        // in the box.
        settings.Hotkeys.ScreenOcr = new HotkeyBinding(false, false, true, 0x4F);
        var saved = false;
        using var form = new HotkeyAndKeymapForm(settings, () => saved = true);
        form.Show();
        var boxes = Ui.Field<System.Collections.IDictionary>(form, "_hotkeyBoxes");
        // The box map holds tuples whose Item2 is the TextBox, reached by reflection.
        TextBox Box(string id) => (TextBox)boxes[id]!.GetType().GetField("Item2")!.GetValue(boxes[id]);

        Ui.Click(form, "Khôi phục mặc định");
        Assert.Equal("Ctrl + Shift + O", Box("ScreenOcr").Text);
        // A bare key with no modifier is rejected, so the box keeps its default.
        Ui.Raise(Box("OpenToolkit"), "OnKeyDown", new KeyEventArgs(Keys.K));
        Assert.Equal("Ctrl + Shift + F6", Box("OpenToolkit").Text);
        Ui.Raise(Box("OpenToolkit"), "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Alt | Keys.K));
        // The third off button turns off OpenQuickLookup, as the last checks confirm.
        Ui.Descendants(form).OfType<Button>().Where(b => b.Text == "Tắt").ElementAt(2).PerformClick();
        Ui.Field<TextBox>(form, "_txtAcute").Text = "1";
        // Until saving, edits stay in the form; the settings still hold the binding set at the
        // start.
        Assert.Equal(new HotkeyBinding(false, false, true, 0x4F).FormatDisplay(), settings.Hotkeys.ScreenOcr.FormatDisplay());

        // Saving copies every edit into the settings at once: the captured key, the reset, the
        // turned-off hotkey and the keymap field.
        Ui.Click(form, "Lưu thay đổi");

        Assert.True(saved);
        Assert.Equal("Ctrl + Alt + K", settings.Hotkeys.OpenToolkit.FormatDisplay());
        Assert.Equal("Ctrl + Shift + O", settings.Hotkeys.ScreenOcr.FormatDisplay());
        Assert.False(settings.Hotkeys.OpenQuickLookup.IsEnabled);
        Assert.Equal('1', settings.CustomKeymap.AcuteKey);
    }
}
