using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Returns the shortest string seen. On equal length the earliest string is kept.
	/// </summary>
	public class ShortestText : BaseAggregate
	{
		protected string Shortest = null;

		public override Type ResultColumnType
		{
			get
			{
				return typeof(StrVariableColumnHandler);
			}
		}

		public override string ResultNamePrefix
		{
			get
			{
				return "SHORTEST_";
			}
		}

		public ShortestText(string colName) : base(colName)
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
				// The first string seeds Shortest before the length comparison.
				if (Shortest == null)
				{
					Shortest = value.ToString();
				}
				if (str.Length < Shortest.Length)
				{
					Shortest = str;
				}
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new ShortestText(this.ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			return Shortest;
		}
	}
}
