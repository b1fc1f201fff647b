/*
 * Shared base for numeric aggregate settings. It owns the numeric aggregate enum and the Aggregate
 * property and maps each choice to a localized label, while the Decimal and long subclasses build
 * the matching aggregate objects. Both subclasses switch on this same enum, so a new value here
 * needs a case in each of their GetAggregate methods and in the display switch below.
 */
using System;
using System.Xml.Serialization;
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    /// <summary>
    /// These XmlInclude attributes let XML serialization of this abstract type write and read the
    /// Decimal and long subclasses.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(DecimalAggregateSettings))]
    [XmlInclude(typeof(LongAggregateSettings))]
    public abstract class NumberAggregateSettings : BaseAggregateSettings
    {
        /// <summary>
        /// Named NumberAggregateTypes in XML so that it does not clash with the nested
        /// AggregateTypes enums of the other settings classes.
        /// </summary>
        [XmlType("NumberAggregateTypes")]
        public enum AggregateTypes
        {
            Sum,
            Minimum,
            Maximum,
            Average,
            Median,
            Variance,
            SampleVariance,
            SD,
            SampleSD,
            First,
            Last,
            Count,
            CountNull,
            CountNotNull,
            CountDistinct,
        }

        public NumberAggregateSettings() : base() { }

        /// <summary>
        /// Stays at Sum, the zero value of the enum, when a subclass is built with its
        /// parameterless constructor.
        /// </summary>
        public NumberAggregateSettings.AggregateTypes Aggregate { get; set; }

        /// <summary>
        /// Covers all fifteen values; Count maps to the amount label and CountDistinct to the
        /// variants label, the same labels that the Guid and text settings use.
        /// </summary>
        public override string GetSettingsDisplayString()
        {
            switch (this.Aggregate)
            {
                case AggregateTypes.Minimum:
                    return Application.LanguageHandler.AllText.Labels.T_Minimum;
                case AggregateTypes.Maximum:
                    return Application.LanguageHandler.AllText.Labels.T_Maximum;
                case AggregateTypes.Average:
                    return Application.LanguageHandler.AllText.Labels.T_Average;
                case AggregateTypes.Sum:
                    return Application.LanguageHandler.AllText.Labels.T_Sum;
                case AggregateTypes.Count:
                    return Application.LanguageHandler.AllText.Labels.T_Amount;
                case AggregateTypes.CountNull:
                    return Application.LanguageHandler.AllText.Labels.T_NumNull;
                case AggregateTypes.CountNotNull:
                    return Application.LanguageHandler.AllText.Labels.T_NumNotNull;
                case AggregateTypes.Median:
                    return Application.LanguageHandler.AllText.Labels.T_Median;
                case AggregateTypes.Variance:
                    return Application.LanguageHandler.AllText.Labels.T_Variance;
                case AggregateTypes.SampleVariance:
                    return Application.LanguageHandler.AllText.Labels.T_VarianceSample;
                case AggregateTypes.SD:
                    return Application.LanguageHandler.AllText.Labels.T_SD;
                case AggregateTypes.SampleSD:
                    return Application.LanguageHandler.AllText.Labels.T_SDSample;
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
    }
}
