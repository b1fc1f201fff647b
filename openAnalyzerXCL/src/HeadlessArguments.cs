using System.Globalization;
using System.Text.RegularExpressions;
using NordaRa.Handlers;

namespace HeadlessFramework
{
    /// <summary>
    /// The command line of openAnalyzerXCL as the help texts (T_HeadlessModeHelp…) describe it:
    /// COMMAND -p file [-cu culture] [-cwd folder] [-service] [-parN value] [-parNL list] [-parNDL delimiter]
    /// [-parNcu culture] [-parNfr format]; one ParameterArgsWrapper per parameter index N.
    /// </summary>
    internal class HeadlessArguments
    {
        public const string CommandExecute = "EXECUTE";
        public const string CommandParameters = "PARAMETERS";
        public const string CommandResults = "RESULTS";
        public const string CommandExportCatalog = "EXPORT-CATALOG";

        private static readonly Regex _parameterOption = new Regex(@"^-par(\d{1,9})(L|DL|cu|fr)?$", RegexOptions.IgnoreCase);

        public string Command { get; private set; }

        /// <summary>
        /// Full path (resolved against the working directory at start).
        /// </summary>
        public string ProjectFile { get; private set; }

        public string CultureName { get; private set; }

        /// <summary>
        /// Full path (resolved against the working directory at start), null when not given.
        /// </summary>
        public string WorkingDirectory { get; private set; }

        public bool IsService { get; private set; }

        public SortedDictionary<int, ParameterArgsWrapper> Parameters { get; } = new SortedDictionary<int, ParameterArgsWrapper>();

        /// <summary>
        /// Throws an ArgumentException with the text to print when the arguments do not fit.
        /// </summary>
        public static HeadlessArguments Parse(string[] args, LanguageHandler lang)
        {
            var errors = lang.AllText.Messages.Errors;
            var parsed = new HeadlessArguments();
            // per parameter index: option suffix ("", "L", "DL", "CU", "FR") -> value
            var parameterOptions = new SortedDictionary<int, Dictionary<string, string>>();

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (!arg.StartsWith("-"))
                {
                    if (parsed.Command != null)
                    {
                        throw new ArgumentException(errors.T_HeadlessModeWrongNumParams);
                    }
                    parsed.Command = arg.Trim().ToUpperInvariant();
                    continue;
                }
                if (arg.Equals("-service", StringComparison.OrdinalIgnoreCase))
                {
                    parsed.IsService = true;
                    continue;
                }

                if (!IsOption(arg))
                {
                    throw new ArgumentException(errors.T_HeadlessModeWrongNumParams);
                }
                // every other option takes the next argument as its value
                if (i + 1 >= args.Length || IsOption(args[i + 1]))
                {
                    throw new ArgumentException(string.Format(errors.T1_CMD_ParamError, arg));
                }
                string value = args[++i];

                Match parameterMatch = _parameterOption.Match(arg);
                if (parameterMatch.Success)
                {
                    int index = int.Parse(parameterMatch.Groups[1].Value, CultureInfo.InvariantCulture);
                    if (!parameterOptions.TryGetValue(index, out Dictionary<string, string> options))
                    {
                        parameterOptions[index] = options = new Dictionary<string, string>();
                    }
                    options[parameterMatch.Groups[2].Value.ToUpperInvariant()] = value;
                }
                else if (arg.Equals("-p", StringComparison.OrdinalIgnoreCase))
                {
                    parsed.ProjectFile = Path.GetFullPath(value);
                }
                else if (arg.Equals("-cu", StringComparison.OrdinalIgnoreCase))
                {
                    parsed.CultureName = value.Trim();
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        throw new ArgumentException(errors.T_ParamValueCwdEmpty);
                    }
                    parsed.WorkingDirectory = Path.GetFullPath(value);
                }
            }

            if (parsed.Command == null || parsed.ProjectFile == null)
            {
                throw new ArgumentException(errors.T_HeadlessModeWrongNumParams);
            }

            foreach (var (index, options) in parameterOptions)
            {
                bool isList = options.TryGetValue("L", out string listValue);
                var wrapper = new ParameterArgsWrapper(isList ? listValue : options.GetValueOrDefault(""));
                wrapper.IsList = isList;
                if (options.TryGetValue("DL", out string delimiter))
                {
                    wrapper.ListDelimiter = delimiter;
                }
                if (options.TryGetValue("CU", out string cultureName))
                {
                    try
                    {
                        wrapper.Culture = CultureInfo.GetCultureInfo(cultureName.Trim());
                    }
                    catch (CultureNotFoundException)
                    {
                        throw new ArgumentException(string.Format(errors.T2_HeadlessModeInvalidParamCultureName, cultureName, index));
                    }
                }
                wrapper.DateTimeParseFormat = options.GetValueOrDefault("FR");
                parsed.Parameters[index] = wrapper;
            }
            return parsed;
        }

        /// <summary>
        /// True when the argument is one of the options (a value such as "-5" is none).
        /// </summary>
        private static bool IsOption(string arg)
        {
            return _parameterOption.IsMatch(arg) || Regex.IsMatch(arg, "^-(p|cu|cwd|service|h)$", RegexOptions.IgnoreCase);
        }
    }
}
