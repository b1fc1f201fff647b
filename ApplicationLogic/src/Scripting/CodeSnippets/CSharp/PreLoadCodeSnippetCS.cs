/*
 * Produces an empty C# PreLoad method taking an ImportDataProvider and returning a PreviewTable;
 * unlike Run and Evaluate, its parameter type is fixed rather than read from the script.
 */
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class PreLoadCodeSnippetCS : BaseCodeSnippetCS
    {
        public PreLoadCodeSnippetCS(BaseScript script, params BaseCodeSnippetCS[] subSnippets)
            : base("PreLoad", script, subSnippets)
        {
            this.IsAvailableToUser = false;
            SnippetLines.Add("public PreviewTable PreLoad(ImportDataProvider poHost)");
            SnippetLines.Add("{");
            SnippetLines.Add("");
            SnippetLines.Add("}");
        }
    }
}
