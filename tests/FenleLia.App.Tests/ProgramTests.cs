/*
 * Drives the menu from Program.BuildTrayMenu as a user would. The tests check that its items open
 * the right windows with the loaded settings, and that an edit made in a window reaches the
 * settings file.
 */
using FenleLia.App.UI;
using FenleLia.Core.Models;

namespace FenleLia.App.Tests;

public class ProgramTests
{
    [Fact]
    public void Tray_menu_opens_each_window_with_the_loaded_settings()
    {
        var settings = new AppSettings { ThemeMode = AppThemeMode.Dark };
        // Saving first makes Load return the dark theme, which every opened window must then use.
        SettingsStore.Save(settings);
        var loaded = SettingsStore.Load();
        using var menu = Program.BuildTrayMenu(loaded);

        // Index 2 is the OCR item, whose modal snip overlay would block the test. Index 5 is the
        // separator and 6 is exit.
        foreach (var index in new[] { 0, 1, 3, 4 }) menu.Items[index].PerformClick();

        var opened = Application.OpenForms.Cast<Form>().ToList();
        try
        {
            Assert.Equal([nameof(ToolkitForm), nameof(QuickLookupForm), nameof(MacroForm), nameof(HotkeyAndKeymapForm)], opened.Select(f => f.GetType().Name));
            Assert.All(opened, form => Assert.Equal(ThemeManager.Dark.WindowBg, form.BackColor));
            // The macro window must hold the same instance, not a copy, so its Save callback
            // writes what it edits.
            Assert.Same(loaded, Ui.Field<AppSettings>(opened[2], "_settings"));
        }
        finally
        {
            opened.ForEach(f => f.Close());
        }
    }

    [Fact]
    public void A_macro_added_in_the_macro_window_is_saved_to_the_settings_file()
    {
        using var menu = Program.BuildTrayMenu(SettingsStore.Load());
        menu.Items[3].PerformClick();
        var form = Application.OpenForms.OfType<MacroForm>().Single();
        try
        {
            Ui.Field<TextBox>(form, "_txtKey").Text = "ktx";
            Ui.Field<TextBox>(form, "_txtValue").Text = "Ký túc xá";
            Ui.Click(form, "Thêm / Cập nhật");

            // Reloading from disk proves that the Save callback ran, not only that the in-memory
            // map changed.
            Assert.Equal("Ký túc xá", SettingsStore.Load().GetActiveMacroMap()["ktx"]);
        }
        finally
        {
            form.Close();
        }
    }
}
