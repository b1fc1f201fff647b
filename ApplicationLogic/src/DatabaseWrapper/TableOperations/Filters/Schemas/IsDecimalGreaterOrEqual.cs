/*
 * Wraps the engine's greater-or-equal decimal comparison of colName against compValue; the
 * constructor only stores it in _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsDecimalGreaterOrEqual : BaseCondition
    {
        public IsDecimalGreaterOrEqual(string colName, decimal compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDecimalGreaterOrEqual(colName, compValue);
        }

    }
}
