/*
 * Builds the engine condition for long values lesser than compValue in colName, kept in the
 * inherited _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsLongLesser : BaseCondition
    {
        public IsLongLesser(string colName, long compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsLongLesser(colName, compValue);
        }
    }
}
