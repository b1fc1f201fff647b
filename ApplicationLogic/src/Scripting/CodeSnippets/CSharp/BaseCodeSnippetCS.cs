/*
 * Common base for the C# snippets; it only forwards name and script to the shared base, and each
 * subclass adds its own lines.
 */
using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class BaseCodeSnippetCS: BaseCodeSnippet
    {

        public BaseCodeSnippetCS(String name, BaseScript script, params BaseCodeSnippetCS[] subSnippets)
            : base(name, script)
        {

        }
    }
}
