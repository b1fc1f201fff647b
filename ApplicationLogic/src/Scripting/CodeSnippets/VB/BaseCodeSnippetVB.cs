/*
 * Common base for the Visual Basic snippets; it passes name and script to the shared base, and
 * each subclass adds its own lines.
 */
using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class BaseCodeSnippetVB : BaseCodeSnippet
    {

        public BaseCodeSnippetVB(String name, BaseScript script, params BaseCodeSnippetVB[] subSnippets)
            : base(name, script)
        {

        }
    }
}
