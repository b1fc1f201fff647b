/*
 * Writes a text result's string content to a UTF-8 file and can pack it into a zip archive.
 * GetTask wraps the work in a NonCancelableFunctionTask, whose function writes only when the
 * result's data object is a TextDataObject holding a non-blank string; any exception becomes a
 * returned "EXCEPTION: " message instead of propagating. WriteTextFile strips a trailing ".zip"
 * from the target, writes the content directly or to a temp file, and when compression is on hands
 * that temp file to FileHelper.CreateZipFile under the target's file name before deleting it.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;
using System;
using System.IO;
using System.Text;

namespace ApplicationLogic.Helper
{
    public static class ExportResultWriter_Text
    {
        /// <summary>
        /// Gets the task to write the text result export file
        /// </summary>
        /// <param name="txtRes"></param>
        /// <param name="txtSetup"></param>
        /// <param name="targetFile"></param>
        /// <returns>Returns the written file. Returns null when there is no text to write, or an exception message when exporting failed.</returns>
        public static NonCancelableFunctionTask<string> GetTask(TextResult txtRes, ProjectResultExportSetupText txtSetup, string targetFile)
        {
            var exportTask = new NonCancelableFunctionTask<string>();
            exportTask.Func = () =>
            {
                try
                {
                    // check data object
                    if (txtRes.DataObject is TextDataObject tdo)
                    {
                        if (tdo.Value is string txtContent && !string.IsNullOrWhiteSpace(txtContent))
                        {
                            return WriteTextFile(txtRes, txtSetup, targetFile, txtContent);
                        }
                    }
                }
                catch (Exception exc)
                {
                    return $"EXCEPTION: {exc.Message}";
                }
                
                // Reached when the data object is not a TextDataObject or its value is null, not a
                // string or only whitespace; the task then yields null and no file is created.
                return null;
            };

            return exportTask;
        }

        public static string WriteTextFile(TextResult txtRes, ProjectResultExportSetupText txtSetup, string targetFile, string content)
        {
            // avoid double extension
            if (targetFile != null && targetFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }

                // The stripped name becomes the archive entry name and ".zip" is appended again
                // when compressing, so "report.txt.zip" yields "report.txt.zip" rather than
                // "report.txt.zip.zip", while without compression the plain file is written as
                // "report.txt".
                targetFile = targetFile.Substring(0, targetFile.LastIndexOf(".zip", StringComparison.OrdinalIgnoreCase));
            }

            string localTarget = txtSetup.CompressAfterExport ? Path.GetTempFileName() : targetFile;

            using (StreamWriter writer = new StreamWriter(localTarget, false, Encoding.UTF8))
            {
                writer.Write(content);
            }

            if (!File.Exists(localTarget))
            {
                return null;
            }

            if (txtSetup.CompressAfterExport)
            {
                // The temp file gets an entry named after the target, e.g. "report.txt" inside
                // "report.txt.zip", instead of its random temp name.
                string finalFileName = FileHelper.CreateZipFile(targetFile + ".zip", new[] { (localTarget, Path.GetFileName(targetFile)) });

                // A failed temp cleanup is ignored so that the archive that was already written is
                // still returned.
                try { File.Delete(localTarget); } catch { }

                return finalFileName;
            }

            return targetFile;
        }
    }
}
