/*
 * Produces an empty Visual Basic Evaluate Function returning Boolean; the parameter type is read
 * from the script's DataProviderClass when the constructor runs.
 */
using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class EvaluateSnippetVB : BaseCodeSnippetVB
    {

        public EvaluateSnippetVB(BaseScript script)
            : base("Evaluate Snippet", script)
        {
            this.IsAvailableToUser = false;

            SnippetLines.Add("Public Function Evaluate(poHost As " + script.DataProviderClass + ") As Boolean");
            SnippetLines.Add("");
            SnippetLines.Add("End Function");
        }
    }
}
