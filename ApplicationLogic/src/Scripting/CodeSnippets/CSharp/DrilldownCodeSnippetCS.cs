/*
 * Produces an empty C# Drilldown method with a fixed DrilldownDataProvider parameter; the blank
 * middle line leaves room for the body, and the snippet is marked as not available to users.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class DrilldownCodeSnippetCS: BaseCodeSnippetCS
    {
        public DrilldownCodeSnippetCS(BaseScript script)
            : base("Drilldown Snippet", script)
        {
            this.IsAvailableToUser = false;
            SnippetLines.Add("public void Drilldown(DrilldownDataProvider poHost)");
            SnippetLines.Add("{");
            SnippetLines.Add("");
            SnippetLines.Add("}");
        }
    }
}
