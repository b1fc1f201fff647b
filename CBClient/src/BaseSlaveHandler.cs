/*
 * Provides binding-specific versions of BaseHandler's static queries for versions, downloads,
 * release notes, links, maintenance and elements, for one kind of product under a parent license
 * group. Each public method builds a license group name from the subclass's parent name, its
 * subtype and the caller's binding. It then passes that name and the remaining arguments to the
 * BaseHandler static method with the same name. Subclasses supply only the two abstract
 * properties, and the class keeps no fields of its own.
 */
using System;
using System.Collections.Generic;

namespace CBClient
{
    public abstract class BaseSlaveHandler : BaseHandler
    {
        /// <summary>
        /// Kind of product inside the parent group; GetSubType turns it into the middle part of the
        /// license group name, and None gives an empty middle part.
        /// </summary>
        public enum SubType
        {
            None = -1,

            AddIn = 0,

            Template = 1
        }

        /// <summary>
        /// Leading part of every license group name; it is lower-cased with the rest, so its casing
        /// has no effect.
        /// </summary>
        protected abstract string ParentLicenseGroupName { get; }
        protected abstract SubType ProductType { get; }

        /// <summary>
        /// Each wrapper below replaces the binding with the name from GetLicenseGroupName and
        /// forwards every other argument unchanged to the BaseHandler method of the same name.
        /// </summary>
        public string GetCurrentVersionNumber(string psBinding, string psElementName) => BaseHandler.GetCurrentVersionNumber(GetLicenseGroupName(psBinding), psElementName);
        public DateTime GetReleaseDateOfCurrentVersion(string psBinding, string psElementName) => BaseHandler.GetReleaseDateOfCurrentVersion(GetLicenseGroupName(psBinding), psElementName);
        public HashSet<string> GetAllVersionsHashSet(string psBinding, string psElementName) => BaseHandler.GetAllVersionsHashSet(GetLicenseGroupName(psBinding), psElementName);
        public List<string> GetAllVersions(string psBinding, string psElementName) => BaseHandler.GetAllVersions(GetLicenseGroupName(psBinding), psElementName);
        public bool IsNewVersionAvailable(string psBinding, string psElementName, string psProductVersion) => BaseHandler.IsNewVersionAvailable(GetLicenseGroupName(psBinding), psElementName, psProductVersion);
        public byte[] DownloadCurrentVersionBytes(string psBinding, string psElement) => BaseHandler.DownloadCurrentVersionBytes(GetLicenseGroupName(psBinding), psElement);
        public byte[] DownloadVersionBytes(string psBinding, string psElement, string psVersion) => BaseHandler.DownloadVersionBytes(GetLicenseGroupName(psBinding), psElement, psVersion);
        public string GetFilenameWithoutVersionOfCurrentVersion(string psBinding, string psElement) => BaseHandler.GetFilenameWithoutVersionOfCurrentVersion(GetLicenseGroupName(psBinding), psElement);
        public string GetFilenameWithoutVersion(string psBinding, string psElement, string psProductVersion) => BaseHandler.GetFilenameWithoutVersion(GetLicenseGroupName(psBinding), psElement, psProductVersion);     
        /// <summary>
        /// The default empty psFileName is forwarded as is, so BaseHandler gets the same value
        /// whether or not the caller supplies one.
        /// </summary>
        public string DownloadCurrentVersion(string psBinding, string psElement, string psDestinationFolder, string psFileName = "") => BaseHandler.DownloadCurrentVersion(GetLicenseGroupName(psBinding), psElement, psDestinationFolder, psFileName);
        public string DownloadVersion(string psBinding, string psElement, string psVersion, string psDestinationFolder, string psFileName = "") => BaseHandler.DownloadVersion(GetLicenseGroupName(psBinding), psElement, psVersion, psDestinationFolder, psFileName);
        public string GetReleaseNoteForVersion(string psBinding, string psElementName, string psProductVersion, Language peLanguage) => BaseHandler.GetReleaseNoteForVersion(GetLicenseGroupName(psBinding), psElementName, psProductVersion, peLanguage);

