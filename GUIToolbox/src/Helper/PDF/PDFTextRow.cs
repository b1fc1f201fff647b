/*
 * Holds the words of one text row and splits them into cells keyed by the cell's starting X. Words
 * enter only through AddWord, which skips null. GetWordDict groups the words by their exact left X
 * and gives them in left-to-right order for the splitting methods. There are three ways to split:
 * one cell holding every word, cells for given column bounds with a tolerance of 5 units, or cells
 * cut wherever the horizontal gap exceeds a threshold or the text sequence changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;
using UglyToad.PdfPig.Geometry;
using UglyToad.PdfPig.Util;
using UglyToad.PdfPig;

namespace GUIToolbox.Helper.PDF
{
    public class PDFTextRow
    {
        /// <summary>
        /// Words returns this list itself, so callers can change the row's contents directly.
        /// </summary>
        private List<Word> _words = new List<Word>();

        public List<Word> Words
        {
            get
            {
                return _words;
            }
        }

        public void AddWord(Word w)
        {
            if (w != null)
            {
                _words.Add(w);
            }
        }

        /// <summary>
        /// Words with the same left X share a list, and the sorted keys give the words left to
        /// right.
        /// </summary>
        private SortedDictionary<double, List<Word>> GetWordDict()
        {
            SortedDictionary<double, List<Word>> output = new SortedDictionary<double, List<Word>>();
            if (_words.Count > 0)
            {
                foreach (Word w in _words)
                {
                    output.TryAdd(w.BoundingBox.BottomLeft.X, new List<Word>());
                    output[w.BoundingBox.BottomLeft.X].Add(w);
                }
            }
            return output;
        }

        /// <summary>
        /// Always returns exactly one cell, even for an empty row. Its key is the leftmost X, or 0
        /// when there are no words, and it holds every word in left-to-right order.
        /// </summary>
        public SortedDictionary<double, PDFTextCell> GetCellDictSingleCell()
        {
            SortedDictionary<double, PDFTextCell> cellDict = new SortedDictionary<double, PDFTextCell>();

            double firstColStart = this.GetXStart(_words);
            if (double.IsNaN(firstColStart))
            {
                firstColStart = 0;
            }
            cellDict.TryAdd(firstColStart, new PDFTextCell());

            if (_words.Count > 0)
            {
                SortedDictionary<double, List<Word>> wordsDict = this.GetWordDict();
                if (wordsDict != null && wordsDict.Count > 0)
                {
                    foreach (List<Word> wordList in wordsDict.Values)
                    {
                        foreach (Word w in wordList)
                        {
                            if (w != null)
                            {
                                cellDict[firstColStart].AppendWord(w);
                            }
                        }
                    }
                }
            }
            return cellDict;
        }

        /// <summary>
        /// Each entry of colDims is [start, end] and the start becomes the key. If two columns
        /// share a start, the dictionary ends up smaller than colDims and no word is placed. A word
        /// goes into the first column that fully contains it, or failing that one it overhangs by
        /// at most 5 units. Words that match no column are dropped.
        /// </summary>
        public SortedDictionary<double, PDFTextCell> GetCellDict(List<double[]> colDims)
        {
            SortedDictionary<double, PDFTextCell> cellDict = new SortedDictionary<double, PDFTextCell>();
            foreach (double[] dimXY in colDims)
            {
                cellDict.TryAdd(dimXY[0], new PDFTextCell());
            }
            if (_words.Count > 0 && colDims != null && colDims.Count > 0 && cellDict.Count == colDims.Count)
            {
                #region wordsiterationblock
                foreach (Word w in _words)
                {
                    if (w != null)
                    {
                        for (int i = 0; i < colDims.Count; i += 1)
                        {
                            if (w.BoundingBox.Left >= colDims[i][0] && w.BoundingBox.Right <= colDims[i][1])
                            {
                                cellDict[colDims[i][0]].AppendWord(w);
                                break;
                            }
                            else
                            {
                                double offsetLeft = 0;
                                double offsetRight = 0;
                                double thresholdOffset = 5;
                                if (w.BoundingBox.Left < colDims[i][0])
                                {
                                    offsetLeft = Math.Abs(colDims[i][0] - w.BoundingBox.Left);
                                }
                                if (w.BoundingBox.Right > colDims[i][1])
                                {
                                    offsetRight = Math.Abs(w.BoundingBox.Right - colDims[i][1]);
                                }

                                // When the word overhangs both sides, each overhang must be at
                                // most 5. Example: column [100,200] and word 97–202 fit.
                                if (offsetLeft > 0 && offsetRight > 0)
                                {
                                    if (offsetLeft <= thresholdOffset && offsetRight <= thresholdOffset)
                                    {
                                        cellDict[colDims[i][0]].AppendWord(w);
                                        break;
                                    }
                                }
                                else if (offsetLeft > 0 && offsetLeft <= thresholdOffset)
                                {
                                    if (w.BoundingBox.Right >= colDims[i][0] && w.BoundingBox.Right <= colDims[i][1])
                                    {
                                        cellDict[colDims[i][0]].AppendWord(w);
                                        break;
                                    }
                                }
                                else if (offsetRight > 0 && offsetRight <= thresholdOffset)
                                {
                                    if (w.BoundingBox.Left >= colDims[i][0] && w.BoundingBox.Left <= colDims[i][1])
                                    {
                                        cellDict[colDims[i][0]].AppendWord(w);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion wordsiterationblock
            }
            return cellDict;
        }
        /// <summary>
        /// Walks the X groups from left to right and closes a cell when the gap to the next group
        /// exceeds the threshold or when IsZOrderEqual reports different text sequences. A negative
        /// threshGapX means the threshold is the average letter width times 1.03, rounded to 4
        /// places.
        /// </summary>
        public SortedDictionary<double, PDFTextCell> GetCellDict(decimal threshGapX)
        {
            SortedDictionary<double, PDFTextCell> cellDict = new SortedDictionary<double, PDFTextCell>();
            if (_words.Count > 0)
            {
                SortedDictionary<double, List<Word>> wordsDict = this.GetWordDict();
                if (wordsDict.Count > 0)
                {
                    List<double> keysList = new List<double>();
                    foreach (double k in wordsDict.Keys)
                    {
                        keysList.Add(k);
                    }

                    if (keysList.Count == 1)
                    {
                        cellDict.Add(keysList[0], new PDFTextCell(wordsDict[keysList[0]]));
                    }
                    else
                    {
                        List<Word> txtCell = new List<Word>();
                        double sumWidth = 0;
                        int letterCount = 0;
                        for (int i = 0, j = keysList.Count - 1; i <= j; i += 1)
                        {
                            foreach (Word w in wordsDict[keysList[i]])
                            {
                                foreach (Letter l in w.Letters)
                                {
                                    sumWidth += l.Width;
                                    letterCount += 1;
                                }
                            }
                        }
                        // This value stays only when no letters were counted and threshGapX is
                        // negative.
                        decimal avgWidth = new decimal(-1, -1, -1, false, 0);
                        if (letterCount > 0)
                        {
                            avgWidth = Math.Round((decimal) ((sumWidth / letterCount)*1.03), 4, MidpointRounding.AwayFromZero);
                        }
                        decimal thresholdGapX = avgWidth;
                        if (threshGapX >= 0)
                        {
                            thresholdGapX = threshGapX;
                        }

                        for (int i = 1, j = keysList.Count - 1; i <= j; i += 1)
                        {
                            txtCell.AddRange(wordsDict[keysList[i - 1]]);
                            double ventryXEnd = GetXEnd(wordsDict[keysList[i - 1]]);
                            // The gap runs from the previous group's right end to the next group's
                            // left X. Example: with a threshold of 5.15, a group ending at 120 and
                            // the next starting at 126 gives 6, so the cell closes. Groups that
                            // overlap give a negative gap and never close a cell by width.
                            bool txtCellGapFlag = (((decimal)(keysList[i] - ventryXEnd)) > thresholdGapX);
                            if (txtCellGapFlag || !this.IsZOrderEqual(wordsDict[keysList[i - 1]], wordsDict[keysList[i]]))
                            {
                                // straight cutoff - end of txt cell
                                cellDict.Add(this.GetXStart(txtCell), new PDFTextCell(txtCell));
                                txtCell = new List<Word>();
                            }

                            // The final group is added on the last pass, and the cell left open is
                            // stored after the loop.
                            if (i == keysList.Count - 1)
                            {
                                txtCell.AddRange(wordsDict[keysList[i]]);
                            }
                        }

                        if (txtCell.Count > 0)
                        {
                            cellDict.Add(this.GetXStart(txtCell), new PDFTextCell(txtCell));
                        }
                    }
                }
            }
            return cellDict;
        }

        /// <summary>
        /// Returns true only when every letter in both lists shares one TextSequence value. A null
        /// or empty list counts as equal.
        /// </summary>
        private bool IsZOrderEqual(List<Word> wordsA, List<Word> wordsB)
        {
            if (wordsA == null || wordsA.Count == 0 || wordsB == null || wordsB.Count == 0)
            {
                return true;
            }
            foreach (Word wA in wordsA)
            {
                foreach (Word wB in wordsB)
                {
                    foreach (Letter lA in wA.Letters)
                    {
                        foreach (Letter lB in wB.Letters)
                        {
                            if (lA.TextSequence != lB.TextSequence)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the smallest left X of the words, or NaN for a null or empty list.
        /// </summary>
        private double GetXStart(List<Word> wList)
        {
            double o = double.NaN;
            if (wList != null && wList.Count > 0)
            {
                foreach (Word w in wList)
                {
                    if (double.IsNaN(o) || w.BoundingBox.BottomLeft.X < o)
                    {
                        o = w.BoundingBox.BottomLeft.X;
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Returns the largest right X of the words, or NaN for a null or empty list.
        /// </summary>
        private double GetXEnd(List<Word> wList)
        {
            double o = double.NaN;
            if (wList != null && wList.Count > 0)
            {
                foreach (Word w in wList)
                {
                    if (double.IsNaN(o) || w.BoundingBox.BottomRight.X > o)
                    {
                        o = w.BoundingBox.BottomRight.X;
                    }
                }
            }
            return o;
        }
    }
}
