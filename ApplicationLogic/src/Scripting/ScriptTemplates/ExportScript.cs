/*
 * Defines a serializable export script template. On construction it adds import references for the
 * Reader and Writer wrappers and System.Data, then generates its source code, and it names
 * ExportDataProvider as its data provider class.
 */
using System;
using ApplicationLogic.Scripting.Compiling;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    [Serializable]
    public class ExportScript : BaseScript
    {
        protected ExportScript()
        {
        }

        public ExportScript(String name, SourceCodeLanguage language)
            : base(name, language)
        {
            ImportReferences.Add(new ImportReference("ApplicationLogic.IOWrapper.Reader"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.IOWrapper.Writer"));
            ImportReferences.Add(new ImportReference("System.Data"));
            // Called last so that the three references are already in ImportReferences when the
            // source is generated.
            GenerateSourceCode();
        }

        [NordaRa.Attributes.ExcludeFromSignatureAttribute]
        public override string DataProviderClass
        {
            get { return "ExportDataProvider"; }
        }
    }
}
