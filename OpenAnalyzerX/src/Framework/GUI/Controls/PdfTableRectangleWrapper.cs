using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GUIToolbox.Helper.OCR;

namespace Framework.GUI.Controls
{
    /// <summary>
    /// The graphics of the table area on the PDF page canvas (PdfCanvasControl): the area rectangle with its
    /// resize handles and corner guide lines, the column and row separators (keyed by their position relative
    /// to the area, 0..1, so they follow the area when it moves or is resized), the preview lines under the
    /// pointer and the OCR markers. The canvas drives it from its mouse and key handlers.
    /// </summary>
    public class PdfTableRectangleWrapper
    {
        private const double HandleSize = 8;
        private const double ExtendLength = 12;
        /// <summary>
        /// Distance in pixels within which a press grabs a separator.
        /// </summary>
        private const double SeparatorHitDistance = 3;

        private readonly PdfCanvasControl _canvas;

        // Corner points of the area while it is drawn, resized or moved (fields: the canvas sets X/Y directly).
        public Point DrawRectStart = new Point(0, 0);
        public Point DrawRectEnd = new Point(0, 0);
        public Point MoveRectStart = new Point(0, 0);
        public Point MoveSepStart = new Point(0, 0);

        public Rectangle RectTableArea { get; } = new Rectangle { Fill = new SolidColorBrush(Color.FromArgb(0x22, 0x1E, 0x90, 0xFF)), Visibility = Visibility.Collapsed, Cursor = Cursors.SizeAll };
        public Rectangle RectTableAreaBorder { get; } = new Rectangle { Stroke = Brushes.DodgerBlue, StrokeThickness = 1, Visibility = Visibility.Collapsed, IsHitTestVisible = false };

        public Line LinePreviewRow { get; } = new Line { StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 2, 2 }, Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        public Line LinePreviewCol { get; } = new Line { StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 2, 2 }, Visibility = Visibility.Collapsed, IsHitTestVisible = false };

        // Resize handles: corners resize freely, edge centres along one axis.
        public Rectangle HandleAreaTopLeft { get; } = CreateHandle("tL", Cursors.SizeNWSE);
        public Rectangle HandleAreaTopRight { get; } = CreateHandle("tR", Cursors.SizeNESW);
        public Rectangle HandleAreaBottomLeft { get; } = CreateHandle("bL", Cursors.SizeNESW);
        public Rectangle HandleAreaBottomRight { get; } = CreateHandle("bR", Cursors.SizeNWSE);
        public Rectangle HandleAreaTopCenter { get; } = CreateHandle("tC", Cursors.SizeNS);
        public Rectangle HandleAreaBottomCenter { get; } = CreateHandle("bC", Cursors.SizeNS);
        public Rectangle HandleAreaLeftCenter { get; } = CreateHandle("lC", Cursors.SizeWE);
        public Rectangle HandleAreaRightCenter { get; } = CreateHandle("rC", Cursors.SizeWE);

        // Guide lines extending the area's edges beyond each corner.
        public Line HandleExtendTopLeftX { get; } = CreateExtendLine();
        public Line HandleExtendTopLeftY { get; } = CreateExtendLine();
        public Line HandleExtendTopRightX { get; } = CreateExtendLine();
        public Line HandleExtendTopRightY { get; } = CreateExtendLine();
        public Line HandleExtendBottomLeftX { get; } = CreateExtendLine();
        public Line HandleExtendBottomLeftY { get; } = CreateExtendLine();
        public Line HandleExtendBottomRightX { get; } = CreateExtendLine();
        public Line HandleExtendBottomRightY { get; } = CreateExtendLine();

        public Brush BrushColSep { get; } = Brushes.Crimson;
        public Brush BrushRowSep { get; } = Brushes.SeaGreen;

        /// <summary>
        /// Separators by their position relative to the area (0..1); each holds its line and its grip.
        /// </summary>
        public SortedDictionary<double, Shape[]> ColSepLines { get; set; } = new();
        public SortedDictionary<double, Shape[]> RowSepLines { get; set; } = new();

