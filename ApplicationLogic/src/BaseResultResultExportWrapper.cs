/*
 * Adapts a ProjectResultExportSetupBase for display as plain string properties: name, reference,
 * type label and last-modified text. Each value is computed on every read from the setup and
 * project given to the constructor.
 */
using System;

namespace ApplicationLogic
{
    public class BaseResultResultExportWrapper
    {
        private ProjectResultExportSetupBase _exportSetup;
        private Project _project;

        public string Name { get { return _exportSetup.GetDisplayName(_project); } }
        public string Reference { get { return _exportSetup.ResultReference.ToString(); } }
        public string Type { get { return GetResultTypeDisplayName(); } }
        /// <summary>
        /// The user and the timestamp are joined by " | ", with the time shown as day.month.year
        /// and 24-hour time with seconds.
        /// </summary>
        public string UserAndModifiedDT { get { return string.Format("{0} | {1}", _exportSetup.LastModified_User, _exportSetup.LastModified_TimeStamp.ToString("dd.MM.yyyy HH:mm:ss")); } }


        public BaseResultResultExportWrapper(ProjectResultExportSetupBase setup, Project project) { _exportSetup = setup; _project = project; }

        private string GetResultTypeDisplayName()
        {
            // The match is on the runtime type's short name. Any other setup type falls back to
            // GetType().ToString(), which gives the namespace-qualified name rather than a
            // localized label.
            switch (_exportSetup.GetType().Name)
            {
                case "ProjectResultExportSetupTable": return Application.LanguageHandler.AllText.Labels.T_Table;
                case "ProjectResultExportSetupText": return Application.LanguageHandler.AllText.Labels.T_Text;
                case "ProjectResultExportSetupFile": return Application.LanguageHandler.AllText.Labels.T_File;
                case "ProjectResultExportSetupChart": return Application.LanguageHandler.AllText.Labels.T_Chart;
                default: return _exportSetup.GetType().ToString();
            }
        }

    }
}
