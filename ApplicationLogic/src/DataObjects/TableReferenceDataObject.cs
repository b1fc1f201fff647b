using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using System;

namespace ApplicationLogic.DataObjects
{

    /// <summary>
    /// For serialization of references to a table in a (mostly relational) database
    /// </summary>
    [Serializable()]
    public class TableReferenceDataObject : BaseDataObject
    {
        /// <summary>
        /// table-name readable getter on Value object
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string TableName { get { return this.Value.ToString(); } }

        /// <summary>
        /// relative image resource path
        /// </summary>
        public override string ImageKey { get { return "table-link"; } }

        /// <summary>
        /// initialization
        /// </summary>
        public TableReferenceDataObject() : base() { }

        /// <summary>
        /// initialization through table-name
        /// </summary>
        /// <param name="tableName"></param>
        public TableReferenceDataObject(string tableName)
        {
            this.Value = tableName;
        }

        /// <summary>
        /// string-representation
        /// </summary>
        /// <returns></returns>
        public override string GetValueDisplayString()
        {
            if (!string.IsNullOrWhiteSpace(this.DisplayValue))
            {
                return this.DisplayValue;
            }
            if (this.Value == null)
            {
                return "<NULL>";
            }
            return this.Value.ToString();
        }

        /// <summary>
        /// data-object validation test
        /// </summary>
        /// <returns></returns>
        public override ValidationStatus IsValid()
        {
            if (this.Value == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueNotSet);
            }
            else
            {
                if (this.Value.GetType() != typeof(string))
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueWrongType);
                }
                else
                {
                    if(this.Value.ToString().Trim().Length == 0)
                    {
                         return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DataObjectInvalidValue, this.Value));
                    }
                }
            }

            // all good
            return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
        }

        /// <summary>
        /// create new session-data
        /// </summary>
        /// <param name="resultID"></param>
        /// <param name="project"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public override BaseResult ToResult(string resultID, Project project, string functionName)
        {
            return new TableReferenceResult(resultID, this, new TableLayoutDataObject(), project, functionName);
        }

        /// <summary>
        /// create new session-data
        /// </summary>
        /// <param name="resultID"></param>
        /// <param name="project"></param>
        /// <param name="layout"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public TableReferenceResult ToResult(string resultID, Project project, TableLayoutDataObject layout, string functionName)
        {
            var table = project.Database.GetTable(this.TableName);
            return new TableReferenceResult(resultID, this, layout, project, functionName);
        }

        /// <summary>
        /// unused, as this object does not contain project object references
        /// </summary>
        /// <param name="project"></param>
        public override void RebuildAfterLoad(Project project)
        {
        }
    }
}
