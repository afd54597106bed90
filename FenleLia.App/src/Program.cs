/*
 * Runs the tray program. Main loads the settings once, gives MacroManager a clipboard reader, and
 * shows a notification-area icon whose menu comes from BuildTrayMenu. Each window the menu opens
 * gets either that same AppSettings object or its theme mode. The macro and hotkey windows also
 * get a Save callback that writes the shared object back through SettingsStore. The OCR item lets
 * the user snip a screen region, recognises its text and shows it in the quick lookup window.
 */
using FenleLia.App.Native;
using FenleLia.App.UI;
using FenleLia.Core.Macros;
using FenleLia.Core.Models;

namespace FenleLia.App;

/// <summary>
/// The tray program: loads the settings, then lives in the notification area, where its menu opens
/// the windows. Typing into other programs needs Windows' keyboard hook, which is not part of this
/// code.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Windows Forms and the clipboard calls below need a single-threaded apartment on the UI
    /// thread.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        var settings = SettingsStore.Load();
        // The clipboard is read each time a macro asks, so a macro sees what the clipboard holds
        // at that moment, not at startup.
        MacroManager.ClipboardTextProvider = () => Clipboard.GetText();

        using var tray = new NotifyIcon
        {
            Icon = SystemIcons.Application,
            Text = "FenleLia",
            ContextMenuStrip = BuildTrayMenu(settings),
            Visible = true
        };
        // No main form is given, so the loop runs until the exit item calls Application.Exit.
        Application.Run();
        // Hiding the icon first removes it from the notification area when the program ends.
        tray.Visible = false;
    }

    internal static ContextMenuStrip BuildTrayMenu(AppSettings settings)
    {
        // Save captures the one settings instance, so it writes whatever the windows have edited
        // in it.
        void Save() => SettingsStore.Save(settings);

        var menu = new ContextMenuStrip();
        menu.Items.Add("Bảng công cụ chuyển mã (Toolkit)", null, (_, _) => new ToolkitForm(settings).Show());
        menu.Items.Add("Tra cứu và phiên âm nhanh", null, (_, _) => new QuickLookupForm(Clipboard.GetText() ?? "", settings.ThemeMode).Show());
        // Errors inside RunScreenOcrAsync are caught there, because this async handler has no
        // caller to pass an exception to.
        menu.Items.Add("Nhận dạng chữ trên màn hình (OCR)", null, async (_, _) => await RunScreenOcrAsync(settings));
        menu.Items.Add("Bộ gõ tắt (Macro)", null, (_, _) => new MacroForm(settings, Save).Show());
        menu.Items.Add("Phím tắt và kiểu gõ tự định nghĩa", null, (_, _) => new HotkeyAndKeymapForm(settings, Save).Show());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Thoát", null, (_, _) => Application.Exit());
        return menu;
    }

    private static async Task RunScreenOcrAsync(AppSettings settings)
    {
        Bitmap? captured;
        // The overlay is disposed here, but the bitmap it captured outlives it and is disposed
        // after recognition.
        using (var snip = new ScreenSnipOverlayForm())
        {
            if (snip.ShowDialog() != DialogResult.OK) return;
            captured = snip.CapturedBitmap;
        }
        if (captured is null) return;

        try
        {
            using (captured)
            {
                var text = await WindowsOcrService.RecognizeBitmapAsync(captured);
                new QuickLookupForm(text, settings.ThemeMode).Show();
            }
        }
        catch (Exception ex)
        {
            // Any failure during recognition is shown to the user in a message box.
            MessageBox.Show(ex.Message, "FenleLia OCR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
