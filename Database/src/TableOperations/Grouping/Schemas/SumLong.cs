using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Only long values count. A group with no long values gives null rather than 0.
	/// </summary>
	public class SumLong : BaseAggregate
	{
		protected long? Sum = null;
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
				return "SUM_";
			}
		}

		public SumLong(string colName) : base(colName)
		{
		}

		/// <summary>
		/// Add a new value to the aggregate.
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			if (value is long d)
			{
				if (Sum == null)
				{
					Sum = 0;
				}

				// The addition is unchecked long arithmetic unless the project enables checked
				// overflow.
				Sum = Sum + d;
			}
		}

		/// <summary>
		/// Clone the Aggregate 
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new SumLong(this.ColName);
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
