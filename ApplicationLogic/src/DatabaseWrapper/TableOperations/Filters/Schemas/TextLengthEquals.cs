/*
 * Wraps the engine condition comparing a text's length for equality with the integer compValue,
 * stored in _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextLengthEquals : BaseCondition
    {
        public TextLengthEquals(string colName, int compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextLengthEquals(colName, compValue);
        }
    }
}
