using ApplicationLogic.Exceptions;
using ApplicationLogic.Tasks;
using NLog;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ApplicationLogic;

/// <summary>
///  Implements the conversion functions for multi-step project conversion. The static
///  dictionary <see cref="Conversions"/> links two project versions and the corresponding
///  method that implements the conversion. Please note the importance of the naming of the
///  conversion methods, which is strictly following the schema:
///  <seealso cref="ConvertTo"/> + '<diget separator>|<minor|patch>_<toVersion>[_<task>]'
/// </summary>
internal class ProjectConverter
{
    #region Private Fields
    static Logger _Logger = LogManager.GetLogger("OA");

    #region User-defined conversion steps ...

    /// <summary>
    /// Each step maps a source version to a method that returns the next version and the rewritten
    /// text. Convert chains these steps by following the returned versions.
    /// </summary>
    static Dictionary<string, Func<string, BaseNonCancelableTask, (string newVersion, string serializedProject)>> Conversions = new()
    {
        {"1.0", ConvertTo1_1 },
        {"1.1", ConvertTo1_2 },
    };
    #endregion

    #endregion

    #region Public Methods
    /// <summary>
    /// A public static method that allows to check ahead of converting a project
    /// if the application in a specific version is able to perform the required
    /// conversion.
    /// </summary>
    /// <param name="fromVersion">String with version in form 'mayor.minor'</param>
    /// <param name="toVersion">String with version in form 'mayor.minor'</param>
    /// <returns>Returns the number of required conversion steps</returns>
    public static int GetRequiredConversionSteps(string fromVersion, string toVersion)
    {
        // Expects "major.minor". A missing part throws IndexOutOfRangeException and a non-number
        // throws FormatException.
        string[] fromvparts = fromVersion.Split(@".");

        int fromMayor = int.Parse(fromvparts[0]);
        int fromMinor = int.Parse(fromvparts[1]);

        string[] tovparts = toVersion.Split(@".");

        int toMayor = int.Parse(tovparts[0]);
        int toMinor = int.Parse(tovparts[1]);

        // Each major step counts as 10, and a minor decrease is clamped to 0. For example, 1.0 to
        // 2.3 gives 10 + 3 = 13, and 1.5 to 2.0 gives 10.
        return (toMayor - fromMayor) * 10 + Math.Max(toMinor - fromMinor, 0);
    }

