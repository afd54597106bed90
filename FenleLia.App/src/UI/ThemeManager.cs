/*
 * Picks a light, dark or system-following palette and paints a WinForms form and its whole control
 * tree with it, also switching the window title bar through the DWM API. ApplyToForm is the entry
 * point: it resolves the palette, sets the form's own colours, themes the title bar now or once
 * the handle exists, then walks the child controls recursively. Tag strings steer the walk:
 * KeepColors skips a control and all its descendants, AccentButton leaves a button's colours
 * alone, and Surface and Secondary select alternate palette colours.
 */
using System.Runtime.InteropServices;
using FenleLia.Core.Models;

namespace FenleLia.App.UI;

/// <summary>
/// Applies a light or dark colour palette to WinForms dialogs at runtime,
/// honouring the Tag markers (KeepColors, AccentButton, Surface, Secondary) on controls.
/// </summary>
internal static class ThemeManager
{
    /// <summary>
    /// Attribute passed to DwmSetWindowAttribute; its value 1 requests a dark title bar and 0 a
    /// light one.
    /// </summary>
    private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

    /// <summary>
    /// The returned HRESULT is ignored by the only caller, so a rejected attribute fails silently.
    /// </summary>
    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    private static extern int DwmSetWindowAttribute(
        IntPtr hwnd, int attr, ref int attrValue, int attrSize);

    public static readonly ThemePalette Light = new(
        IsDark:      false,
        WindowBg:    Color.FromArgb(248, 250, 252),
        SurfaceBg:   Color.White,
        InputBg:     Color.White,
        Border:      Color.FromArgb(226, 232, 240),
        TextPrimary: Color.FromArgb(15, 23, 42),
        TextSecondary: Color.FromArgb(71, 85, 105),
        AccentBlue:  Color.FromArgb(21, 112, 239),
        AccentRed:   Color.FromArgb(217, 45, 32),
        AccentPurple:Color.FromArgb(124, 58, 237),
        ButtonBg:    Color.White);

    public static readonly ThemePalette Dark = new(
        IsDark:      true,
        WindowBg:    Color.FromArgb(18, 22, 29),
        SurfaceBg:   Color.FromArgb(28, 34, 45),
        InputBg:     Color.FromArgb(35, 42, 56),
        Border:      Color.FromArgb(55, 65, 81),
        TextPrimary: Color.FromArgb(241, 245, 249),
        TextSecondary: Color.FromArgb(148, 163, 184),
        AccentBlue:  Color.FromArgb(59, 130, 246),
        AccentRed:   Color.FromArgb(239, 68, 68),
        AccentPurple:Color.FromArgb(139, 92, 246),
        ButtonBg:    Color.FromArgb(40, 48, 64));

    /// <summary>
    /// Any mode other than Light or Dark, including undefined enum values, falls to the default arm
    /// and follows the system setting, read fresh on every call.
    /// </summary>
    public static ThemePalette Resolve(AppThemeMode mode) => mode switch
    {
        AppThemeMode.Light => Light,
        AppThemeMode.Dark  => Dark,
        _                  => IsSystemDarkMode() ? Dark : Light,
    };

