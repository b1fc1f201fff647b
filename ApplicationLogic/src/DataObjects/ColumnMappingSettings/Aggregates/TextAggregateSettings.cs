/*
 * Holds the aggregate chosen for a text column and turns it into an aggregate object, a localized
 * label or a copy. Besides counts and the first or last value, it offers the longest and shortest
 * text and the maximum, minimum and average text length. GetAggregate and GetSettingsDisplayString
 * each switch on Aggregate with a case for every one of the eleven enum values. Their defaults
 * therefore throw only for values outside the enum.
 */
using System;
using System.Xml.Serialization;
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable()]
    public class TextAggregateSettings : BaseAggregateSettings
    {
        /// <summary>
        /// The explicit XML type name keeps this nested enum apart from the same-named enums in the
        /// other settings classes.
        /// </summary>
        [XmlType("TextAggregateTypes")]
        public enum AggregateTypes
        {
            Count,
            Longest,
            Shortest,
            MaxLength,
            MinLength,
            AvgLength,
            First,
            Last,
            CountNull,
            CountNotNull,
            CountDistinct
        }

        /// <summary>
        /// After the parameterless constructor this is Count, the zero value of the enum.
        /// </summary>
        public TextAggregateSettings.AggregateTypes Aggregate { get; set; }

        public TextAggregateSettings() : base() { }

        /// <summary>
        /// Sets the aggregate choice directly; Clone uses this constructor.
        /// </summary>
        public TextAggregateSettings(TextAggregateSettings.AggregateTypes aggregate)
        {
            this.Aggregate = aggregate;
        }

        /// <summary>
        /// Each call builds a new aggregate object bound to the given column name.
        /// </summary>
        public override BaseAggregate GetAggregate(string colName)
        {
            switch (this.Aggregate)
            {
                case AggregateTypes.Longest:
                    return new LongestText(colName);
                case AggregateTypes.Shortest:
                    return new ShortestText(colName);
                case AggregateTypes.Count:
                    return new Count(colName);
                case AggregateTypes.CountNull:
                    return new CountNull(colName);
                case AggregateTypes.CountNotNull:
                    return new CountNotNull(colName);
                case AggregateTypes.MaxLength:
                    return new MaxTextLengt(colName);
                case AggregateTypes.MinLength:
                    return new MinTextLength(colName);
                case AggregateTypes.AvgLength:
                    return new AverageTextLength(colName);
                case AggregateTypes.CountDistinct:
                    return new CountDistinct(colName);
                // First and Last use the same text aggregates as GuidAggregateSettings.
                case AggregateTypes.First:
                    return new FirstText(colName);
                case AggregateTypes.Last:
                    return new LastText(colName);
                default:
                    throw new NotImplementedException($"AggregateType {this.Aggregate} is not implemented");
            }
        }
        /// <summary>
        /// Each length aggregate has its own label, while the count and first or last labels match
        /// those of the number and Guid settings.
        /// </summary>
        public override string GetSettingsDisplayString()
        {
            switch (this.Aggregate)
            {
                case AggregateTypes.Longest:
                    return Application.LanguageHandler.AllText.Labels.T_LongestText;
                case AggregateTypes.Shortest:
                    return Application.LanguageHandler.AllText.Labels.T_ShortestText;
                case AggregateTypes.Count:
                    return Application.LanguageHandler.AllText.Labels.T_Amount;
                case AggregateTypes.CountNull:
                    return Application.LanguageHandler.AllText.Labels.T_NumNull;
                case AggregateTypes.CountNotNull:
                    return Application.LanguageHandler.AllText.Labels.T_NumNotNull;
                case AggregateTypes.MaxLength:
                    return Application.LanguageHandler.AllText.Labels.T_MaxTextLen;
                case AggregateTypes.MinLength:
                    return Application.LanguageHandler.AllText.Labels.T_MinTextLen;
                case AggregateTypes.AvgLength:
                    return Application.LanguageHandler.AllText.Labels.T_AvgTextLen;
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
        /// The copy is built from Aggregate alone, so changing the copy's choice leaves the
        /// original unchanged.
        /// </summary>
        public override BaseAggregateSettings Clone()
        {
            return new TextAggregateSettings(Aggregate);
        }
    }
}
