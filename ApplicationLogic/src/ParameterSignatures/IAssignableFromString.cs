/*
 * Declares how a value is set from text, either from one string or from a delimited list, using an
 * optional culture or an exact format string.
 */
namespace ApplicationLogic.ParameterSignatures
{
    public interface IAssignableFromString
    {
        void AssignFromString(string value, Project project, System.Globalization.CultureInfo cult = null);
        void AssignFromStringParseExact(string value, Project project, System.Globalization.CultureInfo cult, string formatString);
        /// <summary>
        /// listDelimiter splits listValue into separate items.
        /// </summary>
        void AssignFromStringList(string listValue, string listDelimiter, Project project, System.Globalization.CultureInfo cult = null);
        void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, System.Globalization.CultureInfo cult, string formatString);
    }
}
