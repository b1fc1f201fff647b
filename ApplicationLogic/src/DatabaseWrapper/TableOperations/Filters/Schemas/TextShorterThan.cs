/*
 * Builds the engine condition for text in colName shorter than compValue, stored in the inherited
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextShorterThan : BaseCondition
    {
        public TextShorterThan(string colName, int compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextShorterThan(colName, compValue);
        }
    }
}
