using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Gives the first value of the group as a decimal result column.
	/// </summary>
	public class FirstDecimal : First
	{
		public FirstDecimal(string colName) : base(colName)
		{
		}

		public override Type ResultColumnType
		{
			get
			{
				return typeof(DecimalColumnHandler);
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new FirstDecimal(this.ColName);
		}
	}
}
