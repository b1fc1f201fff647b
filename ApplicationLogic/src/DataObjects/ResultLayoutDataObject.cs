/*
 * Layout that carries only a display name for a result and never counts as hidden. Display,
 * validation and result conversion all throw NotSupportedException.
 */
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using System;
using System.Xml.Serialization;
namespace ApplicationLogic.DataObjects;

[Serializable]
public class ResultLayoutDataObject : LayoutDataObject
{
    public string DisplayName { get; set; }

    public override string ImageKey => "results";
    public override int GetNumHidden()
    {
        return 0;
    }
    public override string GetValueDisplayString()
    {
        throw new NotSupportedException();
    }
    /// <summary>
    /// Throws instead of returning a status, so validating this layout raises
    /// NotSupportedException.
    /// </summary>
    public override ValidationStatus IsValid()
    {
        throw new NotSupportedException();
    }

    public override BaseResult ToResult(string resultID, Project project, string functionName)
    {
        throw new NotSupportedException();
    }
}
