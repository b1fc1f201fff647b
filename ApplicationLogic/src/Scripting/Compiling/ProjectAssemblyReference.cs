/*
 * Describes a referenced assembly that ships beside the application. FileName holds a bare name
 * without extension and resolves to a .dll in the application's base directory. Existence, version
 * and change date are then read from that file on each access, with failures mapped to false or
 * "-".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace ApplicationLogic.Scripting.Compiling {
    [Serializable]
    public class ProjectAssemblyReference : BaseAssemblyReference {
        [XmlIgnore]
        public override string ResolvedPath => Path.Combine(AppContext.BaseDirectory, FileName + ".dll");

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
        public override string AssemblyType => "Project";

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

        protected ProjectAssemblyReference() { }

        public ProjectAssemblyReference(string filename) {
            this.FileName = filename;
        }

        public override BaseAssemblyReference Clone() {
            return new ProjectAssemblyReference(this.FileName);
        }
    }
}
