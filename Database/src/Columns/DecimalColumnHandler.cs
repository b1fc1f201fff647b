/*
 * Stores a column of decimal values with DecimalWriter and reads them through DecimalReader,
 * mapping rows through the IndexSet in the same cycle as the date handler. Null is kept as
 * decimal.MinValue and returned as DBNull. StartWriting fixes the thousands separator, decimal
 * separator and currency symbol from the culture or DataFormat. WriteValue(string) relies on those
 * to normalise text before parsing, so StartWriting must run first. CalcStats scans the rows for
 * min, max, sum, average and value groups, and sort keys encode each value as a floor and a
 * fraction in 16 bytes that compare byte by byte.
 */
using Database.Exceptions;
using IO.Reader;
using IO.Writer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Database.Sets;

namespace Database.Columns
{
	public sealed class DecimalColumnHandler : NumberColumnHandler
	{
		public override Type DataType => typeof(decimal);

		public override bool IsReading => Reader != null;

		/// <summary>
		/// Set by StartWriting; in text input this separator is replaced with "." before parsing.
		/// </summary>
		public string DecimalSeparator = ".";

		private DecimalReader Reader;
		private DecimalWriter Writer;

		/// <summary>
		/// Source of the separators and currency symbol read in StartWriting; SetCulture must be
		/// called before StartWriting to take effect.
		/// </summary>
		private CultureInfo useCulture = CultureInfo.CurrentCulture;

		public DecimalColumnHandler(string name, BaseIndexSet index, DataSet data = null) : base(name, data, index)
		{
		}

		public DecimalColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
		{
		}

		public void SetCulture(CultureInfo cult)
		{
			useCulture = cult;
		}

		public override void FinishReading()
		{
			if(Reader != null)
			{
				Reader.Close();
				Reader = null;
			}
			IndexSet.Finish();
		}

		public override object GetValueAt(int index)
		{
			currentIndex = index + 1;
			int readIndex = IndexSet.IndexAt(index);
			if(readIndex == -1) return DBNull.Value;

			decimal content = Reader.ReadAt(readIndex);
			// decimal.MinValue is the null sentinel, so that value itself always reads back as
			// DBNull.
			return content == decimal.MinValue ? DBNull.Value : content;
		}

		public override string GetValueAt(int index, string formatString)
		{
			object value = GetValueAt(index);

			return value is decimal d ? d.ToString(formatString) : "";
		}

		public override void StartReading()
		{
			if(DataSet == null) throw new NullReferenceException("Column has no attatched DataSet");
			if(Reader != null) throw new IOException("Column " + Name + " is already reading");
			int bufferSize = (int)(10000d * GetBufferSizeMulti());
			// Buffer is 10000 times the multiplier for sorted index sets and 100 for unsorted
			// ones.
			if(!IndexSet.IsSorted) bufferSize = 100;

			Reader = new DecimalReader(DataSet.GetDataLocation(ParentTable.Database), bufferSize, !IndexSet.IsSorted);
			currentIndex = 0;
			ValueCount = Reader.Count();
		}

		public override string StartWriting(int buffersize = 1000)
		{
			ThousandsSeparator = useCulture.NumberFormat.NumberGroupSeparator;
			DecimalSeparator = useCulture.NumberFormat.NumberDecimalSeparator;
			CurrencySymbol = useCulture.NumberFormat.CurrencySymbol;
			// A DataFormat overrides the culture with its first two characters: ".," makes "." the
			// thousands and "," the decimal separator. It needs at least two characters, and the
			// currency symbol still comes from the culture.
			if(!string.IsNullOrEmpty(DataFormat))
			{
				ThousandsSeparator = DataFormat[0].ToString();
				DecimalSeparator = DataFormat[1].ToString();
			}

			string dataPath = Path.Combine(ParentTable.DataPath,ID.ToString());
			if(Writer != null) throw new IOException("Column " + Name + " is already writing");
			Writer = new DecimalWriter(dataPath, buffersize);
			return dataPath;
		}

		public override string FinishWriting(bool useResultAsNewDataSet)
		{
			if(Writer != null)
			{
				var outputPath = Writer.GetDataPath();
				string relPath = Path.Combine(ParentTable.ID.ToString(), Path.GetFileName(outputPath));
				if(useResultAsNewDataSet)
				{
					// When requested, the column switches to the written file under the table ID
					// folder, with FULL_INDEX and the written count.
					DataSet = new DataSet(relPath);
					IndexSet = ParentTable.Database.FULL_INDEX;
					ValueCount = Writer.Count();
				}
				Writer.Close();
				Writer = null;

				return outputPath;
			}
			return "";
		}

