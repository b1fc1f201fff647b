using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Writing results as export files by using setups (batch mode)
    /// </summary>
    public static class ExportResultWriter_BatchMode
    {
        /// <summary>
        /// Prefix for a log that describes that export of a result setup hasn't been successful
        /// </summary>
        public const string ErrorPrefix = "ERROR: ";
        /// <summary>
        /// Prefix for a log that describes an exception during export of a result setup
        /// </summary>
        public const string ExceptionPrefix = "EXCEPTION: ";
        /// <summary>
        /// Prefix for a log about cancelled export of a not-processed setup
        /// </summary>
        public const string CancelledPrefix = "CANCELLED: ";


        /// <summary>
        /// Gets export task (List<string> as result)
        /// </summary>
        /// <param name="toDoSetups"></param>
        /// <param name="project"></param>
        /// <param name="pngChartExporter"></param>
        /// <param name="containerFileExporter"></param>
        /// <returns></returns>
        public static CancelableFunctionTask<List<string>> GetTask(
            IEnumerable<ProjectResultExportSetupBase> toDoSetups,
            Project project,
            Func<ChartResult, ProjectResultExportSetupChart, string, string> pngChartExporter = null,
            Func<ChartResult, ProjectResultExportSetupChart, string, string> containerFileExporter = null
            )
        {
            // Nothing runs here; the batch only executes when the caller starts the returned task,
            // and the setups are enumerated at that point.
            CancelableFunctionTask<List<string>> task = new CancelableFunctionTask<List<string>>();

            //Define task function
            task.Func = (token) =>
            {
                var errorsAndAdditionalInformation = new List<string>();
                // Missing input yields an empty list, which looks the same as a run with nothing
                // to report.
                if (toDoSetups == null || project == null) return errorsAndAdditionalInformation;
                // Null setups are dropped before counting, so progress totals and the cancelled
                // list refer only to real setups.
                List<ProjectResultExportSetupBase> setupsToBeWritten = toDoSetups.Where(s => s != null).ToList();
                int numberOfSetups = setupsToBeWritten.Count;
                DateTime startTime = DateTime.Now;
                
                // j is declared outside the loop so that, after a cancel, it marks the first setup
                // never started.
                int j = 0;
                for (; j < numberOfSetups; j++)
                {
                    // Cancellation is only checked between setups; a setup already running is
                    // finished and reported normally.
                    if (token.IsCancellationRequested) break;

                    var setup = setupsToBeWritten[j];
                    string resultNameWithReference = (setup.ResultReference?.ToString() ?? "?");
                    // The target path is resolved here only for messages; ExportSingleSetup
                    // resolves it again for the actual write.
                    string resolvedFilePath = (setup.GetResolvedTargetFilePath(project, setup.ResultReference?.GetCorrespondingResult(project)) ?? "?");
                    task.RaiseUpdateEvent(string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_ExportResultBatchModeExporting, resultNameWithReference), false);
                    // Progress is reported before the work on item j, so it runs from 0 to n-1
                    // during the loop and reaches n only in the final report.
                    task.RaiseProgressEvent(j, j, numberOfSetups, startTime);
                    //=>: (prevent that the last setup is shown redundant as an own percent step)

                    try
                    {
                        // Applying setup
                        string exportTargetFilePathWithoutEnding = ExportSingleSetup(setup, project, pngChartExporter, containerFileExporter);
                        // => null if the setup cannot be handled (not supported type or invalid settings, eg. invalid filepath)

                        if (!string.IsNullOrWhiteSpace(exportTargetFilePathWithoutEnding))
                        {                            
                            // On success, the entry is the bare written path with no prefix;
                            // callers tell outcomes apart by ErrorPrefix, ExceptionPrefix and
                            // CancelledPrefix.
                            errorsAndAdditionalInformation.Add(exportTargetFilePathWithoutEnding);
                            // (>= with info)
                        }
                        else
                        {
                            // A null or blank return covers an unsupported type, an invalid
                            // reference or path, and a missing exporter delegate alike.
                            errorsAndAdditionalInformation.Add(ErrorPrefix + string.Format("{0} | {1}", resolvedFilePath, resultNameWithReference));
                            // (!!! >= export task but failure)
                        }
                    }
                    catch (Exception ex)
                    {
                        //Error occurred
                        errorsAndAdditionalInformation.Add(ExceptionPrefix + string.Format("{0} | {1} | {2}", resolvedFilePath, resultNameWithReference, ex.Message));
                    }
                }

                //If not all have been proceeded: add information
                for (int k = j; k < numberOfSetups; k++)
                {
                    // Each setup not processed after a cancel gets one CANCELLED entry, so the
                    // list always has exactly one entry per non-null setup.
                    string cancelledString = string.Format("{0} | {1}", setupsToBeWritten[k].GetResolvedTargetFilePath(project, setupsToBeWritten[k].ResultReference?.GetCorrespondingResult(project)), (setupsToBeWritten[k].ResultReference?.ToString() ?? "?"));
                    errorsAndAdditionalInformation.Add(CancelledPrefix + cancelledString);                    
                }
                // A final 100 % report is always sent, even after a cancellation.
                task.RaiseProgressEvent(numberOfSetups, numberOfSetups, numberOfSetups, startTime);

                return errorsAndAdditionalInformation;
            };

            return task;
        }

        /// <summary>
        /// Returns the written path, or null when nothing was written; any exception propagates to
        /// the batch loop, which records it.
        /// </summary>
        private static string ExportSingleSetup(ProjectResultExportSetupBase setup, Project project, Func<ChartResult, ProjectResultExportSetupChart, string, string> pngChartExporter, Func<ChartResult, ProjectResultExportSetupChart, string, string> containerFileExporter)
        {
            //Check reference validity
            if (setup?.ResultReference == null || setup.ResultReference.IsNullReference) return null;
            //Get corresponding base result
            BaseResult baseResult = setup.ResultReference.GetCorrespondingResult(project);
            // A reference that no longer resolves to a result counts as a normal failure, not as
            // an exception.
            if (baseResult == null) return null;
            // the writers reach the result's node through its reference
            baseResult.SetPropertyReference(setup.ResultReference);
            //Get resolved target file path
            string targetFile = setup.GetResolvedTargetFilePath(project, baseResult);
            if (string.IsNullOrWhiteSpace(targetFile)) return null;
            //Proceed
            string exportTargetFilePathWithoutEnding = null;
            // A case matches only if both the setup type and the result type fit; a mismatch falls
            // through with the path still null and is reported as a failure.
            switch (setup)
            {
                //Table
                case ProjectResultExportSetupTable tableSetup when baseResult is TableReferenceResult result:
                    {
                        AppNodeHandler node = setup.ResultReference.GetReferencedNode(project);
                        var exportSetupWrapper = new BaseResultResultExportWrapper(tableSetup, project);
                        // Tables also need the referenced tree node besides the result.
                        exportTargetFilePathWithoutEnding = ExportResultWriter_Table.WriteExportFile(result, node, project, exportSetupWrapper, tableSetup, targetFile);
                    }
                    break;

                //Chart
                case ProjectResultExportSetupChart chartSetup when baseResult is ChartResult chartResult:
                    {
                        switch (chartSetup.Type)
                        {
                            case ProjectResultExportSetupChartType.PNG:
                                // When the optional delegate is not supplied, the result is null
                                // and is reported as a failure rather than an exception.
                                exportTargetFilePathWithoutEnding = pngChartExporter?.Invoke(chartResult, chartSetup, targetFile);
                                break;
                            case ProjectResultExportSetupChartType.ContainerFile:
                                exportTargetFilePathWithoutEnding = containerFileExporter?.Invoke(chartResult, chartSetup, targetFile);
                                break;
                            default:
                                // Every other chart type uses the built-in chart writer.
                                exportTargetFilePathWithoutEnding = ExportResultWriter_Chart.WriteExportFile(chartResult, chartSetup, targetFile);
                                break;
                        }
                    }
                    break;

                //Text
                case ProjectResultExportSetupText textSetup when baseResult is TextResult textResult && 
                    textResult.DataObject is DataObjects.TextDataObject textStringObject &&
                    textStringObject.Value is string text && !string.IsNullOrWhiteSpace(text):
                    {
                        // Empty or whitespace-only text is not exported and is reported as a
                        // failure.
                        exportTargetFilePathWithoutEnding = ExportResultWriter_Text.WriteTextFile(textResult, textSetup, targetFile, text);
                    }
                    break;
                
                //Filereference (attached file is copied and optionally compressed)
                case ProjectResultExportSetupFile fileSetup when baseResult is FileReferenceResult fileRefResult:
                    {
                        // The target path is passed on as resolved; ExportFileSetup may change its
                        // ".zip" ending.
                        exportTargetFilePathWithoutEnding = ExportFileSetup(fileSetup, targetFile);
                    }
                    break;
            }

            //Finally: if a result is there: set information for lastly created file within result setup
            if (!string.IsNullOrWhiteSpace(exportTargetFilePathWithoutEnding))
            {
                // The setup is only updated on success, so it keeps its previous file info after a
                // failure.
                setup.SetWrittenFileInfo(exportTargetFilePathWithoutEnding);
            }
            return exportTargetFilePathWithoutEnding;
        }

        private static string ExportFileSetup(ProjectResultExportSetupFile fileSetup, string targetFile)
        {
            // The existence check uses the untrimmed path, while the copy below uses the trimmed
            // path.
            if (string.IsNullOrEmpty(fileSetup.FilePath) || !System.IO.File.Exists(fileSetup.FilePath)) return null;

            //Check if compression is needed
            bool compress = fileSetup.CompressAfterExport && !fileSetup.FilePath.Trim().EndsWith(@".zip", StringComparison.OrdinalIgnoreCase);

            // If targetfile is a zip file: Delete file and set file path as if no compression should be done
            if (compress && targetFile.EndsWith(@".zip", StringComparison.OrdinalIgnoreCase))
            {
                // When compressing, any existing ".zip" target is deleted before the ending is
                // stripped; the ".zip" is added back by the compression step.
                if (System.IO.File.Exists(targetFile)) System.IO.File.Delete(targetFile);
                // Cuts at the last ".zip", so "out.zip" becomes "out" and "a.zip.zip" becomes
                // "a.zip".
                targetFile = targetFile.Substring(0, targetFile.LastIndexOf(@".zip", StringComparison.OrdinalIgnoreCase));
            }

            // create temp file (if compressed) and copy attached file to it (or directly the target file)
            string tmpTargetFile = compress ? System.IO.Path.GetTempFileName() : targetFile;
            // Overwrite is allowed, so an earlier export to the same target is replaced.
            System.IO.File.Copy(fileSetup.FilePath.Trim(), tmpTargetFile, true);

            // if compress is used: create zip file with temp file content and delete temp file;
            // return zip file name if this procedure has been successful or (otherwise or if no compression is used) return tmpNewFile
            if (compress && System.IO.File.Exists(tmpTargetFile))
            {
                // The entry inside the archive takes the target's file name, not the random temp
                // name.
                string zipFilePath = ApplicationLogic.Helper.FileHelper.CreateZipFile(targetFile + @".zip", new[] { (tmpTargetFile, System.IO.Path.GetFileName(targetFile)) });
                // A temp file that cannot be deleted does not fail an export that already
                // succeeded.
                try { System.IO.File.Delete(tmpTargetFile); } catch { }
                return zipFilePath;
            }
            else if (!System.IO.File.Exists(targetFile))
            {
                // return null if creation of target file used directly has not been successful
                return null;
            }
            // An uncompressed copy returns the target path as resolved.
            return targetFile;
        }
    }
}
