/*
 * Sorts a table's rows by the given key columns, largest first, and records the resulting row
 * order in PositionSet for BaseSort.ToTable to copy. Sort reads every key row through a column
 * connector, pairs each row with its read position, orders the pairs with Compare and stores the
 * positions in that order. Constructor columns sort descending, while criteria added later keep
 * their own direction.
 */
using Database.TableUtility;
using System;
using System.Collections.Generic;

namespace Database.TableOperations.Sorts
{
    public class DescendingSort : BaseSort
    {
        public DescendingSort(TableHandler table, string[] colNames, params string[] selectedColumns) : base(table, selectedColumns)
        {
            foreach (var col in colNames)
                Settings.Add(new SortSettings(col, false));
        }

        /// <summary>
        /// Reverses the ascending rule: values come before nulls and larger values first.
        /// </summary>
        protected override int Compare((object[] row, int index) a, (object[] row, int index) b)
        {
            // Key columns are requested in Settings order by GetColumnNames, so position i in a
            // row matches Settings[i].
            for (int i = 0; i < a.row.Length; i++)
            {
                var x = a.row[i];
                var y = b.row[i];

                // Two nulls count as equal, and the next key column decides.
                if (x != DBNull.Value || y != DBNull.Value)
                {
                    if (x != DBNull.Value && y == DBNull.Value)
                        return Settings[i].Ascending ? 1 : -1; // an added criteria keeps its own direction
                    else if (x == DBNull.Value && y != DBNull.Value)
                        return Settings[i].Ascending ? -1 : 1;

                    // Comparing y to x inverts the natural order, so a descending key returns it
                    // unchanged: x=5, y=3 gives -1, placing 5 first.
                    var result = ((IComparable)y!).CompareTo(x);
                    if (result != 0)
                        return Settings[i].Ascending ? -result : result;
                }
            }

            // Ties fall back to reverse original order, so equal rows appear newest first.
            return b.index.CompareTo(a.index);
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
                // Runs in finally, so the connector is released even when reading throws.
                sortingConnector.FinishReading();
            }

            list.Sort(new Comparison<(object[] row, int index)>(Compare));

            // For key values 3, 5, 3 at positions 0, 1, 2, this adds 1, 2, 0.
            for (int i = 0; i < list.Count; i++)
                PositionSet.AddIndex(list[i].index);
        }
    }
}
