namespace FenleLia.App.UI;

/// <summary>
/// PlaceholderText for .NET Framework's TextBox, which lacks it: the hint is a child Label that
/// shows while the box is empty and unfocused. Its Tag "Secondary" makes ThemeManager colour it as
/// secondary text.
/// </summary>
internal static class TextBoxPlaceholder
{
    extension(TextBox box)
    {
        public string PlaceholderText
        {
            get => box.Controls.OfType<Label>().FirstOrDefault()?.Text ?? string.Empty;
            set
            {
                var hint = box.Controls.OfType<Label>().FirstOrDefault();
                if (hint == null)
                {
                    hint = new Label { AutoSize = true, Location = new Point(2, 2), ForeColor = SystemColors.GrayText, Cursor = Cursors.IBeam, Tag = "Secondary" };
                    hint.Click += (_, _) => box.Focus();
                    void Update(object? sender, EventArgs e) => hint.Visible = box.TextLength == 0 && !box.Focused;
                    box.TextChanged += Update;
                    box.GotFocus += Update;
                    box.LostFocus += Update;
                    box.Controls.Add(hint);
                    Update(null, EventArgs.Empty);
                }
                hint.Text = value;
            }
        }
    }
}
