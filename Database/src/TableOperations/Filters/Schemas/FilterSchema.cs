using System;
using System.Collections.Generic;
using System.Linq;

namespace Database.TableOperations.Filters.Schemas
{
    /// <summary>
    /// The filter is an OR of AND groups. A row matches when every condition in at least one inner
    /// list accepts it.
    /// </summary>
    public class FilterSchema
    {
        /// <summary>
        /// Each inner list is one conjunction. The constructor always adds one empty group, so the
        /// list is never empty.
        /// </summary>
        public List<List<BaseCondition>> Conditions;
        /// <summary>
        /// New conditions go into this list, which is always the last entry of Conditions.
        /// </summary>
        private List<BaseCondition> _CurrentConditions;

        public FilterSchema()
        {
            Conditions = new List<List<BaseCondition>>();
            BeginNewANDCondition();
        }

        /// <summary>
        /// Adds a new Conjunction
        /// </summary>
        /// <returns></returns>
        public FilterSchema BeginNewANDCondition()
        {
            // Later AddCondition calls now fill this new group. Earlier groups stay as they are.
            _CurrentConditions = new List<BaseCondition>();
            Conditions.Add(_CurrentConditions);
            return this;

        }

        /// <summary>
        /// Add a new condition to the current Conjunction
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public FilterSchema AddCondition(BaseCondition condition)
        {
            _CurrentConditions.Add(condition);
            return this;
        }

        /// <summary>
        /// Get the count of distinct condition column names in the FilterSchema (used for creating the InputMappingRow)
        /// </summary>
        /// <returns></returns>
        public int GetInputColumnCount()
        {
            var ret = new HashSet<string>();
            foreach (var con in Conditions)
            {
                foreach(var condItem in con)
                {
                    ret.Add(condItem.ColName);
                }
            }
            return ret.Count;
        }

        /// <summary>
        /// Get the ordered list of conditions columns (e.g. Conjunction 1 = col0, col2; Conj 2 = col0, col1; ret = [col 0, col1, col2])
        /// </summary>
        /// <returns></returns>
        public List<string> GetSelectedColumnNames()
        {
            // Columns are ordered by first appearance across the groups in order.
            // CreateIndexMapping depends on this same order.
            List<string> ret = new List<string>();

            HashSet<string> iteratedColumn = new HashSet<string>();
            foreach (var con in Conditions)
            {
                foreach (var condItem in con)
                {
                    if (!iteratedColumn.Contains(condItem.ColName))
                    {
                        iteratedColumn.Add(condItem.ColName);
                        ret.Add(condItem.ColName);
                    }
                    
                }
            }
            return ret;
        }

        /// <summary>
        /// Create a index mapping for the input mapping rows.
        /// </summary>
        /// <returns></returns>
        public List<List<int>> CreateIndexMapping()
        {
            var ret = new List<List<int>>();

            var sortedColumns = GetSelectedColumnNames();

            foreach (var con in Conditions)
            {
                List<int> r = new List<int>();
                foreach (var filter in con)
                {
                    // Matching uses ordinal string equality, so names differing only in case are
                    // different columns.
                    var found = sortedColumns.FindIndex(s => s.Equals(filter.ColName));
                    // Every condition column is in sortedColumns, so -1 is not expected here.
                    if (found != -1)
                    {
                        r.Add(found);
                    }
                }
                ret.Add(r);
            }
            return ret;
        }
    }
}
