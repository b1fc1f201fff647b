using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Only decimal inputs take part. Longs and nulls are ignored, and the result is null if no
	/// decimal arrives.
	/// </summary>
	public class MaxDecimal : BaseAggregate
	{
		protected decimal? Max = null;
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
				return "MAX_";
			}
		}


		public MaxDecimal(string colName) : base(colName)
		{
		}

		/// <summary>
		/// Add a new value to the aggregate
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			if (value is decimal d)
			{
				// The first decimal seeds Max, so negative values are handled with no sentinel.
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
			return new MaxDecimal(ColName);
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
