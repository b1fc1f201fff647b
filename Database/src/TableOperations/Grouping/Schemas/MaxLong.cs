using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Only long inputs take part. Decimals and nulls are ignored, and the result is null if no
	/// long arrives.
	/// </summary>
	public class MaxLong : BaseAggregate
	{
		public MaxLong(string colName) : base(colName)
		{
		}

		protected long? Max = null;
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
				return "MAX_";
			}
		}

		/// <summary>
		/// Add a new value to the aggregate
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			if (value is long d)
			{
				// The first long seeds Max, so even long.MinValue can be the result.
				if (Max == null)
				{
					Max = d;
				}

				if (d > Max)
				{
					Max = d;
				}
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			// The clone starts empty and does not copy the current Max.
			return new MaxLong(this.ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			return Max;
		}
	}
}
