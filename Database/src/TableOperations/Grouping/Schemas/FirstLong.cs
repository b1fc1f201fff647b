using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Gives the first value of the group as a long result column.
	/// </summary>
	public class FirstLong : First
	{
		public FirstLong(string colName) : base(colName)
		{
		}

		public override Type ResultColumnType
		{
			get
			{
				return typeof(LongColumnHandler);
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new FirstLong(this.ColName);
		}
	}
}
