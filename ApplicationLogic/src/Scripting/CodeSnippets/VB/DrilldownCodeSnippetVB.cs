/*
 * Produces an empty Visual Basic Drilldown Sub with a fixed DrilldownDataProvider parameter; the
 * blank line between the header and End Sub is left for the body.
 */
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class DrilldownCodeSnippetVB: BaseCodeSnippetVB
    {
        public DrilldownCodeSnippetVB(BaseScript script)
            : base("Drilldown Snippet", script)
        {
            this.IsAvailableToUser = false;

            SnippetLines.Add("Public Sub Drilldown(poHost As DrilldownDataProvider)");
            SnippetLines.Add("");
            SnippetLines.Add("End Sub");
        }
    }
}
