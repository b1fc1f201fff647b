/*
 * Describes a framework assembly by simple name and finds its file at run time. It looks first in
 * the runtime's trusted platform assembly list, then loads the assembly into the current process.
 * The found path is cached per instance. Existence, version and change date all go through
 * ResolvedPath, so an unresolvable name shows as false or "-".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ApplicationLogic.Scripting.Compiling {
    [Serializable]
    public class SystemAssemblyReference : BaseAssemblyReference {
        [XmlIgnore]
        private static string[] TRUSTEDASSEMBLIES = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator);

        [XmlIgnore]
        string _ResolvedPathCache = null;

        [XmlIgnore]
        public override string ResolvedPath {
            get {
                //Cache, aby se to nehledalo pokazdé
                if (!string.IsNullOrEmpty(_ResolvedPathCache))
                    return _ResolvedPathCache;

                // Compares file names without extension ordinally, so "System.Linq" matches
                // ".../System.Linq.dll" but "system.linq" does not. A null FileName is compared as
                // empty.
                var assemblies = TRUSTEDASSEMBLIES.Where(p => Path.GetFileNameWithoutExtension(p).Equals(FileName ?? ""));

                if (assemblies.Count() > 0) {
                    _ResolvedPathCache = assemblies.First();
                    return _ResolvedPathCache;
                }

                try {
                    // Fallback for names not on the trusted list. An empty Location is not
                    // accepted: it falls through to the throw below and is retried on the next
                    // read.
                    _ResolvedPathCache = Assembly.Load(FileName).Location;
                    if (!string.IsNullOrEmpty(_ResolvedPathCache))
                        return _ResolvedPathCache;
                } catch (Exception ex) {
                    throw new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ReferenceNotFound, FileName), ex);
                }

                throw new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ReferenceNotFound, FileName));
            }
        }

        [XmlIgnore]
        public override bool ReferenceExists {
            get {
                try {
                    return File.Exists(ResolvedPath);
                } catch {
                    return false;
                }
            }
        }

        [XmlIgnore]
        public override string Version {
            get {
                try {
                    System.Version fileVersion = new System.Version(FileVersionInfo.GetVersionInfo(ResolvedPath).FileVersion);
                    return fileVersion.ToString(3);
                } catch {
                    return "-";
                }
            }
        }

        [XmlIgnore]
        public override string AssemblyType => "System";

        [XmlIgnore]
        public override string ChangeDate {
            get {
                try {
                    DateTime dateChange = File.GetLastWriteTime(ResolvedPath);
                    return dateChange.ToString();
                } catch {
                    return "-";
                }
            }
        }


        protected SystemAssemblyReference() { }

        public SystemAssemblyReference(string name) {
            this.FileName = name;
        }

        public override BaseAssemblyReference Clone() {
            // Only the name is copied, so the clone resolves its path again on first use.
            return new SystemAssemblyReference(this.FileName);
        }
    }
}
