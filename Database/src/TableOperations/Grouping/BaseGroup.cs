/*
 * Holds the state that the grouping operations share: one read connector over the group columns
 * and the aggregate columns, where each kind sits in that connector, the group columns on their
 * own, and the output columns and their count.
 */
using Database.TableUtility;
using System.Collections.Generic;

namespace Database.TableOperations.Grouping
{
    public abstract class BaseGroup : TableOperation
    {
        protected ColumnConnector     AllColumns;
        protected ColumnConnector     GroupFields;
        protected int[]               GroupColumnIndex;
        protected int[]               CalcColumnIndex;
        protected List<Columns.BaseColumnHandler> OutColumns;
        protected int                 OutCount;

        public BaseGroup(TableHandler table) : base(table, null)
        {
        }
    }
}
