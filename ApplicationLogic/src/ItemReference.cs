using System.Xml.Serialization;
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;


namespace ApplicationLogic;

/// <summary>
/// A reference is a serializable object used as a replace stand for a concrete object.
/// It is type savee a reference of fixed type (See BaseApp<T> and ProcessReference<T>) 
/// can only created for a specific type of element.
/// </summary>
[Serializable]
[XmlInclude(typeof(PropertyReference))]
[XmlInclude(typeof(ParameterReference))]
public abstract class ItemReference : AppNodeReference
{
    /// <summary>
    /// The ID of the referenced Entity.
    /// </summary>
    public string ItemID;


    /// <summary>
    /// Leaves ItemID null until it is assigned, so IsNullReference reports true.
    /// </summary>
    protected ItemReference()
    {

    }

    protected ItemReference(string appID, string itemID) : base(appID)
    {
        this.ItemID = itemID;
    }

    /// <summary>
    /// May set to null reference
    /// </summary>
    public override bool IsNullReference => string.IsNullOrWhiteSpace(NodeID) || string.IsNullOrWhiteSpace(ItemID);

    public static bool operator ==(ItemReference a, ItemReference b)
    {

        if (ReferenceEquals(a, b)) return true; if (a is null || b is null) return false;
        // Only NodeID and ItemID are compared, not the concrete reference type.
        if (a.NodeID != b.NodeID) return false;
        if (a.ItemID != b.ItemID) return false;
        return true;
    }

    public static bool operator !=(ItemReference a, ItemReference b)
    {
        return !(a == b);
    }

    public override string ToString()
    {
        return NodeID + "/" + ItemID;
    }

    public override int GetHashCode()
    {
        // Combines the same two fields that equality compares, so equal references get equal
        // hashes.
        return this.NodeID.GetHashCode() ^ this.ItemID.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null || !(obj is ItemReference))
        {
            return false;
        }
        else
        {
            // The cast selects the ItemReference operator, which compares the IDs only.
            return (this == (ItemReference)obj);
        }
    }

}
