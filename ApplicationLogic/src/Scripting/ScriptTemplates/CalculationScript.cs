/*
 * A script kind whose Run method takes a CalculationDataProvider. Its public constructor lets the
 * base fill name, language and imports, then generates the default import and class source.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.Scripting.Compiling;
using NordaRa.Attributes;
using System;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    [Serializable]
    public class CalculationScript: BaseScript
    {

        #region Properties

        [ExcludeFromSignature]
        public override String DataProviderClass
        {
            get { return "CalculationDataProvider"; }
        }
        #endregion

        protected CalculationScript()
        {
            //Empty constructor used only for deserialization
        }

        public CalculationScript(String name, SourceCodeLanguage language)
            : base(name, language)
        {
            GenerateSourceCode();
        }
    }
}
