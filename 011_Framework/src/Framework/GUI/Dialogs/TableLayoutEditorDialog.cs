using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Bearbeitet das Tabellen-Layout eines Tabellenergebnisses: Anzeigename der Tabelle, Weitergabe und Übernahme
    /// des Layouts sowie Anzeigename, Ausblenden, Format und Breite je Spalte. Die Änderungen gelten erst mit OK.
    /// </summary>
    public class TableLayoutEditorDialog : ThemedWindow
    {
        /// <summary>
        /// One editable row per table column.
        /// </summary>
        public class ColumnLayoutRow
        {
            public string ColumnName { get; set; }
            public string ColumnDisplayName { get; set; }
            public bool Hidden { get; set; }
            public string DataFormat { get; set; }
            /// <summary>
            /// Width in pixels; empty: the grid's own width.
            /// </summary>
            public string Width { get; set; }
        }

        public MainWindow ParentWindow { get; private set; }
        public TableReferenceResult Result { get; private set; }
        public AppNodeHandler NodeHandler { get; private set; }

        private readonly TextBox tbTableDisplayName = new TextBox { Margin = new Thickness(0, 2, 0, 8) };
        private readonly CheckBox chkInherit = new CheckBox { Margin = new Thickness(0, 0, 0, 4) };
        private readonly CheckBox chkPullParent = new CheckBox { Margin = new Thickness(0, 0, 0, 4) };
        private readonly CheckBox chkReplaceLocal = new CheckBox { Margin = new Thickness(20, 0, 0, 8) };
        private readonly DataGrid dgColumns = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false };
        private readonly ObservableCollection<ColumnLayoutRow> _rows = new ObservableCollection<ColumnLayoutRow>();

        public TableLayoutEditorDialog(TableReferenceResult result, AppNodeHandler nodeHandler, MainWindow parent)
        {
            var labels = Application.LanguageHandler.AllText.Labels;
            Result = result;
            NodeHandler = nodeHandler;
            ParentWindow = parent;
            DialogSetup.Place(this, parent);
            Width = 800;
            Height = 600;
            Title = Application.LanguageHandler.AllText.Dialogs.T_TableLayoutEditorDialog + " - " + result.DisplayName;
            Icon = IconHandler.ImageSource("table-paint");

            TableLayoutDataObject layout = result.Layout;
            tbTableDisplayName.Text = layout.TableDisplayName ?? string.Empty;
            chkInherit.Content = labels.T_InheritTableLayoutChild;
            chkInherit.IsChecked = layout.InheritTableLayout;
            chkPullParent.Content = labels.T_PullParentTableLayout;
            chkPullParent.IsChecked = layout.PullParentTableLayout;
            chkReplaceLocal.Content = labels.T_PullParentTableLayoutReplaceLocal;
            chkReplaceLocal.IsChecked = layout.PullParentTableLayoutReplaceLocal;
            chkReplaceLocal.IsEnabled = layout.PullParentTableLayout;
            chkPullParent.Checked += (s, e) => chkReplaceLocal.IsEnabled = true;
            chkPullParent.Unchecked += (s, e) => chkReplaceLocal.IsEnabled = false;

            foreach (string columnName in GetColumnNames(result))
            {
                ColumnLayoutDataObject colLayout = layout.GetColumnLayout(columnName);
                double width = layout.GetColumnWidth(columnName);
                _rows.Add(new ColumnLayoutRow
                {
                    ColumnName = columnName,
                    ColumnDisplayName = colLayout?.ColumnDisplayName,
                    Hidden = colLayout?.Hidden ?? false,
                    DataFormat = colLayout?.DataFormat,
                    Width = double.IsNaN(width) ? string.Empty : width.ToString(CultureInfo.CurrentCulture),
                });
            }
            dgColumns.Columns.Add(new DataGridTextColumn { Header = labels.T_ColumnName, Binding = new Binding(nameof(ColumnLayoutRow.ColumnName)), IsReadOnly = true, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            dgColumns.Columns.Add(new DataGridTextColumn { Header = labels.T_DisplayName, Binding = new Binding(nameof(ColumnLayoutRow.ColumnDisplayName)), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            dgColumns.Columns.Add(new DataGridCheckBoxColumn { Header = labels.T_TableLayoutEditorHidden, Binding = new Binding(nameof(ColumnLayoutRow.Hidden)) });
            dgColumns.Columns.Add(new DataGridTextColumn { Header = labels.T_TableLayoutEditorFormat, Binding = new Binding(nameof(ColumnLayoutRow.DataFormat)), Width = 120 });
            dgColumns.Columns.Add(new DataGridTextColumn { Header = labels.T_TableLayoutEditorWidth, Binding = new Binding(nameof(ColumnLayoutRow.Width)), Width = 80 });
            dgColumns.ItemsSource = _rows;

            StackPanel buttons = DialogSetup.OkCancelButtons(btnOK_Click, out _);

            StackPanel top = new StackPanel();
            top.Children.Add(new TextBlock { Text = labels.T_TableDisplayName + ":" });
            top.Children.Add(tbTableDisplayName);
            top.Children.Add(chkInherit);
            top.Children.Add(chkPullParent);
            top.Children.Add(chkReplaceLocal);

            DockPanel panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(top);
            panel.Children.Add(buttons);
            panel.Children.Add(dgColumns);
            Content = panel;

            DynamicSettings.RestoreDialogSettings(this);
            Closing += (s, e) => DynamicSettings.SetDialogSettings(this);
        }

        /// <summary>
        /// The columns of the result table; when the table cannot be read, those the layout knows.
        /// </summary>
        private static List<string> GetColumnNames(TableReferenceResult result)
        {
            try
            {
                return result.Project.Database.GetTable(result.TableName).GetColumnNames();
            }
            catch (Exception)
            {
                return result.Layout.ColumnLayouts.Select(c => c.ColumnName).Union(result.Layout.ColumnWidths.Keys).Distinct().ToList();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dgColumns.CommitEdit(DataGridEditingUnit.Row, true);
                TableLayoutDataObject layout = Result.Layout;
                layout.TableDisplayName = string.IsNullOrWhiteSpace(tbTableDisplayName.Text) ? null : tbTableDisplayName.Text.Trim();
                layout.InheritTableLayout = chkInherit.IsChecked.GetValueOrDefault();
                layout.PullParentTableLayout = chkPullParent.IsChecked.GetValueOrDefault();
                layout.PullParentTableLayoutReplaceLocal = chkReplaceLocal.IsChecked.GetValueOrDefault();

                foreach (ColumnLayoutRow row in _rows)
                {
                    string displayName = string.IsNullOrWhiteSpace(row.ColumnDisplayName) ? null : row.ColumnDisplayName.Trim();
                    string format = string.IsNullOrWhiteSpace(row.DataFormat) ? null : row.DataFormat.Trim();
                    ColumnLayoutDataObject colLayout = layout.GetColumnLayout(row.ColumnName);
                    // A column without any setting gets no layout entry of its own.
                    if (colLayout == null && (displayName != null || row.Hidden || format != null))
                    {
                        colLayout = ColumnLayoutDataObject.CreateEmptyLayout(row.ColumnName);
                        layout.ColumnLayouts.Add(colLayout);
                    }
                    if (colLayout != null)
                    {
                        colLayout.ColumnDisplayName = displayName;
                        colLayout.Hidden = row.Hidden;
                        colLayout.DataFormat = format;
                    }

                    if (double.TryParse(row.Width, NumberStyles.Float, CultureInfo.CurrentCulture, out double width) && width > 0)
                        layout.ColumnWidths[row.ColumnName] = width;
                    else
                        layout.ColumnWidths.Remove(row.ColumnName);
                }
                Result.LayoutRefreshRequired = true;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ParentWindow?.DisplayException(ex, this);
            }
        }
    }
}