        public int NextColSepID { get; set; } = 0;
        public int NextRowSepID { get; set; } = 0;

        /// <summary>
        /// The separator being dragged (null when none).
        /// </summary>
        public Shape[] ActiveColSepHandleShapes { get; set; }
        public Shape[] ActiveRowSepHandleShapes { get; set; }

        /// <summary>
        /// Confidence text of the OCR marker under the pointer (shown in the coordinate box).
        /// </summary>
        public string CurrentConfMarkerTag { get; set; } = string.Empty;

        private readonly List<OCRMarkerContainer> _ocrWordMarkers = new();
        private readonly List<OCRConfMarkerContainer> _ocrConfMarkers = new();
        private readonly List<Shape> _ocrWordShapes = new();
        private readonly List<Shape> _ocrConfShapes = new();

        public PdfTableRectangleWrapper(PdfCanvasControl canvas)
        {
            _canvas = canvas;
        }

        /// <summary>
        /// The fixed graphics, added once to the canvas.
        /// </summary>
        public IEnumerable<UIElement> Children
        {
            get
            {
                return new UIElement[]
                {
                    RectTableAreaBorder, RectTableArea, LinePreviewRow, LinePreviewCol,
                    HandleAreaTopLeft, HandleAreaTopRight, HandleAreaBottomLeft, HandleAreaBottomRight,
                    HandleAreaTopCenter, HandleAreaBottomCenter, HandleAreaLeftCenter, HandleAreaRightCenter,
                    HandleExtendTopLeftX, HandleExtendTopLeftY, HandleExtendTopRightX, HandleExtendTopRightY,
                    HandleExtendBottomLeftX, HandleExtendBottomLeftY, HandleExtendBottomRightX, HandleExtendBottomRightY,
                };
            }
        }

        private IEnumerable<Rectangle> AreaHandles
        {
            get
            {
                return new[] { HandleAreaTopLeft, HandleAreaTopRight, HandleAreaBottomLeft, HandleAreaBottomRight,
                    HandleAreaTopCenter, HandleAreaBottomCenter, HandleAreaLeftCenter, HandleAreaRightCenter };
            }
        }

        private IEnumerable<Line> ExtendLines
        {
            get
            {
                return new[] { HandleExtendTopLeftX, HandleExtendTopLeftY, HandleExtendTopRightX, HandleExtendTopRightY,
                    HandleExtendBottomLeftX, HandleExtendBottomLeftY, HandleExtendBottomRightX, HandleExtendBottomRightY };
            }
        }

