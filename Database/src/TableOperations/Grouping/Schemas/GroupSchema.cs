using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Grouping.Schemas
{
	public class GroupSchema
	{
		/// <summary>
		/// Indices[i] is the position, among the distinct selected columns, of the column read by
		/// Aggregates[i]. It is filled by CreateIndexMapping.
		/// </summary>
		List<int> Indices;
		public List<BaseAggregate> Aggregates;
		object[] GroupValues;

		public GroupSchema()
		{
			Indices = new List<int>();
			Aggregates = new List<BaseAggregate>();
		}

		/// <summary>
		/// Set the Values of the grouping columns
		/// </summary>
		/// <param name="values">An array of the column values</param>
		public void SetGroupValues(object[] values)
		{
			// The values are copied, so a caller may reuse or change its array after this call.
			GroupValues = new object[values.Length];
			Array.Copy(values, GroupValues, GroupValues.Length);
		}

		/// <summary>
		/// Get how many input columns there are
		/// </summary>
		/// <returns>The number of input columns</returns>
		public int GetInputColumnCount()
		{
			// Aggregates that read the same column count once. For example, SUM(a), MAX(a) and
			// MIN(b) give 2.
			HashSet<string> colNames = new HashSet<string>();
			foreach (BaseAggregate agg in Aggregates)
			{
				colNames.Add(agg.ColName);
			}

			return colNames.Count;
		}

		/// <summary>
		/// Create indices for each aggregate
		/// </summary>
		public void CreateIndexMapping()
		{
			// This must run after every aggregate has been added and before AddValues. Otherwise
			// Indices is empty or stale, and values go to the wrong aggregates.
			List<int> indices = new List<int>();

			List<string> selectedColNames = GetSelectedColumnNames();
			foreach (BaseAggregate agg in Aggregates)
			{
				// Column names are matched with ordinal, case-sensitive string equality.
				int colIndex = selectedColNames.FindIndex((string s) => { return s.Equals(agg.ColName); });
				if (colIndex == -1)
				{
					throw new ArgumentException("No input column " + agg.ColName + " exists in the mapping");
				}

				indices.Add(colIndex);
			}
			Indices = indices;
		}

		/// <summary>
		/// Add a new row to the group
		/// </summary>
		/// <param name="values">The column values of the row</param>
		public void AddValues(object[] values)
		{
			// The row must be laid out in GetSelectedColumnNames order, because Indices point into
			// that order.
			for (int i = 0; i < Aggregates.Count; i++)
			{
				object value = values[Indices[i]];
				Aggregates[i].AddValue(value);
			}
		}

		/// <summary>
		/// Get the results after adding all of the rows
		/// </summary>
		/// <returns>An array of resulting values</returns>
		public object[] GetResultValues()
		{
			object[] results = new object[Aggregates.Count];
			for (int i = 0; i < Aggregates.Count; i++)
			{
				results[i] = Aggregates[i].GetResultValue();
			}
			return results;
		}

		/// <summary>
		/// Get the Group values
		/// </summary>
		/// <returns>An array of the values of the group</returns>
		public object[] GetGroupValues()
		{
			return GroupValues;
		}


		/// <summary>
		/// Get the column handlers for the results
		/// </summary>
		/// <returns>A list of column handlers for the results</returns>
		public List<BaseColumnHandler> GetResultColumns()
		{
			List<BaseColumnHandler> results = new List<BaseColumnHandler>();
			foreach (BaseAggregate agg in Aggregates)
			{
				BaseColumnHandler col = agg.GetColumn();
				// Two aggregates can produce the same result name. FindName gets a distinct name
				// for each before the column is added.
				col.Name = ColumnHelper.FindName(col.Name, results);
				results.Add(col);
			}
			return results;
		}

		/// <summary>
		/// Get the Column names.
		/// </summary>
		/// <returns>A list of the distinct input column names</returns>
		public List<string> GetSelectedColumnNames()
		{
			// First-seen order is kept. The row layout and the index mapping both depend on this
			// order.
			List<string> colNames = new List<string>();
			HashSet<string> used = new HashSet<string>();

			foreach (BaseAggregate agg in Aggregates)
			{
				if (used.Contains(agg.ColName))
				{
					continue;
				}

				used.Add(agg.ColName);
				colNames.Add(agg.ColName);
			}
			return colNames;
		}

		/// <summary>
		/// Each aggregate is cloned fresh, with no accumulated values, and Indices is copied.
		/// GroupValues is not carried over.
		/// </summary>
		public GroupSchema Clone()
		{
			GroupSchema clone = new GroupSchema();
			foreach (BaseAggregate agg in Aggregates)
			{
				clone.Aggregates.Add(agg.Clone());
			}

			foreach (int index in Indices)
			{
				clone.Indices.Add(index);
			}

			return clone;
		}
	}
}
