using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// This data object should be used for the display function output.
    ///
    /// It can process and output:
    /// - text
    /// - chart
    /// - folder structures
    /// </summary>
    [Serializable]
    public class DisplayDataObject : BaseDataObject
    {
        /// <summary>
        /// CALCULATED, INTERNAL.
        /// Runtime reference to the current project instance
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Project Project { get; set; }

        /// <summary>
        /// Serializer constructor.
        /// </summary>
        protected DisplayDataObject()
        {
        }

        /// <summary>
        /// Creates a display data object from the received string
        /// </summary>
        /// <param name="functionName">Function name string for display</param>
        public DisplayDataObject(string functionName)
        {
            // The function name is stored as the value, and that is what validation and display
            // use.
            Value = functionName;
        }

        /// <summary>
        /// relative image resource path
        /// </summary>
        public override string ImageKey => "document_text";

        public override string GetValueDisplayString()
        {
            // Throws if the value is null, which only the serializer constructor path can leave.
            return Value.ToString();
        }

        public override ValidationStatus IsValid()
        {
            // Only a non-blank string counts as valid, and the invalid status carries no message.
            if (Value is string strVal && !string.IsNullOrWhiteSpace(strVal))
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
            }
            else
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, "");
            }
        }

        public override void RebuildAfterLoad(Project project)
        {
            Project = project;
        }

        public override BaseResult ToResult(string resultID, Project project, string functionName)
        {
            // The function name argument is not passed on; the result gets null instead.
            return new DisplayResult(resultID, this, project, null);
        }
    }
}