		public override void WriteValue(object value)
		{
			try
			{
				// Null and DBNull become the sentinel; other values go through Convert.ToDecimal,
				// so text here is read in the current culture, not with the separators from
				// StartWriting.
				if(value == null || value.Equals(DBNull.Value)) value = decimal.MinValue;
				Writer.Write(Convert.ToDecimal(value));
			}
			catch(Exception ex)
			{
				throw new WriteException(value, this, Writer.Count(), ex);
			}
		}

		public override void WriteValue(string value)
		{
			try
			{
				if(string.IsNullOrWhiteSpace(value)) WriteValue(DBNull.Value);
				else
				{
					// With de-DE separators, "1.234,50 €" loses its space, gets "¤" for "€", drops
					// "." and turns "," into ".", leaving "1234.50¤", which parses as 1234.50.
					// Thousands are removed before the decimal separator is replaced; the other
					// order would strip a decimal "." turned from ",".
					value = WhiteSpace.Replace(value, "");
					// Known currency signs become "¤", the invariant culture's currency symbol,
					// which NumberStyles.Any accepts.
					value = value.Replace("€", "¤")
						 .Replace("$", "¤")
						 .Replace(CurrencySymbol, "¤")
						 .Replace(ThousandsSeparator, "")
						 .Replace(DecimalSeparator, ".");
					WriteValue(decimal.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture));
				}
			}
			catch(Exception ex)
			{
				throw new WriteException(value, this, Writer.Count(), ex);
			}
		}

