using System;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationLogic.DatabaseWrapper.TableUtility;

public class DynamicTableInserter : ApplicationLogic.DatabaseWrapper.TableUtility.BaseTableInserter
{
    internal Database.TableUtility.DynamicTableInserter _Inserter;
    /// <summary>
    /// With no culture given, text is read using the current thread culture.
    /// </summary>
    public DynamicTableInserter(ApplicationLogic.DatabaseWrapper.Table table, bool recordsAsText, bool emptyAsNull = false, int detectionDepth = 100):
        this(table, recordsAsText, System.Globalization.CultureInfo.CurrentCulture, emptyAsNull, detectionDepth)
    { }
    public DynamicTableInserter(ApplicationLogic.DatabaseWrapper.Table table, bool recordsAsText, System.Globalization.CultureInfo cultInf, bool emptyAsNull = false, int detectionDepth = 100)
    {
        // The inner constructor takes detectionDepth before emptyAsNull, the reverse of this
        // constructor's order, so the two arguments are passed swapped on purpose.
        _Inserter = new Database.TableUtility.DynamicTableInserter(table._Table, recordsAsText, cultInf, detectionDepth, emptyAsNull);
    }
    public void SetHeaders(List<string> headers) { _Inserter.SetHeaders(headers); }
    public void SetCulture(System.Globalization.CultureInfo info) { _Inserter.SetCulture(info); }
    /// <summary>
    /// Use this if you need a specific type for a certain column.
    /// </summary>
    public void SetTypeManual(int index, Type type) { _Inserter.SetTypeManual(index, type); }
    public override bool InsertRecord(List<object> record) { return _Inserter.InsertRecord(record); }
    /// <summary>
    /// ToList throws on a null array.
    /// </summary>
    public override bool InsertRecord(object[] record) { return _Inserter.InsertRecord(record.ToList()); }
    /// <summary>
    /// This function must be called after the last record has been inserted
    /// <para/>and before you want to access the typed records.
    /// </summary>
    public void FinishInserting() { _Inserter.FinishInserting(); }
    /// <summary>
    /// A List&lt;string&gt; cannot be passed as a List&lt;object&gt;, so the strings are copied one
    /// by one into a new list and sent through the object overload.
    /// </summary>
    public override bool InsertRecord(List<string> record)
    {
        List<object> toInsert = new List<object>();
        foreach (var str in record)
            toInsert.Add(str);
        return _Inserter.InsertRecord(toInsert);
    }
}
