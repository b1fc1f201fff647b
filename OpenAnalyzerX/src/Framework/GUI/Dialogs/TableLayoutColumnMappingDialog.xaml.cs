/*
 * Shows a modal window where each column of a stored table layout is paired with one column of the
 * currently loaded data before the layout is applied. The constructor reads the layout container
 * into per-column lookup dictionaries, then SetupDialog trims the incoming map of layout column
 * names to candidate data column names. SetupDialog then builds one LayoutColumnMappingItem row
 * per layout column that has candidates and preselects any candidate whose name equals the column
 * name. Suffix combo boxes can auto-pick candidates or filter the visible rows, and a check box
 * can enable or disable the visible rows. The close button validates the visible rows and, if they
 * pass, publishes ResultMappingDict and ResultReplace with DialogResult true.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;



namespace Framework.GUI.Dialogs
{
    // TableLayoutColumnMappingDialog.xaml logic
    public partial class TableLayoutColumnMappingDialog : ThemedWindow
    {
        /// <summary>
        /// Parent window; the dialog becomes its owned child, and all error messages and caught
        /// exceptions are shown through it.
        /// </summary>
        private auditAnalyzer.MainWindow moParent;

        // Our mapping between import format columns and the currently loaded data columns, if any.
        // Note : This dictionary contains complete structure information with original
        // column formatting (matched with constant regex), but (!) in trimmed format, i.e.
        // no blanks before or after values. The importer will be called with this dictionary.
        // In case a matching user selection was possible.
        public Dictionary<string, string> ResultMappingDict { get; set; }
        /// <summary>
        /// Copied from chkbReplace only on a successful close; it is forced to true when the dialog
        /// is opened with flag_forceReplace.
        /// </summary>
        public bool ResultReplace { get; set; }

        // internal item sources. We need the unfiltered collection always to clear ui element
        // assigned previously (we use a seperated ItemsControl.ItemSource as a view only)
        private ObservableCollection<LayoutColumnMappingItem> _itmSourceFiltered = new ObservableCollection<LayoutColumnMappingItem>();
        /// <summary>
        /// Master list of every row ever built; _itmSourceFiltered is rebuilt from it on each
        /// filter change, so rows hidden by a filter keep their selection and enabled state here.
        /// </summary>
        private ObservableCollection<LayoutColumnMappingItem> _itmSourceAll = new ObservableCollection<LayoutColumnMappingItem>();

        // we preassign empty constructors to use assignment and presence checks
        // in layout columns setup method
        private Dictionary<string, Color> colorDict = new Dictionary<string, Color>();
        /// <summary>
        /// Lookup of hidden, position and width per trimmed layout column name, filled in the
        /// constructor and read in SetupDialog; a missing key falls back to false, -1 or NaN there.
        /// </summary>
        private Dictionary<string, bool> hiddenDict = new Dictionary<string, bool>();
        private Dictionary<string, int> posDict = new Dictionary<string, int>();
        private Dictionary<string, double> widthDict = new Dictionary<string, double>();

        // Constructor ___________________________________________
        public TableLayoutColumnMappingDialog(auditAnalyzer.MainWindow poParent,
                                              SortedDictionary<string, SortedSet<string>> inputDict,
                                              ApplicationLogic.DataTypes.DataObjects.Layouts.TableLayoutStorageContainer loadLayoutCont,
                                              bool flag_forceReplace = false)
        {
            // Must run before SetupDialog, which writes to the named controls that this call
            // creates.
            InitializeComponent();
            moParent = poParent;
            Owner = poParent;

            // extract our column names and type informations to display (type extends
            // possibilities later)
            List<string> outColumnNames = new List<string>();
            // Display names and type names are keyed by the trimmed column name so that they line
            // up with the trimmed input keys used in SetupDialog.
            Dictionary<string, string> outColumnDisplayNames = new Dictionary<string, string>();
            Dictionary<string, string> outColumnTypes = new Dictionary<string, string>();
            // ask the TableLayoutStorage provider object to return our columns info
            if (loadLayoutCont != null && loadLayoutCont.TableLayout != null)
            {
                var tmpLayout = loadLayoutCont.TableLayout;
                if (tmpLayout.ColumnLayouts != null)
                {
                    foreach (ApplicationLogic.DataObjects.ColumnLayoutDataObject tmpColLay in tmpLayout.ColumnLayouts)
                    {
                        // Trimming here matters because TrimInputDict also trims the input keys,
                        // and every later lookup by key relies on both sides being trimmed.
                        string tmpTrimedColName = tmpColLay.ColumnName.Trim();
                        outColumnNames.Add(tmpTrimedColName);
                        // For duplicate trimmed names, only the first column layout's type,
                        // display name, colour, hidden flag, position and width are kept, because
                        // each Add is guarded by ContainsKey.
                        if (loadLayoutCont.ColumnTypes != null &&
                            loadLayoutCont.ColumnTypes.ContainsKey(tmpTrimedColName) &&
                            !outColumnTypes.ContainsKey(tmpTrimedColName))
                        {
                            outColumnTypes.Add(tmpTrimedColName, loadLayoutCont.ColumnTypes[tmpTrimedColName]);
                        }
                        // column additional info
                        if (!string.IsNullOrWhiteSpace(tmpColLay.ColumnDisplayName) &&
                            !outColumnDisplayNames.ContainsKey(tmpTrimedColName))
                        {
                            outColumnDisplayNames.Add(tmpTrimedColName, tmpColLay.ColumnDisplayName.Trim());
                        }
                        if (!colorDict.ContainsKey(tmpTrimedColName))
                        {
                            // Every column gets a colour entry, converted from the layout's
                            // visible background colour container into a WPF Color.
                            colorDict.Add(tmpTrimedColName, new GUIToolbox.Converter.ColorContainerConverter().ColorFromContainer(tmpColLay.BackgroundColorVisible));
                        }
                        if (!hiddenDict.ContainsKey(tmpTrimedColName))
                        {
                            hiddenDict.Add(tmpTrimedColName, tmpColLay.Hidden);
                        }
                        // A position of -1 means the layout has no position for this column, so no
                        // entry is stored and the row later reports no position.
                        if (tmpLayout.GetColumnPosition(tmpColLay.ColumnName) != -1 &&
                            !posDict.ContainsKey(tmpTrimedColName))
                        {
                            posDict.Add(tmpTrimedColName, tmpLayout.GetColumnPosition(tmpColLay.ColumnName));
                        }
                        // A NaN width is treated as "no width set" and is not stored, matching the
                        // NaN default that LayoutColumnMappingItem checks before showing a width.
                        if (!double.IsNaN(tmpLayout.GetColumnWidth(tmpTrimedColName)) &&
                            !widthDict.ContainsKey(tmpTrimedColName))
                        {
                            widthDict.Add(tmpTrimedColName, tmpLayout.GetColumnWidth(tmpColLay.ColumnName));
                        }
                    }
                }
            }

            // set column names (if provided)
            SetupDialog(inputDict, outColumnNames, outColumnDisplayNames, outColumnTypes, flag_forceReplace);
        }

        // trim our input
        private SortedDictionary<string, SortedSet<string>> TrimInputDict(SortedDictionary<string, SortedSet<string>> inputDict)
        {
            // Builds a trimmed copy of the input. Blank keys and blank candidates are dropped, and
            // a null or empty input gives an empty dictionary rather than null. For example, {" A
            // ": {" x", ""}} becomes {"A": {"x"}}. A key whose candidates are all blank survives
            // with an empty set and is skipped when the rows are built.
            SortedDictionary<string, SortedSet<string>> outDict = new SortedDictionary<string, SortedSet<string>>();
            if (inputDict != null && inputDict.Count > 0)
            {
                foreach (string key in inputDict.Keys)
                {
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        string? outKey = key.Trim();
                        // Two keys that differ only in surrounding blanks, such as " A" and "A",
                        // trim to the same key, so their candidates are merged into one set.
                        if (!outDict.ContainsKey(outKey))
                        {
                            outDict.Add(outKey, new SortedSet<string>());
                        }
                        if (inputDict[key] != null && inputDict[key].Count > 0)
                        {
                            foreach (string candVal in inputDict[key])
                            {
                                if (!string.IsNullOrWhiteSpace(candVal))
                                {
                                    outDict[outKey].Add(candVal.Trim());
                                }
                            }
                        }
                    }
                }
            }    
            return outDict;
        }

        /// <summary>
        /// Collects the distinct numeric suffixes of the layout column names (the keys) as
        /// bracketed texts for cbSuffix2, which filters the visible rows.
        /// </summary>
        private ObservableCollection<string> GetSuffixListLayoutColumns(SortedDictionary<string, SortedSet<string>> inputDict)
        {
            ObservableCollection<string> outSuffixes = new ObservableCollection<string>();
            SortedSet<string> uniqueSuffixes = new SortedSet<string>();
            // Greedy \S+ makes the group capture the digits after the last underscore: "Amount_2"
            // gives "[2]" and "A_1_23" gives "[23]". Names containing whitespace or without an
            // underscore-and-digits ending do not match.
            Regex rxSuffix = new Regex(@"^\S+_([0-9]+)$");
            if (inputDict != null && inputDict.Count > 0)
            {
                foreach (string tmpName in inputDict.Keys)
                {
                    if (rxSuffix.IsMatch(tmpName))
                    {
                        GroupCollection tmpMatchGroups = rxSuffix.Match(tmpName).Groups;
                        if (tmpMatchGroups != null && tmpMatchGroups.Count == 2 && !string.IsNullOrEmpty(tmpMatchGroups[1].Value))
                        {
                            uniqueSuffixes.Add(string.Format("[{0}]", tmpMatchGroups[1].Value.Trim()));
                        }
                    }
                }
            }
            // "[none]" is always the first entry, followed by the suffixes in SortedSet string
            // order, so "[10]" sorts before "[2]".
            outSuffixes.Add("[none]");
            foreach (string tmpVal in uniqueSuffixes)
            {
                outSuffixes.Add(tmpVal);
            }
            uniqueSuffixes.Clear();
            uniqueSuffixes = null;
            return outSuffixes;
        }

        /// <summary>
        /// Same as GetSuffixListLayoutColumns, but it scans the candidate data column names in the
        /// values instead of the keys; its list goes to cbSuffix.
        /// </summary>
        private ObservableCollection<string> GetSuffixListCandidateColumns(SortedDictionary<string, SortedSet<string>> inputDict)
        {
            ObservableCollection<string> outSuffixes = new ObservableCollection<string>();
            SortedSet<string> uniqueSuffixes = new SortedSet<string>();
            Regex rxSuffix = new Regex(@"^\S+_([0-9]+)$");
            if (inputDict != null && inputDict.Count > 0)
            {
                foreach (SortedSet<string> tmpList in inputDict.Values)
                {
                    if (tmpList != null && tmpList.Count > 0)
                    {
                        foreach (string tmpName in tmpList)
                        {
                            if (rxSuffix.IsMatch(tmpName))
                            {
                                GroupCollection tmpMatchGroups = rxSuffix.Match(tmpName).Groups;
                                if (tmpMatchGroups != null && tmpMatchGroups.Count == 2 && !string.IsNullOrEmpty(tmpMatchGroups[1].Value))
                                {
                                    uniqueSuffixes.Add(string.Format("[{0}]", tmpMatchGroups[1].Value.Trim()));
                                }
                            }
                        }
                    }
                }
            }
            outSuffixes.Add("[none]");
            foreach (string tmpVal in uniqueSuffixes)
            {
                outSuffixes.Add(tmpVal);
            }
            uniqueSuffixes.Clear();
            uniqueSuffixes = null;
            return outSuffixes;
        }

        // Controls texts and labels _______
        private void SetupDialog(SortedDictionary<string, SortedSet<string>> inputDict,
                                 List<string> colNames, 
                                 Dictionary<string, string> colDisplayNames,
                                 Dictionary<string, string> colTypeInfos,
                                 bool flag_forceReplace)
        {
            // Sets the localized captions, applies the forced-replace mode, then builds the rows.
            // Rows follow the layout's column order when possible and the sorted key order
            // otherwise. Each row is added to both item collections before the grid is bound and
            // the default matches are picked.
            Title = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_TableLayoutColumnMapping;
            txtControlHeader.Text = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_TableLayoutColumnMapping;
            btnClose.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Assume;
            btnCancel.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Cancel;
            imgControlImage.Source = GUIToolbox.Handlers.IconHandler.ImageSource("table-paint2", GUIToolbox.Handlers.IconHandler.ImageSizes.size16x16);
    
            tlcColName.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ColumnNameLayout;
            tlcColLayoutInfo.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ColumnLayoutInfo;
            tlcColType.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ColumnLayoutType;
            tlcMatchCandidates.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ColumnMatchCandidatesTable;
            tlcMatchCandidatesCount.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ColumnMatchCandidatesCount;
            tlcColLayoutEnabled.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ColumnActive;

            lblUserInfo.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_PleaseAssignTableColumnToLayoutColumn;
            lblAssignSuffix.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_AssignTableColumnSuffix;
            chkbReplace.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_CheckboxMergeTableLayouts;
            chkbReplace.ToolTip = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_CheckboxMergeTableLayoutsToolTip;
            chkbSuffix.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_CheckboxTableLayoutFilter;
            chkbToggleEnabled.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ColumnMappingToggleActive;

            // adjust if called for advanced table format
            if (flag_forceReplace)
            {
                // In forced mode the merge/replace choice is fixed to checked and locked, so
                // ResultReplace comes out true.
                chkbReplace.IsChecked = true;
                chkbReplace.IsEnabled = false;
            }

            if (inputDict != null && inputDict.Count > 0)
            {
                SortedDictionary<string, SortedSet<string>> trimedInputDict = TrimInputDict(inputDict);
                if (trimedInputDict != null && trimedInputDict.Count > 0)
                {
                    // This empties the caller's own dictionary object; from here on only the
                    // trimmed copy is used. When trimming leaves nothing, the untrimmed input
                    // stays in use.
                    inputDict.Clear();
                    inputDict = trimedInputDict;
                }
                // list column suffixes for autoassignment of candidates
                cbSuffix.ItemsSource = GetSuffixListCandidateColumns(inputDict);
                cbSuffix2.ItemsSource = GetSuffixListLayoutColumns(inputDict);

                // the visible (text) and grid formatting
                // informations are used to completely create the available
                // layout columns and are later displayed as ui information
                List<string> processedKeys = new List<string>();
                // first we check if the column order of our candidates list is matching our column
                // names from our loaded data (if any), as this should be the same order as
                // in the original grid widget (it has to...), we simply use this order, check if all
                // names are present and if so use that order to fill our _itmSource list instead of
                // the in potential random or alphabetical order in our optilon and color dictionaries.
                if (colNames != null && colNames.Count == inputDict.Count)
                {
                    foreach (string tmpName in colNames)
                    {
                        if (inputDict.ContainsKey(tmpName))
                        {
                            processedKeys.Add(tmpName);
                        }
                    }
                }
                // Now we check if all keys are processed after order check,
                // if not, we simply suppose a mismatch in column names lists.
                // In that case we simply use the dictionary order.
                if (processedKeys.Count != inputDict.Count)
                {
                    processedKeys = inputDict.Keys.ToList();
                }

                // iterate valid keys in specific order
                foreach (string tmpKey in processedKeys)
                {
                    // A layout column with no candidates gets no row at all, so it never takes
                    // part in the mapping.
                    if (inputDict[tmpKey] != null && inputDict[tmpKey].Count > 0)
                    {
                        // lookup colors for data candidates
                        Color tmpCurrentDisplayColor = Colors.Transparent;
                        bool tmpFlagHidden = false;
                        int tmpLayoutPos = -1;
                        double tmpLayoutWidth = double.NaN;
                        if (colorDict.ContainsKey(tmpKey))
                        {
                            tmpCurrentDisplayColor = colorDict[tmpKey];
                        }
                        if (hiddenDict.ContainsKey(tmpKey))
                        {
                            tmpFlagHidden = hiddenDict[tmpKey];
                        }
                        if (posDict.ContainsKey(tmpKey))
                        {
                            tmpLayoutPos = posDict[tmpKey];
                        }
                        if (widthDict.ContainsKey(tmpKey))
                        {
                            tmpLayoutWidth = widthDict[tmpKey];
                        }

                        // display name and type infos
                        string? tmpDisplayName = null;
                        string? tmpColType = null;
                        if (colDisplayNames.ContainsKey(tmpKey))
                        {
                            tmpDisplayName = colDisplayNames[tmpKey];
                        }
                        if (colTypeInfos.ContainsKey(tmpKey))
                        {
                            tmpColType = colTypeInfos[tmpKey];
                        }
                        // Missing layout information reaches the row as transparent colour, not
                        // hidden, position -1 and NaN width, and those values decide what
                        // LayoutInfo and NodeImage show.
                        var tmpLayCol = new LayoutColumnMappingItem(tmpKey, tmpDisplayName, tmpColType, inputDict[tmpKey],
                                                                    tmpCurrentDisplayColor, tmpFlagHidden,
                                                                    tmpLayoutPos, tmpLayoutWidth);
                        _itmSourceAll.Add(tmpLayCol);
                    }
                };
                if (_itmSourceAll.Count > 0)
                {
                    // At start no filter is active, so the visible collection holds every row;
                    // ToArray iterates a snapshot of the master list.
                    foreach (LayoutColumnMappingItem tmpLayCol in _itmSourceAll.ToArray())
                    {
                        _itmSourceFiltered.Add(tmpLayCol);
                    }
                    tlcColMapping.ItemsSource = _itmSourceFiltered;
                    // adjust candidate selection to current layout colum candidate
                    foreach (LayoutColumnMappingItem tmpLayCol in (ObservableCollection<LayoutColumnMappingItem>)tlcColMapping.ItemsSource)
                    {
                        // Preselection runs after binding so that each SelectedMatch change
                        // notifies the grid.
                        tmpLayCol.InitSelectedMatch();
                    }
                }
            }
        }

        /// <summary>
        /// Validates only the rows currently in the filtered collection. Rows hidden by the suffix
        /// filter or disabled are left out of the result. If no rows are visible, the click does
        /// nothing and the dialog stays open.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marked handled first, so the click does not travel further up the element tree
                // even when validation fails.
                e.Handled = true;
                // Check if each column layout has a selected mapping column value.
                // Avoid multiple voices of the same mapping. If so display a warning.
                if (_itmSourceFiltered != null && _itmSourceFiltered.Count > 0)
                {
                    bool flag_dataHasErrors = false;
                    var tmpDict = new Dictionary<string, string>();
                    var tmpHashSet = new HashSet<string>();

                    var tmpMissSelectionList = new List<string>();
                    var tmpErrorSelectionList = new List<string>();
                    int iMaxListDisplay = 3;

                    foreach (var tmpLayout in _itmSourceFiltered.ToArray())
                    {
                        // we distinguish here between (de)activated columns
                        // and assigned/unassigned ones. We make the candidate
                        // assignment only if the column is activated, simply
                        // skipping matches in case of (de)activation
                        if (tmpLayout.Enabled)
                        {
                            // The blank first candidate counts as "no selection", so picking it
                            // marks the column as missing.
                            if (string.IsNullOrWhiteSpace(tmpLayout.SelectedMatch))
                            {
                                flag_dataHasErrors = true;
                                tmpMissSelectionList.Add(tmpLayout.ColumnName);
                            }

                            // else check collisions -> We avoid multiple candidate assignment
                            else if (!tmpHashSet.Contains(tmpLayout.SelectedMatch.Trim()))
                            {
                                // The first row that claims a data column keeps it in the result;
                                // each later row that picks the same column is listed as a
                                // duplicate.
                                tmpHashSet.Add(tmpLayout.SelectedMatch);
                                tmpDict.Add(tmpLayout.ColumnName, tmpLayout.SelectedMatch);
                            }
                            // if the selected data column was already set to other format colum display a warning
                            else
                            {
                                flag_dataHasErrors = true;
                                tmpErrorSelectionList.Add(tmpLayout.SelectedMatch.Trim());
                            }
                        }
                    }
                    // if all our selections are entered and we do not have any
                    // problems concerning multiple assignment of data columns,
                    // we can proceed.
                    if (tmpDict.Count == 0)
                    {
                        moParent.DisplayErrorMessage(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T_TableLayoutInvalidMappingNoColumnsAssigned);
                    }
                    else if (!flag_dataHasErrors)
                    {
                        ResultMappingDict = tmpDict;
                        ResultReplace = chkbReplace.IsChecked.GetValueOrDefault();
                        // Setting DialogResult on a modal window closes it; the caller reads
                        // ResultMappingDict and ResultReplace only in this case.
                        DialogResult = true;
                    }
                    // display a convenient error message (out of any reason)
                    else
                    {
                        List<string> tmpMessage = new List<string>();
                        tmpMessage.Add(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T_TableLayoutInvalidMapping);

                        if (tmpMissSelectionList.Count > 0)
                        {
                            tmpMessage.Add("");
                            // The heading shows the full count, but at most iMaxListDisplay names
                            // follow. With 5 missing columns, three names are listed and a fourth
                            // line reads "...".
                            tmpMessage.Add(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_TableLayoutInvalidMappingNoAssignments, tmpMissSelectionList.Count));
                            for (int i = 0; i < tmpMissSelectionList.Count; i++)
                            {
                                if (i < iMaxListDisplay)
                                {
                                    tmpMessage.Add("- " + tmpMissSelectionList[i]);
                                }
                                else
                                {
                                    tmpMessage.Add("...");
                                    break;
                                }
                            }
                        }
                        if (tmpErrorSelectionList.Count > 0)
                        {
                            tmpMessage.Add("");
                            tmpMessage.Add(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_TableLayoutInvalidMappingMultiAssignments, tmpErrorSelectionList.Count));

                            for (int i = 0; i < tmpErrorSelectionList.Count; i++)
                            {
                                if (i < iMaxListDisplay)
                                {
                                    tmpMessage.Add("- " + tmpErrorSelectionList[i]);
                                }
                                else
                                {
                                    tmpMessage.Add("...");
                                    break;
                                }
                            }
                        }
                        // Sections are joined with CRLF and separated by empty lines, and Trim
                        // removes any line breaks left at the ends.
                        moParent.DisplayErrorMessage(string.Join("\r\n", tmpMessage).Trim());
                    }


                }
            }
            catch (Exception ex)
            {
                // Any exception during validation is reported through the parent window instead of
                // escaping the click handler.
                moParent.DisplayException(ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the dialog with a negative result; ResultMappingDict and ResultReplace
                // are left unassigned.
                DialogResult = false;
            }
            catch (Exception ex)
            {
                moParent.DisplayException(ex);
            }
        }

        /// <summary>
        /// Sets SelectedMatch on each visible row to the first candidate, in sorted order, that
        /// carries the chosen suffix. Rows with no such candidate keep their previous selection,
        /// and rows hidden by the filter are not touched.
        /// </summary>
        private void AutoSelectCandidatesBySuffix(string suffix)
        {
            if (string.IsNullOrEmpty(suffix))
            {
                // A null or empty selection is treated like the "[none]" entry.
                suffix = "[none]";
            }
            if (!string.IsNullOrEmpty(suffix) && _itmSourceFiltered != null && _itmSourceFiltered.Count > 0)
            {
                // No capture group is needed here; the pattern only decides whether a candidate
                // ends in an underscore followed by digits.
                var rxSuffix = new Regex(@"^\S+_[0-9]+$");

                foreach (LayoutColumnMappingItem tmpLayItem in _itmSourceFiltered)
                {
                    // we check on suffix matches only, but only one match will be selected
                    // per item parameter distionary key and then break (click twice if 
                    // multiple options are available per layout parameter: If more than one suffix
                    // left you have more than one possible option after all).
                    if (tmpLayItem != null && tmpLayItem.MatchCandidates != null && tmpLayItem.MatchCandidates.Count > 0)
                    {
                        foreach (string tmpCandItem in tmpLayItem.MatchCandidates)
                        {
                            if (!string.IsNullOrEmpty(tmpCandItem))
                            {
                                string tmpTrimedItem = tmpCandItem.Trim();
                                // "[none]" picks the first candidate without a numeric suffix;
                                // "[2]" is stripped to "2" and picks one ending in "_2".
                                // "Amount_12" does not end with "_2", so it is not picked for
                                // "[2]".
                                if ((suffix == "[none]" && !rxSuffix.IsMatch(tmpTrimedItem)) ||
                                    tmpTrimedItem.EndsWith("_" + suffix.Replace("[", "").Replace("]", "").Trim()))
                                {
                                    tmpLayItem.SelectedMatch = tmpCandItem;
                                    // Only the first hit per row is taken, so repeating the
                                    // selection does not move on to later candidates.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles suffix selection from a ComboBox by running the auto-selection for the chosen
        /// text. A null SelectedItem, as when the items are replaced, is ignored.
        /// </summary>
        private void chkbSuffix_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is ComboBox)
                {
                    var tmpComboBox = sender as ComboBox;
                    if (tmpComboBox != null && tmpComboBox.SelectedItem != null)
                    {
                        string tmpSuffix = tmpComboBox.SelectedItem as string;
                        AutoSelectCandidatesBySuffix(tmpSuffix);
                    }
                }
            }
            catch (Exception ex)
            {
                moParent.DisplayException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the visible rows from the master list using the cbSuffix2 suffix, but only
        /// while cbSuffix2 is enabled. Otherwise the suffix stays null and every row is shown.
        /// </summary>
        private void RefreshItemSource()
        {
            string tmpCurrentSuffix = null;
            Regex rxSuffix = new Regex(@"^\S+_[0-9]+$");
            if (cbSuffix2.IsEnabled)
            {
                tmpCurrentSuffix = cbSuffix2.SelectedItem as string;
            }

            // create a new (and filtered) ItemSource collection
            // from our globally selected layout items list
            _itmSourceFiltered.Clear();
            foreach (LayoutColumnMappingItem tmpLayCol in _itmSourceAll.ToArray())
            {
                // With a suffix active, a row is kept only if it is enabled and its name matches.
                // "[3]" keeps "Price_3" and drops "Price" and "Price_13", while "[none]" keeps
                // only names without an underscore-and-digits ending. Null rows and rows with
                // empty names are always kept.
                if (string.IsNullOrEmpty(tmpCurrentSuffix) || (tmpLayCol == null) || string.IsNullOrEmpty(tmpLayCol.ColumnName) || (
                    tmpLayCol.Enabled && ((tmpCurrentSuffix == "[none]" && !rxSuffix.IsMatch(tmpLayCol.ColumnName.Trim())) ||
                    (tmpCurrentSuffix != "[none]" && tmpLayCol.ColumnName.Trim().EndsWith("_" + tmpCurrentSuffix.Replace("[", "").Replace("]", "").Trim())))))
                {
                    _itmSourceFiltered.Add(tmpLayCol);
                }
            }
            // Nulling the source before reassigning the same collection instance makes the grid
            // rebind to the refreshed contents.
            tlcColMapping.ItemsSource = null;
            tlcColMapping.ItemsSource = _itmSourceFiltered;
        }

        /// <summary>
        /// Enables the layout suffix filter combo box to match the sending check box, then
        /// reapplies the filter. Unchecking disables cbSuffix2, so every row is shown again.
        /// </summary>
        private void chkbSuffix_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is CheckBox)
                {
                    var tmpCheckBox = sender as CheckBox;
                    if (tmpCheckBox != null)
                    {
                        cbSuffix2.IsEnabled = tmpCheckBox.IsChecked.GetValueOrDefault();

                        // update our filter
                        RefreshItemSource();
                    }
                }
            }
            catch (Exception ex)
            {
                moParent.DisplayException(ex);
            }
        }

        /// <summary>
        /// Sets Enabled on every row currently shown in the grid to the sending check box's state.
        /// Rows hidden by the filter are not changed.
        /// </summary>
        private void chkbToggleEnabled_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is CheckBox)
                {
                    var tmpCheckBox = sender as CheckBox;
                    if (tmpCheckBox != null)
                    {
                        if (tlcColMapping != null && tlcColMapping.ItemsSource != null)
                        {
                            var tmpItemSource = tlcColMapping.ItemsSource as ObservableCollection<LayoutColumnMappingItem>;
                            if (tmpItemSource != null && tmpItemSource.Count > 0)
                            {
                                foreach (LayoutColumnMappingItem? tmpLayCol in tmpItemSource)
                                {
                                    // Each Enabled change also raises NodeImage, so every toggled
                                    // row redraws its icon.
                                    tmpLayCol.Enabled = tmpCheckBox.IsChecked.GetValueOrDefault();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                moParent.DisplayException(ex);
            }
        }

        /// <summary>
        /// Refreshes the filter when the layout suffix changes, but only while the filter is
        /// enabled. A disabled cbSuffix2 means no filtering, so there is nothing to refresh.
        /// </summary>
        private void cbSuffix2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // event might be triggered by UI events, so we have to chek
                // (not elegant, but works).
                if (!cbSuffix2.IsEnabled)
                {
                    return;
                }
                // update our selection list
                RefreshItemSource();
            }
            catch (Exception ex)
            {
                moParent.DisplayException(ex);
            }
        }

        // LayoutColumnMappingItem helper class ___
        public class LayoutColumnMappingItem : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Grid row for one layout column, holding its candidates, its chosen match and its
            /// layout details; only Enabled and SelectedMatch raise change notifications by
            /// themselves.
            /// </summary>
            private string _colTypeInf = null;
            public string ColumnName { get; set; }
            public string DisplayName { get; set; }
            /// <summary>
            /// Returns the stored type name without a leading "System." and trimmed, so
            /// "System.Decimal" shows as "Decimal"; a blank value gives null.
            /// </summary>
            public string ColumnTypeInfo
            {
                get 
                {
                    if (!string.IsNullOrWhiteSpace(_colTypeInf))
                    {
                        return rx_removeTypePrefix.Replace(_colTypeInf, "").Trim();
                    }
                    return null;
                }
                set 
                {
                    _colTypeInf = value;
                }
            }

            /// <summary>
            /// Field initializers run before the constructor body, so this regex exists before the
            /// constructor assigns ColumnTypeInfo.
            /// </summary>
            private Regex rx_removeTypePrefix = new Regex(@"^System\.");

            /// <summary>
            /// Read-only reference; the constructor fills it, starting with a blank entry.
            /// </summary>
            public ObservableCollection<string> MatchCandidates { get; } = new ObservableCollection<string>();

            /// <summary>
            /// Grid caption: "Net amount [NET_AMT]" when a display name exists, otherwise just the
            /// column name.
            /// </summary>
            public string LayoutColumnName
            {
                get 
                { 
                    if (!string.IsNullOrWhiteSpace(DisplayName))
                    {
                        return string.Format("{0} [{1}]", DisplayName, ColumnName);
                    }
                    return ColumnName;
                }
            }

            private bool IsHidden = false;
            private int Position = -1;
            private double Width = double.NaN;
            private Color BackColor = Colors.Transparent;
            private bool _enabled = true;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Besides the check box column, this flag decides whether the row is validated on
            /// close, whether it survives an active suffix filter, and how its icon is drawn.
            /// </summary>
            public bool Enabled
            {
                get { return _enabled; }
                set
                {
                    _enabled = value;
                    OnPropertyChanged("Enabled");
                    OnPropertyChanged("NodeImage");
                }
            }

            private string _selMatch = null;
            /// <summary>
            /// Null assignments are ignored, so a selection can be changed or set to "" but never
            /// reset to null once made.
            /// </summary>
            public string SelectedMatch
            {
                get { return _selMatch; }
                set 
                { 
                    if (value != null)
                    {
                        _selMatch = value;
                        OnPropertyChanged("SelectedMatch"); 
                    }
                }
            }

            /// <summary>
            /// Number of real candidates, not counting the leading blank entry. For example, ["",
            /// "a", "b"] gives "2", and a collection holding only a blank gives "0".
            /// </summary>
            public string MatchesCount
            {
                get
                {
                    if (MatchCandidates == null || MatchCandidates.Count == 0 || (MatchCandidates.Count == 1 && string.IsNullOrEmpty(MatchCandidates[0])))
                    {
                        return "0";
                    }
                    else if (MatchCandidates.Count == 1)
                    {
                        return "1";
                    }
                    return (MatchCandidates.Count - 1).ToString();
                }
            }


            // Class constructor with minimum info _____________
            public LayoutColumnMappingItem(string colName, string? displayName, string? colTypeInf,
                                           SortedSet<string> candidates, Color col, bool hidden, 
                                           int inPos, double inWidth)
            {
                // The first four assignments store the names and type; the layout details below
                // feed LayoutInfo and NodeImage only.
                ColumnName = colName;
                DisplayName = displayName;
                ColumnTypeInfo = colTypeInf;
                BackColor = col;
                IsHidden = hidden;
                Position = inPos;
                Width = inWidth;
                if (candidates != null && candidates.Count > 0)
                {
                    // we add an empty string to equalize all collections length
                    // in the ui grid if necessary
                    MatchCandidates.Add("");
                    foreach (string candidateItem in candidates)
                    {
                        if (!string.IsNullOrEmpty(candidateItem))
                        {
                            MatchCandidates.Add(candidateItem);
                        }
                    }
                }
            }

            /// <summary>
            /// Picks the candidate whose trimmed text equals the trimmed column name, if any.
            /// Without a match SelectedMatch stays null and the row counts as missing on close
            /// until the user chooses one.
            /// </summary>
            public void InitSelectedMatch()
            {
                if (MatchCandidates != null && MatchCandidates.Count > 0 && !string.IsNullOrWhiteSpace(ColumnName))
                {
                    foreach (string candidateItem in MatchCandidates)
                    {
                        if (!string.IsNullOrEmpty(candidateItem) && string.Equals(ColumnName.Trim(), candidateItem.Trim()))
                        {
                            SelectedMatch = candidateItem;
                        }
                    }
                }
            }

            /// <summary>
            /// Lets outside code raise a change notification for any property name, such as a
            /// computed one like LayoutInfo.
            /// </summary>
            public void UpdateProperty(string propertyName)
            {
                OnPropertyChanged(propertyName);
            }

            /// <summary>
            /// The null-conditional call makes raising an event safe when no binding has subscribed
            /// yet.
            /// </summary>
            protected void OnPropertyChanged(string info)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }

            // DevExpress UI Grid
            public string LayoutInfo
            {
                // A hidden column shows only the localized hidden text. Otherwise known values are
                // joined, for example "[Pos: 2 | W: 120]", and a column with neither position nor
                // width shows an empty string.
                get
                {
                    if (IsHidden)
                    {
                        return ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ColumnHidden;
                    }
                    List<string> tmpInfoList = new List<string>();
                    if (Position != -1)
                    {
                        tmpInfoList.Add(string.Format("Pos: {0}", Position));
                    }
                    if (!double.IsNaN(Width))
                    {
                        tmpInfoList.Add(string.Format("W: {0}", Width));
                    }
                    if (tmpInfoList.Count > 0)
                    {
                        return string.Format("[{0}]", string.Join(" | ", tmpInfoList).Trim());
                    }
                    return "";
                }
            }

            /// <summary>
            /// Builds a new image on every read, so it reflects the current Enabled state after the
            /// Enabled setter raises this property.
            /// </summary>
            public ImageSource NodeImage
            {
                get
                {
                    return GetColumnBitmap(BackColor, IsHidden);
                }
            }

            // Get colored bitmap image out of column layout infos (can be inserted into controls)
            private BitmapImage GetColumnBitmap(Color inCol, bool isHidden)
            {
                // Draws a 16x16 swatch: white for a transparent colour or a disabled row, with a
                // gray border that turns white when disabled. Hidden, enabled rows also get an
                // "X".
                System.Drawing.Color tmpCol = System.Drawing.Color.FromArgb(inCol.A, inCol.R, inCol.G, inCol.B);
                if (inCol == Colors.Transparent || !this.Enabled)
                {
                    tmpCol = System.Drawing.Color.White;
                }
                System.Drawing.Bitmap tmpBitmap = null;
                System.Drawing.Graphics tmpGraph = null;
                int iImageSize = 16;
                tmpBitmap = new System.Drawing.Bitmap(iImageSize, iImageSize, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                tmpGraph = System.Drawing.Graphics.FromImage(tmpBitmap);
                tmpGraph.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.White), 0, 0, iImageSize, iImageSize);
                // The colour is painted over a white base, so a partly transparent colour blends
                // toward white instead of toward the grid background.
                tmpGraph.FillRectangle(new System.Drawing.SolidBrush(tmpCol), 0, 0, iImageSize, iImageSize);
                System.Drawing.Brush tmpBrush = System.Drawing.Brushes.Gray;
                if (!this.Enabled)
                {
                    tmpBrush = System.Drawing.Brushes.White;
                }
                tmpGraph.DrawRectangle(new System.Drawing.Pen(tmpBrush, 1)
                {
                    LineJoin = System.Drawing.Drawing2D.LineJoin.Round,
                }, 0, 0, iImageSize - 1, iImageSize - 1);

                // draw cross for non visible layout columns
                if (isHidden && Enabled)
                {
                    // Relative luminance from the standard Rec. 709 weights picks a readable cross
                    // colour. White gives 1.0 and a black X; (0, 0, 128) gives about 0.036 and a
                    // white X.
                    double luminance = (0.2126 * tmpCol.R + 0.7152 * tmpCol.G + 0.0722 * tmpCol.B) / 255.0;
                    if (luminance < 0.5)
                    {
                        tmpGraph.DrawString("X", new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Bold), new System.Drawing.SolidBrush(System.Drawing.Color.White), 2, 1);
                    }
                    else
                    {
                        tmpGraph.DrawString("X", new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Bold), new System.Drawing.SolidBrush(System.Drawing.Color.Black), 2, 1);
                    }
                }
                return BitmapToBitmapImage(tmpBitmap);
            }

            /// <summary>
            /// Encodes the GDI+ bitmap as BMP into a memory stream and loads that into a WPF
            /// BitmapImage.
            /// </summary>
            private BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
            {
                IntPtr hBitmap = bitmap.GetHbitmap();
                var bmi = new BitmapImage();
                try
                {
                    bmi.BeginInit();
                    MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    // The stream must be rewound after saving, or the decoder would start reading
                    // at its end and find no image data.
                    ms.Seek(0, SeekOrigin.Begin);
                    bmi.StreamSource = ms;
                    bmi.EndInit();
                    return bmi;
                }
                finally
                {
                    // The finally block frees the GDI handle created by GetHbitmap even if
                    // encoding throws.
                    DeleteObject(hBitmap);
                }
            }

            /// <summary>
            /// Native GDI call that releases the handle passed to it; used only in
            /// BitmapToBitmapImage.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("gdi32.dll")]
            private static extern bool DeleteObject(IntPtr hObject);
        }// </LayoutColumnMappingItem>
    }
}
