using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Results;
using ApplicationLogic.Tree;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Zeigt das Ergebnis eines Drilldown-Funktionsaufrufs eines Bausteins: eine Ergebnistabelle (die ersten
    /// Zeilen) oder den Wert eines anderen Ergebnisses.
    /// </summary>
    public class FunctionResultDialog : ThemedWindow
    {
        /// <summary>
        /// Rows of a result table that are shown.
        /// </summary>
        public const int MaxRows = 10000;

        public MainWindow ParentWindow { get; private set; }
        public AppNodeHandler NodeHandler { get; private set; }
        public FunctionCallResult Result { get; private set; }

        public FunctionResultDialog(MainWindow parent, AppNodeHandler nodeHandler, FunctionCallResult result)
        {
            var labels = Application.LanguageHandler.AllText.Labels;
            ParentWindow = parent;
            NodeHandler = nodeHandler;
            Result = result;
            DialogSetup.Place(this, parent);
            Width = 900;
            Height = 600;
            Title = Application.LanguageHandler.AllText.Dialogs.T_FunctionResultDialog + (nodeHandler == null ? string.Empty : " - " + nodeHandler.DisplayName);
            Icon = IconHandler.ImageSource("table");

            TextBlock header = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
            FrameworkElement body;
            if (result?.Result == null)
            {
                header.Text = labels.T_Function + ": " + result?.CalledFunctionName;
                body = new TextBlock();
            }
            else
            {
                string parameters = result.FunctionParameters == null ? string.Empty : string.Join(", ", result.FunctionParameters.Select(p => p?.ToString() ?? "null"));
                header.Text = result.Result.DisplayName + "  |  " + labels.T_Function + ": " + result.CalledFunctionName + "(" + parameters + ")";
                body = result.Result is TableReferenceResult tableResult ? BuildTable(tableResult, header) : BuildText(result.Result);
            }

            SimpleButton btnClose = new SimpleButton { Content = labels.T_Close, MinWidth = 90, IsCancel = true, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            btnClose.Click += (s, e) => Close();

            DialogSetup.Layout(this, header, btnClose, body);
        }

        /// <summary>
        /// The first rows of the result table, one grid column per table column (the rows come as
        /// column-name dictionaries from the database preview).
        /// </summary>
        private FrameworkElement BuildTable(TableReferenceResult tableResult, TextBlock header)
        {
            DataGrid grid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false, SelectionUnit = DataGridSelectionUnit.CellOrRowHeader };
            var table = tableResult.Project.Database.GetTable(tableResult.TableName);
            int rowCount = table.GetRowCount();
            foreach (string columnName in table.GetColumnNames())
            {
                string caption = tableResult.Layout?.GetColumnLayout(columnName)?.ColumnDisplayName;
                grid.Columns.Add(new DataGridTextColumn
                {
                    Header = string.IsNullOrWhiteSpace(caption) ? columnName : caption,
                    Binding = new Binding("[" + columnName + "]"),
                });
            }
            List<object> rows = table.Preview(Math.Min(rowCount, MaxRows));
            grid.ItemsSource = rows;
            header.Text += "  |  " + string.Format(Application.LanguageHandler.AllText.Labels.T_LogRowCount, rowCount.ToString("N0"));
            return grid;
        }

        private static FrameworkElement BuildText(BaseResult result)
        {
            return new TextBox
            {
                Text = result.DataObject?.GetValueDisplayString() ?? string.Empty,
                IsReadOnly = true,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
        }
    }
}
