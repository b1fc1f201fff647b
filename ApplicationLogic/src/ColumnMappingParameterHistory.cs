/*
 * Remembers a column-mapping parameter's lane layout, a list of lanes that each hold a list of
 * column settings, and later rebuilds that layout against the current database table. The
 * constructor keeps the ColumnLanes of the last assignment holding a ColumnMappingDataObject.
 * ApplyHistory takes the first assignment's data object and reads the table's column types. It
 * then copies each remembered setting whose column still exists, converting or dropping aggregate
 * settings that no longer fit the column's type. Lanes left empty are omitted, and if no lane
 * survives, the object's earlier lanes are put back.
 */
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using Database.Columns;
using ApplicationLogic.ParameterSignatures;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Logging = NordaRa.Logging;
using Application = ApplicationLogic.Application;

namespace ApplicationLogic
{
    [Serializable]
    public class ColumnMappingParameterHistory : ParameterHistory
    {
        public List<List<ColumnMappingSettings>> LaneHistory { get; set; }

        protected ColumnMappingParameterHistory()
        {
        }

        /// <summary>
        /// Constructor with given Parameter Signature
        /// </summary>
        /// <param name="parameterSignature">Global Parameter Signature</param>
        public ColumnMappingParameterHistory(BaseParameterSignature parameterSignature)
        {
            foreach (BaseAssignment assignment in parameterSignature.Assignments)
            {
                var columnMappingDataObject = assignment.AssignedValue as ColumnMappingDataObject;
                if (columnMappingDataObject != null)
                {
                    // Each matching assignment overwrites the property, so only the last one
                    // counts. The list is held by reference, not copied, and stays null if no
                    // assignment matches.
                    LaneHistory = columnMappingDataObject.ColumnLanes;
                }
            }
        }

        /// <summary>
        /// Pairs each column handler type with the one aggregate settings type it accepts; any
        /// other handler type, or a mismatched pair, yields false.
        /// </summary>
        private bool IsColumnTypeAggregateSettingsMatch(Type colType, BaseAggregateSettings settings)
        {
            if (colType == typeof(DecimalColumnHandler) && settings is DecimalAggregateSettings)
            {
                return true;
            }

            if (colType == typeof(LongColumnHandler) && settings is LongAggregateSettings)
            {
                return true;
            }

            if (colType == typeof(StringColumnHandler) && settings is TextAggregateSettings)
            {
                return true;
            }

            if (colType == typeof(BoolColumnHandler) && settings is BoolAggregateSettings)
            {
                return true;
            }

            if (colType == typeof(GuidColumnHandler) && settings is GuidAggregateSettings)
            {
                return true;
            }

            if (colType == typeof(DateColumnHandler) && settings is DateAggregateSettings)
            {
                return true;
            }

            if (colType == typeof(TimeColumnHandler) && settings is TimeAggregateSettings)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clones the settings and, for long and decimal columns only, replaces a numeric aggregate
        /// of the other kind with the matching kind while keeping its Aggregate value. For example,
        /// DecimalAggregateSettings on a column that is now a LongColumnHandler becomes
        /// LongAggregateSettings with the same Aggregate; any other aggregate stays as cloned.
        /// </summary>
        private ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings GetConvertedColumnMappingSettingsClone(Type colType, ColumnMappingSettings settings)
        {
            ColumnMappingSettings retValue = settings.Clone();

            if (colType == typeof(LongColumnHandler))
            {
                if (settings.AggregateSettings is DecimalAggregateSettings decimalAgg)
                {
                    retValue.AggregateSettings = new LongAggregateSettings()
                        { Aggregate = decimalAgg.Aggregate };
                }
            }
            else if (colType == typeof(DecimalColumnHandler))
            {
                if (settings.AggregateSettings is LongAggregateSettings longAgg)
                {
                    retValue.AggregateSettings = new DecimalAggregateSettings()
                        { Aggregate = longAgg.Aggregate };
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns a clone that fits the column type, or null when the aggregate mismatches and the
        /// column is neither long nor decimal. For example, TextAggregateSettings on a
        /// DateColumnHandler column gives null, so the caller drops that column.
        /// </summary>
        private ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings GetColumnMappingSettingsClone(Type colType, ColumnMappingSettings settings)
        {
            // Settings without an aggregate are cloned unchanged, whatever the column type.
            if (settings.HasAggregateSettings
                && !IsColumnTypeAggregateSettingsMatch(colType, settings.AggregateSettings))
            {
                if(colType == typeof(LongColumnHandler) || colType == typeof(DecimalColumnHandler))
                {
                    return GetConvertedColumnMappingSettingsClone(colType, settings);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return settings.Clone();
            }
        }
        /// <summary>
        /// Rebuilds only the first assignment's column lanes. Nothing changes when there are no
        /// assignments, the value is not a ColumnMappingDataObject, its table does not exist, or no
        /// lane history was recorded.
        /// </summary>
        public override void ApplyHistory(BaseParameterSignature parameter, Project project)
        {
            Logging.TraceEnterMethods();

            if (parameter.Assignments.Count > 0)
            {
                var columnMappingDataObject = parameter.Assignments[0].AssignedValue as ColumnMappingDataObject;

                if (columnMappingDataObject != null && project.Database.TableExists(columnMappingDataObject.TableName))
                {
                    Dictionary<string, Type> tableColDict = project.Database.GetTable(columnMappingDataObject.TableName).GetColumnTypeDict();

                    if(LaneHistory == null)
                    {
                        return;
                    }

                    // The current lanes are held so they can be restored if the history matches no
                    // current column.
                    var originalLanes = columnMappingDataObject.ColumnLanes;
                    columnMappingDataObject.ColumnLanes = new List<List<ColumnMappingSettings>>();

                    foreach (var lane in LaneHistory)
                    {
                        var columnMappingSettingsListClones = new List<ColumnMappingSettings>();

                        foreach (var columnMappingSetting in lane)
                        {
                            // Settings for columns that are no longer in the table are skipped.
                            if (tableColDict.ContainsKey(columnMappingSetting.ColumnName))
                            {
                                var columnMappingSettingsClone = GetColumnMappingSettingsClone(
                                    tableColDict[columnMappingSetting.ColumnName], columnMappingSetting);

                                if (columnMappingSettingsClone != null)
                                {
                                    // Only clones that are kept are rebuilt against the current
                                    // project before joining the lane.
                                    columnMappingSettingsClone.RebuildAfterLoad(project);
                                    columnMappingSettingsListClones.Add(columnMappingSettingsClone);
                                }
                            }
                        }

                        // A lane whose columns were all dropped is left out instead of kept empty.
                        // For example, history lanes [[A,B],[C]] against a table holding only A
                        // give [[A]].
                        if (columnMappingSettingsListClones.Count > 0)
                        {
                            columnMappingDataObject.ColumnLanes.Add(columnMappingSettingsListClones);
                        }
                    }

                    // Falling back to the earlier lanes keeps a history that matches nothing from
                    // emptying the mapping.
                    if(columnMappingDataObject.ColumnLanes.Count == 0)
                    {
                        columnMappingDataObject.ColumnLanes = originalLanes;
                    }
                }
            }

            Logging.TraceLeaveMethods();
        }
    }
}
