/*
 * Defines the abstract base for typed values that can be validated, shown as text, turned into
 * result objects and copied. Each subclass supplies its display string, validity check, post-load
 * rebuild and result conversion. The base keeps the raw Value and an optional DisplayValue
 * override, and copies itself by writing to an XML string and reading that back.
 */
using System;
using System.Xml.Serialization;
using DataObjectsResults = ApplicationLogic.DataObjects.Results;
using NordaRa.Common;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.DatabaseWrapper;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// The XmlInclude list lets the XML serializer write and read these derived types where only
    /// BaseDataObject is declared, which the Clone round trip depends on.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(BoolDataObject))]
    [XmlInclude(typeof(DateDataObject))]
    [XmlInclude(typeof(ObjectDataObject))]
    [XmlInclude(typeof(NumberDataObject))]
    [XmlInclude(typeof(TableReferenceDataObject))]
    [XmlInclude(typeof(TextDataObject))]
    [XmlInclude(typeof(LayoutDataObject))]
    [XmlInclude(typeof(ChartDataObject))]
    [XmlInclude(typeof(PasswordDataObject))]
    [XmlInclude(typeof(DisplayDataObject))]
    [XmlInclude(typeof(ExceptionDataObject))]
    [XmlInclude(typeof(PropertyReferenceDataObject))]
    public abstract class BaseDataObject
    {
        public virtual Object Value { get; set; }

        public String DisplayValue { get; set; }

        public abstract String ImageKey { get; }

        /// <summary>
        /// Overload that passes no function name to the subclass conversion.
        /// </summary>
        public DataObjectsResults.BaseResult ToResult(String resultID, Project project)
        {
            return this.ToResult(resultID, project, functionName: null);
        }

        public abstract DataObjectsResults.BaseResult ToResult(String resultID, Project project, String functionName);

        public abstract String GetValueDisplayString();

        public abstract ValidationStatus IsValid();

        public abstract void RebuildAfterLoad(Project project);

        /// <summary>
        /// Copies by turning the object into an XML string and back, with Application.EXTRA_TYPES
        /// passed as extra known types; the copy holds whatever that round trip carries.
        /// </summary>
        public virtual BaseDataObject Clone()
        {
            return XMLFunctions.StringToObject(XMLFunctions.ObjectToString(
                this, typeof(BaseDataObject), Application.EXTRA_TYPES),
                typeof(BaseDataObject), Application.EXTRA_TYPES)
                as BaseDataObject;
        }

        public virtual String GetArchiveString()
        {
            return this.GetValueDisplayString();
        }

    }
}
