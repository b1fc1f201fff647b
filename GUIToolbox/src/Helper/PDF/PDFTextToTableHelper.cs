namespace GUIToolbox.Helper.PDF
{
    /// <summary>
    /// PDFTextExtractorHelper: Reusable helper functions used for the extraction process
    /// </summary>
    public static class PDFTextToTableHelper
    {
        /// <summary>
        /// Convert the YVal on or after Page Extraction to the actual PDF YVal.
        /// Works only if Height and YVal are in the same DPI without any change.
        /// </summary>
        public static double ConvertToPDF_YVal(double yVal, double pageHeight)
        {
            // Zero, negative or NaN input is returned unchanged rather than flipped, so a Y of 0
            // stays 0 instead of becoming the page height.
            if (double.IsNaN(yVal) || double.IsNaN(pageHeight) || yVal <= 0 || pageHeight <= 0)
                return yVal;

            // On a page 792 high, a Y of 100 measured from the top becomes 692.
            return pageHeight - yVal; // in Units of User-Space
        }

        public static double ConvertToPDF_YVal(double yVal, double pageHeight, int sourceDPI, int targetDPI)
        {
            // Validity is checked before scaling; a value that fails is returned in its source
            // DPI.
            if (double.IsNaN(yVal) || double.IsNaN(pageHeight) || yVal <= 0 || pageHeight <= 0)
                return yVal;

            // Both values are scaled first so the subtraction uses one unit.
            ConvertPointDPI(ref yVal, sourceDPI, targetDPI);
            ConvertPointDPI(ref pageHeight, sourceDPI, targetDPI);

            return pageHeight - yVal; // in Units of User-Space
        }

        /// <summary>
        /// Converts a Point from source DPI to Target DPI. Example: A Point at DPI 300 would be 72pt. This method can solve that issue by converting DPI. <br />
        /// SourceDPI: Current DPI - Target DPI: Desired DPI <br />
        /// Example 1: 300 -> 72 <br />
        /// Example 2: 72 -> 300
        /// </summary>
        public static void ConvertPointDPI(ref double value, int sourceDPI, int targetDPI)
        {
            // early exit if invalid input
            if (double.IsNaN(value) || value < 0)
                return;

            // early exit if impossible to change value
            if (value == 0)
                return;
            // Zero or negative DPI would divide by zero or flip the sign, so the value is left as
            // is.
            if (sourceDPI <= 0)
                return;
            if (targetDPI <= 0)
                return;

            // early exit if no change neede
            if (sourceDPI == targetDPI)
                return;

            // Dividing first gives inches, then multiplying gives target units: 600 at 300 DPI
            // gives 2 inches, which is 144 at 72 DPI.
            value = (value / sourceDPI) * targetDPI;
            return;
        }
    }
}