        private static Rectangle CreateHandle(string tag, Cursor cursor)
        {
            return new Rectangle { Width = HandleSize, Height = HandleSize, Fill = Brushes.White, Stroke = Brushes.DodgerBlue, StrokeThickness = 1, Tag = tag, Cursor = cursor, Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        }

        private static Line CreateExtendLine()
        {
            return new Line { Stroke = Brushes.DodgerBlue, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 2, 2 }, Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        }

        #region Area

        /// <summary>
        /// Sets the area from DrawRectStart to (pX, pY) and moves the separators with it; with
        /// flagRefreshHandles the resize handles and guide lines are shown at the new corners, else hidden
        /// (while dragging).
        /// </summary>
        public void RefreshRectangle(double pX, double pY, Rect rectInfo, bool flagRefreshHandles)
        {
            double left = Math.Min(DrawRectStart.X, pX);
            double top = Math.Min(DrawRectStart.Y, pY);
            double width = Math.Abs(pX - DrawRectStart.X);
            double height = Math.Abs(pY - DrawRectStart.Y);
            Rect area = new Rect(left, top, width, height);

            foreach (Rectangle rect in new[] { RectTableArea, RectTableAreaBorder })
            {
                Canvas.SetLeft(rect, left);
                Canvas.SetTop(rect, top);
                rect.Width = width;
                rect.Height = height;
            }

            RefreshSeparators(area);

            Visibility handleVisibility = flagRefreshHandles && width > 0 && height > 0 && RectTableArea.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            PlaceHandle(HandleAreaTopLeft, area.Left, area.Top, handleVisibility);
            PlaceHandle(HandleAreaTopRight, area.Right, area.Top, handleVisibility);
            PlaceHandle(HandleAreaBottomLeft, area.Left, area.Bottom, handleVisibility);
            PlaceHandle(HandleAreaBottomRight, area.Right, area.Bottom, handleVisibility);
            PlaceHandle(HandleAreaTopCenter, area.Left + area.Width / 2, area.Top, handleVisibility);
            PlaceHandle(HandleAreaBottomCenter, area.Left + area.Width / 2, area.Bottom, handleVisibility);
            PlaceHandle(HandleAreaLeftCenter, area.Left, area.Top + area.Height / 2, handleVisibility);
            PlaceHandle(HandleAreaRightCenter, area.Right, area.Top + area.Height / 2, handleVisibility);

            PlaceLine(HandleExtendTopLeftX, area.Left - ExtendLength, area.Top, area.Left, area.Top, handleVisibility);
            PlaceLine(HandleExtendTopLeftY, area.Left, area.Top - ExtendLength, area.Left, area.Top, handleVisibility);
            PlaceLine(HandleExtendTopRightX, area.Right, area.Top, area.Right + ExtendLength, area.Top, handleVisibility);
            PlaceLine(HandleExtendTopRightY, area.Right, area.Top - ExtendLength, area.Right, area.Top, handleVisibility);
            PlaceLine(HandleExtendBottomLeftX, area.Left - ExtendLength, area.Bottom, area.Left, area.Bottom, handleVisibility);
            PlaceLine(HandleExtendBottomLeftY, area.Left, area.Bottom, area.Left, area.Bottom + ExtendLength, handleVisibility);
            PlaceLine(HandleExtendBottomRightX, area.Right, area.Bottom, area.Right + ExtendLength, area.Bottom, handleVisibility);
            PlaceLine(HandleExtendBottomRightY, area.Right, area.Bottom, area.Right, area.Bottom + ExtendLength, handleVisibility);
        }

        private static void PlaceHandle(Rectangle handle, double centerX, double centerY, Visibility visibility)
        {
            Canvas.SetLeft(handle, centerX - HandleSize / 2);
            Canvas.SetTop(handle, centerY - HandleSize / 2);
            handle.Visibility = visibility;
        }

        private static void PlaceLine(Line line, double x1, double y1, double x2, double y2, Visibility visibility)
        {
            line.X1 = x1;
            line.Y1 = y1;
            line.X2 = x2;
            line.Y2 = y2;
            line.Visibility = visibility;
        }

        /// <summary>
        /// After a drag: the corners are stored as top left and bottom right of the area, so the next drag
        /// starts from the area as it is shown.
        /// </summary>
        public void SetNewHandlePos()
        {
            if (RectTableArea.Visibility != Visibility.Visible) return;
            Rect area = RectTableArea.GetBounds(_canvas.MainCanvas);
            if (area.Width <= 0 || area.Height <= 0) return;
            DrawRectStart = area.TopLeft;
            DrawRectEnd = area.BottomRight;
        }

        /// <summary>
        /// A press inside the area: on a handle it starts a resize, on a separator a separator move,
        /// elsewhere a move of the whole area.
        /// </summary>
        public void RectTableArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(_canvas.MainCanvas);
            Rect area = RectTableArea.GetBounds(_canvas.MainCanvas);
            SetNewHandlePos();

            Rectangle handle = AreaHandles.FirstOrDefault(h => h.Visibility == Visibility.Visible && h.GetBounds(_canvas.MainCanvas).Contains(p));
            if (handle != null)
            {
                string tag = (string)handle.Tag;
                // The corner (or edge) opposite the handle stays where it is.
                switch (tag)
                {
                    case "tL": DrawRectStart = area.BottomRight; DrawRectEnd = area.TopLeft; break;
                    case "tR": DrawRectStart = area.BottomLeft; DrawRectEnd = area.TopRight; break;
                    case "bL": DrawRectStart = area.TopRight; DrawRectEnd = area.BottomLeft; break;
                    case "bR": DrawRectStart = area.TopLeft; DrawRectEnd = area.BottomRight; break;
                    case "tC": DrawRectStart = area.BottomLeft; DrawRectEnd = area.TopRight; break;
                    case "bC": DrawRectStart = area.TopLeft; DrawRectEnd = area.BottomRight; break;
                    case "lC": DrawRectStart = area.TopRight; DrawRectEnd = area.BottomLeft; break;
                    case "rC": DrawRectStart = area.TopLeft; DrawRectEnd = area.BottomRight; break;
                }
                // Corners resize freely (no tag); edge centres keep the other axis.
                _canvas.TagHandleResize = tag.EndsWith("C") ? tag : string.Empty;
                _canvas.FlagResizeRect = true;
                return;
            }

            foreach (Shape[] shapes in ColSepLines.Values)
            {
                if (shapes[0] is Line line && Math.Abs(line.X1 - p.X) <= SeparatorHitDistance)
                {
                    ActiveColSepHandleShapes = shapes;
                    MoveSepStart = p;
                    _canvas.FlagSepHandleMove = true;
                    return;
                }
            }
            foreach (Shape[] shapes in RowSepLines.Values)
            {
                if (shapes[0] is Line line && Math.Abs(line.Y1 - p.Y) <= SeparatorHitDistance)
                {
                    ActiveRowSepHandleShapes = shapes;
                    MoveSepStart = p;
                    _canvas.FlagSepHandleMove = true;
                    return;
                }
            }

            MoveRectStart = p;
            _canvas.FlagMoveRect = true;
        }

