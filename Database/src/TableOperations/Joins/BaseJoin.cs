/*
 * Implements a join that turns two tables into a new table. A subclass's JoinColumns returns one
 * PositionSet per side, naming the rows of each table that make up the result. ToTable takes the
 * read locks of both tables and calls JoinColumns while holding them. It then copies each side's
 * chosen rows into a temporary table and combines the columns of both. If SelectedColumns is
 * given, it keeps only the columns named there. It drops the temporary tables and adds the
 * remaining columns to a newly created table.
 */
using Database.Columns;
using Database.Sets;
using Database.TableUtility;
using System;
using System.Diagnostics.Contracts;
using System.Threading;

namespace Database.TableOperations.Joins
{
    public abstract class BaseJoin : TableOperation
    {
        protected TableHandler SecondTable { get; private set; }
        /// <summary>
        /// Item1 holds positions in Table (left) and Item2 positions in SecondTable (right);
        /// ToTable fills it and then applies each set to its own table.
        /// </summary>
        protected (PositionSet, PositionSet) PositionSets;

        protected string[] ColumnNameLeft;
        protected string[] ColumnNameRight;

        protected BaseJoin(TableHandler left, TableHandler right, string[] colNamesLeft, string[] colNamesRight, params string[] selectedColumns) : base(left, selectedColumns)
        {
            SecondTable = right;
            ColumnNameLeft = colNamesLeft;
            ColumnNameRight = colNamesRight;
        }

        /// <summary>
        /// Implementations match the left key columns against the right ones. ToTable passes
        /// Table.Database.CancelCallback as the callback.
        /// </summary>
        protected abstract (PositionSet, PositionSet) JoinColumns(DatabaseHandler database, ColumnConnector left, ColumnConnector right, Func<int, int, int, DateTime, bool> callback);

        public override TableHandler ToTable(string newTableName)
        {
            PreProcess();

            Table.Database.Modulo = 1;
            // When both sides are the same table, both locks are the same semaphore, so it is
            // waited on and released only once.
            bool simpleLock = Table == SecondTable;
            SemaphoreSlim lock1;
            SemaphoreSlim lock2;
            // Locks are always taken in ID order, whichever table is on the left. Two joins over
            // the same pair of tables therefore never each hold one lock while waiting for the
            // other.
            if (simpleLock || Table.ID.CompareTo(SecondTable.ID) <= 0)
            {
                lock1 = Table.ReadLock;
                lock2 = SecondTable.ReadLock;
            }
            else
            {
                lock1 = SecondTable.ReadLock;
                lock2 = Table.ReadLock;
            }

            lock1.Wait();
            try
            {
                if (!simpleLock)
                    lock2.Wait();

                // The inner finally releases the second lock before the outer one releases the
                // first, even if JoinColumns throws.
                try
                {
                    PositionSets = JoinColumns(Table.Database, Table.GetColumnConnector(ColumnNameLeft), SecondTable.GetColumnConnector(ColumnNameRight), Table.Database.CancelCallback);
                }
                finally
                {
                    if (!simpleLock)
                        lock2.Release();
                }
            }
            finally
            {
                lock1.Release();
            }

            // A fresh GUID in each temporary name keeps concurrent joins from colliding on table
            // names.
            TableHandler? t1 = Table.ApplyPositionSet("tmp1_" + Guid.NewGuid().ToString(), PositionSets.Item1, false);
            TableHandler? t2 = SecondTable.ApplyPositionSet("tmp2_" + Guid.NewGuid().ToString(), PositionSets.Item2, false);

            ColumnConnector cons1 = t1.GetColumnConnector();
            ColumnConnector cons2 = t2.GetColumnConnector();
            var columns = cons1.Combine(cons2).Columns;
            if (SelectedColumns != null && SelectedColumns.Length > 0)
            {
                // The walk runs backwards so RemoveAt does not shift entries that are still to be
                // checked. A column is kept if its name equals any name in SelectedColumns.
                for (int i = columns.Count - 1; i >= 0; i--)
                {
                    bool found = false;
                    foreach (string col in SelectedColumns)
                    {
                        if (columns[i].Name == col)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) columns.RemoveAt(i);
                }
            }

            t1.DropTable();
            t2.DropTable();

            // Restores the modulo that was set to 1 at the start of the join.
            Table.Database.ResetModulo();

            PostProcess();

            var newTable = Table.Database.CreateTable(newTableName);
            newTable.AddColumns(columns);

            return newTable;
        }
    }
}
