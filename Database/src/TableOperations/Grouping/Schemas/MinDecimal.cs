using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Only decimal inputs take part. The result is null if no decimal arrives.
	/// </summary>
	public class MinDecimal : BaseAggregate
	{
		protected decimal? Min = null;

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
				return "MIN_";
			}
		}


		public MinDecimal(string colName) : base(colName)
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
				// The first decimal seeds Min, so no sentinel value is needed.
				if (Min == null)
				{
					Min = d;
				}

				if (d < Min)
				{
					Min = d;
				}
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			// The clone starts empty and does not copy the current Min.
			return new MinDecimal(this.ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			return Min;
		}
	}
}
