using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic.Apps;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using auditAnalyzer;
using DeepL;
using DeepL.Model;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using NordaRa;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Lokalisierungs-Editor eines Bausteins: je Sprach-ID eine Spalte mit den Texten der Parameter (Tab
    /// "Parameter") und den Messages (Tab "Messages"). Die Spalte [DEV] hält die Texte des Entwicklers; bei den
    /// Parametern kommt sie aus den Parameter-Einstellungen und ist hier schreibgeschützt. Eine Spalte lässt sich
    /// über DeepL aus der Spalte [DEV] übersetzen (Server und Schlüssel: Systemeinstellungen DeepLServerUrl und
    /// DeepLAuthKey). Änderungen gelten erst mit OK.
    /// </summary>
    public class LocalizationTableDialog : ThemedWindow
    {
        /// <summary>
        /// Key of the developer texts in the handler's dictionaries; the tables use its upper-case
        /// form "DEV" as the column name.
        /// </summary>
        private const string DevLanguage = "dev";
        /// <summary>
        /// Holds each row's entry or message key; the column is read-only in both tables.
        /// </summary>
        private const string IdColumn = "ID";

        public MainWindow ParentWindow { get; private set; }

        public AppNodeHandler NodeHandler { get; private set; }

        /// <summary>
        /// Parameter entries. Every column add or remove in this class is applied to both tables,
        /// so their columns always match and LanguageColumns can read _items alone.
        /// </summary>
        private readonly DataTable _items = new DataTable();
        private readonly DataTable _messages = new DataTable();
        /// <summary>
        /// Lower-case languages without "dev" as loaded; btnOK_Click compares this set with the
        /// final columns to decide what to delete and what to add.
        /// </summary>
        private readonly HashSet<string> _languagesAtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Message IDs as loaded, matched case-insensitively; any ID missing from _messages at OK
        /// is removed from the handler.
        /// </summary>
        private readonly HashSet<string> _messagesAtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private readonly TabControl tabTables = new TabControl();
        private readonly DataGrid dgItems = new DataGrid();
        private readonly DataGrid dgMessages = new DataGrid();
        /// <summary>
        /// Lists the language column names in upper case; the selected name is the target for the
        /// column buttons and for locking.
        /// </summary>
        private readonly ComboBox cbLanguage = new ComboBox { MinWidth = 70, Margin = new Thickness(6, 0, 12, 0) };
        /// <summary>
        /// Matches exactly two ASCII letters: "fr" passes, while "fra" and "fr-CA" fail.
        /// </summary>
        private readonly Regex rx_langID = new Regex(@"^[A-Za-z]{2}$");

        /// <summary>
        /// Language codes last used for a DeepL translation (offered again in the DeepL dialog).
        /// </summary>
        private static string _lastDeepLFrom;
        // language columns locked against editing in the grids
        private readonly HashSet<string> _lockedColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public LocalizationTableDialog(MainWindow parent, AppNodeHandler nodeHandler)
        {
            var labels = Application.LanguageHandler.AllText.Labels;
            ParentWindow = parent;
            NodeHandler = nodeHandler;
            DialogSetup.Place(this, parent);
            Width = 1000;
            Height = 650;
            Title = Application.LanguageHandler.AllText.Dialogs.T_LocalizationTableDialog + " - " + nodeHandler.DisplayName;
            Icon = IconHandler.ImageSource("dictionary_open");

            // Fills the tables before BuildLayout, whose final RefreshLanguageList binds the grids
            // and fills the language list from the columns.
            FillTables(nodeHandler.App);
            BuildLayout();
            // The window's stored settings are restored now and saved again on every close,
            // whether or not OK was pressed.
            DynamicSettings.RestoreDialogSettings(this);
            Closing += (s, e) => DynamicSettings.SetDialogSettings(this);
        }

        #region Tables

        /// <summary>
        /// Rows: the keys of all languages (the parameters' keys included); columns: ID, DEV, then the other
        /// languages in alphabetical order. The DEV texts of the parameters come from their current settings.
        /// </summary>
        private void FillTables(BaseApp app)
        {
            // Without an app handler an empty one is read, so the tables get only ID and DEV
            // columns. The app's handler is left unassigned until OK.
            BaseApp_LanguageHandler handler = app.LanguageHandler ?? new BaseApp_LanguageHandler();
            // Scratch handler that receives each parameter's current DEV text through
            // RefreshEntry, without touching the app's handler.
            BaseApp_LanguageHandler devTexts = new BaseApp_LanguageHandler();
            foreach (BaseParameterSignature parameter in app.ParameterSignatures)
                devTexts.RefreshEntry(parameter, DevLanguage, NodeHandler);

            // Example: keys "De" and "fr " in LanguageDictionary and "de" in MessageDictionary
            // become ["de", "fr"]. Union compares case-sensitively, so Distinct after lowering
            // removes the remaining duplicates.
            List<string> languages = (handler.LanguageDictionary?.Keys ?? Enumerable.Empty<string>())
                .Union(handler.MessageDictionary?.Keys ?? Enumerable.Empty<string>())
                .Where(l => !string.IsNullOrWhiteSpace(l) && !string.Equals(l, DevLanguage, StringComparison.OrdinalIgnoreCase))
                .Select(l => l.Trim().ToLower()).Distinct().OrderBy(l => l).ToList();
            foreach (string language in languages) _languagesAtStart.Add(language);

            foreach (DataTable table in new[] { _items, _messages })
            {
                table.Columns.Add(IdColumn, typeof(string)).ReadOnly = true;
                // Column names are upper case; for example, language "de" becomes column "DE".
                table.Columns.Add(DevLanguage.ToUpper(), typeof(string));
                foreach (string language in languages)
                    table.Columns.Add(language.ToUpper(), typeof(string));
            }
            // The parameters' DEV texts are changed in the parameter settings only.
            _items.Columns[DevLanguage.ToUpper()].ReadOnly = true;

            // Parameter rows take DEV from the computed texts first. Messages get no computed
            // texts, so their DEV comes only from the stored "dev" entries.
            Fill(_items, handler.LanguageDictionary, devTexts.LanguageDictionary, languages);
            Fill(_messages, handler.MessageDictionary, null, languages);
            // Fill has already put a string key into every row, so the cast cannot meet DBNull.
            foreach (DataRow row in _messages.Rows) _messagesAtStart.Add((string)row[IdColumn]);
        }

        private static void Fill(DataTable table, Dictionary<string, NordaRa.GeneralTypes.SerializableDictionary<string, string>> dictionary,
            Dictionary<string, NordaRa.GeneralTypes.SerializableDictionary<string, string>> devTexts, List<string> languages)
        {
            // devDict holds the computed DEV texts; storedDev holds the "dev" texts saved in the
            // handler.
            NordaRa.GeneralTypes.SerializableDictionary<string, string> devDict = null, storedDev = null;
            devTexts?.TryGetValue(DevLanguage, out devDict);
            dictionary?.TryGetValue(DevLanguage, out storedDev);

            // Keys from all languages (stored "dev" included) and from the computed DEV texts are
            // merged case-insensitively. Keys differing only in case give one row, spelled as
            // first added, and rows come out in alphabetical order.
            SortedSet<string> keys = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            if (dictionary != null)
                foreach (var language in dictionary.Values.Where(v => v != null)) keys.UnionWith(language.Keys);
            if (devDict != null)
                keys.UnionWith(devDict.Keys);

            foreach (string key in keys)
            {
                DataRow row = table.NewRow();
                row[IdColumn] = key;
                string dev = null;
                // The computed DEV text wins over the stored one. Example: computed "Speed" and
                // stored "Old" for the same key give "Speed".
                if (devDict != null && devDict.ContainsKey(key))
                    dev = devDict[key];
                else if (storedDev != null && storedDev.ContainsKey(key))
                    dev = storedDev[key];
                // Missing texts become empty strings, so no cell of a filled row is DBNull and
                // later "as string" reads never yield null.
                row[DevLanguage.ToUpper()] = dev ?? string.Empty;
                foreach (string language in languages)
                {
                    string value = null;
                    // A language without a dictionary, or without this key, gives an empty cell.
                    if (dictionary != null && dictionary.TryGetValue(language, out var langDict) && langDict != null && langDict.ContainsKey(key))
                        value = langDict[key];
                    row[language.ToUpper()] = value ?? string.Empty;
                }
                table.Rows.Add(row);
            }
        }

        private IEnumerable<string> LanguageColumns
        {
            get
            {
                // Skips ID and DEV (the DEV comparison ignores case), so only the upper-case
                // language column names remain.
                return _items.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                    .Where(n => n != IdColumn && !string.Equals(n, DevLanguage, StringComparison.OrdinalIgnoreCase));
            }
        }

        private DataTable CurrentTable
        {
            // Tab 1 is Messages; any other index, including -1 when nothing is selected, means the
            // parameter table.
            get { return tabTables.SelectedIndex == 1 ? _messages : _items; }
        }

        private void RefreshLanguageList(string select = null)
        {
            cbLanguage.Items.Clear();
            foreach (string language in LanguageColumns) cbLanguage.Items.Add(language);
            // Keeps `select` if it is still a column, else picks the first language, or none when
            // there are no language columns.
            cbLanguage.SelectedItem = select != null && cbLanguage.Items.Contains(select) ? select : cbLanguage.Items.Cast<object>().FirstOrDefault();
            // The grids build their columns anew from the tables.
            dgItems.ItemsSource = null;
            dgItems.ItemsSource = _items.DefaultView;
            dgMessages.ItemsSource = null;
            dgMessages.ItemsSource = _messages.DefaultView;
        }

        #endregion

        #region Layout

        private void BuildLayout()
        {
            var labels = Application.LanguageHandler.AllText.Labels;
            foreach (DataGrid grid in new[] { dgItems, dgMessages })
            {
                grid.AutoGenerateColumns = true;
                grid.CanUserAddRows = false;
                grid.CanUserDeleteRows = false;
                // Cell selection keeps CurrentCell meaningful for the single-cell DeepL request
                // and for finding the row to remove.
                grid.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
                // Applies column width, lock state and the special headers each time the grids
                // regenerate their columns.
                grid.AutoGeneratingColumn += Grid_AutoGeneratingColumn;
            }
            tabTables.Items.Add(new TabItem { Header = labels.T_Parameters, Content = dgItems });
            tabTables.Items.Add(new TabItem { Header = labels.T_LocalizationMessages, Content = dgMessages });

            WrapPanel tools = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            tools.Children.Add(new TextBlock { Text = labels.T_LocalizationTableLanguageID + ":", VerticalAlignment = VerticalAlignment.Center });
            tools.Children.Add(cbLanguage);
            tools.Children.Add(ToolButton(labels.T_LocalizationTableAddLanguage, "add", btnAddLanguage_Click));
            tools.Children.Add(ToolButton(labels.T_LocalizationTableRemoveLanguage, "delete", btnRemoveLanguage_Click));
            tools.Children.Add(ToolButton(labels.T_Clear, "eraser", btnClearColumn_Click));
            tools.Children.Add(ToolButton(labels.T_LocalizationTableCopyFromDEV, "copy", btnCopyFromDev_Click));
            tools.Children.Add(ToolButton(labels.T_LocalizationTableRequestDeepLColumn, "dictionary_open", btnDeepLColumn_Click));
            tools.Children.Add(ToolButton(labels.T_LocalizationTableRequestDeepLCell, "dictionary_open", btnDeepLCell_Click));
            tools.Children.Add(ToolButton(labels.T_LocalizationTableLockColumn, "lock", (s, e) => LockColumn(true)));
            tools.Children.Add(ToolButton(labels.T_LocalizationTableUnlockColumn, "lock_open", (s, e) => LockColumn(false)));
            tools.Children.Add(ToolButton(labels.T_LocalizationTableAddMessage, "add", btnAddMessage_Click));
            tools.Children.Add(ToolButton(labels.T_LocalizationTableRemoveMessage, "delete", btnRemoveMessage_Click));

            // Only OK writes back to the app; the handler is btnOK_Click.
            StackPanel buttons = DialogSetup.OkCancelButtons(btnOK_Click, out _);

            TextBlock header = new TextBlock { Text = labels.T_LocalizationTableEditorHeader, FontWeight = FontWeights.Bold, FontSize = 14, Margin = new Thickness(0, 0, 0, 8) };
            DockPanel panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(header, Dock.Top);
            DockPanel.SetDock(tools, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(header);
            panel.Children.Add(tools);
            panel.Children.Add(buttons);
            // Added last, the tab control fills the space that header, tools and buttons leave
            // free.
            panel.Children.Add(tabTables);
            Content = panel;

            RefreshLanguageList();
        }

        private SimpleButton ToolButton(string text, string icon, RoutedEventHandler click)
        {
            SimpleButton button = new SimpleButton { Content = text, Glyph = IconHandler.ImageSource(icon), Margin = new Thickness(0, 0, 6, 4) };
            button.Click += click;
            return button;
        }

        private void Grid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.Column is DataGridTextColumn textColumn)
            {
                // PropertyName is the DataTable column name. ID is fixed at 200 pixels; all other
                // columns share the remaining width equally.
                textColumn.Width = e.PropertyName == IdColumn ? new DataGridLength(200) : new DataGridLength(1, DataGridLengthUnitType.Star);
                textColumn.MinWidth = 80;
            }
            // Editability here follows _lockedColumns only, matched case-insensitively by column
            // name.
            e.Column.IsReadOnly = _lockedColumns.Contains(e.PropertyName);
            // Only the parameter grid's DEV header gets a tooltip.
            if (sender == dgItems && e.PropertyName == DevLanguage.ToUpper())
                e.Column.Header = new TextBlock { Text = e.PropertyName, ToolTip = Application.LanguageHandler.AllText.ToolTips.T_LocalizationEditorTableDefaultColumn };
            if (e.PropertyName == IdColumn && sender == dgMessages)
                e.Column.Header = Application.LanguageHandler.AllText.Labels.T_LocalizationTableMessageID;
        }

        #endregion

        #region Events

        private void btnAddLanguage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var texts = Application.LanguageHandler.AllText;
                SimpleAddRenameDialog dlg = new SimpleAddRenameDialog(ParentWindow, texts.Labels.T_LocalizationTableLanguageID, string.Empty, AddRenameDialogMode.Add);
                dlg.Owner = this;
                if (dlg.ShowDialog() != true) return;
                // Example: input " de" becomes "DE", which the regex accepts.
                string language = dlg.Result.Trim().ToUpper();
                if (!rx_langID.IsMatch(language) || string.Equals(language, DevLanguage, StringComparison.OrdinalIgnoreCase))
                {
                    ParentWindow.DisplayErrorMessage(string.Format(texts.Messages.Errors.T1_LocalizationTableInvalidLangID, language), this);
                    return;
                }
                // Checking _items is enough because both tables have the same columns.
                if (_items.Columns.Contains(language))
                {
                    ParentWindow.DisplayErrorMessage(string.Format(texts.Messages.Errors.T1_LocalizationTableAddLangIdExists, language), this);
                    return;
                }
                foreach (DataTable table in new[] { _items, _messages })
                {
                    // DefaultValue covers rows added later, such as new messages; existing rows
                    // are set explicitly because DefaultValue does not apply to rows that already
                    // exist.
                    table.Columns.Add(language, typeof(string)).DefaultValue = string.Empty;
                    foreach (DataRow row in table.Rows) row[language] = string.Empty;
                }
                // The new name is not in _languagesAtStart, so OK calls AddLanguage for it.
                RefreshLanguageList(language);
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex, this);
            }
        }

        private void btnRemoveLanguage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing when no language is selected.
                if (!(cbLanguage.SelectedItem is string language)) return;
                if (!ParentWindow.DisplayYesNoMessage(string.Format(Application.LanguageHandler.AllText.Messages.Questions.T1_LocalizationTableRemoveLanguageID, language), this)) return;
                // Removes the column from both tables only. The handler's DeleteLanguage runs at
                // OK. The name stays in _lockedColumns, so a column added again under that name
                // comes back locked.
                _items.Columns.Remove(language);
                _messages.Columns.Remove(language);
                RefreshLanguageList();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex, this);
            }
        }

        private void btnClearColumn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(cbLanguage.SelectedItem is string language)) return;
                if (!ParentWindow.DisplayYesNoMessage(string.Format(Application.LanguageHandler.AllText.Messages.Questions.T1_LocalizationTableClearColumn, language), this)) return;
                // Clears only the table of the active tab; the other table keeps its texts for
                // this language.
                foreach (DataRow row in CurrentTable.Rows) row[language] = string.Empty;
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex, this);
            }
        }

        private void btnCopyFromDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(cbLanguage.SelectedItem is string language)) return;
                if (!ParentWindow.DisplayYesNoMessage(string.Format(Application.LanguageHandler.AllText.Messages.Questions.T1_LocalizationTableCopyFromDEV, language), this)) return;
                // Copies the DEV text into the selected language, only in the active tab's table.
                foreach (DataRow row in CurrentTable.Rows) row[language] = row[DevLanguage.ToUpper()];
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex, this);
            }
        }

        private void btnAddMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var texts = Application.LanguageHandler.AllText;
                SimpleAddRenameDialog dlg = new SimpleAddRenameDialog(ParentWindow, texts.Labels.T_LocalizationTableMessageID, string.Empty, AddRenameDialogMode.Add);
                dlg.Owner = this;
                if (dlg.ShowDialog() != true) return;
                // Message keys are kept in lower case, as the app's language handler stores them.
                string key = dlg.Result.Trim().ToLower();
                // The duplicate check ignores case, matching the lower-case key built above.
                if (_messages.Rows.Cast<DataRow>().Any(r => string.Equals((string)r[IdColumn], key, StringComparison.OrdinalIgnoreCase)))
                {
                    ParentWindow.DisplayErrorMessage(string.Format(texts.Messages.Errors.T1_LocalizationTableAddMessageExists, key), this);
                    return;
                }
                DataRow row = _messages.NewRow();
                // Sets every cell first, so no cell is DBNull when its value is later read "as
                // string" or cast.
                foreach (DataColumn column in _messages.Columns) row[column] = string.Empty;
                row[IdColumn] = key;
                _messages.Rows.Add(row);
                // Switches to the Messages tab so the new row is visible.
                tabTables.SelectedIndex = 1;
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex, this);
            }
        }

        private void btnRemoveMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the current row, or else the row of the first selected cell.
                DataRowView rowView = dgMessages.CurrentItem as DataRowView ?? dgMessages.SelectedCells.Select(c => c.Item).OfType<DataRowView>().FirstOrDefault();
                // Acts only while the Messages tab is active, even if a row in the hidden grid is
                // still current.
                if (tabTables.SelectedIndex != 1 || rowView == null) return;
                string key = (string)rowView.Row[IdColumn];
                if (!ParentWindow.DisplayYesNoMessage(string.Format(Application.LanguageHandler.AllText.Messages.Questions.T1_LocalizationTableRemoveMessageID, key), this)) return;
                // Removes the row from the table only. At OK, the handler removes only IDs that
                // were present at load, so a message added and removed in the same session never
                // reaches it.
                _messages.Rows.Remove(rowView.Row);
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex, this);
            }
        }

        /// <summary>
        /// Translates the DEV texts of the current table with DeepL into the chosen language column.
        /// </summary>
        /// <summary>
        /// Locks (read-only) or unlocks the column of the selected language in both tables.
        /// </summary>
        private void LockColumn(bool locked)
        {
            // Locking applies to the named column in both grids, through the shared _lockedColumns
            // set.
            if (cbLanguage.SelectedItem is not string language) return;
            if (locked) _lockedColumns.Add(language);
            else _lockedColumns.Remove(language);
            // Rebinding makes the grids regenerate their columns, so the new lock state takes
            // effect.
            RefreshLanguageList(language);
        }

        private void btnDeepLColumn_Click(object sender, RoutedEventArgs e)
        {
            // Sends every row of the active tab; rows with a blank DEV text are dropped in
            // RequestDeepL. The selected language, which may be null, is offered as the target.
            RequestDeepL(CurrentTable.Rows.Cast<DataRow>(), cbLanguage.SelectedItem as string);
        }

        /// <summary>
        /// The translation of the selected cell's DEV text into the cell's language column.
        /// </summary>
        private void btnDeepLCell_Click(object sender, RoutedEventArgs e)
        {
            DataGrid grid = tabTables.SelectedIndex == 1 ? dgMessages : dgItems;
            string language = grid.CurrentCell.Column?.SortMemberPath;
            // ID and DEV cells, and the case with no current cell, fall through and do nothing.
            if (grid.CurrentCell.Item is DataRowView view && LanguageColumns.Contains(language))
            {
                RequestDeepL(new[] { view.Row }, language);
            }
        }

        private void RequestDeepL(IEnumerable<DataRow> sourceRows, string preselectedTarget)
        {
            try
            {
                var texts = Application.LanguageHandler.AllText;
                // Drops rows with a blank DEV text, so rows[i] and items[i] stay paired. Example:
                // DEV texts "A", "", "B" give two rows, and the results fill the first and third
                // rows.
                List<DataRow> rows = sourceRows.Where(r => !string.IsNullOrWhiteSpace(r[DevLanguage.ToUpper()] as string)).ToList();
                if (rows.Count == 0)
                {
                    ParentWindow.DisplayErrorMessage(texts.Messages.Errors.T_LocalizationTableDeepLTranslationNoSourceTextItems, this);
                    return;
                }
                List<string> items = rows.Select(r => (string)r[DevLanguage.ToUpper()]).ToList();
                DeepLTranslateDialog dlg = new DeepLTranslateDialog(items, _lastDeepLFrom, preselectedTarget, this);
                if (dlg.ShowDialog() != true) return;
                // The source language is remembered as soon as the dialog is confirmed, even if
                // the translation is later cancelled.
                _lastDeepLFrom = dlg.ResultFrom;
                string target = dlg.ResultTo;

                CancelableFunctionTask<TextResult[]> task = new CancelableFunctionTask<TextResult[]>();
                // Translate blocks, so it runs inside the task shown by TaskDialog, which also
                // passes in the cancellation token.
                task.Func = token => Translate(items, dlg.ResultFrom, target, token);
                TaskDialog taskDialog = new TaskDialog(task, texts.Labels.T_LocalizationTableDeepLTask, 1, ParentWindow);
                taskDialog.Owner = this;
                // On cancel, or if the task dialog does not return true, nothing is written to the
                // tables.
                if (taskDialog.ShowDialog() != true) return;
                TextResult[] results = task.GetResult();
                if (results == null) return;

                // The DeepL dialog may return a language that has no column yet; the column is
                // then added to both tables in the same way as btnAddLanguage does.
                if (!_items.Columns.Contains(target))
                {
                    foreach (DataTable t in new[] { _items, _messages })
                    {
                        t.Columns.Add(target, typeof(string)).DefaultValue = string.Empty;
                        foreach (DataRow row in t.Rows) row[target] = string.Empty;
                    }
                }
                // Results are matched to rows by index; the second bound stops at the shorter of
                // the two lists.
                for (int i = 0; i < rows.Count && i < results.Length; i++)
                    rows[i][target] = results[i].Text;
                RefreshLanguageList(target);
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex, this);
            }
        }

        /// <summary>
        /// Asks the DeepL API (SystemSettings.DeepLServerUrl, empty: DeepL's server for the key DeepLAuthKey) for the translations, in the
        /// order of the texts. DeepL wants a regional variant for English and Portuguese as target.
        /// </summary>
        private TextResult[] Translate(List<string> items, string from, string to, System.Threading.CancellationToken token)
        {
            var settings = ParentWindow.Application.SystemSettings;
            // Example: "en" becomes "EN-GB", "pt" becomes "PT-PT", and "de" becomes "DE".
            string target = to.ToUpper() switch { "EN" => "EN-GB", "PT" => "PT-PT", _ => to.ToUpper() };
            using Translator translator = new Translator(settings.DeepLAuthKey, new TranslatorOptions { ServerUrl = string.IsNullOrWhiteSpace(settings.DeepLServerUrl) ? null : settings.DeepLServerUrl });
            // A blank source language is sent as null, which lets DeepL detect it. The call waits
            // for the async request, and the token lets the task dialog cancel it.
            return translator.TranslateTextAsync(items, string.IsNullOrWhiteSpace(from) ? null : from.ToUpper(), target, null, token).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Writes the tables back into the app's language handler: removed languages and messages are deleted,
        /// the parameters' DEV texts refreshed, every cell stored.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                // Commits any cell still being edited, so typed text is in the tables before they
                // are read.
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);
                dgMessages.CommitEdit(DataGridEditingUnit.Row, true);
                BaseApp app = NodeHandler.App;
                if (app.LanguageHandler == null) app.LanguageHandler = new BaseApp_LanguageHandler();
                BaseApp_LanguageHandler handler = app.LanguageHandler;

                // Converts columns back to the handler's lower-case keys; for example, "DE"
                // becomes "de".
                List<string> languages = LanguageColumns.Select(l => l.ToLower()).ToList();
                // Example: loaded {de, fr} and final columns DE and IT delete "fr" and add "it". A
                // language removed and added again is in both sets, so it is neither deleted nor
                // added, only overwritten.
                foreach (string language in _languagesAtStart.Where(l => !languages.Contains(l)))
                    handler.DeleteLanguage(language);
                foreach (string language in languages.Where(l => !_languagesAtStart.Contains(l)))
                    handler.AddLanguage(language);
                foreach (string key in _messagesAtStart.Where(k => !_messages.Rows.Cast<DataRow>().Any(r => string.Equals((string)r[IdColumn], k, StringComparison.OrdinalIgnoreCase))))
                    handler.RemoveMessage(key);

                // Parameter DEV texts come from the parameter settings again, not from the
                // read-only DEV column.
                foreach (BaseParameterSignature parameter in app.ParameterSignatures)
                    handler.RefreshEntry(parameter, DevLanguage, NodeHandler);
                // Every parameter cell is stored, including empty ones, for each remaining
                // language.
                foreach (DataRow row in _items.Rows)
                    foreach (string language in languages)
                        handler.AddOrRefreshEntry((string)row[IdColumn], language, row[language.ToUpper()] as string);
                foreach (DataRow row in _messages.Rows)
                {
                    // Message DEV texts are editable, so they are written from the table before
                    // the other languages.
                    handler.AddOrRefreshMessage((string)row[IdColumn], DevLanguage, row[DevLanguage.ToUpper()] as string);
                    foreach (string language in languages)
                        handler.AddOrRefreshMessage((string)row[IdColumn], language, row[language.ToUpper()] as string);
                }
                NodeHandler.UpdateAll();
                // Closes the dialog with success. An exception instead leaves the dialog open, and
                // the handler keeps the changes made before it was thrown.
                DialogResult = true;
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex, this);
            }
        }

        #endregion
    }
}
