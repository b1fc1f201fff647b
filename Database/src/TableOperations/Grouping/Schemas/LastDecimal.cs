using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Gives the last value of the group as a decimal result column.
	/// </summary>
	public class LastDecimal : Last
	{
		public LastDecimal(string colName) : base(colName)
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
			return new LastDecimal(this.ColName);
		}
	}
}
