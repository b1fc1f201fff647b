using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Gives the first value of the group as a cached text result column.
	/// </summary>
	public class FirstText : First
	{
		public FirstText(string colName) : base(colName)
		{
		}

		public override Type ResultColumnType
		{
			get
			{
				return typeof(CachedStrVariableColumnHandler);
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new FirstText(this.ColName);
		}
	}
}
