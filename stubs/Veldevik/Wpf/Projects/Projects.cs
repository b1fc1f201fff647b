// Stand-in for the Veldevik project model (Veldevik.Common.Projects, .DotNet; editor core, not in this commit): plain
// compile-only declarations of the members the solution/project explorers call.
using System;
using System.Collections.Generic;

namespace Veldevik.Common.Projects
{
    public class Project
    {
        public dynamic DefaultExtension { get; set; }

        public dynamic Files { get; set; }

        public dynamic IsModified { get; set; }

        public dynamic ProjectFileName { get; set; }

        public dynamic ProjectName { get; set; }
    }

    public struct ProjectCreationData
    {
        public ProjectCreationData(params object[] args)
        {
        }

        public dynamic Description { get; set; }

        public dynamic Language { get; set; }

        public dynamic ProjectLocation { get; set; }

        public dynamic ProjectName { get; set; }

        public dynamic ProjectType { get; set; }

        public dynamic TemplatePath { get; set; }
    }
}

namespace Veldevik.Common.Projects.DotNet
{
    public class DotNetProject : Project
    {
        public class AssemblyReference
        {
            public string Name { get; set; }

            public dynamic Assemblies { get; set; }

            public dynamic FullName { get; set; }
        }

        public IList<AssemblyReference> References { get; } = new List<AssemblyReference>();

        public IList<AssemblyReference> AutoReferences { get; } = new List<AssemblyReference>();

        public IList<AssemblyReference> FrameworkReferences { get; } = new List<AssemblyReference>();

        public IList<string> Folders { get; } = new List<string>();

        public IList<string> Resources { get; } = new List<string>();

        public bool IsWpf { get; set; }

        public bool IsMaui { get; set; }

        public dynamic DefaultExtension { get; set; }

        public dynamic Files { get; set; }

        public dynamic IsFolder { get; set; }

        public dynamic IsModified { get; set; }

        public dynamic ProjectFileName { get; set; }

        public dynamic ProjectName { get; set; }

        public dynamic SolutionItems { get; set; }

        public dynamic SolutionSettings { get; set; }
    }

    public class DotNetSolution
    {
        public dynamic DefaultProject { get; set; }

        public dynamic IsEmpty { get; set; }

        public dynamic IsModified { get; set; }

        public dynamic Projects { get; set; }

        public dynamic SolutionFileName { get; set; }

        public dynamic SolutionName { get; set; }
    }
}
