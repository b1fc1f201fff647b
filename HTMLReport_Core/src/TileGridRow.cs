/*
 * Splits a tile grid row into columns whose widths add up to MaxWidth units. Each column is a
 * TileGridColumn keyed by its zero-based index. Tiles reach a column through AddTile by that
 * index, and BuildHTML writes the row div with its columns before any other children.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// A Row in a TileGrid
    /// </summary>
    public class TileGridRow : FilledElement
    {
        public const int MaxWidth = 12;
        protected Dictionary<int, TileGridColumn> Columns;
        protected override string Name => "div";

        internal TileGridRow(params int[] poWidths)
        {
            Columns = new Dictionary<int, TileGridColumn>();
            // More than MaxWidth widths are rejected before any summing is done.
            if (poWidths.Length > MaxWidth)
                throw new ArgumentException($"TileGrid only supports {MaxWidth} Columns at maximum: You wanted {poWidths.Length} columns");
            int totalwidth = 0;
            Columns = new Dictionary<int, TileGridColumn>();
            int columnIndex = 0;
            foreach (int width in poWidths)
            {
                // The running total is checked after each column, so widths {4, 4, 5} throw on the
                // third column, at a total of 13.
                totalwidth = checked(totalwidth + width);
                if (totalwidth > MaxWidth)
                    throw new ArgumentException($"A Column can only have a maximum Width of { MaxWidth}");
                Columns.Add(columnIndex, new TileGridColumn(width));
                columnIndex = checked(columnIndex + 1);
            }
            // Any unused space becomes one extra column: {4, 4} adds index 2 with width 4, so
            // every row fills all 12 units.
            if (totalwidth < MaxWidth)
                Columns.Add(columnIndex, new TileGridColumn(checked(MaxWidth - totalwidth)));
            AddAttribute(new ClassAttribute("c-flex-row"));
        }

        public TileGridRow AddTile(Tile poTile, int piColumn)
        {
            try
            {
                Columns[piColumn].AddTile(poTile);
                return this;
            }
            catch (KeyNotFoundException ex)
            {
                // A missing index is reported by number, with the original exception kept as the
                // inner one.
                throw new KeyNotFoundException($"Column {piColumn} does not exist", ex);
            }
        }

        internal override XNode BuildHTML(string psPath)
        {
            XElement xelement = new XElement((XName)Name);
            foreach (BaseHtmlAttribute baseHtmlAttribute in Attributes)
                xelement.Add(baseHtmlAttribute.BuildAttribute(psPath));
            foreach (TileGridColumn tileGridColumn in Columns.Values)
                xelement.Add(tileGridColumn.BuildHTML(psPath));
            foreach (BaseHtmlElement baseHtmlElement in Children)
                xelement.Add(baseHtmlElement.BuildHTML(psPath));
            return xelement;
        }
    }
}
