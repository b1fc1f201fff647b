// Stand-in for the Veldevik project model (Veldevik.Common.Projects, .DotNet; editor core, not in this commit): plain
// compile-only declarations of the members the solution/project explorers call.
using System;
using System.Collections.Generic;

namespace Veldevik.Common.Projects
{
    public class Project
    {
    }

    public struct ProjectCreationData
    {
    }
}

namespace Veldevik.Common.Projects.DotNet
{
    public class DotNetProject : Project
    {
        public class AssemblyReference
        {
            public string Name { get; set; }
        }

        public IList<string> References { get; } = new List<string>();

        public IList<string> AutoReferences { get; } = new List<string>();

        public IList<AssemblyReference> FrameworkReferences { get; } = new List<AssemblyReference>();

        public IList<string> Folders { get; } = new List<string>();

        public IList<string> Resources { get; } = new List<string>();

        public bool IsWpf { get; set; }

        public bool IsMaui { get; set; }
    }

    public class DotNetSolution
    {
    }
}
