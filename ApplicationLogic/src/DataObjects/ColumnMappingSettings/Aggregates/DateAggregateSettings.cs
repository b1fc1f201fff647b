/*
 * Holds the aggregation chosen for a column of dates and turns it into a BaseAggregate or a
 * localized label. GetAggregate and GetSettingsDisplayString both switch on the single Aggregate
 * property. Earliest, Latest, First and Last get date-specific aggregate classes, while the
 * counting choices share the general ones. Clone copies the choice into a new instance.
 */
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;
using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    public class DateAggregateSettings : BaseAggregateSettings
    {
        /// <summary>
        /// This enum has no XmlType attribute, so XmlSerializer uses its own type name; members are
        /// written by name, so renaming one breaks reading saved settings.
        /// </summary>
        public enum AggregateTypes
        {
            Earliest,
            Latest,
            First,
            Last,
            Count,
            CountNull,
            CountNotNull,
            CountDistinct
        }

        /// <summary>
        /// Defines the applied date aggregation algorithm
        /// </summary>
        public AggregateTypes Aggregate { get; set; }

        /// <summary>
        /// Simple ctor
        /// </summary>
        public DateAggregateSettings()
        {
        }

        /// <summary>
        /// Simple ctor
        /// </summary>
        /// <param name="aggregate">
        /// The aggreation algorithm to use
        /// </param>
        public DateAggregateSettings(AggregateTypes aggregate)
        {
            Aggregate = aggregate;
        }

        /// <summary>
        /// Retrieves the aggrregate out of the settings for further processing
        /// </summary>
        /// <param name="colName">The name of the column to be aggregated</param>
        /// <returns>The Aggregate for further processing</returns>
        public override BaseAggregate GetAggregate(string colName)
        {
            // Each case builds a new aggregate bound to colName, so repeated calls give separate
            // objects; any value not listed, for example an integer cast to AggregateTypes,
            // reaches the default branch and throws.
            switch (Aggregate)
            {
                case AggregateTypes.Earliest:
                    return new EarliestDate(colName);
                case AggregateTypes.Latest:
                    return new LatestDate(colName);
                case AggregateTypes.Count:
                    return new Count(colName);
                case AggregateTypes.CountNull:
                    return new CountNull(colName);
                case AggregateTypes.CountNotNull:
                    return new CountNotNull(colName);
                case AggregateTypes.CountDistinct:
                    return new CountDistinct(colName);
                case AggregateTypes.First:
                    return new FirstDate(colName);
                case AggregateTypes.Last:
                    return new LastDate(colName);
                default:
                    throw new NotImplementedException($"AggregateType {Aggregate} is not implemented");
            }
        }

        /// <summary>
        /// Retrieves a speaking representation of the settings
        /// </summary>
        /// <returns></returns>
        public override string GetSettingsDisplayString()
        {
            // Keep these cases in step with GetAggregate: the counting, First and Last labels are
            // the ones the bool settings show, and only Earliest and Latest have date-specific
            // text.
            switch (Aggregate)
            {
                case AggregateTypes.Earliest:
                    return Application.LanguageHandler.AllText.Labels.T_Earliest;
                case AggregateTypes.Latest:
                    return Application.LanguageHandler.AllText.Labels.T_Latest;
                case AggregateTypes.Count:
                    return Application.LanguageHandler.AllText.Labels.T_Amount;
                case AggregateTypes.CountNull:
                    return Application.LanguageHandler.AllText.Labels.T_NumNull;
                case AggregateTypes.CountNotNull:
                    return Application.LanguageHandler.AllText.Labels.T_NumNotNull;
                case AggregateTypes.CountDistinct:
                    return Application.LanguageHandler.AllText.Labels.T_Variants;
                case AggregateTypes.First:
                    return Application.LanguageHandler.AllText.Labels.T_FirstValue;
                case AggregateTypes.Last:
                    return Application.LanguageHandler.AllText.Labels.T_LastValue;
                default:
                    throw new NotImplementedException($"AggregateType {Aggregate} is not implemented");
            }
        }

        /// <summary>
        /// The single enum property is the whole state, so this copy shares nothing with the
        /// original.
        /// </summary>
        public override BaseAggregateSettings Clone()
        {
            return new DateAggregateSettings(Aggregate);
        }
    }
}
