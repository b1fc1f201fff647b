/*
 * Forwards database-level work (create, load, save, close, backup and restore, table management,
 * console modulo and string-compare settings) to an internal DatabaseHandler, and keeps a cache of
 * ColumnStatistics keyed by table name and then column name. The table lifecycle methods keep that
 * cache in step with the handler: creating, adding or restoring a table installs an empty inner
 * dictionary, dropping removes it, renaming moves it, and DropAll clears it. Statistics are
 * computed lazily: GetColumnStatistics calls CalcColumnStats only when nothing is cached, then
 * reads the cache. Most members use _Database without a null check, so CreateDatabase, Load or the
 * internal constructor must set it first. Only the toolbar settings tolerate a missing handler,
 * returning -1 or doing nothing.
 */
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DatabaseWrapper.Sets;
using ApplicationLogic.Exceptions;
using Database;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace ApplicationLogic.DatabaseWrapper {
    public class DatabaseWrapper {
        /// <summary>
        /// Shared logger named "DB"; Table also writes its debug messages through it.
        /// </summary>
        internal static readonly NLog.Logger DBLogger = NLog.LogManager.GetLogger("DB");

        /// <summary>
        /// Handler that every operation forwards to; null after the public constructor until
        /// CreateDatabase or Load assigns it, and replaced on each such call.
        /// </summary>
        internal Database.DatabaseHandler _Database;

        /// <summary>
        /// Outer key is the table name, inner key the column name; a column has an entry only after
        /// CalcColumnStats ran for it, so the table key must follow the table's current name.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, ColumnStatistics>> _StatisticsCache;

        #region Toolbar Settings
        /// <summary>
        /// Returns the current modulo used for printing to the db-console. (for minimal decrease of flickering in the console)
        /// </summary>
        /// <returns></returns>
        public int GetDataBaseModulo() {
            // -1 tells the caller that no database is set and there is no modulo.
            if(_Database != null) {
                return _Database.Modulo;
            }
            return -1;
        }
        /// <summary>
        /// Sets the current modulo used for printing to the db-console. (for minimal decrease of flickering in the console)
        /// </summary>
        /// <param name="newModulo"></param>
        public void SetDataBaseModulo(int newModulo) {
            // Zero or negative values are ignored, so the previous modulo stays in place.
            if(_Database != null && newModulo > 0) {
                _Database.Modulo = newModulo;
            }
        }
        /// <summary>
        /// Calculates and Sets the modulo with respect to the amount of elements to work on. Should be used after reading and detecting all data.
        /// </summary>
        /// <param name="todoCount"></param>
        public void CalcAndSetDataBaseModulo(int todoCount) {
            if(_Database != null && todoCount > 0) {
                if(todoCount <= 1000) {
                    SetDataBaseModulo(1);
                } else if(todoCount <= 50000) {
                    SetDataBaseModulo(10);
                } else if(todoCount <= 500000) {
                    SetDataBaseModulo(100);
                } else if(todoCount <= 5000000) {
                    SetDataBaseModulo(1000);
                } else {
                    _Database.ResetModulo();
                }

            }
        }
        /// <summary>
        /// returns the currently used databse modulo, which is used to print messages based on mod(events handled, modulo)
        /// </summary>
        public int DBModulo {
            // Same result as GetDataBaseModulo, including -1 without a database.
            get {
                if(_Database != null) {
                    return _Database.Modulo;
                }
                return -1;
            }

        }

        /// <summary>
        /// Resets the Modulo
        /// </summary>
        public void ResetDataBaseModulo() {
            if(_Database != null) {
                _Database.ResetModulo();
            }
        }

        /// <summary>
        /// Returns the CallCounter for the GenericEvents
        /// </summary>
        /// <returns></returns>
        public int GetDataBaseGenericEventCounter() {
            if(_Database != null) {
                return _Database.GenericEventCounter;
            }
            return -1;
        }

        public void ResetDataBaseGenericEventCounter() {
            // Unlike the getters, this dereferences _Database directly, so it throws
            // NullReferenceException when no database is set.
            _Database.GenericEventCounter = -1;
        }

        public void SetStringSortSliceLength(int length) {
            if(_Database != null) {
                _Database.StringSortSliceLength = length;
            }
        }

        public void SetMergeSortMaxMemoryInGB(int sizeGB) {
            if(_Database != null) {
                _Database.MergeSortMaxMemoryInGB = sizeGB;
            }
        }

        #region String Compare Option Setting

        /// <summary>
        /// This and the neighbouring setters only store options on the handler and are ignored when
        /// no database is set.
        /// </summary>
        public void SetStringCompareOptionIgnoreCase(bool flagIgnoreCase) {
            if(_Database != null) {
                _Database.StringCompareOptionIgnoreCase = flagIgnoreCase;
            }
        }

        public void SetStringCompareCultureName(string cultName) {
            if(_Database != null) {
                _Database.StringCompareCultureName = cultName;
            }
        }

        public void SetStringCompareOptionIgnoreSymbols(bool flagIgnoreSymbols) {
            if(_Database != null) {
                _Database.StringCompareOptionIgnoreSymbols = flagIgnoreSymbols;
            }
        }

        public void SetStringCompareOptionIgnoreNonSpace(bool flagIgnoreNonSpace) {
            if(_Database != null) {
                _Database.StringCompareOptionIgnoreNonSpace = flagIgnoreNonSpace;
            }
        }

        public void SetStringCompareOptionStringSort(bool flagStringSort) {
            if(_Database != null) {
                _Database.StringCompareOptionStringSort = flagStringSort;
            }
        }

        #endregion

        #endregion


        /// <summary>
        /// Starts with an empty statistics cache and no handler.
        /// </summary>
        public DatabaseWrapper() {
            _StatisticsCache = new ConcurrentDictionary<string, ConcurrentDictionary<string, ColumnStatistics>>();
        }

        /// <summary>
        /// Wraps an existing handler; Table.GetDatabase uses this, so each such wrapper has its own
        /// empty cache and does not see statistics cached in another wrapper.
        /// </summary>
        internal DatabaseWrapper(DatabaseHandler database) : this() {
            _Database = database;
        }

        /// <summary>
        /// returns if a task is canceled
        /// </summary>
        /// <param name="countHandled"></param>
        /// <param name="countWritten"></param>
        /// <param name="countDatasets"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        public bool CancelCallback(int countHandled, int countWritten, int countDatasets, DateTime startTime) {
            // Delegates to the handler and returns its decision unchanged.
            return _Database.CancelCallback(countHandled, countWritten, countDatasets, startTime);
        }

        public long GetPhysicalSizeInByte() {
            return _Database.GetPhysicalSizeInByte();
        }

        /// <summary>
        /// Cancels the current operation
        /// </summary>
        public void CancelOperation() {
            DBLogger.Info("CancelOperation");
            _Database.CancelOperation();
        }
        /// <summary>
        /// Resumes the current operations that were previously cancled
        /// </summary>
        public void ResumeOperations() {
            DBLogger.Info("ResumeOperations");
            _Database.ResumeOperations();
        }

        #region Backup Location

        public bool BackupFileExists(string fileName) {
            // fileName is resolved relative to the handler's backup directory.
            return File.Exists(Path.Combine(_Database.BackupDir, fileName));
        }
        public string GetBackupLocation() {
            return _Database.BackupDir;
        }
        public string GetDatabaseLocation() {
            return _Database.RootDir;
        }

        #endregion

        #region Backup/Restore

        public string BackupTable(string tableName) {
            DBLogger.Debug("Create Backup of Table: " + tableName);
            return _Database.BackupTable(tableName);
        }

        public string BackupTable(Table table) {
            DBLogger.Debug("Create Backup of Table: " + table.GetName());
            return _Database.BackupTable(table.GetName());
        }

        public Table RestoreTable(string fileName) {
            DBLogger.Debug("Restore Backup File: " + fileName);
            // The restored handler table is wrapped, then its name is read to key the cache.
            Table table = new Table(_Database.RestoreTable(fileName));
            // The indexer overwrites any entry under the same name, so statistics cached for an
            // earlier table of that name are discarded.
            _StatisticsCache[table.GetName()] = new ConcurrentDictionary<string, ColumnStatistics>();
            return table;
        }

        #endregion

        #region Database Specific Methods

        public void Close() {
            DBLogger.Debug("Close Database");
            _Database.Close();
        }

        public void Delete() {
            _Database.Delete();
        }

        public void Save(bool onlyDBFile = false) {
            DBLogger.Debug($"Save Database. Only DB File: {onlyDBFile}");
            _Database.Save(onlyDBFile);
        }

        public void Load(string rootDir) {
            DBLogger.Debug("Load Database from " + rootDir);
            // Replaces the handler; the statistics cache is left as it was.
            _Database = DatabaseHandler.Load(rootDir);
        }

        public void UnlockDatabaseFile() {
            DBLogger.Debug("Unlock Database file");
            _Database.UnlockDatabaseFile();
        }

        public void CreateDatabase(string name, string rootDir) {
            DBLogger.Debug("Create Database with Name " + name + ", Root " + rootDir);
            _Database = new DatabaseHandler(name, rootDir);
        }

        #endregion

        #region Table Specific Methods

        public Table CreateTable(string tableName) {
            DBLogger.Debug("Create Table with Name " + tableName);
            TableHandler table = _Database.CreateTable(tableName);
            // Keyed by the name the handler reports; the indexer replaces any stale entry for that
            // name.
            _StatisticsCache[table.Name] = new ConcurrentDictionary<string, ColumnStatistics>();
            return new Table(table);
        }

        public void AddTable(Table table) {
            DBLogger.Debug("Add Table '" + table.GetName() + "'");
            // The cache entry is reset before the handler registers the table.
            _StatisticsCache[table.GetName()] = new ConcurrentDictionary<string, ColumnStatistics>();
            _Database.AddTable(table._Table);
        }

        /// <summary>
        /// Drops table if it exists
        /// </summary>
        /// <param name="tableName"></param>
        public void DropTableIfItExists(string tableName) {
            // Checks first so that a missing table is skipped instead of passed to DropTable.
            if(TableExists(tableName)) {
                DropTable(tableName);
            }
        }

        public void DropTable(string tableName) {
            DBLogger.Debug("Drop Table: " + tableName);
            _Database.DropTable(tableName);
            // The cache entry is removed only after the handler drop returns; if the drop throws,
            // the cached statistics remain.
            _StatisticsCache.TryRemove(tableName, out _);
        }

        public void DropTable(Table table) {
            DBLogger.Debug("Drop Table: " + table.GetName());
            _Database.DropTable(table._Table);
            _StatisticsCache.TryRemove(table.GetName(), out _);
        }

        public void DropAll() {
            DBLogger.Debug("Drop all");
            // The cache is cleared before the handler drops the tables.
            _StatisticsCache.Clear();
            _Database.DropAll();
        }

        public bool TableExists(string tableName) {
            return _Database.TableExists(tableName);
        }

        public bool TableExists(Table table) {
            return _Database.TableExists(table._Table);
        }

        public Table GetTable(string tableName) {
            // Returns a new wrapper on each call around the handler's table object.
            return new Table(_Database.GetTable(tableName));
        }

        public void RenameTable(string oldName, string newName) {
            DBLogger.Debug("Rename Table from " + oldName + " to " + newName);
            _Database.RenameTable(oldName, newName);
            // Statistics move to the new name only if any were cached; without this, lookups under
            // the new name would miss and recompute.
            if(_StatisticsCache.TryRemove(oldName, out var stats)) {
                _StatisticsCache[newName] = stats;
            }
        }
        #endregion


        #region Columnstatistics

        public bool HasColumnStatistics(string tableName, string columnName) {
            // Both levels must exist, so a table with an empty inner dictionary yields false.
            if(_StatisticsCache.ContainsKey(tableName) && _StatisticsCache[tableName].ContainsKey(columnName)) {
                return true;
            }
            return false;
        }
        public bool HasColumnStatistics(Table table, string columnName) {
            if(_StatisticsCache.ContainsKey(table.GetName()) && _StatisticsCache[table.GetName()].ContainsKey(columnName)) {
                return true;
            }
            return false;
        }

        public bool HasColumnStatistics(Table table, BaseColumn column) {
            if(_StatisticsCache.ContainsKey(table.GetName()) && _StatisticsCache[table.GetName()].ContainsKey(column.GetName())) {
                return true;
            }
            return false;
        }

        public ColumnStatistics GetColumnStatistics(string tableName, string columnName) {
            // Lazy path: on a miss the table and column are looked up, GetColumn raising
            // OAException for an unknown column, and statistics are computed into the cache.
            if(!HasColumnStatistics(tableName, columnName)) {
                var table = GetTable(tableName);
                var column = table.GetColumn(columnName);
                CalcColumnStats(table, column);
            }
            // Reads the entry that CalcColumnStats has just stored, or the one already cached.
            return _StatisticsCache[tableName][columnName];
        }

        public ColumnStatistics GetColumnStatistics(Table table, string columnName) {
            if(!HasColumnStatistics(table, columnName)) {
                var column = table.GetColumn(columnName);
                CalcColumnStats(table, column);
            }

            return _StatisticsCache[table.GetName()][columnName];
        }

        public ColumnStatistics GetColumnStatistics(Table table, BaseColumn column) {
            if(!HasColumnStatistics(table, column)) {
                CalcColumnStats(table, column);
            }

            return _StatisticsCache[table.GetName()][column.GetName()];
        }


        /// <summary>
        /// The cached statistics of the column, if computed (CalcColumnStats); nothing is computed here.
        /// </summary>
        public bool TryGetColumnStatistics(Table table, BaseColumn column, out ColumnStatistics statistics) {
            statistics = null;
            // Never computes; false when either the table key or the column key is missing, with
            // statistics left null.
            return _StatisticsCache.TryGetValue(table.GetName(), out var columns) && columns.TryGetValue(column.GetName(), out statistics);
        }

        public void CalcColumnStats(Table table, BaseColumn column) {
            // The flag tells ColumnStatistics whether the wrapper is a TimeColumn; the raw values
            // come from the underlying column's CalcStats.
            var stats = new ColumnStatistics(column._Column.CalcStats(), column is TimeColumn);
            // GetOrAdd creates the inner dictionary for tables that never got one, such as tables
            // obtained after Load; the indexer overwrites earlier statistics, so calling again
            // recomputes.
            _StatisticsCache.GetOrAdd(table.GetName(), new ConcurrentDictionary<string, ColumnStatistics>())[column.GetName()] = stats;
        }
        /// <summary>
        /// Same as the overload above, but keyed by the given name, so the caller must pass the
        /// name under which later lookups will search.
        /// </summary>
        public void CalcColumnStats(string tableName, BaseColumn column) {
            var stats = new ColumnStatistics(column._Column.CalcStats(), column is TimeColumn);
            _StatisticsCache.GetOrAdd(tableName, new ConcurrentDictionary<string, ColumnStatistics>())[column.GetName()] = stats;

        }

        #endregion

        public void RegisterCallback(Action<int, int, int, double> callback) {
            // The callback is handed to the handler's RegisterCancelCallback unchanged.
            _Database.RegisterCancelCallback(callback);
        }
    }
}