        /// <summary>
        /// Moves the area by the pointer's way since MoveRectStart, kept inside the image.
        /// </summary>
        public void Do_RectangleMove(double pX, double pY, Rect rectInfo, MouseEventArgs e, double[] offset)
        {
            double dX = pX - MoveRectStart.X;
            double dY = pY - MoveRectStart.Y;
            Point start = new Point(DrawRectStart.X + dX, DrawRectStart.Y + dY);
            Point end = new Point(DrawRectEnd.X + dX, DrawRectEnd.Y + dY);

            // Shift back when a corner would leave the image.
            double[] back = new double[4];
            _canvas.CheckRectOutsideImage(ref back, start, end);
            double backX = back[0] != 0 ? back[0] : back[2];
            double backY = back[1] != 0 ? back[1] : back[3];
            start.Offset(backX, backY);
            end.Offset(backX, backY);

            DrawRectStart = start;
            DrawRectEnd = end;
            MoveRectStart = new Point(pX, pY);
            RefreshRectangle(DrawRectEnd.X, DrawRectEnd.Y, rectInfo, false);
        }

        #endregion

        #region Separators

        /// <summary>
        /// Adds a column separator at pX (inside the area).
        /// </summary>
        public void Add_ColumnSeparator(double pX, double pY, bool flagRefreshPreview)
        {
            Rect area = RectTableArea.GetBounds(_canvas.MainCanvas);
            if (area.Width <= 0 || area.Height <= 0 || pX <= area.Left || pX >= area.Right) return;
            double key = (pX - area.Left) / area.Width;
            if (ColSepLines.ContainsKey(key)) return;
            Shape[] shapes = CreateSeparatorShapes(BrushColSep, Cursors.SizeWE, "col" + NextColSepID++);
            ColSepLines.Add(key, shapes);
            PlaceColSeparator(shapes, key, area);
            if (flagRefreshPreview) _canvas.ParDialog?.Do_RefreshPreview();
        }

