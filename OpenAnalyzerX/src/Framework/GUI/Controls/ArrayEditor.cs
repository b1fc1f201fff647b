/*
 * Lets the user edit the list of assignments held by a parameter signature that takes several
 * values, showing each assignment as one ArrayElementAssignmentEditor row in lbList. The
 * constructor stores the node handler, signature, owning dialog and accordion item, then
 * SetupControl sets labels and icons and builds one row per existing assignment. Adding, removing
 * and drag-reordering rows keep ParameterSignature.Assignments in step with the row order, and
 * EditValueUpdate raises EditValueChanged so listeners can re-check the signature. The reference
 * button and the Loaded handler replace the accordion item's second entry with a single reference
 * AssignmentEditor when referencing is chosen or required.
 */
using ApplicationLogic.ParameterSignatures;
using DevExpress.Xpf.Accordion;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using NordaRa;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ApplicationLogic.Tree;
using ApplicationLogic.Assignments;
using Framework.GUI.Dialogs;

namespace Framework.GUI.Controls
{
    /// <summary>
    /// Interaction logic for ArrayEditor.xaml
    /// </summary>
    public partial class ArrayEditor : UserControl
    {
        /// <summary>
        /// These four are set once by the constructor; each row editor reads NodeHandler,
        /// ParameterSignature and ParentDialog back through its ParentEditor reference.
        /// </summary>
        public BaseParameterSignature ParameterSignature { get; private set; }
        public ParameterAssignmentDialog ParentDialog { get; private set; }
        /// <summary>
        /// Accordion item whose Items list the reference path edits at index 1, and which is handed
        /// to ParentDialog.RemoveEditor when the whole parameter is removed.
        /// </summary>
        public AccordionItem ParentItem { get; private set; }
        public AppNodeHandler NodeHandler { get; private set; }

        /// <summary>
        /// Counts the signature's assignments, not the rows in lbList.
        /// </summary>
        public int NumAssignments { get { return ParameterSignature.Assignments.Count; } }

        public event EventHandler EditValueChanged; //to inform the ParameterSignature changed and must be checked

        public ArrayEditor(AppNodeHandler nodeHandler, BaseParameterSignature parameter, ParameterAssignmentDialog parentDialog, AccordionItem item, bool enabled = true)
        {
            InitializeComponent();
            NodeHandler = nodeHandler;
            ParameterSignature = parameter;
            ParentDialog = parentDialog;
            ParentItem = item;
            // Must run after the properties above are set, because it reads ParameterSignature and
            // creates row editors that hold a reference to this control.
            SetupControl();
            IsEnabled = enabled;
        }

        private void SetupControl()
        {
            Logging.TraceEnterMethods();
            btnSetValue.ToolTip = ApplicationLogic.Application.LanguageHandler.AllText.ToolTips.T_SetValue;
            btnReferenceValue.ToolTip = ApplicationLogic.Application.LanguageHandler.AllText.ToolTips.T_ReferenceValue;
            btnRemoveAssignment.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_RemoveAssignment;
            btnAdd.Content = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Add;

            btnAdd.Glyph = IconHandler.ImageSource("add");
            // Add stays enabled only while there is room; for example with MaxAssignments 3 and 3
            // assignments it is disabled, and UpdateControl repeats this check after each add or
            // remove.
            btnAdd.IsEnabled = ParameterSignature.Assignments.Count < ParameterSignature.MaxAssignments;

            // Hidden rather than Collapsed, so the button keeps its place in the layout.
            if (!ParameterSignature.CanBeReferenced)
                btnReferenceValue.Visibility = Visibility.Hidden;

            btnSetValue.Glyph = IconHandler.ImageSource("keyboard");
            btnReferenceValue.Glyph = IconHandler.ImageSource("link");
            btnRemoveAssignment.Glyph = IconHandler.ImageSource("delete");
            
            // Start with Set Value selected by default
            btnSetValue.IsChecked = true;

            // Initialize ListBox with existing assignments
            foreach (BaseAssignment asv in ParameterSignature.Assignments)
            {
                // The assignment already belongs to the signature, so only a row is built here;
                // each call also raises EditValueChanged.
                AddAssignment(asv);
            }

            Logging.TraceLeaveMethods();
        }

