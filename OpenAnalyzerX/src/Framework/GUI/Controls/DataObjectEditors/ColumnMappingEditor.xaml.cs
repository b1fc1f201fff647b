/*
 * A WPF control that shows one mapped column: a header coloured from its token, up to five preview
 * values, and one embedded settings editor for the column. Each constructor stores its token,
 * settings and parent dialog and then runs SetupControl. SetupControl either wraps sub-settings
 * that already exist in a matching editor, or creates new filter, sort, aggregate or import
 * mapping settings, whichever the parent dialog's parameter signature allows first. The chosen
 * editor is kept in _SubEditor and shown in cpSettingsEditor, and UpdateSettings and
 * ReferenceBadgeList reach into it by reflection. The delete button hands this control back to the
 * parent dialog for removal.
 */
using ApplicationLogic;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.ParameterSignatures;
using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;


namespace Framework.GUI.Controls.DataObjectEditors
{
    /// <summary>
    /// ColumnMappingEditor.xaml = Basis-Element dass die Namer der zu befüllenden Spalte und einen Einstellungseditor für ein@ SchemaColumn enhtält
    /// Interaction logic for ColumnMappingEditor.xaml
    /// </summary>
    public partial class ColumnMappingEditor : UserControl
    {
        //
        // Properties
        //
        public Token Token { get; private set; }

        /// <summary>
        /// Stays null with the token-only constructor, and SetupControl then builds no settings
        /// editor. A caller has to call SetSettings and then AddToken to get one. New sub-settings
        /// created during setup are attached to this object.
        /// </summary>
        public ColumnMappingSettings Settings { get; private set; }

        /// <summary>
        /// Supplies the parameter signature that decides which kind of new settings is created and
        /// which badges are shown, and receives the delete request from btnDelete_Click.
        /// </summary>
        public ColumnMappingEditorDialog ParentDialog { get; private set; }

        public bool Enabled { get; set; } = false;
        //
        // Members
        //
        private UserControl _SubEditor;
        //
        // Constructor
        //
        /// <summary>
        /// Creates a new column mapping editor using the <paramref name="token"/> as the basis
        /// </summary>
        /// <param name="token"></param>
        /// <param name="parentDialog"></param>
        /// <param name="preview"></param>
        public ColumnMappingEditor(Token token, ColumnMappingEditorDialog parentDialog, bool preview = true)
        {
            // Must run before SetupControl, which writes to the elements declared in the XAML,
            // such as bHeader, spColPrev and cpSettingsEditor.
            InitializeComponent();
            Token = token;
            ParentDialog = parentDialog;
            // Settings is still null here, so SetupControl only draws the header and the previews
            // and shows no settings editor.
            SetupControl(preview);
        }
        /// <summary>
        /// The given settings may already hold sub-settings, in which case setup shows an editor
        /// for them instead of creating new ones.
        /// </summary>
        public ColumnMappingEditor(Token token, ColumnMappingSettings settings, ColumnMappingEditorDialog parentDialog, bool preview = true)
        {
            InitializeComponent();
            Token = token;
            Settings = settings;
            // The settings take the token's column name, overwriting any name they carried before.
            Settings.ColumnName = token.ColumnName;
            ParentDialog = parentDialog;
            SetupControl(preview);
        }
     
        /// <summary>
        /// Without a token the header uses the default grey and black brushes and shows the column
        /// name from the settings.
        /// </summary>
        public ColumnMappingEditor(ColumnMappingSettings settings, ColumnMappingEditorDialog parentDialog)
        {
            InitializeComponent();
            Settings = settings;
            ParentDialog = parentDialog;
            // Previews are forced off because there is no token to take preview values from.
            SetupControl(false);
        }

