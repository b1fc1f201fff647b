/*
 * Holds a table's column layouts, a name-to-position map and a name-to-width map, and keeps the
 * three consistent while columns are filtered, renamed, imported or merged. Most operations key
 * everything by column name: filtering methods first build a set of names to keep or drop, then
 * apply it to the order and width maps and rebuild the layout list. Import replaces the content
 * wholesale, while ImportMerge overlays selected columns onto the existing content, and both run
 * only when the input passes IsValid. Conditional formats and parent-table reference pairs are
 * transferred separately by their own import methods.
 */
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Helper;
using NordaRa.Common;
using NordaRa.GeneralTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// For serialization of table layouts
    /// </summary>
    [Serializable()]
    public class TableLayoutDataObject : LayoutDataObject
    {
        /// <summary>
        /// relative image resource path
        /// </summary>
        public override string ImageKey { get { return "table-paint"; } }

        /// <summary>Serialized</summary>
        public string TableDisplayName { get; set; }
        /// <summary>Serialized</summary>
        public SerializableDictionary<string, int> ColumnOrder { get; set; }
        /// <summary>Serialized</summary>
        public SerializableDictionary<string, double> ColumnWidths { get; set; }
        /// <summary>Serialized</summary>
        public List<ColumnLayoutDataObject> ColumnLayouts { get; set; }
        /// <summary>Transient.<br/>Lookup-Name of Parent-Table-Ref Layout from which to pull Migration columns</summary>
        public string PullParentTableLayoutTabRefName { get; set; }

        /// <summary>Transient.<br/>Is set when the parent-table-ref-layout is obtained</summary>
        [System.Xml.Serialization.XmlIgnore]
        public TableReferenceResult LastLayoutInheritanceFromTableRef { get; set; } = null;

        /// <summary>Flag to inherit Table Layout when switching data sets</summary>
        public bool InheritTableLayout { get; set; } = true;
        /// <summary>Flag to pull Table Layout from parent-table upon updating data without updating the scheme ("Update Data Only")</summary>
        public bool PullParentTableLayout { get; set; } = true;
        /// <summary>Flag to replace local columns when pulling parent table layout</summary>
        public bool PullParentTableLayoutReplaceLocal { get; set; } = true; 
        /// <summary>
        /// Transient. 
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<List<string>> ParentTableRefInfoList { get; set; } = new ();

        /// <summary>
        /// initialization
        /// </summary>
        public TableLayoutDataObject()
        {
            // All three collections start empty rather than null, so a fresh layout passes
            // IsValid, and methods that dereference them without a null check (Clear,
            // GetColumnWidth, GetColumnPosition, HasColumnLayout) work at once.
            ColumnLayouts = new List<ColumnLayoutDataObject>();
            ColumnOrder = new SerializableDictionary<string, int>();
            ColumnWidths = new SerializableDictionary<string, double>();
        }

        /// <summary>
        /// returns flag whether the conditional-formatting properties can be 
        /// transferred from a cell to others
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsTableLayoutCompatible(TableLayoutDataObject other)
        {
            // A null or empty layout list on either side counts as incompatible, so the nested
            // search below only runs when both sides have at least one column.
            if (other == null)
            {
                return false;
            }
            if (other.ColumnLayouts is not { Count: > 0 })
            {
                return false;
            }

            if (ColumnLayouts == null || ColumnLayouts.Count == 0)
            {
                return false;
            }

            // Every non-null column of this layout is tried against every non-null column of the
            // other; the first pair for which ColumnLayoutDataObject.IsCompatible holds returns
            // true, so one shared compatible column is enough.
            foreach (var thisCol in ColumnLayouts)
            {
                if(thisCol == null) continue;
                foreach (var otherCol in other.ColumnLayouts)
                {
                    if (otherCol == null) continue;
                    if (thisCol.IsCompatible(otherCol))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// implementation of IsMatch: Check table-layout for structure and column names,
        /// but not content.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        private bool TableLayoutIsMatch(TableLayoutDataObject other)
        {
            // The count checks come first, so the per-key loops below only need to look one way:
            // with equal counts and every key of this map found in the other with the same value,
            // both maps hold exactly the same keys.
            if (other == null) { return false; }
            if (other.ColumnLayouts.Count != this.ColumnLayouts.Count) { return false; }
            if (other.ColumnOrder.Count != this.ColumnOrder.Count) { return false; }
            if (other.ColumnWidths.Count != this.ColumnWidths.Count) { return false; }
            foreach (var columnName in this.ColumnOrder.Keys)
            {
                if (other.ColumnOrder.ContainsKey(columnName))
                {
                    if (other.ColumnOrder[columnName] != this.ColumnOrder[columnName]) { return false; }
                }
                else { return false; }
            }
            foreach (var columnName in this.ColumnWidths.Keys)
            {
                if (other.ColumnWidths.ContainsKey(columnName))
                {
                    // Widths are compared with exact double equality, so 120.0 and 120.0000001
                    // count as a mismatch.
                    if (other.ColumnWidths[columnName] != this.ColumnWidths[columnName]) { return false; }
                }
                else { return false; }
            }


            // Despite its name, this lookup is filled from this layout's own columns, and the loop
            // below probes it with the other layout's column names. Dictionary.Add throws
            // ArgumentException if this layout holds two column layouts with the same name.
            Dictionary<string, ColumnLayoutDataObject> otherColumnLayoutLookup = new Dictionary<string, ColumnLayoutDataObject>();
            foreach (ColumnLayoutDataObject colLayout in ColumnLayouts)
            {
                otherColumnLayoutLookup.Add(colLayout.ColumnName, colLayout);
            }

            foreach (ColumnLayoutDataObject colLayout in other.ColumnLayouts)
            {
                if (!otherColumnLayoutLookup.ContainsKey(colLayout.ColumnName))
                {
                    return false;
                }

                // The layout with the name from the other side is matched by that column's own
                // IsMatch against the same-named column of this layout.
                bool isColMatch = colLayout.IsMatch(otherColumnLayoutLookup[colLayout.ColumnName]);
                if (!isColMatch)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Names come only from ColumnLayouts; names that appear only in ColumnOrder or
        /// ColumnWidths are not included, and duplicate layout names collapse into one entry.
        /// </summary>
        public HashSet<string> GetColumnNames()
        {
            var rtnSet = new HashSet<string>();
            foreach (var colLayout in ColumnLayouts)
            {
                rtnSet.Add(colLayout.ColumnName);
            }

            return rtnSet;
        }

        /// <summary>
        /// Returns the union of the keys of the order and width maps, skipping either map when it
        /// is null; a column with both a position and a width appears once.
        /// </summary>
        public HashSet<string> GetColumnNamesPosWidth()
        {
            var rtnSet = new HashSet<string>();
            if (this.ColumnOrder != null)
            {
                foreach (var col in ColumnOrder.Keys)
                {
                    rtnSet.Add(col);
                }
            }
            if(this.ColumnWidths != null)
            {
                foreach (var col in ColumnWidths.Keys)
                {
                    rtnSet.Add(col);
                }
            }

            return rtnSet;
        }

        /// <summary>
        /// returns flag whether configuration has col layout
        /// </summary>
        public bool HasColumnLayout { get { return this.ColumnLayouts.Count > 0; } }

        /// <summary>
        /// discard column-order and width information for the columns
        /// within the specified list
        /// </summary>
        /// <param name="discardColNames"></param>
        public void DiscardPositionWidthForColumns(HashSet<string> discardColNames)
        {
            if (discardColNames == null)
            {
                return;
            }
            // remove column-order info
            if (ColumnOrder != null)
            {
                // Removing a name that is not present in a map has no effect, so the list may
                // contain names unknown to this layout.
                foreach (var cn in discardColNames)
                {
                    ColumnOrder.Remove(cn);
                }
            }

            // remove column-width info
            if (ColumnWidths != null)
            {
                foreach (var cn in discardColNames)
                {
                    ColumnWidths.Remove(cn);
                }
            }
        }

        /// <summary>
        /// discard all column-information (layout, order, and width) form this
        /// view which is NOT within the passed-in column-names
        /// </summary>
        /// <param name="keepColNames"></param>
        public void RemoveAllColumnsExcept(HashSet<string> keepColNames)
        {
            // A null set leaves everything unchanged, whereas an empty set removes every column
            // layout together with their order and width entries.
            if (keepColNames == null)
            {
                return;
            }

            // within list of col-layouts
            if (this.ColumnLayouts != null && this.ColumnLayouts.Count > 0)
            {
                List<ColumnLayoutDataObject> newColLayouts = new ();
                foreach (var cl in this.ColumnLayouts)
                {
                    // Membership is tested on the trimmed column name, so a layout named "Price "
                    // is kept when the set holds "Price", while the order and width removals below
                    // use the untrimmed name.
                    if (keepColNames.Contains(cl.ColumnName.Trim()))
                    {
                        newColLayouts.Add(cl);                            
                    }
                    else
                    {
                        // Order and width entries are removed only for names that have a column
                        // layout; entries whose name has no column layout stay untouched, and when
                        // ColumnLayouts is empty nothing is removed at all.
                        ColumnOrder?.Remove(cl.ColumnName);
                        ColumnWidths?.Remove(cl.ColumnName);
                    }
                }

                ColumnLayouts.Clear();
                // The filtered list replaces the old one, which keeps the surviving layouts in
                // their original sequence.
                ColumnLayouts = newColLayouts;
            }
        }

        /// <summary>
        /// keep only layouts that match the base-columns with respect to name and type
        /// </summary>
        /// <param name="ownTableColumns"></param>
        /// <param name="parentTableColumns"></param>
        public void RemoveAllColumnsNotMatchingBaseColumns(List<BaseColumn> ownTableColumns, List<BaseColumn> parentTableColumns)
        {
            // Either column list being null leaves the layout untouched rather than discarding
            // everything.
            if (ownTableColumns == null) { return; }
            if (parentTableColumns == null) { return; }

            var layoutColumnNames = GetColumnNames();
            if(layoutColumnNames.Count == 0) { return; }

            HashSet<string> matchedColumnNames = new ();
            // Each layout column is kept only if it appears by name in both column lists with the
            // same data type. Example: "Price" with type Decimal in the own table and Double in
            // the parent gives "Price|Decimal" versus "Price|Double", so "Price" is dropped; a
            // column missing from either list is dropped too.
            foreach (var colName in layoutColumnNames)
            {
                string ownColMatch = null;
                foreach (var bc in ownTableColumns)
                {
                    // Only the first column with a matching name in each list is used; later
                    // same-named columns are ignored.
                    if (string.Equals(colName, bc.GetName()))
                    {
                        ownColMatch = string.Format("{0}|{1}", bc.GetName(), bc.GetDataType().ToString());
                        break;
                    }
                }

                if (string.IsNullOrWhiteSpace(ownColMatch)) 
                {
                    continue;
                }

                string ppColMatch = null;
                foreach (var bc in parentTableColumns)
                {
                    if (string.Equals(colName, bc.GetName()))
                    {
                        ppColMatch = string.Format("{0}|{1}", bc.GetName(), bc.GetDataType().ToString());
                        break;
                    }
                }

                if (string.IsNullOrWhiteSpace(ppColMatch))
                {
                    continue;
                }

                // compare formatted type strings
                if (string.Equals(ownColMatch, ppColMatch))
                {
                    matchedColumnNames.Add(colName);
                }
            }

            // Because RemoveAllColumnsExcept works from the layout list, order and width entries
            // of columns that have no column layout survive this filtering.
            this.RemoveAllColumnsExcept(matchedColumnNames);
        }

        /// <summary>
        /// returns column-layout configuration for matching col-name, if existing.
        /// null otherwise.
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public ColumnLayoutDataObject GetColumnLayout(string colName)
        {
            // Uses exact, case-sensitive name comparison and returns the first layout when several
            // share a name.
            return ColumnLayouts.FirstOrDefault(layout => layout.ColumnName == colName);
        }

        /// <summary>
        /// rename column-names throughout the layout-object
        /// </summary>
        /// <param name="nameFrom"></param>
        /// <param name="nameTo"></param>
        /// <returns></returns>
        public bool RenameColumn(string nameFrom, string nameTo)
        {
            // Nothing happens, and false is returned, for empty names, identical names or a layout
            // without column layouts.
            if(!string.IsNullOrEmpty(nameFrom) && !string.IsNullOrEmpty(nameTo) && 
                !string.Equals(nameFrom, nameTo) && 
                this.ColumnLayouts != null && this.ColumnLayouts.Count > 0)
            {
                // target name exists already => cancel rename action 
                if (this.GetColumnNames().Contains(nameTo))
                {
                    // Refusing when the target name is already used anywhere keeps column names
                    // unique across the layouts and both maps, so the Add calls below cannot throw
                    // for a duplicate key.
                    return false;
                }
                // column-widths or column-orders have already been written => cancel
                if (ColumnOrder.ContainsKey(nameTo))
                {
                    return false;
                }
                if (ColumnWidths.ContainsKey(nameTo))
                {
                    return false;
                }

                // column-width,order: rename
                bool flagRenamedColLayout = false;
                // Order and width entries are moved to the new name before the layout itself is
                // searched, so they are renamed even when no column layout carries nameFrom; in
                // that case the method still returns false.
                if (ColumnOrder != null && ColumnOrder.ContainsKey(nameFrom))
                {
                    this.ColumnOrder.Add(nameTo, ColumnOrder[nameFrom]);
                    this.ColumnOrder.Remove(nameFrom);
                }

                if (ColumnWidths != null && ColumnWidths.ContainsKey(nameFrom))
                {
                    this.ColumnWidths.Add(nameTo, ColumnWidths[nameFrom]);
                    this.ColumnWidths.Remove(nameFrom);
                }

                // rename column itself
                foreach (var col in ColumnLayouts)
                {
                    // Only the first layout named nameFrom is renamed, because the loop stops at
                    // the first hit.
                    if (col != null && col.ColumnName.Equals(nameFrom))
                    {
                        col.ColumnName = nameTo;
                        flagRenamedColLayout = true;
                        break;
                    }
                }

                // True means a column layout was renamed, which is the only case reported as
                // success.
                return flagRenamedColLayout;
            }
            
            return false;
        }

        /// <summary>
        /// returns column-width if existing, otherwise NaN
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public double GetColumnWidth(string colName)
        {
            // NaN lets callers tell a missing width from any real width, since NaN never compares
            // equal to a number.
            if (!ColumnWidths.TryGetValue(colName, out double colWidth))
            {
                return Double.NaN;
            }

            return colWidth;
        }
        
        /// <summary>
        /// returns column-position if existing, -1 otherwise
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public int GetColumnPosition(string colName)
        {
            // -1 cannot be a valid position, so callers can test for it to detect a column without
            // stored order.
            if (!ColumnOrder.TryGetValue(colName, out int colPos))
            {
                return -1;
            }

            return colPos;
        }
        

        public void ImportColumnLayoutConditionalFormatsAdHoc(TableLayoutDataObject otherLayout)
        {
            // Any missing or empty layout list on either side leaves this layout's conditional
            // formats unchanged.
            if (otherLayout == null) { return; }
            if(otherLayout.ColumnLayouts == null || otherLayout.ColumnLayouts.Count == 0) { return; }
            if (this.ColumnLayouts == null || this.ColumnLayouts.Count == 0) { return; }

            Dictionary<string, List<TableCellLayout>> condFormatCellForColDict = new ();
            foreach(var colLayout in otherLayout.ColumnLayouts)
            {
                // Columns of the source without a conditional format list are skipped, and their
                // counterparts here keep their own formats.
                if(colLayout == null || colLayout.ConditionalFormatListSearch == null) { continue; }

                var condFormatList = new List<TableCellLayout>();
                foreach(var cf in colLayout.ConditionalFormatListSearch)
                {
                    // Each source entry passes through CloneFactory<TableCellLayout>.GetClone
                    // before being stored, rather than being added to this layout directly.
                    condFormatList.Add(CloneFactory<TableCellLayout>.GetClone(cf));
                }

                if (condFormatList.Count > 0)
                {
                    // TryAdd keeps the formats of the first source column when the source holds
                    // several columns with the same name.
                    condFormatCellForColDict.TryAdd(colLayout.ColumnName, condFormatList);
                }
            }

            if (condFormatCellForColDict.Count > 0)
            {
                foreach (var colLayout in this.ColumnLayouts)
                {
                    if (condFormatCellForColDict.ContainsKey(colLayout.ColumnName))
                    {
                        // A target column's conditional formats are fully replaced, not appended
                        // to, but only for columns whose source had at least one format; an empty
                        // source list leaves the target list as it was.
                        colLayout.ConditionalFormatListSearch.Clear();
                        colLayout.ConditionalFormatListSearch.AddRange(condFormatCellForColDict[colLayout.ColumnName]);
                    }
                }
            }
        }


        /// <summary>
        /// imports parent-table-ref-infos into the ParentTableRefInfoList
        /// </summary>
        /// <param name="refSet"></param>
        public void ImportParentTableRefInfos(HashSet<TableReferenceResult> refSet)
        {
            // A null or empty set keeps the previous entries, whereas a non-empty set replaces
            // them all.
            if(refSet == null || refSet.Count == 0)
            {
                return;
            }

            ParentTableRefInfoList.Clear();
            foreach (var extRef in refSet)
            {
                // Each entry is a two-element list of reference name then table name, for example
                // ["Orders", "tbl_orders"]; iteration order follows the HashSet, so the list order
                // is not guaranteed.
                ParentTableRefInfoList.Add([extRef.Name, extRef.TableName]);
            }
        }

        /// <summary>
        /// discard all column-layouts except the given column names that 
        /// are contained in the keepColumnNames list
        /// </summary>
        /// <param name="keepColumnNames"></param>
        public void DiscardColumnLayoutsExcept(List<string> keepColumnNames)
        {
            // A null or empty keep-list discards nothing, the opposite of what an empty keep-set
            // does in RemoveAllColumnsExcept.
            if(keepColumnNames != null && keepColumnNames.Count > 0)
            {
                // store keep-column-names into lookup-list
                HashSet<string> keepColLookup = new ();
                foreach (var cn in keepColumnNames)
                {
                    keepColLookup.Add(cn);
                }
                // The caller's list is emptied here, so a caller that still needs its names must
                // pass a copy.
                keepColumnNames.Clear();
                keepColumnNames = null;

                // get discard-columns-names from column-names within column-order and column-widths
                HashSet<string> discardColumns = new ();
                // Discard names are collected from both maps first and removed afterwards, because
                // removing keys while enumerating the same dictionary would throw.
                if (ColumnOrder != null)
                {
                    foreach (var cn in ColumnOrder.Keys)
                    {
                        if(!keepColLookup.Contains(cn))
                        {
                            discardColumns.Add(cn);
                        }
                    }
                }
                if (ColumnWidths != null)
                {
                    foreach (var cn in ColumnWidths.Keys)
                    {
                        if (!keepColLookup.Contains(cn))
                        {
                            discardColumns.Add(cn);
                        }
                    }
                }

                // clean up column-order and column-widths
                foreach (var cn in discardColumns)
                {
                    ColumnOrder?.Remove(cn);
                    ColumnWidths?.Remove(cn);
                }


                // discard into column-layouts
                List<ColumnLayoutDataObject> keepColumnLayouts = new ();
                // Layouts are filtered on their exact name, and the kept layouts stay in their
                // original order.
                foreach (var col in ColumnLayouts)
                {
                    if(keepColLookup.Contains(col.ColumnName))
                    {
                        keepColumnLayouts.Add(col);
                    }
                }

                // clean up column-layouts, assign those to keep
                this.ColumnLayouts.Clear();
                this.ColumnLayouts = null;    
                this.ColumnLayouts = keepColumnLayouts;
            }
        }

        /// <summary>
        /// clear contents with optional table-display-name clearing flag
        /// </summary>
        /// <param name="flagClearTableDisplayName"></param>
        public void Clear(bool flagClearTableDisplayName = true)
        {
            // The three collections are emptied in place rather than replaced, so they must be
            // non-null here.
            this.ColumnOrder.Clear();
            this.ColumnWidths.Clear();
            this.ColumnLayouts.Clear();
            if(flagClearTableDisplayName)
            {
                this.TableDisplayName = null;
            }
        }

        public void Import(TableLayoutDataObject input)
        {
            // A null input and an input failing IsValid (any of its three collections null) leave
            // this layout unchanged.
            if (input != null)
            {
                if (input.IsValid().Code == ValidationStatus.ValidationCode.Valid)
                {
                    // Clear runs with its default flag, so TableDisplayName is set to null and is
                    // not taken from the input.
                    this.Clear();
                    foreach (var col_order in input.ColumnOrder.Keys) { this.ColumnOrder.Add(col_order, input.ColumnOrder[col_order]); }
                    foreach (var col_width in input.ColumnWidths.Keys) { this.ColumnWidths.Add(col_width, input.ColumnWidths[col_width]); }
                    // Order and width values are copied one by one, while each column layout
                    // passes through CloneFactory<ColumnLayoutDataObject>.GetClone before being
                    // added.
                    foreach (var colLayout in input.ColumnLayouts) { this.ColumnLayouts.Add(CloneFactory<ColumnLayoutDataObject>.GetClone(colLayout)); }
                }
            }
        }

        /// <summary>
        /// replaces already existing column-layout records within this column-layout with the one
        /// passed in into the column-layout-record parameter. params may be null or not fulfill validations
        /// so it may have no effects.
        /// </summary>
        /// <param name="colLay"></param>
        private void AddOrReplaceColumnLayout(ColumnLayoutDataObject colLay)
        {
            // Layouts without a name are ignored, so the list never gains a nameless entry through
            // this method.
            if (colLay != null && !string.IsNullOrEmpty(colLay.ColumnName))
            {
                int replaceAtPos = -1;
                // Only the first layout with the same name is replaced; if none exists, the new
                // layout is appended at the end.
                for (int i = 0; i < ColumnLayouts.Count; i++)
                {
                    if (ColumnLayouts[i].ColumnName == colLay.ColumnName)
                    {
                        replaceAtPos = i;
                        break;
                    }
                }

                if (replaceAtPos >= 0 && replaceAtPos < ColumnLayouts.Count)
                {
                    this.ColumnLayouts[replaceAtPos] = colLay;
                }
                else
                {
                    this.ColumnLayouts.Add(colLay);
                }
            }
        }

        /// <summary>
        /// merge colum-layouts and property-maps from other layout-object into
        /// this one. 
        /// new columns are appended to existing ones, and existing ones are replaced.
        /// column-order and widths are taken into this layout-object.
        /// </summary>
        /// <param name="input"></param>
        public void ImportMerge(TableLayoutDataObject input, List<string> selColNames = null)
        {
            if (input != null)
            {
                if (input.IsValid().Code == ValidationStatus.ValidationCode.Valid)
                {
                    // build merge-column-names-lookup
                    // column-names to be merged into this layout are
                    // * provided in a column-name-list (user selection), or
                    // * all columns in the input layout-object

                    // in case col-names have been provided 
                    HashSet<string> mergeColNameLookup = new();
                    // A non-empty selection limits the merge to those names, and selected names
                    // absent from the input are simply not found below; otherwise every name the
                    // input knows from its layouts, order or widths is merged.
                    if (selColNames != null && selColNames.Count > 0)
                    {
                        foreach (var cn in selColNames)
                        {
                            mergeColNameLookup.Add(cn);
                        }
                    }
                    else
                    {
                        // col-names from col-layouts
                        foreach (var coldLayout in input.ColumnLayouts)
                        {
                            mergeColNameLookup.Add(coldLayout.ColumnName);
                        }

                        // col-names from col-order, col-width
                        foreach (var cn in input.ColumnOrder.Keys)
                        {
                            mergeColNameLookup.Add(cn);
                        }
                        foreach (var cn in input.ColumnWidths.Keys)
                        {
                            mergeColNameLookup.Add(cn);
                        }
                    }

                    // merge column-order

                    foreach (var col_order in input.ColumnOrder.Keys)
                    {
                        if (mergeColNameLookup.Contains(col_order))
                        {
                            // Merged positions and widths overwrite existing values for the same
                            // name and add entries for new names.
                            if (!ColumnOrder.ContainsKey(col_order))
                            {
                                ColumnOrder.Add(col_order, input.ColumnOrder[col_order]);
                            }
                            else
                            {
                                ColumnOrder[col_order] = input.ColumnOrder[col_order];
                            }
                        }
                    }
                    
                    // merge column-width

                    foreach (var col_width in input.ColumnWidths.Keys)
                    {
                        if (mergeColNameLookup.Contains(col_width))
                        {
                            if (!ColumnWidths.ContainsKey(col_width))
                            {
                                ColumnWidths.Add(col_width, input.ColumnWidths[col_width]);
                            }
                            else
                            {
                                ColumnWidths[col_width] = input.ColumnWidths[col_width];
                            }
                        }
                    }

                    // merge column-layouts

                    foreach (var colLayout in input.ColumnLayouts)
                    {
                        if (mergeColNameLookup.Contains(colLayout.ColumnName))
                        {
                            // These checks run after the order and width merge, so they are only
                            // true when this layout has its own entry that the input does not
                            // supply.
                            bool flagIsOwnColLayoutWidth = false;
                            bool flagIsOwnColLayoutOrder = false;

                            if (ColumnWidths.ContainsKey(colLayout.ColumnName) && !input.ColumnWidths.ContainsKey(colLayout.ColumnName))
                            {
                                flagIsOwnColLayoutWidth = true;
                            }
                            if (ColumnOrder.ContainsKey(colLayout.ColumnName) && !input.ColumnOrder.ContainsKey(colLayout.ColumnName))
                            {
                                flagIsOwnColLayoutOrder = true;
                            }


                            // Dropping a stale local value makes the column take its geometry from
                            // the input alone. Example: this layout has widths {A: 120}, the input
                            // has a layout for A but no width for A, so width 120 is removed
                            // before A's layout is replaced by the input's.
                            if (flagIsOwnColLayoutWidth)
                            {
                                ColumnWidths.Remove(colLayout.ColumnName);
                            }
                            if (flagIsOwnColLayoutOrder)
                            {
                                ColumnOrder.Remove(colLayout.ColumnName);
                            }

                            // AddOrReplaceColumnLayout replaces the first same-named layout or
                            // appends a new one at the end.
                            AddOrReplaceColumnLayout(CloneFactory<ColumnLayoutDataObject>.GetClone(colLayout));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// display-string of meta-data passed to view from within other views, commmonly a tooltip
        /// </summary>
        /// <returns></returns>
        public override string GetValueDisplayString()
        {
            // The localized format string receives the number of column layouts as its only
            // argument.
            return string.Format(Application.LanguageHandler.AllText.Labels.T1_TableLayoutDetails, this.ColumnLayouts.Count);
        }
        
        /// <summary>
        /// table-layout validity check
        /// </summary>
        /// <returns></returns>
        public override ValidationStatus IsValid()
        {
            // Only the presence of the three collections is checked; their contents, such as
            // duplicate names or names missing from the maps, are not validated, and every failure
            // carries an empty message.
            if (this.ColumnLayouts == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, "");
            }
            if (this.ColumnWidths == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, "");
            }
            if (this.ColumnOrder == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, "");
            }

            return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
        }

        public override BaseResult ToResult(string resultID, Project project, string functionName)
        {
            throw new NotImplementedException();
        }

        public override int GetNumHidden()
        {
            // Counts column layouts whose Hidden flag is set; order and width entries play no
            // part.
            return ColumnLayouts.Count(layout => layout.Hidden);
        }
    }
}
