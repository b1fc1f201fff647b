/*
 * Produces an empty C# Run method whose parameter type comes from the script's DataProviderClass,
 * for example CalculationDataProvider for a CalculationScript.
 */
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class RunSnippetCS : BaseCodeSnippetCS
    {
        public RunSnippetCS(BaseScript script)
            : base("Run Snippet", script)
        {
            this.IsAvailableToUser = false;
            SnippetLines.Add("public void Run(" + script.DataProviderClass + " poHost)");
            SnippetLines.Add("{");
            SnippetLines.Add("");
            SnippetLines.Add("}");
        }
    }
}
