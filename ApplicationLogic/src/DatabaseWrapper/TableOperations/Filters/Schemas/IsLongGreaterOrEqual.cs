/*
 * Wraps the engine's greater-or-equal comparison of a long column against compValue; the
 * constructor only assigns _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsLongGreaterOrEqual : BaseCondition
    {
        public IsLongGreaterOrEqual(string colName, long compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsLongGreaterOrEqual(colName, compValue);
        }

    }
}
