using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Gives the last value of the group as a long result column.
	/// </summary>
	public class LastLong : Last
	{
		public LastLong(string colName) : base(colName)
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
			return new LastLong(this.ColName);
		}
	}
}
