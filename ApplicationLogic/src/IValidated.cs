using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic
{
    /// <summary>
    /// An object that can check itself against the project it lives in.
    /// </summary>
    public interface IValidated
    {
        ValidationStatus Validate(Project project);
    }
}
