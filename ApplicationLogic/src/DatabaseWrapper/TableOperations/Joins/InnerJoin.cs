/*
 * Application-layer wrappers for inner and left joins. Each constructor logs both table names,
 * then builds the inner join from the unwrapped tables, the key column lists for each side and the
 * selected columns. ToTable only runs that join and wraps the result handle, so the log line is
 * written when the join is built, not when it runs.
 */
using System.Linq;
using Database.TableOperations.Joins;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Joins
{
    public class InnerJoin : TableOperation
    {
        internal Database.TableOperations.Joins.InnerJoin _Join;

        public InnerJoin(Table left, Table right, string[] colNamesLeft, string[] colNamesRight, params string[] selectColumns)
        {
            DatabaseWrapper.DBLogger.Debug($"Inner Join Table '{left.GetName()}' and Table '{right.GetName()}'");
            _Join = new Database.TableOperations.Joins.InnerJoin(left._Table, right._Table, colNamesLeft, colNamesRight, selectColumns);
        }
        public override Table ToTable(string tableName)
        {
            return new Table(_Join.ToTable(tableName));
        }
    }

    public class LeftJoin : TableOperation
    {
        internal Database.TableOperations.Joins.LeftJoin _Join;

        public LeftJoin(Table left, Table right, string[] colNamesLeft, string[] colNamesRight, params string[] selectColumns)
        {
            DatabaseWrapper.DBLogger.Debug($"Left Join Table '{left.GetName()}' and Table '{right.GetName()}'");
            _Join = new Database.TableOperations.Joins.LeftJoin(left._Table, right._Table, colNamesLeft, colNamesRight, selectColumns);
        }
        public override Table ToTable(string tableName)
        {
            return new Table(_Join.ToTable(tableName));
        }
    }
}
