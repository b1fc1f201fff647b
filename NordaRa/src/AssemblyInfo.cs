using System;
using System.IO;
using System.Reflection;

namespace NordaRa
{
    /// <summary>
    /// Version, company, copyright and build date of the program (the entry assembly, else this one).
    /// </summary>
    public class AssemblyInfo
    {
        private readonly Assembly _assembly;

        public AssemblyInfo() : this(Assembly.GetEntryAssembly() ?? typeof(AssemblyInfo).Assembly)
        {
        }

        public AssemblyInfo(Assembly assembly)
        {
            _assembly = assembly;
        }

        public string Version => (_assembly.GetName().Version ?? new Version(1, 0, 0, 0)).ToString();

        public string Company => _assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";

        public string Copyright => _assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";

        /// <summary>
        /// Date the assembly file was written, "dd.MM.yyyy"; empty when it has no file.
        /// </summary>
        public string BuildDate => string.IsNullOrEmpty(_assembly.Location) ? "" : File.GetLastWriteTime(_assembly.Location).ToString("dd.MM.yyyy");
    }
}
