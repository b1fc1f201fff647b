/*
 * Groups a table's rows by the text of chosen columns and computes the aggregates that a
 * GroupSchema template lists. The constructor maps the group columns and the distinct aggregate
 * columns into one read connector. Process scans every row under the table's read lock; for each
 * new key it clones and prepares the template, and for every row it feeds the aggregate values to
 * that group's clone. ToTable then sorts the groups by their group values with the database
 * culture, writes one row per group into a new table and clears the groups.
 */
using Database.Columns;
using Database.Exceptions;
using Database.TableOperations.Grouping.Schemas;
using Database.TableUtility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Database.TableOperations.Grouping
{
    public class GroupBySchema : BaseGroup
    {
        /// <summary>
        /// Template that is never fed values itself; each new group gets its own clone.
        /// </summary>
        private GroupSchema _Schema;

        /// <summary>
        /// Maps the joined text of a group's values to that group's schema clone, which holds both
        /// its group values and its aggregate state.
        /// </summary>
        private Dictionary<string, GroupSchema> _Groups;

        public GroupBySchema(TableHandler table, string[] gruppierungsFelder, GroupSchema schema) : base(table)
        {
            this._Schema = schema;
            List<int>    groupIndex = new List<int>();
            List<int>    calcIndex  = new List<int>();
            List<string> colNames   = new List<string>();
            int          i          = 0;
            foreach (var feld in gruppierungsFelder)
            {
                groupIndex.Add(i);
                colNames.Add(feld);
                i++;
            }

            // Takes one column name per aggregate, in aggregate order, and may hold duplicates.
            var calcFelder = new string[_Schema.Aggregates.Count];
            i = 0;
            foreach (var agg in _Schema.Aggregates)
            {
                calcFelder[i] = agg.ColName;
                i++;
            }

            // Each distinct column is read once, so aggregates on the same column, or on a group
            // column, share a position: group {"A"} with aggregates on B, B and A gives colNames
            // [A,B] and calcIndex [1,0].
            foreach (var auswertung in calcFelder)
            {
                if (!colNames.Contains(auswertung))
                {
                    colNames.Add(auswertung);
                }

                var index = colNames.IndexOf(auswertung);
                if (!calcIndex.Contains(index))
                {
                    calcIndex.Add(index);
                }
            }

            AllColumns       = Table.GetColumnConnector(colNames.ToArray());
            GroupColumnIndex = groupIndex.ToArray();
            CalcColumnIndex  = calcIndex.ToArray();
            // There is one output column per aggregate, even when several aggregates read the same
            // input column.
            OutCount         = _Schema.Aggregates.Count;
            OutColumns       = _Schema.GetResultColumns();

            _Groups = new Dictionary<string, GroupSchema>();

            var groupFields = new List<BaseColumnHandler>();
            foreach (int index in GroupColumnIndex)
            {
                groupFields.Add(AllColumns.Columns[index]);
            }

            GroupFields = new ColumnConnector(groupFields);
        }

        private void GroupBy(Func<int, int, int, DateTime, bool> callback)
        {
            Table.ReadLock.Wait();
            try
            {
                // calcData takes its length from the schema, and the copy loop below reads
                // CalcColumnIndex at each of those positions, so this count must not exceed
                // CalcColumnIndex.Length.
                int valueCount = _Schema.GetInputColumnCount();

                // Both buffers are allocated once and refilled for every row.
                object[] groupData  = new object[GroupColumnIndex.Length];
                object[] calcData   = new object[valueCount];
                try
                {
                    AllColumns.StartReading();
                    for (int j = 0; j < AllColumns.Count(); j++)
                    {
                        object[] rawData     = AllColumns.GetNextRow();
                        
                        var      messageTimer = DateTime.Now;

                        for (int valueIndex = 0; valueIndex < calcData.Length; valueIndex++)
                        {
                            calcData[valueIndex] = rawData[CalcColumnIndex[valueIndex]];
                        }

                        for (int groupIndex = 0; groupIndex < groupData.Length; groupIndex++)
                        {
                            groupData[groupIndex] = rawData[GroupColumnIndex[groupIndex]];
                        }

                        // The key is built from the text of the group values, as in
                        // GroupByFunction.
                        string key = string.Join(KeySeparator, groupData);
                        // A single hash lookup returns a reference to the existing entry, or adds
                        // a null entry and returns a reference to that; exists tells which case
                        // applies, and in the new case the entry must be assigned through the
                        // reference.
                        ref var entry = ref CollectionsMarshal.GetValueRefOrAddDefault(_Groups, key, out var exists);
                        if (exists)
                        {
                            entry.AddValues(calcData);
                        }
                        else
                        {
                            // A new group's clone is set up with CreateIndexMapping and its group
                            // values before its first AddValues call, and is then stored through
                            // the reference.
                            var schema = _Schema.Clone();
                            schema.CreateIndexMapping();
                            schema.SetGroupValues(groupData);
                            schema.AddValues(calcData);
                            entry = schema;
                        }

                        // j has not yet been incremented here, so progress counts from 0, unlike
                        // the 1-based count in GroupByFunction.
                        if (callback.Invoke(j,_Groups.Count,AllColumns.Count(), messageTimer))
                        {
                            return;
                        }
                    }
                }
                finally
                {
                    AllColumns.FinishReading();
                }
            }
            finally
            {
                Table.ReadLock.Release();
            }
        }

        /// <summary>
        /// Orders groups by their group values column by column; the first column that compares
        /// non-zero decides.
        /// </summary>
        private class GroupSchemaComparer : IComparer<GroupSchema>
        {
            readonly System.Collections.Comparer _comparer;
            readonly CultureInfo                 _cultInfo;
            readonly CompareOptions              _txtCompareOptions;
            public GroupSchemaComparer(CultureInfo cultInfo, CompareOptions txtCompareOptions)
            {
                _comparer = new System.Collections.Comparer(cultInfo);
                _cultInfo = cultInfo;
                _txtCompareOptions = txtCompareOptions;
            }
            public int Compare(GroupSchema x, GroupSchema y)
            {
                if (ReferenceEquals(x, y)) return 0;
                // Only schemas with the same number of group values can be compared; any other
                // pair throws a DBException.
                if (x.GetGroupValues().Length != y.GetGroupValues().Length) throw new DBException("Two Groups can not be compared because they have a different Schema");

                object[] vectorX = x.GetGroupValues();
                object[] vectorY = y.GetGroupValues();
                for (int i = 0; i < vectorX.Length; i++)
                {
                    // The first matching arm wins. A DBNull or null on the left sorts x first, and
                    // a DBNull on the right sorts x after. Two strings compare with the culture
                    // and text options; other pairs with a non-null right value use the
                    // culture-aware Comparer, and a null right value gives -1. For example, ("A",
                    // DBNull) against ("A", 5) gives 0 and then -1.
                    int cmp = (vectorX[i], vectorY[i]) switch
                    {
                        (DBNull, DBNull)                                => 0,
                        (DBNull, var _)                                 => -1,
                        (null, var _)                                   => -1,
                        (_, DBNull)                                     => 1,
                        (string textX, string textY)                    => string.Compare(textX, textY, _cultInfo, _txtCompareOptions),
                        (var _, not null)                               => _comparer.Compare(vectorX[i], vectorY[i]),
                        _                                               => -1
                    };
                    if (cmp != 0)
                        return cmp;
                }

                return 0;
            }
        }

        /// <summary>
        /// Like GroupByFunction's version, but the groups are written in the order set by
        /// GroupSchemaComparer.
        /// </summary>
        private void ToColumns(TableHandler table)
        {
            var groupConnector  = ColumnConnector.RequestColumns(table.Database, GroupFields.GetColumnNames(),GroupFields.GetColumnTypes());
            var outputConnector = new ColumnConnector(OutColumns);

            table.AddColumns(groupConnector.Columns);
            table.AddColumns(outputConnector.Columns);

            groupConnector.StartWriting();
            try
            {
                outputConnector.StartWriting();
                // Sorting uses the target table's database culture and text options; OrderBy keeps
                // the dictionary order among equal groups.
                var outList = _Groups.Values.OrderBy(a => a, new GroupSchemaComparer(table.Database.Culture,table.Database.TextCompareOptions)).ToList();
                foreach (var group in outList)
                {
                    groupConnector.WriteRow(group.GetGroupValues());
                    outputConnector.WriteRow(group.GetResultValues());
                }

            }
            finally
            {
                groupConnector.FinishWriting(true);
                outputConnector.FinishWriting(true);
            }
        }

        /// <summary>
        /// Grouping must finish before ToColumns reads _Groups; clearing afterwards frees the
        /// clones.
        /// </summary>
        public override TableHandler ToTable(string newTableName)
        {
            PreProcess();
            Process();
            PostProcess();

            TableHandler table = Table.Database.CreateTable(newTableName);
            ToColumns(table);
            foreach (var set in Table.GetDistinctIndexSets())
            {
                set.Finish();
            }
            _Groups.Clear();
            return table;
        }

        protected override void PostProcess()
        {
        }

        protected override void PreProcess()
        {
        }

        /// <summary>
        /// All grouping happens here; the pre and post steps have nothing to do.
        /// </summary>
        protected override void Process()
        {
            GroupBy(Table.Database.CancelCallback);
        }
    }
}
