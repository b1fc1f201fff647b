/*
 * Text data object whose value names a file. Display returns the value as text, or null, and
 * ToResult produces a FileReferenceResult.
 */
using System;
using ApplicationLogic.DataObjects.Results;

namespace ApplicationLogic.DataObjects;

[Serializable]
public class FileReferenceDataObject : TextDataObject
{
    public FileReferenceDataObject() : base()
    {
    }
    public FileReferenceDataObject(string value) : base(value)
    {
    }
    public override string ImageKey => "page-link";
    /// <summary>
    /// base.Value bypasses the Value override in FileReferenceExpandedDataObject, so the display
    /// text is always the stored string, never the expanded path.
    /// </summary>
    public override string GetValueDisplayString()
    {
        if (base.Value == null)
        {
            return null;
        }
        else
        {
            return base.Value.ToString();
        }
    }

    public override BaseResult ToResult(string resultID, Project project, string functionName)
    {
        return new FileReferenceResult(resultID, this, project, functionName);
    }
}
