using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ApplicationLogic;
using ApplicationLogic.Tree;
using auditAnalyzer;
using DevExpress.Xpf.Grid;
using NordaRa;

namespace Framework.GUI
{
    /// <summary>
    /// Interaction logic for TreeView.xaml: construction, the shown project, selection, context
    /// menus and the refresh helpers the jobs share.
    /// </summary>
    public partial class TreeView : UserControl
    {
        public MainWindow ParentWindow { get; private set; }

        /// <summary>
        /// The project shown in the tree (the project controller's).
        /// </summary>
        public Project Project
        {
            get { return ParentWindow?.ProjectController?.Project; }
        }

        public RootNodeHandler RootNode
        {
            get { return Project?.RootNode; }
        }

        /// <summary>
        /// The tutorial video links of the apps (the main window's refresh fills them).
        /// </summary>
        public VideoTutorialHandler VideoTutorialHandler { get; } = new VideoTutorialHandler();

        public TreeView(MainWindow parentWindow)
        {
            InitializeComponent();
            ParentWindow = parentWindow;
        }

        /// <summary>
        /// Shows the tree of the current project (nothing without one); the rows open as the nodes
        /// were saved (their Expanded state, see ExpandStateFieldName in the XAML).
        /// </summary>
        public void ShowProjectTree()
        {
            var root = RootNode;
            treeListControl.ItemsSource = root == null ? null : new ObservableCollection<BaseNodeHandler> { root };
            if (root != null)
            {
                SelectItem(root);
            }
        }

