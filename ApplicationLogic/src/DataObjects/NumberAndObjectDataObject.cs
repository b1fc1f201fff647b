using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// For serialization of generic numerical data such as database values, counters, etc.
    /// </summary>
    [Serializable()]
    public class NumberDataObject : BaseDataObject
    {
        /// <summary>
        /// initialization
        /// </summary>
        public NumberDataObject() : base() { }

        /// <summary>
        /// initialization through value
        /// </summary>
        /// <param name="value"></param>
        public NumberDataObject(int value) : this()
        {
            this.Value = value;
        }

        /// <summary>
        /// initialization through value
        /// </summary>
        /// <param name="value"></param>
        public NumberDataObject(long value) : this()
        {
            this.Value = value;
        }

        /// <summary>
        /// initialization through value
        /// </summary>
        /// <param name="value"></param>
        public NumberDataObject(decimal value) : this()
        {
            this.Value = value;
        }

        /// <summary>
        /// relative image resource path
        /// </summary>
        public override string ImageKey { get { return "format_number"; } }

        /// <summary>
        /// string-representation
        /// </summary>
        /// <returns></returns>
        public override string GetValueDisplayString()
        {
            if (this.Value == null)
            {
                return "<NULL>";
            }
            return string.Format("{0}", this.Value);
        }

        /// <summary>
        /// data-object validation test
        /// </summary>
        /// <returns></returns>
        public override ApplicationLogic.DataTypes.Validation.ValidationStatus IsValid()
        {
            if (this.Value == null)
            {
                return new ApplicationLogic.DataTypes.Validation.ValidationStatus(ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid, ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueNotSet);
            }
            else
            {
                Type castType = this.Value.GetType();
                if (castType != typeof(int) && castType != typeof(long) && castType != typeof(double) && castType != typeof(decimal))
                {
                    return new ApplicationLogic.DataTypes.Validation.ValidationStatus(ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid, ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueWrongType);
                }
            }

            // all good
            return new ApplicationLogic.DataTypes.Validation.ValidationStatus(ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.Valid, "");
        }

        /// <summary>
        /// unused, as this object does not contain project object references
        /// </summary>
        /// <param name="project"></param>
        public override void RebuildAfterLoad(Project project)
        {
        }

        /// <summary>
        /// session instance
        /// </summary>
        /// <param name="resultID"></param>
        /// <param name="project"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public override ApplicationLogic.DataObjects.Results.BaseResult ToResult(string resultID, Project project, string functionName)
        {
            return new ApplicationLogic.DataObjects.Results.NumberResult(resultID, this, project, functionName);
        }
    }

    /// <summary>
    /// For serialization of strings, if the subtypes below are to inconvenient
    /// </summary>
    [Serializable()]
    public class ObjectDataObject : BaseDataObject
    {
        public override string ImageKey { get { return "item"; } }

        /// <summary>
        /// initialization
        /// </summary>
        public ObjectDataObject() : base() { }

        /// <summary>
        /// initialization through value
        /// </summary>
        /// <param name="value"></param>
        public ObjectDataObject(object value) : this()
        {
            this.Value = value;
        }

        /// <summary>
        /// string-representation
        /// </summary>
        /// <returns></returns>
        public override string GetValueDisplayString()
        {
            if (this.Value == null)
            {
                return "<NULL>";
            }
            else
            {
                if(!string.IsNullOrWhiteSpace(this.DisplayValue))
                {
                    return this.DisplayValue;
                }
            }

            return string.Format("{0}", this.Value);
        }

        /// <summary>
        /// data-object validation test
        /// </summary>
        /// <returns></returns>
        public override ApplicationLogic.DataTypes.Validation.ValidationStatus IsValid()
        {
            if (this.Value == null)
            {
                return new ApplicationLogic.DataTypes.Validation.ValidationStatus(ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid, ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueNotSet);
            }

            // all good
            return new ApplicationLogic.DataTypes.Validation.ValidationStatus(ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.Valid, "");
        }

        /// <summary>
        /// unused, as this object does not contain project object references
        /// </summary>
        /// <param name="project"></param>
        public override void RebuildAfterLoad(Project project)
        {
        }

        /// <summary>
        /// session-instance
        /// </summary>
        /// <param name="resultID"></param>
        /// <param name="project"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public override ApplicationLogic.DataObjects.Results.BaseResult ToResult(string resultID, Project project, string functionName)
        {
            throw new NotImplementedException();
        }
    }
}
