/*
 * Hosts an interactive canvas for a rendered PDF page: the user draws one table rectangle on the
 * image, then moves or resizes it and adds column and row separators, either with the mouse,
 * keyboard shortcuts or a context menu. Graphics state such as start and end points, separator
 * dictionaries and handle shapes lives in a PdfTableRectangleWrapper created in the constructor,
 * while this control holds the mode flags and mouse tracking shared by all handlers. A left press
 * chooses draw or hit-test mode, mouse moves update the rectangle or a separator while the button
 * is held, and a left release commits the end point and asks the parent dialog to refresh its
 * preview. SetParentDialogues must run before user input, since it places the wrapper graphics on
 * the canvas and handlers report errors through MainWin and refresh through ParDialog. Geometry is
 * stored in image pixels and converted to fractions of the image size when saved to or loaded from
 * a VisualTableCoordsContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using DevExpress.Xpf.Core;

using Framework.GUI.Dialogs;
using Framework.GUI.ContextMenu;

using GUIToolbox.Helper.OCR;

using ApplicationLogic.Helper;
using Application = ApplicationLogic.Application;

using auditAnalyzer;

namespace Framework.GUI.Controls
{
    public partial class PdfCanvasControl : UserControl
    {
        #region Public
        /// <summary>
        /// Main window used to show yes/no questions and exceptions; set only through
        /// SetParentDialogues.
        /// </summary>
        public MainWindow MainWin { get; private set; }
        /// <summary>
        /// Owning import dialog: supplies the grayscale option and table mode radio button, and is
        /// told to refresh its preview after graphics change.
        /// </summary>
        public ImportTableFromPDFDialog ParDialog { get; private set; }
        #endregion Public

        #region Private
        // Use a single source of truth for update timing.
        private long lastMoveResizeDrawTicks = -1;

        // Accumulated mouse movement since the last left click.
        private double _absMousDeltaX = double.NaN;
        /// <summary>
        /// Sums of absolute mouse movement per axis since the last left press; NaN means no
        /// movement has been accumulated yet, which MouseClickMoved treats as not moved.
        /// </summary>
        private double _absMousDeltaY = double.NaN;
        /// <summary>
        /// Previous mouse position seen while the left button was held; NaN until the first
        /// position after a press, so the first move only seeds it.
        /// </summary>
        private double _lastMousPosX = double.NaN;
        private double _lastMousPosY = double.NaN;

        // Absolute mouse position inside working area.
        private double MousePosAreaX = double.NaN;
        /// <summary>
        /// Set to the clamped mouse position while the mouse is inside the table rectangle and to
        /// NaN otherwise; pdfCanvas_KeyUp uses a non-NaN pair to choose between inside-area and
        /// outside-area shortcut handling.
        /// </summary>
        private double MousePosAreaY = double.NaN;

        // TableRectangleWrapper
        private PdfTableRectangleWrapper tabRectWrp = null;

        // Flags
        public string TagHandleResize = string.Empty;
        /// <summary>
        /// Whether the coordinate info border is shown; toggled by Ctrl+F1 and honoured again each
        /// time the mouse enters the canvas.
        /// </summary>
        private bool flagShowCoords = false;
        /// <summary>
        /// Mode flags: at most one of draw, resize or move is set by the press handlers, and the
        /// release handler clears all three after committing the rectangle.
        /// </summary>
        public bool FlagDrawRect = false;
        public bool FlagResizeRect = false;
        public bool FlagMoveRect = false;
        /// <summary>
        /// Updated on every mouse move from the rectangle bounds; the right-click handler uses it
        /// to choose which context menu to build.
        /// </summary>
        public bool FlagInsideTableArea = false;                   // Mouse is positioned inside working area
        public bool FlagSepHandleMove = false;                      // Mouse is positioned inside a separator
        public bool FlagSepHandle = false;

        // Image parameters: offset, width, height...
        private double ImgWidth = 0;
        /// <summary>
        /// Size of the current image in canvas units; zero until SetNewPdfImage has an image, and
        /// used as the clamp range for mouse positions and rectangle points.
        /// </summary>
        private double ImgHeight = 0;
        /// <summary>
        /// DPI of the previously shown image; zero means no image has been shown yet, so no
        /// conversion of existing graphics is attempted.
        /// </summary>
        private int LastDPIval = 0;

        // PDF information test panel content.
        public string PdfInfoContent = string.Empty;
        #endregion Private

        #region Public
        /// <summary>
        /// Next free Z-index above the fixed graphics; SetGfxZIndex sets it to the number of
        /// elements it ordered.
        /// </summary>
        public int NextZIndex = 0;
        #endregion Public

        /// <summary>
        /// The wrapper is created with a reference to this control, and its shapes are added to the
        /// canvas later in SetupControl, not here.
        /// </summary>
        public PdfCanvasControl()
        {
            InitializeComponent();

            // TableRectangleWrapper initialization.
            tabRectWrp = new(this);
        }

        /// <summary>
        /// Marker containers are passed to the wrapper, which keeps them; this control does not
        /// store them itself.
        /// </summary>
        public void AddOcrConfidenceMarker(OCRConfMarkerContainer markerData)
        {
            tabRectWrp.AddOcrConfidenceMarker(markerData);
        }

        public void AddOcrWordMarker(OCRMarkerContainer markerData)
        {
            tabRectWrp.AddOcrWordMarker(markerData);
        }

        /// <summary>
        /// Each marker kind is first reset and then refreshed, so the canvas drops the removed
        /// markers instead of only forgetting them in the wrapper.
        /// </summary>
        public void ClearOcrMarkers()
        {
            tabRectWrp.ResetOcrWordMarkers();
            tabRectWrp.RefreshOcrWordMarkers();

            tabRectWrp.ResetOcrConfidenceMarkers();
            tabRectWrp.RefreshOcrConfidenceMarkers();
        }

        public void RefreshOcrMarkers()
        {
            tabRectWrp.RefreshOcrWordMarkers();
            tabRectWrp.RefreshOcrConfidenceMarkers();
        }

        /// <summary>
        /// Stores the two owners and then runs SetupControl, which adds the wrapper graphics to the
        /// canvas; calling it more than once would add the same elements again.
        /// </summary>
        public void SetParentDialogues(MainWindow mainWin, ImportTableFromPDFDialog parDia)
        {
            this.MainWin = mainWin;
            ParDialog = parDia;

            // Sets up controls default values.
            SetupControl();
        }
        /// <summary>
        /// Flips the flag and applies it at once; after this, MouseEnter shows the border again
        /// only while the flag is on.
        /// </summary>
        public void ToggleFlagShowCoords()
        {
            flagShowCoords = !flagShowCoords;
            if (flagShowCoords == true)
            {
                brdCoords.Visibility = Visibility.Visible;
            }
            else
            {
                brdCoords.Visibility = Visibility.Collapsed;
            }
        }

        #region Public Properties
        public Canvas MainCanvas
        {
            get { return pdfCanvas; }
        }
        public ImageBrush PDFImage
        {
            get { return pdfImage; }
        }
        public TextBlock TextBlockHelp
        {
            get { return txtBlockHelp; }
        }

        public Line LineMouseCoordX
        {
            get { return lineMouseCoordX; }
        }

        public Line LineMouseCoordY
        {
            get { return lineMouseCoordY; }
        }

        public Rectangle RectTableArea
        {
            get { return tabRectWrp.RectTableArea; }
        }

        /// <summary>
        /// True once the pointer has moved by more than zero on either axis since the last
        /// ResetMouseClickMoved; with only one position recorded both sums are still NaN, so it
        /// stays false.
        /// </summary>
        public bool MouseClickMoved
            => (!double.IsNaN(_absMousDeltaX) && _absMousDeltaX > 0.0)
            || (!double.IsNaN(_absMousDeltaY) && _absMousDeltaY > 0.0);
        /// <summary>
        /// Called on each left press so that movement is measured per click; clearing the last
        /// position makes the next update only seed a new start point.
        /// </summary>
        public void ResetMouseClickMoved()
        {
            _absMousDeltaX = double.NaN;
            _absMousDeltaY = double.NaN;
            _lastMousPosX = double.NaN;
            _lastMousPosY = double.NaN;
        }
        /// <summary>
        /// Adds the absolute step on each axis to the running sums. Example: positions (10,10) then
        /// (13,14) then (13,12) give sums X = 3 and Y = 4 + 2 = 6, so MouseClickMoved becomes true.
        /// </summary>
        public void UpdateMouseClickMoved(double pX, double pY)
        {
            // Ignore invalid mouse coordinates.
            if (double.IsNaN(pX) || double.IsNaN(pY))
            {
                return;
            }

            // Accumulate movement only after a previous position exists.
            if (!double.IsNaN(_lastMousPosX) && !double.IsNaN(_lastMousPosY))
            {
                double deltaX = Math.Abs(pX - _lastMousPosX);
                double deltaY = Math.Abs(pY - _lastMousPosY);

                // Initialize a summation variable only when movement is detected.
                if (double.IsNaN(_absMousDeltaX))
                {
                    _absMousDeltaX = 0.0;
                }

                // Initialize a summation variable only when movement is detected.
                if (double.IsNaN(_absMousDeltaY))
                {
                    _absMousDeltaY = 0.0;
                }

                _absMousDeltaX += deltaX;
                _absMousDeltaY += deltaY;
            }

            // Store the last known mouse position.
            _lastMousPosX = pX; 
            _lastMousPosY = pY;
        }

        /// <summary>
        /// Column separators keyed by their position as a fraction of the rectangle width, sorted
        /// ascending; each value holds that separator's shapes on the canvas.
        /// </summary>
        public SortedDictionary<double, Shape[]> ColSepLines
        {
            get { return tabRectWrp.ColSepLines; }
        }

        /// <summary>
        /// Row separators keyed by their position as a fraction of the rectangle height, sorted
        /// ascending, with the shapes of each separator as the value.
        /// </summary>
        public SortedDictionary<double, Shape[]> RowSepLines
        {
            get { return tabRectWrp.RowSepLines; }
        }
        #endregion Public

        #region SetupControl
        /// <summary>
        /// Runs once from SetParentDialogues; the order matters because SetGfxZIndex can only order
        /// elements that are already children of the canvas.
        /// </summary>
        private void SetupControl()
        {
            // Set values to this instance.
            LineMouseCoordX.Tag = "lineMouseX";
            // Tags let other code tell the two crosshair lines apart from separator shapes on the
            // same canvas.
            LineMouseCoordY.Tag = "lineMouseY";

            // Color these drawings the same as the region containing separator coords.
            tabRectWrp.LinePreviewCol.Fill = tabRectWrp.BrushColSep;
            tabRectWrp.LinePreviewCol.Stroke = tabRectWrp.BrushColSep;
            tabRectWrp.LinePreviewRow.Fill = tabRectWrp.BrushRowSep;
            tabRectWrp.LinePreviewRow.Stroke = tabRectWrp.BrushRowSep;

            txtBlockHelp.Text = Application.LanguageHandler.AllText.Labels.T_PDFImport_StartupHelp;

            // Add the table area graphics to the canvas.
            foreach (UIElement item in tabRectWrp.Children)
            {
                pdfCanvas.Children.Add(item);
            }
            pdfCanvas.UpdateLayout();

            // Move some items to bottom.
            SetGfxZIndex();
        }

        /// <summary>
        /// Ticks of the last rectangle draw, move or resize, or of the last LoadGfx; -1 after
        /// ClearGfx means the graphics have not been changed since they were cleared.
        /// </summary>
        public long LastRectangleModTicks => lastMoveResizeDrawTicks;
        #endregion SetupControl
        #region ConvertGfxFromToDPI
        /// <summary>
        /// Scales the rectangle corners from one DPI to another, because rendering the page at a
        /// new DPI changes image pixel size proportionally; for example a corner at (100,50) moving
        /// from 72 to 144 DPI becomes (200,100).
        /// </summary>
        public void ConvertGfxFromToDPI(int fromDPI, int toDPI)
        {
            // Nothing to do for equal values, and a zero DPI would divide by zero, so both cases
            // return with the graphics untouched.
            if (fromDPI == toDPI)
            {
                return;
            }

            if (fromDPI == 0 || toDPI == 0)
            {
                return;
            }

            // The Rect built from two points is normalized, so a positive width and height means a
            // real rectangle regardless of which corner the user started from.
            Rect perim = new(tabRectWrp.DrawRectStart, tabRectWrp.DrawRectEnd);
            if (perim.Width > 0 && perim.Height > 0)
            {
                // DrawRectStart and DrawRectEnd are assigned member by member, which the compiler
                // only allows because they are Point fields of the wrapper rather than properties;
                // the wrapper's stored points change in place.
                tabRectWrp.DrawRectStart.X = (tabRectWrp.DrawRectStart.X / fromDPI) * toDPI;
                tabRectWrp.DrawRectStart.Y = (tabRectWrp.DrawRectStart.Y / fromDPI) * toDPI;
                tabRectWrp.DrawRectEnd.X = (tabRectWrp.DrawRectEnd.X / fromDPI) * toDPI;
                tabRectWrp.DrawRectEnd.Y = (tabRectWrp.DrawRectEnd.Y / fromDPI) * toDPI;

                // The rectangle is refreshed twice with a layout pass in between, first with false
                // and then with true, the same sequence SetNewPdfImage uses after cropping.
                tabRectWrp.RefreshRectangle(tabRectWrp.DrawRectEnd.X, tabRectWrp.DrawRectEnd.Y, new(tabRectWrp.DrawRectStart, tabRectWrp.DrawRectEnd), false);
                tabRectWrp.RectTableArea.UpdateLayout();
                tabRectWrp.RefreshRectangle(tabRectWrp.DrawRectEnd.X, tabRectWrp.DrawRectEnd.Y, new(tabRectWrp.DrawRectStart, tabRectWrp.DrawRectEnd), true);
            }
            else
            {
                // Clear data with new dpi.
                ClearGfx();
            }
        }
        #endregion ConvertGfxFromToDPI

        #region DiscardAllSepHandles
        /// <summary>
        /// Removes all column separators, all row separators, or both, after a yes/no confirmation;
        /// mode is trimmed and lowercased, and any value other than "cols", "rows" or "cols_rows"
        /// does nothing.
        /// </summary>
        private void DiscardAllSepHandles(string mode)
        {
            if (string.IsNullOrWhiteSpace(mode))
            {
                return;
            }
            try
            {
                mode = mode.Trim().ToLower();
                bool flagRefresh = false;

                switch (mode)
                {
                    case "cols":
                        // Each separator's shapes are handed to the wrapper for disposal before
                        // the dictionary is replaced, and the running ID is reset so new
                        // separators number from zero again.
                        if (MainWin.DisplayYesNoMessage(Application.LanguageHandler.AllText.Messages.Questions.T_PDFImportDiscardColSep, ParDialog))
                        {
                            foreach (Shape[] shps in tabRectWrp.ColSepLines.Values)
                            {
                                tabRectWrp.DiscardSepHandles(shps);
                            }
                            tabRectWrp.ColSepLines.Clear();
                            tabRectWrp.ColSepLines = new();
                            tabRectWrp.NextColSepID = 0;
                            flagRefresh = true;
                        }
                        break;
                    case "rows":
                        if (MainWin.DisplayYesNoMessage(Application.LanguageHandler.AllText.Messages.Questions.T_PDFImportDiscardRowSep, ParDialog))
                        {
                            foreach (Shape[] shps in tabRectWrp.RowSepLines.Values)
                            {
                                tabRectWrp.DiscardSepHandles(shps);
                            }
                            tabRectWrp.RowSepLines.Clear();
                            tabRectWrp.RowSepLines = new();
                            tabRectWrp.NextRowSepID = 0;
                            flagRefresh = true;
                        }
                        break;
                    case "cols_rows":
                        if (MainWin.DisplayYesNoMessage(Application.LanguageHandler.AllText.Messages.Questions.T_PDFImportDiscardRowColSep, ParDialog))
                        {
                            foreach (Shape[] shps in tabRectWrp.ColSepLines.Values)
                            {
                                tabRectWrp.DiscardSepHandles(shps);
                            }
                            tabRectWrp.ColSepLines.Clear();
                            tabRectWrp.ColSepLines = new();
                            tabRectWrp.NextColSepID = 0;
                            foreach (Shape[] shps in tabRectWrp.RowSepLines.Values)
                            {
                                tabRectWrp.DiscardSepHandles(shps);
                            }
                            tabRectWrp.RowSepLines.Clear();
                            tabRectWrp.RowSepLines = new();
                            tabRectWrp.NextRowSepID = 0;
                            flagRefresh = true;
                        }
                        break;
                    default:
                        break;
                }

                // The preview is refreshed only when the user confirmed and something was
                // discarded; a declined question leaves the dialog untouched.
                if (flagRefresh)
                {
                    ParDialog.Do_RefreshPreview();
                }

            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }
        #endregion DiscardAllSepHandles

        #region SetGfxZIndex
        /// <summary>
        /// Assigns Z-indexes by list position, so later entries draw above earlier ones: the frame
        /// and help text at the bottom, then crosshair lines, extension handles, the rectangle,
        /// preview lines and finally the area handles on top. The 24 listed elements get indexes 0
        /// to 23 and NextZIndex becomes 24.
        /// </summary>
        private void SetGfxZIndex()
        {
            List<UIElement> uiElemsG = new();
            /// G | Graphics elements. /////////////////////////////
            // Area description texts.
            uiElemsG.Add(brdCanvasFrame);
            uiElemsG.Add(txtBlockHelp);

            // Position helper lines.
            uiElemsG.Add(LineMouseCoordX);
            uiElemsG.Add(LineMouseCoordY);

            // Handles.
            uiElemsG.Add(tabRectWrp.HandleExtendTopLeftX);
            uiElemsG.Add(tabRectWrp.HandleExtendTopLeftY);
            uiElemsG.Add(tabRectWrp.HandleExtendBottomLeftX);
            uiElemsG.Add(tabRectWrp.HandleExtendBottomLeftY);
            uiElemsG.Add(tabRectWrp.HandleExtendTopRightX);
            uiElemsG.Add(tabRectWrp.HandleExtendTopRightY);
            uiElemsG.Add(tabRectWrp.HandleExtendBottomRightX);
            uiElemsG.Add(tabRectWrp.HandleExtendBottomRightY);
            uiElemsG.Add(tabRectWrp.RectTableAreaBorder);
            uiElemsG.Add(tabRectWrp.RectTableArea);
            uiElemsG.Add(tabRectWrp.LinePreviewRow);
            uiElemsG.Add(tabRectWrp.LinePreviewCol);
            uiElemsG.Add(tabRectWrp.HandleAreaTopCenter);
            uiElemsG.Add(tabRectWrp.HandleAreaBottomCenter);
            uiElemsG.Add(tabRectWrp.HandleAreaLeftCenter);
            uiElemsG.Add(tabRectWrp.HandleAreaRightCenter);
            uiElemsG.Add(tabRectWrp.HandleAreaTopLeft);
            uiElemsG.Add(tabRectWrp.HandleAreaTopRight);
            uiElemsG.Add(tabRectWrp.HandleAreaBottomLeft);
            uiElemsG.Add(tabRectWrp.HandleAreaBottomRight);

            for (int i = 0; i < uiElemsG.Count; i++)
            {
                UIElement uiE = uiElemsG[i];
                // Panel.SetZIndex only affects siblings in the same panel, which holds here
                // because SetupControl added the wrapper elements to pdfCanvas.
                Panel.SetZIndex(uiE, i);
            }
            NextZIndex = uiElemsG.Count;

            // Clear list.
            uiElemsG.Clear();
            uiElemsG = null;

            // Make this the top most element.
            Panel.SetZIndex(brdCoords, 999999);
        }
        #endregion SetGfxZIndex

        /// <summary>
        /// Clamps both points into the image, [0, ImgWidth] horizontally and [0, ImgHeight]
        /// vertically. Example with a 800 x 600 image: start (-20,50) becomes (0,50) and end
        /// (850,700) becomes (800,600). The points are passed by reference, so wrapper fields are
        /// changed directly.
        /// </summary>
        private void CropRectToImageBounds(ref Point pStart, ref Point pEnd)
        {
            // Clip rect to drawing surface.
            #region Clip X Values
            // StartPoint X.
            if (pStart.X < 0)
            {
                pStart.X = 0;
            }
            else if (pStart.X > ImgWidth)
            {
                pStart.X = ImgWidth;
            }

            // EndPoint X.
            if (pEnd.X < 0)
            {
                pEnd.X = 0;
            }
            else if (pEnd.X > ImgWidth)
            {
                pEnd.X = ImgWidth;
            }
            #endregion Clip X Values

            #region Clip Y Values
            // StartPoint Y.
            if (pStart.Y < 0)
            {
                pStart.Y = 0;
            }
            else if (pStart.Y > ImgHeight)
            {
                pStart.Y = ImgHeight;
            }

            // EndPoint Y.
            if (pEnd.Y < 0)
            {
                pEnd.Y = 0;
            }
            else if (pEnd.Y > ImgHeight)
            {
                pEnd.Y = ImgHeight;
            }
            #endregion Clip Y Values
        }

        /// <summary>
        /// Checks if writing out of imagebounds is about to happen and generates an offset to move back inside.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        public void CheckRectOutsideImage(ref double[] offset, Point pStart, Point pEnd)
        {
            // X values.
            if (pStart.X < 0)
            {
                offset[0] = -pStart.X;
            }
            else if (pStart.X > ImgWidth)
            {
                offset[0] = -(pStart.X - ImgWidth);
            }
            if (pEnd.X < 0)
            {
                offset[2] = -pEnd.X;
            }
            else if (pEnd.X > ImgWidth)
            {
                offset[2] = -(pEnd.X - ImgWidth);
            }
            // Y values.
            if (pStart.Y < 0)
            {
                offset[1] = -pStart.Y;
            }
            else if (pStart.Y > ImgHeight)
            {
                offset[1] = -(pStart.Y - ImgHeight);
            }
            if (pEnd.Y < 0)
            {
                offset[3] = -pEnd.Y;
            }
            else if (pEnd.Y > ImgHeight)
            {
                offset[3] = -(pEnd.Y - ImgHeight);
            }
        }

        #region SetupControl
        /// <summary>
        /// Shows a newly rendered page; the bitmap is converted to Gray32Float first when the
        /// dialog asks for grayscale. With flagClear set all graphics are dropped, otherwise the
        /// existing rectangle is rescaled from the last DPI and cropped to the new image.
        /// </summary>
        public void SetNewPdfImage(BitmapImage bmp, bool flagClear, int dpi)
        {
            // Generate new image.
            if (ParDialog.IsGrayScaleChecked == true)
            {
                FormatConvertedBitmap grayFormat = new();
                grayFormat.BeginInit();
                grayFormat.Source = bmp;
                grayFormat.DestinationFormat = PixelFormats.Gray32Float;
                grayFormat.EndInit();
                PDFImage.ImageSource = grayFormat;
            }
            else
            {
                PDFImage.ImageSource = bmp;
            }

            if (flagClear == true)
            {
                ClearGfx();
            }
            // Sizes are first zeroed so that an empty image source leaves the canvas and this
            // control at zero size.
            pdfCanvas.Width = 0;
            pdfCanvas.Height = 0;
            ImgWidth = pdfCanvas.Width;
            ImgHeight = pdfCanvas.Height;
            Height = ImgHeight;
            Width = ImgWidth;
            // Setup layout.
            if (PDFImage.ImageSource != null)
            {
                brdTxtBlockHelp.Visibility = Visibility.Collapsed;

                pdfCanvas.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                pdfCanvas.VerticalAlignment = VerticalAlignment.Top;

                HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                VerticalAlignment = VerticalAlignment.Top;

                // The canvas is laid out with its new top-left alignment before being sized to the
                // image, so the frame and graphics line up with image pixel coordinates starting
                // at the top-left corner.
                pdfCanvas.UpdateLayout();

                pdfCanvas.Width = PDFImage.ImageSource.Width;
                pdfCanvas.Height = PDFImage.ImageSource.Height;
                ImgWidth = pdfCanvas.Width;
                ImgHeight = pdfCanvas.Height;

                // Add space around border.
                brdCanvasFrame.Visibility = Visibility.Visible;
                // The frame covers exactly the image area and sits at the canvas origin.
                brdCanvasFrame.Width = pdfCanvas.Width;
                brdCanvasFrame.Height = pdfCanvas.Height;
                Canvas.SetLeft(brdCanvasFrame, 0);
                Canvas.SetTop(brdCanvasFrame, 0);

                // Conversion needs a previous DPI; on the first image LastDPIval is still zero,
                // and when graphics were just cleared there is nothing to convert. Example: going
                // from 150 to 300 DPI doubles the rectangle corners before they are cropped to the
                // new image.
                if (!flagClear && LastDPIval != 0)
                {
                    ConvertGfxFromToDPI(LastDPIval, dpi);
                }
                // Stored only when an image is present, so a null image does not overwrite the DPI
                // of the last real page.
                LastDPIval = dpi;

                if (!flagClear)
                {
                    // Cropping runs after DPI conversion, so a rectangle scaled past the new image
                    // edges is pulled back inside before it is redrawn.
                    CropRectToImageBounds(ref tabRectWrp.DrawRectStart, ref tabRectWrp.DrawRectEnd);
                    tabRectWrp.RefreshRectangle(tabRectWrp.DrawRectEnd.X, tabRectWrp.DrawRectEnd.Y, new(tabRectWrp.DrawRectStart, tabRectWrp.DrawRectEnd), false);
                    tabRectWrp.RectTableArea.UpdateLayout();
                    tabRectWrp.RefreshRectangle(tabRectWrp.DrawRectEnd.X, tabRectWrp.DrawRectEnd.Y, new(tabRectWrp.DrawRectStart, tabRectWrp.DrawRectEnd), true);
                }

                Height = ImgHeight;
                Width = ImgWidth;
            }

            // The preview refresh runs after this control's size and layout are final, for both
            // the empty and the loaded case.
            UpdateLayout();
            ParDialog.Do_RefreshPreview();
        }

        /// <summary>
        /// Resets every drawing mode, point, size and handle visibility, discards all separators
        /// and restores the base Z-order, then refreshes the preview. Passing false keeps the
        /// crosshair lines visible, which the release handler uses when a click produced no
        /// rectangle.
        /// </summary>
        public void ClearGfx(bool flagDelMousePosHandles = true)
        {
            FlagDrawRect = false;
            FlagMoveRect = false;
            FlagResizeRect = false;
            FlagSepHandleMove = false;

            // -1 marks the graphics as unchanged since this clear, as seen through
            // LastRectangleModTicks.
            lastMoveResizeDrawTicks = -1;

            TagHandleResize = string.Empty;
            tabRectWrp.DrawRectStart = new Point(0, 0);
            tabRectWrp.DrawRectEnd = new Point(0, 0);
            tabRectWrp.MoveRectStart = new Point(0, 0);
            tabRectWrp.MoveSepStart = new Point(0, 0);
            tabRectWrp.RectTableArea.Width = 0;
            tabRectWrp.RectTableArea.Height = 0;
            tabRectWrp.RectTableAreaBorder.Width = 0;
            tabRectWrp.RectTableAreaBorder.Height = 0;

            tabRectWrp.RectTableArea.Visibility = Visibility.Collapsed;
            tabRectWrp.RectTableAreaBorder.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleAreaTopLeft.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleAreaTopRight.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleAreaBottomLeft.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleAreaBottomRight.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleAreaTopCenter.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleAreaBottomCenter.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleAreaLeftCenter.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleAreaRightCenter.Visibility = Visibility.Collapsed;

            tabRectWrp.HandleExtendTopLeftX.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleExtendTopLeftY.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleExtendTopRightX.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleExtendTopRightY.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleExtendBottomLeftX.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleExtendBottomLeftY.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleExtendBottomRightX.Visibility = Visibility.Collapsed;
            tabRectWrp.HandleExtendBottomRightY.Visibility = Visibility.Collapsed;

            if (flagDelMousePosHandles)
            {
                LineMouseCoordX.Visibility = Visibility.Collapsed;
                LineMouseCoordY.Visibility = Visibility.Collapsed;
            }

            tabRectWrp.LinePreviewCol.Visibility = Visibility.Collapsed;
            tabRectWrp.LinePreviewRow.Visibility = Visibility.Collapsed;
            // Active separator references are dropped before their shapes are discarded, so no
            // later move can target a removed separator.
            tabRectWrp.ActiveColSepHandleShapes = null;
            tabRectWrp.ActiveRowSepHandleShapes = null;
            // Column separators
            foreach (Shape[] vals in tabRectWrp.ColSepLines.Values)
            {
                tabRectWrp.DiscardSepHandles(vals);
            }
            tabRectWrp.ColSepLines.Clear();
            tabRectWrp.ColSepLines = new();
            // Row separators
            foreach (Shape[] vals in tabRectWrp.RowSepLines.Values)
            {
                tabRectWrp.DiscardSepHandles(vals);
            }
            tabRectWrp.RowSepLines.Clear();
            tabRectWrp.RowSepLines = new();

            // Reset Sep Running IDs
            tabRectWrp.NextColSepID = 0;
            tabRectWrp.NextRowSepID = 0;

            // Reset next ZIndex.
            NextZIndex = 0;
            SetGfxZIndex();

            ParDialog.Do_RefreshPreview();
        }

        /// <summary>
        /// Rebuilds the rectangle and separators from stored fractions of the image size. Nothing
        /// happens for a null container, zero container size or missing or zero-size image, and the
        /// existing graphics stay as they are in that case.
        /// </summary>
        public void LoadGfx(VisualTableCoordsContainer tblCont)
        {
            if (tblCont == null ||
                tblCont.Width == 0 || tblCont.Height == 0 ||
                PDFImage.ImageSource == null ||
                PDFImage.ImageSource.Width == 0 || PDFImage.ImageSource.Height == 0)
            {
                return;
            }

            double absWidth = tblCont.GetAbsoluteRectWidth(PDFImage.ImageSource.Width);
            double absHeight = tblCont.GetAbsoluteRectHeight(PDFImage.ImageSource.Height);

            // Clear all visuals first.
            ClearGfx();

            // Drawing mode while the rectangle is restored.
            FlagDrawRect = true;
            tabRectWrp.RectTableArea.Visibility = Visibility.Visible;
            tabRectWrp.RectTableAreaBorder.Visibility = Visibility.Visible;
            // Fractions are turned into image pixels. Example: on a 1000 x 800 image, top-left
            // (0.1, 0.2) gives (100,160) and bottom-right (0.6, 0.7) gives (600,560).
            tabRectWrp.DrawRectStart = new(PDFImage.ImageSource.Width * tblCont.RectTopLeftXY[0], PDFImage.ImageSource.Height * tblCont.RectTopLeftXY[1]);
            tabRectWrp.DrawRectEnd = new(PDFImage.ImageSource.Width * tblCont.RectBottomRightXY[0], PDFImage.ImageSource.Height * tblCont.RectBottomRightXY[1]);
            // The drawing flag is set only around this first refresh; separators below are added
            // with it cleared.
            tabRectWrp.RefreshRectangle(tabRectWrp.DrawRectEnd.X, tabRectWrp.DrawRectEnd.Y, tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas), true);
            tabRectWrp.RectTableArea.UpdateLayout();

            // Separators are placed from the laid-out rectangle bounds, which is why the layout
            // pass is forced just before reading them.
            Rect rectCrd = tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas);

            // Leave drawing mode before adding the separators.
            FlagDrawRect = false;

            // Add column separators.
            foreach (double posXrel in tblCont.ColSepValuesRelative)
            {
                // Column separators sit at their fraction of the width and at the vertical middle
                // of the rectangle; row separators below use the horizontal middle. Passing false
                // to the wrapper defers preview refreshing to the single call at the end.
                double posXAbs = rectCrd.Left + absWidth * posXrel;
                double posYAbs = rectCrd.Top + absHeight * 0.5;
                tabRectWrp.Add_ColumnSeparator(posXAbs, posYAbs, false);
            }
            // Add row separators.
            foreach (double posYrel in tblCont.RowSepValuesRelative)
            {
                double posXAbs = rectCrd.Left + absWidth * 0.5;
                double posYAbs = rectCrd.Top + absHeight * posYrel;
                tabRectWrp.Add_RowSeparator(posXAbs, posYAbs, false);
            }

            // Set last draw time.
            lastMoveResizeDrawTicks = DateTime.Now.Ticks;

            tabRectWrp.RefreshRectangle(tabRectWrp.DrawRectEnd.X, tabRectWrp.DrawRectEnd.Y, rectCrd, true);

            ParDialog.Do_RefreshPreview();
        }

        /// <summary>
        /// Shared by the context menu and the Ctrl+Delete shortcut; declining the question leaves
        /// all graphics unchanged.
        /// </summary>
        private void Do_ContextMenuClearGfx()
        {
            // Ask for user confirmation.
            if (!MainWin.DisplayYesNoMessage(Application.LanguageHandler.AllText.Messages.Questions.T_PDFImportClearGfx, ParDialog))
            {
                return;
            }

            // Clear all visuals first.
            ClearGfx();
        }

        /// <summary>
        /// Returns the absolute Y positions of the row separators that lie inside the given area.
        /// </summary>
        /// <param name="currRectArea"></param>
        /// <returns></returns>
        public List<double> GetRowSepYPosValues(Rect currRectArea)
        {
            List<double> rowSepPosValues = new();
            if (tabRectWrp.RowSepLines.Count > 0 && currRectArea.Width > 0 && currRectArea.Height > 0)
            {
                foreach (double posRel in RowSepLines.Keys)
                {
                    double posAbs = currRectArea.Top + posRel * currRectArea.Height;
                    if (posAbs >= currRectArea.Top && posAbs <= currRectArea.Bottom)
                    {
                        rowSepPosValues.Add(posAbs);
                    }
                }
            }

            return rowSepPosValues;
        }

        /// <summary>
        /// Returns the absolute X positions of the column separators that lie inside the given area.
        /// </summary>
        /// <param name="currRectArea"></param>
        /// <returns></returns>
        public List<double> GetColSepXPosValues(Rect currRectArea)
        {
            List<double> colSepPosValues = new();
            if (tabRectWrp.ColSepLines.Count > 0 && currRectArea.Width > 0 && currRectArea.Height > 0)
            {
                foreach (double posRel in ColSepLines.Keys)
                {
                    double posABS = currRectArea.Left + posRel * currRectArea.Width;
                    if (posABS >= currRectArea.Left && posABS <= currRectArea.Right)
                    {
                        colSepPosValues.Add(posABS);
                    }
                }
            }

            return colSepPosValues;
        }

        /// <summary>
        /// Converts the current rectangle into fractions of the image size and copies the separator
        /// keys, which are already fractions. Example on 1000 x 800: bounds (100,160)-(600,560)
        /// become (0.1,0.2)-(0.6,0.7). Returns null when there is no image or the rectangle has no
        /// area.
        /// </summary>
        public VisualTableCoordsContainer GetVisTableContainer()
        {
            if (PDFImage.ImageSource == null || PDFImage.ImageSource.Width == 0 || PDFImage.ImageSource.Height == 0)
            {
                return null;
            }

            Rect currRectArea = tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas);
            if (currRectArea.Width > 0 && currRectArea.Height > 0)
            {
                VisualTableCoordsContainer tblCont = new();
                tblCont.SetTopLeftXY(
                    currRectArea.TopLeft.X / PDFImage.ImageSource.Width,
                    currRectArea.TopLeft.Y / PDFImage.ImageSource.Height);
                tblCont.SetBottomRightXY(
                    currRectArea.BottomRight.X / PDFImage.ImageSource.Width,
                    currRectArea.BottomRight.Y / PDFImage.ImageSource.Height);

                foreach (double colSepPosRel in tabRectWrp.ColSepLines.Keys)
                {
                    tblCont.AddColSepValue(colSepPosRel);
                }

                foreach (double rowSepPosRel in tabRectWrp.RowSepLines.Keys)
                {
                    tblCont.AddRowSepValue(rowSepPosRel);
                }

                return tblCont;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Picks a position for a new column separator when the mouse is outside the rectangle.
        /// With none it goes to the middle; with one it goes as far right of that one as it is from
        /// the left edge; with two or more it repeats the gap between the last two.
        /// </summary>
        public void Add_ColSeparator_CalcPos(bool flagRefreshPreview = true)
        {
            try
            {
                Rect rectInfo = tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas);
                double posX = double.NaN;
                double posY = rectInfo.Top + rectInfo.Height / 2;
                if (tabRectWrp.ColSepLines.Count > 0)
                {
                    if (tabRectWrp.ColSepLines.Count > 1)
                    {
                        // Keys are sorted, so keyList[^1] and keyList[^2] are the two right-most
                        // separators. Example: Left 100, Width 400, keys 0.25 and 0.5 give 200 and
                        // 300, gap 100, new position 400.
                        List<double> keyList = tabRectWrp.ColSepLines.Keys.ToList();
                        // Get x value from previous separator.
                        double currentPosX = rectInfo.Left + rectInfo.Width * keyList[^1];
                        double previousPosX = rectInfo.Left + rectInfo.Width * keyList[^2];
                        double diff = currentPosX - previousPosX;
                        posX = currentPosX + diff;
                        // Positions within 2 percent of the width from the right edge are replaced
                        // by the midpoint between the last separator and the edge. Example: keys
                        // 0.5 and 0.9 give 300 and 460, 620 exceeds 500 - 8 = 492, so the new
                        // position is 460 + 40 / 2 = 480.
                        if (posX >= rectInfo.Right - rectInfo.Width * 0.02)
                        {
                            // Define range left.
                            double rangeLeft = rectInfo.Right - currentPosX;
                            posX = currentPosX + (rangeLeft / 2.0);
                        }
                    }
                    else
                    {
                        // With one separator the gap is its distance from the left edge. Example:
                        // Left 100, Width 400, key 0.3 gives 220, gap 120, new position 340.
                        double single = rectInfo.Left + rectInfo.Width * tabRectWrp.ColSepLines.Keys.Last();
                        double diff = single - rectInfo.Left;
                        posX = single + diff;
                        if (posX >= rectInfo.Right - rectInfo.Width * 0.02)
                        {
                            // Define range left.
                            double rangeLeft = rectInfo.Right - single;
                            posX = single + (rangeLeft / 2.0);
                        }
                    }
                }
                else
                {
                    posX = rectInfo.Left + rectInfo.Width / 2;
                }

                // Add new separator.
                if (!double.IsNaN(posX))
                {
                    // Add the separator.
                    tabRectWrp.Add_ColumnSeparator(posX, posY, flagRefreshPreview);
                }
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }
        /// <summary>
        /// Row counterpart of Add_ColSeparator_CalcPos: the middle when empty, the distance from
        /// the top edge repeated after a single separator, or the gap between the two lowest
        /// separators repeated, with the same 2 percent rule at the bottom edge.
        /// </summary>
        public void Add_RowSeparator_CalcPos(bool flagRefreshPreview = true)
        {
            try
            {
                Rect rectInfo = tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas);
                double posX = rectInfo.Left + rectInfo.Width / 2;
                double posY = double.NaN;
                if (tabRectWrp.RowSepLines.Count > 0)
                {
                    if (tabRectWrp.RowSepLines.Count > 1)
                    {
                        List<double> keyList = tabRectWrp.RowSepLines.Keys.ToList();
                        // Get y value from previous separator.
                        double currentPosY = rectInfo.Top + rectInfo.Height * keyList[^1];
                        double previousPosY = rectInfo.Top + rectInfo.Height * keyList[^2];
                        double diff = currentPosY - previousPosY;
                        posY = currentPosY + diff;
                        if (posY >= rectInfo.Bottom - rectInfo.Height * 0.02)
                        {
                            // Define range left.
                            double rangeLeft = rectInfo.Bottom - currentPosY;
                            posY = currentPosY + (rangeLeft / 2.0);
                        }
                    }
                    else
                    {
                        double single = rectInfo.Top + rectInfo.Height * tabRectWrp.RowSepLines.Keys.Last();
                        double diff = single - rectInfo.Top;
                        posY = single + diff;
                        if (posY >= rectInfo.Bottom - rectInfo.Height * 0.02)
                        {
                            // Define range left.
                            double rangeLeft = rectInfo.Bottom - single;
                            posY = single + (rangeLeft / 2.0);
                        }
                    }
                }
                else
                {
                    posY = rectInfo.Top + rectInfo.Height / 2;
                }

                // Add new separator.
                if (!double.IsNaN(posY))
                {
                    tabRectWrp.Add_RowSeparator(posX, posY, flagRefreshPreview);
                }
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }

        /// <summary>
        /// Builds the menu shown over the table rectangle. The click position is captured by the
        /// add-separator actions, so a separator appears where the right click happened, not where
        /// the mouse is when the item is chosen.
        /// </summary>
        private System.Windows.Controls.ContextMenu GenerateContextMenu(double pX, double pY)
        {
            // New
            ContextMenuBuilder cMenuBuild = new();

            // New
            ContextMenuItem cMenuItemCol = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuAddHandleCol, "pdf_col_sep", () =>
            {
                this.tabRectWrp.Add_ColumnSeparator(pX, pY, true);
            });
            ContextMenuItem cMenuItemRow = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuAddHandleRow, "pdf_row_sep", () =>
            {
                this.tabRectWrp.Add_RowSeparator(pX, pY, true);
            });
            // Gesture texts are display labels only; the matching keys are handled by the KeyUp
            // handlers.
            cMenuItemCol.InputGestureText = "V";
            cMenuItemRow.InputGestureText = "H";
            cMenuBuild.AddItem(cMenuItemCol);
            cMenuBuild.AddItem(cMenuItemRow);
            cMenuBuild.AddSeparator();

            // Delete col separators.
            ContextMenuItem cMenuItemDelSep = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuDelHandle);
            ContextMenuItem cMenuItemDelSepCol = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuDelHandleColAll, "pdf_col_sep_delete", () =>
            {
                this.DiscardAllSepHandles("cols");
            });
            ContextMenuItem cMenuItemDelSepRow = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuDelHandleRowAll, "pdf_row_sep_delete", () =>
            {
                this.DiscardAllSepHandles("rows");
            });
            ContextMenuItem cMenuItemDelSepRowCol = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuDelHandleRowColAll, "pdf_row_col_sep_delete", () =>
            {
                this.DiscardAllSepHandles("cols_rows");
            });
            cMenuItemDelSepCol.InputGestureText = "V+Del";
            // Each delete entry is enabled only when it has separators to remove; the combined
            // entry and the parent submenu are enabled when either kind exists.
            cMenuItemDelSepCol.Enabled = (tabRectWrp.ColSepLines.Count > 0);
            cMenuItemDelSepRow.InputGestureText = "H+Del";
            cMenuItemDelSepRow.Enabled = (tabRectWrp.RowSepLines.Count > 0);
            cMenuItemDelSepRowCol.InputGestureText = "V+H+Del";
            cMenuItemDelSepRowCol.Enabled = cMenuItemDelSepCol.Enabled | cMenuItemDelSepRow.Enabled;
            cMenuItemDelSep.Enabled = cMenuItemDelSepRowCol.Enabled;
            cMenuItemDelSep.AddSubItem(cMenuItemDelSepCol);
            cMenuItemDelSep.AddSubItem(cMenuItemDelSepRow);
            cMenuItemDelSep.AddSeparator();
            cMenuItemDelSep.AddSubItem(cMenuItemDelSepRowCol);
            cMenuBuild.AddItem(cMenuItemDelSep);
            cMenuBuild.AddSeparator();

            // Clear all
            ContextMenuItem cMenuClearGfx = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuClearGfx, "pdf_row_col_sep_rect_delete", () =>
            {
                this.Do_ContextMenuClearGfx();

            });
            cMenuClearGfx.InputGestureText = "Ctrl+Del";
            cMenuBuild.AddItem(cMenuClearGfx);

            // Save all
            bool flagEnableSaveGfx = false;
            if (this.tabRectWrp.RectTableArea.IsVisible == true)
            {
                Rect rectInfo = tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas);
                if (rectInfo.Width > 0 && rectInfo.Height > 0)
                {
                    flagEnableSaveGfx = true;
                }
            }
            ContextMenuItem cMenuSaveGfx = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuSaveGfx, "pdf_row_col_sep_rect_save", () =>
            {
                this.ParDialog.Do_ContextMenuSaveGfx();
            });
            cMenuSaveGfx.Enabled = flagEnableSaveGfx;
            cMenuBuild.AddSeparator();
            cMenuBuild.AddItem(cMenuSaveGfx);

            return cMenuBuild.BuildContextMenu();
        }
        /// <summary>
        /// Menu shown outside a table rectangle; loading stored graphics is enabled only while the
        /// dialog's table mode radio button is checked.
        /// </summary>
        private System.Windows.Controls.ContextMenu GenerateContextMenu_Canvas(double pX, double pY)
        {
            // New
            ContextMenuBuilder cMenuBuild = new();

            // Load all
            ContextMenuItem cMenuLoadGfx = new(Application.LanguageHandler.AllText.Labels.T_PDFImport_ContextMenuLoadGfx, "folder_open", () =>
            {
                this.ParDialog.Do_ContextMenuLoadGfx();
            });
            cMenuLoadGfx.Enabled = this.ParDialog.RadioTableMode.IsChecked.GetValueOrDefault();
            cMenuBuild.AddItem(cMenuLoadGfx);

            return cMenuBuild.BuildContextMenu();
        }

        /// <summary>
        /// Rebuilds the context menu on each right release; it is cleared first so that a menu from
        /// an earlier click never shows when the checks below return early, for example while a
        /// draw, move or resize is still active.
        /// </summary>
        private void pdfCanvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Unset context menu
                this.ContextMenu = null;

                // Check if image source is set.
                if (PDFImage.ImageSource == null || PDFImage.ImageSource.Width == 0 || PDFImage.ImageSource.Height == 0)
                {
                    return;
                }

                // Do not mode while other modes are active.
                if (FlagDrawRect || FlagResizeRect || FlagMoveRect)
                {
                    return;
                }

                // A table area exists?
                bool flagTableAreaSet = false;
                // A table area counts as set only when the rectangle is visible and has a non-zero
                // Width and Height.
                if (this.tabRectWrp.RectTableArea.Visibility == Visibility.Visible &&
                    this.tabRectWrp.RectTableArea.Width > 0 && this.tabRectWrp.RectTableArea.Height > 0)
                {
                    flagTableAreaSet = true;
                }

                // Get absolute position on grid.
                Point pC = e.GetPosition(this.pdfCanvas);
                double pX = pC.X;
                double pY = pC.Y;

                // Load context menu.
                if (!flagTableAreaSet || !FlagInsideTableArea)
                {
                    this.ContextMenu = GenerateContextMenu_Canvas(pX, pY);
                }
                else
                {
                    // Working area is avtive.
                    // Mouse is positioned inside rectangle.

                    // Load context menu.
                    this.ContextMenu = GenerateContextMenu(pX, pY);
                }
            }
            catch (Exception es)
            {
                MainWin.DisplayException(es, ParDialog);
            }
        }

        /// <summary>
        /// Ends a left-button gesture: handle positions are saved, the separator drag state is
        /// dropped, and in draw, resize or move mode the rectangle end point is committed. The
        /// preview refreshes only if something was being edited and the mouse really moved since
        /// the press.
        /// </summary>
        private void pdfCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Save current handle posittions. Only moving works with a given shape.
                tabRectWrp.SetNewHandlePos();

                // Flags check for modified controls.
                bool flagModifiedGfx = FlagSepHandleMove | FlagDrawRect | FlagResizeRect | FlagMoveRect;

                FlagSepHandleMove = false;
                tabRectWrp.ActiveColSepHandleShapes = null;
                tabRectWrp.ActiveRowSepHandleShapes = null;

                // Check if image source is set.
                if (PDFImage.ImageSource == null || PDFImage.ImageSource.Width == 0 || PDFImage.ImageSource.Height == 0)
                {
                    return;
                }

                // Set draw or resize size.
                if (this.tabRectWrp.RectTableArea.Visibility == Visibility.Visible)
                {
                    // Drawing or Resize mode is currently set.
                    if (FlagDrawRect || FlagResizeRect || FlagMoveRect)
                    {
                        #region Set end point values
                        Point pC = e.GetPosition(this.pdfCanvas);
                        double pX = pC.X;
                        double pY = pC.Y;

                        // For resize and move, the end point was already kept up to date during
                        // mouse moves, so the release position is ignored and the stored end point
                        // is used.
                        if (FlagResizeRect || FlagMoveRect)
                        {
                            // In resize mode, we dont have mouse input.
                            pX = tabRectWrp.DrawRectEnd.X;
                            pY = tabRectWrp.DrawRectEnd.Y;
                        }

                        // Save set y and x value.
                        tabRectWrp.DrawRectEnd.X = pX;
                        tabRectWrp.DrawRectEnd.Y = pY;
                        #endregion Set end point values

                        // Start and end point are identical. User clicked inside canvas, but did not click a rectangle.
                        if (FlagDrawRect && Math.Abs(tabRectWrp.DrawRectStart.X - tabRectWrp.DrawRectEnd.X) <= 1 && Math.Abs(tabRectWrp.DrawRectStart.Y - tabRectWrp.DrawRectEnd.Y) <= 1)
                        {
                            ClearGfx(false);
                            return;
                        }

                        // Update visible rectangle size.
                        tabRectWrp.RefreshRectangle(pX, pY, tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas), true);
                        FlagDrawRect = false;
                        FlagResizeRect = false;
                        FlagMoveRect = false;
                    }
                }

                // Refresh preview
                if (flagModifiedGfx && MouseClickMoved)
                {
                    ParDialog.Do_RefreshPreview();
                }
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }

        /// <summary>
        /// Starts a gesture. With no visible rectangle the press begins drawing at the click point;
        /// otherwise all modes are cleared and a press inside the rectangle bounds is passed to the
        /// wrapper's rectangle handler.
        /// </summary>
        private void pdfCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Check if image source is set.
                if (PDFImage.ImageSource == null || PDFImage.ImageSource.Width == 0 || PDFImage.ImageSource.Height == 0)
                {
                    return;
                }

                // Movement tracking restarts on every press, so the release handler only sees
                // movement made during this gesture.
                ResetMouseClickMoved();

                if (this.tabRectWrp.RectTableArea.Visibility == Visibility.Collapsed)
                {
                    // Drawing mode is now set.
                    FlagDrawRect = true;
                    FlagResizeRect = false;
                    FlagMoveRect = false;
                    this.tabRectWrp.RectTableArea.Visibility = Visibility.Visible;
                    this.tabRectWrp.RectTableAreaBorder.Visibility = Visibility.Visible;
                    // Save drawing start coords.
                    Point pC = e.GetPosition(this.pdfCanvas);
                    this.tabRectWrp.DrawRectStart.X = pC.X;
                    this.tabRectWrp.DrawRectStart.Y = pC.Y;
                }
                else
                {
                    // No drawing mode is now set.
                    FlagDrawRect = false;
                    FlagResizeRect = false;
                    FlagMoveRect = false;
                    Point pC = e.GetPosition(this.pdfCanvas);

                    // Check if Rectangle is hit.
                    if (this.tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas).Contains(pC))
                    {
                        this.tabRectWrp.RectTableArea_MouseLeftButtonDown(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }

        /// <summary>
        /// Clamps a mouse position to the image and records how far it was outside: indexes 0 and 1
        /// hold the X and Y correction. Example: pX = -12 sets offset[0] = 12 and pX = 0. Skipped
        /// entirely while the image size is zero.
        /// </summary>
        private void LimitpXpYToImageBounds(ref double pX, ref double pY, ref double[] offset)
        {
            if (ImgWidth > 0 && ImgHeight > 0)
            {
                // Set final position. Update bounds to closest bound if mouse is out of bounds.
                if (pX < 0)
                {
                    offset[0] = -pX;
                    pX = 0;
                }
                else if (pX > ImgWidth)
                {
                    offset[0] = -(pX - ImgWidth);
                    pX = ImgWidth;
                }

                if (pY < 0)
                {
                    offset[1] = -pY;
                    pY = 0;
                }
                else if (pY > ImgHeight)
                {
                    offset[1] = -(pY - ImgHeight);
                    pY = ImgHeight;
                }
            }
        }

        /// <summary>
        /// Places the coordinate box 15 pixels right of and below the pointer, flipping it to the
        /// left or above when it would pass the image edge. Example: pointer X 780, box width 100,
        /// image width 800 gives 895, so X becomes 780 - 15 - 100 = 665.
        /// </summary>
        private void SetCoordsInfoLocation(double pX, double pY)
        {
            // Set location of border displaying coord details. Align it the current mous position.
            double posX = pX + 15;
            double posY = pY + 15;

            // Expand to left
            if ((posX + brdCoords.ActualWidth > PDFImage.ImageSource.Width))
            {
                posX = pX - 15 - brdCoords.ActualWidth;
            }
            // Expand to top
            if ((posY + brdCoords.ActualHeight > PDFImage.ImageSource.Height))
            {
                posY = pY - 15 - brdCoords.ActualHeight;
            }
            if (brdCoords.Visibility == Visibility.Visible)
            {
                // Inside a ScrollViewer, an invisible dummy border with the same size is placed at
                // the candidate position to test whether the box would leave the viewport, and the
                // box is flipped on the side that overflows.
                if (base.Parent is ScrollViewer scrollViewer)
                {
                    brdDummy.Width = brdCoords.ActualWidth;
                    brdDummy.Height = brdCoords.ActualHeight;
                    brdDummy.UpdateLayout();
                    Canvas.SetLeft(brdDummy, posX);
                    Canvas.SetTop(brdDummy, posY);
                    if (IsNotFullyVisibleInScrollViewer(brdDummy, scrollViewer, out bool flagRight, out bool flagBottom) &&
                        (flagRight || flagBottom))
                    {
                        // Expand to left
                        if (flagRight)
                        {
                            posX = pX - 15 - brdCoords.ActualWidth;
                        }
                        // Expand to top
                        if (flagBottom)
                        {
                            posY = pY - 15 - brdCoords.ActualHeight;
                        }
                        Canvas.SetLeft(brdCoords, posX);
                        Canvas.SetTop(brdCoords, posY);
                    }
                }
            }

            // The final position is applied in every case, which also covers the paths that did
            // not move the box inside the ScrollViewer check.
            Canvas.SetLeft(brdCoords, posX);
            Canvas.SetTop(brdCoords, posY);
        }
        /// <summary>
        /// Maps the border's top-left into ScrollViewer coordinates; it counts as not fully visible
        /// if it starts left of or above the viewport, or if it extends past the viewport's right
        /// or bottom. Only the right and bottom cases are reported through the out flags. Example:
        /// X 700, width 150 and viewport width 800 set flagRight.
        /// </summary>
        public static bool IsNotFullyVisibleInScrollViewer(Border border, ScrollViewer scrollViewer, out bool flagRight, out bool flagBottom)
        {
            flagRight = false;
            flagBottom = false;

            Point positionInScrollViewer = border.TranslatePoint(new Point(0, 0), scrollViewer);
            bool res = (positionInScrollViewer.X < 0 || positionInScrollViewer.Y < 0);
            if ((positionInScrollViewer.X + border.ActualWidth) > scrollViewer.ViewportWidth)
            {
                flagRight = true;
            }
            if ((positionInScrollViewer.Y + border.ActualHeight) > scrollViewer.ViewportHeight)
            {
                flagBottom = true;
            }

            return res || flagRight || flagBottom;
        }

        /// <summary>
        /// Called for every mouse move with the position relative to the canvas. Hover updates
        /// (crosshair, coordinate text, preview lines, inside-area state) always run once an image
        /// exists; editing runs only while the left button is held.
        /// </summary>
        private void Do_pdfCanvas_MouseMove(double pX, double pY, MouseEventArgs e)
        {
            if (PDFImage.ImageSource != null && PDFImage.ImageSource.Width > 0 && PDFImage.ImageSource.Height > 0)
            {
                // Limit x or y values to image bounds.
                double[] offset = new double[2];
                // The offset records how far the pointer was outside the image, which the move
                // branch uses to shift the move start point.
                LimitpXpYToImageBounds(ref pX, ref pY, ref offset);

                // Update position helper lines.
                this.LineMouseCoordY.X1 = -10;
                this.LineMouseCoordY.X2 = PDFImage.ImageSource.Width + 10;
                this.LineMouseCoordY.Y1 = pY;
                this.LineMouseCoordY.Y2 = pY;

                this.LineMouseCoordX.X1 = pX;
                this.LineMouseCoordX.X2 = pX;
                this.LineMouseCoordX.Y1 = -10;
                this.LineMouseCoordX.Y2 = PDFImage.ImageSource.Height + 10;

                // The bracketed value is the distance from the bottom of the canvas. Example: pY
                // 200.456 on a canvas 800 high shows Y: 200.46 (599.54).
                string content = $"X: {Math.Round(pX, 2, MidpointRounding.AwayFromZero)}\r\nY: {Math.Round(pY, 2, MidpointRounding.AwayFromZero)} ({Math.Round(pdfCanvas.ActualHeight - pY, 2, MidpointRounding.AwayFromZero)})";
                if (!string.IsNullOrWhiteSpace(tabRectWrp.CurrentConfMarkerTag))
                {
                    content += $"\r\n\r\n[OCR Info]\r\n\r\n{tabRectWrp.CurrentConfMarkerTag.Trim()}";
                }
                this.txtCoords.Text = content;

                brdCoords.UpdateLayout();

                // Set location of border displaying coord details. Align it the current mous position.
                SetCoordsInfoLocation(pX, pY);

                // check if mous pos is inside table area
                Rect rectInfo = tabRectWrp.RectTableArea.GetBounds(this.pdfCanvas);
                // Bounds are read here and passed to the editing calls below, so everything in one
                // move uses the same rectangle snapshot.
                FlagInsideTableArea = rectInfo.Contains(pX, pY);

                // Toggle line preview.
                if (FlagInsideTableArea)
                {
                    MousePosAreaX = pX;
                    MousePosAreaY = pY;

                    tabRectWrp.LinePreviewRow.Visibility = Visibility.Visible;
                    tabRectWrp.LinePreviewCol.Visibility = Visibility.Visible;
                    // Update row line pos.
                    tabRectWrp.LinePreviewRow.X1 = rectInfo.Left;
                    tabRectWrp.LinePreviewRow.X2 = rectInfo.Right;
                    tabRectWrp.LinePreviewRow.Y1 = pY;
                    tabRectWrp.LinePreviewRow.Y2 = pY;
                    // Update col line pos.
                    tabRectWrp.LinePreviewCol.X1 = pX;
                    tabRectWrp.LinePreviewCol.X2 = pX;
                    tabRectWrp.LinePreviewCol.Y1 = rectInfo.Top;
                    tabRectWrp.LinePreviewCol.Y2 = rectInfo.Bottom;
                }
                else
                {
                    MousePosAreaX = double.NaN;
                    MousePosAreaY = double.NaN;
                    tabRectWrp.LinePreviewRow.Visibility = Visibility.Collapsed;
                    tabRectWrp.LinePreviewCol.Visibility = Visibility.Collapsed;
                    // Update row line pos.
                    tabRectWrp.LinePreviewRow.X1 = 0;
                    tabRectWrp.LinePreviewRow.X2 = 0;
                    tabRectWrp.LinePreviewRow.Y1 = 0;
                    tabRectWrp.LinePreviewRow.Y2 = 0;
                    // Update col line pos.
                    tabRectWrp.LinePreviewCol.X1 = 0;
                    tabRectWrp.LinePreviewCol.X2 = 0;
                    tabRectWrp.LinePreviewCol.Y1 = 0;
                    tabRectWrp.LinePreviewCol.Y2 = 0;
                }

                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                // Update mouse click moved information.
                UpdateMouseClickMoved(pX, pY);

                // Draw, move and resize each stamp the time on every move while the button is
                // held, so LastRectangleModTicks tracks the latest edit.
                if (FlagMoveRect || FlagResizeRect || FlagDrawRect)
                {
                    lastMoveResizeDrawTicks = DateTime.Now.Ticks;
                }

                // A separator drag takes precedence over rectangle modes; otherwise a move, then
                // draw or resize, is carried out.
                if (FlagSepHandleMove)
                {
                    tabRectWrp.Do_SeparatorMove(pX, pY, rectInfo, e);
                }
                else if (FlagMoveRect)
                {
                    // When the pointer was clamped, the move start is shifted by the same
                    // correction, so the rectangle stops at the image edge. Example: pointer at X
                    // -12 gives offset 12, and MoveRectStart.X grows by 12.
                    tabRectWrp.MoveRectStart.X += offset[0];
                    tabRectWrp.MoveRectStart.Y += offset[1];
                    tabRectWrp.Do_RectangleMove(pX, pY, rectInfo, e, offset);
                }
                else if (FlagDrawRect || FlagResizeRect)
                {
                    if (FlagDrawRect && e.LeftButton == MouseButtonState.Pressed)
                    {
                        // Save set y and x value.
                        tabRectWrp.DrawRectEnd.X = pX;
                        tabRectWrp.DrawRectEnd.Y = pY;
                    }
                    else if (FlagResizeRect && e.LeftButton == MouseButtonState.Pressed && !string.IsNullOrEmpty(TagHandleResize))
                    {
                        // Edge handles change one axis only: tC and bC update the end Y and keep
                        // the end X, lC and rC update the end X and keep the end Y. Any other
                        // non-empty tag marks the event handled and returns without a refresh.
                        switch (TagHandleResize)
                        {
                            case "tC":
                                tabRectWrp.DrawRectEnd.Y = pY;
                                pX = tabRectWrp.DrawRectEnd.X;
                                break;
                            case "bC":
                                tabRectWrp.DrawRectEnd.Y = pY;
                                pX = tabRectWrp.DrawRectEnd.X;
                                break;
                            case "lC":
                                tabRectWrp.DrawRectEnd.X = pX;
                                pY = tabRectWrp.DrawRectEnd.Y;
                                break;
                            case "rC":
                                tabRectWrp.DrawRectEnd.X = pX;
                                pY = tabRectWrp.DrawRectEnd.Y;
                                break;
                            default:
                                e.Handled = true;
                                return;
                        }
                    }
                    // Refresh rectangle.
                    tabRectWrp.RefreshRectangle(pX, pY, rectInfo, false);
                }
            }
        }

        /// <summary>
        /// Wraps the move logic so an exception is reported through the main window instead of
        /// escaping the WPF event.
        /// </summary>
        private void pdfCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Point pC = e.GetPosition(this.pdfCanvas);
                double pX = pC.X;
                double pY = pC.Y;
                Do_pdfCanvas_MouseMove(pX, pY, e);
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }

        /// <summary>
        /// Keyboard shortcuts for the table area and its separators.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void pdfCanvas_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // A stored area position means the pointer was last inside the rectangle; then
                // plain H and V add a separator at the pointer, otherwise handling goes to the
                // outside variant.
                if (!double.IsNaN(MousePosAreaX) && !double.IsNaN(MousePosAreaY))
                {
                    if (e.Key == Key.Delete)
                    {
                        if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                        {
                            Do_ContextMenuClearGfx();
                        }
                        else if (e.KeyboardDevice.IsKeyDown(Key.V) && e.KeyboardDevice.IsKeyDown(Key.H))
                        {
                            DiscardAllSepHandles("cols_rows");
                        }
                        else if (e.KeyboardDevice.IsKeyDown(Key.V))
                        {
                            DiscardAllSepHandles("cols");
                        }
                        else if (e.KeyboardDevice.IsKeyDown(Key.H))
                        {
                            DiscardAllSepHandles("rows");
                        }
                    }
                    else if (e.Key == Key.H)
                    {
                        if (e.KeyboardDevice.IsKeyDown(Key.Delete))
                        {
                            if (e.KeyboardDevice.IsKeyDown(Key.V))
                            {
                                DiscardAllSepHandles("cols_rows");
                            }
                            else
                            {
                                DiscardAllSepHandles("rows");
                            }
                        }
                        else
                        {
                            tabRectWrp.Add_RowSeparator(MousePosAreaX, MousePosAreaY, true);
                        }
                    }
                    else if (e.Key == Key.V)
                    {
                        if (e.KeyboardDevice.IsKeyDown(Key.Delete))
                        {
                            if (e.KeyboardDevice.IsKeyDown(Key.H))
                            {
                                DiscardAllSepHandles("cols_rows");
                            }
                            else
                            {
                                DiscardAllSepHandles("cols");
                            }
                        }
                        else
                        {
                            tabRectWrp.Add_ColumnSeparator(MousePosAreaX, MousePosAreaY, true);
                        }
                    }
                    else if (e.Key == Key.F1 && (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl)))
                    {
                        ToggleFlagShowCoords();
                    }
                }
                else
                {
                    this.pdfCanvas_KeyUp_OutsideRect(sender, e);
                }
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }

        /// <summary>
        /// Handling while the mouse is outside the table area.
        /// </summary>
        /// <param name="e"></param>
        private void pdfCanvas_KeyUp_OutsideRect(object sender, KeyEventArgs e)
        {
            // Outside the rectangle, nothing is handled at all while PdfInfoContent is empty, not
            // even Ctrl+F1.
            if (string.IsNullOrWhiteSpace(PdfInfoContent))
            {
                return;
            }

            if (e.Key == Key.F1)
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    ToggleFlagShowCoords();
                    return;
                }
            }

            // Only allow keyboard shortcuts while table area is visible.
            if (tabRectWrp.RectTableArea.Width == 0 || tabRectWrp.RectTableArea.Height == 0 || tabRectWrp.RectTableArea.Visibility != Visibility.Visible)
            {
                return;
            }

            if (e.Key == Key.Delete)
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    Do_ContextMenuClearGfx();
                }
                else if (e.KeyboardDevice.IsKeyDown(Key.V) && e.KeyboardDevice.IsKeyDown(Key.H))
                {
                    DiscardAllSepHandles("cols_rows");
                }
                else if (e.KeyboardDevice.IsKeyDown(Key.V))
                {
                    DiscardAllSepHandles("cols");
                }
                else if (e.KeyboardDevice.IsKeyDown(Key.H))
                {
                    DiscardAllSepHandles("rows");
                }
            }
            else if (e.Key == Key.H)
            {
                if (e.KeyboardDevice.IsKeyDown(Key.Delete))
                {
                    if (e.KeyboardDevice.IsKeyDown(Key.V))
                    {
                        DiscardAllSepHandles("cols_rows");
                    }
                    else
                    {
                        DiscardAllSepHandles("rows");
                    }
                }
                else
                {
                    // Without a pointer position inside the rectangle, H and V use the calculated
                    // positions of Add_RowSeparator_CalcPos and Add_ColSeparator_CalcPos.
                    Add_RowSeparator_CalcPos();
                }
            }
            else if (e.Key == Key.V)
            {
                if (e.KeyboardDevice.IsKeyDown(Key.Delete))
                {
                    if (e.KeyboardDevice.IsKeyDown(Key.H))
                    {
                        DiscardAllSepHandles("cols_rows");
                    }
                    else
                    {
                        DiscardAllSepHandles("cols");
                    }
                }
                else
                {
                    Add_ColSeparator_CalcPos();
                }
            }
            else if (e.Key == Key.F1 && (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl)))
            {
                ToggleFlagShowCoords();
            }
        }

        /// <summary>
        /// Shows the crosshair lines only when an image is set, and the coordinate box only while
        /// its toggle is on.
        /// </summary>
        private void pdfCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Check if image source is set.
                if (PDFImage.ImageSource != null)
                {
                    LineMouseCoordX.Visibility = Visibility.Visible;
                    LineMouseCoordY.Visibility = Visibility.Visible;
                    if (flagShowCoords == true)
                    {
                        brdCoords.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }

        /// <summary>
        /// Leaving the canvas hides the crosshair and coordinate box, clears the inside-area state
        /// and removes any context menu.
        /// </summary>
        private void pdfCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Hide helper lines.
                LineMouseCoordX.Visibility = Visibility.Collapsed;
                LineMouseCoordY.Visibility = Visibility.Collapsed;
                brdCoords.Visibility = Visibility.Collapsed;
                FlagInsideTableArea = false;
                this.ContextMenu = null;
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex, ParDialog);
            }
        }
        #endregion SetupControl
    }
}