        /// <summary>
        /// Runs a menu job: wait cursor over the owner while it runs, any exception is shown.
        /// </summary>
        private void DoJob(Action job, FrameworkElement owner)
        {
            Cursor oldCursor = owner?.Cursor;
            try
            {
                Logging.TraceEnterMethods();
                if (owner != null)
                {
                    owner.Cursor = Cursors.Wait;
                }
                job();
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
            finally
            {
                if (owner != null)
                {
                    owner.Cursor = oldCursor;
                }
            }
        }

        /// <summary>
        /// The focused row is the selected node of the project controller (which updates the other views).
        /// </summary>
        private void treeListControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (ParentWindow?.ProjectController == null)
                {
                    return;
                }
                var selected = e.NewItem as ExecutableNodeHandler;
                if (!ReferenceEquals(ParentWindow.ProjectController.SelectedNodeHandler, selected))
                {
                    ParentWindow.ProjectController.SelectedNodeHandler = selected;
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Shows the context menu of the node kind of the focused row; the menu's data context is the
        /// node, so the menu handlers find their row through it.
        /// </summary>
        private void treeListControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var node = treeListControl.CurrentItem as BaseNodeHandler;
            string key = node switch
            {
                AppNodeHandler => "MenApp",
                GroupNodeHandler => "MenGrp",
                RootNodeHandler => "MenRoot",
                _ => null
            };
            if (key == null || TryFindResource(key) is not System.Windows.Controls.ContextMenu menu)
            {
                e.Handled = true;
                return;
            }
            menu.DataContext = node;
            if (node is AppNodeHandler app)
            {
                SetAppMenuState(menu, app);
            }
            treeListControl.ContextMenu = menu;
        }

        /// <summary>
        /// Enables the app menu items whose job the current mode and licences allow.
        /// </summary>
        private void SetAppMenuState(System.Windows.Controls.ContextMenu menu, AppNodeHandler app)
        {
            var application = ParentWindow.Application;
            bool developer = application != null && application.IsInDeveloperMode;
            bool editRights = application != null && application.HasEditRights(app.App);
            bool takeOverRights = developer && application.TemplateLicenses != null
                && application.TemplateLicenses.HasTakeOverRights(app.App, application.ApplicationLicense.IsCurrentUserDeveloper);

            SetItemEnabled(menu, "MI_ToggleReleaseCandidateFlag", developer && editRights);
            SetItemEnabled(menu, "MI_ResignOdx", developer && editRights && application.IsDeveloperWithKey());
            SetItemEnabled(menu, "MI_TakeOverApp", takeOverRights);
            SetItemEnabled(menu, "MI_TakeOverAllApps", developer && application.IsDeveloperWithKey());
            SetItemEnabled(menu, "MI_UndoAppTakeOver", Project != null && app.LocalID != null && Project.AppTakeOverUndo.ContainsKey(app.LocalID));
            SetItemEnabled(menu, "MI_LocalizeApp", editRights);
            SetItemEnabled(menu, "MI_ImportLocalizationDictionary", editRights);
            SetItemEnabled(menu, "MI_ResetLocalization", editRights);
            SetItemEnabled(menu, "MenApp_NewIcon", editRights);
            SetItemEnabled(menu, "MenApp_RemoveIcon", editRights);
            SetItemEnabled(menu, "MenApp_SaveAnalysis", editRights);
            bool reviewable = ParentWindow.ProjectController.IsReviewableCustomApp(app);
            SetItemEnabled(menu, "MI_SetAppAsReviewed", reviewable);
            SetItemEnabled(menu, "MI_SetAppAsNotReviewed", reviewable);
        }

        private static void SetItemEnabled(ItemsControl menu, string name, bool enabled)
        {
            foreach (var item in menu.Items.OfType<MenuItem>())
            {
                if (item.Name == name)
                {
                    item.IsEnabled = enabled;
                    return;
                }
                SetItemEnabled(item, name, enabled);
            }
        }

        /// <summary>
        /// Shows the changed disk sizes of all nodes (after runs, freezes, deletes).
        /// </summary>
        public void UpdateFileSizes()
        {
            OnUiThread(() => ForAllNodes(RootNode, node => node.UpdateProperty("SizeOnHardDrive")));
        }

        /// <summary>
        /// Shows the table-layout indicators of all nodes again.
        /// </summary>
        public void UpdateLayoutIndicators()
        {
            OnUiThread(() => ForAllNodes(RootNode, node => node.UpdateProperty("LayoutIndicatorKeyAndSize")));
        }

        /// <summary>
        /// Shows the table-layout indicator of one node again; with includeChildren also of its branch
        /// (the layout is inherited downwards).
        /// </summary>
        public void UpdateLayoutIndicators(BaseNodeHandler node, bool includeChildren)
        {
            if (node == null)
            {
                return;
            }
            OnUiThread(() =>
            {
                if (includeChildren)
                {
                    ForAllNodes(node, n => n.UpdateProperty("LayoutIndicatorKeyAndSize"));
                }
                else
                {
                    node.UpdateProperty("LayoutIndicatorKeyAndSize");
                }
            });
        }

        /// <summary>
        /// Shows the reference badges (links to the apps whose results a node uses) of a node again.
        /// </summary>
        public void UpdateLinkIcons(AppNodeHandler node)
        {
            if (node == null)
            {
                return;
            }
            OnUiThread(() =>
            {
                node.UpdateProperty("ReferenceBadgeList");
                node.UpdateProperty("StatusImageKeyAndSize");
                node.UpdateProperty("ResultStatusImageKeyAndSize");
            });
        }

        /// <summary>
        /// Tells the views that every shown value of every node may have changed.
        /// </summary>
        public void UpdateAllNodesAllProperties()
        {
            OnUiThread(() =>
            {
                ForAllNodes(RootNode, node => node.UpdateAll());
                updateFocusedRow();
            });
        }

        /// <summary>
        /// Redraws the focused row.
        /// </summary>
        private void updateFocusedRow()
        {
            if (treeListControl.CurrentItem == null)
            {
                return;
            }
            int row = treeListControl.FindRow(treeListControl.CurrentItem);
            treeListControl.RefreshRow(row);
        }

        private static void ForAllNodes(BaseNodeHandler node, Action<BaseNodeHandler> action)
        {
            if (node == null)
            {
                return;
            }
            action(node);
            foreach (BaseNodeHandler child in node.Children.ToList())
            {
                ForAllNodes(child, action);
            }
        }

        private void OnUiThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, action);
            }
        }

        /// <summary>
        /// All app nodes of a branch, depth first (the start node included).
        /// </summary>
        private static List<AppNodeHandler> GetBranchAppNodes(BaseNodeHandler node)
        {
            var result = new List<AppNodeHandler>();
            ForAllNodes(node, n =>
            {
                if (n is AppNodeHandler app)
                {
                    result.Add(app);
                }
            });
            return result;
        }
    }
}
