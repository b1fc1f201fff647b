/*
 * Builds zip archives from files on disk with SharpZipLib. The path-only overload pairs each path
 * with a null name and defers to the tuple overload, which adds each existing file as an entry
 * named by the given name (trimmed) or by the file's own name. Names that collide
 * case-insensitively get a numbered suffix from GetUniqueEntryName. Both overloads return null
 * without touching the disk when the target path is blank or the list is null or empty; otherwise
 * they return the target path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace ApplicationLogic.Helper
{
    public class FileHelper
    {
        /// <summary>
        /// DIRECT Variant to create zipped variant of a fil
        /// </summary>
        /// <param name="targetZipFilePath"></param>
        /// <param name="toDoFiles"></param>
        /// <returns></returns>
        public static string CreateZipFile(string targetZipFilePath, IEnumerable<string> toDoFiles)
        {
            if (string.IsNullOrWhiteSpace(targetZipFilePath) || toDoFiles == null || !toDoFiles.Any())
            {
                return null;
            }

            // A null name makes the tuple overload fall back to the file's own name for the entry.
            return CreateZipFile(targetZipFilePath, toDoFiles.Select(f => (f, (string)null)));
        }

        /// <summary>
        /// Paths auf originalName optional
        /// </summary>
        /// <param name="targetZipFilePath"></param>
        /// <param name="toDoFiles"></param>
        /// <returns></returns>
        public static string CreateZipFile(string targetZipFilePath, IEnumerable<(string path, string name)> toDoFiles)
        {
            if (string.IsNullOrWhiteSpace(targetZipFilePath) || toDoFiles == null || !toDoFiles.Any())
            {
                return null;
            }

            // A failure, including a partly written archive, is passed on to the caller, which
            // reports its message; the partial file is not removed.
            using (FileStream fs = File.Create(targetZipFilePath))
            {
                using (ZipOutputStream zipStream = new ZipOutputStream(fs))
                {
                    // Deflate levels run from 0 (store) to 9 (smallest output); 6 is a middle
                    // setting.
                    zipStream.SetLevel(6);

                    var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    foreach (var entry in toDoFiles)
                    {
                        string filePath = entry.path;
                        string originalName = entry.name;

                        // Blank or missing paths are skipped silently, so an archive with no
                        // entries can be created and its path still returned.
                        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                        {
                            continue;
                        }

                        var fi = new FileInfo(filePath);

                        string entryName = !string.IsNullOrWhiteSpace(originalName)
                            ? originalName.Trim()
                            : fi.Name;

                        // Because the set ignores case, "Data.csv" and "data.csv" count as the
                        // same name and the second becomes "data (2).csv".
                        entryName = GetUniqueEntryName(entryName, usedNames);
                        usedNames.Add(entryName);

                        var entry2 = new ZipEntry(entryName)
                        {
                            DateTime = fi.LastWriteTime,
                            Size = fi.Length
                        };

                        zipStream.PutNextEntry(entry2);

                        using (FileStream inStream = File.OpenRead(filePath))
                        {
                            inStream.CopyTo(zipStream);
                            zipStream.CloseEntry();
                        }
                    }
                    return targetZipFilePath;
                }
            }
        }

        /// <summary>
        /// Numbering starts at 2 and counts up past taken names: with "a.csv" and "a (2).csv"
        /// already used, the result is "a (3).csv". It only checks the set; the caller records the
        /// returned name.
        /// </summary>
        private static string GetUniqueEntryName(string fileName, HashSet<string> usedNames)
        {
            if (!usedNames.Contains(fileName))
            {
                return fileName;
            }

            string baseName = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);

            int counter = 2;
            string candidate;

            do
            {
                candidate = $"{baseName} ({counter}){ext}";
                counter++;
            }
            while (usedNames.Contains(candidate));

            return candidate;
        }

    }
}
