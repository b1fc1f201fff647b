/*
 * Builds the engine condition for text whose length differs from compValue in colName, held in
 * _Condition.
 */
using Database.Columns;
using Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextLengthEqualsNot : BaseCondition
    {
        public TextLengthEqualsNot(string colName, int compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.TextLengthEqualsNot(colName, compValue);
        }

    }
}
