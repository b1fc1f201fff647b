/*
 * Builds the engine's decimal-inequality condition for the named column and compare value, held in
 * the inherited _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsDecimalNotEqual : BaseCondition
    {
        public IsDecimalNotEqual(string colName, decimal compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDecimalNotEqual(colName, compValue);
        }
    }
}
