/*
 * Builds the engine condition for text in colName starting with compValue and assigns it to
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextStartsWith : BaseCondition
    {
        public TextStartsWith(string colName, string compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextStartsWith(colName, compValue);
        }
    }
}
