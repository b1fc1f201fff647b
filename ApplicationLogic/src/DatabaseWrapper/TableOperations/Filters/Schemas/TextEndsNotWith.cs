/*
 * Wraps the engine condition for text not ending with compValue in the named column, assigned to
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextEndsNotWith : BaseCondition
    {
        public TextEndsNotWith(string colName, string compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextEndsNotWith(colName, compValue);
        }
    }
}
