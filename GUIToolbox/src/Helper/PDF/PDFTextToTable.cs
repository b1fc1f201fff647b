/*
 * Turns rows of PDF words into a list of string arrays, one array per table row.
 * GetTableDataFromWordDict takes the rows in descending key order and cuts each into cells keyed
 * by x: against column bounds from the setup's separators and table area, by the x gap threshold,
 * or as one whole-row cell. It hands the cells to FillRawTextBuffer, which records page metrics.
 * That step then either places cells into separator-defined bands or, when multiLineCells is set,
 * merges vertically close, x-overlapping cells and rows before giving each cell a column index.
 * Number-only cells then lose their whitespace. The setup object is shared state:
 * CalcColumnDimensions can add separators to it and GetTableDataFromWordDict can switch off
 * multiLineCells, so these changes carry over to later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;
using UglyToad.PdfPig.DocumentLayoutAnalysis.ReadingOrderDetector;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Fonts;
using UglyToad.PdfPig.Geometry;

namespace GUIToolbox.Helper.PDF
{
    public class PDFTextToTable
    {
        /// <summary>
        /// Default used when the constructor gets null. The methods below read it for separators,
        /// table area, row range and thresholds, and CalcColumnDimensions and
        /// GetTableDataFromWordDict write to it.
        /// </summary>
        private PDFTextToTableSetup setup = new PDFTextToTableSetup();
        /// <summary>
        /// Filled by CalcPageTextMetrics with two fixed keys. TryAdd keeps the values from the
        /// first call that had rows, so a reused instance keeps reporting the first page's numbers;
        /// a stored -1 means the value could not be measured.
        /// </summary>
        public SortedDictionary<string, object> pageTextMetrics = new SortedDictionary<string, object>();

        public PDFTextToTable(PDFTextToTableSetup set)
        {
            if (set != null)
            {
                this.setup = set;
            }
        }

        /// <summary>
        /// entfernt Whitespace-Zeichen in allen numerischen Zeichenketten von tableData
        /// </summary>
        /// <param name="tableData"></param>
        private void TryFixNumericCellValues(ref List<string[]> tableData)
        {
            if (tableData != null && tableData.Count > 0)
            {
                // Example: "1 234,56" consists only of digits, dots, commas and spaces and holds
                // whitespace, so it becomes "1234,56"; "12 kg" fails the first pattern and "1.5"
                // has no whitespace, so both stay as they are. The class admits only a plain
                // space, so a cell containing a tab is left alone. Null and blank cells are
                // skipped.
                Regex rxNumeric = new Regex(@"^[0-9., ]+$");
                Regex rxWhiteSpace = new Regex(@"\s+");

                for (int r = 0; r < tableData.Count; r++)
                {
                    if (tableData[r] != null && tableData[r].Length > 0)
                    {
                        for (int cellIdx = 0; cellIdx < tableData[r].Length; cellIdx++)
                        {
                            try
                            {
                                if (!string.IsNullOrWhiteSpace(tableData[r][cellIdx]))
                                {
                                    string inCell = tableData[r][cellIdx];

                                    if (rxNumeric.IsMatch(inCell) && rxWhiteSpace.IsMatch(inCell))
                                    {
                                        tableData[r][cellIdx] = rxWhiteSpace.Replace(inCell, "");
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one string array per selected row and sets colCount to the width of the widest
        /// array; null or empty input gives an empty list and leaves colCount unchanged. With
        /// tableMode false each row becomes a single cell.
        /// </summary>
        public List<string[]> GetTableDataFromWordDict(ref int colCount, SortedDictionary<int, PDFTextRow> inWordDict, bool tableMode = true)
        {
            // Both are widths for rounding x ranges to multiples of 5 before comparing them;
            // stepWidthY is used that way too, by the row-gap search in JoinCells.
            int stepWidthX = 5;
            int stepWidthY = 5;

            List<string[]> result = new List<string[]>();
            if (inWordDict != null && inWordDict.Count > 0)
            {
                // CalcColumnDimensions runs before the flags below and, with row separators but no
                // column separators, adds the table area's left and right edges to
                // columnSeparators, which makes flagColSepMode true as well and sends the rows
                // into the both-separator path.
                List<SortedDictionary<double, PDFTextCell>> cellBuf = this.GetCellDictList(inWordDict, CalcColumnDimensions(), setup.startRowIdx, setup.endRowIdx, tableMode);                

                bool flagColSepMode = (setup.columnSeparators.Count > 0 && setup.tableArea.Width > 0 && setup.tableArea.Height > 0);
                bool flagRowSepMode = (setup.rowSeparators.Count > 0 && setup.tableArea.Width > 0 && setup.tableArea.Height > 0);
                // multiLineCells is set false on setup itself, so it stays off for later calls
                // too.
                if (flagColSepMode && flagRowSepMode)
                {
                    //* Falls beide Separatoren an der benutzerdefinierten TableArea geprüft werden, dann sind jede Zeile und jede Spalten-Wert-Kombination ein einzelner PDFTextCell-Eintrag.
                    setup.multiLineCells = false;
                }

                // result is passed by ref because the both-separator path replaces the list; the
                // value returned is whatever list the call leaves here.
                this.FillRawTextBuffer(cellBuf, stepWidthX, stepWidthY, ref colCount, ref result, flagColSepMode, flagRowSepMode);
            }

            /* entfernt Whitespace in alle Zeichenketten, die ausschließlich aus Zahlen bestehen */
            this.TryFixNumericCellValues(ref result);

            return result;
        }

        /// <summary>
        /// start_idx and end_idx are inclusive positions in the reversed key order, and a negative
        /// value means no bound. Example: keys 10 to 50 in steps of 10, start 1 and end 2 give the
        /// rows with keys 40 and 30, in that order.
        /// </summary>
        private List<SortedDictionary<double, PDFTextCell>> GetCellDictList(SortedDictionary<int, PDFTextRow> rowDict, List<double[]> colDims, int start_idx = -1, int end_idx = -1, bool tableMode = true)
        {
            List<SortedDictionary<double, PDFTextCell>> result = new List<SortedDictionary<double, PDFTextCell>>();
            if (rowDict != null && rowDict.Count > 0)
            {
                List<int> reverseKeys = new List<int>();
                reverseKeys.AddRange(rowDict.Keys);
                reverseKeys.Reverse();
                for (int i = 0; i <= reverseKeys.Count - 1; i++)
                {
                    if (start_idx < 0 || (i >= start_idx))
                    {
                        // Positions only grow, so once past end_idx no later row can qualify.
                        if (end_idx >= 0 && i > end_idx) { break; }

                        if (tableMode)
                        {
                            // Column bounds win when CalcColumnDimensions produced any; otherwise
                            // the row is cut into cells by PDFTextRow using setup.threshGapX.
                            if (colDims.Count > 0)
                            {
                                result.Add(rowDict[reverseKeys[i]].GetCellDict(colDims));
                            }
                            else
                            {
                                result.Add(rowDict[reverseKeys[i]].GetCellDict(setup.threshGapX));
                            }
                        }
                        else
                        {
                            result.Add(rowDict[reverseKeys[i]].GetCellDictSingleCell());
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns [left, right] pairs that tile the table area from left to right, using the
        /// separators that lie strictly inside it, in the order the collection yields them.
        /// Example: area 0 to 100 with separators 30, 60 and 120 skips 120 and gives [0,30],
        /// [30,60], [60,100]. Empty when the area has zero width or height, or when neither
        /// separator list has entries.
        /// </summary>
        private List<double[]> CalcColumnDimensions()
        {
            List<double[]> result = new List<double[]>();

            if (setup.columnSeparators.Count > 0 && setup.tableArea.Width > 0 && setup.tableArea.Height > 0)
            {
                List<double> cpy = setup.columnSeparators.ToList();
                // Two separators sitting exactly on the edges would fail the strictly-inside test
                // below, so without this case the result would be empty and no column bounds would
                // be used.
                if (cpy.Count == 2 && cpy[0] == setup.tableArea.Left && cpy[1] == setup.tableArea.Right)
                {
                    result.Add(new double[2] { setup.tableArea.Left, setup.tableArea.Right });
                }
                else
                {
                    for (int i = 0; i < cpy.Count; i++)
                    {
                        double currentSeparator = cpy[i];
                        if (currentSeparator > setup.tableArea.Left && currentSeparator < setup.tableArea.Right)
                        {
                            // The first valid separator is anchored at the left edge, also when
                            // separators before it lie outside or on the edge of the table area.
                            if (result.Count == 0)
                            {
                                result.Add(new double[2] { setup.tableArea.Left, currentSeparator });
                            }
                            else
                            {
                                result.Add(new double[2] { result.Last()[1], currentSeparator });
                            }
                        }
                    }
                    // Closes the last column at the right edge. If no separator lies inside the
                    // area the list stays empty, and GetCellDictList falls back to the gap
                    // threshold.
                    if (result.Count > 0)
                    {
                        result.Add(new double[2] { result.Last()[1], setup.tableArea.Right });
                    }
                }
            }
            else if (setup.rowSeparators.Count > 0 && setup.tableArea.Width > 0 && setup.tableArea.Height > 0)
            {
                //*Falls Row-Separatoren vorhanden sind, die Inhalte jedoch nicht in Einzelspalten aufgeteilt werden sollen, dann nutze die Table-Area-Spaltenbreite als Zell-Breite.
                setup.columnSeparators.Add(setup.tableArea.Left);
                setup.columnSeparators.Add(setup.tableArea.Right);
                // The Add calls above stay in setup; on a later call columnSeparators then holds
                // exactly the two edges, and the first branch above yields the same single column.
                result.Add(new double[2] { setup.tableArea.Left, setup.tableArea.Right });
            }

            return result;
        }

        /// <summary>
        /// Returns [bottom, top] bands for the separator mode, with the first band built at the top
        /// and later ones below it. Separators outside the open interval between the area's bottom
        /// and top are skipped. Example, with the list stored in ascending order: bottom 0, top 100
        /// and separators 40, 70 are reversed to 70, 40 and give [70,100], [40,70], [0,40].
        /// </summary>
        private List<double[]> CalcRowDimensions()
        {
            List<double[]> result = new List<double[]>();
            if (setup.rowSeparators.Count > 0 && setup.tableArea.Width > 0 && setup.tableArea.Height > 0)
            {
                List<double> cpy = setup.rowSeparators.ToList();
                cpy.Reverse();

                for (int i = 0; i < cpy.Count; i++)
                {
                    double currentSeparator = cpy[i];

                    // auf ausreißer prüfen
                    if (currentSeparator > setup.tableArea.Bottom && currentSeparator < setup.tableArea.Top)
                    {
                        if (result.Count == 0)
                        {
                            result.Add(new double[2] { currentSeparator, setup.tableArea.Top });
                        }
                        else
                        {
                            result.Add(new double[2] { currentSeparator, result.Last()[0] });
                        }
                    }
                }
                if (result.Count > 0)
                {
                    // Closes the last band at the area's bottom; with no inner separator the list
                    // stays empty and the separator mode writes no rows.
                    result.Add(new double[2] { setup.tableArea.Bottom, result.Last()[0] });
                }
            }
            return result;
        }

        /// <summary>
        /// Height of the tallest word in any cell of the row, or NaN when the row is null, empty or
        /// has no words.
        /// </summary>
        private double GetRowMaxWordHeight(SortedDictionary<double, PDFTextCell> cellDict)
        {
            if (cellDict != null && cellDict.Count > 0)
            {
                double result = Double.NaN;
                foreach (PDFTextCell c in cellDict.Values)
                {
                    if (c != null && c.Words != null && c.Words.Count > 0)
                    {
                        foreach (Word? w in c.Words)
                        {
                            if (w != null)
                            {
                                if (Double.IsNaN(result))
                                {
                                    result = w.BoundingBox.Height;
                                }
                                else
                                {
                                    if (w.BoundingBox.Height > result)
                                    {
                                        result = w.BoundingBox.Height;
                                    }
                                }
                            }
                        }
                    }
                }

                return result;
            }
            return Double.NaN;
        }

        /// <summary>
        /// Mean of each row's tallest word height, or -1 when there are fewer than two rows or no
        /// row has a word. Example: row maxima 10 and 12 give 11.
        /// </summary>
        private decimal GetAverageRowHeight(List<SortedDictionary<double, PDFTextCell>> cellDictList)
        {
            decimal result = -1;
            double sum = 0;
            int sumCNT = 0;
            if (cellDictList != null && cellDictList.Count > 1)
            {
                for (int x = 0; x <= cellDictList.Count - 1; x++)
                {
                    double rowHeight = this.GetRowMaxWordHeight(cellDictList[x]);
                    if (!Double.IsNaN(rowHeight) && rowHeight >= 0)
                    {
                        sum += rowHeight;
                        sumCNT += 1;
                    }
                }
            }
            if (sumCNT > 0)
            {
                result = (decimal)sum / sumCNT;
            }
            return result;
        }

        /// <summary>
        /// Stores the average tallest-word height and the smallest x-compatible line gap, each
        /// rounded to 4 decimals; stepWidthX is the binning width for the gap search.
        /// </summary>
        private void CalcPageTextMetrics(List<SortedDictionary<double, PDFTextCell>> cellBuf, int stepWidthX, int stepWidthY)
        {
            if (cellBuf != null && cellBuf.Count > 0)
            {
                this.pageTextMetrics.TryAdd("Avg. Worthöhe", Math.Round(Convert.ToDecimal(this.GetAverageRowHeight(cellBuf)), 4, MidpointRounding.AwayFromZero));
                this.pageTextMetrics.TryAdd("Min. Zeilenabstand", Math.Round(Convert.ToDecimal(this.GetMinimalLineGapY(cellBuf, stepWidthX)), 4, MidpointRounding.AwayFromZero));
            }
        }

        /// <summary>
        /// Rounds input to the nearest multiple of stepwidth, halves away from zero. Example with
        /// 5: 12.5 / 5 = 2.5 rounds to 3, giving 15; 12.4 gives 2.48, rounded to 2, giving 10.
        /// </summary>
        private int BinValue(double input, int stepwidth)
        {
            return (int)(Math.Round(Convert.ToDecimal(input / stepwidth), 0, MidpointRounding.AwayFromZero) * stepwidth);
        }

        /// <summary>
        /// Compares two [start, end] ranges already binned by the caller. They match on an equal
        /// start or end, on centres that bin to the same value, when one contains the other, or
        /// when they overlap, with touching counted, so [10,20] and [20,30] match. Example of no
        /// match: [10,20] and [25,40] have centres 15 and 32.5, binned to 15 and 35, and no
        /// overlap. The test gives the same answer with A and B swapped.
        /// </summary>
        private bool IsCoordMatch(int[] coordsA, int[] coordsB, int stepwidth)
        {
            if (coordsA[0] == coordsB[0])
            {
                return true;
            }
            else if (coordsA[1] == coordsB[1])
            {
                return true;
            }
            else
            {
                int centerA = BinValue(coordsA[0] + ((coordsA[1] - coordsA[0]) / 2d), stepwidth);
                int centerB = BinValue(coordsB[0] + ((coordsB[1] - coordsB[0]) / 2d), stepwidth);
                if (centerA == centerB)
                {
                    return true;
                }
                else if (coordsA[0] <= coordsB[0] && coordsA[1] >= coordsB[1])
                {
                    return true;
                }
                else if (coordsB[0] <= coordsA[0] && coordsB[1] >= coordsA[1])
                {
                    return true;
                }
                else if (coordsB[0] >= coordsA[0] && coordsB[0] <= coordsA[1] && coordsB[1] >= coordsA[1])
                {
                    return true;
                }
                else if (coordsA[0] >= coordsB[0] && coordsA[0] <= coordsB[1] && coordsA[1] >= coordsB[1])
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// True as soon as any pair of word-bearing cells, one from each row, has matching binned x
        /// ranges; false for null or empty rows or when no pair matches. Swapping the rows does not
        /// change the answer, as IsCoordMatch is symmetric.
        /// </summary>
        private bool AreRowsJoinCompatible(SortedDictionary<double, PDFTextCell> cellsRowA, SortedDictionary<double, PDFTextCell> cellsRowB, int stepWidth)
        {
            if (cellsRowA != null && cellsRowA.Count > 0 && cellsRowB != null && cellsRowB.Count > 0)
            {
                foreach (PDFTextCell rA in cellsRowA.Values)
                {
                    foreach (PDFTextCell rB in cellsRowB.Values)
                    {
                        if (rA != null && rA.Words != null && rA.Words.Count > 0 && rB != null && rB.Words != null && rB.Words.Count > 0)
                        {
                            int[] xRangeA = new int[2] { this.BinValue(rA.XStart, stepWidth), this.BinValue(rA.XEnd, stepWidth) };
                            int[] xRangeB = new int[2] { this.BinValue(rB.XStart, stepWidth), this.BinValue(rB.XEnd, stepWidth) };
                            if (this.IsCoordMatch(xRangeA, xRangeB, stepWidth))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Smallest vertical gap between two x-compatible rows, treating the lower-index row as the
        /// upper one: the lowest cell bottom of that row minus the highest cell top of the other.
        /// Example: bottom 700 and top 688 give 12. Returns -1 when no pair qualifies or there are
        /// fewer than two rows. Every pair is compared, so the cost grows with the square of the
        /// row count.
        /// </summary>
        private decimal GetMinimalLineGapY(List<SortedDictionary<double, PDFTextCell>> cellDictList, int stepWidth)
        {
            decimal result = -1;

            HashSet<string> combiCheckDict = new HashSet<string>();

            if (cellDictList != null && cellDictList.Count > 1)
            {
                double minGap = Double.NaN;
                for (int x = 0; x <= cellDictList.Count - 1; x++)
                {
                    for (int y = 0; y <= cellDictList.Count - 1; y++)
                    {
                        if (x != y)
                        {
                            int x1 = Math.Min(x, y);
                            int x2 = Math.Max(x, y);
                            // The key puts the smaller index first, so (x, y) and (y, x) share it
                            // and each unordered pair is examined once.
                            string strBufIdx = $"{x1}|{x2}";
                            if (!combiCheckDict.Contains(strBufIdx))
                            {
                                combiCheckDict.Add(strBufIdx);

                                if (AreRowsJoinCompatible(cellDictList[x], cellDictList[y], stepWidth))
                                {
                                    var row1 = cellDictList[x1];
                                    var row2 = cellDictList[x2];
                                    // X Row1 muss numerisch größer sein als Row2 (Row1 = oben)
                                    double row1YBottomMin = Double.NaN;
                                    double row2YTopMax = Double.NaN;
                                    foreach (PDFTextCell c in row1.Values)
                                    {
                                        if (Double.IsNaN(row1YBottomMin) || c.YBottom < row1YBottomMin)
                                        {
                                            row1YBottomMin = c.YBottom;
                                        }
                                    }
                                    foreach (PDFTextCell c in row2.Values)
                                    {
                                        if (Double.IsNaN(row2YTopMax) || c.YTop > row2YTopMax)
                                        {
                                            row2YTopMax = c.YTop;
                                        }
                                    }

                                    // Only a strictly positive gap counts; touching or overlapping
                                    // rows give none.
                                    if (!Double.IsNaN(row1YBottomMin) && !Double.IsNaN(row2YTopMax) && row1YBottomMin > row2YTopMax)
                                    {
                                        double gapSize = row1YBottomMin - row2YTopMax;
                                        if (Double.IsNaN(minGap) || gapSize < minGap)
                                        {
                                            minGap = gapSize;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (!Double.IsNaN(minGap))
                {
                    result = (decimal)minGap;
                }
            }
            return result;
        }

        /// <summary>
        /// Text values of the row's non-null cells in key order.
        /// </summary>
        private List<string> GetCellValuePreview(SortedDictionary<double, PDFTextCell> cellDict, Regex rxWhiteSpace)
        {
            List<string> result = new List<string>();
            if (cellDict != null && cellDict.Count > 0)
            {
                foreach (PDFTextCell c in cellDict.Values)
                {
                    if (c != null)
                    {
                        result.Add(c.get_TextValue(rxWhiteSpace));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the first pair to merge, scanning rows r in list order and, for each, the rows
        /// after it. The gap is r's lowest bottom minus the candidate's highest top; negative gaps
        /// (overlapping rows) are passed over. On a hit idx_r gets the later row (source) and
        /// idx_r_trg the earlier row (target), so idx_r is always the larger index.
        /// </summary>
        private bool IsJoinRequired(List<SortedDictionary<double, PDFTextCell>> cellDictList, decimal minLineGapY, int stepWidth, ref int idx_r, ref int idx_r_trg)
        {
            Regex rxWhiteSpace = new Regex(@"\s+");
            if (cellDictList != null && cellDictList.Count > 1)
            {
                for (int r = 0; r <= cellDictList.Count - 1; r++)
                {
                    // Reaching the last row means no earlier row found a partner, so the whole
                    // search ends here.
                    if (r == cellDictList.Count - 1)
                    {
                        // Letzte Zeile enthält keinen Target
                        return false;
                    }

                    double rowTopTest = Double.NaN;
                    double rowBottomTest = Double.NaN;
                    foreach (var c in cellDictList[r].Values)
                    {
                        if (Double.IsNaN(rowTopTest) || c.YTop > rowTopTest)
                        {
                            rowTopTest = c.YTop;
                        }
                    }

                    foreach (var c in cellDictList[r].Values)
                    {
                        if (Double.IsNaN(rowBottomTest) || c.YBottom < rowBottomTest)
                        {
                            rowBottomTest = c.YBottom;
                        }
                    }

                    for (int xr = r + 1; xr <= cellDictList.Count - 1; xr++)
                    {
                        double rowTopTrg = Double.NaN;
                        double rowBottomTrg = Double.NaN;
                        foreach (var c in cellDictList[xr].Values)
                        {
                            if (Double.IsNaN(rowTopTrg) || c.YTop > rowTopTrg)
                            {
                                rowTopTrg = c.YTop;
                            }
                        }

                        foreach (var c in cellDictList[xr].Values)
                        {
                            if (Double.IsNaN(rowBottomTrg) || c.YBottom < rowBottomTrg)
                            {
                                rowBottomTrg = c.YBottom;
                            }
                        }

                        decimal gapSize = (Decimal)(rowBottomTest - rowTopTrg);
                        if (gapSize >= (decimal)0)
                        {
                            this.GetCellValuePreview(cellDictList[xr], rxWhiteSpace);
                            this.GetCellValuePreview(cellDictList[r], rxWhiteSpace);

                            // A non-negative setup.threshGapY replaces both the measured gap and
                            // the word-height test.
                            if (setup.threshGapY >= (decimal)0)
                            {
                                // Einen konkreten Grenzwert für die Zeilenabstände nutzen
                                if (gapSize < setup.threshGapY && AreRowsJoinCompatible(cellDictList[xr], cellDictList[r], stepWidth))
                                {
                                    idx_r = xr;
                                    idx_r_trg = r;
                                    return true;
                                }
                            }
                            else
                            {                                
                                // minLineGapY is the measured minimum gap scaled by 1.05 in
                                // JoinCells; for example, 12 becomes 12.6. When no gap was
                                // measurable it is -1.05, so this branch never runs and the
                                // word-height test decides.
                                if (gapSize <= minLineGapY)
                                {
                                    // Falls der gewünschte Zeilenabstand exakt mit dem gefundenen Wert übereinstimmt (runde Dezimalstellen), dann den Vergleich abschließen.
                                    if (this.AreRowsJoinCompatible(cellDictList[xr], cellDictList[r], stepWidth))
                                    {
                                        idx_r = xr;
                                        idx_r_trg = r;
                                        return true;
                                    }
                                }
                                else
                                {
                                    // Falls der gewünschte Zeilenabstand die gefundenen Werthöhen überschreitet, dann den Vergleich fortsetzen.
                                    double max1 = GetRowMaxWordHeight(cellDictList[xr]);
                                    double max2 = GetRowMaxWordHeight(cellDictList[r]);

                                    if (!Double.IsNaN(max1) && !Double.IsNaN(max2))
                                    {
                                        // The threshold is the mean of the two rows' tallest word
                                        // heights. Example: 10 and 8 give 9, so a gap of 7 joins
                                        // if the rows overlap in x, while a gap of 9 or more ends
                                        // the search for partners of this r.
                                        decimal gapYMinThreshold = Math.Round(Convert.ToDecimal((max1 + max2) / 2), 4, MidpointRounding.AwayFromZero);

                                        if (gapSize < gapYMinThreshold)
                                        {
                                            // Verbinden nur, wenn stimmen Zellen miteinander kompatibel sind
                                            if (AreRowsJoinCompatible(cellDictList[xr], cellDictList[r], stepWidth))
                                            {
                                                idx_r = xr;
                                                idx_r_trg = r;
                                                return true;
                                            }
                                        }
                                        else if (gapSize >= gapYMinThreshold)
                                        {
                                            break; // Zur nächsten Zeile im r-Loop wechseln.
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each word-bearing cell of the source row, finds the first word-bearing cell of the
        /// target row, in key order, whose binned x range matches, then moves the source words into
        /// that target cell and empties the source cell. Several source cells may land in one
        /// target cell. Returns true if any words moved. Only idx_row is bounds-checked;
        /// idx_row_trg comes from IsJoinRequired and is smaller.
        /// </summary>
        private Boolean Do_CellJoin(int idx_row, int idx_row_trg, int stepWidth, ref List<SortedDictionary<double, PDFTextCell>> cellDictList)
        {
            Boolean result = false;

            if (cellDictList != null && cellDictList.Count > idx_row)
            {
                var rowSrc = cellDictList[idx_row];
                var rowTarget = cellDictList[idx_row_trg];

                // Ziel-Spalte finden. Jeder ZEllen-Eintrag in rowCountB.Keys besitzt den Bezug zur Canvas-Spalte

                List<PDFTextCell[]> cellJoinPairs = new List<PDFTextCell[]>();

                foreach (PDFTextCell cA in rowSrc.Values)
                {
                    if (cA.Words != null && cA.Words.Count > 0)
                    {                        
                        // x values are binned as in AreRowsJoinCompatible, so a pair of rows found
                        // there always moves words here.
                        int[] xRangeA = new int[2]
                        {
                            this.BinValue(cA.XStart, stepWidth),
                            this.BinValue(cA.XEnd, stepWidth)
                        };

                        foreach (PDFTextCell cB in rowTarget.Values)
                        {
                            if (cB.Words != null && cB.Words.Count > 0)
                            {
                                int[] xRangeB = new int[2]
                                {
                                    this.BinValue(cB.XStart, stepWidth),
                                    this.BinValue(cB.XEnd, stepWidth)
                                };

                                if (IsCoordMatch(xRangeA, xRangeB, stepWidth))
                                {
                                    cellJoinPairs.Add(new PDFTextCell[] { cA, cB });
                                    // Each source cell joins at most one target cell.
                                    break;
                                }
                            }
                        }
                    }
                }

                // Zellen verbinden
                if (cellJoinPairs.Count > 0)
                {
                    foreach (PDFTextCell[] cX in cellJoinPairs)
                    {
                        // Removal is left to JoinCells, which deletes the emptied cells and, if
                        // none remain, the whole row.
                        cX[1].AppendWords(cX[0].Words);
                        cX[0].Words.Clear();
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Highest YTop over all cells of the row, including cells without words; NaN for a null or
        /// empty row.
        /// </summary>
        private double GetRowTopY(SortedDictionary<double, PDFTextCell> cellDict)
        {
            if (cellDict != null && cellDict.Count > 0)
            {
                double max = Double.NaN;
                foreach (PDFTextCell c in cellDict.Values)
                {
                    if (Double.IsNaN(max) || c.YTop > max)
                    {
                        max = c.YTop;
                    }
                }
                return max;
            }
            return Double.NaN;
        }


        /// <summary>
        /// Returns [top, bottom, height] from the highest YTop and lowest YBottom of the row's
        /// cells. A null or empty row gives a two-element NaN array, which IsRowInBetweenOtherRow
        /// rejects before it reads index 2.
        /// </summary>
        private double[] GetRowTopBottomHeightY(SortedDictionary<double, PDFTextCell> cellDict)
        {
            if (cellDict != null && cellDict.Count > 0)
            {
                double max = Double.NaN;
                double min = Double.NaN;

                foreach (PDFTextCell c in cellDict.Values)
                {
                    if (Double.IsNaN(max) || c.YTop > max)
                    {
                        max = c.YTop;
                    }
                    if (Double.IsNaN(min) || c.YBottom < min)
                    {
                        min = c.YBottom;
                    }
                }
                double[] result = new double[3] { max, min, Double.NaN };
                if (!Double.IsNaN(max) && !Double.IsNaN(min))
                {
                    result[2] = max - min;
                }
                return result;
            }
            return new double[2] { Double.NaN, Double.NaN };
        }


        /// <summary>
        /// True when row A lies vertically within row B (A's top not above B's top, A's bottom not
        /// below B's bottom) and A is strictly shorter. Example: A from 100 to 105 inside B from 95
        /// to 110, heights 5 and 15, gives true. The strict height test means two rows can never
        /// point into each other.
        /// </summary>
        private Boolean IsRowInBetweenOtherRow(double[] dimsRowA, double[] dimsRowB)
        {
            if (!Double.IsNaN(dimsRowA[0]) && !Double.IsNaN(dimsRowA[1]) && !Double.IsNaN(dimsRowB[0]) && !Double.IsNaN(dimsRowB[1]))
            {
                if (dimsRowA[0] <= dimsRowB[0] && dimsRowA[1] >= dimsRowB[1] && dimsRowA[2] < dimsRowB[2])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// First merges rows that share the same top y. Then each row lying inside a neighbouring
        /// taller row is folded into it. The list is rebuilt from top to bottom only if rows were
        /// merged or folded.
        /// </summary>
        private void JoinRows(int stepWidthX, int stepWidthY, ref List<SortedDictionary<double, PDFTextCell>> cellDictList)
        {
            if (cellDictList != null && cellDictList.Count > 1)
            {
                SortedDictionary<double, SortedDictionary<double, PDFTextCell>> cellsPerRow = new SortedDictionary<double, SortedDictionary<double, PDFTextCell>>();
                Boolean rowsMerged = false;

                // Zeilen-Verbund erzeugen, falls alle Zellen einer Zeile y-top denselben Wert haben (u.a., da dann auch y-bottom === y-top gilt!)
                foreach (SortedDictionary<double, PDFTextCell> cellDict in cellDictList)
                {
                    // Rows are grouped by their highest top y; a row with the same top as an
                    // earlier one is merged into it, cell by cell on equal x keys, and rows
                    // without cells (NaN top) are left out of the grouping.
                    double cellsYTop = GetRowTopY(cellDict);
                    if (!Double.IsNaN(cellsYTop))
                    {
                        if (!cellsPerRow.ContainsKey(cellsYTop))
                        {
                            cellsPerRow.Add(cellsYTop, cellDict);
                        }
                        else
                        {
                            rowsMerged = true;
                            foreach (double xKey in cellDict.Keys)
                            {
                                if (!cellsPerRow[cellsYTop].ContainsKey(xKey))
                                {
                                    cellsPerRow[cellsYTop].Add(xKey, cellDict[xKey]);
                                }
                                else
                                {
                                    cellsPerRow[cellsYTop][xKey].AppendWords(cellDict[xKey].Words);
                                }
                            }
                        }
                    }
                }

                if (cellsPerRow.Count > 0)
                {
                    // Alle Zeilen prüfen, ob die Zelleninhalte einer Zeile innerhalb einer mehrspaltigen Zeile enthalten ist.
                    // Falls ja, dann die Zeilen neu zusammen fassen und als einzelne Zeile exportieren.
                    List<double> keysList = new List<double>();
                    keysList.AddRange(cellsPerRow.Keys);
                    // Reversed so the keys run from the highest top y downward, and neighbours in
                    // this list are vertically adjacent rows.
                    keysList.Reverse();

                    Dictionary<double, double> joinedRowsDict = new Dictionary<double, double>();
                    

                    for (int x1 = 0; x1 <= keysList.Count - 1; x1++)
                    {
                        double xFrom = keysList[x1];
                        for (int x2 = 0; x2 <= keysList.Count - 1; x2++)
                        {
                            // Only a row's immediate neighbours in that order are tested as hosts.
                            if (x1 != x2 && Math.Abs(x1 - x2) <= 1)
                            {
                                double xTo = keysList[x2];

                                if (this.IsRowInBetweenOtherRow(GetRowTopBottomHeightY(cellsPerRow[xFrom]), GetRowTopBottomHeightY(cellsPerRow[xTo])))
                                {
                                    // A row keeps only its first host: the one above it if both
                                    // neighbours qualify, since x2 runs upward.
                                    if (!joinedRowsDict.ContainsKey(xFrom))
                                    {
                                        joinedRowsDict.Add(xFrom, xTo);
                                    }                                    
                                }
                            }
                        }
                    }

                    // Gefundene Zellen überführen
                    if (joinedRowsDict.Count > 0 || rowsMerged)
                    {
                        foreach (double keySrcRow in joinedRowsDict.Keys)
                        {
                            // schreibe alle Spalten der SrcZeile in die Spalten der Ziel-Zeile
                            // (ist die Ziel-Zeile selbst schon überführt, dann in deren Ziel)
                            double keyTgtRow = joinedRowsDict[keySrcRow];
                            // Follows the chain to its end: if A folds into B and B into C, A goes
                            // to C. Each step leads to a strictly taller row, so the chain cannot
                            // cycle. Heights were measured before any folding.
                            while (joinedRowsDict.ContainsKey(keyTgtRow))
                            {
                                keyTgtRow = joinedRowsDict[keyTgtRow];
                            }
                            foreach(double keySrcNthColumn in cellsPerRow[keySrcRow].Keys)
                            {                                
                                if(!cellsPerRow[keyTgtRow].ContainsKey(keySrcNthColumn))
                                {
                                    cellsPerRow[keyTgtRow].Add(keySrcNthColumn, cellsPerRow[keySrcRow][keySrcNthColumn]);
                                }
                                else
                                {
                                    cellsPerRow[keyTgtRow][keySrcNthColumn].AppendWords(cellsPerRow[keySrcRow][keySrcNthColumn].Words);
                                }
                            }
                            // entferne die SrcRow aus cellsPerRow
                            cellsPerRow.Remove(keySrcRow);
                        }

                        // Zeilen erneut anordnen
                        keysList.Clear();
                        keysList.AddRange(cellsPerRow.Keys);
                        keysList.Reverse();

                        // cellDictList is a ref parameter, so after this FillRawTextBuffer's
                        // cellBuf refers to the new list, ordered by descending top y. Without any
                        // merge or fold the old list is kept unchanged.
                        cellDictList.Clear();
                        cellDictList = null;
                        cellDictList = new List<SortedDictionary<double, PDFTextCell>>();
                        foreach(double key in keysList)
                        {
                            cellDictList.Add(cellsPerRow[key]);
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Repeats IsJoinRequired and Do_CellJoin until no pair qualifies, fewer than two rows
        /// remain, or 1000 rounds have passed. Each round rescans from the first row. minGapY is
        /// measured once up front and not updated as rows merge.
        /// </summary>
        private void JoinCells(int stepWidthX, int stepWidthY, ref List<SortedDictionary<double, PDFTextCell>> cellDictList)
        {
            if (cellDictList != null && cellDictList.Count > 1)
            {
                int idx_r = 0;
                int idx_r_trg = 0;
                int loopPreventer = 0;

                decimal minGapY = Math.Round(this.GetMinimalLineGapY(cellDictList, stepWidthY) * new decimal(1.05), 4, MidpointRounding.AwayFromZero);

                while (IsJoinRequired(cellDictList, minGapY, stepWidthY, ref idx_r, ref idx_r_trg))
                {
                    // besteht die Zeilen-Liste noch aus 2 Einträgen?
                    if (cellDictList.Count < 2 || loopPreventer == 1000)
                    {
                        break;
                    }

                    // Each round joins at least one cell, and the rounds end at the 1000 limit
                    // at the latest.
                    if (this.Do_CellJoin(idx_r, idx_r_trg, stepWidthX, ref cellDictList))
                    {
                        // Emptied source cells are removed after the key loop, because a
                        // SortedDictionary cannot change while it is enumerated.
                        HashSet<double> removeKeys = new HashSet<double>();
                        var srcC = cellDictList[idx_r];
                        var trgC = cellDictList[idx_r_trg];

                        foreach (double key in cellDictList[idx_r].Keys)
                        {
                            if (cellDictList[idx_r][key].Words == null || cellDictList[idx_r][key].Words.Count == 0)
                            {
                                removeKeys.Add(key);
                            }
                        }

                        foreach (double key in removeKeys)
                        {
                            cellDictList[idx_r].Remove(key);
                        }

                        // A source row with no cells left is removed. Its index is larger than the
                        // target's, so the target keeps its position.
                        if (cellDictList[idx_r].Count == 0)
                        {
                            cellDictList[idx_r].Clear();
                            cellDictList[idx_r] = null;
                            cellDictList.RemoveAt(idx_r);
                        }
                    }
                    loopPreventer += 1;
                }
            }
        }

        /// <summary>
        /// Estimates a cell's column index from the other rows. In each other row, cells are
        /// counted in x order until one starts right of this cell's end and does not match it in
        /// binned x; the index before that one is the candidate, and with no such cell the row's
        /// last index is. The largest candidate wins. Example: other row [0,20], [50,70], [100,120]
        /// and cell [45,72]: the third cell starts beyond 72 and does not match, so the candidate
        /// is 1.
        /// </summary>
        private int GetColumnIndexForCell(PDFTextCell cell, List<SortedDictionary<double, PDFTextCell>> cellBuf, int isRowIndex)
        {
            if (cellBuf != null && cellBuf.Count > 0 && isRowIndex >= 0)
            {
                int xStart_currentCol = 0;

                for (int r = 0; r <= cellBuf.Count - 1; r++)
                {
                    if (r != isRowIndex)
                    {
                        var row = cellBuf[r];
                        int rowColIndex = 0;

                        int stepWidth = 5;
                        Boolean prevent_lastColMatch_jobDone = false;

                        foreach (PDFTextCell src_cell in row.Values)
                        {
                            if (src_cell.XStart > cell.XEnd)
                            {
                                int[] xRangeA = new int[2]
                                {                                                        this.BinValue(cell.XStart, stepWidth), this.BinValue(cell.XEnd, stepWidth) };
                                int[] xRangeB = new int[2]
                                {
                                                        this.BinValue(src_cell.XStart, stepWidth), this.BinValue(src_cell.XEnd, stepWidth) };

                                // Verhindert vorzeitige Inkrementierung bei ähnlichen Start-Koordinaten
                                if (!this.IsCoordMatch(xRangeA, xRangeB, stepWidth))
                                {
                                    if (rowColIndex > 0)
                                    {
                                        xStart_currentCol = Math.Max(xStart_currentCol, rowColIndex - 1);
                                    }
                                    prevent_lastColMatch_jobDone = true;
                                    break;
                                }
                            }
                            rowColIndex += 1;
                        }

                        // No cell of this row lay beyond the current cell, so the row's last index
                        // counts as the candidate.
                        if (!prevent_lastColMatch_jobDone && rowColIndex > 0)
                        {
                            xStart_currentCol = Math.Max(xStart_currentCol, rowColIndex - 1);
                        }
                    }
                }
                return xStart_currentCol;
            }
            return 0;
        }

        /// <summary>
        /// Writes cells into bands from CalcRowDimensions: each cellBuf row goes to the first band
        /// that contains its whole y extent, and its i-th cell goes to column i by position, not by
        /// x. Rows that fit no band are dropped, and cells of rows landing in the same band and
        /// column are joined with a space. Unfilled entries stay null. Example: texts A (55 to 65)
        /// and B (45 to 52) in band [40,70] give "A B".
        /// </summary>
        private void FillRawTextBuffer_ColRowSepMode(List<SortedDictionary<double, PDFTextCell>> cellBuf, ref int colCount, ref List<string[]> result, Regex rxWhiteSpace)
        {
            if (result == null)
            {
                return;
            }
            result.Clear();
            // result is ref, so the caller sees this new list.
            result = new List<string[]>();

            if (cellBuf != null && cellBuf.Count > 0)
            {
                // Dimension der Schreib-Buffer erzeugen
                List<double[]> dimsRow = this.CalcRowDimensions();

                if (dimsRow.Count > 0)
                {
                    // Zeilen Maximalbreite ermitteln
                    int maxColCnt = 0;
                    for (int x = 0; x < cellBuf.Count; x++)
                    {
                        if (cellBuf[x].Count > maxColCnt)
                        {
                            maxColCnt = cellBuf[x].Count;
                        }
                    }

                    // colCount is the widest cellBuf row, which bounds i below, while the number
                    // of output rows equals the band count.
                    colCount = maxColCnt;

                    // Zeilen Array erzeugen
                    for (int r = 0; r < dimsRow.Count; r++)
                    {
                        result.Add(new string[colCount]);
                    }

                    // Cells in Buffer schreiben
                    for (int b = 0; b < cellBuf.Count; b++)
                    {
                        List<PDFTextCell> rowValues = cellBuf[b].Values.ToList();

                        int rowIdx = this.FindRowIndex(dimsRow, rowValues);
                        if (rowIdx >= 0 && rowIdx < result.Count)
                        {
                            for (int i = 0; i < rowValues.Count; i++)
                            {
                                string cellValue = String.Empty;
                                if (rowValues[i].Words != null && rowValues[i].Words.Count > 0)
                                {
                                    cellValue = rowValues[i].get_TextValue(rxWhiteSpace);
                                }

                                if (!String.IsNullOrEmpty(cellValue))
                                {
                                    if (String.IsNullOrEmpty(result[rowIdx][i]))
                                    {
                                        result[rowIdx][i] = cellValue;
                                    }
                                    else
                                    {
                                        result[rowIdx][i] += $" {cellValue}";
                                    }
                                }
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Returns the index of the first band whose bottom and top, inclusive, enclose the y
        /// extent of the row's word-bearing cells, or -1 when no cell has words or no band encloses
        /// it.
        /// </summary>
        private int FindRowIndex(List<double[]> rowDims, List<PDFTextCell> cells)
        {
            int result = -1;
            if (rowDims != null && rowDims.Count > 0 && cells != null && cells.Count > 0)
            {
                double ymax = Double.MinValue;
                double ymin = Double.MaxValue;

                foreach (PDFTextCell c in cells)
                {
                    if (c.Words != null && c.Words.Count > 0)
                    {
                        if (c.YTop > ymax)
                        {
                            ymax = c.YTop;
                        }
                        if (c.YBottom < ymin)
                        {
                            ymin = c.YBottom;
                        }
                    }
                }
                if (ymax != Double.MinValue && ymin != Double.MaxValue)
                {
                    for (int i = 0; i <= rowDims.Count - 1; i++)
                    {
                        if (ymax <= rowDims[i][1] && ymin >= rowDims[i][0])
                        {
                            return i;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Computes page metrics on the rows as they arrive, then uses the band layout when both
        /// separator kinds apply. Otherwise, with multiLineCells set, JoinCells first merges words
        /// of vertically close, x-overlapping cells into the earlier row, and JoinRows then merges
        /// rows with equal tops and folds rows nested in a taller neighbour. Each remaining row
        /// then yields one array of the widest row's length.
        /// </summary>
        private void FillRawTextBuffer(List<SortedDictionary<double, PDFTextCell>> cellBuf, int stepWidthX, int stepWidthY, ref int colCount, ref List<string[]> result, Boolean flagColSepMode = false, Boolean flagRowSepMode = false)
        {
            if (result == null)
            {
                return;
            }

            Regex rxWhiteSpace = new Regex(@"\s+");

            if (cellBuf != null && cellBuf.Count > 0)
            {
                // Metrics are taken before any joining, so they describe the rows as cut by
                // GetCellDictList.
                this.CalcPageTextMetrics(cellBuf, stepWidthX, stepWidthY);

                if (flagColSepMode && flagRowSepMode)
                {
                    this.FillRawTextBuffer_ColRowSepMode(cellBuf, ref colCount, ref result, rxWhiteSpace);
                    return;
                }

                if (setup.multiLineCells)
                {
                    this.JoinCells(stepWidthX, stepWidthY, ref cellBuf);
                    this.JoinRows(stepWidthX, stepWidthY, ref cellBuf);
                }

                int srcColCount = 0;
                for (int r = 0; r <= cellBuf.Count - 1; r++)
                {
                    if (cellBuf[r].Count > srcColCount)
                    {
                        srcColCount = cellBuf[r].Count;
                    }
                }

                // colCount is taken after joining, so it reflects merged rows.
                colCount = srcColCount;

                for (int r = 0; r <= cellBuf.Count - 1; r++)
                {
                    SortedDictionary<double, PDFTextCell> row = cellBuf[r];
                    // Preset to empty strings so columns that receive no cell come out as "",
                    // unlike the null entries of the band layout.
                    string[] values = new string[srcColCount];
                    for (int j = 0; j <= values.Length - 1; j++)
                    {
                        values[j] = String.Empty;
                    }

                    if (flagColSepMode)
                    {
                        // Da cellBuf-Objekte auf Tabelleninhalten beruhen, hier dieser Weg 
                        if (row.Count > 0 && row.Count == values.Length)
                        {
                            // Cells are placed by position, and only when the row has exactly as
                            // many cells as the widest row; any other row stays all empty.
                            Int32 sort_idx = 0;
                            foreach (PDFTextCell c in row.Values)
                            {
                                if (c.Words != null && c.Words.Count > 0)
                                {
                                    values[sort_idx] = c.get_TextValue(rxWhiteSpace);
                                }

                                sort_idx += 1;
                            }
                        }
                    }
                    else
                    {
                        if (row.Count > 0)
                        {
                            int fillCounter = 0;
                            int prevCol = -1;
                            List<double> keysList = new List<double>();
                            keysList.AddRange(row.Keys);

                            foreach (double colStartXCanvas in keysList)
                            {
                                try
                                {                                    
                                    // A column index outside the array throws and is caught here,
                                    // so that cell is silently lost. Each cell of the row lies right
                                    // of the one before, so it gets at least the next column.
                                    int xStart_currentCol = Math.Max(this.GetColumnIndexForCell(row[colStartXCanvas], cellBuf, r), prevCol + 1);
                                    values[xStart_currentCol] = row[colStartXCanvas].get_TextValue(rxWhiteSpace);
                                    prevCol = xStart_currentCol;
                                }
                                catch (Exception) { }

                                fillCounter += 1;
                                // Stops once as many cells as there are columns have been tried.
                                if (fillCounter > values.Length - 1)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Every cellBuf row adds one array, even when none of its cells found a
                    // column.
                    result.Add(values);
                }
            }
        }
    }
}
