/*
 * Counts how many different values a group receives and reports the number as a long column named
 * with the prefix DISTINCT_.
 */
using Database.Columns;
using System;
using System.Collections.Generic;

namespace Database.TableOperations.Grouping.Schemas
{
    public class CountDistinct : BaseAggregate
    {
        protected long Count = 0;
        protected HashSet<object> HashSet;
        public override Type ResultColumnType => typeof(LongColumnHandler);

        public CountDistinct(string colName) : base(colName)
        {
            HashSet = new HashSet<object>();
            Count = 0;
        }

        public override string ResultNamePrefix => "DISTINCT_";

        /// <summary>
        /// Equality uses each value's Equals and GetHashCode, so a boxed int 5 and a long 5 count
        /// as two values, while null and DBNull each count once; Count always matches the set's
        /// size.
        /// </summary>
        public override void AddValue(object value)
        {
            if(!HashSet.Contains(value))
            {
                HashSet.Add(value);
                Count++;
            }
        }

        /// <summary>
        /// The clone starts with an empty set and a count of zero.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new CountDistinct(ColName);
        }

        public override object GetResultValue()
        {
            return Count;
        }
    }
}
