/*
 * Reads the words of one PDF page with PdfPig and groups them into text rows keyed by a rounded Y
 * coordinate. The constructor opens the file once to record document information, the page count
 * and, if asked, one page's size, and GetWords opens the file again on every call. GetTextRowDict
 * puts the words from GetWords into Y bands. FixTextRowDict then splits words whose letters mix
 * text sequences, drops words that overlap others, orders each row left to right and, once
 * SetTextArea has succeeded, keeps only what lies inside that rectangle. CleanupTextRowDict
 * finally removes rows left empty, so SetTextArea must run before GetTextRowDict for the area
 * filter to apply.
 */
using System;
using System.IO;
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
    public class PDFTextExtractor
    {
        /// <summary>
        /// Read again by every GetWords call, so the file must still exist when rows are requested.
        /// </summary>
        private string _pdfFilePath;
        /// <summary>
        /// Holds the area corner after DPI scaling and the flip to a bottom-origin Y axis.
        /// </summary>
        private PdfPoint txtAreaTopLeft;
        private PdfPoint txtAreaBottomRight;
        /// <summary>
        /// Only SetTextArea sets this to true, and nothing here sets it back, so once an area is
        /// set every later row request is filtered by it.
        /// </summary>
        private bool flagArea;

        /// <summary>
        /// Built from the two corners as lower-left and upper-right, so Bottom is below Top in PDF
        /// units.
        /// </summary>
        private PdfRectangle txtArea;

        private DocumentInformation docInfo;

        private int numPages;

        /// <summary>
        /// Stays NaN unless the constructor was given a page of 1 or more and could read it; the
        /// same holds for pageHeight.
        /// </summary>
        private double pageWidth;

        private double pageHeight;

        /// <summary>
        /// Page numbers are 1-based. Any failure, such as a missing file or a page out of range, is
        /// swallowed and leaves NaN page sizes, a null docInfo and a page count of zero.
        /// </summary>
        public PDFTextExtractor(string pdfFilePath, int page = -1)
        {
            pageWidth = double.NaN;
            pageHeight = double.NaN;
            _pdfFilePath = pdfFilePath;
            try
            {
                using (PdfDocument pdfDoc = PdfDocument.Open(_pdfFilePath))
                {
                    if (page >= 1)
                    {
                        Page pdfPage = pdfDoc.GetPage(page);
                        this.pageWidth = pdfPage.Width;
                        this.pageHeight = pdfPage.Height;
                    }
                    this.docInfo = pdfDoc.Information;
                    this.numPages = pdfDoc.NumberOfPages;
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes the rows whose word list is null or empty. The keys are copied and the removals
        /// are collected first, because a SortedDictionary cannot be changed while it is being
        /// enumerated.
        /// </summary>
        private void CleanupTextRowDict(ref SortedDictionary<int, PDFTextRow> input)
        {
            if (input != null)
            {
                List<int> keys = new List<int>();
                HashSet<int> removalKeys = new HashSet<int>();

                keys.AddRange(input.Keys.ToList());
                foreach (int key in keys)
                {
                    if (input[key].Words == null || input[key].Words.Count == 0)
                    {
                        removalKeys.Add(key);
                    }
                }

                foreach (int key in removalKeys)
                {
                    input.Remove(key);
                }
            }
        }

        /// <summary>
        /// Compares every ordered pair of words that have letters. When two letters of overlapping
        /// words intersect, the letter with the lower TextSequence marks its own word, and any
        /// marked word is left out entirely. Example: if word A (sequence 3) has a letter lying on
        /// a letter of word B (sequence 5), A is dropped and B is kept. Letters with equal
        /// sequences mark nothing, and each pair is seen twice, but the sets collapse the duplicate
        /// marks.
        /// </summary>
        private PDFTextRow CutOverlappingWords(PDFTextRow inputRow)
        {
            if (inputRow == null || inputRow.Words == null || inputRow.Words.Count == 0)
            {
                // A null or empty row gives a new empty row, not null, so callers can always read
                // Words.
                return new PDFTextRow();
            }
            PDFTextRow output = new PDFTextRow();
            Dictionary<int, SortedSet<int>> wordsToBeDeleted = new Dictionary<int, SortedSet<int>>();
            for (int i = 0; i < inputRow.Words.Count; i += 1)
            {
                for (int s = 0; s < inputRow.Words.Count; s += 1)
                {
                    if (i != s)
                    {
                        Word w1 = inputRow.Words[i];
                        Word w2 = inputRow.Words[s];
                        if (w1.Letters != null && w1.Letters.Count > 0 && w2.Letters != null && w2.Letters.Count > 0)
                        {
                            if (w1.BoundingBox.IntersectsWith(w2.BoundingBox))
                            {
                                // Both words get an entry as soon as their boxes touch, but only a
                                // non-empty set causes the word to be dropped below.
                                if (!wordsToBeDeleted.ContainsKey(i))
                                {
                                    wordsToBeDeleted.TryAdd(i, new SortedSet<int>());
                                }
                                if (!wordsToBeDeleted.ContainsKey(s))
                                {
                                    wordsToBeDeleted.TryAdd(s, new SortedSet<int>());
                                }

                                for (int k = 0; k < w1.Letters.Count; k += 1)
                                {
                                    Letter l1 = w1.Letters[k];
                                    for (int j = 0; j < w2.Letters.Count; j += 1)
                                    {
                                        Letter l2 = w2.Letters[j];
                                        if (l1.BoundingBox.IntersectsWith(l2.BoundingBox))
                                        {
                                            if (l1.TextSequence > l2.TextSequence)
                                            {
                                                wordsToBeDeleted[s].Add(j);
                                            }
                                            else if (l2.TextSequence > l1.TextSequence)
                                            {
                                                wordsToBeDeleted[i].Add(k);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < inputRow.Words.Count; i += 1)
            {
                // A word survives when it has no entry or an empty set; survivors are rebuilt from
                // their letters into a new Word.
                if (wordsToBeDeleted.Count == 0 || !wordsToBeDeleted.ContainsKey(i) || wordsToBeDeleted[i] == null || wordsToBeDeleted[i].Count == 0)
                {
                    output.AddWord(new Word(inputRow.Words[i].Letters));
                }
            }


            return output;
        }

        /// <summary>
        /// Splits each word whose letters step back to an earlier text sequence into one word per
        /// sequence, copies the other words unchanged, and then removes overlapping words from the
        /// result.
        /// </summary>
        private PDFTextRow GetFixedTextRow(PDFTextRow inputRow)
        {
            if (inputRow == null)
            {
                return new PDFTextRow();
            }

            PDFTextRow fixedTxtRow1 = new PDFTextRow();

            foreach (Word w in inputRow.Words)
            {
                int txtSeqCount = 0;
                int maxTxtSeq = int.MinValue;
                if (IsMultiSequenceWord(w, ref txtSeqCount, ref maxTxtSeq))
                {
                    List<Word> wordsA = UnmergeWordsByTextSequence(w);
                    foreach (Word w1 in wordsA)
                    {
                        fixedTxtRow1.AddWord(new Word(w1.Letters));
                    }
                }
                else
                {
                    fixedTxtRow1.AddWord(new Word(w.Letters));
                }
            }
            return CutOverlappingWords(fixedTxtRow1);
        }

        /// <summary>
        /// Rebuilds each row in place. The fixed words are ordered by their left edge, and TryAdd
        /// keeps only the first of any words that share an exact Left value. If the fixed row has
        /// no words, the original row is left as it was.
        /// </summary>
        private void FixTextRowDict(ref SortedDictionary<int, PDFTextRow> input)
        {
            if (input != null)
            {
                List<int> keys = new List<int>();
                keys.AddRange(input.Keys.ToList());
                foreach (int key in keys)
                {
                    PDFTextRow fixedTxtRow = this.GetFixedTextRow(input[key]);

                    SortedDictionary<double, Word> sortedWords = new SortedDictionary<double, Word>();
                    foreach (Word w in fixedTxtRow.Words)
                    {
                        sortedWords.TryAdd(w.BoundingBox.Left, new Word(w.Letters));
                    }

                    if (sortedWords.Count > 0)
                    {
                        List<Word> words = new List<Word>();

                        foreach (Word w in sortedWords.Values)
                        {
                            words.Add(w);
                        }

                        input[key] = new PDFTextRow();

                        foreach (Word w in words)
                        {
                            // With an area set, words that miss it are dropped, words fully inside
                            // are kept, and words partly inside are cut down to their letters
                            // inside. A null partial word is ignored by AddWord.
                            if (flagArea)
                            {
                                if (w.BoundingBox.IntersectsWith(txtArea))
                                {
                                    // This is a containment test in PDF units, where Top is the
                                    // larger Y, so a word inside the area has Top <= area Top and
                                    // Bottom >= area Bottom.
                                    if (w.BoundingBox.Left >= txtArea.Left && w.BoundingBox.Right <= txtArea.Right && w.BoundingBox.Top <= txtArea.Top && w.BoundingBox.Bottom >= txtArea.Bottom)
                                    {
                                        input[key].AddWord(w);
                                    }
                                    else
                                    {
                                        input[key].AddWord(GetPartialWordWithinRectangle(w, this.txtArea));
                                    }

                                }
                            }
                            else
                            {
                                input[key].AddWord(w);
                            }
                        }
                        sortedWords.Clear();
                        sortedWords = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a word of two or more letters whose TextSequence decreases at
        /// least once in letter order. Example: 4,4,2,2 drops at the third letter and gives {4,2},
        /// so the result is true; 2,2,4 only rises, so it is false. maxTxtSeq receives the highest
        /// sequence, and txtSeqCount becomes 1 only for a single-letter word and 0 otherwise.
        /// </summary>
        private bool IsMultiSequenceWord(Word w, ref int txtSeqCount, ref int maxTxtSeq)
        {
            txtSeqCount = 0;
            maxTxtSeq = int.MinValue;
            if (w != null)
            {
                if (w.Letters.Count > 1)
                {
                    bool ascRes = false;
                    int val = w.Letters[0].TextSequence;
                    HashSet<int> txtSeqVals = new HashSet<int>();
                    maxTxtSeq = Math.Max(w.Letters[0].TextSequence, maxTxtSeq);
                    txtSeqVals.Add(w.Letters[0].TextSequence);
                    for (int i = 1; i < w.Letters.Count; i += 1)
                    {
                        txtSeqVals.Add(w.Letters[i].TextSequence);
                        maxTxtSeq = Math.Max(w.Letters[i].TextSequence, maxTxtSeq);
                        if (w.Letters[i].TextSequence < val)
                        {
                            ascRes = true;
                        }
                        val = w.Letters[i].TextSequence;
                    }
                    if (ascRes && txtSeqVals.Count > 1)
                    {
                        return true;
                    }
                }
                else if (w.Letters.Count == 1)
                {
                    txtSeqCount = 1;
                    maxTxtSeq = w.Letters[0].TextSequence;
                }
            }
            return false;
        }

        /// <summary>
        /// Groups the letters by TextSequence and returns one word per distinct value, in ascending
        /// sequence order, with letters in their original order within each group. Example: 4,4,2,2
        /// gives the two sequence-2 letters first, then the two sequence-4 letters. A null or empty
        /// word gives an empty list.
        /// </summary>
        private List<Word> UnmergeWordsByTextSequence(Word wIn)
        {
            List<Word> resOut = new List<Word>();
            if (wIn != null && wIn.Letters.Count > 0)
            {
                SortedDictionary<int, List<Letter>> mapWordsToLetter = new SortedDictionary<int, List<Letter>>();
                foreach (Letter l in wIn.Letters)
                {
                    mapWordsToLetter.TryAdd(l.TextSequence, new List<Letter>());
                    mapWordsToLetter[l.TextSequence].Add(l);
                }
                foreach (int k in mapWordsToLetter.Keys)
                {
                    List<Letter> letters = new List<Letter>();
                    letters.AddRange(mapWordsToLetter[k]);
                    Word w = new Word(letters.AsReadOnly());
                    resOut.Add(w);
                }
            }
            return resOut;
        }

        /// <summary>
        /// Keeps only the letters that carry the highest TextSequence. A null or empty input gives
        /// a Word with no letters rather than null.
        /// </summary>
        private Word GetFixedWord(Word wIn)
        {
            List<Letter> letters = new List<Letter>();
            if (wIn != null && wIn.Letters.Count > 0)
            {
                SortedDictionary<int, List<Letter>> mapWordsToLetter = new SortedDictionary<int, List<Letter>>();
                foreach (Letter l in wIn.Letters)
                {
                    mapWordsToLetter.TryAdd(l.TextSequence, new List<Letter>());
                    mapWordsToLetter[l.TextSequence].Add(l);
                }
                letters.AddRange(mapWordsToLetter[mapWordsToLetter.Keys.Max()]);
            }
            return new Word(letters.AsReadOnly());
        }

        /// <summary>
        /// Keeps the letters whose TextSequence is at or above the threshold. It returns null when
        /// the threshold is negative, the word is empty, or no letter qualifies.
        /// </summary>
        private Word GetCutoffWordBelowTxtSequence(Word wIn, int threshTxtSeq)
        {
            List<Letter> letters = new List<Letter>();
            if (wIn != null && wIn.Letters.Count > 0 && threshTxtSeq >= 0)
            {
                foreach (Letter l in wIn.Letters)
                {
                    if (l.TextSequence >= threshTxtSeq)
                    {
                        letters.Add(l);
                    }
                }
            }
            if (letters.Count == 0)
            {
                return null;
            }
            return new Word(letters.AsReadOnly());
        }

        /// <summary>
        /// Joins two words when wLast starts at or right of wPrev's right edge, the touching
        /// letters share a TextSequence, and the gap is at most 1.05 times the widest letter of
        /// either word. Example: with a widest letter of 6, gaps up to 6.3 join. Otherwise it
        /// returns null.
        /// </summary>
        private Word ConcatWordsIfSameTxtSeq(Word wPrev, Word wLast)
        {
            List<Letter> letters = new List<Letter>();
            if (wPrev != null && wLast != null && wPrev.Letters.Count > 0 && wLast.Letters.Count > 0)
            {
                if (wLast.BoundingBox.Left >= wPrev.BoundingBox.Right)
                {
                    double maxLetterWidth = double.MinValue;
                    double spaceSize = wLast.BoundingBox.Left - wPrev.BoundingBox.Right;
                    foreach (Letter l in wPrev.Letters)
                    {
                        maxLetterWidth = Math.Max(maxLetterWidth, l.Width);
                    }
                    foreach (Letter l in wLast.Letters)
                    {
                        maxLetterWidth = Math.Max(maxLetterWidth, l.Width);
                    }
                    Letter lastPrev = wPrev.Letters.Last();
                    Letter firstLast = wLast.Letters.First();
                    if (lastPrev.TextSequence == firstLast.TextSequence && spaceSize <= maxLetterWidth * 1.05)
                    {
                        letters.AddRange(wPrev.Letters);
                        letters.AddRange(wLast.Letters);
                    }
                }
            }
            if (letters.Count == 0)
            {
                return null;
            }
            return new Word(letters.AsReadOnly());
        }

        /// <summary>
        /// A letter is kept if it intersects rect and also lies fully within the txtArea field. It
        /// returns null when no letter qualifies.
        /// </summary>
        private Word GetPartialWordWithinRectangle(Word w, PdfRectangle rect)
        {
            List<Letter> letters = new List<Letter>();
            if (w != null && w.Letters.Count > 0)
            {
                foreach (Letter l in w.Letters)
                {
                    if (l.BoundingBox.IntersectsWith(rect))
                    {
                        if (l.BoundingBox.Left >= txtArea.Left && l.BoundingBox.Right <= txtArea.Right && l.BoundingBox.Top <= txtArea.Top && l.BoundingBox.Bottom >= txtArea.Bottom)
                        {
                            letters.Add(l);
                        }
                    }
                }
            }
            if (letters.Count > 0)
            {
                return new Word(letters.AsReadOnly());
            }
            return null;
        }

        /// <summary>
        /// Turns a top-origin Y into PDF's bottom-origin Y. Example: with a height of 842, y 100
        /// becomes 742. A NaN or negative value, or one above the height, is returned unchanged.
        /// </summary>
        private double ConvertToPDF_YVal(double yVal, double pageHeight)
        {
            if (!double.IsNaN(yVal) && !double.IsNaN(pageHeight) && yVal >= 0 && pageHeight >= 0 && pageHeight >= yVal)
            {
                return pageHeight - yVal;
            }
            return yVal;
        }

        /// <summary>
        /// Scales both coordinates in place by targetDPI/sourceDPI. Example: from 300 to 72 DPI, x
        /// 1200 becomes 288. A bad DPI, equal DPIs, or any NaN or negative coordinate leaves the
        /// point unchanged.
        /// </summary>
        private void ConvertPointDPI(ref double[] pointXY, int sourceDPI, int targetDPI)
        {
            if (pointXY.Length != 2) return;
            if (sourceDPI <= 0) return;
            if (targetDPI <= 0) return;
            if (sourceDPI == targetDPI) return;
            if (!double.IsNaN(pointXY[0]) && !double.IsNaN(pointXY[1]))
            {
                if (pointXY[0] >= 0 && pointXY[1] >= 0)
                {
                    pointXY[0] = (pointXY[0] / sourceDPI) * targetDPI;
                    pointXY[1] = (pointXY[1] / sourceDPI) * targetDPI;
                }
            }
        }

        public double PageWidth
        {
            get
            {
                return pageWidth;
            }
        }

        public double PageHeight
        {
            get
            {
                return pageHeight;
            }
        }

        public DocumentInformation DocumentInformation
        {
            get
            {
                return this.docInfo;
            }
        }

        public int DocumentPageCount
        {
            get
            {
                return this.numPages;
            }
        }

        public bool HasArea
        {
            get
            {
                return this.flagArea;
            }
        }

        public PdfRectangle TextArea
        {
            get
            {
                return this.txtArea;
            }
        }

        /// <summary>
        /// Takes corners in top-origin coordinates at sourceDPI and turns them into a PDF
        /// rectangle. pageDims[1] is the page height after the same scaling. Example: a height of
        /// 3508 at 300 DPI becomes 842 at 72 DPI, so a top-left y of 350 becomes 84 and then 758.
        /// The caller's three arrays are overwritten, and a failed check returns silently, leaving
        /// any earlier area in place.
        /// </summary>
        public void SetTextArea(double[] topleftXY, double[] bottomRightXY, int sourceDPI, int targetDPI, double[] pageDims)
        {
            if (topleftXY.Length != bottomRightXY.Length) return;
            if (topleftXY.Length != 2) return;
            if (sourceDPI <= 0) return;
            if (targetDPI <= 0) return;
            if (double.IsNaN(pageDims[0]) || double.IsNaN(pageDims[1]) || pageDims[0] <= 0 || pageDims[1] <= 0) return;

            ConvertPointDPI(ref pageDims, sourceDPI, targetDPI);

            if (!double.IsNaN(topleftXY[0]) && !double.IsNaN(topleftXY[1]) && !double.IsNaN(bottomRightXY[0]) && !double.IsNaN(bottomRightXY[1]))
            {
                if (topleftXY[0] >= 0 && topleftXY[1] >= 0 && bottomRightXY[0] >= 0 && bottomRightXY[1] >= 0)
                {
                    ConvertPointDPI(ref topleftXY, sourceDPI, targetDPI);
                    ConvertPointDPI(ref bottomRightXY, sourceDPI, targetDPI);

                    topleftXY[1] = ConvertToPDF_YVal(topleftXY[1], pageDims[1]);
                    bottomRightXY[1] = ConvertToPDF_YVal(bottomRightXY[1], pageDims[1]);

                    this.txtAreaTopLeft = new PdfPoint(topleftXY[0], topleftXY[1]);
                    this.txtAreaBottomRight = new PdfPoint(bottomRightXY[0], bottomRightXY[1]);

                    // After the flip, the top-left corner has the larger Y, so the lower-left is
                    // (topLeft.X, bottomRight.Y) and the upper-right is (bottomRight.X,
                    // topLeft.Y).
                    this.txtArea = new PdfRectangle(new PdfPoint(this.txtAreaTopLeft.X, this.txtAreaBottomRight.Y), new PdfPoint(this.txtAreaBottomRight.X, this.txtAreaTopLeft.Y));
                    this.flagArea = true;
                }
            }
        }

        /// <summary>
        /// Page numbers are 1-based. An empty or missing path, a page of zero or less or past the
        /// last page, or any exception gives an empty list. nearestNeighbour selects PdfPig's
        /// NearestNeighbourWordExtractor; otherwise the page's default word extraction is used.
        /// </summary>
        public List<Word> GetWords(int pageNum, bool nearestNeighbour = false)
        {
            List<Word> output = new List<Word>();
            try
            {
                if (String.IsNullOrWhiteSpace(_pdfFilePath) || !File.Exists(_pdfFilePath) || pageNum <= 0)
                {
                    return new List<Word>();
                }
                using (PdfDocument pdfDoc = PdfDocument.Open(_pdfFilePath))
                {
                    if (pageNum <= pdfDoc.NumberOfPages)
                    {
                        if (nearestNeighbour)
                        {
                            foreach (Word w in pdfDoc.GetPage(pageNum).GetWords(NearestNeighbourWordExtractor.Instance))
                            {
                                output.Add(w);
                            }
                        }
                        else
                        {
                            foreach (Word w in pdfDoc.GetPage(pageNum).GetWords())
                            {
                                output.Add(w);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return new List<Word>();
            }
            return output;
        }

        public SortedDictionary<int, PDFTextRow> GetTextRowDict(int pageNum, int stepWidthY, bool nearestNeighbour = false)
        {
            SortedDictionary<int, PDFTextRow> rowDict = new SortedDictionary<int, PDFTextRow>();
            List<Word> wordsPage = this.GetWords(pageNum, nearestNeighbour);
            foreach (Word w in wordsPage)
            {
                // Snaps the word's bottom Y to the nearest multiple of stepWidthY, with midpoints
                // rounded away from zero. Example: with a step of 5, y 712.4 gives 142.48, then
                // 142, then key 710, while 712.5 gives key 715. A stepWidthY of zero throws on the
                // decimal division.
                int hkey = ((int)Math.Round((decimal)w.BoundingBox.BottomLeft.Y / stepWidthY, 0, MidpointRounding.AwayFromZero)) * stepWidthY;
                rowDict.TryAdd(hkey, new PDFTextRow());

                rowDict[hkey].AddWord(w);
            }
            // Fixing runs before cleanup because splitting, overlap removal and the area filter
            // can leave rows empty. Keys ascend, so the lowest rows on the page come first.
            this.FixTextRowDict(ref rowDict);
            this.CleanupTextRowDict(ref rowDict);
            return rowDict;
        }
    }
}
