/*
 * Builds the engine condition testing whether a decimal column's value is greater than compValue,
 * and keeps it in _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsDecimalGreater : BaseCondition
    {
        public IsDecimalGreater(string colName, decimal compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDecimalGreater(colName, compValue);
        }

    }
}
