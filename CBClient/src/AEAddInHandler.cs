/*
 * Declares an add-in handler on BaseSlaveHandler with a constant parent license group and the
 * AddIn subtype, plus public wrappers keyed by a numeric user level. Every public method turns
 * that level into a binding name through GetBinding and passes it, as a string, to the inherited
 * overload of the same name, so callers pass a level instead of a name. All other arguments are
 * forwarded unchanged, and levels outside 1 to 3 give an empty binding name.
 */
using System;
using System.Collections.Generic;

namespace CBClient
{
    public class AEAddInHandler : BaseSlaveHandler
    {
        /// <summary>
        /// Constant parent group string returned to BaseSlaveHandler; AEMasterHandler uses the
        /// identical string as its own LicenseGroupName.
        /// </summary>
        protected override string ParentLicenseGroupName
        {
            get
            {
                return "dorvitec_auditeditor";
            }
        }
        protected override SubType ProductType
        {
            get
            {
                return SubType.AddIn;
            }
        }
        /// <summary>
        /// Example: level 2 sends the second binding name together with psElementName exactly as
        /// given, with no trimming or lowercasing here.
        /// </summary>
        public string GetCurrentVersionNumber(int piUserLevel, string psElementName)
        {
            return GetCurrentVersionNumber(GetBinding(piUserLevel), psElementName);
        }

        public List<string> GetAllVersions(int piUserLevel, string psElementName)
        {
            return GetAllVersions(GetBinding(piUserLevel), psElementName);
        }

        public bool IsNewVersionAvailable(int piUserLevel, string psElementName, string psProductVersion)
        {
            return IsNewVersionAvailable(GetBinding(piUserLevel), psElementName, psProductVersion);
        }
        public DateTime GetReleaseDateOfCurrentVersion(int piUserLevel, string psElementName)
        {
            return GetReleaseDateOfCurrentVersion(GetBinding(piUserLevel), psElementName);
        }
        /// <summary>
        /// The default empty psFileName is passed through unchanged, and any path the inherited
        /// call returns is dropped because this wrapper is void.
        /// </summary>
        public void DownloadCurrentVersion(int piUserLevel, string psElement, string psDestinationFolder, string psFileName = "")
        {
            DownloadCurrentVersion(GetBinding(piUserLevel), psElement, psDestinationFolder, psFileName);
        }
        public void DownloadVersion(int piUserLevel, string psElement, string psVersion, string psDestinationFolder, string psFileName = "")
        {
            DownloadVersion(GetBinding(piUserLevel), psElement, psVersion, psDestinationFolder, psFileName);
        }
        public string GetReleaseNoteForVersion(int piUserLevel, string psElementName, string psProductVersion, Language peLanguage)
        {
            return GetReleaseNoteForVersion(GetBinding(piUserLevel), psElementName, psProductVersion, peLanguage);
        }
        public string GetCurrentReleaseNote(int piUserLevel, string psElementName, Language peLanguage)
        {
            return GetCurrentReleaseNote(GetBinding(piUserLevel), psElementName, peLanguage);
        }
        /// <summary>
        /// Here the customer comes first and the binding name second, which is the inherited
        /// overload's own order, unlike the level-first wrappers below.
        /// </summary>
        public DateTime GetMaintananceEnd(string psCustomerName, int piUserLevel)
        {
            return GetMaintananceEnd(psCustomerName, GetBinding(piUserLevel));
        }
        public DateTime GetMaintananceEnd(int piCustomerNumber, int piUserLevel)
        {
            return GetMaintananceEnd(piCustomerNumber, GetBinding(piUserLevel));
        }
        /// <summary>
        /// The level comes first and the customer second, while the inherited call takes the
        /// binding name before the customer.
        /// </summary>
        public bool HasMaintananceForProductEnded(int piUserLevel, string psCustomerName)
        {
            return HasMaintananceForProductEnded(GetBinding(piUserLevel), psCustomerName);
        }
        public bool HasMaintananceForProductEnded(int piUserLevel, int piCustomerNumber)
        {
            return HasMaintananceForProductEnded(GetBinding(piUserLevel), piCustomerNumber);
        }
        public string GetDownloadLinkForVersion(int piUserLevel, string psElementName, string psVersion)
        {
            return GetDownloadLinkForVersion(GetBinding(piUserLevel), psElementName, psVersion);
        }
        public string GetDownloadLinkForCurrentVersion(int piUserLevel, string psElementName)
        {
            return GetDownloadLinkForCurrentVersion(GetBinding(piUserLevel), psElementName);
        }
        public string GetSetupFileName(int piUserLevel, string psElementName, string psVersion)
        {
            return GetSetupFileName(GetBinding(piUserLevel), psElementName, psVersion);
        }
        public string GetSetupFileNameOfCurrentVersion(int piUserLevel, string psElementName)
        {
            return GetSetupFileNameOfCurrentVersion(GetBinding(piUserLevel), psElementName);
        }
        /// <summary>
        /// The raw element name is forwarded; any normalising is left to the inherited call.
        /// </summary>
        public bool ElementExists(int piUserLevel, string psElementName)
        {
            return ElementExists(GetBinding(piUserLevel), psElementName);
        }
        /// <summary>
        /// Maps user level 1, 2 or 3 to a fixed binding name. Any other value, including 0 or a
        /// negative number, falls through every branch and returns the empty string set at the
        /// start, which callers then forward unchanged.
        /// </summary>
        protected string GetBinding(int piUserLevel)
        {
            var BindungsName = "";
            if (piUserLevel == 1)
            {
                BindungsName = "erfasser";
            }
            else if (piUserLevel == 2)
            {
                BindungsName = "überarbeiter";
            }
            else if (piUserLevel == 3)
            {
                BindungsName = "entwickler";
            }
            return BindungsName;
        }
    }
}
