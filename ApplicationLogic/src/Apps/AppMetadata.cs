/*
 * Holds a serializable snapshot of an app's major and minor version, global ID and minimum
 * required application version, set through properties or copied from a BaseApp.
 */
using System;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class AppMetadata
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        /// <summary>
        /// Built on each read from the two numbers, so major 3 and minor 12 give "3.12".
        /// </summary>
        public string VersionString { get { return MajorVersion + "." + MinorVersion; } }
        public string GlobalID { get; set; }
        public string MinRequiredApplicationVersion { get; set; }

        public AppMetadata()
        {
        }

        public AppMetadata(BaseApp app)
        {
            MajorVersion = app.MajorVersion;
            MinorVersion = app.MinorVersion;
            GlobalID = app.GlobalID;
            MinRequiredApplicationVersion = app.MinRequiredApplicationVersion;
        }
    }
}
