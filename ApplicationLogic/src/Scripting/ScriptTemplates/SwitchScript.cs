/*
 * Defines a serializable switch script template that generates language-specific source code on
 * construction and names CalculationDataProvider as its data provider class. Its source has the
 * same layout as the import template's: import references at offset zero, then a class definition
 * after them. Here the class carries an evaluate snippet instead of a pre-load snippet. Unlike the
 * import and export templates, it adds no import references of its own before generating.
 */
using System;
using ApplicationLogic.Scripting.CodeSnippets.CSharp;
using ApplicationLogic.Scripting.CodeSnippets.VB;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    [Serializable]
    public class SwitchScript : BaseScript
    {
        [NordaRa.Attributes.ExcludeFromSignatureAttribute]
        public override string DataProviderClass
        {
            get { return "CalculationDataProvider"; }
        }

        /// <summary>
        /// The parameterless constructor is protected and generates no source code.
        /// </summary>
        protected SwitchScript()
        {
        }

        public SwitchScript(String name, SourceCodeLanguage language)
            : base(name, language)
        {
            GenerateSourceCode();
        }

        protected override void GenerateSourceCode()
        {
            String sourceCode = "";
            switch (Language)
            {
                case SourceCodeLanguage.VB:
                    ImportReferenceSnippetVB importReference = new ImportReferenceSnippetVB(this);
                    sourceCode = importReference.InsertSnipped(sourceCode, 0);

                    // Class
                    ClassDefinitionCodeSnippetVB classDefinition =
                        new ClassDefinitionCodeSnippetVB("Class", this,
                                                         new RunSnippetVB(this),
                                                         new EvaluateSnippetVB(this));
                    // The length of the import snippet is the insertion point, so the class
                    // follows the imports with nothing in between.
                    sourceCode = classDefinition.InsertSnipped(sourceCode, importReference.SnippedLength);
                    break;

                case SourceCodeLanguage.CSharp:

                    ImportReferenceSnippetCS importReferenceCS = new ImportReferenceSnippetCS(this);
                    sourceCode = importReferenceCS.InsertSnipped(sourceCode, 0);

                    // Class
                    ClassDefinitionCodeSnippetCS classDefinitionCS =
                        new ClassDefinitionCodeSnippetCS("Class", this,
                                                         new RunSnippetCS(this),
                                                         new EvaluateSnippetCS(this));
                    sourceCode = classDefinitionCS.InsertSnipped(sourceCode, importReferenceCS.SnippedLength);
                    break;
            }
            // Any language other than VB or CSharp leaves the generated source empty.
            SourceCode = sourceCode;
        }
    }
}
