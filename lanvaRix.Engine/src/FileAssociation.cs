using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace lanvaRix.Engine;

/// <summary>
/// Registers file associations in the per-user class registry (HKCU\Software\Classes) and
/// notifies the shell so that the icon/type change is applied immediately.
/// </summary>
public static class FileAssociation
{
    /// <summary>SHCNF_IDLIST: no parameters required when called with SHCNE_ASSOCCHANGED.</summary>
    private const uint SHCNF_IDLIST = 0;

    [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
    private static extern void SHChangeNotify(int wEventId, uint uFlags, nint dwItem1, nint dwItem2);

    /// <summary>
    /// Registers <paramref name="extension"/> (with leading dot, e.g. ".hcxd") under
    /// HKCU\Software\Classes, with ProgId <paramref name="progId"/> holding a REG_SZ value of
    /// <paramref name="friendlyName"/>. Writes DefaultIcon = "&lt;app exe&gt;",0 and
    /// shell\open\command = "&lt;app exe&gt;" "%1" where the app path is
    /// Environment.ProcessPath.
    /// Afterwards SHChangeNotify(SHCNE_ASSOCCHANGED=0x08000000, SHCNF_IDLIST, 0, 0) is called
    /// (best effort; exceptions are swallowed).
    /// </summary>
    public static void Register(string extension, string friendlyName, string progId)
    {
        // Registration needs the executable path. Failing before any registry write avoids leaving
        // a ProgId that points nowhere.
        var exePath = Environment.ProcessPath
                      ?? throw new InvalidOperationException("Executable path could not be determined.");

        // All writes go under HKCU, so no elevation is needed and only the current user is
        // affected.
        using var progKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + progId);
        progKey.SetValue(null, friendlyName, RegistryValueKind.String);

        using var iconKey = progKey.CreateSubKey("DefaultIcon");
        iconKey.SetValue(null, $"\"{exePath}\",0", RegistryValueKind.String);

        using var cmdKey = progKey.CreateSubKey(@"shell\open\command");
        // The quotes around both the exe path and %1 keep paths that contain spaces intact as
        // single arguments.
        cmdKey.SetValue(null, $"\"{exePath}\" \"%1\"", RegistryValueKind.String);

        // The extension key is written last, so the extension only points at the ProgId after the
        // ProgId's icon and command keys exist.
        using var extKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + extension);
        extKey.SetValue(null, progId, RegistryValueKind.String);

        try
        {
            // 0x08000000 is SHCNE_ASSOCCHANGED. It makes the shell refresh icons and file types
            // without a restart.
            SHChangeNotify(0x08000000, SHCNF_IDLIST, nint.Zero, nint.Zero);
        }
        catch (Exception)
        {
            // Best effort - shell notification failure must not fail registration.
        }
    }

    /// <summary>
    /// Returns <c>true</c> only when <c>HKCU\Software\Classes\&lt;extension&gt;</c>
    /// has a default value equal to <paramref name="progId"/> and the ProgId's shell command
    /// (<c>HKCU\Software\Classes\&lt;progId&gt;\shell\open\command</c>) default value contains the current
    /// application path (case-insensitive). Does not modify the registry; access and I/O errors
    /// return <c>false</c>.
    /// </summary>
    public static bool IsRegistered(string extension, string progId)
    {
        try
        {
            var appPath = Environment.ProcessPath;
            if (appPath is null)
            {
                return false;
            }

            using var extKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + extension);
            // A missing key gives null, which never equals a non-null progId, so an absent
            // association returns false.
            if (extKey?.GetValue(null) as string != progId)
            {
                return false;
            }

            using var cmdKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + progId + @"\shell\open\command");
            var command = cmdKey?.GetValue(null) as string ?? string.Empty;

            // This is a substring test, so a command that points at a path containing the current
            // exe path also counts as registered.
            return command.Contains(appPath, StringComparison.OrdinalIgnoreCase);
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (IOException)
        {
            return false;
        }
    }
}
