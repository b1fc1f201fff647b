/*
 * A script kind whose generated source has the imports and an empty partial Script class with no
 * Run method. It overrides GenerateSourceCode with the same import-then-class chaining as the base
 * but passes no sub-snippets, so the text it generates does not use DataProviderClass.
 */
using ApplicationLogic.Scripting.CodeSnippets.VB;
using System;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    public class EmptyScript: BaseScript
    {
        #region Properties

        public override String DataProviderClass
        {
            get { return "CalculationDataProvider"; }
        }
        #endregion

        protected EmptyScript()
        {
            //Empty constructor used only for deserialization
        }

        public EmptyScript(String name, SourceCodeLanguage language)
            : base(name, language)
        {
            GenerateSourceCode();
        }

        /// <summary>
        /// For C# with the ten default imports, the result is ten using lines, a blank line, then
        /// the class opening line and its closing brace.
        /// </summary>
        protected override void GenerateSourceCode()
        {
            String sourceText = "";

            switch (this.Language)
            {
                case SourceCodeLanguage.VB:
                    ImportReferenceSnippetVB snippet = new ImportReferenceSnippetVB(this);
                    sourceText = snippet.InsertSnipped(sourceText, 0);
                    sourceText = new ClassDefinitionCodeSnippetVB("Class", this).InsertSnipped(sourceText, snippet.SnippedLength);
                    break;
                case SourceCodeLanguage.CSharp:
                    CodeSnippets.CSharp.ImportReferenceSnippetCS snippetCS= new CodeSnippets.CSharp.ImportReferenceSnippetCS(this);
                    sourceText = snippetCS.InsertSnipped(sourceText, 0);
                    sourceText = new CodeSnippets.CSharp.ClassDefinitionCodeSnippetCS("Class", this).InsertSnipped(sourceText, snippetCS.SnippedLength);
                    break;
                default:
                    break;
            }
            this.SourceCode = sourceText;
        }
    }
}
