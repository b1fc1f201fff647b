/*
 * Wraps the engine's lesser-or-equal decimal comparison of colName against compValue, assigned to
 * the inherited _Condition field.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsDecimalLesserOrEqual : BaseCondition
    {
        public IsDecimalLesserOrEqual(string colName, decimal compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDecimalLesserOrEqual(colName, compValue);
        }

    }
}
