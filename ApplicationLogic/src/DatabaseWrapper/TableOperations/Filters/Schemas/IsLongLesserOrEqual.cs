/*
 * Wraps the engine's lesser-or-equal comparison of a long column against compValue, assigned to
 * the inherited _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsLongLesserOrEqual : BaseCondition
    {
        public IsLongLesserOrEqual(string colName, long compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsLongLesserOrEqual(colName, compValue);
        }

    }
}
