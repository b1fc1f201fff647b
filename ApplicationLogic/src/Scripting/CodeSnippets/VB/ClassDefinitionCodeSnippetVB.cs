/*
 * Wraps the lines of the given sub-snippets in Public Partial Class Script and End Class,
 * indenting each copied line by one tab. Because the class is partial, pieces from several scripts
 * that are compiled together merge into one Script class.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class ClassDefinitionCodeSnippetVB : BaseCodeSnippetVB
    {

        //
        //Class definition
        //

        public ClassDefinitionCodeSnippetVB(String name, BaseScript script, params BaseCodeSnippetVB[] subSnippets)
            : base(name, script, subSnippets)
        {
            this.IsAvailableToUser = false;

            SnippetLines.Add("Public Partial Class Script");
            foreach (BaseCodeSnippetVB bs in subSnippets)
            {
                foreach (String s in bs.SnippetLines)
                {
                    SnippetLines.Add("\t" + s);
                }
            }
            SnippetLines.Add("End Class");
        }
    }
}
