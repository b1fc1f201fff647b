using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Keeps the most recent value passed in, null included. A trailing null row therefore makes
	/// the result null.
	/// </summary>
	abstract public class Last : BaseAggregate
	{
		object? LastValue;
		protected Last(string colName) : base(colName)
		{
		}

		public override string ResultNamePrefix
		{
			get
			{
				return "LAST_";
			}
		}

		/// <summary>
		/// Add a new value to the aggregate
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			// The value is overwritten on every row, so the final result depends on row order.
			this.LastValue = value;
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			return LastValue;
		}
	}
}
