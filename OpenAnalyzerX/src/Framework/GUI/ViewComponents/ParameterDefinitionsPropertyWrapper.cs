using System.Collections.Generic;
using System.ComponentModel;
using ApplicationLogic.Attributes;
using ApplicationLogic.ParameterSignatures;

namespace Framework.GUI.ViewComponents
{
    /// <summary>
    /// The parameter definitions of an app as the property grid shows them: the list in the category "Parameter",
    /// one row per definition, its properties editable.
    /// </summary>
    public class ParameterDefinitionsPropertyWrapper
    {
        public ParameterDefinitionsPropertyWrapper(List<BaseParameterSignature> parameterSignatures)
        {
            ParameterSignatures = parameterSignatures;
        }

        [Category("Parameter"),
            LocalizedDisplayName("T_Parameters")]
        public List<BaseParameterSignature> ParameterSignatures { get; private set; }
    }
}
