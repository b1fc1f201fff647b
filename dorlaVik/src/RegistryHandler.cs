using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace dorlaVik
{

/// <summary>
/// Keeps the first start date of the program. On Windows it lives in the registry
/// (HKCU\Software\dorlaVik, value FirstStartup); elsewhere in the file dorlaVik/FirstStartup under
/// the user's application data folder. Nothing stored gives null.
/// </summary>
public class RegistryHandler
{
    private const string RegistryKey = @"Software\dorlaVik";
    private const string ValueName = "FirstStartup";

    public string GetFirstStartupDate()
    {
        if (OperatingSystem.IsWindows()) {
            using (var oKey = Registry.CurrentUser.OpenSubKey(RegistryKey)) {
                return oKey?.GetValue(ValueName) as string;
            }
        }

        string sFile = GetStoreFile();
        return File.Exists(sFile) ? File.ReadAllText(sFile).Trim() : null;
    }

    public void SetFirstStartupDate(DateTime pdtDate)
    {
        string sValue = pdtDate.ToString("s", CultureInfo.InvariantCulture);

        if (OperatingSystem.IsWindows()) {
            using (var oKey = Registry.CurrentUser.CreateSubKey(RegistryKey)) {
                oKey.SetValue(ValueName, sValue);
            }
            return;
        }

        string sFile = GetStoreFile();
        Directory.CreateDirectory(Path.GetDirectoryName(sFile));
        File.WriteAllText(sFile, sValue);
    }

    private static string GetStoreFile()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "dorlaVik", ValueName);
    }
}
}
