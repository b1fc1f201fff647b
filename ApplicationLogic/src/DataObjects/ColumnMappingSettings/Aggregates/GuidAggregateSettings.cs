/*
 * Holds the aggregate chosen for a Guid column and turns it into an aggregate object and a
 * localized label. Only counts and the first or last value are offered. GetAggregate and
 * GetSettingsDisplayString each switch on Aggregate and cover all six enum values, so their
 * default branches throw only for values outside the enum.
 */
using System;
using System.Xml.Serialization;
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable()]
    public class GuidAggregateSettings : BaseAggregateSettings
    {
        /// <summary>
        /// The explicit XML type name keeps this nested enum apart from the other settings classes'
        /// nested enums, which share the name AggregateTypes.
        /// </summary>
        [XmlType("GuidAggragateTypes")]
        public enum AggregateTypes
        {
            First,
            Last,
            Count,
            CountNull,
            CountNotNull,
            CountDistinct
        }

        /// <summary>
        /// After the parameterless constructor this is First, the zero value of the enum.
        /// </summary>
        public GuidAggregateSettings.AggregateTypes Aggregate { get; set; }

        public GuidAggregateSettings() : base() { }

        public GuidAggregateSettings(GuidAggregateSettings.AggregateTypes aggregate)
        {
            this.Aggregate = aggregate;
        }

        public override BaseAggregate GetAggregate(string colName)
        {
            switch (this.Aggregate)
            {
                case AggregateTypes.Count:
                    return new Count(colName);
                case AggregateTypes.CountNull:
                    return new CountNull(colName);
                case AggregateTypes.CountNotNull:
                    return new CountNotNull(colName);
                case AggregateTypes.CountDistinct:
                    return new CountDistinct(colName);
                // First and Last reuse the text aggregates.
                case AggregateTypes.First:
                    return new FirstText(colName);
                case AggregateTypes.Last:
                    return new LastText(colName);
                default:
                    throw new NotImplementedException($"AggregateType {this.Aggregate} is not implemented");
            }
        }

        /// <summary>
        /// The labels are shared with the other settings classes, so Count shows the same amount
        /// label as the number and text counts.
        /// </summary>
        public override string GetSettingsDisplayString()
        {
            switch (Aggregate)
            {
                case GuidAggregateSettings.AggregateTypes.Count:
                    return Application.LanguageHandler.AllText.Labels.T_Amount;
                case GuidAggregateSettings.AggregateTypes.CountNull:
                    return Application.LanguageHandler.AllText.Labels.T_NumNull;
                case GuidAggregateSettings.AggregateTypes.CountNotNull:
                    return Application.LanguageHandler.AllText.Labels.T_NumNotNull;
                case GuidAggregateSettings.AggregateTypes.CountDistinct:
                    return Application.LanguageHandler.AllText.Labels.T_Variants;
                case GuidAggregateSettings.AggregateTypes.First:
                    return Application.LanguageHandler.AllText.Labels.T_FirstValue;
                case GuidAggregateSettings.AggregateTypes.Last:
                    return Application.LanguageHandler.AllText.Labels.T_LastValue;
                default:
                    throw new NotImplementedException($"AggregateType {this.Aggregate} is not implemented");
            }
        }

        /// <summary>
        /// The copy is built from Aggregate alone.
        /// </summary>
        public override BaseAggregateSettings Clone()
        {
            return new GuidAggregateSettings(this.Aggregate);
        }
    }
}
