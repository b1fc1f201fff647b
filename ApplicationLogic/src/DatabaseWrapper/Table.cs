/*
 * Wraps a TableHandler and exposes its table and column operations through BaseColumn wrappers,
 * ColumnConnector and PositionSet, logging most calls through DatabaseWrapper.DBLogger. Handler
 * columns are wrapped again by BaseColumn.CreateColumnWrapper on each call, so returned lists hold
 * fresh wrapper objects. Handler exceptions are translated into OAException with localized
 * messages: DuplicateColumnException when adding or creating columns, ColumnNotFoundException when
 * fetching columns or connectors, and failures of the ranged Preview. The parameterless
 * constructor leaves _Table null until Load assigns it. Column statistics live in
 * DatabaseWrapper's cache, keyed by name, and SetName, RemoveColumn and RenameColumn here do not
 * update that cache.
 */
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DatabaseWrapper.Sets;
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.Exceptions;
using Database.Columns;
using Database.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ApplicationLogic.DatabaseWrapper {
    public class Table {
        /// <summary>
        /// Handler behind this table; null after the parameterless constructor until Load assigns
        /// it.
        /// </summary>
        internal Database.TableHandler _Table;

        /// <summary>
        /// Only Load may be called on an instance made this way; the other members dereference
        /// _Table.
        /// </summary>
        public Table() { }

        internal Table(Database.TableHandler tableHandler) {
            _Table = tableHandler;
        }


        public long GetPhysicalSizeInByte() {
            return _Table.GetPhysicalSizeInByte();
        }

        public string GetName() {
            return _Table.Name;
        }

        public void SetName(string name) {
            _Table.SetName(name);
        }

        public DatabaseWrapper GetDatabase() {
            // Creates a new DatabaseWrapper on each call, whose statistics cache starts empty.
            return new DatabaseWrapper(_Table.Database);
        }

        public int GetColumnCount() {
            return _Table.ColumnCount;
        }

        /// <summary>
        /// True when the data file of every column exists.
        /// </summary>
        public bool HasDataFiles() {
            return _Table.HasDataFiles();
        }

        public int GetRowCount() {
            return _Table.RowCount;
        }

        public void Save() {
            DatabaseWrapper.DBLogger.Debug("Save Table: " + GetName());
            _Table.Save();
        }

        public void Rebase() {
            DatabaseWrapper.DBLogger.Debug("Rebase Table: " + GetName());
            _Table.Rebase();
        }

        /// <summary>
        /// returns all columns that are NOT part of an IndexSet
        /// Hint: To get all Columns call IndexSet.GetAllColumns
        /// </summary>
        /// <returns></returns>
        public List<BaseColumn> GetOriginalColumns() {
            DatabaseWrapper.DBLogger.Debug("Get original Columns from Table: " + GetName());
            var cols = new List<BaseColumn>();
            // Each handler column is turned into the wrapper type matching it.
            foreach(var item in _Table.GetOriginalColumns()) {
                cols.Add(BaseColumn.CreateColumnWrapper(item));
            }
            return cols;
        }

        /// <summary>
        /// Creates IndexSet Containers for all Columns sharing an index
        /// </summary>
        /// <param name="columnNames"></param>
        /// <returns></returns> 
        public List<List<BaseColumn>> GroupColumnsByIndexSet(List<string> columnNames = null) {
            // For each distinct index set: when the set is loaded, every matching column becomes
            // its own one-element group; otherwise its matching columns share one group. Example:
            // loaded set A with x and y, unloaded set B with u and v, no filter, gives
            // [[x],[y],[u,v]].
            var columnSets = new List<List<BaseColumn>>();
            foreach(var index in _Table.GetDistinctIndexSets()) {
                var cols = _Table.GetColumnsWithIndexSet(index);
                if(index.IsLoaded) {
                    foreach(var col in cols) {
                        // A null columnNames keeps every column; otherwise List.Contains matches
                        // names with default string equality.
                        if(columnNames == null || columnNames.Contains(col.Name)) {
                            columnSets.Add(new List<BaseColumn>() { BaseColumn.CreateColumnWrapper(col) });
                        }
                    }
                } else {
                    var colSet = new List<BaseColumn>();
                    foreach(var col in cols) {
                        if(columnNames == null || columnNames.Contains(col.Name)) {
                            colSet.Add(BaseColumn.CreateColumnWrapper(col));
                        }
                    }
                    // Added even when no column passed the filter, so an unloaded set can yield an
                    // empty group.
                    columnSets.Add(colSet);
                }
            }
            return columnSets;
        }


        public void Load(string path, DatabaseWrapper database) {
            DatabaseWrapper.DBLogger.Debug("Load Table from " + path);
            // Needs a DatabaseWrapper whose handler is set; the loaded table replaces any previous
            // handler here.
            _Table = Database.TableHandler.Load(path, database._Database);
        }

        public Table Clone(string newTableName) {
            DatabaseWrapper.DBLogger.Debug("Clone Table: " + GetName());
            // The clone is wrapped but not added to any DatabaseWrapper's statistics cache.
            return new Table(_Table.Clone(newTableName));
        }

        public void ReplaceColumn(string colNameToReplace, BaseColumn column) {
            DatabaseWrapper.DBLogger.Debug("Replace Column '" + colNameToReplace + "' in Table: " + GetName());
            _Table.ReplaceColumn(colNameToReplace, column._Column);
        }

        public void AddColumn(BaseColumn column) {
            DatabaseWrapper.DBLogger.Debug("Add Column '" + column.GetName() + "' to Table: " + GetName());
            try {
                _Table.AddColumn(column._Column);
            } catch(DuplicateColumnException exp) {
                // The handler's priority is carried over to the OAException.
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_DuplicateColumnException, exp.ColumnName, GetName()), exp.Priority);
            }

        }

        /// <summary>
        /// Adds multiple Columns to the table (Datatype inherits from ColumnWrapper)
        /// </summary>
        /// <param name="columns"></param>
        public void AddColumns(params BaseColumn[] columns) {
            DatabaseWrapper.DBLogger.Debug($"Add {columns.Length} Columns to Table: {GetName()}");
            // Columns are added in order; on the first duplicate the exception stops the loop and
            // earlier columns stay added.
            foreach(var column in columns) {
                AddColumn(column);
            }
        }

        public void AddColumns(IEnumerable<BaseColumn> columns) {
            DatabaseWrapper.DBLogger.Debug("Add Columns to Table: " + GetName());
            foreach(var column in columns) {
                AddColumn(column);
            }
        }

        public void MoveColumn(string colName, int newPosition) {
            DatabaseWrapper.DBLogger.Debug($"Move Column '{colName}' in Table '{GetName()}' to Position {newPosition}");
            // How newPosition is interpreted and checked is left to the handler.
            _Table.MoveColumn(colName, newPosition);
        }

        public void MoveColumn(BaseColumn column, int newPosition) {
            DatabaseWrapper.DBLogger.Debug($"Move Column '{column.GetName()}' in Table '{GetName()}' to Position {newPosition}");
            _Table.MoveColumn(column._Column, newPosition);
        }

        public BaseColumn GetColumn(string colName) {
            DatabaseWrapper.DBLogger.Debug($"Get Column '{colName}' from Table '{GetName()}'");
            try {
                return BaseColumn.CreateColumnWrapper(_Table.GetColumn(colName));
            } catch(ColumnNotFoundException exp) {
                // The message uses the column and table names reported by the exception.
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist, exp.ColumnName, exp.TableName), exp.Priority);
            }

        }

        public List<BaseColumn> GetAllColumns() {
            DatabaseWrapper.DBLogger.Debug("Get all Columns from Table '" + GetName() + "'");
            var cols = new List<BaseColumn>();
            foreach(var item in _Table.GetAllColumns()) {
                cols.Add(BaseColumn.CreateColumnWrapper(item));
            }
            return cols;
        }

        public void RemoveColumn(string colName) {
            DatabaseWrapper.DBLogger.Debug($"Remove Column '{colName}' from Table '{GetName()}'");
            _Table.RemoveColumn(colName);
        }

        public void RemoveColumn(BaseColumn column) {
            DatabaseWrapper.DBLogger.Debug($"Remove Column '{column.GetName()}' from Table '{GetName()}'");
            _Table.RemoveColumn(column._Column);
        }

        public void RenameColumn(string oldName, string newName) {
            DatabaseWrapper.DBLogger.Debug($"Rename Column '{oldName}' from Table '{GetName()}' to '{newName}'");
            _Table.RenameColumn(oldName, newName);
        }

        public List<string> GetColumnNames() {
            DatabaseWrapper.DBLogger.Debug("Get all Column Names from Table '" + GetName() + "'");
            return _Table.GetColumnNames();
        }

        public Dictionary<string, Type> GetColumnTypeDict() {
            // Names and types are paired by index, assuming the handler returns both lists in the
            // same order and at least as many types as names.
            List<string> names = _Table.GetColumnNames();
            List<Type> types = _Table.GetColumnTypes();

            Dictionary<string, Type> dict = new Dictionary<string, Type>();
            for(int i = 0; i < names.Count; i++) {
                // TryAdd keeps the first type if a name repeats instead of throwing.
                dict.TryAdd(names[i], types[i]);
            }
            return dict;
        }

        public List<Type> GetColumnTypes() {
            DatabaseWrapper.DBLogger.Debug("Get all Column Types from Table '" + GetName() + "'");
            return _Table.GetColumnTypes();
        }

        /// <summary>
        /// Built the same way as GetColumnTypeDict, but from the handler's data types instead of
        /// its column types.
        /// </summary>
        public Dictionary<string, Type> GetColumnDataTypeDict() {
            List<string> names = _Table.GetColumnNames();
            List<Type> types = _Table.GetColumnDataTypes();

            Dictionary<string, Type> dict = new Dictionary<string, Type>();
            for(int i = 0; i < names.Count; i++) {
                dict.TryAdd(names[i], types[i]);
            }
            return dict;
        }

        public List<Type> GetColumnDataTypes() {
            DatabaseWrapper.DBLogger.Debug("Get all Column Datatypes from Table '" + GetName() + "'");
            return _Table.GetColumnDataTypes();
        }

        public bool ColumnExists(string colName) {
            return _Table.ColumnExists(colName);
        }

        public BaseColumn CreateColumn(string columnName, Type wrapperType) {
            DatabaseWrapper.DBLogger.Debug($"Create Column '{columnName}' of Type '{wrapperType.Name}' in Table '{GetName()}'");
            // The wrapper type is converted to the handler's column type before creation.
            Type colType = BaseColumn.ConvertFromWrapper(wrapperType);
            try {
                return BaseColumn.CreateColumnWrapper(_Table.CreateColumn(columnName, colType));
            } catch(DuplicateColumnException exp) {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_DuplicateColumnException, exp.ColumnName, GetName()), exp.Priority);
            }
        }

        public ColumnConnector GetColumnConnector(params string[] columnNames) {
            DatabaseWrapper.DBLogger.Debug($"Get ColumnConector with Columns '{string.Join(",", columnNames)}' for Table '{GetName()}'");
            try {
                // A missing column in the list is reported as OAException instead of the handler's
                // exception.
                return new ColumnConnector(_Table.GetColumnConnector(columnNames));
            } catch(ColumnNotFoundException exp) {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist, exp.ColumnName, exp.TableName), exp.Priority);
            }
        }

        public ColumnConnector GetColumnConnector(List<string> columnNames) {
            DatabaseWrapper.DBLogger.Debug($"Get ColumnConector with Columns '{string.Join(",", columnNames)}' for Table '{GetName()}'");
            try {
                return new ColumnConnector(_Table.GetColumnConnector(columnNames));
            } catch(ColumnNotFoundException exp) {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist, exp.ColumnName, exp.TableName), exp.Priority);
            }
        }

        public DynamicTableInserter GetDynamicInserter(bool textRecords, bool emptyAsNull = false, int detectionDepth = 100) {
            // Uses the current culture; defaults are emptyAsNull false and detectionDepth 100.
            return GetDynamicInserter(textRecords, CultureInfo.CurrentCulture, emptyAsNull, detectionDepth);
        }
        public DynamicTableInserter GetDynamicInserter(bool textRecords, CultureInfo cultInf, bool emptyAsNull = false, int detectionDepth = 100) {
            DatabaseWrapper.DBLogger.Debug("Get dynamic Inserter for Table '" + GetName() + "'");
            // The inserter is given this wrapper, not the handler.
            return new DynamicTableInserter(this, textRecords, cultInf, emptyAsNull, detectionDepth);
        }


        #region Full Table Processing

        public List<object> Preview(int previewAmount = 1000) {
            DatabaseWrapper.DBLogger.Debug($"Get Preview for Table '{GetName()}', Amount: {previewAmount}");
            // Forwarded without exception translation, unlike the ranged overload.
            return _Table.Preview(previewAmount);
        }

        public object[] Preview(int fromIndex, int toIndex) {
            // The logged amount is toIndex - fromIndex, e.g. 100 to 150 logs 50.
            DatabaseWrapper.DBLogger.Debug($"Get Preview for Table '{GetName()}', Amount: {toIndex - fromIndex}");
            try {
                return _Table.Preview(fromIndex, toIndex);
            } catch(DirectoryNotFoundException exp) {
                // A missing directory gets the required-table message; any other failure falls to
                // the next catch with the range in its message, both at priority 1000 with the
                // original as inner exception.
                throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_ReqiredTableMissing, 1000, exp);
            } catch(Exception exp) {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_PreviewFailed, fromIndex, toIndex), 1000, exp);
            }
        }

        /// <summary>
        /// Creates a new Table based on the positionset.
        /// </summary>
        public Table ApplyPositionSet(string newTableName, PositionSet positions, bool rebase, params string[] selectedColumns) {
            DatabaseWrapper.DBLogger.Debug($"Apply PositionSet to Table '{GetName()}' to create Table '{newTableName}'");

            // The handler receives the underlying position set; rebase and selectedColumns are
            // passed through unchanged.
            return new Table(_Table.ApplyPositionSet(newTableName, positions._PositionSet, rebase, selectedColumns));
        }

        #endregion

    }
}
