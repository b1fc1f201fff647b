using System.Windows;
using NordaRa.Settings;

namespace GUIToolbox.Handlers;

/// <summary>
/// Values the dialogs keep between their openings: the window bounds of each dialog type and named strings
/// (e.g. the encrypted proxy credentials "PX"/"PY"). They live in a SessionSettings store; the main window
/// hands in the application's SessionSettings so they are saved with it.
/// </summary>
public static class DynamicSettings
{
    public static SessionSettings Settings { get; set; } = new SessionSettings();

    public static void SetStringValue(string key, string value)
    {
        Settings.SetStringValue(key, value);
    }

    /// <summary>
    /// Stores the bounds of a dialog in its normal state; a maximised or minimised dialog keeps the stored ones.
    /// </summary>
    public static void SetDialogSettings(Window dialog)
    {
        if (dialog == null || dialog.WindowState != WindowState.Normal) return;
        string prefix = dialog.GetType().FullName;
        Settings.SetNumericValue(prefix + ".Left", (long)dialog.Left);
        Settings.SetNumericValue(prefix + ".Top", (long)dialog.Top);
        Settings.SetNumericValue(prefix + ".Width", (long)dialog.ActualWidth);
        Settings.SetNumericValue(prefix + ".Height", (long)dialog.ActualHeight);
    }

    /// <summary>
    /// Puts a dialog back where it was last closed; without stored bounds it keeps its own.
    /// </summary>
    public static void RestoreDialogSettings(Window dialog)
    {
        if (dialog == null) return;
        string prefix = dialog.GetType().FullName;
        long width = Settings.GetNumericValue(prefix + ".Width", -1);
        long height = Settings.GetNumericValue(prefix + ".Height", -1);
        if (width <= 0 || height <= 0) return;
        dialog.WindowStartupLocation = WindowStartupLocation.Manual;
        dialog.Left = Settings.GetNumericValue(prefix + ".Left", 0);
        dialog.Top = Settings.GetNumericValue(prefix + ".Top", 0);
        dialog.Width = width;
        dialog.Height = height;
    }
}
