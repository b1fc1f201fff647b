/*
 * Turns four numeric columns of a database table into sorted four-value chart points. The table is
 * found by resolving a property reference against the project, and label columns are checked
 * before any row is read. It builds a ColumnConnector that holds the label columns (or a row-index
 * column) followed by any value column not already among them. It then reads up to the requested
 * number of rows. Each row becomes a point of doubles, or a point with all four values null when
 * any of them is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ApplicationLogic.DatabaseWrapper;
using System.Linq;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using System.Threading;

namespace ApplicationLogic.DataObjects.ChartData
{
    [Serializable]
	public class FourValueColumnDataSeries : FourValueDataSeries
	{
		public string ValueColumnName1 { get; set; }
		public string ValueColumnName2 { get; set; }
		public string ValueColumnName3 { get; set; }
		public string ValueColumnName4 { get; set; }
		/// <summary>
		/// An empty list, or an empty string as the first name, makes the row index serve as the
		/// label.
		/// </summary>
		public List<string> LabelColumnNames { get; set; }

		protected FourValueColumnDataSeries() : base() { }

		public FourValueColumnDataSeries(string seriesName, string valueColumnName1, string valuColumnName2, string valueColumnName3, string valueColumnName4, params string[] labelColNames) : base(seriesName)
		{
			this.ValueColumnName1 = valueColumnName1;
			this.ValueColumnName2 = valuColumnName2;
			this.ValueColumnName3 = valueColumnName3;
			this.ValueColumnName4 = valueColumnName4;

			this.LabelColumnNames = new List<string>();
			foreach (var col in labelColNames)
			{
				LabelColumnNames.Add(col);
			}
		}

		public override IEnumerable<FourValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int amount, DataPointGroupHandler grouper = null, CancellationToken ct = default)
		{
			var dataObj = reference.Resolve(project);
			if (dataObj is TableReferenceDataObject tableRefObj && project.Database.TableExists(tableRefObj.TableName))
			{
				List<FourValueDataPoint> points = new();
				var sourceTable = project.Database.GetTable(tableRefObj.TableName);

				foreach (var labelColName in LabelColumnNames)
				{
					// Empty names are exempt from the existence check, so a lone "" entry passes
					// through to the index-column case.
					if (labelColName != "" && !sourceTable.ColumnExists(labelColName))
					{
						throw new System.Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist, labelColName, sourceTable.GetName()));
					}
				}

				// When the first value column is missing, no exception is raised and the empty
				// list is sorted and returned.
				if (sourceTable.ColumnExists(ValueColumnName1))
				{
					var columnConn = new ColumnConnector();
					// An empty list or an empty first name means no label column, so the row
					// index stands in for the label.
					if (LabelColumnNames.Count == 0 || LabelColumnNames[0] == "")
					{
						columnConn.AddColumns(new IndexColumn());
					}
					else
					{
						columnConn = sourceTable.GetColumnConnector(LabelColumnNames);
					}
					var col1 = sourceTable.GetColumn(ValueColumnName1);
					var col2 = sourceTable.GetColumn(ValueColumnName2);
					var col3 = sourceTable.GetColumn(ValueColumnName3);
					var col4 = sourceTable.GetColumn(ValueColumnName4);

					int skip = 0;

					// Finds value columns already in the connector as label columns, so they are
					// read from that position instead of being added twice.
					int index1 = -1;
					int index2 = -1;
					int index3 = -1;
					int index4 = -1;
					int i = 0;
					foreach (var col in columnConn.GetColumns())
					{
						if (col.GetName() == ValueColumnName1)
						{
							index1 = i;
						}
						if (col.GetName() == ValueColumnName2)
						{
							index2 = i;
						}
						if (col.GetName() == ValueColumnName3)
						{
							index3 = i;
						}
						if (col.GetName() == ValueColumnName4)
						{
							index4 = i;
						}
						i++;
					}

					// Each value column not found is appended at the end, and skip counts it so
					// SkipLast later trims it from the labels. With label Name and values A, B, C,
					// D, the connector becomes Name, A, B, C, D with indexes 1 to 4 and skip 4,
					// leaving labels [Name]. If A were the label, index1 is 0 and skip is 3.
					if (index1 == -1)
					{
						skip++;
						index1 = columnConn.ColumnCount();
						columnConn.AddColumns(col1);
					}
					if (index2 == -1)
					{
						skip++;
						index2 = columnConn.ColumnCount();
						columnConn.AddColumns(col2);
					}
					if (index3 == -1)
					{
						skip++;
						index3 = columnConn.ColumnCount();
						columnConn.AddColumns(col3);
					}
					if (index4 == -1)
					{
						skip++;
						index4 = columnConn.ColumnCount();
						columnConn.AddColumns(col4);
					}

					var type1 = col1.GetDataType();
					var type2 = col2.GetDataType();
					var type3 = col3.GetDataType();
					var type4 = col4.GetDataType();

					// Rows are read only when all four columns are decimal or Int64; otherwise the
					// method returns an empty list.
					if (type1 == typeof(decimal) || type1 == typeof(Int64))
					{
						if (type2 == typeof(decimal) || type2 == typeof(Int64))
						{
							if (type3 == typeof(decimal) || type3 == typeof(Int64))
							{
								if (type4 == typeof(decimal) || type4 == typeof(Int64))
								{
									try
									{
										columnConn.StartReading();
										// The row count is capped by both the first value column's
										// length and amount.
										for (int j = 0; j < Math.Min(col1.Count(), amount); j++)
										{
											ct.ThrowIfCancellationRequested();
											var row = columnConn.GetRowAt(j);
											var labels = row.SkipLast(skip).ToList();

											var val1 = row[index1];
											var val2 = row[index2];
											var val3 = row[index3];
											var val4 = row[index4];
											// If any of the four values is DBNull, the row still
											// yields a point with its labels and all-null values,
											// and that point is not passed to the grouper.
											if (val1 != DBNull.Value && val2 != DBNull.Value && val3 != DBNull.Value && val4 != DBNull.Value)
											{
												var convert1 = Convert.ToDouble(val1);
												var convert2 = Convert.ToDouble(val2);
												var convert3 = Convert.ToDouble(val3);
												var convert4 = Convert.ToDouble(val4);
												var p = new FourValueDataPoint(convert1, convert2, convert3, convert4, labels.ToList());
												grouper?.AssignGroup(p);
												points.Add(p);
											}
											else
											{
												var p = new FourValueDataPoint(null, null, null, null, labels.ToList());
												points.Add(p);
											}
										}
									}
									finally
									{
										// Runs even on cancellation or conversion errors, pairing
										// every StartReading with FinishReading.
										columnConn.FinishReading();
									}
								}
							}
						}
					}
				}
				points.Sort();
				return points;
			}

			// Reached when the reference does not resolve to a table reference or that table does
			// not exist.
			throw new System.Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_PropertyNotFound, reference.ToString()));
		}
	}
}
