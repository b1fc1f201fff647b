using System;
using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Population standard deviation, using the divisor n. Long inputs are converted to decimal.
	/// </summary>
	public class SDNumber : BaseAggregate
	{
		protected decimal Sum = 0;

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
				return "SD_";
			}
		}

		protected List<decimal> Values = new List<decimal>();

		public SDNumber(string colName) : base(colName)
		{
		}

		/// <summary>
		/// Add a new value to the aggregate
		/// </summary>
		/// <param name="value">The value to be added to the aggregate</param>
		public override void AddValue(object? value)
		{
			if (value is long l)
			{
				value = (decimal)l;
			}
			if (value is decimal d)
			{
				Values.Add(d);
				Sum += d;
			}
		}

		/// <summary>
		/// Clone the Aggregate
		/// </summary>
		/// <returns>A clone of the Aggregate</returns>
		public override BaseAggregate Clone()
		{
			return new SDNumber(this.ColName);
		}

		/// <summary>
		/// Get the result.
		/// </summary>
		/// <returns>The Aggregate result</returns>
		public override object? GetResultValue()
		{
			if (Values.Count == 0)
			{
				return null;
			}

			// A single value gives 0 as a boxed int.
			if (Values.Count == 1)
			{
				return 0;
			}

			// For example, 2, 4 and 6 give a squared-deviation sum of 8. The result is sqrt(8 /
			// 3), about 1.633.
			decimal avg = Sum / Values.Count;

			long n = Values.Count;

			decimal partialSum = 0;

			for (int i = 0; i < Values.Count; i++)
			{
				decimal val = Values[i];
				partialSum += (val - avg) * (val - avg);
			}

			// The square root is computed in double and cast back to decimal.
			return (decimal)Math.Sqrt((double)(partialSum / n));
		}
	}
}