        /// <summary>
        /// Adds a row separator at pY (inside the area).
        /// </summary>
        public void Add_RowSeparator(double pX, double pY, bool flagRefreshPreview)
        {
            Rect area = RectTableArea.GetBounds(_canvas.MainCanvas);
            if (area.Width <= 0 || area.Height <= 0 || pY <= area.Top || pY >= area.Bottom) return;
            double key = (pY - area.Top) / area.Height;
            if (RowSepLines.ContainsKey(key)) return;
            Shape[] shapes = CreateSeparatorShapes(BrushRowSep, Cursors.SizeNS, "row" + NextRowSepID++);
            RowSepLines.Add(key, shapes);
            PlaceRowSeparator(shapes, key, area);
            if (flagRefreshPreview) _canvas.ParDialog?.Do_RefreshPreview();
        }

        /// <summary>
        /// A separator is its line and a grip at the area's edge; both are put on the canvas above the area.
        /// </summary>
        private Shape[] CreateSeparatorShapes(Brush brush, Cursor cursor, string tag)
        {
            Line line = new Line { Stroke = brush, StrokeThickness = 1.5, Tag = tag, IsHitTestVisible = false };
            Rectangle grip = new Rectangle { Width = HandleSize, Height = HandleSize, Fill = brush, Tag = tag, Cursor = cursor, IsHitTestVisible = false };
            Shape[] shapes = new Shape[] { line, grip };
            foreach (Shape shape in shapes)
            {
                _canvas.MainCanvas.Children.Add(shape);
                Panel.SetZIndex(shape, _canvas.NextZIndex++);
            }
            return shapes;
        }

        private static void PlaceColSeparator(Shape[] shapes, double key, Rect area)
        {
            double x = area.Left + key * area.Width;
            PlaceLine((Line)shapes[0], x, area.Top, x, area.Bottom, Visibility.Visible);
            Canvas.SetLeft(shapes[1], x - HandleSize / 2);
            Canvas.SetTop(shapes[1], area.Top);
        }

        private static void PlaceRowSeparator(Shape[] shapes, double key, Rect area)
        {
            double y = area.Top + key * area.Height;
            PlaceLine((Line)shapes[0], area.Left, y, area.Right, y, Visibility.Visible);
            Canvas.SetLeft(shapes[1], area.Left);
            Canvas.SetTop(shapes[1], y - HandleSize / 2);
        }

        private void RefreshSeparators(Rect area)
        {
            foreach (var entry in ColSepLines) PlaceColSeparator(entry.Value, entry.Key, area);
            foreach (var entry in RowSepLines) PlaceRowSeparator(entry.Value, entry.Key, area);
        }

        /// <summary>
        /// Takes a separator's shapes off the canvas.
        /// </summary>
        public void DiscardSepHandles(Shape[] shapes)
        {
            if (shapes == null) return;
            foreach (Shape shape in shapes)
                _canvas.MainCanvas.Children.Remove(shape);
        }

        /// <summary>
        /// Drags the active separator to the pointer, inside the area.
        /// </summary>
        public void Do_SeparatorMove(double pX, double pY, Rect rectInfo, MouseEventArgs e)
        {
            if (rectInfo.Width <= 0 || rectInfo.Height <= 0) return;
            if (ActiveColSepHandleShapes != null)
                MoveSeparator(ColSepLines, ActiveColSepHandleShapes, (pX - rectInfo.Left) / rectInfo.Width, rectInfo, true);
            else if (ActiveRowSepHandleShapes != null)
                MoveSeparator(RowSepLines, ActiveRowSepHandleShapes, (pY - rectInfo.Top) / rectInfo.Height, rectInfo, false);
            MoveSepStart = new Point(pX, pY);
        }

