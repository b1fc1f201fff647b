using System;
using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
	/// <summary>
	/// Sample standard deviation, using the divisor n - 1. Long inputs are converted to decimal,
	/// and other types are ignored.
	/// </summary>
	public class SampleSDNumber : BaseAggregate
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

		public SampleSDNumber(string colName) : base(colName)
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
			return new SampleSDNumber(this.ColName);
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

			// A single value gives 0 and avoids dividing by n - 1 = 0. That 0 is a boxed int, not
			// a decimal.
			if (Values.Count == 1)
			{
				return 0;
			}

			// Two passes: first the mean, then the squared deviations. For example, 2, 4 and 6
			// give mean 4, sum 8, 8 / 2 = 4, so the result is 2.
			decimal avg = Sum / Values.Count;

			long n = Values.Count - 1;

			decimal partialSum = 0;

			for (int i = 0; i < Values.Count; i++)
			{
				decimal val = Values[i];
				partialSum += (val - avg) * (val - avg);
			}

			// The square root is taken in double, so very large decimal values lose precision in
			// the result.
			return (decimal)Math.Sqrt((double)(partialSum / n));
		}
	}
}
