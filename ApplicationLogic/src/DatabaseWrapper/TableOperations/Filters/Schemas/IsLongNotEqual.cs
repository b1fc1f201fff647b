/*
 * Builds the engine's long-inequality condition for the named column and compare value, stored in
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsLongNotEqual : BaseCondition
    {
        public IsLongNotEqual(string colName, long compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsLongNotEqual(colName, compValue);
        }
    }
}
