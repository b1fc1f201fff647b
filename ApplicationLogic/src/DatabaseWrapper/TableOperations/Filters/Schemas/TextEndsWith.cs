/*
 * Builds the engine condition for text in colName ending with compValue and keeps it in the
 * inherited _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextEndsWith : BaseCondition
    {
        public TextEndsWith(string colName, string compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextEndsWith(colName, compValue);
        }
    }
}
