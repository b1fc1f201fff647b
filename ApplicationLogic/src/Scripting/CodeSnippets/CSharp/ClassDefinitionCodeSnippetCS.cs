/*
 * Wraps the lines of the given sub-snippets in a partial Script class, prefixing each copied line
 * with one tab. The lines are copied while the constructor runs, so later edits to a sub-snippet
 * do not reach this one. With no sub-snippets, only the opening and closing lines remain.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class ClassDefinitionCodeSnippetCS : BaseCodeSnippetCS
    {

        //
        //Class definition
        //

        public ClassDefinitionCodeSnippetCS(String name, BaseScript script, params BaseCodeSnippetCS[] subSnippets)
            : base(name, script, subSnippets)
        {
            this.IsAvailableToUser = false;

            SnippetLines.Add("public partial class Script {");
            foreach (BaseCodeSnippetCS bs in subSnippets)
            {
                foreach (String s in bs.SnippetLines)
                {
                    SnippetLines.Add("\t" + s);
                }
            }
            SnippetLines.Add("}");
        }
    }
}
