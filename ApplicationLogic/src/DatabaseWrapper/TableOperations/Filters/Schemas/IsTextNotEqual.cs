/*
 * Builds the engine's text-inequality condition comparing colName with compValue and stores it in
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsTextNotEqual : BaseCondition
    {
        public IsTextNotEqual(string colName, string compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTextNotEqual(colName, compValue);
        }
    }
}
