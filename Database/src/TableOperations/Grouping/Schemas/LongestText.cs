using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Returns the longest string seen. On equal length the earliest string is kept, because the
	/// comparison is strict.
	/// </summary>
	public class LongestText : BaseAggregate
	{
		protected string Longest = null;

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
				return "LONGEST_";
			}
		}
		public LongestText(string colName) : base(colName)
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
				// The first string seeds Longest so that the length comparison below has something
				// to compare against.
				if (Longest == null)
				{
					Longest = value.ToString();
				}
				if (str.Length > Longest.Length)
				{
					Longest = str;
				}
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new LongestText(this.ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			return Longest;
		}
	}
}
