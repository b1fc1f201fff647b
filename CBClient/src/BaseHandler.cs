/*
 * Reads a static file tree over HTTP: version lists, setup file names, release notes and links,
 * maintenance mappings, and element or group lists, all under BasePath + SubPath +
 * "licensegroups/". Each lookup builds its URL by concatenation, lowercases it and replaces spaces
 * with underscores, then fetches it synchronously through one shared HttpClient that is rebuilt
 * whenever Proxy is set. Text files are split on CR/LF and their fields are picked by index, so a
 * missing line or field surfaces as an exception, while a few list readers catch everything and
 * return empty results. The first line of versions.txt is treated as the current version and is
 * fetched again by each composite call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.Http;

namespace CBClient
{
    public abstract class BaseHandler
    {
        /// <summary>
        /// Both fields are static, so every handler instance and every subclass shares one proxy
        /// setting and one client.
        /// </summary>
        private static IWebProxy _proxy;
        private static HttpClient _http;

        public static IWebProxy Proxy
        {
            get { return _proxy; }
            set
            {
                _proxy = value;
                // Takes the same lock that Http uses, then disposes and clears the client, so the
                // next request builds a fresh HttpClientHandler carrying this proxy.
                lock (_httpLock)
                {
                    _http?.Dispose();
                    _http = null; // will be lazily recreated with new Proxy
                }
            }
        }

        private static HttpClient Http
        {
            get
            {
                // Double-checked creation: the unlocked test skips locking once a client exists,
                // and the second test inside the lock stops two threads from each building one.
                // With no proxy set, the handler keeps its default proxy behaviour.
                if (_http == null)
                {
                    lock (_httpLock)
                    {
                        if (_http == null)
                        {
                            var handler = new HttpClientHandler();
                            if (_proxy != null)
                            {
                                handler.Proxy = _proxy;
                                handler.UseProxy = true;
                            }
                            _http = new HttpClient(handler);
                        }
                    }
                }
                return _http;
            }
        }

        private static byte[] DownloadData(string url)
        {
            // Send is synchronous and blocks the caller. EnsureSuccessStatusCode throws
            // HttpRequestException for any non-2xx status, so every caller sees HTTP errors as
            // exceptions, and the whole body is buffered in memory.
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            using var response = Http.Send(request);
            response.EnsureSuccessStatusCode();
            using var stream = response.Content.ReadAsStream();
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        private static string DownloadString(string url)
        {
            var txt = Encoding.UTF8.GetString(DownloadData(url));
            // Encoding.UTF8.GetString keeps a leading byte-order mark as U+FEFF. Dropping it keeps
            // that mark out of the first version number or name in the file.
            if (txt.Length > 0 && txt[0] == '\uFEFF') txt = txt.Substring(1);
            return txt;
        }

        private static void DownloadFile(string url, string destinationPath)
        {
            // The bytes are fetched before the write, so a failed download writes nothing. A
            // successful one overwrites any existing file at destinationPath.
            File.WriteAllBytes(destinationPath, DownloadData(url));
        }

        public static string ProxyTestUrl
        {
            get
            {
                // With the default SubPath ending in '/', Path.Combine adds no separator of its
                // own, giving BasePath + SubPath + "proxytest.txt", lowercased with spaces as
                // underscores.
                return Path.Combine(BasePath + SubPath, "proxytest.txt").ToLower().Replace(" ", "_");
            }
        }
        private static bool RemoteFileExists(string url)
        {
            // A HEAD request decides existence. Any non-2xx status or any exception, such as a
            // network failure, reports false.
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Head, url);
                using var response = Http.Send(request);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Splitting on either character and dropping empty entries parses CRLF, LF and CR endings
        /// alike and also removes blank lines.
        /// </summary>
        private static readonly char[] CrLf = new char[] { '\r', '\n' };
        private static readonly object _httpLock = new object();

        /// <summary>
        /// Both parts are settable and are read on every call, so changing them redirects all later
        /// lookups. URLs append "licensegroups/" directly after SubPath, whose default ends in '/'.
        /// </summary>
        public static string BasePath{get;set;} =  "https://swupd.example/public/photon";
        public static string SubPath{get;set;} = "/contentbroker/dorvitec/";

        protected static string GetCurrentVersionNumber(string psLicenseGroup, string psElementName)
        {
            // Takes the text before '|' on the first non-empty line. Example: group "My Group"
            // with element "Tool X" reads
            // .../licensegroups/my_group/elements/tool_x/versions/versions.txt. An empty file
            // throws IndexOutOfRangeException.
            return DownloadString((BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/elements/" + psElementName + "/versions/versions.txt").ToLower().Replace(" ", "_")).Split(CrLf, StringSplitOptions.RemoveEmptyEntries)[0].Trim().Split('|')[0];
        }
        protected static DateTime GetReleaseDateOfCurrentVersion(string psLicenseGroup, string psElementName)
        {
            // Takes the second '|' field of the first line and parses it exactly as dd.MM.yyyy
            // HH:mm:ss with the current culture (null provider). A line without '|' throws
            // IndexOutOfRangeException, and a date in any other format throws FormatException.
            return DateTime.ParseExact(DownloadString((BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/elements/" + psElementName + "/versions/versions.txt").ToLower().Replace(" ", "_")).Split(CrLf, StringSplitOptions.RemoveEmptyEntries)[0].Trim().Split('|')[1], "dd.MM.yyyy HH:mm:ss", null);
        }
        protected static List<string> GetAllVersions(string psLicenseGroup, string psElementName)
        {
            var url = (BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/elements/" + psElementName + "/versions/versions.txt").ToLower().Replace(" ", "_");
            var versions = new List<string>();
            var lines = DownloadString(url).Split(CrLf, StringSplitOptions.RemoveEmptyEntries).ToList();
         
            // Keeps file order and duplicates. Only the field before '|' is used, so a line
            // without a date still yields its version.
            foreach (var line in lines)
            {
                versions.Add(line.Trim().Split('|')[0]);
            }
            return versions;
        }
        protected static HashSet<string> GetAllVersionsHashSet(string psLicenseGroup, string psElementName)
        {
            string url = (BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/elements/" + psElementName + "/versions/versions.txt").ToLower().Replace(" ", "_");
            // Same parsing as GetAllVersions, but duplicate version strings collapse into one and
            // file order is not kept.
            var versions = new HashSet<string>();
            var lines = DownloadString(url).Split(CrLf, StringSplitOptions.RemoveEmptyEntries).ToList();

            foreach (var line in lines)
            {
                versions.Add(line.Trim().Split('|')[0]);
            }

            return versions;
        }
        protected static byte[] DownloadVersionBytes(string psLicenseGroup, string psElement, string psVersion)
        {
            var url = GetDownloadLinkForVersion(psLicenseGroup,psElement, psVersion);
            return DownloadData(url);
        }
        protected static byte[] DownloadCurrentVersionBytes(string psLicenseGroup, string psElement)
        {
            var url = GetDownloadLinkForCurrentVersion(psLicenseGroup, psElement);
            return DownloadData(url);
        }
        protected static string DownloadCurrentVersion(string psLicenseGroup, string psElement, string psDestinationFolder, string psFileName = "")
        {
            // An empty psFileName makes the name from setupfile.txt the target, and that name is
            // checked to stay within psDestinationFolder. The current version is then resolved
            // again inside DownloadCurrentVersionBytes, so versions.txt is read twice.
            if (psFileName == "")
            {
                psFileName = GetSetupFileNameOfCurrentVersion(psLicenseGroup, psElement);
                EnsureFileNameStaysInFolder(psDestinationFolder, psFileName);
            }

            var outputPath = Path.Combine(psDestinationFolder, psFileName);
            var file = DownloadCurrentVersionBytes(psLicenseGroup, psElement);
            File.WriteAllBytes(outputPath, file);
            return outputPath;
        }
        protected static string DownloadVersion(string psLicenseGroup, string psElement, string psVersion, string psDestinationFolder, string psFileName = "")
        {
            if (psFileName == "")
            {
                psFileName = GetSetupFileName(psLicenseGroup, psElement, psVersion);
                EnsureFileNameStaysInFolder(psDestinationFolder, psFileName);
            }

            var outputPath = Path.Combine(psDestinationFolder, psFileName);
            var file = DownloadVersionBytes(psLicenseGroup, psElement, psVersion);
            File.WriteAllBytes(outputPath, file);
            return outputPath;
        }
        private static void EnsureFileNameStaysInFolder(string folder, string fileName)
        {
            // An empty or null folder means the current directory. The prefix gets a trailing
            // separator so that a sibling such as C:\dl2 cannot pass as inside C:\dl. Example:
            // folder C:\dl with name ..\x.exe resolves to C:\x.exe, which lacks the prefix C:\dl\,
            // so InvalidDataException is thrown. An absolute name is taken as-is by Path.Combine
            // and checked the same way, and the ordinal comparison makes case differences count.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            var prefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName ?? string.Empty));
            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
                throw new InvalidDataException("Setup file name does not denote a file in the destination folder.");
        }
        protected static bool IsNewVersionAvailable(string psLicenseGroup, string psElementName, string psProductVersion)
        {
            // True only when the server version compares strictly greater. Equal or older
            // installed versions give false, and a missing or unparsable segment counts as 0.
            var UpdProduktVersion = GetCurrentVersionNumber(psLicenseGroup, psElementName);
            return (CompareVersions(UpdProduktVersion, psProductVersion) > 0);
        }
        protected static string GetReleaseLinksForVersion(string psLicenseGroup, string psElementName, string psProductVersion)
        {
            // Any failure, such as a missing setupfile.txt or a network error, is swallowed and
            // gives an empty string, as does a links file that does not exist.
            try
            {
                var filename      = GetSetupFileName(psLicenseGroup, psElementName, psProductVersion);
                // Only the version-folder part is lowercased, and the setup file name is appended
                // verbatim. Example: version 1.2 with setup Tool[1.2].exe reads
                // .../versions/1.2/Tool[1.2].exe_release_links.txt.
                var releaseLinkURI = (BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/elements/" + psElementName + "/versions/" + psProductVersion + "/").ToLower().Replace(" ", "_") +  filename + "_release_links.txt";

                if (RemoteFileExists(releaseLinkURI))
                    return DownloadString(releaseLinkURI);
            }
            catch
            {
                
            }
            return string.Empty;
        }
        protected static string GetReleaseNoteForVersion(string psLicenseGroup, string psElementName, string psProductVersion, Language peLanguage)
        {
            var filename = GetSetupFileName(psLicenseGroup, psElementName, psProductVersion);
            // Uses the same naming as the links file, with _release_notes_ plus the language code,
            // such as _release_notes_de.txt for German. Unlike the links, failures here propagate
            // as exceptions.
            var URL = (BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/elements/" + psElementName + "/versions/" + psProductVersion + "/").ToLower().Replace(" ", "_") + filename + "_release_notes_" + GetLanguage(peLanguage) + ".txt";
            return DownloadString(URL);
        }
        protected static string GetCurrentReleaseLinks(string psLicenseGroup, string psElementName)
        {
            var ProduktVersion = GetCurrentVersionNumber(psLicenseGroup, psElementName);
            return GetReleaseLinksForVersion(psLicenseGroup, psElementName, ProduktVersion);
        }
        protected static string GetCurrentReleaseNote(string psLicenseGroup, string psElementName, Language peLanguage)
        {
            var ProduktVersion = GetCurrentVersionNumber(psLicenseGroup, psElementName);
            return GetReleaseNoteForVersion(psLicenseGroup, psElementName, ProduktVersion, peLanguage);
        }
        protected static DateTime GetMaintananceEnd(string psCustomerName, string psLicenseGroup)
        {
            var MappingCSV = DownloadString((BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/maintenance_mapping.txt").ToLower().Replace(" ", "_"));
            // maintenance_mapping.txt holds space-separated lines of name, number and date. The
            // customer name is lowercased with spaces as underscores to match the first field. The
            // first matching line wins, and its third field is parsed by DateTime.Parse in the
            // current culture; a matching line with fewer than three fields throws.
            psCustomerName = psCustomerName.ToLower().Replace(" ","_");
            foreach (var line in MappingCSV.Split(CrLf, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Trim().Split(' ');
                if (parts[0] == psCustomerName)
                {
                    return DateTime.Parse(parts[2].Trim());
                }
            }
            // With no match the method returns DateTime.MinValue, which
            // HasMaintananceForProductEnded treats as already ended.
            return new DateTime();
        }
        protected static DateTime GetMaintananceEnd(int piCustomerNumber, string psLicenseGroup)
        {
            var MappingCSV = DownloadString((BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/maintenance_mapping.txt").ToLower().Replace(" ", "_"));
            foreach (var line in MappingCSV.Split(CrLf, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Trim().Split(' ');
                // Compares the second field as text with the number's decimal form, so a stored
                // "007" does not match 7. Every line checked needs at least two fields, or
                // parts[1] throws.
                if (parts[1] == piCustomerNumber.ToString())
                {
                    return DateTime.Parse(parts[2].Trim());
                }
            }
            return new DateTime();
        }
        protected static bool HasMaintananceForProductEnded(string psLicenseGroup,string psCustomerName)
        {
            // Compares with local DateTime.Now. An unknown customer yields MinValue and so reports
            // true.
            return GetMaintananceEnd(psCustomerName, psLicenseGroup) < DateTime.Now;
        }
        protected static bool HasMaintananceForProductEnded(string psLicenseGroup, int piCustomerNumber)
        {
            return GetMaintananceEnd(piCustomerNumber, psLicenseGroup) < DateTime.Now;
        }
        protected static string GetSetupFileName(string psLicenseGroup, string psElementName, string psVersion)
        {
            // setupfile.txt in the version folder holds the installer's file name; whitespace and
            // line breaks around it are trimmed.
            var URI = (BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/elements/" + psElementName + "/versions/" + psVersion).ToLower().Replace(" ", "_") + "/setupfile.txt";
            return DownloadString(URI).Trim();
        }
        protected static string GetSetupFileNameOfCurrentVersion(string psLicenseGroup, string psElementName)
        {

            var version = GetCurrentVersionNumber(psLicenseGroup, psElementName);
            return GetSetupFileName(psLicenseGroup, psElementName, version);
        }
        protected static string GetFilenameWithoutVersionOfCurrentVersion(string psLicenseGroup, string psElementName)
        {
            return GetSetupFilenameWithoutVersion(GetSetupFileNameOfCurrentVersion(psLicenseGroup,psElementName));
        }
        protected static string GetFilenameWithoutVersion(string psLicenseGroup, string psElementName, string psVersion)
        {
            return GetSetupFilenameWithoutVersion(GetSetupFileName(psLicenseGroup, psElementName,psVersion));
        }
        private static string GetSetupFilenameWithoutVersion(string setupName)
        {
            if (!string.IsNullOrWhiteSpace(setupName))
            {
                // Strips a bracketed version and everything after the following dot:
                // "Tool[2.1.0].exe" becomes "Tool". A name without a [digits-and-dots] block
                // before an extension comes back trimmed but otherwise unchanged.
                return System.Text.RegularExpressions.Regex.Replace(setupName.Trim(), @"\[[0-9.]+\]\..+$", "");    
            }
            return string.Empty;
        }
        protected static string GetDownloadLinkForVersion(string psLicenseGroup, string psElementName, string psVersion)
        {
            
            // Repeats GetSetupFileName's lookup, so the link is the lowercased version folder plus
            // the unaltered setup file name.
            var URI = (BasePath + SubPath + "licensegroups/" + psLicenseGroup + "/elements/" + psElementName + "/versions/" + psVersion).ToLower().Replace(" ", "_");
            var setupFile = DownloadString(URI + "/setupfile.txt").Trim();
            return URI + "/" + setupFile;
        }
        protected static string GetDownloadLinkForCurrentVersion(string psLicenseGroup, string psElementName)
        {
            var version = GetCurrentVersionNumber(psLicenseGroup, psElementName);
            return GetDownloadLinkForVersion(psLicenseGroup,psElementName, version);
        }
        protected static List<string> GetElementsInLicenseGroup(string psLicenseGroup)
        {
            // Lines are not trimmed, so ElementExists only matches entries already stored
            // lowercase with underscores and without padding.
            return DownloadString((BasePath + SubPath + "licensegroups/" + psLicenseGroup).ToLower().Replace(" ", "_") + "/element_list.txt").Split(CrLf, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        protected static List<string> GetCurrentReleaseLinkList()
        {
            // A download failure or a parse failure gives an empty list rather than an exception.
            // Non-blank lines are trimmed and kept in file order.
            var URI = (BasePath + SubPath + "licensegroups/").ToLower().Replace(" ", "_");
            string txt;
            var returnList = new List<string>();
            try
            {
                txt = DownloadString(URI + "release_links.txt");
            }
            catch
            {
                txt = string.Empty;
            }
            try
            {
                if (string.IsNullOrEmpty(txt))
                    return returnList;

                foreach (var line in txt.Split(CrLf))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        returnList.Add(line.Trim());
                }
            }
            catch
            {
                returnList.Clear();
            }
            return returnList;
        }
        /// <summary>
        /// Reads licensegroup_list.txt, and any failure gives an empty list. Without a filter, raw
        /// untrimmed lines are returned sorted. With a filter, trimmed lines must start with the
        /// trimmed prefix, ignoring case, and psRemovePrefix cuts that many characters: prefix
        /// "abc_" with line "ABC_editor" gives "editor".
        /// </summary>
        protected static List<string> GetLicenseGroupNames(string psNameMustStartWith = null, bool psRemovePrefix = false)
        {
            var URI = (BasePath + SubPath + "licensegroups/").ToLower().Replace(" ", "_");
            string txt;
            var returnList = new List<string>();
            try
            {
                txt = DownloadString(URI + "licensegroup_list.txt");
            }
            catch
            {
                txt = string.Empty;
            }
            try
            {
                if (string.IsNullOrEmpty(txt))
                    return returnList;
                if (string.IsNullOrWhiteSpace(psNameMustStartWith))
                {
                    returnList.AddRange(txt.Split(CrLf, StringSplitOptions.RemoveEmptyEntries));
                    if (returnList.Count > 0)
                        returnList.Sort();
                    return returnList;
                }
                
                psNameMustStartWith = psNameMustStartWith.Trim();

                foreach (var line in txt.Split(CrLf, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        string lineTrim = line.Trim();
                        if (lineTrim.StartsWith(psNameMustStartWith, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (psRemovePrefix)
                                returnList.Add(lineTrim.Substring(psNameMustStartWith.Length));
                            else
                                returnList.Add(lineTrim);
                        }
                    }
                }

            }
            catch
            {
                returnList.Clear();
            }
            if (returnList.Count > 0)
                returnList.Sort();
            return returnList;
        }
        protected static bool ElementExists(string psLicenseGroup, string psElementName)
        {
            // The name is trimmed, lowercased and given underscores for spaces, then matched
            // exactly and case-sensitively against the list.
            return GetElementsInLicenseGroup(psLicenseGroup).Contains(psElementName.Trim().ToLower().Replace(" ", "_"));
        }

        protected BaseHandler()
        {

        }

        private static int ParseSegment(string segment)
{
    // Removes BOM and zero-width space characters, then whitespace, so invisible characters from a
    // text file do not spoil a segment. Null or non-numeric text counts as 0.
    segment = (segment ?? "")
        .Trim('\uFEFF', '\u200B')
        .Trim();
    return int.TryParse(segment, out var v) ? v : 0;
}

public static int CompareVersions(string psA, string psB)
{
    var a = psA.Split('.');
    int aMain = 0, aBug = 0, aHotfix = 0;
    if (a.Length == 1) { aMain = ParseSegment(a[0]); }
    else if (a.Length == 2) { aMain = ParseSegment(a[0]); aBug = ParseSegment(a[1]); }
    else if (a.Length > 2) { aMain = ParseSegment(a[0]); aBug = ParseSegment(a[1]); aHotfix = ParseSegment(a[2]); }

    a = psB.Split('.');
    int bMain = 0, bBug = 0, bHotfix = 0;
    if (a.Length == 1) { bMain = ParseSegment(a[0]); }
    else if (a.Length == 2) { bMain = ParseSegment(a[0]); bBug = ParseSegment(a[1]); }
    else if (a.Length > 2) { bMain = ParseSegment(a[0]); bBug = ParseSegment(a[1]); bHotfix = ParseSegment(a[2]); }

    // Lexicographic order over main, bug and hotfix: the first field that differs decides, and -1
    // covers every case where A is lower.
    if (aMain > bMain) return 1;
    if (aMain == bMain)
    {
        if (aBug > bBug) return 1;
        if (aBug == bBug)
        {
            if (aHotfix > bHotfix) return 1;
            return (aHotfix == bHotfix) ? 0 : -1;
        }
        return -1;
    }
    return -1;
}


        public static void Download(string psDownloadLink, string psDestinationDirectory)
        {
            // The link's last path segment becomes the local name; a link ending /Tool.exe saves
            // Tool.exe in psDestinationDirectory, overwriting any existing file.
            var filename = Path.GetFileName(psDownloadLink);
            DownloadFile(psDownloadLink, Path.Combine(psDestinationDirectory, filename));
        }
        /// <summary>
        /// Only German maps to a code; any other value gives an empty code and a file name ending
        /// in _release_notes_.txt.
        /// </summary>
        static string GetLanguage(Language peLang)
        {
            if (peLang == Language.German)
                return "de";
            return "";
        }
        public enum Language
        {
            German = 0,
        }
    }
}
