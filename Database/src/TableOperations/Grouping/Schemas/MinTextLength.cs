using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Tracks the smallest string length. The result is null when no string was seen.
	/// </summary>
	public class MinTextLength : BaseAggregate
	{
		protected long? Min = null;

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

		public MinTextLength(string colName) : base(colName)
		{
		}

		/// <summary>
		/// Add a new value to the aggregate
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			if (value is string str)
			{
				long length = str.Length;
				// long.MaxValue is above every possible length, so the first string always sets
				// Min.
				Min = Math.Min(length, Min ?? long.MaxValue);
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new MinTextLength(ColName);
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