    /// <summary>
    /// Initiates the project conversion and steps between conversions
    /// </summary>
    /// <param name="serializedProject">String with project data in older layout</param>
    /// <param name="fromVersion">Version from whcih the project has to be converted</param>
    /// <param name="toVersion">Version to which the project has to be converted</param>
    /// <param name="task">A <see cref="BaseNonCancelableTask"/> that enables UI updates</param>
    /// <returns>Returns a string holding the serialized project data</returns>
    /// <exception cref="OAException">Is thrown if the current version does not support project conversion</exception>
    internal static string Convert(string serializedProject, string fromVersion, string toVersion, BaseNonCancelableTask task)
    {
        // Recursion ends only when a step's returned version equals toVersion exactly. A target
        // the chain skips over keeps converting until no entry exists, and then throws.
        if (fromVersion == toVersion)
        {
            return serializedProject;
        }
        else
        {
            // Only versions listed as keys in Conversions can be converted from.
            if (!Conversions.ContainsKey(fromVersion))
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ConverterFromToDoesNotExist, fromVersion, toVersion), 100);
            }
            else
            {
                var conversionStep = Conversions[fromVersion]
                                     (serializedProject, task);
                var fvers = conversionStep.newVersion;
                var ser = conversionStep.serializedProject;
                return Convert(ser, fvers, toVersion, task);
            }
        }
    }
    #endregion

    #region Private/Internal Members

    /* ========================================================= *\
    |* User-defined code to implement conversion methods in here *|
    \* ========================================================= */

    /// <summary>
    ///  Please note:
    ///  This method converts the FilterSettings from a simple property string[] 
    ///  to the serializable <see cref="FilterSettings"/> that was introduced in 
    ///  version 3.5 and makes the code essentially Json serializable
    /// </summary>
    /// <param name="serializedProject"></param>
    /// <param name="task"></param>
    /// <returns></returns>
    static (string newVersion, string serializedProject) ConvertTo1_1(string serializedProject, BaseNonCancelableTask task)
    {
        _Logger.Info("Convert Project to Version 1.1");
        task.RaiseUpdateEvent(string.Format(Application.LanguageHandler.AllText.Messages.Informations.T2_ConvertProject, "1.0", "1.1"), true);

        StringBuilder prStAsBuilder = new StringBuilder(serializedProject);
        // Braces are doubled so the whole text can later serve as a string.Format template whose
        // only real placeholders are the {i} markers. The pass is applied twice, so every original
        // brace becomes four, and the final Format plus the Replace calls reduce them back.
        prStAsBuilder.Replace("{", "{{").Replace("}", "}}");
        _Logger.Debug("Escaped curly brackets");

        prStAsBuilder.Replace("{", "{{").Replace("}", "}}");
        _Logger.Debug("Escaped curly brackets");

        // Matches a FilterSettings block across lines, but continues past a newline only when the
        // next line starts with spaces followed by "<C". The 10-second timeout makes a runaway
        // match throw instead of hang.
        var rx = new System.Text.RegularExpressions.Regex("<FilterSettings(.|(\\n)(?=( +<C)))+\\n *<\\/FilterSettings>",
            System.Text.RegularExpressions.RegexOptions.Compiled,
            TimeSpan.FromSeconds(10));

        //BoolDataObject patterns have different layout
        string filterSettingsPattern = "<FilterSettings xsi:type=\"{0}\">" + Environment.NewLine +
                                       "   <Assignment xsi:type=\"ValueAssignment\">" + Environment.NewLine +
                                       "       <DataObject xsi:type=\"{1}\">" + Environment.NewLine +
                                       "           <Value xsi:type=\"xsd:{2}\">{3}</Value>" + Environment.NewLine +
                                       "       </DataObject>" + Environment.NewLine +
                                       "   </Assignment>" + Environment.NewLine +
                                       "   {4}" + Environment.NewLine +
                                       "   {5}" + Environment.NewLine +
                                       "</FilterSettings>" + Environment.NewLine;

        string filterSettingsPatternBoolean = "<FilterSettings xsi:type=\"BoolFilterSettings\">" + Environment.NewLine +
                                              "   {0}" + Environment.NewLine +
                                              "</FilterSettings>" + Environment.NewLine;

        System.Text.RegularExpressions.MatchCollection matches = rx.Matches(prStAsBuilder.ToString());
        _Logger.Debug(@$"Found {matches.Count} old FilterSettings that have to be replaced");

        string[] repl = new string[matches.Count];
        int i = 0;
        int shiftSize = 0;
        Stopwatch sw = new Stopwatch();

        DateTime st = DateTime.Now;

        foreach (System.Text.RegularExpressions.Match m in matches)
        {
            sw.Restart();
            _Logger.Debug(@$"Replacing {i + 1}. Match");
            // Match positions refer to the text before any edits. shiftSize tracks how much
            // shorter the builder has become from earlier replacements. For example, a 300-char
            // match replaced by "{0}" (3 chars) shortens the text by 297, which equals 300 - 2 -
            // 1.
            prStAsBuilder.Remove(m.Index - shiftSize, m.Length).Insert(m.Index - shiftSize, $"{{{i}}}");
            shiftSize += m.Length - 2 - i.ToString().Length;

            System.Text.RegularExpressions.Match filterType = System.Text.RegularExpressions.Regex.Match(m.Value, "\"\\w+\"");
            Match criteriaType = System.Text.RegularExpressions.Regex.Match(m.Value, @"<Criteria>\w*<\/Criteria>");
            ReadOnlySpan<char> filterVal = System.Text.RegularExpressions.Regex.Match(m.Value, @"<CompareValue>.+").Value.AsSpan().Trim();
            // Strips "<CompareValue>" (14 chars) and "</CompareValue>" (15 chars), so 29 in total.
            // This assumes the whole element sits on one line.
            filterVal = filterVal.Slice(14, filterVal.Length - 29);
            string compareVal = filterVal.ToString();

            if (filterType.Success)
            {
                var fType = filterType.Value.Trim('\"');
                switch (fType)
                {
                    case "TextFilterSettings":
                        System.Text.RegularExpressions.Match csVal = System.Text.RegularExpressions.Regex.Match(m.Value, "<CaseSensitive>.+");

                        if (compareVal != string.Empty)
                        {
                            repl[i] = string.Format(filterSettingsPattern, fType, "TextDataObject", @"string", compareVal, criteriaType.Value, csVal.Value);
                        }
                        else
                        {
                            //The TextFilterSetting in a version 1.0 project does not have a comparison value
                            //but a comparison length that is used for string.Substring to create the new
                            //comparison for filtering data

                            var compLengthhMatch = System.Text.RegularExpressions.Regex.Match(m.Value, "<CompareLength>\\d+<\\/CompareLength>").Value.AsSpan().Trim();
                            // Strips 15 chars of opening tag and 16 of closing tag. The \d+ in the
                            // pattern allows one or more digits.
                            compLengthhMatch = compLengthhMatch.Slice(15, compLengthhMatch.Length - 31);
                            repl[i] = string.Format(filterSettingsPattern, fType, "NumberDataObject", @"decimal", compLengthhMatch.ToString(), criteriaType.Value, csVal.Value);
                        }
                        break;
                    case "DateFilterSettings":
                        if (compareVal == string.Empty)
                        {
                            var cmpValMatch = System.Text.RegularExpressions.Regex.Match(m.Value, "<CompareNumber>\\d+<\\/CompareNumber>").Value.AsSpan().Trim();
                            cmpValMatch = cmpValMatch.Slice(15, cmpValMatch.Length - 31);
                            repl[i] = string.Format(filterSettingsPattern, fType, "NumberDataObject", @"decimal", cmpValMatch.ToString(), criteriaType.Value, "");
                        }
                        else
                        {
                            repl[i] = string.Format(filterSettingsPattern, fType, "DateDataObject", @"dateTime", compareVal, criteriaType.Value, "");
                        }
                        break;
                    case "LongFilterSettings":
                    case "DecimalFilterSettings":
                        repl[i] = string.Format(filterSettingsPattern, fType, "NumberDataObject", @"decimal", compareVal, criteriaType.Value, "");
                        break;
                    case "TimeFilterSettings":
                        repl[i] = string.Format(filterSettingsPattern, fType, "TimeDataObject", @"dateTime", compareVal, criteriaType.Value, "");
                        break;
                    case "BoolFilterSettings":
                        repl[i] = string.Format(filterSettingsPatternBoolean, criteriaType.Value);
                        break;
                    // Unknown filter types leave repl[i] null, so that placeholder is formatted as
                    // an empty string and the block disappears.
                    default:
                        break;
                }
            }
            i++;

            task.RaiseProgressEvent(i, i, matches.Count, st);
        }

        // Placeholders {i} are filled with the rebuilt blocks, then the remaining doubled braces
        // are reduced. The inserted blocks contain no braces, so the Replace calls do not touch
        // them.
        string rst = string.Format(prStAsBuilder.ToString(), repl).Replace("{{", "{").Replace("}}", "}");

        DateTime et = DateTime.Now;

        _Logger.Debug("De-Escaped curly brackets");
        _Logger.Info("Finished converting to Version 1.1");
        _Logger.Info($"Converting to 1.1 took {(et - st).TotalMinutes:0.00} min");

        return ("1.1", rst);
    }

    /// <summary>
    ///  Please note:
    ///  This method only changes the ProjectData section of the serialized project so that
    ///  instead of items.value.string storing exactly one string, instead items.value.ArrayOfString.string
    ///  is now used to allow storing multiple strings with additions of features over time.
    ///  Nothing else in the XML structure is touched.
    /// </summary>
    /// <param name="serializedProject"></param>
    /// <param name="task"></param>
    /// <returns></returns>
    static (string newVersion, string serializedProject) ConvertTo1_2(string serializedProject, BaseNonCancelableTask task)
    {
        _Logger.Info("Convert Project to Version 1.2");
        task.RaiseUpdateEvent(string.Format(Application.LanguageHandler.AllText.Messages.Informations.T2_ConvertProject, "1.1", "1.2"), true);
        DateTime st = DateTime.Now;

        XDocument xdocProject = XDocument.Parse(serializedProject);

        // Only the first ProjectData element is processed, because of the break at the end of the
        // loop.
        foreach (var prObj in xdocProject.Descendants("ProjectData"))
        {
            _Logger.Debug(@"Replacing ProjectData entries...");
            foreach (var item in prObj.Descendants("item"))
            {
                XElement? newVal = null;
                XElement? oldVal = null;
                foreach (var value in item.Elements("value"))
                {
                    // A value that already holds an ArrayOfString is left alone, so running this
                    // step again on converted data changes nothing.
                    if (!value.Elements("ArrayOfString").Any())
                    {
                        _Logger.Debug(@"Replacing ProjectData.item.value node (string -> ArrayOfString.string)...");
                        // Throws if the value has neither an ArrayOfString nor a string child.
                        // Only the first unconverted value of each item is wrapped.
                        var importedSingleString = new XElement(value.Element("string"));

                        newVal = new XElement("value");
                        var arrayOfStringElement = new XElement("ArrayOfString");

                        arrayOfStringElement.Add(importedSingleString);

                        newVal.Add(arrayOfStringElement);
                        oldVal = value;
                        break;
                    }
                }

                if (newVal != null && oldVal != null)
                {
                    // The replacement happens after the Elements loop, because replacing during
                    // enumeration would disturb it.
                    oldVal.ReplaceWith(newVal);
                }
            }
            break;
        }
        DateTime et = DateTime.Now;

        _Logger.Info("Finished converting to Version 1.2");
        _Logger.Info($"Converting to 1.2 took {(et - st).TotalMinutes:0.00} min");
        return ("1.2", xdocProject.ToString());
    }
    #endregion
}
