/*
 * Runs the command-line mode without the main window. Help and argument parsing come first, then
 * the shared start-up in ProgramStart, then a check that the program licence allows the command
 * line, and last CommandRunner with the parsed arguments. Every failure before CommandRunner
 * prints a message and ends with exit code 1, while help ends with 0. The program folder is a
 * parameter of Run, so Main passes AppContext.BaseDirectory.
 */
using ApplicationLogic;
using ApplicationLogic.Helper;
using NordaRa.Handlers;

namespace HeadlessFramework
{
    /// <summary>
    /// openAnalyzerXCL: runs projects without the main window (commands and options: see PrintHelp).
    /// </summary>
    public static class Program
    {
        public const string SystemConfigFileName = ProgramStart.SystemConfigFileName;
        public const string NLogConfigFileName = ProgramStart.NLogConfigFileName;

        public static int Main(string[] args)
        {
            return Run(args, AppContext.BaseDirectory);
        }

        /// <summary>
        /// Start-up like the main window's: settings, language, logging and InitApplication (which stops without a
        /// program licence), then the command. The exit code is 0 on success.
        /// </summary>
        internal static int Run(string[] args, string applicationDir)
        {
            // the texts until the language file is read
            LanguageHandler lang = new LanguageHandler();
            // Help takes precedence over every other argument. No arguments at all, or "-h" in any
            // position and any letter case, prints the help and returns 0 before Parse runs, so
            // the other arguments are never checked.
            if (args.Length == 0 || args.Any(a => a.Equals("-h", StringComparison.OrdinalIgnoreCase)))
            {
                PrintHelp(lang);
                return 0;
            }

            HeadlessArguments arguments;
            try
            {
                // Parse reports bad arguments as ArgumentException. Its message is printed and the
                // run ends with 1 before any settings, language file or logging are read.
                arguments = HeadlessArguments.Parse(args, lang);
            }
            catch (ArgumentException e)
            {
                WriteLine(e.Message);
                return 1;
            }

            Application application = new Application();
            try
            {
                // The version passed on is this assembly's version.
                ProgramStart.InitApplication(application, applicationDir, typeof(Program).Assembly.GetName().Version, lang);
            }
            catch (Exception e)
            {
                // without a program licence the start ends here
                WriteLine(e.Message);
                return 1;
            }

            // A missing licence object is treated the same as a licence without the command-line
            // right: both print the no-licence text and end with 1.
            if (application.ApplicationLicense == null || !application.ApplicationLicense.IsCommandLineEnabled())
            {
                WriteLine(Application.LanguageHandler.AllText.Messages.Errors.T_NoProgramLicense);
                return 1;
            }

            // The value CommandRunner returns becomes the process exit code.
            return CommandRunner.Run(application, arguments);
        }

        internal static void PrintHelp(LanguageHandler lang)
        {
            var labels = lang.AllText.Labels;
            // the help lines keep their layout
            Console.WriteLine(labels.T_HeadlessModeHelpRequested);
            // string.Format puts Application.ApplicationVersion into the placeholder of the header
            // text.
            Console.WriteLine(string.Format(labels.T1_HeadlessModeHelpHeader, Application.ApplicationVersion));
            foreach (string line in new[]
                     {
                         labels.T_HeadlessModeHelpParamHelp, labels.T_HeadlessModeHelpExecuteProject, labels.T_HeadlessModeHelpGetParamInfo,
                         labels.T_HeadlessModeHelpGetResultInfo, labels.T_HeadlessModeHelpGetExportCatalog, labels.T_HeadlessModeHelpProjectFile,
                         labels.T_HeadlessModeHelpProjectCulture, labels.T_HeadlessModeHelpProjectExecuteWorkDir, labels.T_HeadlessModeHelpParamAndValues,
                         labels.T_HeadlessModeHelpListParam, labels.T_HeadlessModeHelpListParamCustomDelimiter, labels.T_HeadlessModeHelpListParamCulture,
                         labels.T_HeadlessModeHelpListParamFormat
                     })
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// Used for every failure message in Run. The text goes through
        /// ConsolePrintHelper.GetConsoleReadyMessageLine before it is printed.
        /// </summary>
        internal static void WriteLine(string message)
        {
            Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine(message, true));
        }
    }
}
