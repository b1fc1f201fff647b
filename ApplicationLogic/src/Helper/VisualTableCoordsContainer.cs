using System.Xml.Serialization;

namespace ApplicationLogic.Helper
{


	/// <summary>
	/// Container for visual table coordinates, including column and row separators and rectangle bounds.
	/// </summary>
	[Serializable()]
	public class VisualTableCoordsContainer
	{
		/// <summary>
		/// Gets or sets the set of column separator values (0.0 to 1.0).
		/// </summary>
		public HashSet<double> ColSepValuesRelative { get; set; }

		/// <summary>
		/// Gets or sets the set of row separator values (0.0 to 1.0).
		/// </summary>
		public HashSet<double> RowSepValuesRelative { get; set; }

		/// <summary>
		/// Gets the relative top-left coordinates of the rectangle [x, y].
		/// </summary>
		public double[] RectTopLeftXY { get; set; }

		/// <summary>
		/// Gets the relative bottom-right coordinates of the rectangle [x, y].
		/// </summary>
		public double[] RectBottomRightXY { get; set; }

		/// <summary>
		/// Constructor for VisualTableCoordsContainer, initializes collections and arrays.
		/// </summary>
		public VisualTableCoordsContainer()
		{
			// Collections start empty and both corners start at (0,0), so Width and Height are 0
			// until corners are set.
			this.ColSepValuesRelative = new HashSet<double>();
			this.RowSepValuesRelative = new HashSet<double>();
			this.RectTopLeftXY = new double[] { 0, 0 };
			this.RectBottomRightXY = new double[] { 0, 0 };
		}

		/// <summary>
		/// Gets a sorted set of column separator values.
		/// </summary>
		/// <value> A sorted set of column separators. </value>
		[XmlIgnore]
		public SortedSet<double> ColSepValuesRelativeSorted
		{
			get
			{
				// A new set is built on every call; changes to it do not affect the stored
				// separators.
				SortedSet<double> set = new SortedSet<double>();
				foreach (double sep in this.ColSepValuesRelative)
				{
					set.Add(sep);
				}
				return set;
			}
		}

		/// <summary>
		/// Gets a sorted set of row separator values.
		/// </summary>
		/// <value> A sorted set of row separators. </value>
		[XmlIgnore]
		public SortedSet<double> RowSepValuesRelativeSorted
		{
			get
			{
				SortedSet<double> set = new SortedSet<double>();
				foreach (double sep in this.RowSepValuesRelative)
				{
					set.Add(sep);
				}
				return set;
			}
		}

		/// <summary>
		/// Gets the number of column separators.
		/// </summary>
		public int ColSepCount
		{
			get
			{
				if (this.ColSepValuesRelative == null)
				{
					return 0;
				}
				return this.ColSepValuesRelative.Count;
			}
		}

		/// <summary>
		/// Gets the number of row separators.
		/// </summary>
		public int RowSepCount
		{
			get
			{
				if (this.RowSepValuesRelative == null)
				{
					return 0;
				}
				return this.RowSepValuesRelative.Count;
			}
		}

		/// <summary>
		/// Gets the relative rectangle width.
		/// </summary>
		public double Width
		{
			get
			{
				// This is not clamped. If the corners are set in the wrong order, the width is
				// negative.
				return RectBottomRightXY[0] - RectTopLeftXY[0];
			}
		}

		/// <summary>
		/// Gets the relative rectangle height.
		/// </summary>
		public double Height
		{
			get
			{
				// This is negative if the top-left Y is below the bottom-right Y.
				return RectBottomRightXY[1] - RectTopLeftXY[1];
			}
		}

		/// <summary>
		/// Adds a column separator if valid (between 0.0 and 1.0).
		/// </summary>
		/// <param name="val"> Column separator value. </param>
		public void AddColSepValue(double val)
		{
			// Only values strictly inside (0,1) are kept, so 0 and 1, the outer edges, are
			// silently ignored. Duplicates collapse in the HashSet.
			if (double.IsNaN(val) || double.IsInfinity(val) || val <= 0 || val >= 1)
			{
				return;
			}
			this.ColSepValuesRelative.Add(val);
		}

