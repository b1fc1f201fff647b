/*
 * Text data object that only changes the image key; all other behavior comes from TextDataObject.
 */
using System;

namespace ApplicationLogic.DataObjects;

[Serializable]
public class FreezableTextDataObject : TextDataObject
{
    public FreezableTextDataObject() : base()
    {
    }

    public override string ImageKey => "format_text-freeze";
}