        /// <summary>
        /// Rebuilt on every read. It holds at most one badge, for the node referenced by the
        /// sub-editor's settings, and is empty when there is no parent signature, no sub-editor or
        /// no reference.
        /// </summary>
        public ObservableCollection<ReferenceBadgeData> ReferenceBadgeList
        {
            get
            {
                ObservableCollection<ReferenceBadgeData> items = new();

                // Reflection is used because _SubEditor is typed only as UserControl. A sub-editor
                // without a public Settings property, or settings without an Assignment property,
                // leaves the list empty.
                if (ParentDialog?.ParameterSignature != null && _SubEditor != null)
                {
                    // Versuche, die Settings aus dem _SubEditor zu bekommen
                    var settingsProp = _SubEditor.GetType().GetProperty("Settings");
                    if (settingsProp != null)
                    {
                        var settingsObj = settingsProp.GetValue(_SubEditor);
                        if (settingsObj != null)
                        {
                            // Versuche, die Assignment-Property zu bekommen
                            var assignmentProp = settingsObj.GetType().GetProperty("Assignment");
                            if (assignmentProp != null)
                            {
                                var assignmentObj = assignmentProp.GetValue(settingsObj);
                                if (assignmentObj != null)
                                {
                                    // Wenn es sich um eine ReferenceAssignment handelt, referenceNodeID holen
                                    if (assignmentObj is ApplicationLogic.Assignments.ReferenceAssignment refAssign &&
                                        refAssign.Reference != null &&
                                        !string.IsNullOrEmpty(refAssign.Reference.NodeID))
                                    {
                                        if (refAssign != null)
                                        {
                                            // Only a ReferenceAssignment with a non-empty NodeID
                                            // gets here. The parent signature turns that node ID
                                            // into badge data, and a null result adds nothing.
                                            var referenceNodeID = refAssign.Reference.NodeID;
                                            var badgeData =
                                                ParentDialog.ParameterSignature.GetBadgeDataForNodeID(referenceNodeID);
                                            if (badgeData != null)
                                            {
                                                items.Add(badgeData);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return items;
            }
        }

        //
        // Private methods
        //
        /// <summary>
        /// Funktion zum Initialisieren der Basis-Controls
        /// </summary>
        /// <param name="withPreview"></param>
        private void SetupControl(bool withPreview)
        {
            // Hintergrund/Kopfzeile angepasst an Datentyp     
            bHeader.Background = Token != null
                ? Token.ColumnBackground
                : new SolidColorBrush(Colors.Gainsboro);

            // Beschriftung angepasst an Datentyp
            txtColumnName.Foreground = Token != null ? Token.TextColor : new SolidColorBrush(Colors.Black);

            // The border colour is the same fixed grey whether or not a token is present.
            bHeader.BorderBrush = new SolidColorBrush(Color.FromRgb(171, 171, 171));

            // Löschicon
            btnDelete.Glyph = GUIToolbox.Handlers.IconHandler.ImageSource("delete", IconHandler.ImageSizes.Size16);

            // Vorschauwerte hinzufügen
            if (withPreview)
            {
                // Cleared first because AddToken can run setup again on the same control, and the
                // preview rows would otherwise pile up.
                spColPrev.Children.Clear();
                // At most five values are shown. For example, a token with 12 preview values shows
                // the first 5, and one with 3 shows all 3.
                for (int i = 0; i < Math.Min(5, Token.PreviewValues.Count); i++)
                {
                    // Each value goes through AddPreviewValue, which decides its alignment.
                    AddPreviewValue(Token.PreviewValues[i]);
                }
            }

            // Beschriftung festlegen
            txtColumnName.Text = Token != null ? Token.DisplayName : Settings.ColumnName;

            // Settings-Editor zuweisen
            if (Settings != null)
            {
                // Existing sub-settings are checked in a fixed order: filter, sort, aggregate,
                // then import mapping. Only the first kind present gets an editor.
                if (Settings.HasFilterSettings)
                {
                    // The filter editor is picked by the runtime type of the stored filter
                    // settings.
                    AddFilterSettingsEditor(Settings.FilterSettings);
                }
                else if (Settings.HasSortSettings)
                {
                    AddSortSettingsEditor(Settings.SortSettings);
                }
                else if (Settings.HasAggregateSettings)
                {
                    AddAggregateSettingsEditor(Settings.AggregateSettings);
                }
                else if (Settings.HasImportMappingSettings)
                {
                    // Token may be null here, in which case the import editor receives a null
                    // culture.
                    AddImportMappingSettingsEditor(Settings.ImportMappingSettings, Token?.UsedCultureInfo);
                }
                else
                {
                    // No sub-settings exist yet, so the signature's capabilities, checked in the
                    // order filter, sort, aggregate, import mapping, decide which new settings
                    // object is created and attached. If none applies, no editor is built and
                    // _SubEditor keeps its previous value.
                    if (ParentDialog.ParameterSignature.CanFilter)
                        AddNewFilterSettingsEditor(Token.DataType);
                    else if (ParentDialog.ParameterSignature.CanSort)
                        AddNewSortSettingsEditor();
                    else if (ParentDialog.ParameterSignature.CanAggregate)
                        AddNewAggregateSettings(Token.DataType);
                    else if (ParentDialog.ParameterSignature.IsImportMapping)
                        AddNewImportMappingSettings(Token.DataType, Token.DataFormat, Token.UsedCultureInfo);
                }
            }
            // Badges in this column header are display-only, with their events switched off.
            badgeControl.HasEvents = false;
            // Read only after the editor has been chosen, since the list depends on _SubEditor.
            // The getter returns a fresh collection, so later changes in the sub-editor are not
            // reflected until ItemsSource is set again.
            badgeControl.ItemsSource = ReferenceBadgeList;
        }

        /// <summary>
        /// Only replaces the settings reference. No editor is built until SetupControl runs again,
        /// for example through AddToken.
        /// </summary>
        public void SetSettings(ColumnMappingSettings settings)
        {
            Settings = settings;
        }
        /// <summary>
        /// Stores the token and reruns the whole setup, so the header, the previews and the
        /// sub-editor follow the new token. If Settings already holds sub-settings, the editor
        /// wraps those instead of creating new ones.
        /// </summary>
        public void AddToken(Token token, bool withPreview)
        {
            Token = token;
            SetupControl(withPreview);
        }

        //
        // Importmapping
        //
        private void AddNewImportMappingSettings(Type dataType, string? dataFormat, System.Globalization.CultureInfo? usedCultInf)
        {
            // The token's column class is translated by FromType; for example, a DecimalColumn
            // becomes RealNumber. The new settings are stored on Settings before the editor is
            // built on them.
            var importMappingSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings.ImportMappingSettings(Token.ColumnName, FromType(dataType));
            importMappingSettings.DataFormat = dataFormat;
            Settings.ImportMappingSettings = importMappingSettings;
            _SubEditor = new ImportSettingEditors.ImportSettingsEditor(importMappingSettings, usedCultInf);
            // Replaces whatever editor the content presenter showed before.
            cpSettingsEditor.Content = _SubEditor;
        }

        private void AddImportMappingSettingsEditor(ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings.ImportMappingSettings importMappingSettings, System.Globalization.CultureInfo? usedCultInf)
        {
            // Unlike the new-settings path, nothing is assigned to Settings here; the editor is
            // built on the import settings already held there.
            _SubEditor = new ImportSettingEditors.ImportSettingsEditor(importMappingSettings, usedCultInf);
            cpSettingsEditor.Content = _SubEditor;
        }

        /// <summary>
        /// The token's type is its column class, as for the other settings. Only the long, decimal,
        /// date, bool and Guid columns map to their own kind. Every other column, such as a time
        /// column, becomes Text (the import data types are those of Database.DatabaseDataModel).
        /// </summary>
        private Database.DatabaseDataModel.DataType FromType(Type t)
        {
            // Types are compared for exact equality, so a class derived from one of these column
            // classes falls through to Text.
            if (t == typeof(ApplicationLogic.DatabaseWrapper.Columns.LongColumn))
                return Database.DatabaseDataModel.DataType.WholeNumber;
            else if (t == typeof(ApplicationLogic.DatabaseWrapper.Columns.DecimalColumn))
                return Database.DatabaseDataModel.DataType.RealNumber;
            else if (t == typeof(ApplicationLogic.DatabaseWrapper.Columns.DateColumn))
                return Database.DatabaseDataModel.DataType.Date;
            else if (t == typeof(ApplicationLogic.DatabaseWrapper.Columns.BoolColumn))
                return Database.DatabaseDataModel.DataType.Bool;
            else if (t == typeof(ApplicationLogic.DatabaseWrapper.Columns.GuidColumn))
                return Database.DatabaseDataModel.DataType.Guid;
            return Database.DatabaseDataModel.DataType.Text;
        }

        //
        // Aggregates
        //
        private void AddNewAggregateSettings(Type type)
        {
            // Each branch creates empty aggregate settings for the column class, stores them on
            // Settings and shows an editor for them. Long and decimal share the number editor, and
            // time and date share the date editor.
            if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.LongColumn))
            {
                var aggregateSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.LongAggregateSettings();
                Settings.AggregateSettings = aggregateSettings;
                _SubEditor = new AggregateSettingsEditors.NumberAggregateSettingsEditor(aggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.DecimalColumn))
            {
                var aggregateSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.DecimalAggregateSettings();
                Settings.AggregateSettings = aggregateSettings;
                _SubEditor = new AggregateSettingsEditors.NumberAggregateSettingsEditor(aggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.TextColumn))
            {
                var aggregateSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.TextAggregateSettings();
                Settings.AggregateSettings = aggregateSettings;
                _SubEditor = new AggregateSettingsEditors.TextAggregateSettingsEditor(aggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.TimeColumn))
            {
                var aggregateSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.TimeAggregateSettings();
                Settings.AggregateSettings = aggregateSettings;
                // Time aggregates reuse the date aggregate editor.
                _SubEditor = new AggregateSettingsEditors.DateAggregateSettingsEditor(aggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.DateColumn))
            {
                var aggregateSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.DateAggregateSettings();
                Settings.AggregateSettings = aggregateSettings;
                _SubEditor = new AggregateSettingsEditors.DateAggregateSettingsEditor(aggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.BoolColumn))
            {
                var aggregateSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.BoolAggregateSettings();
                Settings.AggregateSettings = aggregateSettings;
                _SubEditor = new AggregateSettingsEditors.BoolAggregateSettingsEditor(aggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.GuidColumn))
            {
                var aggregateSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.GuidAggregateSettings();
                Settings.AggregateSettings = aggregateSettings;
                _SubEditor = new AggregateSettingsEditors.GuidAggregateSettingsEditor(aggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else
            {
                // Any other column class throws. Since SetupControl runs from the constructors and
                // AddToken, the exception leaves those callers.
                throw new NotImplementedException($"No editor for type {type} is implemented");
            }
        }

        private void AddAggregateSettingsEditor(ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.BaseAggregateSettings aggregateSettings)
        {
            // Same editor mapping as AddNewAggregateSettings, but chosen by the runtime type of
            // existing settings, and nothing is assigned to Settings.
            if (aggregateSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.LongAggregateSettings longAggregateSettings)
            {
                _SubEditor = new AggregateSettingsEditors.NumberAggregateSettingsEditor(longAggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (aggregateSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.DecimalAggregateSettings decimalAggregateSettings)
            {
                _SubEditor = new AggregateSettingsEditors.NumberAggregateSettingsEditor(decimalAggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (aggregateSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.TextAggregateSettings textAggregateSettings)
            {
                _SubEditor = new AggregateSettingsEditors.TextAggregateSettingsEditor(textAggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (aggregateSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.TimeAggregateSettings timeAggregateSettings)
            {
                _SubEditor = new AggregateSettingsEditors.DateAggregateSettingsEditor(timeAggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (aggregateSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.DateAggregateSettings dateAggregateSettings)
            {
                _SubEditor = new AggregateSettingsEditors.DateAggregateSettingsEditor(dateAggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (aggregateSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.BoolAggregateSettings boolAggregateSettings)
            {
                _SubEditor = new AggregateSettingsEditors.BoolAggregateSettingsEditor(boolAggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (aggregateSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.GuidAggregateSettings guidAggregateSettings)
            {
                _SubEditor = new AggregateSettingsEditors.GuidAggregateSettingsEditor(guidAggregateSettings);
                cpSettingsEditor.Content = _SubEditor;
            }
            else
            {
                // Settings of any other aggregate type stop setup with this exception.
                throw new NotImplementedException($"No editor for type {aggregateSettings.GetType()} is implemented");
            }
        }
        //
        // Sort
        //
        private void AddNewSortSettingsEditor()
        {
            // Sort settings do not depend on the column type, so one editor serves every column.
            // The editor also receives this control.
            var sortSettings = new ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort.SortSettings();
            Settings.SortSettings = sortSettings;
            _SubEditor = new SortSettingsEditors.SortSettingsEditor(sortSettings, this);
            cpSettingsEditor.Content = _SubEditor;
        }
        private void AddSortSettingsEditor(ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort.SortSettings sortSettings)
        {
            _SubEditor = new SortSettingsEditors.SortSettingsEditor(sortSettings, this);
            cpSettingsEditor.Content = _SubEditor;
        }

        //
        // Filter
        //
        private void AddNewFilterSettingsEditor(Type type)
        {
            // Each branch creates empty filter settings for the column class, stores them on
            // Settings and shows the matching filter editor, which also receives this control.
            if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.LongColumn))
            {
                var fSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.LongFilterSettings();
                Settings.FilterSettings = fSettings;
                _SubEditor = new FilterSettingsEditors.LongFilterSettingsEditor(fSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.DecimalColumn))
            {
                var fSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.DecimalFilterSettings();
                Settings.FilterSettings = fSettings;
                _SubEditor = new FilterSettingsEditors.DecimalFilterSettingsEditor(fSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.TextColumn))
            {
                var fSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TextFilterSettings();
                Settings.FilterSettings = fSettings;
                _SubEditor = new FilterSettingsEditors.TextFilterSettingsEditor(fSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.TimeColumn))
            {
                var fSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TimeFilterSettings();
                Settings.FilterSettings = fSettings;
                _SubEditor = new FilterSettingsEditors.TimeFilterSettingsEditor(fSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.DateColumn))
            {
                var fSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.DateFilterSettings();
                Settings.FilterSettings = fSettings;
                _SubEditor = new FilterSettingsEditors.DateFilterSettingsEditor(fSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.BoolColumn))
            {
                var fSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.BoolFilterSettings();
                Settings.FilterSettings = fSettings;
                _SubEditor = new FilterSettingsEditors.BoolFilterSettingsEditor(fSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (type == typeof(ApplicationLogic.DatabaseWrapper.Columns.GuidColumn))
            {
                // A new filter on a Guid column uses text filter settings and the text filter
                // editor. Only settings that already are GuidFilterSettings get the Guid filter
                // editor.
                var fSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TextFilterSettings();
                Settings.FilterSettings = fSettings;
                _SubEditor = new FilterSettingsEditors.TextFilterSettingsEditor(fSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else
            {
                // Any other column class throws, which stops construction or AddToken.
                throw new NotImplementedException($"No editor for type {type} is implemented");
            }
        }

        private void AddFilterSettingsEditor(ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.BaseFilterSettings filterSettings)
        {
            // A Guid column filter created by AddNewFilterSettingsEditor is a TextFilterSettings,
            // so it matches the text branch here on later setups.
            if (filterSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.LongFilterSettings longFilterSettings)
            {
                _SubEditor = new FilterSettingsEditors.LongFilterSettingsEditor(longFilterSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (filterSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.DecimalFilterSettings decimalFilterSettings)
            {
                _SubEditor = new FilterSettingsEditors.DecimalFilterSettingsEditor(decimalFilterSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (filterSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TextFilterSettings textFilterSettings)
            {
                _SubEditor = new FilterSettingsEditors.TextFilterSettingsEditor(textFilterSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (filterSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TimeFilterSettings timeFilterSettings)
            {
                _SubEditor = new FilterSettingsEditors.TimeFilterSettingsEditor(timeFilterSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (filterSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.DateFilterSettings dateFilterSettings)
            {
                _SubEditor = new FilterSettingsEditors.DateFilterSettingsEditor(dateFilterSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (filterSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.BoolFilterSettings boolFilterSettings)
            {
                _SubEditor = new FilterSettingsEditors.BoolFilterSettingsEditor(boolFilterSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else if (filterSettings is ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.GuidFilterSettings guidFilterSettings)
            {
                _SubEditor = new FilterSettingsEditors.GuidFilterSettingsEditor(guidFilterSettings, this);
                cpSettingsEditor.Content = _SubEditor;
            }
            else
            {
                // Filter settings of any other type stop setup with this exception.
                throw new NotImplementedException($"No editor for type {filterSettings.GetType()} is implemented");
            }
        }  

        //
        // Aktualisieren der Settings bevor diese zruückgegeben werden
        //
        public void UpdateSettings()
        {
            // Invokes the sub-editor's public parameterless method named UpdateSettings by
            // reflection. When no sub-editor was created, nothing happens.
            if (_SubEditor != null)
                _SubEditor.GetType().GetMethod("UpdateSettings").Invoke(_SubEditor, null);
        }

        public void AddPreviewValue(object value)
        {
            // A null value gives null text and so an empty row.
            var txt = value?.ToString();

            var align = HorizontalAlignment.Left;
            // Values that parse as decimal under the current culture are right-aligned like
            // numbers in a table. For example, "42" goes right and "abc" stays left.
            if (decimal.TryParse(txt, out _))
                align = HorizontalAlignment.Right;

            // Only the bottom edge has a border, which draws a separator line under each preview
            // row.
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                // Sichtbare Unterlinie zwischen zwei Dataset-Zeilen 
                Padding = new Thickness(5, 2, 5, 2),
                // Schriftattribute angepasst an Tabellendarstellung
                BorderBrush = new SolidColorBrush(Color.FromRgb(220, 220, 220)) // typisch hellgrau 
            };

            // Text does not wrap, so long values stay on one line in the narrow column.
            var tb = new TextBlock
            {
                Text = txt,
                Foreground = new SolidColorBrush(Color.FromRgb(128, 128, 128)), // typisch dunkelgrau
                HorizontalAlignment = align,
                FontFamily = new FontFamily("Tahoma"),
                FontSize = 10,
                TextWrapping = TextWrapping.NoWrap
            };

            border.Child = tb;
            // Rows are appended in call order below any rows already present.
            spColPrev.Children.Add(border);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The parent dialog removes this editor. Any exception from that call is shown
                // through the main window instead of escaping the click handler.
                ParentDialog.RemoveEditor(this);
            }
            catch (Exception ee)
            {
                ParentDialog.MainWin.DisplayException(ee, null);
            }
        }
    }
}