		/// <summary>
		/// Adds a row separator if valid (between 0.0 and 1.0).
		/// </summary>
		/// <param name="val"> Row separator value. </param>
		public void AddRowSepValue(double val)
		{
			if (double.IsNaN(val) || double.IsInfinity(val) || val <= 0 || val >= 1)
			{
				return;
			}
			this.RowSepValuesRelative.Add(val);
		}

		/// <summary>
		/// Sets the top-left coordinates if valid (between 0.0 and 1.0).
		/// </summary>
		/// <param name="valX"> X-coordinate. </param>
		/// <param name="valY"> Y-coordinate. </param>
		public void SetTopLeftXY(double valX, double valY)
		{
			// Corners accept the closed range [0,1], unlike separators. If either axis is invalid,
			// neither coordinate changes.
			if ((double.IsNaN(valX) || double.IsInfinity(valX) || valX < 0 || valX > 1) || (double.IsNaN(valY) || double.IsInfinity(valY) || valY < 0 || valY > 1))
			{
				return;
			}
			this.RectTopLeftXY[0] = valX;
			this.RectTopLeftXY[1] = valY;
		}

		/// <summary>
		/// Sets the bottom-right coordinates if valid (between 0.0 and 1.0).
		/// </summary>
		/// <param name="valX"> X-coordinate. </param>
		/// <param name="valY"> Y-coordinate. </param>
		public void SetBottomRightXY(double valX, double valY)
		{
			if ((double.IsNaN(valX) || double.IsInfinity(valX) || valX < 0 || valX > 1) || (double.IsNaN(valY) || double.IsInfinity(valY) || valY < 0 || valY > 1))
			{
				return;
			}
			this.RectBottomRightXY[0] = valX;
			this.RectBottomRightXY[1] = valY;
		}

		/// <summary>
		/// Gets column separators as absolute coordinates based on the given width.
		/// </summary>
		/// <param name="absWidth"> Absolute width. </param>
		/// <returns> Sorted set of absolute column separator coordinates. </returns>
		public SortedSet<double> GetAbsoluteColSepValues(double absWidth)
		{
			SortedSet<double> set = new SortedSet<double>();
			// Only NaN is rejected; an infinite or negative width still scales every separator.
			if (double.IsNaN(absWidth))
			{
				return set;
			}
			foreach (double sep in this.ColSepValuesRelative)
			{
				// Example: a separator of 0.25 with width 800 gives 200. Separators that coincide
				// after scaling collapse to one entry.
				set.Add(sep * absWidth);
			}
			return set;
		}

		/// <summary>
		/// Gets row separators as absolute coordinates based on the given height.
		/// </summary>
		/// <param name="absHeight"> Absolute height. </param>
		/// <returns> Sorted set of absolute row separator coordinates. </returns>
		public SortedSet<double> GetAbsoluteRowSepValues(double absHeight)
		{
			SortedSet<double> set = new SortedSet<double>();
			if (double.IsNaN(absHeight))
			{
				return set;
			}
			foreach (double sep in this.RowSepValuesRelative)
			{
				set.Add(sep * absHeight);
			}
			return set;
		}

		/// <summary>
		/// Gets the rectangle width as an absolute value based on the given width.
		/// </summary>
		/// <param name="absWidth"> Absolute width. </param>
		/// <returns> Absolute rectangle width. Returns 0 if inputs are invalid. </returns>
		public double GetAbsoluteRectWidth(double absWidth)
		{
			// Returns 0 for NaN inputs; infinite widths still pass through to the product.
			if (double.IsNaN(absWidth) || double.IsNaN(RectBottomRightXY[0]) || double.IsNaN(RectTopLeftXY[0]))
			{
				return 0;
			}
			return (RectBottomRightXY[0] - RectTopLeftXY[0]) * absWidth;
		}

		/// <summary>
		/// Gets the rectangle height as an absolute value based on the given height.
		/// </summary>
		/// <param name="absHeight"> Absolute height. </param>
		/// <returns> Absolute rectangle height. Returns 0 if inputs are invalid. </returns>
		public double GetAbsoluteRectHeight(double absHeight)
		{
			if (double.IsNaN(absHeight) || double.IsNaN(RectBottomRightXY[1]) || double.IsNaN(RectTopLeftXY[1]))
			{
				return 0;
			}
			return (RectBottomRightXY[1] - RectTopLeftXY[1]) * absHeight;
		}
	}
}
