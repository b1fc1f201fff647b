/*
 * Wraps a single date value, shows it as a short date and checks that a DateTime is actually set
 * before it is turned into a date result. The XmlInclude registration lets XML serialization of
 * this type also carry TimeDataObject instances.
 */
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(TimeDataObject))]
    public class DateDataObject : BaseDataObject
    {
        public override string ImageKey
        {
            get { return "date"; }
        }

        public DateDataObject()
        {
        }

        public DateDataObject(DateTime value) : this()
        {
            Value = value;
        }

        public override string GetValueDisplayString()
        {
            // Null is shown as "<NULL>"; any other value is cast to DateTime and formatted with
            // "d", the current culture's short date pattern.
            if (Value == null)
            {
                return "<NULL>";
            }
            return ((DateTime)Value).ToString("d");
        }

        public override ValidationStatus IsValid()
        {
            // Null is checked first so that GetType below is never called on a missing value; the
            // type test then requires exactly DateTime.
            if (Value == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueNotSet);
            }
            if (Value.GetType() != typeof(DateTime))
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueWrongType);
            }
            return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
        }

        public override void RebuildAfterLoad(Project project)
        {
            // nothing to do since only the typed value is stored as well and everything else is created on the fly
        }

        public override BaseResult ToResult(string resultID, Project project, string functionName)
        {
            return new DateResult(resultID, this, project, functionName);
        }
    }
}
