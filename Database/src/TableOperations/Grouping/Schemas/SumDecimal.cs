using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Accepts both decimal and long values and returns a decimal total.
	/// </summary>
	public class SumDecimal : BaseAggregate
	{
		protected decimal? Sum = null;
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
				return "SUM_";
			}
		}


		public SumDecimal(string colName) : base(colName)
		{
		}

		/// <summary>
		/// Add a new value to the aggregate.
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			// Sum becomes 0 on the first call even when the value is null or non-numeric. So the
			// result is null only if no row was added.
			if (Sum == null)
			{
				Sum = 0;
			}

			if (value is decimal d)
			{
				Sum = Sum + d;
			}
			else if (value is long l)
			{
				// The long is widened to decimal before it is added.
				Sum = Sum + l;
			}
		}

		/// <summary>
		/// Clone the Aggregate 
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new SumDecimal(this.ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			return Sum;
		}
	}
}
