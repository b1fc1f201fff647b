/*
 * Wraps the engine condition for text not starting with compValue in the named column, kept in
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextStartsNotWith : BaseCondition
    {
        public TextStartsNotWith(string colName, string compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextStartsNotWith(colName, compValue);
        }
    }
}
