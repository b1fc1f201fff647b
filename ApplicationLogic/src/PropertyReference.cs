/*
 * Points at a property of an app node by NodeID and ItemID and resolves it to the object that
 * app.GetProperty returns. Display text takes the node's DisplayName and the name of the app
 * Result whose Name matches ItemID. Validation passes the found property's own IsValid status
 * through. Equality, hashing and Clone use only the two IDs.
 */
using System.Diagnostics.CodeAnalysis;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Tree;

namespace ApplicationLogic;

/// <summary>
/// Aproperty reference  when serialized is connected to a public Serializable property of an app
/// </summary>
[Serializable]
public class PropertyReference : ItemReference
{
    protected PropertyReference()
    {
    }

    public PropertyReference(string nodeID, string itemID) : base(nodeID, itemID)
    {

    }

    /// <summary>
    /// Resolve will return the assigned Property on the referenced app... 
    /// </summary>
    /// <param name="project"></param>
    /// <returns></returns>
    public override object Resolve(Project project)
    {

        BaseApp app = this.GetReferencedApp(project);
        if (app == null) return null;
        // Returns null when the app cannot be found; otherwise it returns whatever GetProperty
        // returns for ItemID.
        return app.GetProperty(this.ItemID);
    }

    public override string ToString()
    {
        return NodeID + "/" + ItemID;
    }

    /// <summary>
    /// For example, node "Filter" with ItemID "Out" gives "Filter/Out". An unresolved node gives
    /// "&lt;NULL&gt;".
    /// </summary>
    public override string ToString(Project project)
    {
        AppNodeHandler appNode = this.GetReferencedNode(project);
        if (appNode != null)
        {
            var y = this.GetCorrespondingResult(project);
            if (y != null)
                return appNode.DisplayName + "/" + y.Name;
            else
                return appNode.DisplayName + "/" + ItemID;
        }
        else return "<NULL>";
    }

    public override ValidationStatus Validate(Project project)
    {

        // There are three outcomes: a missing app gives ReferenceInvalid, a missing property gives
        // ReferencedObjectMissing naming both IDs, and a found property returns its own IsValid
        // status.
        BaseApp app = this.GetReferencedApp(project);
        if (app == null) return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, String.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_TargetElementMissing, NodeID));

        BaseDataObject result = app.GetProperty(this.ItemID);
        if (result != null) return result.IsValid();

        return new ValidationStatus(ValidationStatus.ValidationCode.ReferencedObjectMissing, String.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParamCheck_AssignedProperyMissing, NodeID, ItemID));
    }

    /// <summary>
    /// Returns the first entry in app.Results whose Name equals ItemID, or null when none matches
    /// or the app is missing.
    /// </summary>
    public BaseResult GetCorrespondingResult(Project project)
    {
        BaseApp app = this.GetReferencedApp(project);
        if (app != null)
        {
            foreach (var resultEntry in app.Results)
            {
                if (resultEntry.Name == this.ItemID)
                {
                    return resultEntry;
                }
            }
        }
        return null;
    }

    public static bool operator ==(PropertyReference a, PropertyReference b)
    {

        if (ReferenceEquals(a, b)) return true; if (a is null || b is null) return false;
        if (a.NodeID != b.NodeID) return false;
        if (a.ItemID != b.ItemID) return false;
        return true;
    }

    public static bool operator !=(PropertyReference a, PropertyReference b)
    {
        return !(a == b);
    }

    public override int GetHashCode()
    {
        // Null IDs contribute 0, so a reference with unset IDs can still be hashed. It stays
        // consistent with == because both use the same two fields.
        return (this.NodeID?.GetHashCode() ?? 0) ^ (this.ItemID?.GetHashCode() ?? 0);
    }

    public override bool Equals(object obj)
    {
        if (obj == null || !(obj is PropertyReference))
        {
            return false;
        }
        else
        {
            return (this == (PropertyReference)obj);
        }
    }

    public override PropertyReference Clone()
    {
        // Produces an independent reference carrying the same NodeID and ItemID.
        return new PropertyReference(this.NodeID, this.ItemID);
    }
}
