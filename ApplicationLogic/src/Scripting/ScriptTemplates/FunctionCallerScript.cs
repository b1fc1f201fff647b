/*
 * Defines a serializable script template that adds no import references, generates its source code
 * on construction and names FunctionCallerDataProvider as its data provider class.
 */
using System;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    [Serializable]
    public class FunctionCallerScript : BaseScript
    {
        protected FunctionCallerScript()
        {
        }

        public FunctionCallerScript(String name, SourceCodeLanguage language)
            : base(name, language)
        {
            GenerateSourceCode();
        }

        [NordaRa.Attributes.ExcludeFromSignatureAttribute]
        public override string DataProviderClass
        {
            get { return "FunctionCallerDataProvider"; }
        }
    }
}
