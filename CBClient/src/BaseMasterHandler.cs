/*
 * Binds the static BaseHandler helpers to a single license group. Every instance method except the
 * two group-independent list readers passes the subclass's LicenseGroupName as the group argument
 * and forwards the other arguments unchanged. Subclasses only supply that name, so callers get an
 * instance API without repeating group strings.
 */
using System;
using System.Collections.Generic;
namespace CBClient
{
    /// <summary>
    /// Wrapperklasse für die BaseHandler Funktionalitäten.
    /// Der MasterHandler benutzt immer die MasterLicence des angegebenen Produkts
    /// </summary>
    public abstract class BaseMasterHandler : BaseHandler
    {
        /// <summary>
        /// Read anew on each forwarded call, it becomes the folder name under licensegroups/ after
        /// lowercasing and the replacement of spaces with underscores.
        /// </summary>
        protected abstract string LicenseGroupName{get;}

        public string GetCurrentVersionNumber(string psElementName)
        {
            return GetCurrentVersionNumber(LicenseGroupName, psElementName);
        }
        public DateTime GetReleaseDateOfCurrentVersion(string psElementName)
        {
            return GetReleaseDateOfCurrentVersion(LicenseGroupName, psElementName);
        }
        public HashSet<string> GetAllVersionsHashSet(string psElementName)
        {
            return GetAllVersionsHashSet(LicenseGroupName, psElementName);
        }
        public List<string> GetAllVersions(string psElementName)
        {
            return GetAllVersions(LicenseGroupName, psElementName);
        }
        /// <summary>
        /// True only when the server's current version is strictly newer than psElementVersion
        /// under CompareVersions.
        /// </summary>
        public bool IsNewVersionAvailable(string psElementName, string psElementVersion)
        {
            return IsNewVersionAvailable(LicenseGroupName, psElementName, psElementVersion);
        }
        /// <summary>
        /// Discards the output path that the base method returns. An empty psFileName uses the
        /// server's setup file name, which is checked to stay inside psDestinationFolder.
        /// </summary>
        public void DownloadCurrentVersion(string psElement, string psDestinationFolder, string psFileName = "")
        {
            DownloadCurrentVersion(LicenseGroupName, psElement, psDestinationFolder, psFileName);
        }
        public void DownloadVersion(string psElement,string psVersion, string psDestinationFolder, string psFileName = "")
        {
            DownloadVersion(LicenseGroupName, psElement, psVersion, psDestinationFolder, psFileName);
        }
        public string GetReleaseNoteForVersion(string psElementName, string psElementVersion, Language peLanguage)
        {
            return GetReleaseNoteForVersion(LicenseGroupName, psElementName, psElementVersion, peLanguage);
        }
        public string GetCurrentReleaseLinks(string psElementName)
        {
            return GetCurrentReleaseLinks(LicenseGroupName, psElementName);
        }
        public string GetReleaseLinksForVersion(string psElementName, string psProductVersion)
        {
            return GetReleaseLinksForVersion(LicenseGroupName, psElementName, psProductVersion);
        }
        public string GetCurrentReleaseNote(string psElementName, Language peLanguage)
        {
            return GetCurrentReleaseNote(LicenseGroupName, psElementName, peLanguage);
        }
        public DateTime GetMaintananceEnd(string psCustomerName)
        {
            return GetMaintananceEnd(psCustomerName, LicenseGroupName);
        }
        /// <summary>
        /// psCustomerNumber is matched against the second field of each mapping line; with no match
        /// the result is DateTime.MinValue.
        /// </summary>
        public DateTime GetMaintananceEnd(int psCustomerNumber)
        {
            return GetMaintananceEnd(psCustomerNumber, LicenseGroupName);
        }
        /// <summary>
        /// Reports true for a customer missing from the mapping, because that customer's end date
        /// is DateTime.MinValue.
        /// </summary>
        public bool HasMaintananceForProductEnded(string psCustomerName)
        {
            return HasMaintananceForProductEnded(LicenseGroupName, psCustomerName);
        }
        public bool HasMaintananceForProductEnded(int piCustomerNumber)
        {
            return HasMaintananceForProductEnded(LicenseGroupName, piCustomerNumber);
        }
	    public string GetDownloadLinkForVersion(string psElementName, string psVersion)
        {
            return GetDownloadLinkForVersion(LicenseGroupName, psElementName, psVersion);
        }
        public string GetDownloadLinkForCurrentVersion(string psElementName)
        {
            return GetDownloadLinkForCurrentVersion(LicenseGroupName, psElementName);
        }
        /// <summary>
        /// Qualified with BaseHandler because this public method has the same signature as the
        /// protected static one; an unqualified call would bind to this method and recurse without
        /// end.
        /// </summary>
        public List<string> GetLicenseGroupNames(string psNameMustStartWith = null, bool psRemovePrefix = false)
        {
            return BaseHandler.GetLicenseGroupNames(psNameMustStartWith, psRemovePrefix);
        }
        /// <summary>
        /// Qualified for the same reason as GetLicenseGroupNames, since the parameterless signature
        /// matches the base method.
        /// </summary>
        public List<string> GetCurrentReleaseLinkList()
        {
            return BaseHandler.GetCurrentReleaseLinkList();
        }
        public List<string> GetElementsInLicenseGroup()
        {
            return GetElementsInLicenseGroup(LicenseGroupName);
        }
        public string GetSetupFileName(string psElementName, string psVersion)
        {
            return GetSetupFileName(LicenseGroupName, psElementName, psVersion);
        }
        public string GetSetupFileNameOfCurrentVersion(string psElementName)
        {
            return GetSetupFileNameOfCurrentVersion(LicenseGroupName, psElementName);
        }
        public bool ElementExists(string psElementName)
        {
            return ElementExists(LicenseGroupName, psElementName);
        }
    }
}
