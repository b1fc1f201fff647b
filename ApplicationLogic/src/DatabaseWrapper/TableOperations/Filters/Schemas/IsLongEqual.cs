/*
 * Builds the engine's long-equality condition for colName and compValue and stores it in the
 * inherited _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsLongEqual : BaseCondition
    {
        public IsLongEqual(string colName, long compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsLongEqual(colName, compValue);
        }
    }
}
