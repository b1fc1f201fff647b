/*
 * Dialog that edits the layout of a TableReferenceResult. The constructor copies the layout's
 * display name and three flags into a text box and three check boxes. The OK handler writes them
 * back and marks the result for a layout refresh. Nothing touches the layout before OK, so Cancel
 * or closing the window leaves it unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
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
    /// Bearbeitet das Tabellen-Layout eines Tabellenergebnisses: Anzeigename der Tabelle sowie Weitergabe und
    /// Übernahme des Layouts (die Spalten bearbeitet die Ergebnisansicht). Die Änderungen gelten erst mit OK.
    /// </summary>
    public class TableLayoutEditorDialog : ThemedWindow
    {
        public MainWindow ParentWindow { get; private set; }
        public TableReferenceResult Result { get; private set; }
        public AppNodeHandler NodeHandler { get; private set; }

        private readonly TextBox tbTableDisplayName = new TextBox { Margin = new Thickness(0, 2, 0, 8) };
        private readonly CheckBox chkInherit = new CheckBox { Margin = new Thickness(0, 0, 0, 4) };
        private readonly CheckBox chkPullParent = new CheckBox { Margin = new Thickness(0, 0, 0, 4) };
        /// <summary>
        /// The left margin of 20 indents this box under chkPullParent, since it only applies when
        /// that option is on.
        /// </summary>
        private readonly CheckBox chkReplaceLocal = new CheckBox { Margin = new Thickness(20, 0, 0, 8) };

        public TableLayoutEditorDialog(TableReferenceResult result, AppNodeHandler nodeHandler, MainWindow parent)
        {
            var labels = Application.LanguageHandler.AllText.Labels;
            Result = result;
            NodeHandler = nodeHandler;
            ParentWindow = parent;
            DialogSetup.Place(this, parent);
            Width = 450;
            SizeToContent = SizeToContent.Height;
            // The title appends the result's display name to the localized dialog title, separated
            // by " - ".
            Title = Application.LanguageHandler.AllText.Dialogs.T_TableLayoutEditorDialog + " - " + result.DisplayName;
            Icon = IconHandler.ImageSource("table-paint");

            TableLayoutDataObject layout = result.Layout;
            // A null display name shows as an empty box. The OK handler turns an empty box back
            // into null.
            tbTableDisplayName.Text = layout.TableDisplayName ?? string.Empty;
            chkInherit.Content = labels.T_InheritTableLayoutChild;
            chkInherit.IsChecked = layout.InheritTableLayout;
            chkPullParent.Content = labels.T_PullParentTableLayout;
            chkPullParent.IsChecked = layout.PullParentTableLayout;
            chkReplaceLocal.Content = labels.T_PullParentTableLayoutReplaceLocal;
            chkReplaceLocal.IsChecked = layout.PullParentTableLayoutReplaceLocal;
            // The initial enabled state follows the stored pull flag. The two handlers below then
            // keep it in step with chkPullParent. A disabled box keeps its checked value, and OK
            // still writes that value.
            chkReplaceLocal.IsEnabled = layout.PullParentTableLayout;
            chkPullParent.Checked += (s, e) => chkReplaceLocal.IsEnabled = true;
            chkPullParent.Unchecked += (s, e) => chkReplaceLocal.IsEnabled = false;

            // Only the OK handler is wired here. The cancel button from DialogSetup is discarded,
            // so cancelling just closes without writing.
            StackPanel buttons = DialogSetup.OkCancelButtons(btnOK_Click, out _);

            StackPanel top = new StackPanel();
            top.Children.Add(new TextBlock { Text = labels.T_TableDisplayName + ":" });
            top.Children.Add(tbTableDisplayName);
            top.Children.Add(chkInherit);
            top.Children.Add(chkPullParent);
            top.Children.Add(chkReplaceLocal);

            DialogSetup.Layout(this, null, buttons, top);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TableLayoutDataObject layout = Result.Layout;
                // Blank or whitespace-only text is stored as null, and anything else is trimmed.
                // For example, "  Sales " becomes "Sales".
                layout.TableDisplayName = string.IsNullOrWhiteSpace(tbTableDisplayName.Text) ? null : tbTableDisplayName.Text.Trim();
                // GetValueOrDefault maps an indeterminate (null) check state to false.
                layout.InheritTableLayout = chkInherit.IsChecked.GetValueOrDefault();
                layout.PullParentTableLayout = chkPullParent.IsChecked.GetValueOrDefault();
                layout.PullParentTableLayoutReplaceLocal = chkReplaceLocal.IsChecked.GetValueOrDefault();
                // The refresh flag is set on every OK, even when no value actually changed.
                Result.LayoutRefreshRequired = true;
                // Setting DialogResult closes the dialog only after all fields have been written.
                // If an assignment throws, the fields written before it keep their new values, and
                // the dialog stays open showing the error.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ParentWindow?.DisplayException(ex, this);
            }
        }
    }
}
