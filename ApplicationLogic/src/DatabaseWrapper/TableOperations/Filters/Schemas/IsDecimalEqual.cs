/*
 * Builds the engine's decimal-equality condition for the named column and compare value, stored in
 * _Condition for the filter machinery.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsDecimalEqual : BaseCondition
    {
        public IsDecimalEqual(string colName, decimal compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDecimalEqual(colName, compValue);
        }
    }
}
