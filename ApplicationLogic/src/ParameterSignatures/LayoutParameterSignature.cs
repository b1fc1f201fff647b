/*
 * Abstract base for layout parameters that adds nothing to BaseParameterSignature besides
 * constructors; its XmlInclude attributes let XmlSerializer handle the table and chart layout
 * subclasses through this type.
 */
using NLog;
using NordaRa.Attributes;
using System;
using System.Xml.Serialization;
using static Database.DatabaseDataModel;


namespace ApplicationLogic.ParameterSignatures
{
    [Serializable()]
    [XmlInclude(typeof(TableLayoutParameterSignature))]
    [XmlInclude(typeof(ChartLayoutParameterSignature))]
    public abstract class LayoutParameterSignature : BaseParameterSignature
    {
        protected LayoutParameterSignature() { }

        public LayoutParameterSignature(string name, long id)
            : base(name, id)
        {
        }
    }
}
