using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Average character count of the string values. Non-strings, nulls included, are skipped and
	/// not counted.
	/// </summary>
	public class AverageTextLength : BaseAggregate
	{
		protected decimal SumLength=0;
		protected long CountNotNull=0;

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
				return "AVG_LEN_";
			}
		}

		public AverageTextLength(string colName) : base(colName)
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
				CountNotNull++;
				// Length counts UTF-16 code units, not user-visible characters.
				SumLength += str.Length;
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new AverageTextLength(ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			// If no string was seen, the result is null.
			if (CountNotNull == 0)
			{
				return null;
			}
			// For example, "ab" and "abcd" give 6 / 2 = 3.
			return SumLength / CountNotNull;
		}
	}
}
