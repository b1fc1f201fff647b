/*
 * Pairs the rows of two tables whose key columns have the same text, and keeps every left row even
 * when it has no match. JoinColumns first reads the right key columns into a hash table that maps
 * the joined key text to right row positions. It then scans the left rows: each match adds a left
 * position and a right position to two parallel position sets, and an unmatched left row is paired
 * with -1. Both sets are finished and returned, so entry n of each set together forms one output
 * pair.
 */
using Database.Sets;
using Database.TableUtility;
using System;
using System.Collections.Generic;

namespace Database.TableOperations.Joins
{
    public class LeftJoin : BaseJoin
    {
        public LeftJoin(TableHandler left, TableHandler right, string[] colNamesLeft, string[] colNamesRight,
                        params string[] selectColumns) : base(left, right, colNamesLeft, colNamesRight, selectColumns)
        {
        }

        protected override (PositionSet, PositionSet) JoinColumns(DatabaseHandler database,
                                                                  ColumnConnector        left,
                                                                  ColumnConnector        right,
                                                                  Func<int, int, int, DateTime, bool> callback)
        {
            var leftSet  = new PositionSet(database);
            var rightSet = new PositionSet(database);

            // Maps a key's text to the positions of every right row with that key, in read order.
            var                        hashTable       = new Dictionary<string, List<int>>();
            DateTime                   lastMessageTime = DateTime.Now;
            try
            {
                right.StartReading();
                for (int i = 0; i < right.Count(); i++)
                {
                    object[] rowRight = right.GetNextRow();

                    // Key values are joined with a unit separator, so "1"+"23" and "12"+"3" differ.
                    string key = string.Join(KeySeparator, rowRight);
                    // Skips keys that contain nothing but separators, which happens when every key
                    // value renders as empty text (null and DBNull both do), so such rows can
                    // never be matched.
                    if (key.AsSpan().ContainsAnyExcept(KeySeparator))
                    {
                        if (hashTable.ContainsKey(key))
                        {
                            hashTable[key].Add(i);
                        }
                        else
                        {
                            hashTable.Add(key, new List<int> { i });
                        }

                        // Progress is reported only for rows that are stored; a true result
                        // returns the sets at once, still empty and not finished.
                        if (callback.Invoke(i, 0, right.Count(), lastMessageTime))
                        {
                            return (leftSet, rightSet);
                        }
                    }
                }
            }
            finally
            {
                right.FinishReading();
            }

            lastMessageTime = DateTime.Now;
            try
            {
                left.StartReading();
                for (int i = 0; i < left.Count(); i++)
                {
                    object[] rowLeft = left.GetNextRow();

                    string key = string.Join(KeySeparator, rowLeft);
                    // Matching compares text, so an int 1 matches a string "1"; a left key made
                    // only of separators never matches and falls to the -1 branch.
                    if (hashTable.ContainsKey(key))
                    {
                        List<int> rightIndices = hashTable[key];
                        // One pair is added per matching right row: left row 2 matching right rows
                        // 0 and 5 adds 2, 2 to leftSet and 0, 5 to rightSet.
                        for (int j = 0; j < rightIndices.Count; j++)
                        {
                            leftSet.AddIndex(i);
                            rightSet.AddIndex(rightIndices[j]);
                        }
                    }
                    else
                    {
                        // An unmatched left row still gets one pair, with -1 in rightSet standing
                        // for no right row: left row 4 without a match adds 4 and -1.
                        leftSet.AddIndex(i);
                        rightSet.AddIndex(-1);
                    }
                    // A true result stops the scan but keeps the pairs found so far, which are
                    // still finished below.
                    if (callback.Invoke(i, leftSet.ValueCount, left.Count(), lastMessageTime))
                    {
                        break;
                    }
                }
            }
            finally
            {
                left.FinishReading();
            }

            // Both sets are finished only after the full scan or a stop in the left phase.
            leftSet.Finish();
            rightSet.Finish();

            return (leftSet, rightSet);
        }

        protected override void PostProcess()
        {
        }

        protected override void PreProcess()
        {
        }

        /// <summary>
        /// The join work is all in JoinColumns; these steps have nothing to do.
        /// </summary>
        protected override void Process()
        {
        }
    }
}