        private static void MoveSeparator(SortedDictionary<double, Shape[]> separators, Shape[] shapes, double newKey, Rect area, bool column)
        {
            if (newKey <= 0 || newKey >= 1 || separators.ContainsKey(newKey)) return;
            double oldKey = separators.FirstOrDefault(entry => ReferenceEquals(entry.Value, shapes)).Key;
            if (!separators.Remove(oldKey)) return;
            separators.Add(newKey, shapes);
            if (column) PlaceColSeparator(shapes, newKey, area);
            else PlaceRowSeparator(shapes, newKey, area);
        }

        #endregion

        #region OCR markers

        public void AddOcrWordMarker(OCRMarkerContainer markerData)
        {
            if (markerData != null) _ocrWordMarkers.Add(markerData);
        }

        public void AddOcrConfidenceMarker(OCRConfMarkerContainer markerData)
        {
            if (markerData != null) _ocrConfMarkers.Add(markerData);
        }

        public void ResetOcrWordMarkers()
        {
            _ocrWordMarkers.Clear();
        }

        public void ResetOcrConfidenceMarkers()
        {
            _ocrConfMarkers.Clear();
            CurrentConfMarkerTag = string.Empty;
        }

        /// <summary>
        /// Draws the word markers anew (frames around the recognised words).
        /// </summary>
        public void RefreshOcrWordMarkers()
        {
            foreach (Shape shape in _ocrWordShapes) _canvas.MainCanvas.Children.Remove(shape);
            _ocrWordShapes.Clear();
            foreach (OCRMarkerContainer marker in _ocrWordMarkers)
            {
                Rectangle rect = new Rectangle { Width = marker.AbsoluteWidth, Height = marker.AbsoluteHeight, Stroke = Brushes.Orange, StrokeThickness = 1, IsHitTestVisible = false };
                AddMarkerShape(rect, marker, _ocrWordShapes);
            }
        }

        /// <summary>
        /// Draws the confidence markers anew; the pointer over one shows its confidence in the coordinate box.
        /// </summary>
        public void RefreshOcrConfidenceMarkers()
        {
            foreach (Shape shape in _ocrConfShapes) _canvas.MainCanvas.Children.Remove(shape);
            _ocrConfShapes.Clear();
            foreach (OCRConfMarkerContainer marker in _ocrConfMarkers)
            {
                Rectangle rect = new Rectangle { Width = marker.AbsoluteWidth, Height = marker.AbsoluteHeight, Fill = new SolidColorBrush(Color.FromArgb(0x33, 0xFF, 0x00, 0x00)), Tag = marker };
                rect.MouseEnter += (s, e) => CurrentConfMarkerTag = marker.ConfidenceInfo;
                rect.MouseLeave += (s, e) => CurrentConfMarkerTag = string.Empty;
                AddMarkerShape(rect, marker, _ocrConfShapes);
            }
        }

        private void AddMarkerShape(Rectangle rect, OCRMarkerContainer marker, List<Shape> shapes)
        {
            Canvas.SetLeft(rect, marker.AbsolutePosX);
            Canvas.SetTop(rect, marker.AbsolutePosY);
            _canvas.MainCanvas.Children.Add(rect);
            Panel.SetZIndex(rect, _canvas.NextZIndex++);
            shapes.Add(rect);
        }

        #endregion
    }

    public static class PdfCanvasShapeExtensions
    {
        /// <summary>
        /// Bounds of an element placed on a canvas, in the coordinates of relativeTo: its Canvas.Left/Top and
        /// set Width/Height when it lies directly on that canvas (valid before the next layout pass), else the
        /// transformed layout bounds.
        /// </summary>
        public static Rect GetBounds(this FrameworkElement element, Visual relativeTo)
        {
            if (element.Parent == relativeTo)
            {
                double left = Canvas.GetLeft(element);
                double top = Canvas.GetTop(element);
                double width = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
                double height = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;
                return new Rect(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top, width, height);
            }
            if (relativeTo == null || PresentationSource.FromVisual(element) == null)
                return new Rect(0, 0, element.ActualWidth, element.ActualHeight);
            return element.TransformToVisual(relativeTo).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
        }
    }
}
