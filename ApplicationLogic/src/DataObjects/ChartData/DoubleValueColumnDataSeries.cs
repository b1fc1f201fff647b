/*
 * Reads pairs of numeric values from two columns of a project table and turns them into chart
 * points. GetSeriesPoints resolves the reference to a table and checks the label columns. It then
 * builds a ColumnConnector with the label columns first, followed by any value column not already
 * among them. It reads up to amount rows between StartReading and FinishReading. Each row becomes
 * a DoubleValueDataPoint with its x, y and label values, and the list is sorted before it is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.DataObjects.ChartData.DataPoints;

namespace ApplicationLogic.DataObjects.ChartData
{
    [Serializable()]
    public class DoubleValueColumnDataSeries : DoubleValueDataSeries
    {
        /// <summary>
        /// Name of the column read as x; when the table has no such column, GetSeriesPoints returns
        /// an empty list.
        /// </summary>
        public string ValueColumnName1 { get; set; }
        /// <summary>
        /// Name of the column read as y; both value columns must hold Decimal or long data for any
        /// row to be read.
        /// </summary>
        public string ValueColumnName2 { get; set; }
        /// <summary>
        /// Columns whose values label each point; an empty list, or an empty first name, makes the
        /// row index the label instead.
        /// </summary>
        public List<string> LabelColumnNames { get; set; }

        protected DoubleValueColumnDataSeries() { }

        /// <summary>
        /// The params array is copied element by element into a new list, so later changes to the
        /// caller's array do not reach LabelColumnNames.
        /// </summary>
        public DoubleValueColumnDataSeries(string seriesName, string valueColName1, string valuColumnName2, params string[] labelColNames) : base(seriesName)
        {
            ValueColumnName1 = valueColName1;
            ValueColumnName2 = valuColumnName2;
            LabelColumnNames = new List<string>();
            foreach (string n in labelColNames)
            {
                LabelColumnNames.Add(n);
            }
        }

        /// <summary>
        /// Throws when the reference does not resolve to an existing table, or when a non-empty
        /// label name is not a column of that table; cancellation is checked once per row.
        /// </summary>
        public override IEnumerable<DoubleValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int amount, DataPointGroupHandler grouper = null, CancellationToken ct = default)
        {
            if (reference.Resolve(project) is TableReferenceDataObject table && project.Database.TableExists(table.TableName))
            {
                List<DoubleValueDataPoint> points = new List<DoubleValueDataPoint>();
                DatabaseWrapper.Table dbtable = project.Database.GetTable(table.TableName);
                foreach (string name in LabelColumnNames)
                {
                    // Empty names are skipped here, which matches the index-column case below.
                    if (name != "" && !dbtable.ColumnExists(name))
                    {
                        throw new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist, name, dbtable.GetName()));
                    }
                }

                if (dbtable.ColumnExists(ValueColumnName1))
                {
                    ColumnConnector con = new ColumnConnector();
                    // With no usable label column, an IndexColumn is used so that each point still
                    // carries a label.
                    if (LabelColumnNames.Count == 0 || LabelColumnNames[0] == "")
                    {
                        IndexColumn idCol = new IndexColumn();
                        con.AddColumns(idCol);
                    }
                    else
                    {
                        con = dbtable.GetColumnConnector(LabelColumnNames);
                    }
                    BaseColumn bcx = dbtable.GetColumn(ValueColumnName1);
                    BaseColumn bcy = dbtable.GetColumn(ValueColumnName2);

                    // taken counts the value columns appended after the label columns, so that
                    // SkipLast below strips only those columns from each row.
                    int taken = 0;
                    int x_index = -1;
                    int y_index = -1;
                    int ind = 0;
                    // A value column that is already among the label columns is read from its
                    // existing position rather than added twice.
                    foreach (BaseColumn col in con.GetColumns())
                    {
                        if (col.GetName() == ValueColumnName1)
                        {
                            x_index = ind;
                        }
                        if (col.GetName() == ValueColumnName2)
                        {
                            y_index = ind;
                        }
                        ind++;
                    }
                    // Appended columns go at the current end, so their index is the column count
                    // before AddColumns. Example: labels [Name] with neither value column among
                    // them gives [Name, X, Y], x_index 1, y_index 2 and taken 2.
                    if (x_index == -1)
                    {
                        taken++;
                        x_index = con.ColumnCount();
                        con.AddColumns(bcx);
                    }
                    if (y_index == -1)
                    {
                        taken++;
                        y_index = con.ColumnCount();
                        con.AddColumns(bcy);
                    }


                    Type bcxType = bcx.GetDataType();
                    Type bcyType = bcy.GetDataType();
                    // Rows are read only when both columns are Decimal or long; any other pair of
                    // types yields an empty list.
                    if (bcxType == typeof(Decimal) || bcxType == typeof(long))
                    {
                        if (bcyType == typeof(Decimal) || bcyType == typeof(long))
                        {
                            try
                            {
                                // FinishReading sits in the finally block, so it runs even when
                                // cancellation or a conversion throws.
                                con.StartReading();
                                // Reads at most amount rows from the start, bounded by the row
                                // count of the x column.
                                for (int i = 0; i < Math.Min(bcx.Count(), amount); i++)
                                {
                                    ct.ThrowIfCancellationRequested();
                                    object[] row = con.GetRowAt(i);
                                    // Labels are the row without the appended value columns, so a
                                    // value column that was also a label column stays in the
                                    // labels. Example: labels [Name, X] with Y appended gives
                                    // taken 1 and labels [Name, X].
                                    List<object> labels = row.SkipLast(taken).ToList();
                                    object x_obj = row[x_index];
                                    object y_obj = row[y_index];
                                    // Only complete points are passed to the grouper; a row with
                                    // either value null still yields a point, with both of its
                                    // values null.
                                    if (x_obj != DBNull.Value && y_obj != DBNull.Value)
                                    {
                                        double x = Convert.ToDouble(x_obj);
                                        double y = Convert.ToDouble(y_obj);
                                        DoubleValueDataPoint point = new DoubleValueDataPoint(x, y, labels);
                                        grouper?.AssignGroup(point);
                                        points.Add(point);
                                    }
                                    else
                                    {
                                        DoubleValueDataPoint point = new DoubleValueDataPoint(null, null, labels);
                                        points.Add(point);
                                    }
                                }

                            }
                            finally
                            {
                                con.FinishReading();
                            }
                        }
                    }
                }
                // Uses DoubleValueDataPoint's own ordering; this also runs on the empty list left
                // when the x column is missing or the types do not match.
                points.Sort();
                return points;
            }
            else
            {
                // The message is formatted with the reference itself and covers both a resolution
                // that is not a table and a table that does not exist.
                throw new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_PropertyNotFound, reference));
            }
        }
    }
}
