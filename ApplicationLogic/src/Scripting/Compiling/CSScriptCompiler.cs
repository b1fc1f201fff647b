/*
 * Builds the C# compilation. Each script's stored source is decrypted and parsed into its own
 * syntax tree, and all trees plus the app's assembly references go into one library compilation
 * named after the app. Compiling the trees together lets the partial Script class pieces from
 * several scripts form one class.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Scripting.ScriptTemplates;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using NordaRa.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Loader;

namespace ApplicationLogic.Scripting.Compiling
{
    [Serializable]
    public class CSScriptCompiler: BaseScriptComiler
    {

        protected override Compilation GenerateCompilation(BaseApp app)
        {
            // Parse the cs sources to a SyntaxTree
            var syntaxTrees = new SyntaxTree[app.Scripts.Count];

            int index = 0;
            // Trees keep the order of app.Scripts; the array is sized from Scripts.Count up front.
            foreach (BaseScript script in app.Scripts)
            {
                string decryptedScript = StringFunctions.DecryptString(script.EncrypredSourceCode, "<source-encryption-key>");
                syntaxTrees[index] = CSharpSyntaxTree.ParseText(decryptedScript);
                index++;
            }

            //get references
            List<MetadataReference> metaDatareferences = GetAssemblyReferences(app);

            //create the compilation with all the sources and referenced assemblies
            return CSharpCompilation.Create(
                app.Name,
                syntaxTrees,
                metaDatareferences,
                new CSharpCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary,
                    optimizationLevel: OptimizationLevel.Release));
        }
    }
}
