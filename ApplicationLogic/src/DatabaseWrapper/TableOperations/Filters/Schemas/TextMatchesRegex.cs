/*
 * Passes colName and the regex pattern string to the engine's regex-match condition and keeps it
 * in _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextMatchesRegex : BaseCondition
    {
        public TextMatchesRegex(string colName, string regex)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextMatchesRegex(colName, regex);
        }
    }
}
