using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// For serialization of passwords
    /// </summary>
    [Serializable()]
    public class PasswordDataObject : BaseDataObject
    {
        [NordaRa.Attributes.ExcludeFromSignatureAttribute]
        public string _Value { get; set; }

        /// <summary>
        /// getter: decryption, setter: en crypting
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override object Value
        {
            get { return NordaRa.Common.StringFunctions.DecryptString(this._Value, "ENCRYPTION_KEY_PLACEHOLDER"); }
            set 
            {
                if (value != null)
                {
                    this._Value = NordaRa.Common.StringFunctions.EncryptString(value.ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
                }
            }
        }

        /// <summary>
        /// relative image resource path
        /// </summary>
        public override string ImageKey { get { return "password"; } }

        /// <summary>
        /// initialization
        /// </summary>
        public PasswordDataObject() : base() { }

        /// <summary>
        /// initialization through value
        /// </summary>
        /// <param name="value"></param>
        public PasswordDataObject(string value) : this()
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
                return "*********";
            }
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
                if (this.Value.GetType() != typeof(string))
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
        public override Results.BaseResult ToResult(string resultID, Project project, string functionName)
        {
            return new Results.PasswordResult(resultID, this, project, functionName);
        }
    }
}
