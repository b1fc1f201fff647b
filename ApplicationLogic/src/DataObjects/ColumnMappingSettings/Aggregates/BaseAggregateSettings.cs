/*
 * Abstract base for a column's aggregate settings: each subclass turns its stored choice into a
 * BaseAggregate for a named column, gives a display label and copies itself. The XmlInclude
 * attributes let XmlSerializer handle the six listed subclasses through this base type.
 */
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;

[Serializable]
[XmlInclude(typeof(BoolAggregateSettings))]
[XmlInclude(typeof(NumberAggregateSettings))]
[XmlInclude(typeof(TextAggregateSettings))]
[XmlInclude(typeof(DateAggregateSettings))]
[XmlInclude(typeof(TimeAggregateSettings))]
[XmlInclude(typeof(GuidAggregateSettings))]
public abstract class BaseAggregateSettings
{
    public abstract BaseAggregate GetAggregate(string colName);

    public abstract string GetSettingsDisplayString();

    public abstract BaseAggregateSettings Clone();
}
