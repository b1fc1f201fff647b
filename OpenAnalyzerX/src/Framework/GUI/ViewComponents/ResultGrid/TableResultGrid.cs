using System;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;
using auditAnalyzer;
using auditAnalyzer.Views;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using GUIToolbox.Handlers;
using NordaRa;

namespace Framework.GUI.ViewComponents
{
    /// <summary>
    /// Content of a table result tab: above the result grid, a button that goes back from the
    /// table's own layout to the layout inherited from its parent (standard layout).
    /// </summary>
    public class TableResultGrid : Grid
    {
        private readonly GridControl _gridControl;
        private readonly TableReferenceResult _tableResult;
        private readonly MainWindow _parentWindow;
        private readonly ResultView _resultView;
        private readonly bool _isTempResult;
        private readonly SimpleButton _btnRestoreLayout;

        public TableResultGrid(GridControl gridControl, TableReferenceResult tableResult, Project project, MainWindow parentWindow, ResultView resultView, bool isTempResult)
        {
            _gridControl = gridControl;
            _tableResult = tableResult;
            _parentWindow = parentWindow;
            _resultView = resultView;
            _isTempResult = isTempResult;

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });

            _btnRestoreLayout = new SimpleButton
            {
                Content = ApplicationLogic.Application.LanguageHandler.AllText.Properties.DisplayName.T_DefaultLayout,
                Glyph = IconHandler.ImageSource("table-paint", IconHandler.ImageSizes.Smaller16),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(2),
                Visibility = Visibility.Collapsed
            };
            _btnRestoreLayout.Click += BtnRestoreLayout_Click;
            SetRow(_btnRestoreLayout, 0);
            Children.Add(_btnRestoreLayout);

            SetRow(_gridControl, 1);
            Children.Add(_gridControl);

            ToggleLayoutButtonVisibility();
        }

        /// <summary>
        /// The grid control shown in this tab.
        /// </summary>
        public object GetTableGridControlContent()
        {
            return _gridControl;
        }

        /// <summary>
        /// Marks the result so that its next build pulls the table layout from its parent again;
        /// when the parent reference changed, the remembered source of the inherited layout is dropped.
        /// </summary>
        public void Do_RestoreLayout(BaseResult result, AppNodeHandler nodeHandler, bool flagLayoutParentRefChanged)
        {
            if (result is TableReferenceResult tableResult)
            {
                if (flagLayoutParentRefChanged && tableResult.Layout != null)
                {
                    tableResult.Layout.LastLayoutInheritanceFromTableRef = null;
                }
                tableResult.LayoutRefreshRequired = true;
                nodeHandler?.UpdateProperty("LayoutIndicatorKeyAndSize");
            }
        }

        /// <summary>
        /// The button shows while the table keeps its own layout instead of pulling its parent's
        /// (a layout edit stops the pull, see TableReferenceResult.CheckLayoutChanged); never for
        /// temporary results.
        /// </summary>
        public void ToggleLayoutButtonVisibility()
        {
            TableLayoutDataObject layout = _tableResult?.Layout;
            bool hasOwnLayout = layout != null && !layout.PullParentTableLayout
                && (layout.HasColumnLayout || (layout.ColumnOrder?.Count ?? 0) > 0 || (layout.ColumnWidths?.Count ?? 0) > 0);
            _btnRestoreLayout.Visibility = !_isTempResult && hasOwnLayout ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void BtnRestoreLayout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                if (_gridControl.Tag is Tuple<BaseResult, AppNodeHandler> tuple && _tableResult.Layout != null)
                {
                    // Pulling is switched on again; UpdateResultAsync then restores the layout
                    // (Do_RestoreLayout) and the rebuild pulls the parent's layout.
                    _tableResult.Layout.PullParentTableLayout = true;
                    await _resultView.UpdateResultAsync(_resultView.resultGroup.SelectedTabIndex, _tableResult, tuple.Item2, true, false);
                }
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                _parentWindow.DisplayException(ex);
            }
        }
    }
}
