/*
 * Base for the per-group aggregates: each one is fed a column's values through AddValue, reports
 * one result and its result column type, and can make a fresh copy of itself with the same column
 * name.
 */
using Database.Columns;
using System;
using System.Reflection;

namespace Database.TableOperations.Grouping.Schemas
{
    public abstract class BaseAggregate
    {
        public string ColName { get; set; }

        public abstract Type   ResultColumnType { get; }
        /// <summary>
        /// Joins the prefix to the column name: a Count on "Price" is named "COUNT_Price".
        /// </summary>
        public          string GetResultName() => ResultNamePrefix + ColName;
        public abstract object GetResultValue();

        /// <summary>
        /// Looks up, by reflection, a constructor on ResultColumnType that takes a name, an index
        /// set and a data set, and calls it with the result name and two nulls; it returns null
        /// when no such constructor exists.
        /// </summary>
        public BaseColumnHandler GetColumn()
        {
            var constructor = ResultColumnType.GetConstructor(new Type[] { typeof(string), typeof(Sets.BaseIndexSet), typeof(Sets.DataSet) });
            if (constructor != null)
            {
                
                return constructor.Invoke(new object[] { GetResultName(), null, null }) as BaseColumnHandler;
            }
            return null;
        }

        public BaseAggregate(string colName)
        {
            ColName = colName;
        }

        public abstract string ResultNamePrefix { get; }
        public abstract void   AddValue(object value);

        /// <summary>
        /// Every implementation shown returns a new instance that carries only ColName, with none
        /// of the values added so far.
        /// </summary>
        public abstract BaseAggregate Clone();
    }
}
