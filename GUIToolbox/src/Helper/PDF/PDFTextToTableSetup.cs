using System.Collections.Generic;
using UglyToad.PdfPig.Core;

namespace GUIToolbox.Helper.PDF
{
    /// <summary>
    /// CLass declaring all the Settings. 
    /// </summary>
    public class PDFTextToTableSetup
    {
        /// <summary>
        /// A value of -1 marks the threshold as not set; any negative value is outside the valid
        /// range.
        /// </summary>
        public decimal threshGapY = -1;
        public decimal threshGapX = -1;
        public bool multiLineCells = false;

        /// <summary>
        /// -1 means no row bound has been chosen.
        /// </summary>
        public int startRowIdx = -1;
        public int endRowIdx = -1;

        /// <summary>
        /// The rectangle bounding the area of the table.
        /// </summary>
        public PdfRectangle tableArea = new PdfRectangle(0, 0, 0, 0); // Default empty Rectangle; Uninitialized Table Area.

        /// <summary>
        /// Set of all the manually specified Column separators
        /// </summary>
        public SortedSet<double> columnSeparators = [];

        /// <summary>
        /// Set of all the manually specified Row separators
        /// </summary>
        public SortedSet<double> rowSeparators = [];

        /// <summary>
        /// Add a Manual Entry to Column Separator. Invalid values are ignored.
        /// </summary>
        public void AddColumnSeparatorValue(double value, int sourceDPI = 72, int targetDPI = 72)
        {
            if (double.IsNaN(value) || value < 0)
                return;

            // A value taken at 300 DPI is scaled to 72 before storing, so 300 becomes 72.
            PDFTextToTableHelper.ConvertPointDPI(ref value, sourceDPI, targetDPI);

            columnSeparators.Add(value);
            return;
        }

        /// <summary>
        /// Add a Manual Entry to Row Separator. Invalid values are ignored.
        /// </summary>
        public void AddRowSeparatorValue(double value, double pageHeight, int sourceDPI = 72, int targetDPI = 72)
        {
            if (double.IsNaN(value) || value < 0)
                return;

            // Page height must be scaled to the same DPI as the value, or the flip below mixes
            // units.
            PDFTextToTableHelper.ConvertPointDPI(ref pageHeight, sourceDPI, targetDPI);
            PDFTextToTableHelper.ConvertPointDPI(ref value, sourceDPI, targetDPI);

            // Stored in PDF coordinates, where Y grows upward from the page bottom.
            rowSeparators.Add(PDFTextToTableHelper.ConvertToPDF_YVal(value, pageHeight));
            return;
        }
    }
}
