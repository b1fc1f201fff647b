/*
 * Stores one named table layout with a description and the data type names of its columns, and
 * edits that layout by column name. The constructor copies a table reference's layout and records,
 * from the live table, the type of each column the layout mentions. Rename and delete keep the
 * column layouts, order entries and width entries in step. GetMatchingCandidatesColumnNames uses
 * the recorded types to pair stored column names with another table's columns, ignoring trailing
 * _N suffixes, reports statistics through a ref object, and prunes ambiguous pairs with
 * CleanupMatchingCandidates.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NordaRa.GeneralTypes;
using ApplicationLogic.Helper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;

namespace ApplicationLogic.DataTypes.DataObjects.Layouts
{
    [Serializable]
    public class TableLayoutStorageContainer
    {

        public TableLayoutDataObject TableLayout { get; set; }

        public String Name { get; set; }
        public String Description { get; set; }
        /// <summary>
        /// Maps a column name to the ToString form of its data type; the matching code compares
        /// these strings to decide whether two columns have the same type.
        /// </summary>
        public SerializableDictionary<String, String> ColumnTypes { get; set; }



        /// <summary>
        /// Computed from Description and excluded from XML. It trims the text and collapses each
        /// run of whitespace, line breaks included, to one space, so a description split over two
        /// lines with double spaces becomes a single line; it returns null for a null or empty
        /// description.
        /// </summary>
        [XmlIgnore()]
        public String DescriptionOneLiner
        {
            get
            {
                if (String.IsNullOrEmpty(Description) == false)
                {
                    return Regex.Replace(Description.Trim(), @"\s+", " ");
                }

                return null;
            }
        }



        /// <summary>
        /// Removes a column from the order map, the width map and the column layouts, but only when
        /// the layout has at least one column layout. Returns true only if the rebuilt list is
        /// shorter; the rebuild also drops null entries, so those alone yield true, and order and
        /// width entries may already be gone when the result is false.
        /// </summary>
        public Boolean DeleteColumn(String colName)
        {
            if (String.IsNullOrEmpty(colName) == false && TableLayout is not null)
            {

                if (TableLayout.ColumnLayouts is not null && TableLayout.ColumnLayouts.Count > 0)
                {

                    if (TableLayout.ColumnOrder is not null && TableLayout.ColumnOrder.ContainsKey(colName))
                    {
                        TableLayout.ColumnOrder.Remove(colName);
                    }
                    if (TableLayout.ColumnWidths is not null && TableLayout.ColumnWidths.ContainsKey(colName))
                    {
                        TableLayout.ColumnWidths.Remove(colName);
                    }

                    var colLayoutList = new List<ColumnLayoutDataObject>();
                    foreach (var colLayout in TableLayout.ColumnLayouts)
                    {
                        if (colLayout is not null && colLayout.ColumnName.Equals(colName) == false)
                        {
                            colLayoutList.Add(colLayout);
                        }
                    }
                    if (colLayoutList.Count != TableLayout.ColumnLayouts.Count)
                    {
                        // Clearing empties the old list object itself, which any other holder of
                        // that list would also see.
                        TableLayout.ColumnLayouts.Clear();
                        TableLayout.ColumnLayouts = null;
                        TableLayout.ColumnLayouts = colLayoutList;

                        return true;
                    }

                }
            }

            return false;
        }



        /// <summary>
        /// Removes only the width entry; true when an entry with that exact name existed and was
        /// removed.
        /// </summary>
        public Boolean DeleteColumnWidth(String colName)
        {
            if (String.IsNullOrEmpty(colName) == false && TableLayout is not null)
            {
                if (TableLayout.ColumnWidths is not null && TableLayout.ColumnWidths.ContainsKey(colName))
                {
                    return TableLayout.ColumnWidths.Remove(colName);
                }
            }

            return false;
        }



        /// <summary>
        /// Like DeleteColumnWidth, but for the column's position entry.
        /// </summary>
        public Boolean DeleteColumnPosition(String colName)
        {
            if (String.IsNullOrEmpty(colName) == false && TableLayout is not null)
            {
                if (TableLayout.ColumnOrder is not null && TableLayout.ColumnOrder.ContainsKey(colName))
                {
                    return TableLayout.ColumnOrder.Remove(colName);
                }
            }

            return false;
        }


        /// <summary>
        /// Renames a column in the order map, the width map and the first column layout with that
        /// name. It refuses when either name is empty, the names are equal, there are no column
        /// layouts, or nameTo is already used anywhere, so two columns are never merged. Returns
        /// true only when a column layout was renamed; order and width entries are moved even if no
        /// layout matched.
        /// </summary>
        public Boolean RenameColumn(String nameFrom, String nameTo)
        {
            if (String.IsNullOrEmpty(nameFrom) == false &&
                (String.IsNullOrEmpty(nameTo) == false) &&
                (String.Equals(nameFrom, nameTo) == false) &&
                (TableLayout is not null))
            {
                if (TableLayout.ColumnLayouts is not null && TableLayout.ColumnLayouts.Count > 0)
                {
                    if (TableLayout.GetColumnNames().Contains(nameTo))
                    {
                        // abort
                        return false;
                    }
                    if (TableLayout.ColumnOrder.ContainsKey(nameTo))
                    {
                        // abort
                        return false;
                    }
                    if (TableLayout.ColumnWidths.ContainsKey(nameTo))
                    {
                        // abort
                        return false;
                    }
                    var flagChanged = false;
                    // replace name in TableLayout.ColumnOrder
                    if (TableLayout.ColumnOrder is not null && TableLayout.ColumnOrder.ContainsKey(nameFrom))
                    {
                        // Add before Remove keeps the stored value, and Add cannot collide because
                        // nameTo was rejected above if already present.
                        TableLayout.ColumnOrder.Add(nameTo, TableLayout.ColumnOrder[nameFrom]);
                        TableLayout.ColumnOrder.Remove(nameFrom);
                    }
                    // replace name in TableLayout.ColumnWidths
                    if (TableLayout.ColumnWidths is not null && TableLayout.ColumnWidths.ContainsKey(nameFrom))
                    {
                        TableLayout.ColumnWidths.Add(nameTo, TableLayout.ColumnWidths[nameFrom]);
                        TableLayout.ColumnWidths.Remove(nameFrom);
                    }
                    // replace name in ColumnLayouts
                    foreach (var colLayout in TableLayout.ColumnLayouts)
                    {
                        if (colLayout != null && colLayout.ColumnName.Equals(nameFrom))
                        {
                            colLayout.ColumnName = nameTo;
                            flagChanged = true;
                            // Only the first matching layout is renamed; a later duplicate keeps
                            // the old name.
                            break;
                        }
                    }

                    return flagChanged;
                }
            }

            return false;
        }


        public TableLayoutDataObject TableLayout_Clone()
        {
            if (TableLayout is null)
            {
                return null;
            }

            return CloneFactory<TableLayoutDataObject>.GetClone(TableLayout);
        }


        /// <summary>
        /// Trimmed Name, or an empty string when Name is null or empty; the store uses this as its
        /// dictionary key.
        /// </summary>
        public String GetName()
        {
            if (String.IsNullOrEmpty(Name) == false)
            {
                return Name.Trim();
            }

            return "";
        }



        public TableLayoutStorageContainer() : base()
        {
            ColumnTypes = new SerializableDictionary<String, String>();
        }



        /// <summary>
        /// Copies the reference's layout with CloneFactory, then looks up the table by name in the
        /// project database. Types are recorded only for table columns the layout names, either in
        /// its column names or in its position and width entries. If the table is missing or no
        /// names are found, ColumnTypes stays empty. tableResult and project must not be null.
        /// </summary>
        public TableLayoutStorageContainer(String inName, TableReferenceResult tableResult, Project project, String inDescription = null) : this()
        {

            Name = inName;
            Description = inDescription;

            var layoutDO = CloneFactory<TableLayoutDataObject>.GetClone(tableResult.Layout);

            TableLayout = layoutDO;
            Table table = project.Database.GetTable(tableResult.TableName);
            if (table is not null)
            {
                var tableColList = new HashSet<string>();
                foreach (var colName in TableLayout.GetColumnNames())
                {
                    tableColList.Add(colName);
                }
                foreach (var colName in TableLayout.GetColumnNamesPosWidth())
                {
                    tableColList.Add(colName);
                }
                if (tableColList.Count > 0)
                {
                    foreach (var column in table.GetAllColumns())
                    {
                        var columnName = column.GetName();
                        var dataType = column.GetDataType();
                        if (tableColList.Contains(columnName))
                        {
                            // If the table yields the same name twice, the later column's type
                            // replaces the earlier one.
                            if (ColumnTypes.ContainsKey(columnName) == false)
                            {
                                ColumnTypes.Add(columnName, dataType.ToString());
                            }
                            else
                            {
                                ColumnTypes[columnName] = dataType.ToString();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Valid means a layout exists, that layout validates as Valid, and Name is not null or
        /// empty.
        /// </summary>
        public Boolean IsValid()
        {
            if (TableLayout is null)
            {
                return false;
            }
            if (TableLayout.IsValid().Code != ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
            {
                return false;
            }
            if (String.IsNullOrEmpty(Name) == true)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Pairs each stored column layout with columns the caller selected in selColNames. A
        /// stored column qualifies only if ColumnTypes has an entry for it. A selected name matches
        /// when both names are equal after trimming and after stripping a trailing
        /// underscore-and-digits suffix, and the table has that column with the same recorded type
        /// string. The result maps the trimmed stored name to the sorted set of matching selected
        /// names. Counters are added to the values matchCheckVals already holds, and a null
        /// matchCheckVals is replaced with a new object.
        /// </summary>
        public SortedDictionary<String, SortedSet<String>> GetMatchingCandidatesColumnNames(TableReferenceResult tableResult, Project project, ref ColumnMatchingCandidatesCheckValues matchCheckVals, List<string> selColNames)
        {

            var retObj = new SortedDictionary<String, SortedSet<String>>();

            if (matchCheckVals is null)
            {
                matchCheckVals = new ColumnMatchingCandidatesCheckValues();
            }

            // With a missing layout, project or table name, the result is empty and no counter
            // changes; selColNames must not be null once these checks pass.
            if (TableLayout is not null && project is not null &&
                (tableResult is not null) && (String.IsNullOrEmpty(tableResult.TableName) == false)
               )
            {

                // Group 1 captures the base name when a name ends in an underscore followed by
                // digits; "Price_2" gives "Price", and "A_1_2" gives "A_1" because only the last
                // suffix is stripped.
                Regex rx_removeTableIndexPostfix = new Regex(@"^(\S+)(_[0-9]+)$");

                Table table = project.Database.GetTable(tableResult.TableName);


                // Trimming makes selected names with stray spaces compare like trimmed stored
                // names; duplicates after trimming collapse into one entry.
                var selColNamesHash = new HashSet<string>();
                foreach(var selColName in selColNames)
                {
                    selColNamesHash.Add(selColName.Trim());
                }


                if (table is not null)
                {

                    foreach (var colLayout in TableLayout.ColumnLayouts)
                    {
                        bool flagMatch = false;
                        if (colLayout != null && String.IsNullOrEmpty(colLayout.ColumnName) == false)
                        {
                            String containerColName = colLayout.ColumnName;
                            String containerColNameTrim = colLayout.ColumnName.Trim();
                            if (ColumnTypes.Count > 0 && ColumnTypes.ContainsKey(containerColName))
                            {

                                String containerColNameCleaned = containerColNameTrim;
                                if (rx_removeTableIndexPostfix.IsMatch(containerColNameTrim)) 
                                {
                                    containerColNameCleaned = rx_removeTableIndexPostfix.Matches(containerColNameTrim)[0].Groups[1].Value;
                                }

                                foreach (var tableColName in selColNamesHash)
                                {

                                    String tableColNameCleaned = tableColName;
                                    if (rx_removeTableIndexPostfix.IsMatch(tableColName))
                                    {
                                        tableColNameCleaned = rx_removeTableIndexPostfix.Matches(tableColName)[0].Groups[1].Value;
                                    }

                                    if (String.Equals(containerColNameCleaned, tableColNameCleaned))
                                    {
                                        // The table is queried with the selected name as given,
                                        // not the cleaned one, and that column's data type string
                                        // must equal the recorded one.
                                        var columnExists = table.GetColumn(tableColName);

                                        if (columnExists is not null &&
                                            columnExists.GetDataType().ToString().Equals(ColumnTypes[containerColName]))
                                        {

                                            if (retObj.ContainsKey(containerColNameTrim) == false)
                                            {
                                                retObj.Add(containerColNameTrim, new SortedSet<string>());
                                            }

                                            flagMatch = true;
                                            retObj[containerColNameTrim].Add(tableColName);
                                        }
                                    }
                                }
                            }

                            // A stored column whose own name was selected but found no partner of
                            // matching type counts as a miss, for example a stored Amount recorded
                            // with a different type than the table's Amount.
                            if (flagMatch == false && selColNamesHash.Contains(containerColNameTrim))
                            {
                                matchCheckVals.NoMatchCount++;
                            }
                        }
                    }
                }
            }

            // MaxMatchCount is raised to the largest candidate set. NameDiffCount counts
            // single-candidate entries whose only partner has a different name. singleTargetsDict
            // counts how many stored columns have each table column as their only candidate.
            if (retObj.Count > 0)
            {
                var singleTargetsDict = new Dictionary<String, int>();
                foreach (var containerColName in retObj.Keys)
                {
                    if (retObj[containerColName].Count > matchCheckVals.MaxMatchCount)
                    {
                        matchCheckVals.MaxMatchCount = retObj[containerColName].Count;
                    }

                    if (retObj[containerColName].Count == 1)
                    {
                        var tableColName = retObj[containerColName].ToList()[0];
                        if (String.Equals(containerColName, tableColName) == false)
                        {
                            matchCheckVals.NameDiffCount++;
                        }
                        if (!singleTargetsDict.ContainsKey(tableColName))
                        {
                            singleTargetsDict.Add(tableColName, 0);
                        }
                        singleTargetsDict[tableColName]++;
                    }
                }
                // A table column that is the only candidate of two or more stored columns is
                // ambiguous; each such column adds one to TargetMultipleUseCount.
                foreach (var tableColName in singleTargetsDict.Keys)
                {
                    if (singleTargetsDict[tableColName] > 1)
                    {
                        matchCheckVals.TargetMultipleUseCount++;
                    }
                }
                // Worked case: stored Price and Price_2 both match only the selected Price, so
                // singleTargetsDict[Price] is 2, TargetMultipleUseCount becomes 1, and the cleanup
                // keeps Price and drops Price_2.
                if (matchCheckVals.TargetMultipleUseCount > 0)
                {
                    retObj = this.CleanupMatchingCandidates(retObj, singleTargetsDict, ref matchCheckVals);
                }


            }

            return retObj;
        }


        /// <summary>
        /// An entry whose single candidate is shared with another stored column survives only when
        /// both names are identical; entries with several candidates or an unshared candidate are
        /// copied unchanged. NameDiffCount and MaxMatchCount are then recomputed from the pruned
        /// result, TargetMultipleUseCount is set to zero, and NoMatchCount is kept. Null or empty
        /// input, or a null matchCheckVals, gives an empty result.
        /// </summary>
        private SortedDictionary<string, SortedSet<string>> CleanupMatchingCandidates(
            SortedDictionary<string, SortedSet<string>> input, Dictionary<string, int> singleTargets,
            ref ColumnMatchingCandidatesCheckValues matchCheckVals)
        {

            var retObj = new SortedDictionary<String, SortedSet<String>>();
            if (input is not null && input.Count > 0 && matchCheckVals is not null)
            {

                foreach (var containerColName in input.Keys)
                {

                    if (input[containerColName].Count == 1)
                    {
                        var tableColName = input[containerColName].ToList()[0];

                        if (singleTargets is not null && singleTargets.ContainsKey(tableColName) && (singleTargets[tableColName] > 1))
                        {
                            // If several stored columns share this target and none has exactly its
                            // name, all of them are dropped.
                            if (String.Equals(containerColName, tableColName) == true)
                            {
                                retObj.Add(containerColName, input[containerColName]);
                            }
                            // else - ignoring
                        }
                        else
                        {
                            retObj.Add(containerColName, input[containerColName]);
                        }
                    }
                    else
                    {
                        retObj.Add(containerColName, input[containerColName]);
                    }

                }

                matchCheckVals.NameDiffCount = 0;
                matchCheckVals.MaxMatchCount = 0;
                matchCheckVals.TargetMultipleUseCount = 0;
                foreach (var containerColName in retObj.Keys)
                {
                    if (retObj[containerColName].Count > matchCheckVals.MaxMatchCount)
                    {
                        matchCheckVals.MaxMatchCount = retObj[containerColName].Count;
                    }
                    if (retObj[containerColName].Count == 1)
                    {
                        if (String.Equals(retObj[containerColName].ToList()[0], containerColName) == false)
                        {
                            matchCheckVals.NameDiffCount++;
                        }
                    }
                }

            }

            return retObj;
        }

    }
}
