using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Class for environment/runtime/platform specific handling
    /// </summary>
    public class EnvironmentHelper
    {
        #region ========== General Application Path handling ==========

        /// <summary>
        /// Gets the directory the (application logic) assembly is placed in.
        /// Returns string.Empty if assembly path or the assembly directory could not be determined
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyDirectory()
        {
            //Get assembly path
            string assemblyPath = Assembly.GetExecutingAssembly().Location;
            // Location is an empty string for assemblies loaded from a byte array or bundled into
            // a single file, so an empty result here means "unknown" rather than the current
            // directory.
            if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath)) return string.Empty;

            //Extract path from file-path
            return Path.GetDirectoryName(assemblyPath);
        }

        /// <summary>
        /// Both separators are always split on, whatever the platform, so a path stored on Windows
        /// still joins correctly on Linux and the reverse.
        /// </summary>
        private static char[] pathSplitCharacters = new char[] { '/', '\\' };

        /// <summary>
        /// Combines path splitted by any / or \ and unifies into platform specific path
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="additional"></param>
        /// <returns></returns>
        public static string PathCombineCrossPlatform(string basePath, params string[] additional)
        {
            //Split paths
            string[][] additionalSplittedArrays = additional
                .Select((s) => s.Split(pathSplitCharacters, StringSplitOptions.RemoveEmptyEntries))
                .ToArray();

            //Create array of single content paths
            string[] allPaths = new string[additionalSplittedArrays.Sum((arr) => arr.Length) + 1];

            //Remove last character if needed
            if (basePath.EndsWith(pathSplitCharacters[0]) || basePath.EndsWith(pathSplitCharacters[1]))
            {
                // Only one trailing separator is dropped; "C:\data\\" keeps one and would still
                // end with a separator.
                basePath = basePath.Substring(0, basePath.Length - 1);
            }

            //Add base path
            //  unify path content
            foreach (char separationChar in pathSplitCharacters.Where((c) => c != Path.DirectorySeparatorChar))
            {
                // Only the base path is normalised here; the additional parts need no replacing
                // because they were split on both separators and contain none.
                basePath = basePath.Replace(separationChar, Path.DirectorySeparatorChar);
            }
            // Slot 0 is reserved for the base path; the array was sized as the count of all split
            // segments plus one for it.
            allPaths[0] = basePath;

            //Add additional paths to combination
            int additionalCounter = 0;
            // Each additional argument is flattened into its segments in order, so ("a/b", "c")
            // fills slots 1 to 3 with "a", "b", "c". Empty segments were removed by the split, so
            // "a//b" yields two entries, not three.
            foreach (string[] splittedArray in additionalSplittedArrays)
            {
                foreach (string splittedPath in splittedArray)
                {
                    additionalCounter++;
                    // Pre-increment leaves slot 0 untouched and ends at exactly the last index of
                    // the array.
                    allPaths[additionalCounter] = splittedPath;
                }
            }

            //Finally combine path
            return Path.Combine(allPaths);
        }

        #endregion


        #region ========== Get components ==========

        /// <summary> Gets the name of the current user (without suffixes, always uppercase) </summary>
        public static string GetCurrentUserName()
        {
            //Get OS platform
            var platform = GetOSPlatform();

            //Get user name
            string userName = Environment.UserName;
            // Platforms other than Windows and Linux, as well as a blank user name, fall through
            // to the failure string.
            if (!string.IsNullOrWhiteSpace(userName))
            {
                // A platform of OSX or FreeBSD is never normalised here, even with a valid user
                // name.
                if (platform == OSPlatform.Windows)
                    return GetWindowsUserName(userName);
                else if (platform == OSPlatform.Linux)
                    return GetLinuxUserName(userName);
            }

            // Return failure string
            return "_!UNKNOWN_USER!_";
        }
        /// <summary>
        /// Drops an optional "DOMAIN\" prefix: "CORP\jdoe" gives "JDOE". Without a backslash,
        /// IndexOf gives -1, so the whole name is kept.
        /// </summary>
        private static string GetWindowsUserName(string input) => !string.IsNullOrWhiteSpace(input) ? // if non-empty input:
            input.Substring(input.IndexOf(@"\") + 1).ToUpper() : // return substring after '\' and convert to upper letters
            input; // otherwise return input unchanged
        private static string GetLinuxUserName(string input) => !string.IsNullOrWhiteSpace(input) ? // if non-empty input:
            input.ToUpper() : // convert to upper letters
            input; // otherwise return input unchanged

        /// <summary> Returns the OSPlatform of the current operating system </summary>
        public static OSPlatform GetOSPlatform()
        {
            // The order of checks decides the result if more than one ever matched; unknown
            // platforms are reported as Windows, so callers cannot tell them apart.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return OSPlatform.Windows;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return OSPlatform.Linux;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return OSPlatform.OSX;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD))
                return OSPlatform.FreeBSD;
            else return OSPlatform.Windows; // default
        }

        /// <summary> Returns the OSPlatform and the OSPlatform's framework of the current operating system </summary>
        /// <returns>%1 : OS platform name ("Windows", "Linux", "OSX", "FreeBSD", "???")<br />%2 : OS platform description ("???" if unknown)<br />%3 : OS platform framework description ("???" if unknown)</returns>
        public static Tuple<string, string, string> GetCurrentOSPlatformFrameworkInfo()
        {
            // "???" stays in place if the runtime query throws; each query is guarded separately
            // so that one failure does not hide the other value.
            string platformFramework = "???";
            string platformDescription = "???";
            try { platformFramework = RuntimeInformation.OSDescription; } catch { }
            try { platformDescription = RuntimeInformation.FrameworkDescription; } catch { }

            // The second tuple item is the OS description and the third the framework description,
            // despite the local names being swapped.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return new Tuple<string, string, string>("Windows", platformFramework, platformDescription);
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return new Tuple<string, string, string>("Linux", platformFramework, platformDescription);
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return new Tuple<string, string, string>("OSX", platformFramework, platformDescription);
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD))
                return new Tuple<string, string, string>("FreeBSD", platformFramework, platformDescription);
            // On an unrecognised platform, the already gathered descriptions are discarded and all
            // three items are "???".
            return new Tuple<string, string, string>("???", "???", "???"); // default (unknown)
        }

        #endregion


        #region ========== Checks if OS platform is the given OS ==========

        /// <summary>
        /// Unlike GetOSPlatform, these checks have no Windows fallback, so on an unknown platform
        /// all four are false.
        /// </summary>
        public static bool IsOSPlatform_Windows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        public static bool IsOSPlatform_Linux => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        public static bool IsOSPlatform_OSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        public static bool IsOSPlatform_FreeBSD => RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD);

        #endregion
    }
}
