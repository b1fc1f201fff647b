/*
 * Shows one assignment as a row in an ArrayEditor list, with an icon for its kind, its display
 * text, and buttons to edit or remove it. The row reads its node handler, parameter signature and
 * dialog through ParentEditor and keeps the ListBoxItem wrapping it, so removal goes through
 * ArrayEditor.RemoveItem, which drops both row and assignment. Editing, by button or by clicking
 * the text, opens a modal AssignmentEditorDialog, then takes the assignment back from the dialog's
 * editor, refreshes icon and text and raises the parent's EditValueChanged.
 */
using ApplicationLogic.Assignments;
using DevExpress.Xpf.Accordion;
using DevExpress.Xpf.Core;
using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using NordaRa;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Framework.GUI.Controls
{
    /// <summary>
    /// Interaction logic for ArrayElementAssignmentEditor.xaml
    /// </summary>
    public partial class ArrayElementAssignmentEditor : UserControl
    {
        public BaseAssignment Assignment { get; protected set; }
        new public ApplicationLogic.Tree.AppNodeHandler NodeHandler
        {
            // Reads through ParentEditor, so it only works once the constructor has set that
            // property.
            get { return ParentEditor.NodeHandler; }
        }
        public ArrayEditor ParentEditor { get; private set; }
        public ListBoxItem ParentItem { get; private set; }

        public ArrayElementAssignmentEditor(BaseAssignment assignment, ArrayEditor editor, ListBoxItem item)
        {
            InitializeComponent();
            // ParentEditor and Assignment must be set before SetupControl, which reads Assignment
            // for the icon and display text.
            ParentEditor = editor;
            ParentItem = item;
            Assignment = assignment;
            SetupControl();
        }

        private void SetupControl()
        {
            Logging.TraceEnterMethods();
            string parameterType = "keyboard";
            // Link icon for a reference assignment, keyboard icon for any other kind;
            // OpenEditorDialog repeats this choice because editing can change the assignment.
            if (Assignment is ApplicationLogic.Assignments.ReferenceAssignment) parameterType = "link";
            imgParamType.Source = IconHandler.ImageSource(parameterType);
            btnEditValue.Glyph = IconHandler.ImageSource("tool_pencil");
            btnRemove.Glyph = IconHandler.ImageSource("delete");
            UpdateDisplay();
            Logging.TraceLeaveMethods();
        }

        private void UpdateDisplay()
        {
            txtValue.Text = Assignment.DisplayValue;
        }

        private void OpenEditorDialog()
        {
            Logging.TraceEnterMethods();
            // Passed no accordion item, and its remove button is collapsed below, so the nested
            // editor only edits the assignment; removal stays with this row's own button.
            AssignmentEditor editor = new AssignmentEditor(this.NodeHandler, Assignment, ParentEditor.ParameterSignature, ParentEditor.ParentDialog, null, true, true);
            editor.btnRemoveAssignment.Visibility = System.Windows.Visibility.Collapsed;
            editor.Margin = new System.Windows.Thickness(0);
            AssignmentEditorDialog dialog = new AssignmentEditorDialog(editor, ParentEditor.ParentDialog);
            dialog.ShowDialog();
            // ShowDialog blocks until the dialog closes; the assignment is then read back from the
            // dialog's editor, so this row shows whatever that editor holds.
            Assignment = dialog.Editor.Assignment;
            string parameterType = "keyboard";
            if (Assignment is ApplicationLogic.Assignments.ReferenceAssignment) parameterType = "link";
            imgParamType.Source = IconHandler.ImageSource(parameterType);
            // Tells the parent's listeners the value may have changed, so the signature is checked
            // again.
            ParentEditor.EditValueUpdate();
            UpdateDisplay();
            Logging.TraceLeaveMethods();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                // The parent removes both the row and its assignment from the signature, then
                // refreshes its Add button.
                ParentEditor.RemoveItem(ParentItem);
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentEditor.ParentDialog.ParentWindow.DisplayException(ex);
            }
        }

        private void btnEditValue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                OpenEditorDialog();
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentEditor.ParentDialog.ParentWindow.DisplayException(ex);
            }
        }

        private void txtValue_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                // Clicking the shown text opens the same dialog as the edit button.
                OpenEditorDialog();
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentEditor.ParentDialog.ParentWindow.DisplayException(ex);
            }
        }
    }
}
