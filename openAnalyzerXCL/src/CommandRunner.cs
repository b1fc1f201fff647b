/*
 * Runs one headless command on a project and maps the outcome to an exit code of 0 or 1. Run loads
 * the project file and restores results backed up by frozen apps. It then applies the culture,
 * working-directory and parameter arguments before dispatching. That order is why every command
 * sees the assigned values. EXECUTE runs the project and, when the run did not fail, writes each
 * export setup as its own batch task, blocking in RunTask until the task ends. Any exception from
 * these steps, including the OAExceptions raised while applying arguments, is caught in Run,
 * printed by its message alone and returned as 1.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using NordaRa.Handlers;
using static HeadlessFramework.Program;

namespace HeadlessFramework
{
    /// <summary>
    /// What openAnalyzerXCL does behind the licence gate: load the project, apply -cu, -cwd and the -parN values,
    /// run the command.
    /// </summary>
    internal static class CommandRunner
    {
        public static int Run(Application application, HeadlessArguments arguments)
        {
            // The texts come from the static Application.LanguageHandler, not from the application
            // instance passed in.
            LanguageHandler.C_AllText texts = Application.LanguageHandler.AllText;
            try
            {
                Project project = Project.Load(arguments.ProjectFile, application);
                // Restoring before anything else lets RESULTS listings and EXECUTE exports see the
                // results of frozen apps.
                RestoreFrozenResults(project, texts);
                ApplyArguments(project, arguments, application, texts);

                switch (arguments.Command)
                {
                    case HeadlessArguments.CommandExecute:
                        return Execute(project, texts) ? 0 : 1;
                    case HeadlessArguments.CommandParameters:
                        PrintParameters(project);
                        return 0;
                    case HeadlessArguments.CommandResults:
                        PrintResults(project, arguments.IsService, texts);
                        return 0;
                    case HeadlessArguments.CommandExportCatalog:
                        WriteExportCatalog(project, texts);
                        return 0;
                    default:
                        // Command was upper-cased by the parser, so only names outside the four
                        // constants reach this line.
                        WriteLine(texts.Messages.Errors.T_HeadlessModeWrongNumParams);
                        return 1;
                }
            }
            catch (Exception e)
            {
                // Only the message is printed; the stack trace is not shown.
                WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Frozen apps keep their results as backups: they are read back so exports and listings see them.
        /// </summary>
        private static void RestoreFrozenResults(Project project, LanguageHandler.C_AllText texts)
        {
            // With nothing to restore, the node loop and the timing message are both skipped.
            if (project.ResultRestore.RestoreInfoDict.Count == 0)
            {
                return;
            }
            Stopwatch watch = Stopwatch.StartNew();
            foreach (AppNodeHandler node in project.AppNodes.Values)
            {
                node.ImportResultBackups();
            }
            WriteLine(string.Format(texts.Messages.Informations.T1_HeadlessModeResultRestoreHandlerDone, watch.Elapsed));
        }

        private static void ApplyArguments(Project project, HeadlessArguments arguments, Application application, LanguageHandler.C_AllText texts)
        {
            var errors = texts.Messages.Errors;
            // The same whitelist checks the -cu culture and every -parNcu culture.
            HashSet<string> cultureWhiteList = application.SystemSettings.GetRuntimeCultureInfoNamesWhiteList();

            if (!string.IsNullOrEmpty(arguments.CultureName))
            {
                CultureInfo culture;
                try
                {
                    // An unknown name throws CultureNotFoundException, which is reported with the
                    // name exactly as typed.
                    culture = CultureInfo.GetCultureInfo(arguments.CultureName);
                }
                catch (CultureNotFoundException)
                {
                    throw new OAException(string.Format(errors.T1_HeadlessModeInvalidProjectCultureName, arguments.CultureName));
                }
                // The normalized Name returned by the lookup is checked, not the raw argument.
                if (!cultureWhiteList.Contains(culture.Name))
                {
                    throw new OAException(string.Format(errors.T1_HeadlessModeProjectCultureNameWhitelist, arguments.CultureName));
                }
                project.ExecutionCultureName = culture.Name;
                WriteLine(string.Format(texts.Messages.Informations.T2_HeadlessModeSetProjectCulture, culture.Name, culture.DisplayName));
            }

            if (arguments.WorkingDirectory != null)
            {
                // The parser already made the path absolute; the directory must exist when the
                // command runs.
                if (!Directory.Exists(arguments.WorkingDirectory))
                {
                    throw new OAException(string.Format(errors.T1_ParamValueCwdInvalidDirecory, arguments.WorkingDirectory));
                }
                project.ProjectWorkingDirectory = arguments.WorkingDirectory;
            }

            if (arguments.Parameters.Count == 0)
            {
                // Without -parN options, the listing of assigned values is skipped too.
                return;
            }
            // Parameters is sorted, so indexes are applied in ascending order. When one index
            // throws, lower indexes already hold their new values, while Run returns 1.
            foreach (var (index, wrapper) in arguments.Parameters)
            {
                // N is a zero-based index into ProjectParameters: with three parameters, only
                // -par0 to -par2 are accepted. The parser's digits-only pattern rules out negative
                // indexes.
                if (index >= project.ProjectParameters.Count)
                {
                    throw new OAException(errors.T_HeadlessModeWrongNumParams);
                }
                BaseParameterSignature signature = project.ProjectParameters[index].GetParameterSignature(project);
                // A null signature also fails this test, hence the ToString fallback in the
                // message.
                if (signature is not IAssignableFromString assignable)
                {
                    throw new OAException(string.Format(errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch, signature?.DisplayName ?? project.ProjectParameters[index].ToString()));
                }
                if (wrapper.Culture != null && !cultureWhiteList.Contains(wrapper.Culture.Name))
                {
                    throw new OAException(string.Format(errors.T2_HeadlessModeParamCultureNameWhitelist, wrapper.Culture.Name, index));
                }
                string format = wrapper.DateTimeParseFormat;
                // An exact parse format is only accepted for date parameters.
                if (!string.IsNullOrEmpty(format) && signature is not DateParameterSignature)
                {
                    throw new OAException(string.Format(errors.T2_HeadlessModeFormatStringNoDateTimeParam, index, format));
                }

                // Culture precedence is the per-parameter -parNcu value, then the project's
                // execution culture, then the thread's current culture.
                CultureInfo culture = wrapper.Culture ?? project.GetCultureForExecution() ?? CultureInfo.CurrentCulture;
                // Old assignments are cleared first, so the argument replaces the stored values
                // rather than adding to them.
                signature.RemoveAllAssignments();
                // The choice is list or single value, each with or without an exact format. For
                // example, -par0L "a;b" -par0DL ";" with no -par0fr takes the AssignFromStringList
                // branch.
                if (wrapper.IsList && string.IsNullOrEmpty(format))
                {
                    assignable.AssignFromStringList(wrapper.ArgValueString, wrapper.ListDelimiter, project, culture);
                }
                else if (wrapper.IsList)
                {
                    assignable.AssignFromStringListParseExact(wrapper.ArgValueString, wrapper.ListDelimiter, project, culture, format);
                }
                else if (string.IsNullOrEmpty(format))
                {
                    assignable.AssignFromString(wrapper.ArgValueString, project, culture);
                }
                else
                {
                    assignable.AssignFromStringParseExact(wrapper.ArgValueString, project, culture, format);
                }
            }

            // This line is reached only after every index was assigned without error.
            WriteLine(texts.Labels.T_HeadlessModeAssignedParamValues);
            foreach (int index in arguments.Parameters.Keys)
            {
                WriteLine(FormatParameter(project, index));
            }
        }

        /// <summary>
        /// "-parN: node/parameter [kind] = value(s)".
        /// </summary>
        private static string FormatParameter(Project project, int index)
        {
            ParameterReference reference = project.ProjectParameters[index];
            BaseParameterSignature signature = reference.GetParameterSignature(project);
            // For example, DateParameterSignature gives "Date". A null signature gives a null
            // kind, printed as empty brackets.
            string kind = signature?.GetType().Name.Replace("ParameterSignature", string.Empty);
            // The display strings of all assignments are joined with "; ".
            string values = signature == null ? string.Empty : string.Join("; ", signature.Assignments.Select(a => a.DataObject?.GetValueDisplayString()));
            string description = string.IsNullOrWhiteSpace(signature?.DescriptionLocalized) ? string.Empty : " " + signature.DescriptionLocalized.Trim();
            // Falls back to the reference's ItemID when there is no signature, and prints nothing
            // for a missing node.
            return $"-par{index}: {reference.GetReferencedNode(project)?.DisplayName}/{signature?.DisplayName ?? reference.ItemID} [{kind}]{description} = {values}";
        }

        private static void PrintParameters(Project project)
        {
            // The loop index is the same N that a -parN option would use.
            for (int i = 0; i < project.ProjectParameters.Count; i++)
            {
                WriteLine(FormatParameter(project, i));
            }
        }

        /// <summary>
        /// Runs the project, then writes its export results. False when an app or an export failed.
        /// </summary>
        private static bool Execute(Project project, LanguageHandler.C_AllText texts)
        {
            Stopwatch watch = Stopwatch.StartNew();
            ProjectExecutor executor = new ProjectExecutor(project);
            executor.Execute();
            // a failed app stops its branch, marks the task as failed and holds its error as result
            List<AppNodeHandler> failedNodes = project.AppNodes.Values.Where(n => n.App.ExecutionStatus == BaseApp.Status.Failed).ToList();
            foreach (AppNodeHandler node in failedNodes)
            {
                // Prints each failed app with the exception messages held in its results, or the
                // result's display string when it holds no exception.
                WriteLine(node.DisplayName + ": " + string.Join(" | ", node.App.Results.Select(r => (r.DataObject as ExceptionDataObject)?.Exception?.Message ?? r.DataObject?.GetValueDisplayString())));
            }
            // Exports are written only when the executor reports no failed task; the failed apps
            // above are printed either way.
            bool succeeded = !executor.TaskFailed;
            if (succeeded)
            {
                succeeded = WriteExportResults(project, texts);
            }
            // The runtime covers the project run and the exports.
            WriteLine(string.Format(texts.Labels.T1_HeadlessModeRuntime, watch.Elapsed));
            return succeeded;
        }

        /// <summary>
        /// Writes every export result through ExportResultWriter_BatchMode; chart container files through the lanvaRix
        /// engine, PNG charts need the WPF renderer and are skipped.
        /// </summary>
        private static bool WriteExportResults(Project project, LanguageHandler.C_AllText texts)
        {
            var labels = texts.Labels;
            // Null setups are dropped, so the count printed and the numbers i + 1 refer to the
            // same list.
            List<ProjectResultExportSetupBase> setups = project.ExportResults.Where(s => s != null).ToList();
            WriteLine(string.Format(labels.T1_HeadlessModeExportResults, setups.Count));
            bool succeeded = true;
            for (int i = 0; i < setups.Count; i++)
            {
                ProjectResultExportSetupBase setup = setups[i];
                // The target path is resolved up front only for the messages. A setup without a
                // result reference passes null as the result.
                string targetFile = setup.GetResolvedTargetFilePath(project, setup.ResultReference?.GetCorrespondingResult(project));
                // PNG charts are skipped without counting as a failure.
                if (setup is ProjectResultExportSetupChart { Type: ProjectResultExportSetupChartType.PNG })
                {
                    WriteLine(string.Format(labels.T2_HeadlessModeExportResultPNGChartSkipped, i + 1, targetFile));
                    continue;
                }
                // The extension is printed without its dot and upper-cased, so ".csv" shows as
                // "CSV".
                WriteLine(string.Format(labels.T3_HeadlessModeExportResultWriting, i + 1, targetFile, setup.GetExtension().TrimStart('.').ToUpperInvariant()));

                Stopwatch watch = Stopwatch.StartNew();
                // One setup per task gives each export its own timing, message and failure state,
                // with chart container files produced by ChartContainerFileExporter.Write.
                CancelableFunctionTask<List<string>> task = ExportResultWriter_BatchMode.GetTask(new[] { setup }, project, null, ChartContainerFileExporter.Write);
                Exception failure = RunTask(task);
                // The first entry holds either the written path or an error text marked by one of
                // the two prefixes checked next.
                string written = task.GetResult()?.FirstOrDefault();
                // An export fails on a raised exception, on an empty result, or on a result
                // carrying an error or exception prefix.
                if (failure != null || written == null || written.StartsWith(ExportResultWriter_BatchMode.ErrorPrefix) || written.StartsWith(ExportResultWriter_BatchMode.ExceptionPrefix))
                {
                    // Prints the exception message when there is one, otherwise the returned error
                    // text.
                    WriteLine(string.Format(labels.T2_HeadlessModeExportResultWritingError, failure?.Message ?? written, targetFile));
                    succeeded = false;
                }
                else
                {
                    // FileInfo.Length is the file size in bytes. If no file exists at that path it
                    // throws, and Run then returns 1.
                    WriteLine(string.Format(labels.T2_HeadlessModeExportResultWritingDone, new FileInfo(written).Length, watch.Elapsed));
                }
            }
            // A failed export does not stop the loop, so every setup is attempted; the result is
            // false when any of them failed.
            return succeeded;
        }

        /// <summary>
        /// Starts the task and waits for its end; the exception it failed with, else null.
        /// </summary>
        private static Exception RunTask(BaseTask task)
        {
            using ManualResetEventSlim finished = new ManualResetEventSlim();
            // Set by the failure handler and read only after the wait returns.
            Exception failure = null;
            // Both handlers are attached before StartTask, so events raised as soon as the task
            // starts are not missed.
            task.TaskFailedEvent += (_, e) => failure = e.Exception;
            task.TaskFinishedEvent += (_, _) => finished.Set();
            task.StartTask();
            // Waits without a timeout until the finished event sets the signal.
            finished.Wait();
            return failure;
        }

        private static string GetExportCatalogPath(Project project)
        {
            // ChangeExtension with null strips the extension, so "D:\p\Plant.oap" gives
            // "D:\p\Plant_ExportCatalog.json".
            return Path.ChangeExtension(project.ProjectSaveFilePath, null) + "_ExportCatalog.json";
        }

        /// <summary>
        /// Lists the project results (with their values) and the export results; -service also writes the list as a
        /// JSON preview file beside the project.
        /// </summary>
        private static void PrintResults(Project project, bool isService, LanguageHandler.C_AllText texts)
        {
            var labels = texts.Labels;
            // The anonymous objects serve both the console lines and the JSON preview, so their
            // member names become the JSON keys.
            var projectResults = project.GetAvailableProjectResults()
                .Select(r => new { Name = r.ToString(project), Value = r.GetCorrespondingResult(project)?.DataObject?.GetValueDisplayString() })
                .ToList();
            var exportResults = project.ExportResults.Where(s => s != null)
                .Select(s => new { Name = s.GetDisplayName(project), Type = s.GetExtension().TrimStart('.').ToUpperInvariant(), TargetFile = s.GetResolvedTargetFilePath(project, s.ResultReference?.GetCorrespondingResult(project)) })
                .ToList();

            WriteLine(string.Format(labels.T_HeadlessModeResultsProjectResults, projectResults.Count));
            foreach (var result in projectResults)
            {
                // A null or empty value prints the name alone.
                WriteLine(string.Format(labels.T_HeadlessModeResultsEntry, string.IsNullOrEmpty(result.Value) ? result.Name : result.Name + " = " + result.Value));
            }
            WriteLine(string.Format(labels.T_HeadlessModeResultsExportResults, exportResults.Count));
            foreach (var result in exportResults)
            {
                WriteLine(string.Format(labels.T_HeadlessModeResultsExportEntry, result.Name, result.Type, " -> " + result.TargetFile));
            }
            // Only the catalog path is printed here; the EXPORT-CATALOG command is what writes
            // that file.
            WriteLine(string.Format(labels.T_HeadlessModeResultsExportCatalogEntry, GetExportCatalogPath(project)));

            if (isService)
            {
                // Written beside the project file as "<name>_Results.json", replacing any earlier
                // preview.
                string previewPath = Path.ChangeExtension(project.ProjectSaveFilePath, null) + "_Results.json";
                File.WriteAllText(previewPath, JsonSerializer.Serialize(new { ProjectResults = projectResults, ExportResults = exportResults, ExportCatalog = GetExportCatalogPath(project) },
                    new JsonSerializerOptions { WriteIndented = true }));
                WriteLine(string.Format(labels.T_HeadlessModeResultsPreviewWritten, previewPath));
            }
        }

        private static void WriteExportCatalog(Project project, LanguageHandler.C_AllText texts)
        {
            var labels = texts.Labels;
            string path = GetExportCatalogPath(project);
            WriteLine(labels.T_HeadlessModeExportResultsCatalogue + " " + path);
            // The catalog file is written even when the project has no export results.
            File.WriteAllText(path, new ProjectResultExportSetupJSONReporter(project.ExportResults, project).GetJSONReport());
            // This count includes null entries, which the other listings filter out.
            WriteLine(project.ExportResults.Count == 0 ? labels.T_HeadlessModeExportCatalogEmpty : string.Format(labels.T_HeadlessModeExportCatalogWritten, path));
        }
    }
}
