/*
 * Groups a table's rows by the text of chosen columns and folds each group's values through a
 * function the caller supplies. The constructor builds one read connector in which the group
 * columns come first and any further aggregate columns follow, and it records the positions of
 * both kinds. ToTable runs Process, which scans every row under the table's read lock and fills
 * Groups. It then runs PostProcess, which passes each group's results and non-null counts to the
 * optional post function. Finally it writes one row per group into a new table and clears Groups.
 */
using Database.Columns;
using Database.TableUtility;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace Database.TableOperations.Grouping
{
    public class GroupByFunction : BaseGroup
    {
        /// <summary>
        /// Keyed by the joined text of a group's values; GroupValues holds those values,
        /// ResultValues the OutCount slots that the calc function updates, and Counts the per-slot
        /// tally kept by CountNotNull.
        /// </summary>
        public Dictionary<string, (object[] GroupValues, object[] ResultValues, long[] Counts)> Groups;
        /// <summary>
        /// Receives the group's result slots and the current row's aggregate values and must update
        /// the slots in place; for a new group, every slot starts as null.
        /// </summary>
        private Action<object[], object[]>                                    CalcFunction;
        private Action<object[], object[]>                                    PostFunction;

        public GroupByFunction(TableHandler table,
                               string[]     gruppierungsFelder,
                               string[]     auswerteFelder,
                               Action<object[], object[]>    calc,
                               Action<object[],object[]>    postCalc,
                               params BaseColumnHandler[]   newColumns) : base(table)
        {
            CalcFunction = calc;
            PostFunction = postCalc;
            List<int>    groupIndex  = new List<int>();
            List<int>    calcIndex   = new List<int>();
            List<string> colNames    = new List<string>();
            int i = 0;
            // Group columns are added first, so each one's position in the connector equals its
            // position in gruppierungsFelder.
            foreach (var feld in gruppierungsFelder)
            {
                groupIndex.Add(i);
                colNames.Add(feld);
                i++;
            }

            i = 0;
            // A field that is already listed, for instance one that is also a group field, reuses
            // its position instead of adding a second column: group {"A"} with auswerte {"A","B"}
            // gives colNames [A,B] and calcIndex [0,1].
            foreach (var auswertung in auswerteFelder)
            {
                if (colNames.Contains(auswertung))
                {
                    calcIndex.Add(colNames.IndexOf(auswertung));
                }
                else
                {
                    colNames.Add(auswertung);
                    calcIndex.Add(colNames.IndexOf(auswertung));
                }
            }

            AllColumns       = Table.GetColumnConnector(colNames.ToArray());
            GroupColumnIndex = groupIndex.ToArray();
            CalcColumnIndex  = calcIndex.ToArray();
            OutCount         = newColumns.Length;
            OutColumns       = new List<BaseColumnHandler>(newColumns);
            Groups           = new Dictionary<string, (object[], object[], long[])>();

            var groupFields = new List<BaseColumnHandler>();
            // GroupFields keeps the handlers of the group columns alone, so that ToColumns can
            // copy their names and types.
            foreach (int index in GroupColumnIndex)
            {
                groupFields.Add(AllColumns.Columns[index]);
            }

            GroupFields = new ColumnConnector(groupFields);
        }

        private void GroupBy(Action<object[], object[]> calc, Func<int, int, int, DateTime, bool> callback)
        {
            Table.ReadLock.Wait();
            try
            {
                int i = 0;
                try
                {
                    AllColumns.StartReading();
                    while (i < AllColumns.Count())
                    {
                        object[] rawData    = AllColumns.GetNextRow();
                        object[] groupData  = new object[GroupColumnIndex.Length];
                        object[] calcData   = new object[CalcColumnIndex.Length];
                        int      valIdx     = 0;
                        int      calcIdx    = 0;
                        var      messageTimer = DateTime.Now;
                        for (int j = 0; j < rawData.Length; j++)
                        {
                            // calcData is filled in the order of auswerteFelder, so each slot
                            // matches its field in that list.
                            for (int k = 0; k < CalcColumnIndex.Length; k++)
                            {
                                if (CalcColumnIndex[k] == j)
                                {
                                    calcData[k] = rawData[j];
                                }
                            }

                            // The group columns occupy positions 0 to n-1, so filling groupData in
                            // column order keeps it in gruppierungsFelder order.
                            if (Array.Exists(GroupColumnIndex, idx => idx == j))
                            {
                                groupData[valIdx++] = rawData[j];
                            }
                        }

                        // Values ("A", 5) become "A", KeySeparator, "5"; groups are told apart by
                        // the text of their values, so values whose ToString output is the same
                        // fall into one group.
                        string key = string.Join(KeySeparator, groupData);

                        // A new group gets a fresh all-null slot array for calc and zeroed counts;
                        // groupData is allocated per row, so the stored array belongs to this
                        // group alone.
                        if (!Groups.ContainsKey(key))
                        {
                            var countArray = new object[OutCount];
                            calc(countArray, calcData);
                            var newCounts  = new long[OutCount];
                            Groups.Add(key, (groupData, countArray, newCounts));
                            // Runs after calc, so a slot's count grows for each row after which
                            // that slot holds something other than null or DBNull.
                            CountNotNull(Groups[key].ResultValues,Groups[key].Counts);
                        }
                        else
                        {
                            object[] countArray = Groups[key].ResultValues;
                            calc(countArray, calcData);
                            CountNotNull(Groups[key].ResultValues,Groups[key].Counts);
                        }
                        i++;
                        // The callback gets the rows done so far (counted from 1), the group
                        // count, the total row count and a timestamp; a true result stops the
                        // scan, the finally blocks still release the reader and the lock, and the
                        // groups gathered so far stay.
                        if (callback.Invoke(i,Groups.Count, AllColumns.Count(), messageTimer))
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
        /// Expects values and counts to have the same length (OutCount) and steps through both by
        /// the same position.
        /// </summary>
        private void CountNotNull(object[] values, long[] counts)
        {
            int counter = 0;
            foreach (var value in values)
            {
                if(value != DBNull.Value && value != null)
                {
                    counts[counter]++;
                }
                counter++;
            }
        }

        /// <summary>
        /// Requests new columns with the group columns' names and types, adds them and OutColumns
        /// to the target table, then writes each group's values and results as one row in the two
        /// connectors, with no sorting; both writers are finished even on failure.
        /// </summary>
        public void ToColumns(TableHandler table)
        {
            var groupConnector  = ColumnConnector.RequestColumns(table.Database, GroupFields.GetColumnNames(),GroupFields.GetColumnTypes());
            var outputConnector = new ColumnConnector(OutColumns);

            table.AddColumns(groupConnector.Columns);
            table.AddColumns(outputConnector.Columns);
            groupConnector.StartWriting();
            try
            {
                outputConnector.StartWriting();
                foreach (var resultEntry in Groups.Values)
                {
                    groupConnector.WriteRow(resultEntry.GroupValues);
                    outputConnector.WriteRow(resultEntry.ResultValues);
                }
            }
            finally
            {
                groupConnector.FinishWriting(true);
                outputConnector.FinishWriting(true);
            }
        }

        /// <summary>
        /// Grouping, post-processing and writing must run in this order, because ToColumns reads
        /// Groups as PostProcess leaves it.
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

            // Clearing frees the groups and means a later call starts again from an empty
            // dictionary.
            Groups.Clear();
            return table;
        }

        protected override void PreProcess()
        {
        }

        protected override void Process()
        {
            GroupBy(CalcFunction,Table.Database.CancelCallback);
        }

        protected override void PostProcess()
        {
            // Each group's long counts are copied into an object array to fit the delegate's
            // signature; ResultValues is passed as the array the function may change in place.
            if (PostFunction != null)
            {
                foreach (var comb in Groups.Values)
                {
                    object[] counts  = new object[comb.Counts.Length];
                    Array.Copy(comb.Counts, counts, counts.Length);
                    PostFunction.Invoke(comb.ResultValues, counts);
                }
            }
        }
    }
}
