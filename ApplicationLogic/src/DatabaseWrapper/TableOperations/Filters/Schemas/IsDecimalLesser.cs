/*
 * Builds the engine condition for decimal values lesser than compValue in the named column and
 * assigns it to _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsDecimalLesser : BaseCondition
    {
        public IsDecimalLesser(string colName, decimal compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDecimalLesser(colName, compValue);
        }
    }
}
