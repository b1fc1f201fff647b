/*
 * Wraps an exception as a data object. The exception is stored in the base Value, exposed typed
 * through Exception, and turned into an ExceptionResult by ToResult. IsValid reports a type
 * mismatch whenever Value is no longer an Exception. The display text prefers a non-blank
 * DisplayValue over Value.ToString().
 */
using System;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.DataObjects;

[Serializable]
public class ExceptionDataObject : BaseDataObject
{
    public override string ImageKey => "delete_button_error";
    /// <summary>
    /// Yields null when Value has been set to something other than an Exception.
    /// </summary>
    public Exception Exception
    {
        get => Value as Exception;
    }
    protected ExceptionDataObject() { }
    /// <summary>
    /// Returns "&lt;NULL&gt;" when there is no value. A DisplayValue that is null or only
    /// whitespace falls back to the exception's own ToString text.
    /// </summary>
    public override string GetValueDisplayString()
    {
        if (Value == null)
        {
            return "<NULL>";
        }
        else
        {
            if( DisplayValue == null || DisplayValue.Trim().Length == 0 )
            {
                return Value.ToString();
            }
            else
            {
                return DisplayValue;
            }
        }
    }
    public ExceptionDataObject(Exception exception)
    {
        Value = exception;
    }
    public override ValidationStatus IsValid()
    {
        if (Value is not System.Exception)
        {
            return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectTypeMissmatch, ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueWrongType);
        }

        return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
    }
    /// <summary>
    /// Holds no project references to restore after loading.
    /// </summary>
    public override void RebuildAfterLoad(Project project)
    {
    }
    public override BaseResult ToResult(string resultID, Project project, string functionName)
    {
        return new ExceptionResult(resultID, this, project, functionName);
    }
}
