/*
 * Wraps the engine condition for text in colName longer than compValue, assigned to the inherited
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextLongerThan : BaseCondition
    {
        public TextLongerThan(string colName, int compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextLongerThan(colName, compValue);
        }
    }
}
