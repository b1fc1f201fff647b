/*
 * Emits one using line for each entry in the script's ImportReferences, in list order, followed by
 * a blank line. The list must be set; an empty list yields just the blank line.
 */
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class ImportReferenceSnippetCS: BaseCodeSnippetCS
    {
        public ImportReferenceSnippetCS(BaseScript script)
            : base("ImportReferences Snippet", script)
        {
            this.IsAvailableToUser = false;
            foreach (ImportReference importReference in script.ImportReferences)
            {
                SnippetLines.Add("using " + importReference.Import + ";");
            }
            SnippetLines.Add("");
        }

        
    }
}
