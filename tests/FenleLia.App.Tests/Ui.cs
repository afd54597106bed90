using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenleLia.App.Tests;

/// <summary>Reaches into the windows the way a user would: fields, clicks, and answers to modal windows.</summary>
internal static class Ui
{
    public static T Field<T>(object owner, string name)
        => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    public static IEnumerable<Control> Descendants(Control root)
        => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

    public static T Find<T>(Control root, string text) where T : Control
        => Descendants(root).OfType<T>().First(c => c.Text == text);

    /// <summary>Clicks as the user does, also on a tab page that is not in front.</summary>
    public static void Click(Control root, string buttonText)
        => Raise(Find<Button>(root, buttonText), "OnClick", EventArgs.Empty);

    /// <summary>Raises an event through the control's own protected On… method, as the user's input does.</summary>
    public static void Raise(Control control, string onMethod, EventArgs args)
        => control.GetType().GetMethod(onMethod, BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(control, [args]);

    /// <summary>
    /// Runs the action and answers the modal windows it opens: a file dialog is given the path and
    /// accepted, any other window is closed.
    /// </summary>
    public static void AnsweringModals(Action action, string? path = null)
    {
        var known = Application.OpenForms.Cast<Form>().ToList();
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            foreach (var modal in Application.OpenForms.Cast<Form>().Except(known).ToList())
            {
                var fileName = Descendants(modal).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (fileName != null && path != null && modal.AcceptButton is Button accept)
                {
                    fileName.Text = path;
                    path = null;
                    accept.PerformClick();
                }
                else
                {
                    modal.Close();
                }
            }
        };
        timer.Start();
        action();
    }
}
