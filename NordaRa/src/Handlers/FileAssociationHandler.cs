/*
 * Keeps a per-user file association in the registry in step with the values set on this object.
 * The properties and AddCommand fill one FileType value. IsUpToDate reads back the extension key,
 * the ProgID key, its DefaultIcon and each shell command key and compares them with that value,
 * while Create writes the same keys. Both read the state at call time, so set the properties and
 * add the commands first.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace NordaRa.Handlers
{
    /// <summary>
    /// Registers a file extension for the current user (HKCU\Software\Classes): the extension
    /// points at a ProgID named after ProperName, which holds FullName, the icon and the shell
    /// commands. Windows only; elsewhere IsUpToDate and Create throw PlatformNotSupportedException.
    /// </summary>
    public class FileAssociationHandler
    {
        private const string ClassesRoot = @"Software\Classes\";
        private FileType _fileType;

        public FileAssociationHandler()
        {
            // Captions and Commands are parallel lists: the caption at index i names the shell
            // verb whose command line sits at index i of Commands.
            _fileType.Commands.Captions = new ArrayList();
            _fileType.Commands.Commands = new ArrayList();
        }

        public string Extension
        {
            get { return _fileType.Extension; }
            set { _fileType.Extension = value; }
        }

        public string FullName
        {
            get { return _fileType.FullName; }
            set { _fileType.FullName = value; }
        }

        public string ProperName
        {
            get { return _fileType.ProperName; }
            set { _fileType.ProperName = value; }
        }

        public string IconPath
        {
            get { return _fileType.IconPath; }
            set { _fileType.IconPath = value; }
        }

        /// <summary>
        /// Adding to both lists in one call keeps their indexes aligned, which the registry loops
        /// rely on.
        /// </summary>
        public void AddCommand(string psCaption, string psCommand)
        {
            _fileType.Commands.Captions.Add(psCaption);
            _fileType.Commands.Commands.Add(psCommand);
        }

        /// <summary>
        /// The ProgID is ProperName itself. It serves both as the extension key's default value and
        /// as the name of the key that holds FullName.
        /// </summary>
        private string ProgId => ProperName;

        /// <summary>
        /// The icon is stored as path and index joined by a comma. For example, "app.exe" with
        /// index 0 gives "app.exe,0".
        /// </summary>
        private string IconValue => IconPath + "," + _fileType.IconIndex;

        /// <summary>
        /// True when the extension, the ProgID's name and icon and every command are registered as
        /// set here.
        /// </summary>
        public bool IsUpToDate()
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("File associations are registered on Windows only.");

            using (RegistryKey extKey = Registry.CurrentUser.OpenSubKey(ClassesRoot + Extension))
            {
                // A missing key, or a default value that is not a string (the cast then yields
                // null), counts as out of date. The comparison is case-sensitive.
                if (extKey == null || !string.Equals(extKey.GetValue("") as string, ProgId))
                    return false;
            }
            using (RegistryKey progKey = Registry.CurrentUser.OpenSubKey(ClassesRoot + ProgId))
            {
                if (progKey == null || !string.Equals(progKey.GetValue("") as string, FullName))
                    return false;
                using (RegistryKey iconKey = progKey.OpenSubKey("DefaultIcon"))
                {
                    if (iconKey == null || !string.Equals(iconKey.GetValue("") as string, IconValue))
                        return false;
                }
                // Only the commands added here are checked, so other verbs already under the
                // ProgID do not make it out of date.
                for (int i = 0; i < _fileType.Commands.Captions.Count; i++)
                {
                    using (RegistryKey cmdKey = progKey.OpenSubKey(@"shell\" + _fileType.Commands.Captions[i] + @"\command"))
                    {
                        if (cmdKey == null || !string.Equals(cmdKey.GetValue("") as string, (string)_fileType.Commands.Commands[i]))
                            return false;
                    }
                }
            }
            return true;
        }

        public void Create()
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("File associations are registered on Windows only.");

            // CreateSubKey opens the key if it already exists, and SetValue overwrites, so calling
            // Create again rewrites the same values. Verbs already under the ProgID are left in
            // place.
            using (RegistryKey extKey = Registry.CurrentUser.CreateSubKey(ClassesRoot + Extension))
            {
                extKey.SetValue("", ProgId);
            }
            using (RegistryKey progKey = Registry.CurrentUser.CreateSubKey(ClassesRoot + ProgId))
            {
                progKey.SetValue("", FullName);
                using (RegistryKey iconKey = progKey.CreateSubKey("DefaultIcon"))
                {
                    iconKey.SetValue("", IconValue);
                }
                for (int i = 0; i < _fileType.Commands.Captions.Count; i++)
                {
                    using (RegistryKey cmdKey = progKey.CreateSubKey(@"shell\" + _fileType.Commands.Captions[i] + @"\command"))
                    {
                        cmdKey.SetValue("", (string)_fileType.Commands.Commands[i]);
                    }
                }
            }
        }
    }
}
