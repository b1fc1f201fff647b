using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Tracks the greatest string length. The result is null when no string was seen.
	/// </summary>
	public class MaxTextLength : BaseAggregate
	{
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


		public MaxTextLength(string colName) : base(colName)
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
				// -1 is below every possible length, so the first string always sets Max.
				Max = Math.Max(length, Max ?? -1);
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new MaxTextLength(ColName);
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
