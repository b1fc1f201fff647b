/*
 * Wraps the engine's text-equality condition for colName and compValue in the inherited _Condition
 * field.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsTextEqual : BaseCondition
    {
        public IsTextEqual(string colName, string compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTextEqual(colName, compValue);
        }
    }
}
