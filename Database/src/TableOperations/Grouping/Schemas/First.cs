/*
 * Keeps the first non-null value a group receives; each subclass supplies only the result column
 * type and Clone.
 */
namespace Database.TableOperations.Grouping.Schemas
{
    public abstract class First : BaseAggregate
    {
        private object FirstValue = null;

        public First(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "FIRST_";

        public override void AddValue(object value)
        {
            // A null input leaves the slot empty, so a later value can still take it; DBNull is
            // not null and is kept, so null, DBNull, 3 gives DBNull.
            if (FirstValue == null)
            {
                FirstValue = value;
            }
        }

        public override object GetResultValue()
        {
            return FirstValue;
        }
    }
}
