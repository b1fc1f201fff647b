/*
 * Application-layer wrapper for sorting. The constructor logs the direction and always builds the
 * inner merge sort over the given columns, and ToTable runs it and wraps the result handle in a
 * new Table.
 */
using ApplicationLogic.DatabaseWrapper;
using Database.TableOperations.Filters;
using Database.TableOperations.Sorts;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Sorts
{
    public class Sort : TableOperation
    {
        private BaseSort _Sort;

        public Sort(Table table, string[] colNames, bool ascending, params string[] selectedColumns)
        {
            DatabaseWrapper.DBLogger.Debug($"Sort Table '{table.GetName()}' in {(ascending ? "ascending" : "descending")} Order");
            _Sort = new Database.TableOperations.Sorts.MergeSort(table._Table, colNames, ascending, selectedColumns);
        }

        public override Table ToTable(string tableName)
        {
            return new Table(_Sort.ToTable(tableName));
        }
    }

}
