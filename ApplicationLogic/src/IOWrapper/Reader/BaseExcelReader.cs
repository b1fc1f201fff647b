/*
 * Maps spreadsheet cell references such as "B1:F4" to zero-based column and row positions for
 * worksheet readers, which all use Latin1 as their encoding. SelectSheet is left to derived
 * readers. The static helpers read the letter part of a reference as a base-26 column and the
 * digit part as a row.
 */
using System;
using System.Linq;
using System.Text;

namespace ApplicationLogic.IOWrapper.Reader
{
    public abstract class BaseExcelReader : BaseReader
    {
        public string SheetName;
        protected int _CurrentRecord;

        public abstract void SelectSheet(string sheetName);

        public BaseExcelReader(string fileName, bool hasHeaderRecord, string password=null) : base (fileName, System.Text.Encoding.Latin1, hasHeaderRecord)
        {            
        }

        /// <summary>
        /// Only uppercase A–Z count, with A=1: "AB12" gives 1*26+2=28, minus one is 27. A reference
        /// with no letters yields -1.
        /// </summary>
        protected static int ColumnPositionFromCellReference(string cellRef)
        {
            var columnReference = 0;
            foreach (var c in cellRef.Where(c => c >= 'A' && c <= 'Z').ToArray())
            {
                columnReference *= 26;
                columnReference += (c - 'A' + 1);
            }

            return columnReference - 1;//to start with Zero
        }

        /// <summary>
        /// Keeps only the digits, so "AB12" gives 11. With no digits, Int32.Parse of an empty
        /// string throws.
        /// </summary>
        protected static int RowPositionFromCellReference(string cellRef)
        {
            return Int32.Parse(new string(cellRef.Where(c => c >= '0' && c <= '9').ToArray())) - 1;  // zero/null based row index
        }

        /// <summary>
        /// "B1:F4" yields startX 1, startY 0, endX 5, endY 3. Every failure, including more than
        /// one colon, surfaces only as the generic exception below.
        /// </summary>
        protected static void CalculateDimensions(string dimensions, out int startX, out int startY, out int endX, out int endY)
        {
            /*
             * B1:F4 
             * (Single cell reference Example A1:A1 Or it can be only A1)
             */
            try
            {
                var cellRef = dimensions.Split(':');
                // A lone "A1" without a colon is taken as both start and end cell.
                if (cellRef.Length == 1) { cellRef = new[] { cellRef[0], cellRef[0] }; }
                if (cellRef.Length != 2) { throw new Exception("Couldn't find exactly *two* CellAddresses in the dimension"); }

                startX = ColumnPositionFromCellReference(cellRef[0]);
                startY = RowPositionFromCellReference(cellRef[0]);

                endX = ColumnPositionFromCellReference(cellRef[1]);
                endY = RowPositionFromCellReference(cellRef[1]);
            }
            catch
            {
                throw new Exception("Could not calculate maximum DataTable size from the worksheet dimension: " + dimensions);
            }
        }
    }
}
