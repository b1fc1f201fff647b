using System.Collections.Generic;
using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// Grid to insert and arrange Tiles with
    /// </summary>
    public class TileGrid : FilledElement
    {
        /// <summary>
        /// Next row key; rows are numbered 0, 1, 2 in creation order.
        /// </summary>
        private int RowNumber;
        /// <summary>
        /// Rows are keyed by creation index and rendered in insertion order.
        /// </summary>
        protected Dictionary<int, TileGridRow> Rows;

        protected override string Name
            => "div";

        /// <summary>
        /// Initalizes a Grid for Tile placement
        /// </summary>
        public TileGrid()
        {
            RowNumber = 0;
            Rows = new Dictionary<int, TileGridRow>();
            AddAttribute(new ClassAttribute("c-flex-grid"));
        }

        /// <summary>
        /// For internal use for the navigation type aspect
        /// </summary>
        public TileGrid(string psID)
        {
            RowNumber = 0;
            Rows = new Dictionary<int, TileGridRow>();
            // The id is emitted before the grid class.
            AddAttribute(new IdAttribute(psID))
                .AddAttribute(new ClassAttribute("c-flex-grid"));
        }

        /// <summary>
        /// Adds a Tile to the grid in the specified row and column, indicies start with 0
        /// </summary>
        /// <param name="poTile">Tile to add</param>
        /// <param name="piRow">Row (top to bottom)</param>
        /// <param name="piColumn">Column (left to right)</param>
        public TileGrid AddTile(Tile poTile, int piRow, int piColumn)
        {
            try
            {
                // Rows must be created with CreateRow before tiles can be added to them.
                Rows[piRow].AddTile(poTile, piColumn);
            }
            catch (KeyNotFoundException)
            {
                // Replaces the dictionary's message so the caller sees which row index was
                // missing.
                throw new KeyNotFoundException($"Row {piRow} does not exist");
            }
            return this;
        }

        /// <summary>
        /// Create a row on the bottom of the grid, with custom column widths (not incremental!)
        /// </summary>
        /// <param name="poColWidths">Widths of the Columns</param>
        public TileGrid CreateRow(params int[] poColWidths)
        {
            // Row checks happen in TileGridRow, so invalid widths throw before the counter moves.
            Rows.Add(RowNumber, new TileGridRow(poColWidths));
            // checked makes an int overflow throw instead of wrapping to a negative key.
            RowNumber = checked(RowNumber + 1);
            return this;
        }

        /// <summary>
        /// Create row at the bottom of the page, with 1 column occupying the whole width
        /// </summary>
        public TileGrid CreateRow()
        {
            // 12 is the full row width, giving one column spanning the row.
            return CreateRow(new int[1]
            {
                TileGridRow.MaxWidth
            });
        }

        internal override XNode BuildHTML(string psPath)
        {
            XElement xelement = new XElement((XName)Name);
            foreach (BaseHtmlAttribute baseHtmlAttribute in Attributes) 
                xelement.Add(baseHtmlAttribute.BuildAttribute(psPath));

            // Rows come after attributes and before any plain children added via AddElement.
            foreach (TileGridRow tileGridRow in Rows.Values) 
                xelement.Add(tileGridRow.BuildHTML(psPath));

            foreach (BaseHtmlElement baseHtmlElement in Children) 
                xelement.Add(baseHtmlElement.BuildHTML(psPath));
            return xelement;
        }
    }
}
