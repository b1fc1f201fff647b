/*
 * Groups PdfPig words into one rectangular cell whose bounds enclose every word it holds. The
 * bound fields start as NaN and are recomputed from the whole word list whenever the
 * non-empty-list constructor or an append method runs. Height and Width stay NaN until both of
 * their bounds are set. The cell's text is the words joined by spaces, with whitespace runs
 * collapsed by a caller-supplied regex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UglyToad.PdfPig.Content;

namespace GUIToolbox.Helper.PDF
{
    /// <summary>
    /// PdfPig kütüphanesinin çıktığı Word nesnelerini tek tek değil
    /// belli X,YTop ve YBottom koordinatı aralıkları ile gruplayan sınıf.
    /// </summary> 
    public class PDFTextCell
    {
        /// <summary>
        /// NaN marks a bound that no word has set yet; the default constructor and a null or empty
        /// list leave all four NaN.
        /// </summary>
        public double XStart = double.NaN;
        public double XEnd = double.NaN;
        public double YTop = double.NaN;
        public double YBottom = double.NaN;
        private List<Word>? _words;
        public double Height
        {
            get
            {
                if (!double.IsNaN(this.YTop) && !double.IsNaN(this.YBottom))
                {
                    // Positive when YTop lies above YBottom; for example, YTop 700 and YBottom 688
                    // give 12.
                    return this.YTop - this.YBottom;
                }

                return double.NaN;
            }
        }

        public double Width
        {
            get
            {
                if (!double.IsNaN(this.XStart) && !double.IsNaN(this.XEnd))
                {
                    return this.XEnd - this.XStart;
                }

                return double.NaN;
            }
        }

        public List<Word> Words
        {
            get
            {
                if (this._words == null)
                {
                    // The fresh list is not stored, so adding to it does not change the cell; use
                    // AppendWord or AppendWords instead.
                    return new List<Word>();
                }

                return this._words;
            }
        }

        public PDFTextCell()
        {
            this._words = new List<Word>();
        }

        public PDFTextCell(List<Word> inWords)
        {
            if (inWords != null)
            {
                if (inWords.Count > 0)
                {
                    // The caller's list is kept by reference, so later appends also add to that
                    // list.
                    this._words = inWords;
                    this.RefreshCoordValues();
                }
            }
        }

        private void RefreshCoordValues()
        {
            // These starting extremes let the first word's box replace each bound; with an empty
            // list they stay as these extremes.
            this.XStart = double.MaxValue;
            this.XEnd = double.MinValue;
            this.YTop = double.MinValue;
            this.YBottom = double.MaxValue;

            if (this._words != null)
            {
                if (this._words.Count > 0)
                {
                    foreach (Word w in this._words)
                    {
                        this.XStart = Math.Min(this.XStart, w.BoundingBox.Left);
                        this.XEnd = Math.Max(this.XEnd, w.BoundingBox.Right);
                        this.YTop = Math.Max(this.YTop, w.BoundingBox.Top);
                        this.YBottom = Math.Min(this.YBottom, w.BoundingBox.Bottom);
                    }
                }
            }
        }

        public void AppendWords(List<Word> inWords)
        {
            this._words ??= new List<Word>();
            this._words.AddRange(inWords);
            this.RefreshCoordValues();
        }

        public void AppendWord(Word addWord)
        {
            this._words ??= new List<Word>();
            // Every append rescans the whole list to recompute the bounds.
            this._words.Add(addWord);
            this.RefreshCoordValues();
        }

        public string get_TextValue(Regex rxWhiteSpace)
        {
            if (this._words != null)
            {
                if (this._words.Count > 0)
                {
                    try
                    {
                        // Each word is turned into text by its ToString.
                        string txt = string.Join(" ", this._words);
                        if (!string.IsNullOrWhiteSpace(txt))
                        {
                            // For example, with a pattern such as \s+, "Total   Amount" becomes
                            // "Total Amount".
                            txt = rxWhiteSpace.Replace(txt.Trim(), " ");
                            return txt;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return string.Empty;
        }
    }
}
