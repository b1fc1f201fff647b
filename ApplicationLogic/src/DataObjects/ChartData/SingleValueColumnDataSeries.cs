/*
 * Turns one table column of a project into single-value chart points, labelled by other columns of
 * the same table or by row index. GetSeriesPoints resolves the reference to a table, checks the
 * label columns, joins the label columns and the value column into one column connector, reads up
 * to the requested number of rows between StartReading and FinishReading, and returns the points
 * sorted.
 */
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.DataObjects.ChartData.DataPoints;

namespace ApplicationLogic.DataObjects.ChartData;

[Serializable]
public class SingleValueColumnDataSeries : SingleValueDataSeries
{
	public string ValueColumnName { get; set; }
	public List<string> LabelColumnNames { get; set; }

	/// <summary>
	/// Leaves both properties null; they must be set before GetSeriesPoints, which iterates
	/// LabelColumnNames.
	/// </summary>
	protected SingleValueColumnDataSeries() { }

	/// <summary>
	/// Copies the label names into a new list, so later changes to the passed array do not reach
	/// the series; passing none gives an empty list and row-index labels.
	/// </summary>
	public SingleValueColumnDataSeries(string seriesName, string valueColName, params string[] labelColNames)
		: base(seriesName)
	{
		ValueColumnName = valueColName;
		LabelColumnNames = new List<string>();
		foreach (string labelColName in labelColNames)
		{
			this.LabelColumnNames.Add(labelColName);
		}
	}

	public override IEnumerable<SingleValueDataPoint> GetSeriesPoints(Project project,
		PropertyReference reference, int amount, DataPointGroupHandler? grouper = null, CancellationToken ct = default)
	{
		TableReferenceDataObject? tableRef = reference.Resolve(project) as TableReferenceDataObject;
		if (tableRef == null || !project.Database.TableExists(tableRef.TableName))
		{
			throw new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_PropertyNotFound,
				reference.ToString()));
		}
		List<SingleValueDataPoint> retVal = new List<SingleValueDataPoint>();
		Table table = project.Database.GetTable(tableRef.TableName);

		foreach (string labelColName in this.LabelColumnNames)
		{
			if (labelColName != "" && !table.ColumnExists(labelColName))
				throw new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist,
					labelColName, table.GetName()));
		}

		// A missing value column, like one that is not decimal or long, yields an empty list
		// instead of an error.
		if (table.ColumnExists(this.ValueColumnName))
		{
			ColumnConnector columnConnector;
			// Only the first label name is checked for empty: an empty first entry replaces all
			// labels with the row index. An empty LabelColumnNames list also uses the row index.
			if (this.LabelColumnNames.Count == 0 || this.LabelColumnNames[0] == "")
			{
				IndexColumn indexColumn = new IndexColumn();
				columnConnector = new ColumnConnector();
				columnConnector.AddColumns(indexColumn);
			}
			else
			{
				columnConnector = table.GetColumnConnector(this.LabelColumnNames);
			}

			BaseColumn valueColumn = table.GetColumn(this.ValueColumnName);
			// minusColumns becomes 1 when the value column is appended after the labels, so that
			// SkipLast drops it from each row's labels. Example: labels [Region] with value Sales
			// gives rows [region, sales], index 1 and labels [region]; labels [Region, Sales] with
			// value Sales finds index 1, appends nothing, and Sales stays among the labels.
			int minusColumns = 0;
			int valueColumnIndex = -1;
			int j = 0;
			foreach (BaseColumn column in columnConnector.GetColumns())
			{
				if (column.GetName() == this.ValueColumnName)
				{
					valueColumnIndex = j;
					break;
				}

				j++;
			}

			if (valueColumnIndex == -1)
			{
				minusColumns = 1;
				valueColumnIndex = columnConnector.ColumnCount();
				columnConnector.AddColumns(valueColumn);
			}

			Type valueColType = valueColumn.GetDataType();
			if (valueColType == typeof(decimal) || valueColType == typeof(long))
			{
				try
				{
					columnConnector.StartReading();
					// The row count comes from the value column and is capped at amount, so a zero
					// or negative amount yields no points.
					for (int i = 0; i < Math.Min(valueColumn.Count(), amount); i++)
					{
						ct.ThrowIfCancellationRequested();
						object[] row = columnConnector.GetRowAt(i);
						List<object> labels = row.SkipLast(minusColumns).ToList();
						object valObj = row[valueColumnIndex];
						if (valObj != DBNull.Value)
						{
							SingleValueDataPoint dataPoint = new SingleValueDataPoint(Convert.ToDouble(valObj), labels);
							grouper?.AssignGroup(dataPoint);
							retVal.Add(dataPoint);
						}
						else
						{
							// A null value still produces a point for its row, but that point is
							// not passed to the grouper.
							SingleValueDataPoint dataPoint = new SingleValueDataPoint(null, labels);
							retVal.Add(dataPoint);
						}
					}
				}
				finally
				{
					columnConnector.FinishReading();
				}
			}
		}

		retVal.Sort();
		return retVal;
	}
}
