/*
 * Provides a Windows Forms dialog for editing named sets of abbreviation-to-text pairs held in
 * AppSettings.MacroProfiles, one of which is active. The constructor builds the layout, then
 * ReloadProfiles fills the profile combo box, whose SelectedIndexChanged handler records the
 * active name and reloads the grid. Every edit (add, delete, import) goes through ActiveMap, then
 * calls the onSaved callback and RefreshGrid so the table shows the active set. Export writes the
 * active set as sorted key:value lines in the same form that Import reads back.
 */
using System.Windows.Forms;
using FenleLia.Core.Models;

namespace FenleLia.App.UI;

/// <summary>
/// Quản lý bộ gõ tắt theo ngữ cảnh (Macro Profiles):
///   - Mỗi bộ là một tập từ viết tắt → nội dung thay thế riêng.
///   - Bộ đang dùng được chọn ở thanh điều khiển trên đầu.
///   - Hỗ trợ biến: {date} {date_iso} {time} {datetime} {year} {clipboard} và \n xuống dòng.
///   - Nhập / Xuất danh sách ra tệp .txt (dạng "tu_viet_tat:noi_dung").
/// </summary>
public sealed class MacroForm : Form
{
    private readonly AppSettings _settings;
    /// <summary>
    /// Caller-supplied callback, invoked after each change made to the settings object; nothing in
    /// this form writes the settings anywhere by itself.
    /// </summary>
    private readonly Action _onSaved;
    private readonly ComboBox _cboProfile;
    private readonly DataGridView _grid;
    private readonly TextBox _txtKey;
    private readonly TextBox _txtValue;

    public MacroForm(AppSettings settings, Action onSaved)
    {
        _settings = settings;
        _onSaved = onSaved;
        if (_settings.MacroProfiles.Count == 0)
        {
            // Seeds one profile from the existing Macros map so the profile list is never empty.
            // ReloadProfiles relies on this, because selecting index 0 in an empty combo box would
            // throw. The copy is case-insensitive, so "Ngay" and "ngay" become one key, the later
            // one's value winning.
            var seeded = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in _settings.Macros) seeded[pair.Key] = pair.Value;
            _settings.MacroProfiles["Mặc định"] = seeded;
        }

        Text = "FenleLia — Quản lý Bộ gõ tắt theo Ngữ cảnh (Macro Profiles)";
        Size = new Size(680, 520);
        MinimumSize = new Size(560, 420);
        StartPosition = FormStartPosition.CenterParent;
        Font = new Font("Segoe UI", 9.5f);

