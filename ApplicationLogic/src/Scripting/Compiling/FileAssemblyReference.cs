/*
 * Describes a referenced assembly by an explicit file path. The stored FileName is used unchanged
 * as the resolved path. The existence, version and change-date properties query the file system on
 * every read and turn failures into false or "-".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace ApplicationLogic.Scripting.Compiling {
    [Serializable]
    public class FileAssemblyReference : BaseAssemblyReference {
        [XmlIgnore]
        public override string ResolvedPath => FileName;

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
                    // A FileVersion such as "4.7.3062.0" becomes "4.7.3062". A missing file, a
                    // null or malformed version, or one with fewer than three parts throws and
                    // yields "-".
                    System.Version fileVersion = new System.Version(FileVersionInfo.GetVersionInfo(ResolvedPath).FileVersion);
                    return fileVersion.ToString(3);
                } catch {
                    return "-";
                }
            }
        }

        [XmlIgnore]
        public override string AssemblyType => "File";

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

        protected FileAssemblyReference() { }

        public FileAssemblyReference(string path) {
            this.FileName = path;
        }

        public override BaseAssemblyReference Clone() {
            return new FileAssemblyReference(this.FileName);
        }
    }
}
