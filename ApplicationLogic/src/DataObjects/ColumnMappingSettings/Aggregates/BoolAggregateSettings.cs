/*
 * Stores which aggregation to run on a column of bools and turns that choice into work and text.
 * GetAggregate maps the chosen enum value to a BaseAggregate built for the given column name.
 * GetSettingsDisplayString maps the same value to a localized label, and Clone copies the choice.
 * The Aggregate property is the only state, so both switches must be kept in step: a value added
 * to the enum but not to a switch throws NotImplementedException when used.
 */
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;
using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class BoolAggregateSettings : BaseAggregateSettings
    {
        /// <summary>
        /// The XmlType attribute gives this nested enum an XML type name of its own, so
        /// XmlSerializer can tell it apart from other nested enums also named AggregateTypes.
        /// </summary>
        [System.Xml.Serialization.XmlType("BoolAggragateTypes")]
        public enum AggregateTypes
        {
            /// <summary>
            /// XmlSerializer writes enum members by name, so renaming a member breaks reading
            /// settings saved under the old name, while reordering members does not.
            /// </summary>
            CountTrue,
            CountFalse,
            First,
            Last,
            Count,
            CountNull,
            CountNotNull,
            CountDistinct
        }

        /// <summary>
        /// Defines the applied bool aggregation algorithm
        /// </summary>
        public AggregateTypes Aggregate { get; set; }

        /// <summary>
        /// Simple ctor
        /// </summary>
        public BoolAggregateSettings()
        {
        }

        /// <summary>
        /// Simple ctor
        /// </summary>
        /// <param name="aggregate">
        /// The aggreation algorithm to use
        /// </param>
        public BoolAggregateSettings(AggregateTypes aggregate)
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
            // Count, CountNull, CountNotNull and CountDistinct build the same aggregate classes
            // the date settings use, while First and Last get bool-specific classes; a value
            // outside the enum, such as a cast integer, reaches the default branch and throws.
            switch (Aggregate)
            {
                case AggregateTypes.CountTrue:
                    return new CountTrue(colName);
                case AggregateTypes.CountFalse:
                    return new CountFalse(colName);
                case AggregateTypes.Count:
                    return new Count(colName);
                case AggregateTypes.CountNull:
                    return new CountNull(colName);
                case AggregateTypes.CountNotNull:
                    return new CountNotNull(colName);
                case AggregateTypes.CountDistinct:
                    return new CountDistinct(colName);
                case AggregateTypes.First:
                    return new FirstBool(colName);
                case AggregateTypes.Last:
                    return new LastBool(colName);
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
            // Labels come from the application's current language texts, so the result follows the
            // UI language; CountTrue and CountFalse show the yes and no count labels.
            switch (Aggregate)
            {
                case AggregateTypes.CountTrue:
                    return Application.LanguageHandler.AllText.Labels.T_NumYes;
                case AggregateTypes.CountFalse:
                    return Application.LanguageHandler.AllText.Labels.T_NumNo;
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
        /// Aggregate is the only state, so a new instance with the same value is a full,
        /// independent copy.
        /// </summary>
        public override BaseAggregateSettings Clone()
        {
            return new BoolAggregateSettings(Aggregate);
        }
    }
}
