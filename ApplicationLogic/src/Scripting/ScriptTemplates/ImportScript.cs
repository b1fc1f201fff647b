/*
 * Defines a serializable import script template that adds Reader, Writer and System.Data import
 * references on construction and then assembles its source code from language-specific snippets.
 * GenerateSourceCode builds the source from an empty string in two steps: first the import
 * references, then a class definition that holds a run snippet and a pre-load snippet, placed
 * right after the imports. The data provider class it reports is ImportDataProvider.
 */
using System;
using ApplicationLogic.Scripting.CodeSnippets.CSharp;
using ApplicationLogic.Scripting.CodeSnippets.VB;
using ApplicationLogic.Scripting.Compiling;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    [Serializable]
    public class ImportScript : BaseScript
    {
        protected ImportScript()
        {
        }

        public ImportScript(String name, SourceCodeLanguage language)
            : base(name, language)
        {
            ImportReferences.Add(new ImportReference("ApplicationLogic.IOWrapper.Reader"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.IOWrapper.Writer"));
            ImportReferences.Add(new ImportReference("System.Data"));
            // Runs after the references are added, so the import snippet built from this script
            // sees all three.
            GenerateSourceCode();
        }

        protected override void GenerateSourceCode()
        {
            String sourceCode = "";
            switch (Language)
            {
                case SourceCodeLanguage.VB:
                    ImportReferenceSnippetVB importReference = new ImportReferenceSnippetVB(this);
                    // Inserting at offset 0 into the empty string puts the import block at the
                    // very start.
                    sourceCode = importReference.InsertSnipped(sourceCode, 0);

                    // Class
                    ClassDefinitionCodeSnippetVB classDefinition =
                        new ClassDefinitionCodeSnippetVB("Class", this,
                                                         new RunSnippetVB(this),
                                                         new PreLoadCodeSnippetVB(this));
                    // The import snippet's SnippedLength is used as the offset, so the class
                    // definition lands directly after the imports.
                    sourceCode = classDefinition.InsertSnipped(sourceCode, importReference.SnippedLength);
                    break;

                case SourceCodeLanguage.CSharp:

                    ImportReferenceSnippetCS importReferenceCS = new ImportReferenceSnippetCS(this);
                    sourceCode = importReferenceCS.InsertSnipped(sourceCode, 0);

                    // Class
                    ClassDefinitionCodeSnippetCS classDefinitionCS =
                        new ClassDefinitionCodeSnippetCS("Class", this,
                                                         new RunSnippetCS(this),
                                                         new PreLoadCodeSnippetCS(this));
                    sourceCode = classDefinitionCS.InsertSnipped(sourceCode, importReferenceCS.SnippedLength);
                    break;
            }
            // If Language is neither VB nor CSharp, no case matches and SourceCode is set to an
            // empty string.
            SourceCode = sourceCode;
        }

        [NordaRa.Attributes.ExcludeFromSignatureAttribute]
        public override string DataProviderClass
        {
            get { return "ImportDataProvider"; }
        }
    }
}