        var root = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 5, ColumnCount = 1, Padding = new Padding(12) };
        root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // bộ gõ tắt
        root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // ô nhập
        root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // ghi chú biến
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); // bảng
        root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // nút

        // ---- Thanh chọn bộ gõ tắt ----
        var profilePanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, Margin = new Padding(0, 0, 0, 8) };
        profilePanel.Controls.Add(new Label { Text = "Bộ gõ tắt đang dùng:", AutoSize = true, Padding = new Padding(0, 5, 4, 0) });

        // DropDownList style means only names already in MacroProfiles can be chosen; new names
        // come only from CreateNewProfile.
        _cboProfile = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        // Also fires when ReloadProfiles sets SelectedIndex in code, so a selection made in code
        // has the same effect as one made by the user: the name is stored as active, onSaved runs
        // and the grid reloads.
        _cboProfile.SelectedIndexChanged += (_, _) =>
        {
            // SelectedItem is null when the index is -1, and the pattern check returns early in
            // that case.
            if (_cboProfile.SelectedItem is not string name) return;
            _settings.ActiveMacroProfile = name;
            _onSaved();
            RefreshGrid();
        };
        var btnNewProfile = new Button { Text = "+ Tạo bộ mới", AutoSize = true, FlatStyle = FlatStyle.Flat };
        btnNewProfile.Click += (_, _) => CreateNewProfile();
        profilePanel.Controls.AddRange(new Control[] { _cboProfile, btnNewProfile });

        // ---- Ô nhập từ viết tắt / nội dung ----
        var inputPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 5, AutoSize = true };
        inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
        inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        _txtKey = new TextBox { Dock = DockStyle.Fill, PlaceholderText = "vd: ngay" };
        _txtValue = new TextBox { Dock = DockStyle.Fill, PlaceholderText = "vd: Hôm nay là {date}" };
        var btnAdd = new Button
        {
            Text = "Thêm / Cập nhật",
            AutoSize = true,
            BackColor = ThemeManager.Light.AccentBlue,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Tag = "AccentButton",
        };
        btnAdd.Click += (_, _) => AddOrUpdateMacro();

        inputPanel.Controls.Add(new Label { Text = "Gõ tắt:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        inputPanel.Controls.Add(_txtKey, 1, 0);
        inputPanel.Controls.Add(new Label { Text = "Thay bằng:", AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(8, 0, 0, 0) }, 2, 0);
        inputPanel.Controls.Add(_txtValue, 3, 0);
        inputPanel.Controls.Add(btnAdd, 4, 0);

        var helpVars = new Label
        {
            Text = "Biến động hỗ trợ: {date}, {date_iso}, {time}, {datetime}, {year}, {clipboard}, \\n (xuống dòng).",
            AutoSize = true,
            Tag = "Secondary",
            Padding = new Padding(0, 6, 0, 4),
        };

        // ---- Bảng danh sách ----
        _grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            ReadOnly = true,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            RowHeadersVisible = false,
            Margin = new Padding(0, 6, 0, 10),
        };
        _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Từ viết tắt", FillWeight = 28 });
        _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Nội dung thay thế", FillWeight = 72 });
        // Copies the selected row into the input boxes so that picking an entry and pressing the
        // add button edits it; because the same key is reused, this overwrites the entry rather
        // than adding a second one.
        _grid.SelectionChanged += (_, _) =>
        {
            if (_grid.SelectedRows.Count <= 0) return;
            _txtKey.Text = _grid.SelectedRows[0].Cells[0].Value?.ToString() ?? "";
            _txtValue.Text = _grid.SelectedRows[0].Cells[1].Value?.ToString() ?? "";
        };

        // ---- Nút hành động ----
        var actions = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
        var btnClose = new Button { Text = "Đóng", AutoSize = true, FlatStyle = FlatStyle.Flat, Padding = new Padding(10, 4, 10, 4) };
        btnClose.Click += (_, _) => Close();
        var btnDelete = new Button { Text = "Xóa mục chọn", AutoSize = true, FlatStyle = FlatStyle.Flat, Padding = new Padding(10, 4, 10, 4) };
        btnDelete.Click += (_, _) => DeleteSelectedMacro();
        var btnImport = new Button { Text = "Nhập (.txt)", AutoSize = true, FlatStyle = FlatStyle.Flat, Padding = new Padding(10, 4, 10, 4) };
        btnImport.Click += (_, _) => ImportMacros();
        var btnExport = new Button { Text = "Xuất (.txt)", AutoSize = true, FlatStyle = FlatStyle.Flat, Padding = new Padding(10, 4, 10, 4) };
        btnExport.Click += (_, _) => ExportMacros();
        actions.Controls.AddRange(new Control[] { btnClose, btnDelete, btnExport, btnImport });

        root.Controls.Add(profilePanel, 0, 0);
        root.Controls.Add(inputPanel, 0, 1);
        root.Controls.Add(helpVars, 0, 2);
        root.Controls.Add(_grid, 0, 3);
        root.Controls.Add(actions, 0, 4);
        Controls.Add(root);

        ThemeManager.ApplyToForm(this, _settings.ThemeMode);
        ReloadProfiles();
        RefreshGrid();
    }

    /// <summary>
    /// Each access calls GetActiveMacroMap again, so once the active profile changes, the next read
    /// or write uses the new profile's map.
    /// </summary>
    private Dictionary<string, string> ActiveMap => _settings.GetActiveMacroMap();

    private void ReloadProfiles()
    {
        _cboProfile.Items.Clear();
        foreach (string name in _settings.MacroProfiles.Keys)
        {
            _cboProfile.Items.Add(name);
        }
        // Falls back to the first profile when the stored active name is not in the list, and the
        // selection handler then overwrites ActiveMacroProfile with that first name. Index 0
        // exists because the constructor ensures at least one profile.
        int idx = _cboProfile.Items.IndexOf(_settings.ActiveMacroProfile);
        _cboProfile.SelectedIndex = idx >= 0 ? idx : 0;
    }

    private void CreateNewProfile()
    {
        using var dlg = new Form
        {
            Text = "Tạo bộ gõ tắt mới",
            Size = new Size(340, 140),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MaximizeBox = false,
            MinimizeBox = false,
        };
        var txtName = new TextBox { Location = new Point(14, 18), Width = 296, PlaceholderText = "Tên bộ (vd: Công việc, Lập trình...)" };
        var btnOk = new Button { Text = "Tạo", DialogResult = DialogResult.OK, Location = new Point(235, 56), Width = 75 };
        dlg.Controls.AddRange(new Control[] { txtName, btnOk });
        dlg.AcceptButton = btnOk;

        // Only the create button returns OK, and Enter triggers it through AcceptButton; closing
        // the window any other way leaves the profiles unchanged.
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        string name = txtName.Text.Trim();
        // Blank names and names already in MacroProfiles are dropped without a message, so an
        // existing profile is never replaced by an empty one.
        if (string.IsNullOrEmpty(name) || _settings.MacroProfiles.ContainsKey(name)) return;

        // Case-insensitive like the seeded profile, so "Ngay" and "ngay" count as one abbreviation
        // in the new set.
        _settings.MacroProfiles[name] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Set as active before ReloadProfiles runs, so IndexOf finds the new name and the combo
        // box selects it.
        _settings.ActiveMacroProfile = name;
        _onSaved();
        ReloadProfiles();
        RefreshGrid();
    }

    private void RefreshGrid()
    {
        _grid.Rows.Clear();
        // Case-insensitive ordering, e.g. keys b, Abc, abd are listed as Abc, abd, b.
        foreach (var pair in ActiveMap.OrderBy(k => k.Key, StringComparer.OrdinalIgnoreCase))
        {
            _grid.Rows.Add(pair.Key, pair.Value);
        }
    }

    private void AddOrUpdateMacro()
    {
        string key = _txtKey.Text.Trim();
        string value = _txtValue.Text.Trim();
        // Both fields are trimmed first, so input made only of spaces is rejected like empty
        // input.
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
        {
            MessageBox.Show(this, "Vui lòng nhập đầy đủ từ viết tắt và nội dung thay thế.", "Gõ tắt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Indexer assignment adds a new key or replaces the value of an existing one, which is how
        // a single button serves both add and update.
        ActiveMap[key] = value;
        _onSaved();
        RefreshGrid();
        // Cleared after RefreshGrid, so any selection change raised while the grid is refilled
        // runs before the boxes are emptied and cannot refill them afterwards.
        _txtKey.Clear();
        _txtValue.Clear();
        _txtKey.Focus();
    }

    private void DeleteSelectedMacro()
    {
        if (_grid.SelectedRows.Count == 0) return;
        // The key is read from the first column of the selected row; the grid is read-only, so it
        // holds a key as shown by the last RefreshGrid.
        string? key = _grid.SelectedRows[0].Cells[0].Value?.ToString();
        if (string.IsNullOrEmpty(key)) return;
        ActiveMap.Remove(key);
        _onSaved();
        RefreshGrid();
    }

    private void ImportMacros()
    {
        using var dlg = new OpenFileDialog { Filter = "Tệp gõ tắt (*.txt)|*.txt|Tất cả (*.*)|*.*" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        int added = 0;
        foreach (string line in File.ReadAllLines(dlg.FileName))
        {
            // Blank lines and lines whose first non-space character is ';' are skipped, including
            // the header line that ExportMacros writes.
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith(';')) continue;
            // Splits at the first colon only, so values may contain colons: "gio: {time}: xong"
            // gives key "gio" and value "{time}: xong". A line with no colon, or one that starts
            // with a colon, gives split <= 0 and is skipped.
            int split = line.IndexOf(':');
            if (split <= 0) continue;
            string key = line[..split].Trim();
            string value = line[(split + 1)..].Trim();
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) continue;
            ActiveMap[key] = value;
            // Counts accepted lines rather than new keys: a key repeated in the file or already in
            // the profile is counted each time it appears, and the last value wins.
            added++;
        }
        // Runs even when no line was accepted, so the callback fires after every confirmed import.
        _onSaved();
        RefreshGrid();
        MessageBox.Show(this, $"Đã nhập {added} mục vào bộ '{_settings.ActiveMacroProfile}'.", "Gõ tắt", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void ExportMacros()
    {
        using var dlg = new SaveFileDialog
        {
            Filter = "Tệp gõ tắt (*.txt)|*.txt",
            FileName = "fenlelia_" + _settings.ActiveMacroProfile + ".txt",
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // The header begins with ';', so ImportMacros skips it when the file is read back.
        var lines = new List<string> { ";DO NOT DELETE THIS LINE*** version=1 ***" };
        foreach (var pair in ActiveMap.OrderBy(k => k.Key, StringComparer.OrdinalIgnoreCase))
        {
            // Written in the key:value form that Import parses; a pair survives the round trip
            // unchanged only if its key has no colon and the value has no leading or trailing
            // spaces, since Import splits at the first colon and trims both parts.
            lines.Add($"{pair.Key}:{pair.Value}");
        }
        File.WriteAllLines(dlg.FileName, lines);
        MessageBox.Show(this, "Đã xuất danh sách gõ tắt thành công.", "Gõ tắt", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}
