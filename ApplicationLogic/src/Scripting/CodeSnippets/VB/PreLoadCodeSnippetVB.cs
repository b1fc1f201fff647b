/*
 * Produces an empty Visual Basic PreLoad Function taking an ImportDataProvider and returning a
 * PreviewTable; the parameter type is fixed and does not depend on DataProviderClass.
 */
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class PreLoadCodeSnippetVB : BaseCodeSnippetVB
    {
        public PreLoadCodeSnippetVB(BaseScript script, params BaseCodeSnippetVB[] subSnippets)
            : base("PreLoad", script, subSnippets)
        {
            this.IsAvailableToUser = false;
            SnippetLines.Add("Public Function PreLoad(poHost As ImportDataProvider) As PreviewTable");
            SnippetLines.Add("");
            SnippetLines.Add("End Function");
        }
    }
}
