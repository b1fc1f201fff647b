using System;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Wählt eine Referenz auf einen Parameter oder ein Ergebnis eines anderen Bausteins im Projekt: der Baum zeigt die
    /// Bausteine des Projekts mit ihren Parametern und Ergebnissen, deren Datentyp dem gesuchten entspricht.
    /// Reference hält die Auswahl.
    /// </summary>
    public class ReferenceTreeDialog : ThemedWindow
    {
        public MainWindow ParentWindow { get; private set; }

        /// <summary>
        /// The node the reference is for; its own parameters are not offered.
        /// </summary>
        public BaseNodeHandler NodeHandler { get; private set; }

        public Type DataObjectType { get; private set; }

        public ItemReference Reference { get; private set; }

        private readonly System.Windows.Controls.TreeView tvReferences = new System.Windows.Controls.TreeView();
        private readonly SimpleButton btnOK;

        /// <param name="dataObjectType">Data object type the referenced parameter must hold (e.g. NumberDataObject).</param>
        /// <param name="current">The reference set so far; it is selected when found.</param>
        public ReferenceTreeDialog(MainWindow parent, BaseNodeHandler nodeHandler, Type dataObjectType, ItemReference current)
        {
            var labels = Application.LanguageHandler.AllText.Labels;
            ParentWindow = parent;
            NodeHandler = nodeHandler;
            DataObjectType = dataObjectType;
            DialogSetup.Place(this, parent);
            Width = 480;
            Height = 560;
            Title = Application.LanguageHandler.AllText.Dialogs.T_ReferenceTreeDialog;
            Icon = IconHandler.ImageSource("link");

            StackPanel buttons = DialogSetup.OkCancelButtons(btnOK_Click, out btnOK);
            btnOK.IsEnabled = false;
            tvReferences.SelectedItemChanged += (s, e) => btnOK.IsEnabled = (tvReferences.SelectedItem as TreeViewItem)?.Tag is ItemReference;
            tvReferences.MouseDoubleClick += (s, e) => { if (btnOK.IsEnabled) btnOK_Click(btnOK, new RoutedEventArgs()); };

            DockPanel panel = new DockPanel { Margin = new Thickness(10) };
            TextBlock header = new TextBlock { Text = labels.T_SelectReference, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 6) };
            DockPanel.SetDock(header, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(header);
            panel.Children.Add(buttons);
            panel.Children.Add(tvReferences);
            Content = panel;

            BaseNodeHandler root = parent?.ProjectController?.Project?.RootNode ?? FindRoot(nodeHandler);
            if (root != null)
            {
                foreach (BaseNodeHandler child in root.Children)
                {
                    TreeViewItem item = BuildItem(child, current);
                    if (item != null) tvReferences.Items.Add(item);
                }
            }
        }

        private static BaseNodeHandler FindRoot(BaseNodeHandler node)
        {
            while (node?.ParentHandler != null) node = node.ParentHandler;
            return node;
        }

        /// <summary>
        /// One tree item per node that has matching parameters or children with them; null otherwise.
        /// </summary>
        private TreeViewItem BuildItem(BaseNodeHandler node, ItemReference current)
        {
            TreeViewItem item = new TreeViewItem { Header = node.DisplayName, Tag = node, IsExpanded = node.Expanded };
            if (node is AppNodeHandler appNode && !ReferenceEquals(appNode, NodeHandler) && appNode.App != null)
            {
                foreach (BaseParameterSignature parameter in appNode.App.ParameterSignatures)
                {
                    if (DataObjectType != null && !DataObjectType.IsAssignableFrom(parameter.DataObjectType)) continue;
                    ParameterReference reference = new ParameterReference(appNode.LocalID, parameter.Name);
                    TreeViewItem paramItem = new TreeViewItem { Header = string.IsNullOrWhiteSpace(parameter.Text) ? parameter.Name : parameter.Text, Tag = reference };
                    if (current != null && current == reference)
                    {
                        paramItem.IsSelected = true;
                        item.IsExpanded = true;
                    }
                    item.Items.Add(paramItem);
                }
                // Results of the app (e.g. its tables) whose data object is of the type sought.
                foreach (var result in appNode.App.Results)
                {
                    if (result?.DataObject == null || (DataObjectType != null && !DataObjectType.IsInstanceOfType(result.DataObject))) continue;
                    PropertyReference reference = new PropertyReference(appNode.LocalID, result.Name);
                    TreeViewItem resultItem = new TreeViewItem { Header = result.DisplayName, Tag = reference };
                    if (current != null && current == reference)
                    {
                        resultItem.IsSelected = true;
                        item.IsExpanded = true;
                    }
                    item.Items.Add(resultItem);
                }
            }
            foreach (BaseNodeHandler child in node.Children)
            {
                TreeViewItem childItem = BuildItem(child, current);
                if (childItem != null)
                {
                    if (childItem.IsExpanded) item.IsExpanded = true;
                    item.Items.Add(childItem);
                }
            }
            return item.Items.Count > 0 ? item : null;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((tvReferences.SelectedItem as TreeViewItem)?.Tag is ItemReference reference)
                {
                    Reference = reference;
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                ParentWindow?.DisplayException(ex, this);
            }
        }
    }
}
