/*
 * Application-layer wrappers for grouping aggregates and for the group schema that holds them.
 * Each aggregate subclass only creates the inner aggregate of the matching kind for a column name,
 * and BaseAggregate forwards name, type, clone and column-name calls to that inner object.
 * GroupSchema keeps the inner schema: AddAggregate puts the inner aggregate into it, and
 * GetAggregates wraps the inner list back into BaseAggregate objects. Wrappers and schema
 * therefore share the same inner aggregates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationLogic.DatabaseWrapper.Columns;
using Database.Columns;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas
{
    public class BaseAggregate
    {
        /// <summary>
        /// Inner aggregate that every method forwards to; subclass constructors set it, and the
        /// internal constructor sets it when wrapping one taken from a schema.
        /// </summary>
        internal Database.TableOperations.Grouping.Schemas.BaseAggregate _Aggregate;

        /// <summary>
        /// Leaves _Aggregate unset; subclasses assign it in their own constructors.
        /// </summary>
        public BaseAggregate()
        {

        }

        /// <summary>
        /// Wraps an existing inner aggregate without copying it, so changes made through this
        /// wrapper reach every other holder of that object.
        /// </summary>
        internal BaseAggregate(Database.TableOperations.Grouping.Schemas.BaseAggregate aggregate)
        {
            _Aggregate = aggregate;
        }

        public string GetResultName()
        {
            return _Aggregate.GetResultName();
        }

        /// <summary>
        /// BaseColumn.ConvertToWrapper translates the inner column type into the type used at this
        /// layer.
        /// </summary>
        public Type GetResultType()
        {
            return BaseColumn.ConvertToWrapper(_Aggregate.ResultColumnType);
        }

        /// <summary>
        /// The copy wraps the inner aggregate's own clone but is a plain BaseAggregate, so the
        /// subclass type is not kept.
        /// </summary>
        public BaseAggregate Clone()
        {
            return new BaseAggregate( _Aggregate.Clone() );
        }

        /// <summary>
        /// Sets the column on the inner object itself, so an aggregate already added to a
        /// GroupSchema changes there too.
        /// </summary>
        public void SetColumnName(string name)
        {
            _Aggregate.ColName = name;
        }

        public string GetColumnName()
        {
            return _Aggregate.ColName;
        }
    }

    /// <summary>
    /// Every subclass below only picks the inner aggregate type of the same name for the given
    /// column; that inner type defines the calculation and the result column type.
    /// </summary>
    public class CountFalse : BaseAggregate
    {
        public CountFalse(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.CountFalse(colName);
        }
    }

    public class CountTrue : BaseAggregate
    {
        public CountTrue(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.CountTrue(colName);
        }
    }

    public class FirstBool : BaseAggregate
    {
        public FirstBool(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.FirstBool(columnName);
        }
    }

    public class LastBool : BaseAggregate
    {
        public LastBool(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LastBool(columnName);
        }
    }

    public class Count : BaseAggregate
    {
        public Count(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.Count(colName);
        }
    }

    public class CountDistinct : BaseAggregate
    {
        public CountDistinct(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.CountDistinct(colName);
        }
    }

    public class CountNotNull : BaseAggregate
    {
        public CountNotNull(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.CountNotNull(colName);
        }
    }

    public class CountNull : BaseAggregate
    {
        public CountNull(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.CountNull(colName);
        }
    }

    public class EarliestDate : BaseAggregate
    {
        public EarliestDate(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.EarliestDate(colName);
        }
    }

    public class EarliestTime : BaseAggregate
    {
        public EarliestTime(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.EarliestTime(colName);
        }
    }

    public class FirstDate : BaseAggregate
    {
        public FirstDate(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.FirstDate(columnName);
        }
    }

    public class FirstTime : BaseAggregate
    {
        public FirstTime(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.FirstTime(columnName);
        }
    }

    public class LastDate : BaseAggregate
    {
        public LastDate(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LastDate(columnName);
        }
    }

    public class LastTime : BaseAggregate
    {
        public LastTime(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LastTime(columnName);
        }
    }

    public class LatestDate : BaseAggregate
    {
        public LatestDate(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LatestDate(colName);
        }
    }

    public class LatestTime : BaseAggregate
    {
        public LatestTime(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LatestTime(colName);
        }
    }

    /// <summary>
    /// Wraps the inner group schema that GroupBySchema hands to the inner grouping; the public
    /// constructor always starts with a new inner schema.
    /// </summary>
    public class GroupSchema
    {
        internal Database.TableOperations.Grouping.Schemas.GroupSchema _GroupSchema;

        public GroupSchema()
        {
            _GroupSchema = new Database.TableOperations.Grouping.Schemas.GroupSchema();
        }


        /// <summary>
        /// SetGroupValues and AddValues both forward the array unchanged, and the inner schema
        /// decides what each does with it.
        /// </summary>
        public void SetGroupValues(object[] values)
        {
            _GroupSchema.SetGroupValues(values);
        }

        public void AddValues(object[] values)
        {
            _GroupSchema.AddValues(values);
        }

        /// <summary>
        /// Adds the wrapper's inner aggregate itself, not a copy, and returns this schema so calls
        /// can be chained, for example new GroupSchema().AddAggregate(new
        /// Count("A")).AddAggregate(new SumLong("B")).
        /// </summary>
        public GroupSchema AddAggregate(BaseAggregate aggregate)
        {
            _GroupSchema.Aggregates.Add(aggregate._Aggregate);
            return this;
        }

        /// <summary>
        /// Builds a new list of fresh wrappers on each call. They are plain BaseAggregate objects
        /// around the same inner aggregates, so SetColumnName on them changes the schema's
        /// aggregates.
        /// </summary>
        public List<BaseAggregate> GetAggregates()
        {
            List<BaseAggregate> aggrs = new List<BaseAggregate>();

            foreach(var a in _GroupSchema.Aggregates)
            {
                aggrs.Add(new BaseAggregate(a));
            }

            return aggrs;
        }

    }

    public class AverageNumber : BaseAggregate
    {
        public AverageNumber(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.AverageNumber(colName);
        }
    }

    public class FirstDecimal : BaseAggregate
    {
        public FirstDecimal(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.FirstDecimal(columnName);
        }
    }

    public class FirstLong : BaseAggregate
    {
        public FirstLong(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.FirstLong(columnName);
        }
    }

    public class LastDecimal : BaseAggregate
    {
        public LastDecimal(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LastDecimal(columnName);
        }
    }

    public class LastLong : BaseAggregate
    {
        public LastLong(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LastLong(columnName);
        }
    }

    public class MaxDecimal : BaseAggregate
    {
        public MaxDecimal(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.MaxDecimal(colName);
        }
    }

    public class MaxLong : BaseAggregate
    {
        public MaxLong(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.MaxLong(colName);
        }
    }

    public class MedianDecimal : BaseAggregate
    {
        public MedianDecimal(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.MedianDecimal(colName);
        }
    }

    public class MedianLong : BaseAggregate
    {
        public MedianLong(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.MedianLong(colName);
        }
    }

    public class MinDecimal : BaseAggregate
    {
        public MinDecimal(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.MinDecimal(colName);
        }
    }

    public class MinLong : BaseAggregate
    {
        public MinLong(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.MinLong(colName);
        }
    }

    public class SampleSDNumber : BaseAggregate
    {
        public SampleSDNumber(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.SampleSDNumber(colName);
        }
    }

    public class SampleVarianceNumber : BaseAggregate
    {
        public SampleVarianceNumber(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.SampleVarianceNumber(colName);
        }
    }

    public class SDNumber : BaseAggregate
    {
        public SDNumber(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.SDNumber(colName);
        }
    }

    public class SumDecimal : BaseAggregate
    {
        public SumDecimal(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.SumDecimal(colName);
        }
    }

    public class SumLong : BaseAggregate
    {
        public SumLong(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.SumLong(colName);
        }
    }

    public class VarianceNumber : BaseAggregate
    {
        public VarianceNumber(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.VarianceNumber(colName);
        }
    }

    public class AverageTextLength : BaseAggregate
    {
        public AverageTextLength(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.AverageTextLength(colName);
        }
    }

    public class FirstText : BaseAggregate
    {
        public FirstText(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.FirstText(columnName);
        }
    }

    public class LastText : BaseAggregate
    {
        public LastText(string columnName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LastText(columnName);
        }
    }

    public class LongestText : BaseAggregate
    {
        public LongestText(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.LongestText(colName);
        }
    }

    public class MaxTextLengt : BaseAggregate
    {
        public MaxTextLengt(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.MaxTextLength(colName);
        }
    }

    public class MinTextLength : BaseAggregate
    {
        public MinTextLength(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.MinTextLength(colName);
        }
    }

    public class ShortestText : BaseAggregate
    {
        public ShortestText(string colName)
        {
            _Aggregate = new Database.TableOperations.Grouping.Schemas.ShortestText(colName);
        }
    }

}
