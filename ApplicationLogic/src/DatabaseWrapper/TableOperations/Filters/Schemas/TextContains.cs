/*
 * Wraps the engine condition for text that contains compValue in the named column, kept in
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextContains : BaseCondition
    {
        public TextContains(string colName, string compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextContains(colName, compValue);
        }
    }
}
