using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using Framework.GUI.Controls.DataObjectEditors;
using GUIToolbox.Handlers;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Selects the columns of a ColumnMappingDataObject and edits their filter, sort, aggregate or
    /// import settings. The columns of the referenced table are offered as tokens on the left; a
    /// double-click adds one to the last lane. Each lane is a CustomFlowLayoutControl of
    /// ColumnMappingEditors: within a lane the filters are ANDed, across lanes ORed. Editors are
    /// dragged between lanes (Ctrl copies), and one empty lane is always kept at the end as a drop
    /// target. OK writes the non-empty lanes back into DataObject.ColumnLanes.
    /// Mappings based on an import mapping have no table; their editors are shown without tokens.
    /// </summary>
    public partial class ColumnMappingEditorDialog : ThemedWindow
    {
        public MainWindow MainWin { get; private set; }

        public AppNodeHandler NodeHandler { get; private set; }

        public ColumnMappingParameterSignature ParameterSignature { get; private set; }

        public ColumnMappingDataObject DataObject { get; private set; }

        /// <summary>
        /// One collection of editors per lane, in lane order; the last one is kept empty.
        /// </summary>
        public ObservableCollection<ObservableCollection<ColumnMappingEditor>> ColumnLanes { get; } = new ObservableCollection<ObservableCollection<ColumnMappingEditor>>();

        private readonly Dictionary<string, Token> _Tokens = new Dictionary<string, Token>();

        public ColumnMappingEditorDialog(MainWindow mainWin, AppNodeHandler nodeHandler, ColumnMappingParameterSignature parameterSignature, ColumnMappingDataObject dataObject)
        {
            InitializeComponent();

            MainWin = mainWin;
            Owner = mainWin;
            NodeHandler = nodeHandler;
            ParameterSignature = parameterSignature;
            DataObject = dataObject;

            SetupControl();
        }

        private void SetupControl()
        {
            Title = Application.LanguageHandler.AllText.Dialogs.T_ColumnMappingEditorDialog;
            btnOk.Content = Application.LanguageHandler.AllText.Labels.T_OK;
            btnCancel.Content = Application.LanguageHandler.AllText.Labels.T_Cancel;

            BuildTokens();

            // Existing lanes get editors on copies of their settings, so Cancel leaves the data
            // object untouched.
            if (DataObject.ColumnLanes != null)
            {
                foreach (var lane in DataObject.ColumnLanes)
                {
                    var editors = new ObservableCollection<ColumnMappingEditor>();
                    foreach (var settings in lane)
                    {
                        editors.Add(CreateEditor(CopySettings(settings)));
                    }
                    if (editors.Count > 0)
                        AddLane(editors);
                }
            }

            AddLane(new ObservableCollection<ColumnMappingEditor>());
        }

        /// <summary>
        /// One token per column of the referenced table. Columns the parameter does not accept are
        /// shown disabled and cannot be added.
        /// </summary>
        private void BuildTokens()
        {
            var tableName = DataObject.TableName;
            if (tableName == null || DataObject.Project?.Database == null)
                return;

            var table = DataObject.Project.Database.GetTable(tableName);
            if (table == null)
                return;

            foreach (var column in table.GetAllColumns())
            {
                var name = column.GetName();
                var token = new Token(name)
                {
                    DisplayName = DataObject.GetColumnDisplayName(name),
                    DataType = column.GetType(),
                    DataFormat = null,
                    Color = Colors.Transparent,
                    Enabled = ParameterSignature.AcceptsValue(null, column.GetType()),
                    PreviewValues = ReadPreviewValues(column),
                    UsedCultureInfo = NodeHandler?.GetCultureInfoForRuntime(),
                };
                token.Tooltip = token.DisplayName;
                _Tokens[name] = token;

                var chip = new Border
                {
                    Background = token.ChipBackground,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(4, 1, 4, 1),
                    Margin = new Thickness(0, 1, 0, 1),
                    ToolTip = token.Tooltip,
                    Child = new TextBlock { Text = token.DisplayName, Foreground = token.TextColor },
                };
                lbTokens.Items.Add(new ListBoxItem { Content = chip, Tag = token, IsEnabled = token.Enabled });
            }
        }

        /// <summary>
        /// The first values of the column (at most five are shown); a column that cannot be read
        /// gives no preview.
        /// </summary>
        private static List<string> ReadPreviewValues(ApplicationLogic.DatabaseWrapper.Columns.BaseColumn column)
        {
            var values = new List<string>();
            try
            {
                column.StartReading();
                try
                {
                    int count = Math.Min(5, column.Count());
                    for (int i = 0; i < count; i++)
                        values.Add(column.GetValueAt(i)?.ToString());
                }
                finally
                {
                    column.FinishReading();
                }
            }
            catch (Exception)
            {
                // No preview for this column; the dialog stays usable.
            }
            return values;
        }

        private static ColumnMappingSettings CopySettings(ColumnMappingSettings settings)
        {
            // Clone carries filter and aggregate only; sort and import settings are copied here.
            var copy = settings.Clone();
            if (settings.HasSortSettings)
                copy.SortSettings = new ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort.SortSettings() { Mode = settings.SortSettings.Mode };
            copy.ImportMappingSettings = settings.ImportMappingSettings;
            return copy;
        }

        private ColumnMappingEditor CreateEditor(ColumnMappingSettings settings)
        {
            if (_Tokens.TryGetValue(settings.ColumnName ?? string.Empty, out var token))
                return new ColumnMappingEditor(token, settings, this);
            return new ColumnMappingEditor(settings, this);
        }

        /// <summary>
        /// Adds a lane (a flow panel over the given editors) at the end.
        /// </summary>
        public void AddLane(ObservableCollection<ColumnMappingEditor> lane)
        {
            ColumnLanes.Add(lane);

            var flow = new CustomFlowLayoutControl
            {
                ItemsSource = lane,
                MinHeight = 40,
                Orientation = Orientation.Horizontal,
            };
            spLanes.Children.Add(new Border
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 0, 4),
                Padding = new Thickness(2),
                Child = flow,
                Tag = lane,
            });
        }

        /// <summary>
        /// Removes the lane and its panel.
        /// </summary>
        public void RemoveLane(ObservableCollection<ColumnMappingEditor> lane)
        {
            ColumnLanes.Remove(lane);
            var border = spLanes.Children.OfType<Border>().FirstOrDefault(b => b.Tag == lane);
            if (border != null)
                spLanes.Children.Remove(border);
        }

        /// <summary>
        /// Removes the editor from its lane; a lane left empty goes, and one empty lane stays at the end.
        /// </summary>
        public void RemoveEditor(ColumnMappingEditor editor)
        {
            var lane = ColumnLanes.FirstOrDefault(l => l.Contains(editor));
            if (lane == null)
                return;

            lane.Remove(editor);
            if (lane.Count == 0 && ColumnLanes.Count > 1 && lane != ColumnLanes[^1])
                RemoveLane(lane);
            if (ColumnLanes.Count == 0 || ColumnLanes[^1].Count > 0)
                AddLane(new ObservableCollection<ColumnMappingEditor>());
        }

        private void lbTokens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if ((lbTokens.SelectedItem as ListBoxItem)?.Tag is Token token && token.Enabled)
                {
                    var editor = new ColumnMappingEditor(token, new ColumnMappingSettings(token.ColumnName), this);
                    ColumnLanes[^1].Add(editor);
                    AddLane(new ObservableCollection<ColumnMappingEditor>());
                }
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var lanes = new List<List<ColumnMappingSettings>>();
                foreach (var lane in ColumnLanes)
                {
                    if (lane.Count == 0)
                        continue;
                    var settingsLane = new List<ColumnMappingSettings>();
                    foreach (var editor in lane)
                    {
                        // Writes each sub editor's pending input into its settings first.
                        editor.UpdateSettings();
                        settingsLane.Add(editor.Settings);
                    }
                    lanes.Add(settingsLane);
                }

                DataObject.ColumnLanes = lanes;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MainWin.DisplayException(ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
