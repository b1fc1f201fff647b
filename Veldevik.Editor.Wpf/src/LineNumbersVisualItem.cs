/*
 * Draws one line number as a DrawingVisual: an optional background rectangle the height of a line,
 * with the text at the left margin and centred vertically. It renders once on construction and
 * again whenever LineNumberWidth changes; when that width is positive the text is aligned inside
 * it using the editor's alignment. Static helpers measure text in the editor's font at its current
 * DPI and find the widest digit for each typeface, caching that digit in a static dictionary. The
 * line's read-only state is captured once at construction from the editor's source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    internal class LineNumbersVisualItem : DrawingVisual
    {
        private TextEditor editor;
        private TextEditorView textEditorView;
        private string lineNumberText;
        private double lineNumberWidth;
        /// <summary>
        /// Source line index, used only to query whether the line is read-only.
        /// </summary>
        private int realLine;
        /// <summary>
        /// Fixed at construction; a later change to the line's read-only state shows only in a
        /// newly created item.
        /// </summary>
        private bool readOnly;

        public LineNumbersVisualItem(TextEditorView textEditorView, int index, string lineNumberText, int realLine)
        {
            this.lineNumberText = lineNumberText;
            this.Index = index;

            this.textEditorView = textEditorView;
            this.editor = textEditorView.Editor;
            this.realLine = realLine;
            this.readOnly = this.editor.Source.LineIsReadonly(realLine);

            Render();
        }

        public string LineNumberText
        {
            get
            {
                return lineNumberText;
            }

            set
            {
                // Setting the text does not redraw; the new text appears only at the next Render,
                // which a LineNumberWidth change triggers.
                lineNumberText = value;
            }
        }

        public int Index
        {
            get;
            private set;
        }

        public double LineNumberWidth
        {
            get { return this.lineNumberWidth; }
            set
            {
                // Unchanged widths skip the redraw, which matters because LineNumbersLayer sets
                // this on every arrange.
                if (this.lineNumberWidth == value)
                    return;
                this.lineNumberWidth = value;
                Render();
            }
        }

        public static double MeasureLineNumberText(string text, TextEditor editor)
        {
            return CreateLineNumberFormattedText(text, editor).WidthIncludingTrailingWhitespace;
        }

        public static char GetWidestDigitForLineNumbersFont(TextEditor editor)
        {
            Typeface typeface = GetEditorTypeface(editor);
            // Font size and DPI are not part of the key, so the digit found for the first size is
            // reused for the same typeface at other sizes.
            if (!widestDigits.TryGetValue(typeface, out char digit))
            {
                double maxWidth = double.MinValue;
                string? maxDigit = null;

                for (int i = 0; i <= 9; i++)
                {
                    string digitString = i.ToString();
                    double width = CreateLineNumberFormattedText(digitString, editor).WidthIncludingTrailingWhitespace;
                    // Strict comparison keeps the lowest digit among ties, so in a font with
                    // equal-width digits '0' is chosen.
                    if (width > maxWidth)
                    {
                        maxWidth = width;
                        maxDigit = digitString;
                    }
                }

                // Ten digits are always measured and any width exceeds MinValue, so maxDigit is
                // set here.
                digit = maxDigit![0];

                widestDigits.Add(typeface, digit);
            }

            return digit;
        }

        private static FormattedText CreateLineNumberFormattedText(string text, TextEditor editor)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, GetEditorTypeface(editor), editor.FontSize, editor.LineNumbersBrush, VisualTreeHelper.GetDpi(editor).PixelsPerDip);
        }

        private static Typeface GetEditorTypeface(TextEditor editor)
        {
            return new Typeface(editor.FontFamily, editor.FontStyle, editor.FontWeight, editor.FontStretch);
        }

        private double GetLineNumberWidth()
        {
            var editor = this.textEditorView.Editor;

            int maxLineNumber = editor.Lines.Count;
            maxLineNumber = Math.Max(maxLineNumber, 10);
            // Measures with '9' characters rather than the widest digit used by LineNumbersLayer.
            return MeasureLineNumberText(new string('9', maxLineNumber.ToString().Length), editor);
        }

        private double GetLineNumbersWidth()
        {
            var editor = this.textEditorView.Editor;

            if (!editor.LineNumbersVisible)
            {
                return 0;
            }

            // The right margin is used unclamped here, unlike the layer's own width calculation.
            return editor.LineNumbersLeftMargin + GetLineNumberWidth() + editor.LineNumbersRightMargin;
        }

        private void Render()
        {
            var dc = RenderOpen();

            try
            {
                // Null or whitespace text leaves the visual empty, because RenderOpen replaces any
                // previous drawing.
                if (!string.IsNullOrWhiteSpace(lineNumberText))
                {
                    FormattedText formattedText = CreateLineNumberFormattedText(lineNumberText, editor);

                    // Before the layer assigns a width (still 0), the text is drawn unconstrained
                    // and left aligned.
                    if (LineNumberWidth > 0)
                    {
                        formattedText.TextAlignment = this.editor.LineNumbersHorizontalAlignment;
                        formattedText.MaxTextWidth = LineNumberWidth;
                    }

                    var width = GetLineNumbersWidth();
                    // The read-only colour applies when the editor or this line is read-only and
                    // that colour is not the empty colour; otherwise the normal gutter brush is
                    // used.
                    var brushColor = ((editor.ReadOnly || readOnly) && !EditConsts.IsEmptyColor(editor.ReadonlyBackColor)) ?
                        new SolidColorBrush(editor.ReadonlyBackColor) : editor.LineNumbersBackBrush;

                    if (!editor.LinesOnGutter)
                        dc.DrawRectangle(brushColor, null, new Rect(0, 0, width, editor.LineHeight));
                    // Centres the text in the line, e.g. LineHeight 20 and text height 14 give y =
                    // 3.
                    dc.DrawText(formattedText, new Point(editor.LineNumbersLeftMargin, (editor.LineHeight - formattedText.Height) / 2));
                }
            }
            finally
            {
                dc.Close();
            }
        }

        /// <summary>
        /// Static, so one cache is shared by every item and every editor in the process.
        /// </summary>
        private static Dictionary<Typeface, char> widestDigits = new();
    }
}
