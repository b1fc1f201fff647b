/*
 * Produces an empty C# Evaluate method returning bool, whose parameter type is read from the
 * script's DataProviderClass when the constructor runs, so each script kind supplies its own host
 * type.
 */
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class EvaluateSnippetCS : BaseCodeSnippetCS
    {

        public EvaluateSnippetCS(BaseScript script)
            : base("Evaluate Snippet", script)
        {
            this.IsAvailableToUser = false;

            SnippetLines.Add("public bool Evaluate(" + script.DataProviderClass + " poHost)");
            SnippetLines.Add("{");
            SnippetLines.Add("");
            SnippetLines.Add("}");
        }
    }
}
