/*
 * Distinguishes between two source code languages: VB and CSharp.
 */
namespace ApplicationLogic.Scripting.ScriptTemplates
{
    public enum SourceCodeLanguage
    {
        VB,
        CSharp
    }
}
