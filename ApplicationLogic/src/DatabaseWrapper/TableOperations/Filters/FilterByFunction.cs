/*
 * Wraps the inner database engine's function filter for the application layer. FilterByFunction
 * hands a caller's row predicate straight through, while FilterByFunctionFreeText builds its own
 * predicate from free-text search settings. Its constructors fix the settings and the list of
 * searched column positions, then hand FilterFunction to the inner filter. When ToTable runs that
 * filter, the predicate fills shared match state row by row. ToTable then reads that state to
 * append, when asked, a column holding the predicate's row counter values for the kept rows, and
 * callers read the match properties afterwards to see where hits were found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Database.Sets;
using Database.TableOperations.Filters;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataTypes.DataObjects;
using Database.Columns;
using FilterCriteria = ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TextFilterSettings.FilterCriteria;


namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters
{
    public class FilterByFunction : TableOperation
    {
        /// <summary>
        /// Inner filter that does the work; table._Table unwraps the inner table handle from the
        /// wrapper Table.
        /// </summary>
        internal Database.TableOperations.Filters.FilterByFunction _Filter;
        
      
        public FilterByFunction(Table table, string[] colNames, Func<object[], bool> filterFunc, params string[] selectedColumns)
        {
            _Filter = new Database.TableOperations.Filters.FilterByFunction(table._Table, colNames, filterFunc, selectedColumns);
        }

        /// <summary>
        /// Logs, runs the inner filter and wraps its result handle in a new Table.
        /// </summary>
        public override Table ToTable(string tableName)
        {
            DatabaseWrapper.DBLogger.Debug($"Filter Table '{_Filter.Table.Name}' by Function to create '{tableName}'");
            return new Table(_Filter.ToTable(tableName));
        }
    }



    public class FilterByFunctionFreeText : TableOperation
    {
        /// <summary>
        /// Inner filter that receives FilterFunction; ToTable uses its Table for logging and its
        /// CancelToken for cancellation.
        /// </summary>
        internal Database.TableOperations.Filters.FilterByFunction _Filter;

        #region  Member Variablen
        /// <summary>
        /// Counts predicate calls starting at 0 and serves as the key under which a row's matching
        /// columns are stored, so it numbers rows in the order the inner filter tests them.
        /// </summary>
        private int _currRowIndex;

        private FreeTextFilterSettings _searchSetup;

        /// <summary>
        /// Both properties hand out the live collections rather than copies, so they are filled
        /// only once ToTable has run the predicate.
        /// </summary>
        public SortedSet<int> ColumnIndecesWithMatches => _ColIndezesWithMatches;
        public Dictionary<int, int[]> MatchCoords => _MatchCoords;
        /// <summary>
        /// Union of the column positions that matched in any row, kept in ascending order.
        /// </summary>
        private SortedSet<int> _ColIndezesWithMatches = new SortedSet<int>();

        // Key => Row_Index, Value => List of Column-Indexes
        private Dictionary<int, int[]> _MatchCoords = new Dictionary<int, int[]>();

        /// <summary>
        /// Positions within colNames that the predicate tests; FillColumnIndexHashset fills it
        /// once, and it stays empty when the pattern is null or empty.
        /// </summary>
        private HashSet<int> _UseColIndezes = new HashSet<int>();

        /// <summary>
        /// Column layout per searched position, used to format decimals and dates as the user sees
        /// them before a second text comparison.
        /// </summary>
        private Dictionary<int, ColumnLayoutDataObject> _colLayoutDict = new Dictionary<int, ColumnLayoutDataObject>();

         #endregion

        /// <summary>
        /// Builds the settings from separate arguments and maps the criterion to a search mode.
        /// Contains needs no preparation, while Condition, Regex and WildCard each run their own
        /// check on the settings before any row is tested.
        /// </summary>
        public FilterByFunctionFreeText(Table table, string[] colNames, string pattern, FilterCriteria crit, bool ignoreCase, bool trim, TableLayoutDataObject tabLay = null)
        {
            _searchSetup = new FreeTextFilterSettings
            {
                Pattern = pattern,
                Criterion = crit,
                IgnoreCase = ignoreCase,
                Trim = trim
            };
             
            switch (_searchSetup.Criterion)
            {
                case FilterCriteria.Contains:
                    _searchSetup.Mode = FreeTextFilterSettings.SearchMode.Contains;
                    break;
                case FilterCriteria.WildCard:
                    _searchSetup.Mode = FreeTextFilterSettings.SearchMode.WildCard;
                    break;
                case FilterCriteria.Regex:
                    _searchSetup.Mode = FreeTextFilterSettings.SearchMode.Regex;
                    break;
                case FilterCriteria.Condition:
                    _searchSetup.Mode = FreeTextFilterSettings.SearchMode.Condition;
                    break;
            }

            // Search String initialisieren
            if (_searchSetup.Mode == FreeTextFilterSettings.SearchMode.Condition)
            {
                _searchSetup.CheckCondition();
            }
            else if (_searchSetup.Mode == FreeTextFilterSettings.SearchMode.Regex)
            {
                _searchSetup.CheckRegex();
            }
            else if (_searchSetup.Mode == FreeTextFilterSettings.SearchMode.WildCard)
            {
                _searchSetup.CheckWildcard();
            }

            // The searched names are recorded only when given. With colNames null the set stays
            // empty and FillColumnIndexHashset searches every column; with colNames given the set
            // equals colNames, so every listed column is searched.
            _searchSetup.ColumnNamesTableSearch = new HashSet<string>();
            if (colNames != null && colNames.Length > 0)
            {
                foreach (var column in colNames)
                {
                    _searchSetup.ColumnNamesTableSearch.Add(column);
                }

            }

            // Null means every column of the table; this replacement happens after the set above
            // is built, so it adds no restriction.
            colNames ??= table._Table.GetColumnNames().ToArray();

            // Reading FilterFunction creates the lambda now, but it reads _UseColIndezes and
            // _colLayoutDict only when rows are tested, after the next line has filled them.
            _Filter = new Database.TableOperations.Filters.FilterByFunction(table._Table, colNames, FilterFunction);
            FillColumnIndexHashset(table, colNames, tabLay);


        }

        /// <summary>
        /// Filter Table with the given search settings
        /// </summary>
        /// <param name="table"></param>
        /// <param name="colNames"></param>
        /// <param name="setup"></param>
        /// <param name="tabLay"></param>
        public FilterByFunctionFreeText(Table table, string[] colNames, FreeTextFilterSettings setup,
          TableLayoutDataObject tabLay = null)
        {

            // Takes the settings as given, so the mode, any prepared pattern and any column
            // restriction in ColumnNamesTableSearch come from the caller; none of the check calls
            // of the other constructor run here.
            _searchSetup = setup;
            colNames ??= table._Table.GetColumnNames().ToArray();
            _Filter = new Database.TableOperations.Filters.FilterByFunction(table._Table, colNames, FilterFunction);
            FillColumnIndexHashset(table, colNames, tabLay);

        }

        /// <summary>
        /// Picks which positions of colNames to search. With a non-empty ColumnNamesTableSearch
        /// only names in it are used; for example colNames {A, B, C} with the set {B} gives
        /// position {1}. Without a pattern no position is added, so the predicate finds no match in
        /// any row and returns false.
        /// </summary>
        private void FillColumnIndexHashset(Table table, string[] colNames, TableLayoutDataObject tabLay = null)
        {
            if (!string.IsNullOrEmpty(_searchSetup.Pattern))
            {
                // Get the column indices
                bool onlyUseColumnLimitedSearch = false;
            if (_searchSetup.ColumnNamesTableSearch != null && _searchSetup.ColumnNamesTableSearch.Count > 0)
            {
              onlyUseColumnLimitedSearch = true;
            }
            

                // The constructors replace a null colNames by every column name.
                for (int i = 0; i < colNames.Length; i++)
                {
                    if (!onlyUseColumnLimitedSearch || _searchSetup.ColumnNamesTableSearch.Contains(colNames[i]))
                    {
                        _UseColIndezes.Add(i);
                        // Any exception from the layout lookup is swallowed; the position was
                        // already added above, so the column is still searched, only with the
                        // default formats.
                        try
                        {
                            // find layout info for reading Date/decimal into string for the comparison to make guy see what is in the cell according user layout
                            if (tabLay != null)
                            {
                                var layout = tabLay.GetColumnLayout(colNames[i]);
                                if (layout != null)
                                {
                                    _colLayoutDict.TryAdd(i, layout);
                                }
                            }                                         
                        }

                        catch { }

                    }

                }

            }

        }


        /// <summary>
        /// Get the filter function defining the behavior of the tables filtering
        /// </summary>
        public Func<object[], bool> FilterFunction
        {
            get
            {
                // Called with one row's values, addressed by position in colNames. A cell matches
                // if its raw value matches or if its decimal or date text, formatted for display,
                // matches; the lambda returns true when any searched cell matches.
                return row =>
                {
                    bool matchFound = false;
                    SortedSet<int> matchColumnIndezes = new SortedSet<int>();
                    foreach (var colIndex in _UseColIndezes)
                    {


                         
                        // ------------ wenn datentyp != Datum --------->  Datum wird erst nach der obigen Abfrage in string umgewandelt und dann noch mal abgefragt, da sonst bei dem IsMatch abgefrage mit
                        // Filtercriterium Condition und es wird nach Datum gesucht eine Exception geworfen       IsMatch(string input)   Datum ist aber nicht string
                        bool isMatch = false;
                        if (!(row[colIndex] is DateTime) && _searchSetup.IsMatch(row[colIndex]))
                        {
                            matchFound = true;
                            isMatch = true;
                        }
                        else if (row[colIndex] is DateTime && _searchSetup.Criterion == FilterCriteria.Condition && _searchSetup.IsMatch(row[colIndex]))
                        {
                            matchFound = true;
                            isMatch = true;
                        }

                        // In case of float or Datetime convert to string and check again, because guy see it as string formatted like layout says,so convert 0,4542421 to 0,45 if user use short date and then he can search for 0,45
                        string cellContent = null;

                        // --->  Datentyp = decimal
                        if (!isMatch)
                        {
                          // Decimals use the column's DataFormat when set, otherwise "#,##0.0#" in
                          // the current culture; in an English culture 1234.5678 becomes
                          // "1,234.57" and 0.4542421 becomes "0.45", so searching for the shown
                          // text finds the cell.
                          if (row[colIndex] is decimal floatValue)
                          {
                            // find layout setting for this column
                            if (_colLayoutDict.ContainsKey(colIndex) && _colLayoutDict[colIndex] != null && !string.IsNullOrWhiteSpace(_colLayoutDict[colIndex].DataFormat))
                            {
                              cellContent = floatValue.ToString(_colLayoutDict[colIndex].DataFormat, System.Globalization.CultureInfo.CurrentCulture);

                            }
                            else
                            {
                              cellContent = floatValue.ToString("#,##0.0#", System.Globalization.CultureInfo.CurrentCulture);
                            }


                          }
                                                      
                        }

                        // --->  Datentyp = DateTime
                        if (!isMatch)
                      {
                        // Dates use DataFormat or the short date pattern "d". Only one of the two
                        // blocks can fill cellContent, since a value cannot be both decimal and
                        // DateTime.
                        if (row[colIndex] is DateTime dateValue)
                        {
                          // find layout setting for this column
                          if (_colLayoutDict.ContainsKey(colIndex) && _colLayoutDict[colIndex] != null && !string.IsNullOrWhiteSpace(_colLayoutDict[colIndex].DataFormat))
                          {
                            cellContent = dateValue.ToString(_colLayoutDict[colIndex].DataFormat, System.Globalization.CultureInfo.CurrentCulture);
                          }
                          else
                          {
                            cellContent = dateValue.ToString("d", System.Globalization.CultureInfo.CurrentCulture);
                          }
                        }
                        
                      }


                      // Blank formatted text is not tested, so an empty format result never
                      // matches.
                      if (cellContent != null && (!string.IsNullOrWhiteSpace(cellContent) && _searchSetup.IsMatch(cellContent)))
                      {
                          matchFound = true;
                          isMatch = true;
                      }

                        

                     // The column is recorded both in the set for all rows and in the set for this
                     // row only.
                     if (isMatch)
                         {
                             _ColIndezesWithMatches.Add(colIndex);
                             matchColumnIndezes.Add(colIndex); // row-specific!
                         }

                    }

                    if (matchColumnIndezes.Count > 0)
                    {
                        // Only rows with at least one hit get an entry, and its value lists the
                        // hit positions in ascending order; for example hits in columns 2 and 0 on
                        // call 5 give 5 => {0, 2}.
                        _MatchCoords.TryAdd(_currRowIndex, matchColumnIndezes.ToArray());
                    }

                    matchColumnIndezes.Clear();
                    matchColumnIndezes = null;
                    // The counter advances for every row, matched or not, so each key keeps the
                    // row's place among all tested rows.
                    _currRowIndex++;

                    return matchFound;
                };

            }
        }

        /// <summary>
        /// Sets the token on the inner filter before running it, so cancelling affects the inner
        /// run.
        /// </summary>
        public Table ToTable(string tableName, CancellationToken token)
        {
            _Filter.CancelToken = token;
            return ToTable(tableName);
        }


        /// <summary>
        /// Runs the inner filter, which calls the predicate and fills _MatchCoords, then adds the
        /// row index column when RowIndexColumnName is set.
        /// </summary>
        public override Table ToTable(string tableName)
        {
            DatabaseWrapper.DBLogger.Debug($"Filter Table '{_Filter.Table.Name}' by FreeText to create '{tableName}'");
            Database.TableHandler res = _Filter.ToTable(tableName);
          
            // add the indices column to table 
            if (!string.IsNullOrEmpty(_searchSetup.RowIndexColumnName) && _MatchCoords != null && _MatchCoords.Count == res.RowCount)
            {
              // The new column reuses a clone of the first column's index set, so it covers the
              // same rows as the result, and the sorted keys are written one per row. For tested
              // rows 0 to 4 with hits in 1 and 3, the result has two rows and gets the values 1
              // and 3. The count check skips the column whenever the number of matched rows
              // differs from the result's row count.
              res.AddColumn(new LongColumnHandler(_searchSetup.RowIndexColumnName, res.GetColumn(res.GetColumnNames().First()).GetIndexSet().Clone(), null));
              var conn = res.GetColumnConnector(_searchSetup.RowIndexColumnName);
              conn.StartWriting();
              List<int> sortedKeys = new List<int>();
              sortedKeys.AddRange(_MatchCoords.Keys);
              
                sortedKeys.Sort();
                foreach (var key in sortedKeys)
                {
                  conn.WriteRow(key);
                }
                conn.FinishWriting(true);

            }
 

          return new Table(res);
        }
    }

}
