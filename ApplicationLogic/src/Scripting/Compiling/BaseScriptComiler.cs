/*
 * Turns an app's scripts into a loaded assembly. Compile asks the language subclass for a Roslyn
 * Compilation of all scripts and references, then GenerateAssembly emits that compilation to
 * memory and loads it. A failed emit becomes an exception that lists every error with its
 * location.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.Exceptions;
using Microsoft.CodeAnalysis;
using NordaRa.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ApplicationLogic.Scripting.Compiling
{
    [Serializable]
    [XmlInclude(typeof(VBScriptCompiler))]
    [XmlInclude(typeof(CSScriptCompiler))]
    public abstract class BaseScriptComiler
    {
        /// <summary>
        /// creates an assembly containing the information from the compilation
        /// </summary>
        /// <param name="compilation"></param>
        /// <returns></returns>
        protected Assembly GenerateAssembly(Compilation compilation)
        {
            if (compilation == null)
            {
                throw new Exception("You need to compile before generating the assembly");
            }

            MemoryStream memoryStream = new MemoryStream();
            var result = compilation.Emit(memoryStream);

            if (!result.Success)
            {
                // Only errors and warnings promoted to errors are reported; plain warnings are
                // dropped from the message.
                IEnumerable<Diagnostic> failures = result.Diagnostics.Where(diagnostic =>
                    diagnostic.IsWarningAsError ||
                    diagnostic.Severity == DiagnosticSeverity.Error);

                List<Microsoft.CodeAnalysis.Diagnostic> errors = failures.ToList();

                String errorString = "";
                foreach (Microsoft.CodeAnalysis.Diagnostic diagnostic in errors)
                {
                    errorString += String.Format("{0} at {1}{2}", diagnostic.GetMessage(), diagnostic.Location.ToString(), Environment.NewLine);
                }

                // The outer exception carries code 10 and the full list; the inner one gives a
                // summary, so three errors yield the first error followed by " and 2 more Errors".
                throw new OAException(errorString, 10, new OAException(errors[0] + " and " + (errors.Count - 1) + " more Errors", 0, null));
            }

            // Emit leaves the stream at its end, so it is rewound before loading reads the bytes;
            // each compile then loads into a new AppLoadContext named with a fresh GUID.
            memoryStream.Seek(0, SeekOrigin.Begin);
            Assembly assembly = new AppLoadContext(Guid.NewGuid().ToString()).LoadFromStream(memoryStream);
            memoryStream.Close();

            return assembly;
        }

        /// <summary>
        /// Builds one metadata reference per app assembly reference from its resolved file path, in
        /// list order. No framework assemblies are added here, so everything a script uses must
        /// come from this list.
        /// </summary>
        protected List<MetadataReference> GetAssemblyReferences(BaseApp app)
        {
            List<MetadataReference> metaDatareferences = new List<MetadataReference>();
            //add used workspace assemblies
            foreach (BaseAssemblyReference reference in app.AssemblyReferences)
            {
                metaDatareferences.Add(MetadataReference.CreateFromFile(reference.ResolvedPath));
            }
            return metaDatareferences;
        }

        public Assembly Compile(BaseApp app)
        {
            Compilation compilation = GenerateCompilation(app);
            //get the assembly out of the compilation
            return GenerateAssembly(compilation);
        }
        protected abstract Compilation GenerateCompilation(BaseApp app);
    }
}
