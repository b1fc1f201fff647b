/*
 * Builds the Visual Basic compilation the same way as the C# one: it decrypts each script, parses
 * it into a syntax tree, and compiles all trees with the app's references into a library named
 * App.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Scripting.ScriptTemplates;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using NordaRa.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Loader;

namespace ApplicationLogic.Scripting.Compiling
{
    [Serializable]
    public class VBScriptCompiler: BaseScriptComiler
    {

        /// <summary>
        /// No project-level imports are set, so each script relies on its own Imports lines.
        /// Checked overflow makes integer arithmetic such as Integer.MaxValue + 1 throw an
        /// OverflowException at run time instead of wrapping.
        /// </summary>
        protected override Compilation GenerateCompilation(BaseApp app)
        {
            // Parse the VB sources to a SyntaxTree
            var syntaxTrees = new SyntaxTree[app.Scripts.Count];

            int index = 0;
            foreach (BaseScript script in app.Scripts)
            {
                string decryptedScript = StringFunctions.DecryptString(script.EncrypredSourceCode, "<source-encryption-key>");
                syntaxTrees[index] = VisualBasicSyntaxTree.ParseText(decryptedScript);
                index++;
            }

            //get references
            List<MetadataReference> metaDatareferences = GetAssemblyReferences(app);

            //create the compilation with all the sources and referenced assemblies
            return VisualBasicCompilation.Create(
                "App",
                syntaxTrees,
                metaDatareferences,
                new VisualBasicCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary,
                    optimizationLevel: OptimizationLevel.Release,
                    globalImports: null,
                    checkOverflow: true));
        }
    }
}
