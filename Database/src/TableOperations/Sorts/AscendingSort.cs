/*
 * Sorts a table's rows by one or more columns and records the new row order as positions. The
 * constructor registers each given column as ascending. Sort reads those columns through a
 * connector and pairs each row with its original position. It then orders the pairs with Compare
 * and appends the positions, in sorted order, to PositionSet, which the base class uses to build
 * the new table.
 */
using Database.TableUtility;
using System;
using System.Collections.Generic;

namespace Database.TableOperations.Sorts
{
    public class AscendingSort : BaseSort
    {
        public AscendingSort(TableHandler table, string[] colNames, params string[] selectedColumns) : base(table, selectedColumns)
        {
            foreach (var col in colNames)
                Settings.Add(new SortSettings(col, true));
        }

        /// <summary>
        /// Column i of a row is judged by Settings[i], which holds because Sort reads the columns
        /// in GetColumnNames order. DBNull sorts first in an ascending column and last in a
        /// descending one, and two DBNulls defer to the next column. Full ties keep the original
        /// order, so rows 3 and 7 with equal keys stay 3 then 7.
        /// </summary>
        protected override int Compare((object[] row, int index) a, (object[] row, int index) b)
        {
            for (int i = 0; i < a.row.Length; i++)
            {
                var x = a.row[i];
                var y = b.row[i];

                if (x != DBNull.Value || y != DBNull.Value)
                {
                    if (x != DBNull.Value && y == DBNull.Value)
                        return Settings[i].Ascending ? 1 : -1; // an added criteria keeps its own direction
                    else if (x == DBNull.Value && y != DBNull.Value)
                        return Settings[i].Ascending ? -1 : 1;

                    var result = ((IComparable)x!).CompareTo(y);
                    if (result != 0)
                        return Settings[i].Ascending ? result : -result;
                }
            }

            return a.index.CompareTo(b.index);
        }

        protected override void PostProcess()
        {
        }

        protected override void PreProcess()
        {
        }

        protected override void Sort()
        {
            var sortingConnector = Table.GetColumnConnector(GetColumnNames());

            var list = new List<(object[] row, int index)>();

            try
            {
                sortingConnector.StartReading();
                for (int i = 0; i < sortingConnector.Count(); i++)
                {
                    var row = sortingConnector.GetNextRow();
                    list.Add((row, i));
                }
            }
            finally
            {
                // Runs even when a read fails, so the connector is never left in reading state.
                sortingConnector.FinishReading();
            }

            list.Sort(new Comparison<(object[] row, int index)>(Compare));

            for (int i = 0; i < list.Count; i++)
                PositionSet.AddIndex(list[i].index);
        }
    }
}
