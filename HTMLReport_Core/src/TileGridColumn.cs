/*
 * One column of a tile grid row: a div whose class carries its width in grid units, holding the
 * tiles placed into it.
 */
using System;

namespace HTMLReport_Core
{
    /// <summary>
    /// A Column in a TileGrid
    /// </summary>
    public class TileGridColumn : FilledElement
    {
        public int Width;

        protected override string Name
            => "div";

        internal TileGridColumn(int piWidth)
        {
            Width = piWidth;
            // The class number is clamped to 1..MaxWidth (0 gives c-col-1, 15 gives c-col-12),
            // while Width keeps the raw value.
            AddAttribute(new ClassAttribute($"c-flex-col c-col-{Math.Max(Math.Min(TileGridRow.MaxWidth, Width), 1)}"));
        }

        internal TileGridColumn AddTile(Tile poTile)
        {
            AddElement(poTile);
            return this;
        }
    }
}
