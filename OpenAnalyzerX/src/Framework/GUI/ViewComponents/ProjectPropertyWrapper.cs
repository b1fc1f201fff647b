using System.ComponentModel;
using ApplicationLogic;
using ApplicationLogic.Attributes;

namespace Framework.GUI.ViewComponents
{
    /// <summary>
    /// The project's settings as shown and edited in the property view (PropertyEditor). Reads and writes go
    /// straight to the project; working directory and culture are editable, the rest is shown only.
    /// </summary>
    public class ProjectPropertyWrapper
    {
        [Browsable(false)]
        public Project Project { get; private set; }

        public ProjectPropertyWrapper(Project project)
        {
            Project = project;
        }

        [Category("General"),
            LocalizedDisplayName("T_Name"),
            ReadOnly(true)]
        public string Name
        {
            get { return Project.ProjectName; }
        }

        [Category("General"),
            LocalizedDisplayName("T_ProjectFilePath"),
            ReadOnly(true)]
        public string ProjectFilePath
        {
            get { return Project.ProjectSaveFilePath; }
        }

        [Category("General"),
            LocalizedDisplayName("T_ProjectDatabasePath"),
            ReadOnly(true)]
        public string ProjectDatabasePath
        {
            get { return Project.WorkingDatabaseDir; }
        }

        /// <summary>
        /// Empty for the folder of the project file.
        /// </summary>
        [Category("General"),
            LocalizedDisplayName("T_ProjectWorkingDirectory")]
        public string ProjectWorkingDirectory
        {
            get { return Project.ProjectWorkingDirectory; }
            set { Project.ProjectWorkingDirectory = value; }
        }

        /// <summary>
        /// Culture the apps of the project run under (e.g. "de-DE"); empty for the current culture.
        /// </summary>
        [Category("General"),
            LocalizedDisplayName("T_ProjectCultureInfoName")]
        public string ProjectCultureInfoName
        {
            get { return Project.ExecutionCultureName; }
            set { Project.ExecutionCultureName = value; }
        }

        [Category("Version"),
            LocalizedDisplayName("T_CreatedUnderProgramVersion"),
            ReadOnly(true)]
        public string CreatedUnderProgramVersion
        {
            get { return Project.ApplicationVersion; }
        }
    }
}
