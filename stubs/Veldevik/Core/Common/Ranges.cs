// Stand-in for the Veldevik editor core (Veldevik.Common): text ranges in (column, line) points.
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>A text range from StartPoint to EndPoint; X is the column, Y the line (both zero-based).</summary>
    public interface IRange
    {
        Point StartPoint { get; set; }

        Point EndPoint { get; set; }

        // Added for the WPF find results (010).
        object Clone();

        // Added for the WPF debug editor (005): a range that starts where it ends holds no text.
        bool IsEmpty => StartPoint == EndPoint;
    }

    public class Range : IRange
    {
        public object Clone() => MemberwiseClone();

        public Range()
        {
        }

        public Range(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Range(int startX, int startY, int endX, int endY)
            : this(new Point(startX, startY), new Point(endX, endY))
        {
        }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        /// <summary>
        /// Moves <paramref name="pos"/> for an edit at (<paramref name="x"/>, <paramref name="y"/>) that inserted
        /// <paramref name="deltaY"/> lines (removed, when negative) and <paramref name="deltaX"/> columns on that line.
        /// A position before the edit stays; one at or after it moves. Returns whether it moved.
        /// </summary>
        public static bool UpdatePos(int x, int y, int deltaX, int deltaY, ref Point pos)
        {
            if (pos.Y < y || (pos.Y == y && pos.X < x))
                return false;
            var old = pos;
            if (pos.Y == y)
                pos.X = System.Math.Max(x, pos.X + deltaX);
            pos.Y = System.Math.Max(y, pos.Y + deltaY);
            return pos != old;
        }

        public override string ToString() => $"({StartPoint.X},{StartPoint.Y})-({EndPoint.X},{EndPoint.Y})";
    }

    public interface IRangeList : IList<IRange>
    {
    }

    public class RangeList : List<IRange>, IRangeList
    {
        /// <summary>Copies the ranges into <paramref name="ranges"/>.</summary>
        public int GetRanges(IList<IRange> ranges)
        {
            foreach (var range in this)
                ranges.Add(range);
            return Count;
        }
    }

    public interface IFileRange : IRange
    {
        string FileName { get; set; }

        string Text { get; set; }

        // Added for the WPF find results (010): the source line shown with a hit.
        string SourceText => Text;
    }

    public class FileRange : Range, IFileRange
    {
        public FileRange(Point startPoint, Point endPoint, string fileName, string text)
            : base(startPoint, endPoint)
        {
            FileName = fileName;
            Text = text;
        }

        public string FileName { get; set; }

        public string Text { get; set; }
    }
}
