using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Keeps every decimal in sorted order, so memory grows with the group size.
	/// </summary>
	public class MedianDecimal : BaseAggregate
	{
		protected List<decimal> Values = new List<decimal>();
		public MedianDecimal(string colName) : base(colName)
		{
		}

		public override Type ResultColumnType
		{
			get
			{
				return typeof(DecimalColumnHandler);
			}
		}

		public override string ResultNamePrefix
		{
			get
			{
				return "MEDIAN_";
			}
		}

		/// <summary>
		/// Add a new value to the aggregate
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			if (value is decimal d)
			{
				// BinarySearch returns the complement of the insertion point when the value is
				// absent. Either way, the insert keeps the list sorted.
				int index = Values.BinarySearch(d);
				Values.Insert(index >= 0 ? index : ~index, d);
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new MedianDecimal(this.ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			if (Values.Count == 0)
			{
				return null;
			}
			// For an even count this takes the upper middle value, with no averaging. For example,
			// 1, 2, 3, 4 gives index 2, so the result is 3.
			int index = Values.Count / 2;

			return Values[index];
		}
	}
}
