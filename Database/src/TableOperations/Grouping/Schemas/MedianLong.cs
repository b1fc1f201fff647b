using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Keeps every long in sorted order, so memory grows with the group size.
	/// </summary>
	public class MedianLong : BaseAggregate
	{
		protected List<long> Values = new List<long>();
		public MedianLong(string colName) : base(colName)
		{
		}

		public override Type ResultColumnType
		{
			get
			{
				return typeof(LongColumnHandler);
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
			if (value is long l)
			{
				// BinarySearch returns the complement of the insertion point when the value is
				// absent. Either way, the insert keeps the list sorted.
				int index = Values.BinarySearch(l);
				Values.Insert(index >= 0 ? index : ~index, l);
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new MedianLong(this.ColName);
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
			// For an even count this takes the upper middle value. For example, 10, 20, 30, 40
			// gives 30.
			int index = Values.Count / 2;

			return Values[index];
		}
	}
}
