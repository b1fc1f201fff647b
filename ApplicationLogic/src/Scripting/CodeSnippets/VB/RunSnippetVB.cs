/*
 * Produces an empty Visual Basic Run Sub whose parameter type is the script's DataProviderClass,
 * so a CalculationScript gets poHost As CalculationDataProvider.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class RunSnippetVB : BaseCodeSnippetVB
    {
        public RunSnippetVB(BaseScript script)
            : base("Run Snippet", script)
        {
            this.IsAvailableToUser = false;
            SnippetLines.Add("Public Sub Run(poHost As " + script.DataProviderClass + ")");
            SnippetLines.Add("");
            SnippetLines.Add("End Sub");
        }
    }
}
