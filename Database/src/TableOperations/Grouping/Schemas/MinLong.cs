using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Only long inputs take part. The result is null if no long arrives.
	/// </summary>
	public class MinLong : BaseAggregate
	{
		protected long? Min = null;
		public MinLong(string colName) : base(colName)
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
				return "MIN_";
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
				// The first long seeds Min, so even long.MaxValue can be the result.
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
			return new MinLong(this.ColName);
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