        public string GetCurrentReleaseLinks(string psBinding, string psElementName) => BaseHandler.GetCurrentReleaseLinks(GetLicenseGroupName(psBinding), psElementName);
        public string GetReleaseLinksForVersion(string psBinding, string psElementName, string psProductVersion) => BaseHandler.GetReleaseLinksForVersion(GetLicenseGroupName(psBinding), psElementName, psProductVersion);

        public string GetCurrentReleaseNote(string psBinding, string psElementName, Language peLanguage) => BaseHandler.GetCurrentReleaseNote(GetLicenseGroupName(psBinding), psElementName, peLanguage);

        /// <summary>
        /// The wrappers keep BaseHandler's argument order: here the license group goes after the
        /// customer, while HasMaintananceForProductEnded below takes the binding first.
        /// </summary>
        public DateTime GetMaintananceEnd(string psCustomerName, string psBinding) => BaseHandler.GetMaintananceEnd(psCustomerName, GetLicenseGroupName(psBinding));

        public DateTime GetMaintananceEnd(int piCustomerNumber, string psBinding) => BaseHandler.GetMaintananceEnd(piCustomerNumber, GetLicenseGroupName(psBinding));

        public bool HasMaintananceForProductEnded(string psBinding, string psCustomerName) => BaseHandler.HasMaintananceForProductEnded(GetLicenseGroupName(psBinding), psCustomerName);
        public bool HasMaintananceForProductEnded(string psBinding, int piCustomerNumber) => BaseHandler.HasMaintananceForProductEnded(GetLicenseGroupName(psBinding), piCustomerNumber);
        public string GetDownloadLinkForVersion(string psBinding, string psElementName, string psVersion) => BaseHandler.GetDownloadLinkForVersion(GetLicenseGroupName(psBinding), psElementName, psVersion);
        public string GetDownloadLinkForCurrentVersion(string psBinding, string psElementName) => BaseHandler.GetDownloadLinkForCurrentVersion(GetLicenseGroupName(psBinding), psElementName);
        /// <summary>
        /// Only a binding is needed, so the list covers the whole derived license group.
        /// </summary>
        public List<string> GetElementsInLicenseGroup(string psBinding) => BaseHandler.GetElementsInLicenseGroup(GetLicenseGroupName(psBinding));

        public string GetSetupFileName(string psBinding, string psElementName, string psVersion) => BaseHandler.GetSetupFileName(GetLicenseGroupName(psBinding), psElementName, psVersion);

        public string GetSetupFileNameOfCurrentVersion(string psBinding, string psElementName) => BaseHandler.GetSetupFileNameOfCurrentVersion(GetLicenseGroupName(psBinding), psElementName);
        public bool ElementExists(string psBinding, string psElementName) => BaseHandler.ElementExists(GetLicenseGroupName(psBinding), psElementName);
    


        /// <summary>
        /// Example for OAAddInHandler with binding "My Host": "oa_vollversion" + "_" + "addins" +
        /// "_" + "My Host" is lower-cased to "oa_vollversion_addins_my host", then becomes
        /// "oa_vollversion_addins_my_host".
        /// </summary>
        protected string GetLicenseGroupName(string psBinding)
        {
            // Concatenation comes before ToLower, so the case of every part is ignored. Only
            // spaces are replaced, and other characters such as hyphens stay. A null binding
            // concatenates as empty, which leaves a trailing underscore.
            return (ParentLicenseGroupName + "_" + GetSubType(ProductType) + "_" + psBinding).ToLower().Replace(" ", "_");
        }

        /// <summary>
        /// Maps AddIn and Template to the plural words used in the name; None or any other value
        /// returns the empty string, which puts two adjacent underscores in the group name.
        /// </summary>
        protected static string GetSubType(SubType peType)
        {
            if (peType == SubType.AddIn)
                return "addins";
            else if (peType == SubType.Template)
                return "templates";

            return "";
        }
    }
}
