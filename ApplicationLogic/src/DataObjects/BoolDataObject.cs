/*
 * Wraps a Boolean as a data object. It shows the value as a localized yes or no label unless a
 * display override is set, treats it as valid whenever a value is present, and converts it into a
 * BoolResult.
 */
using System;
using DataObjectsResults = ApplicationLogic.DataObjects.Results ;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.DatabaseWrapper;

namespace ApplicationLogic.DataObjects
{
    [Serializable()]
    public class BoolDataObject : BaseDataObject
    {
        public override String ImageKey
        {
            get
            {
                return "control_check_box";
            }
        }

        public BoolDataObject()
        {
        }

        public BoolDataObject(Boolean value)
            : this()
        {
            this.Value = value;
        }

        /// <summary>
        /// A null Value wins over everything, then a non-blank DisplayValue, then the localized
        /// label; for example Value true with a DisplayValue of only spaces yields the Yes label,
        /// because whitespace-only overrides are ignored.
        /// </summary>
        public override String GetValueDisplayString()
        {
            if (this.Value is null)
            {
                return "<NULL>";
            }
            else if (String.IsNullOrWhiteSpace(this.DisplayValue) == false)
            {
                return this.DisplayValue;
            }
            else
            {
                // Value must hold a Boolean at this point; the unboxing cast throws if another
                // type was assigned through the base Value setter.
                if ((Boolean)this.Value)
                {
                    return Application.LanguageHandler.AllText.Labels.T_Yes;
                }
                else
                {
                    return Application.LanguageHandler.AllText.Labels.T_No;
                }
            }
        }

        /// <summary>
        /// Only a missing value makes the object invalid; true and false are both valid.
        /// </summary>
        public override ValidationStatus IsValid()
        {
            if (this.Value is null)
            {
                return new ValidationStatus(
                    ValidationStatus.ValidationCode.DataObjectInvalid,
                    Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueNotSet);
            }
            else
            {
                return new ValidationStatus(
                    ValidationStatus.ValidationCode.Valid,
                    "");
            }
        }

        public override void RebuildAfterLoad(Project project)
        {
            // nothing do to
        }

        public override DataObjectsResults.BaseResult ToResult(string resultID, Project project, string functionName)
        {
            return new DataObjectsResults.BoolResult(resultID, this, project, functionName);
        }
    }
}