    /// <summary>Reads the Windows system theme from the registry.</summary>
    public static bool IsSystemDarkMode()
    {
        // Any registry failure counts as light mode.
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            var val = key?.GetValue("AppsUseLightTheme");
            // An AppsUseLightTheme value of 0 means dark; a missing key, a missing value or a
            // non-integer value all yield false, so the light palette is used.
            return val is int i && i == 0;
        }
        catch { return false; }
    }

    /// <summary>Applies the chosen palette to a form and all of its children.</summary>
    public static void ApplyToForm(Form form, AppThemeMode mode)
    {
        // The palette is resolved once here, and the HandleCreated lambda captures it, so a handle
        // created later still gets this palette. Each call made before the handle exists adds one
        // more handler.
        var palette = Resolve(mode);

        form.BackColor = palette.WindowBg;
        form.ForeColor = palette.TextPrimary;

        // DWM title bar (Windows 10/11)
        if (form.IsHandleCreated)
            ApplyTitleBarTheme(form.Handle, palette.IsDark);
        else
            form.HandleCreated += (_, __) => ApplyTitleBarTheme(form.Handle, palette.IsDark);

        ApplyRecursive(form, palette);
    }

    /// <summary>
    /// The catch swallows failures such as a missing dwmapi.dll, leaving the default title bar.
    /// </summary>
    private static void ApplyTitleBarTheme(IntPtr hwnd, bool dark)
    {
        try
        {
            int val = dark ? 1 : 0;
            DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref val, sizeof(int));
        }
        catch { }
    }

    private static void ApplyRecursive(Control parent, ThemePalette p)
    {
        // Only direct children are visited here; deeper levels are reached by the recursion at the
        // end of the loop.
        foreach (Control c in parent.Controls)
        {
            // Skip controls that opted out
            if (c.Tag as string == "KeepColors") continue;

            // The first matching case wins, so order matters: TabPage derives from Panel and must
            // come before it, or tab pages would turn transparent. Other Panel subclasses fall
            // into the Panel case.
            switch (c)
            {
                case TextBox tb:
                    // Read-only boxes take SurfaceBg and editable ones InputBg.
                    tb.BackColor = tb.ReadOnly ? p.SurfaceBg : p.InputBg;
                    tb.ForeColor = p.TextPrimary;
                    break;

                case ComboBox cb:
                    cb.BackColor = p.InputBg;
                    cb.ForeColor = p.TextPrimary;
                    break;

                case ListBox lb:
                    lb.BackColor = p.InputBg;
                    lb.ForeColor = p.TextPrimary;
                    break;

                case DataGridView dgv:
                    dgv.BackgroundColor               = p.SurfaceBg;
                    dgv.DefaultCellStyle.BackColor    = p.InputBg;
                    dgv.DefaultCellStyle.ForeColor    = p.TextPrimary;
                    dgv.DefaultCellStyle.SelectionBackColor = p.AccentBlue;
                    dgv.DefaultCellStyle.SelectionForeColor = Color.White;
                    dgv.ColumnHeadersDefaultCellStyle.BackColor = p.SurfaceBg;
                    dgv.ColumnHeadersDefaultCellStyle.ForeColor = p.TextPrimary;
                    // Header cell colours only take effect with header visual styles off, so dark
                    // mode disables them; light mode keeps the system-drawn headers.
                    dgv.EnableHeadersVisualStyles     = !p.IsDark;
                    dgv.GridColor                     = p.Border;
                    break;

                case Button btn:
                    // Accent buttons keep their own colours
                    if (btn.Tag as string == "AccentButton") { /* keep blue colours */ }
                    else
                    {
                        // FlatAppearance.BorderColor is only drawn when the button uses the Flat
                        // style.
                        btn.BackColor = p.ButtonBg;
                        btn.ForeColor = p.TextPrimary;
                        btn.FlatAppearance.BorderColor = p.Border;
                    }
                    break;

                case GroupBox gb:
                    gb.ForeColor = p.TextPrimary;
                    gb.BackColor = p.WindowBg;
                    break;

                case TabPage tp:
                    tp.BackColor = p.SurfaceBg;
                    tp.ForeColor = p.TextPrimary;
                    break;

                case Panel panel:
                    // Respect Tag == "Surface" as a card panel
                    if (panel.Tag as string == "Surface")
                        panel.BackColor = p.SurfaceBg;
                    else
                        panel.BackColor = Color.Transparent;
                    break;

                case Label lbl:
                    lbl.ForeColor = (lbl.Tag as string == "Secondary")
                        ? p.TextSecondary
                        : p.TextPrimary;
                    break;

                case CheckBox or RadioButton:
                    c.ForeColor = p.TextPrimary;
                    break;
            }

            // Recursion also covers children of controls that matched no case, so nested
            // containers of any type are themed; only KeepColors controls stop the descent.
            if (c.HasChildren)
                ApplyRecursive(c, p);
        }
    }
}
