using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.IOWrapper.Writer;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Helps to export results
    /// </summary>
    public static class ExportResultWriter_Table
    {
        /// <summary>
        /// Gets the task to write the result export file
        /// </summary>
        /// <param name="tblRes"></param>
        /// <param name="appHandler"></param>
        /// <param name="project"></param>
        /// <param name="resWrp"></param>
        /// <param name="tblSetup"></param>
        /// <param name="targetFile"></param>
        /// <returns>Returns the written file, or an exception message when exporting failed.</returns>
        public static NonCancelableFunctionTask<string> GetTask(TableReferenceResult tblRes, AppNodeHandler appHandler, Project project, BaseResultResultExportWrapper resWrp, ProjectResultExportSetupTable tblSetup, string targetFile)
        {
            var exportTask = new NonCancelableFunctionTask<string>();
            exportTask.Func = () =>
            {
                try
                {
                    // The task is passed on so the writers can raise progress and update events on
                    // it.
                    return WriteExportFile(tblRes, appHandler, project, resWrp, tblSetup, targetFile, exportTask);
                }
                catch (Exception exc)
                {
                    // Errors come back as a string result prefixed "EXCEPTION: " instead of being
                    // thrown, so callers must check the returned text before treating it as a
                    // path.
                    return $"EXCEPTION: {exc.Message}";
                }
            };
            return exportTask;
        }

        /// <summary>
        /// Important information:
        ///     - This method can also be called (with task = null) outside of the usual task scope to write the specified result export file, which allows to use it in multiple core projects...
        /// </summary>
        /// <param name="tblRes"></param>
        /// <param name="appHandler"></param>
        /// <param name="project"></param>
        /// <param name="resWrp"></param>
        /// <param name="tblSetup"></param>
        /// <param name="targetFile"></param>
        /// <param name="task"></param>
        /// <returns>Returns the written file. Returns null when nothing was written.</returns>
        public static string WriteExportFile(TableReferenceResult tblRes, AppNodeHandler appHandler, Project project, BaseResultResultExportWrapper resWrp, ProjectResultExportSetupTable tblSetup, string targetFile, NonCancelableFunctionTask<string> task = null)
        {
            // Stays null when tblSetup.Type matches none of the cases, so nothing is zipped and
            // the caller gets null.
            string renderedWrittenFile = null;

            int dimensionRows = 0;
            int dimensionCols = 0;

            // avoid double extension
            if (targetFile != null && targetFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }

                // Cuts at the last ".zip" only, so "a.zip" becomes "a" and ".zip" is added back
                // once when compressing; an existing archive at the old path is deleted first so a
                // failed export leaves no stale archive.
                targetFile = targetFile.Substring(0, targetFile.LastIndexOf(".zip", StringComparison.OrdinalIgnoreCase));
            }

            // When compressing, the format writer fills a temp file and the real name is used only
            // as the entry name inside the archive.
            string localTarget = tblSetup.CompressAfterExport ? Path.GetTempFileName() : targetFile;

            switch (tblSetup.Type)
            {
                case ProjectResultExportSetupTableType.OATable:

                    // Runs of whitespace in the result name are folded to single spaces so the
                    // status message stays on one line.
                    task?.RaiseUpdateEvent(
                        string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_SavingTable,
                        Regex.Replace(resWrp.Name, @"\s+", " ").Trim()), true);

                    renderedWrittenFile = WriteTableFile_OATable(tblRes, appHandler, localTarget, project, out dimensionRows, out dimensionCols);

                    break;

                case ProjectResultExportSetupTableType.CSV:

                    task?.RaiseUpdateEvent(
                        string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_SavingTable,
                        Regex.Replace(resWrp.Name, @"\s+", " ").Trim()), true);

                    renderedWrittenFile = WriteTableFile_Text(tblRes, project, localTarget, task, out dimensionRows, out dimensionCols);

                    break;

                case ProjectResultExportSetupTableType.JSON:

                    task?.RaiseUpdateEvent(
                        string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_SavingTable,
                        Regex.Replace(resWrp.Name, @"\s+", " ").Trim()), true);

                    renderedWrittenFile = WriteTableFile_JSON(tblRes, project, localTarget, task, out dimensionRows, out dimensionCols);

                    break;
            }

            // retrieve & set exact dimensions while rendering AFTER
            tblSetup.DimensionCols = dimensionCols;
            // Dimensions are written back even when nothing was exported; they stay 0 for an
            // unmatched type.
            tblSetup.DimensionRows = dimensionRows;

            // compress
            if (tblSetup.CompressAfterExport && !string.IsNullOrWhiteSpace(renderedWrittenFile) && File.Exists(renderedWrittenFile))
            {
                // everyhting good so far
                string finalFileName = FileHelper.CreateZipFile(targetFile + ".zip", new[] { (renderedWrittenFile, Path.GetFileName(targetFile)) });

                // Failing to delete the temp file must not fail an export whose archive already
                // exists.
                try { File.Delete(renderedWrittenFile); } catch { }

                // The archive's path replaces the temp file's; a failed zip has thrown already.
                renderedWrittenFile = finalFileName;
            }

            return renderedWrittenFile;
        }




        static string WriteTableFile_JSON(TableReferenceResult tblRes, Project project, string targetFile, NonCancelableFunctionTask<string> task, out int rowsWritten, out int colsWritten)
        {
            using (var writer = new OA_JSONTableWriter(tblRes, project, targetFile))
            {
                // The value returned by the JSON writer is passed straight back as the written
                // file.
                var lastTableName = writer.Write(task);

                rowsWritten = writer.RowsWritten;
                colsWritten = writer.ColsWritten;

                return lastTableName;
            }
        }



        /// <summary>
        /// Writes the table as a semicolon-separated text file
        /// </summary>
        /// <param name="tblRes"></param>
        /// <param name="project"></param>
        /// <param name="targetFile"></param>
        /// <param name="task"></param>
        /// <returns>The written file if it exists, null otherwise</returns>
        public static string WriteTableFile_Text(TableReferenceResult tblRes, Project project, string targetFile, NonCancelableFunctionTask<string> task, out int rowsWritten, out int colsWritten)
        {
            // Reads PropRef before anything else, so a missing reference throws before the
            // existing target file is deleted.
            _ = tblRes.PropRef;

            rowsWritten = 0;
            colsWritten = 0;

            // The old file is removed first so the final existence check reflects only this run.
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }

            using (LayoutedTableReader dbRead = new(tblRes.PropRef.GetReferencedNode(project), tblRes))
            {
                // Column count comes from the layouted reader, so it follows the effective layout.
                colsWritten = dbRead.ColumnCount();

                using (CSVWriter csvWri = new(targetFile, ";", System.Text.Encoding.UTF8, System.Globalization.CultureInfo.CurrentCulture))
                {
                    csvWri.WriteHeader(dbRead.GetHeaders());

                    // for progress
                    DateTime start = DateTime.Now;

                    // RowCount is read on every pass; records come sequentially from
                    // GetNextRecord, so the loop bound and the reader must agree.
                    for (int i = 0; i < dbRead.RowCount(); i++)
                    {
                        // progress
                        task?.RaiseProgressEvent(i, i, dbRead.RowCount(), start);

                        // write current record
                        csvWri.WriteRecord(dbRead.GetNextRecord());

                        rowsWritten++;
                    }
                }
            }

            if (File.Exists(targetFile))
            {
                return targetFile;
            }

            return null;
        }











        /// <summary>
        /// Exports only non-hidden columns under their display names as a database table backup,
        /// then moves the backup file to targetFile, overwriting it.
        /// </summary>
        static string WriteTableFile_OATable(TableReferenceResult tblRes, AppNodeHandler appHandler, string targetFile, Project project, out int rowsWritten, out int colsWritten)
        {
            string innerFileName = null;

            rowsWritten = 0;
            colsWritten = 0;

            var layout = LayoutHelper.GetEffectiveTableLayout(appHandler, tblRes);

            // first create a temporary copy of the source table...
            var tempSourceTable = project.Database.GetTable(tblRes.TableName).Clone(Guid.NewGuid().ToString());

            // ... and now create one that contains only the non-hidden columns
            List<string> toDoOrgNames = [];
            List<string> toDoNewNames = [];

            foreach (var col in layout.ColumnLayouts)
            {
                if (!col.Hidden)
                {
                    toDoOrgNames.Add(col.ColumnName);
                    // Names are kept in two parallel lists; RenameColumns relies on the same order
                    // and count as the columns picked.
                    toDoNewNames.Add(col.ColumnDisplayName);
                }
            }

            var conn = tempSourceTable.GetColumnConnector(toDoOrgNames);
            var dest = project.Database.CreateTable(Guid.NewGuid().ToString());

            dest.AddColumns(conn.GetColumns());
            // Renaming happens after the columns are added to dest, so dest ends up with display
            // names.
            conn.RenameColumns(toDoNewNames);

            colsWritten = dest.GetColumnCount();
            // Row count is taken from the clone, since dest gets only columns added here.
            rowsWritten = tempSourceTable.GetRowCount();

            // now we have updated display names AND only the non-hidden columns
            innerFileName = project.Database.BackupTable(dest.GetName());
            // The backup is written into the database backup location and moved out with
            // overwrite; both temp tables are dropped afterwards, and an exception before that
            // point leaves them behind.
            File.Move(Path.Combine(project.Database.GetBackupLocation(), innerFileName), targetFile, true);

            // and now remove the tables
            project.Database.DropTable(tempSourceTable);
            project.Database.DropTable(dest);

            if (File.Exists(targetFile))
            {
                return targetFile;
            }
            else
            {
                return null;
            }
        }
    }
}
