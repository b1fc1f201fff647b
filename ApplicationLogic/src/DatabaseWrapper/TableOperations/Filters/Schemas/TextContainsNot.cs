/*
 * Builds the engine condition for text in colName that does not contain compValue, stored in
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextContainsNot : BaseCondition
    {
        public TextContainsNot(string colName, string compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextContainsNot(colName, compValue);
        }
    }
}
