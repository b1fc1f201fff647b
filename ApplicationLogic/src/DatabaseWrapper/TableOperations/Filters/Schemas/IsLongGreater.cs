/*
 * Wraps the engine condition testing whether a long column's value is greater than compValue,
 * stored in _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsLongGreater : BaseCondition
    {
        public IsLongGreater(string colName, long compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsLongGreater(colName, compValue);
        }

    }
}
