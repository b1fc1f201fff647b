/*
 * Application-layer wrapper for filtering by a schema. The constructor passes the inner table, the
 * unwrapped FilterSchema and the selected columns to the inner filter, and ToTable logs, runs it
 * and wraps the resulting handle in a new Table.
 */
using ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters
{
    public class FilterBySchema : TableOperation
    {
        internal Database.TableOperations.Filters.FilterBySchema _Filter;
        
        public FilterBySchema(Table table, Schemas.FilterSchema schema, params string[] selectedColumns)
        {
            _Filter = new Database.TableOperations.Filters.FilterBySchema(table._Table, schema._Schema, selectedColumns);
        }

        public override Table ToTable(string newTableName)
        {
            DatabaseWrapper.DBLogger.Debug($"Filter Table '{_Filter.Table.Name}' by Schema to create '{newTableName}'");
            return new Table(_Filter.ToTable(newTableName));
        }
    }
}
