using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Long and decimal inputs are both averaged as decimal. Any other type, null included, is
	/// skipped and not counted.
	/// </summary>
	public class AverageNumber : BaseAggregate
	{
		protected decimal Sum = 0;
		protected long CountNotNull = 0;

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
				return "AVG_";
			}
		}

		public AverageNumber(string colName) : base(colName)
		{
		}

		/// <summary>
		/// Add a new value to the aggregate
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			if (value is long l)
			{
				Sum += (decimal)l;
				CountNotNull++;
			}
			else if (value is decimal d)
			{
				Sum += d;
				CountNotNull++;
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new AverageNumber(this.ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			// If no numeric value was seen, the result is null rather than a division by zero.
			if (CountNotNull == 0)
			{
				return null;
			}
			// For example, inputs 1, 2 and null give 3 / 2 = 1.5.
			return Sum / CountNotNull;
		}
	}
}
