/*
 * Common frame for sort operations: subclasses fill Settings with criteria and implement Sort,
 * which stores the sorted row positions in PositionSet. ToTable runs the pre, main and post steps
 * under the table's read lock, then copies the rows in that order into a new table.
 */
using Database.Sets;
using Database.TableUtility;
using System.Collections.Generic;

namespace Database.TableOperations.Sorts
{
    public abstract class BaseSort : TableOperation
    {
        protected readonly List<SortSettings> Settings;

        protected PositionSet PositionSet { get; }

        protected BaseSort(TableHandler table, params string[] selectedColumns) : base(table, selectedColumns)
        {
            Settings = new List<SortSettings>();
            PositionSet = new PositionSet(table.Database, table.RowCount);
        }

        /// <summary>
        /// Criteria are appended, so one added here ranks below the constructor's columns and below
        /// criteria added earlier.
        /// </summary>
        public void AddSortCriteria(string columnName, bool ascending)
        {
            Settings.Add(new SortSettings(columnName, ascending));
        }

        protected abstract int Compare((object[] row, int index) a, (object[] row, int index) b);
        protected abstract void Sort();

        public override TableHandler ToTable(string newTableName)
        {
            Table.ReadLock.Wait();
            try
            {
                PreProcess();
                Process();
                PostProcess();

                // Parallel copying is requested only up to ten million positions; larger sets pass
                // false.
                bool copyInParallel = (PositionSet.ValueCount <= 10000000);
                return Table.ApplyPositionSet(newTableName, PositionSet, copyInParallel, SelectedColumns);
            }
            finally
            {
                Table.ReadLock.Release();
            }
        }

        protected string[] GetColumnNames()
        {
            string[] names = new string[Settings.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = Settings[i].ColumnName;

            return names;
        }

        /// <summary>
        /// Entry i belongs to GetColumnNames()[i], since both follow criterion order.
        /// </summary>
        protected bool[] GetSortOrder()
        {
            bool[] order = new bool[Settings.Count];
            for (int i = 0; i < order.Length; i++)
                order[i] = Settings[i].Ascending;

            return order;
        }

        protected override void Process()
        {
            Sort();
        }
    }
}
