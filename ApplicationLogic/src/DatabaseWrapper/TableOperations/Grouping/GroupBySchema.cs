/*
 * Application-layer wrapper for grouping. The constructor passes the inner table, the grouping
 * field names and the unwrapped GroupSchema with its aggregates to the inner GroupBySchema, and
 * ToTable logs, runs it and wraps the result handle in a new Table.
 */
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Grouping
{
    public class GroupBySchema : TableOperation
    {
        internal Database.TableOperations.Grouping.GroupBySchema _GroupBySchema;

        public GroupBySchema(Table table, string[] gruppierungsFelder, Schemas.GroupSchema groupSchema)
        {
            _GroupBySchema = new Database.TableOperations.Grouping.GroupBySchema(table._Table, gruppierungsFelder, groupSchema._GroupSchema);
        }

        public override Table ToTable(string newTableName)
        {
            DatabaseWrapper.DBLogger.Debug($"Group Table '{_GroupBySchema.Table.Name}' by Schema to create '{newTableName}'");
            return new Table(_GroupBySchema.ToTable(newTableName));
        }
    }
}
