/*
 * Defines a script: its name, language, import list and source, with the source stored only in
 * encrypted form. The public constructor fills ten default imports; a subclass constructor then
 * calls GenerateSourceCode, which chains an import snippet and a class snippet holding a Run
 * method and writes the result through SourceCode. The compilers later decrypt EncrypredSourceCode
 * to get the text back. Clone copies a script by an XML round trip, so only serialized members
 * survive.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Scripting.CodeSnippets.VB;
using NordaRa.Attributes;
using NordaRa.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.Tasks;
using ApplicationLogic.Scripting.CodeSnippets.CSharp;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    [Serializable]
    [XmlInclude(typeof(CalculationScript))]
    [XmlInclude(typeof(ExportScript))]
    [XmlInclude(typeof(ImportScript))]
    [XmlInclude(typeof(FunctionCallerScript))]
    [XmlInclude(typeof(SwitchScript))]
    [XmlInclude(typeof(EmptyScript))]
    public abstract class BaseScript
    {
        /// <summary>
        /// Type name that the Run and Evaluate snippets put in the poHost parameter; both
        /// subclasses shown here return CalculationDataProvider.
        /// </summary>
        public abstract String DataProviderClass { get; }

        #region Properties

        /// <summary>
        /// Excluded from XML, so clones and deserialized scripts do not get the list from the data;
        /// the public constructor is where it is created and filled.
        /// </summary>
        [XmlIgnore]
        public List<ImportReference> ImportReferences { get; set; }

        [IncludeInSignature]
        public String EncrypredSourceCode { get; set; }

        /// <summary>
        /// Write-only: a non-empty value is trimmed and given one trailing "\n", so "  x = 1  " is
        /// stored as "x = 1\n"; null or empty text is encrypted unchanged.
        /// </summary>
        [XmlIgnore]
        public String SourceCode
        {
            set
            {
                String newScript = value;

                if (!String.IsNullOrEmpty(newScript))
                {
                    //NOTE: trailing new line is needed by older compiled source code when using SafeEnumeration
                    newScript = newScript.Trim() + "\n";
                }

                EncrypredSourceCode = StringFunctions.EncryptString(newScript, "<source-encryption-key>");
            }
        }
        public SourceCodeLanguage Language { get; set; }
        public String Name { get; set; }
        [XmlIgnore]
        public String NameExt
        {
            get { return GetNameWithExtension(); }
        }
        [XmlIgnore]
        public Tuple<String, int> ImageKeyAndSize
        {
            get { return GetImageKeyAndSize(); }
        }

        private Tuple<String, int> GetImageKeyAndSize()
        {
            return new Tuple<string, int>("script", 16);
        }

        /// <summary>
        /// Blank names give an empty string. VB and CSharp add .vb or .cs to the trimmed name, so "
        /// Calc " in C# becomes Calc.cs; any other language returns Name untrimmed.
        /// </summary>
        private String GetNameWithExtension()
        {
            if (String.IsNullOrWhiteSpace(this.Name))
            {
                return String.Empty;
            }

            switch (this.Language)
            {
                case SourceCodeLanguage.VB:
                    return String.Format("{0}.vb", this.Name.Trim());
                case SourceCodeLanguage.CSharp:
                    return String.Format("{0}.cs", this.Name.Trim());
                default:
                    return this.Name;
            }
        }

        #endregion

        protected BaseScript()
        {
            
        }

        /// <summary>
        /// Stores an empty source first, then the ten default imports. GenerateSourceCode is left
        /// to subclass constructors, which run after this body and so see the full import list.
        /// </summary>
        public BaseScript(String name, SourceCodeLanguage language)
            : this()
        {
            this.Name = name;
            this.Language = language;

            ImportReferences = new List<ImportReference>();

            SourceCode = "";

            ImportReferences.Add(new ImportReference("System"));
            ImportReferences.Add(new ImportReference("System.Collections.Generic"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.Apps.DataProviders"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.DataObjects"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.DatabaseWrapper"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.DatabaseWrapper.Sets"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.DatabaseWrapper.TableUtility"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.DatabaseWrapper.TableOperations"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.DatabaseWrapper.Columns"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.Tasks"));
        }

        /// <summary>
        /// Builds the import text first, then inserts the class definition at that text's length,
        /// which is its end, so the class follows the blank line after the imports. The stored text
        /// is a snapshot, so imports added later do not change it; an unlisted language stores an
        /// empty source.
        /// </summary>
        protected virtual void GenerateSourceCode()
        {
            String sourceText = "";

            switch (this.Language)
            {
                case SourceCodeLanguage.VB:
                    ImportReferenceSnippetVB snippet = new ImportReferenceSnippetVB(this);
                    sourceText = snippet.InsertSnipped(sourceText, 0);
                    sourceText = new ClassDefinitionCodeSnippetVB("Class", this, 
                        new RunSnippetVB(this)).InsertSnipped(sourceText, snippet.SnippedLength);
                    break;
                case SourceCodeLanguage.CSharp:
                    ImportReferenceSnippetCS snippetCS = new ImportReferenceSnippetCS(this);
                    sourceText = snippetCS.InsertSnipped(sourceText, 0);
                    sourceText = new ClassDefinitionCodeSnippetCS("Class", this,
                        new RunSnippetCS(this)).InsertSnipped(sourceText, snippetCS.SnippedLength);
                    break;
                default:
                    break;
            }
            this.SourceCode = sourceText;
        }

        /// <summary>
        /// Contains uses default equality, and ImportReference has no Equals override, so a new
        /// instance with the same Import text is added again; true means the list grew.
        /// </summary>
        public bool AddImportReference(ImportReference reference)
        {
            if (!ImportReferences.Contains(reference))
            {
                ImportReferences.Add(reference);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the very instance that was added, and returns false when that instance is
        /// not in the list.
        /// </summary>
        public bool RemoveImportReference(ImportReference reference)
        {
            if (ImportReferences.Contains(reference))
            {
                ImportReferences.Remove(reference);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Round-trips the script through XML as its runtime type; members marked XmlIgnore, such
        /// as ImportReferences, are not copied, while name, language and encrypted source are.
        /// </summary>
        public BaseScript Clone()
        {
            String sSerialized = XMLFunctions.ObjectToString(this, Application.EXTRA_TYPES);
            return XMLFunctions.StringToObject(sSerialized, this.GetType(), Application.EXTRA_TYPES) as BaseScript;
        }
    }
}
