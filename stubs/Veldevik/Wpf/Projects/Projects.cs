// Stand-in for the Veldevik project model (Veldevik.Common.Projects, .DotNet; editor core, not in this commit): plain
// compile-only declarations of the members the solution/project explorers call.
using System;
using System.Collections.Generic;

namespace Veldevik.Common.Projects
{
    public class Project
    {
        public string DefaultExtension { get; set; }

        public IList<string> Files { get; } = new List<string>();

        public bool IsModified { get; set; }

        public string ProjectFileName { get; set; }

        public string ProjectName { get; set; }
    }

    public struct ProjectCreationData
    {
        public ProjectCreationData(string language, string projectType, string projectName, string projectLocation,
            string description, string templatePath)
        {
            Language = language;
            ProjectType = projectType;
            ProjectName = projectName;
            ProjectLocation = projectLocation;
            Description = description;
            TemplatePath = templatePath;
        }

        public string Description { get; set; }

        public string Language { get; set; }

        public string ProjectLocation { get; set; }

        public string ProjectName { get; set; }

        public string ProjectType { get; set; }

        public string TemplatePath { get; set; }
    }
}

namespace Veldevik.Common.Projects.DotNet
{
    public class DotNetProject : Project
    {
        public class AssemblyReference
        {
            public string Name { get; set; }

            public IList<AssemblyReference> Assemblies { get; } = new List<AssemblyReference>();

            public string FullName { get; set; }
        }

        /// <summary>The child projects of a solution folder.</summary>
        public class FolderSettings
        {
            public IList<DotNetProject> Nodes { get; } = new List<DotNetProject>();
        }

        public IList<AssemblyReference> References { get; } = new List<AssemblyReference>();

        public IList<AssemblyReference> AutoReferences { get; } = new List<AssemblyReference>();

        public IList<AssemblyReference> FrameworkReferences { get; } = new List<AssemblyReference>();

        public IList<string> Folders { get; } = new List<string>();

        public IList<string> Resources { get; } = new List<string>();

        public bool IsWpf { get; set; }

        public bool IsMaui { get; set; }

        public bool IsFolder { get; set; }

        public DotNetProject Parent { get; set; }

        public IList<string> SolutionItems { get; } = new List<string>();

        public FolderSettings SolutionSettings { get; } = new FolderSettings();
    }

    public class DotNetSolution
    {
        public DotNetProject DefaultProject { get; set; }

        public bool IsEmpty => Projects.Count == 0;

        public bool IsModified { get; set; }

        public IList<DotNetProject> Projects { get; } = new List<DotNetProject>();

        public string SolutionFileName { get; set; }

        public string SolutionName { get; set; }
    }
}
