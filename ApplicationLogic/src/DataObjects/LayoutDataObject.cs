/*
 * Abstract base for all layout objects. The XmlInclude list lets XmlSerializer handle these six
 * subclasses through a member typed as LayoutDataObject, so a new subclass stored that way needs
 * its own entry. Each layout gets a GlobalID when constructed and a new one when cloned.
 * Subclasses count their own hidden items, and RebuildAfterLoad does nothing here.
 */
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using System.Xml.Serialization;
using System;

namespace ApplicationLogic.DataObjects;

[Serializable]
[XmlInclude(typeof(TableLayoutDataObject))]
[XmlInclude(typeof(ChartLayoutDataObject))]
[XmlInclude(typeof(ColumnLayoutDataObject))]
[XmlInclude(typeof(TextLayoutDataObject))]
[XmlInclude(typeof(ResultLayoutDataObject))]
[XmlInclude(typeof(DataSeriesLayoutDataObject))]
public abstract class LayoutDataObject : BaseDataObject
{
    public Guid GlobalID { get; set; } = Guid.NewGuid();

    protected LayoutDataObject() : base() { }

    public abstract int GetNumHidden();
    public override void RebuildAfterLoad(Project project)
    {
    }

    /// <summary>
    /// Everything but the ID comes from the base clone; replacing the ID keeps a copy from sharing
    /// its source's identity.
    /// </summary>
    public override BaseDataObject Clone()
    {
        LayoutDataObject res = (LayoutDataObject)base.Clone();
        res.GlobalID = Guid.NewGuid(); //new cloned object needs new ID
        return res;
    }
}
