/*
 * Emits one Imports line for each entry in the script's ImportReferences, then a blank line. It
 * reads the list through Script, which the base constructor has already set before this body runs.
 */
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class ImportReferenceSnippetVB: BaseCodeSnippetVB
    {

        public ImportReferenceSnippetVB(BaseScript script)
            : base("ImportReferences Snippet", script)
        {
            this.IsAvailableToUser = false;

            foreach (ImportReference importReference in this.Script.ImportReferences)
            {
                SnippetLines.Add("Imports " + importReference.Import);
            }
            SnippetLines.Add("");
        }
    }
}