		public override BaseColumnHandler FromIndexSet(IndexSet set)
		{
			// Uses the given index set and a cloned DataSet, without copying ValueCount.
			return new DecimalColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };
		}

		public override BaseColumnHandler Clone()
		{
			return new DecimalColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
		}

		internal override BaseColumnHandler CloneWithoutIndex()
		{
			return new DecimalColumnHandler(Name, null, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
		}

		public override ColumnStatistics CalcStats()
		{
			var values = new ColumnStatistics();

			decimal minValue = decimal.MaxValue;
			decimal maxValue = decimal.MinValue;
			decimal sum = 0;
			int countNull = 0;
			int countRead = 0;

			var groups = new Dictionary<object, int>();

			DateTime time = DateTime.Now;

			StartReading();
			for(int i = 0; i < Count(); i++)
			{
				// Null rows arrive as DBNull and are grouped under that key too.
				object value = GetNextValue();
				countRead++;
				if(groups.ContainsKey(value))
				{
					groups[value] += 1;
				}
				else
				{
					groups.Add(value, 1);
				}

				if(value is decimal)
				{
					decimal inputValue = (decimal)value;
					sum += inputValue;
					// Starting values let the first non-null decimal replace both min and max.
					minValue = Math.Min(minValue, inputValue);
					maxValue = Math.Max(maxValue, inputValue);
				}
				else
				{
					countNull++;
				}
				if(ParentTable.Database.CancelCallback(i, 0, Count(), time)) break; // takes too long
			}
			FinishReading();
			if(countNull == countRead)
			{
				values.MinValue = "<NULL>";
				values.MaxValue = "<NULL>";
				values.SumValue = "<NULL>";
				values.AvgValue = "<NULL>";
			}
			else
			{
				values.MinValue = minValue.ToString("#,##0.##");
				values.MaxValue = maxValue.ToString("#,##0.##");
				values.SumValue = sum.ToString("#,##0.##");
				// The divisor is the number of non-null values read, at least 1 in this branch: a
				// sum of 10 over 4 rows with 1 null gives 3.33. All figures use the current
				// culture's marks.
				values.AvgValue = (sum / (countRead - countNull)).ToString("#,##0.##");
			}
			values.CountNull = countNull.ToString("#,##0");
			// Total row count, even if the scan was cancelled.
			values.Count = Count();

			values.TransformReduceAndSortData(groups);

			return values;
		}

		protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict)
		{
			byte[] bytes = new byte[16];
			if(value is decimal decValue)
			{
				// The value is written with 17 fraction digits and split into a whole part and a
				// fraction scaled by 10^17; digits past the 17th are rounded away in the key.
				var splitString = decValue.ToString("0.00000000000000000", CultureInfo.InvariantCulture).Split(".");

				var part1Long = long.Parse(splitString[0]);
				var part2Long = long.Parse(splitString[1]);
				// A negative value with a fraction becomes its floor plus a positive fraction:
				// -1.25 gives -1 and 25000000000000000, then -2 and 75000000000000000. -0.5 parses
				// "-0" as 0 and becomes -1 and 50000000000000000.
				if(decValue < 0 && part2Long != 0)
				{
					part1Long -= 1;
					part2Long = 100000000000000000 - part2Long;
				}

				var part1bytes = BitConverter.GetBytes(part1Long);
				var part2bytes = BitConverter.GetBytes(part2Long);

				// Descending inverts every bit of both parts; the top-bit flip below still
				// applies, so the result is the ascending key inverted.
				if(!ascending)
				{
					for(int i = 0; i < 8; i++)
					{
						part1bytes[i] ^= byte.MaxValue;
						part2bytes[i] ^= byte.MaxValue;
					}
				}

				// Big-endian order puts the most significant byte first for byte-wise comparison.
				if(BitConverter.IsLittleEndian)
				{
					Array.Reverse(part1bytes);
					Array.Reverse(part2bytes);
				}
				// Flipping the top bit turns two's-complement order into unsigned byte order, so
				// negative whole parts sort first. A negative value is split into its floor and a
				// non-negative fraction, so the fractional part needs no flip.
				part1bytes[0] ^= 0x80;

				// Whole part fills bytes 0–7 and fraction bytes 8–15, so the fraction only decides
				// between equal whole parts.
				Array.Copy(part1bytes, 0, bytes, 0, 8);
				Array.Copy(part2bytes, 0, bytes, 8, 8);

				return bytes;
			}

			// Null gives 16 zero bytes ascending and all 0xFF descending, placing it no later than
			// any value in ascending order and no earlier in descending order.
			if(!ascending)
			{
				for(int i = 0; i < bytes.Length; i++)
				{
					bytes[i] = byte.MaxValue;
				}
			}

			return bytes;
		}

		protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict)
		{
			if(value is decimal decValue)
			{
				// Same encoding as the array overload, written into span from start through start
				// + 15.
				var splitString = decValue.ToString("0.00000000000000000", CultureInfo.InvariantCulture).Split(".");

				var part1Long = long.Parse(splitString[0]);
				var part2Long = long.Parse(splitString[1]);
				if(decValue < 0 && part2Long != 0)
				{
					part1Long -= 1;
					part2Long = 100000000000000000 - part2Long;
				}

				Span<byte> part1 = stackalloc byte[8];
				Span<byte> part2 = stackalloc byte[8];
				BitConverter.TryWriteBytes(part1, part1Long);
				BitConverter.TryWriteBytes(part2, part2Long);

				if(!ascending)
				{
					// Inverts all 8 bytes of each part, as the loop in the array overload does.
					part1[0] ^= byte.MaxValue;
					part1[1] ^= byte.MaxValue;
					part1[2] ^= byte.MaxValue;
					part1[3] ^= byte.MaxValue;
					part1[4] ^= byte.MaxValue;
					part1[5] ^= byte.MaxValue;
					part1[6] ^= byte.MaxValue;
					part1[7] ^= byte.MaxValue;

					part2[0] ^= byte.MaxValue;
					part2[1] ^= byte.MaxValue;
					part2[2] ^= byte.MaxValue;
					part2[3] ^= byte.MaxValue;
					part2[4] ^= byte.MaxValue;
					part2[5] ^= byte.MaxValue;
					part2[6] ^= byte.MaxValue;
					part2[7] ^= byte.MaxValue;
				}

				if(BitConverter.IsLittleEndian)
				{
					part1.Reverse();
					part2.Reverse();
				}
				part1[0] ^= 0x80;
				for(var i = 0; i < 8; i++)
				{
					span[i + start] = part1[i];
				}
				for(var i = 0; i < 8; i++)
				{
					span[i + 8 + start] = part2[i];
				}
				return;
			}
			// Null fill: zeros ascending, 0xFF descending.
			for(var i = 0; i < 16; i++)
			{
				span[i + start] = ascending ? (byte)0 : byte.MaxValue;
			}
		}

		public override int GetSortBytesLenght()
		{
			// 8 bytes of whole part plus 8 of fraction.
			return 16;
		}
	}
}