        public void UpdateControl()
        {
            // Only the Add button depends on the assignment count, so this is all that needs
            // refreshing.
            btnAdd.IsEnabled = ParameterSignature.Assignments.Count < ParameterSignature.MaxAssignments;
        }
        /// <summary>
        /// Raised only when someone has subscribed, with this control as sender and empty
        /// arguments.
        /// </summary>
        public void EditValueUpdate() { if (EditValueChanged != null) EditValueChanged(this, new EventArgs()); }
        
        /// <summary>
        /// Called by a row's remove button with the ListBoxItem it sits in; the row is removed
        /// first, then the assignment it edits is taken out of the signature, then the Add button
        /// and listeners are updated.
        /// </summary>
        public void RemoveItem(ListBoxItem item)
        {
            Logging.TraceEnterMethods();
            lbList.Items.Remove(item);
            ParameterSignature.RemoveAssignment((item.Content as ArrayElementAssignmentEditor).Assignment);
            UpdateControl();
            EditValueUpdate();
            Logging.TraceLeaveMethods();
        }

        #region Event-Handler
        
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create a new value assignment (a copy of the default value, if any) and add it to the
                // parameter, as the remove handler takes it out of the parameter again.
                ValueAssignment asv = new ValueAssignment(ParameterSignature.DefaultValue?.Clone(), ParentDialog.ParentWindow.ProjectController.Project);
                // The assignment goes into the signature before its row is built; if the
                // constructor or AddAssignment throws, no row is added and the error is shown by
                // the parent window.
                ParameterSignature.AddAssignment(asv);
                AddAssignment(asv);
                UpdateControl();
            }
            catch (Exception ex)
            {
                ParentDialog.ParentWindow.DisplayException(ex);
            }
        }
        
        /// <summary>
        /// Wraps the assignment in a row editor inside a new ListBoxItem; the editor gets the item
        /// so it can hand it back to RemoveItem.
        /// </summary>
        private void AddAssignment(BaseAssignment assignment)
        {
            Logging.TraceEnterMethods();
            
            // Create a ListBoxItem to wrap the assignment editor
            ListBoxItem listBoxItem = new ListBoxItem();
            ArrayElementAssignmentEditor assignmentEditor = new ArrayElementAssignmentEditor(assignment, this, listBoxItem);
            
            // Stretch lets the row editor fill the full width of the list.
            listBoxItem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            
            listBoxItem.Content = assignmentEditor;
            lbList.Items.Add(listBoxItem);
            
            // Raise the EditValueChanged event to update validation
            EditValueUpdate();
            
            Logging.TraceLeaveMethods();
        }
        
        /// <summary>
        /// Rebuilds the signature's list in row order, so after a drag the assignments follow the
        /// new order; items whose content is not a row editor are skipped.
        /// </summary>
        private void UpdateAssignments()
        {
            ParameterSignature.Assignments.Clear();
            foreach (ListBoxItem item in lbList.Items)
            {
                if (item.Content is ArrayElementAssignmentEditor editor)
                    ParameterSignature.AddAssignment(editor.Assignment);
            }
        }
        
        private void btnRemoveAssignment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //remove all assignments
                ParameterSignature.Assignments.Clear();
                // The parent dialog removes this whole editor for the signature and its accordion
                // item.
                ParentDialog.RemoveEditor(NodeHandler, ParameterSignature, ParentItem);
            }
            catch (Exception ex)
            {
                ParentDialog.ParentWindow.DisplayException(ex);
            }
        }

        private void btnSetValue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                // WPF toggles IsChecked before Click runs, so checked here means the user switched
                // to Set Value: the reference button is cleared and the assignments are dropped;
                // setting it checked again afterwards stops a second click from unchecking it.
                if (btnSetValue.IsChecked.GetValueOrDefault())
                {
                    btnReferenceValue.IsChecked = false;
                    ParameterSignature.Assignments.Clear();
                }
                btnSetValue.IsChecked = true;
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentDialog.ParentWindow.DisplayException(ex);
            }
        }
        
        private void Do_btnReferenceValue_Click()
        {
            Logging.TraceEnterMethods();
            // Acts only when the click left the reference button checked.
            if (btnReferenceValue.IsChecked.GetValueOrDefault())
            {
                // Find existing reference assignment or create a new one
                ReferenceAssignment reference = null;
                // An existing reference is reused only when the signature must be referenced and
                // its first assignment is already a reference; in every other case the list is
                // cleared and a new empty reference created.
                if (ParameterSignature.MustBeReferenced && ParameterSignature.Assignments != null && ParameterSignature.Assignments.Count > 0 && ParameterSignature.Assignments[0] is ReferenceAssignment)
                    reference = ParameterSignature.Assignments[0] as ReferenceAssignment;
                
                if (reference == null)
                {
                    ParameterSignature.Assignments.Clear();
                    // Assumes the accordion item has at least two entries; RemoveAt throws
                    // otherwise and the caller shows the error. The new editor is appended at the
                    // end, not put back at index 1.
                    ParentItem.Items.RemoveAt(1);
                    reference = new ReferenceAssignment(null, ParentDialog.ParentWindow.ProjectController.Project);
                    ParameterSignature.AddAssignment(reference);
                    AssignmentEditor editor = new AssignmentEditor(NodeHandler, reference, ParameterSignature, ParentDialog, ParentItem, false, true);
                    ParentItem.Items.Add(editor);
                }
                else
                {
                    ParentItem.Items.RemoveAt(1);
                    AssignmentEditor editor = new AssignmentEditor(NodeHandler, reference, ParameterSignature, ParentDialog, ParentItem, false, true);
                    ParentItem.Items.Add(editor);
                }
            }
            Logging.TraceLeaveMethods();
        }
        
        private void btnReferenceValue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Do_btnReferenceValue_Click();
            }
            catch (Exception ex)
            {
                ParentDialog.ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Reorders rows by dragging: the dragged item comes from the drag data, the target is the
        /// sender, and IndexOf gives -1 for an item not in the list. With rows A,B,C, dropping A
        /// (0) on C (2) removes index 0 giving B,C then inserts at 2 giving B,C,A; dropping C on A
        /// gives C,A,B.
        /// </summary>
        private void lbList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                ListBoxItem listBoxItem = e.Data.GetData(typeof(ListBoxItem)) as ListBoxItem;
                ListBoxItem target = sender as ListBoxItem;
                int sourceIndex = lbList.Items.IndexOf(listBoxItem);
                int targetIndex = lbList.Items.IndexOf(target);

                if (sourceIndex == targetIndex)
                    return;

                if (sourceIndex < targetIndex)
                {
                    lbList.Items.RemoveAt(sourceIndex);
                    lbList.Items.Insert(targetIndex, listBoxItem);
                }
                else
                {
                    if (lbList.Items.Count > sourceIndex)
                    {
                        lbList.Items.RemoveAt(sourceIndex);
                        lbList.Items.Insert(targetIndex, listBoxItem);
                    }
                }
                
                // Copies the new row order back into the signature.
                UpdateAssignments();
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentDialog.ParentWindow.DisplayException(ex);
            }
        }
        
        private void ListBoxItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                ListBoxItem item = sender as ListBoxItem;
                if (item != null && e.LeftButton == MouseButtonState.Pressed)
                {
                    // Blocks until the drag ends; the item itself is the drag data that
                    // lbList_Drop reads back with GetData(typeof(ListBoxItem)).
                    DragDrop.DoDragDrop(item, item, DragDropEffects.Move);
                }
                // Marks every mouse move over a row as handled, whether or not a drag started.
                e.Handled = true;
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentDialog.ParentWindow.DisplayException(ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting IsChecked from code does not raise Click, so the reference path is run
                // directly; Set Value is disabled so the user cannot leave reference mode.
                if (ParameterSignature.MustBeReferenced)
                {
                    btnSetValue.IsChecked = false;
                    btnSetValue.IsEnabled = false;
                    btnReferenceValue.IsChecked = true;
                    Do_btnReferenceValue_Click();
                }
            }
            catch (Exception ex)
            {
                ParentDialog.ParentWindow.DisplayException(ex);
            }
        }
        #endregion
    }
}
