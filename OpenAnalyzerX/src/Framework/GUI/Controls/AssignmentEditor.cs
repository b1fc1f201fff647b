using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Accordion;
using DevExpress.Xpf.Core;
using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using NordaRa;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls
{
    /// <summary>
    /// Editor für eine Zuordnung eines Parameters: ein eingegebener Wert (für Parameter, deren Wert sich aus Text
    /// lesen lässt; bei einer Spaltenauswahl der ColumnMappingEditorDialog) oder eine Referenz auf einen
    /// Parameter bzw. ein Ergebnis eines anderen Bausteins. Die Zuordnung wird in der Parameter-Signatur
    /// ersetzt, sobald sie sich ändert.
    /// </summary>
    public class AssignmentEditor : UserControl
    {
        public AppNodeHandler NodeHandler { get; private set; }
        public BaseParameterSignature ParameterSignature { get; private set; }
        public ParameterAssignmentDialog ParentDialog { get; private set; }
        public AccordionItem ParentItem { get; private set; }

        /// <summary>
        /// The edited assignment; a switch between value and reference replaces the object.
        /// </summary>
        public BaseAssignment Assignment { get; private set; }

        /// <summary>
        /// True: the editor edits one element of an array parameter.
        /// </summary>
        public bool IsArrayElement { get; private set; }

        public readonly SimpleButton btnRemoveAssignment = new SimpleButton { Margin = new Thickness(0, 0, 6, 0) };
        private readonly RadioButton rbValue = new RadioButton { Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbReference = new RadioButton { VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBox tbValue = new TextBox { Margin = new Thickness(0, 4, 0, 0) };
        private readonly TextBox tbReference = new TextBox { IsReadOnly = true, Margin = new Thickness(0, 4, 6, 0) };
        private readonly SimpleButton btnSelectReference = new SimpleButton { Content = "...", MinWidth = 30, Margin = new Thickness(0, 4, 0, 0) };
        private readonly DockPanel panelReference = new DockPanel();
        private readonly SimpleButton btnColumnMapping = new SimpleButton { HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 0) };
        private readonly TextBlock txtStatus = new TextBlock { Foreground = System.Windows.Media.Brushes.Firebrick, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0) };
        private bool _setup = true;

        private Project Project
        {
            get { return ParentDialog?.ParentWindow?.ProjectController?.Project ?? NodeHandler?.Project; }
        }

        /// <param name="item">Accordion item holding the editor in the parameter dialog; null in a dialog of its own.</param>
        /// <param name="isArrayElement">The assignment is one element of an array parameter.</param>
        /// <param name="enabled">False shows the assignment read-only.</param>
        public AssignmentEditor(AppNodeHandler nodeHandler, BaseAssignment assignment, BaseParameterSignature signature, ParameterAssignmentDialog parentDialog, AccordionItem item, bool isArrayElement, bool enabled)
        {
            NodeHandler = nodeHandler;
            Assignment = assignment;
            ParameterSignature = signature;
            ParentDialog = parentDialog;
            ParentItem = item;
            IsArrayElement = isArrayElement;
            SetupControl();
            IsEnabled = enabled;
            _setup = false;
        }

        private void SetupControl()
        {
            Logging.TraceEnterMethods();
            var text = Application.LanguageHandler.AllText;
            btnRemoveAssignment.Content = text.Labels.T_RemoveAssignment;
            btnRemoveAssignment.Glyph = IconHandler.ImageSource("delete");
            btnRemoveAssignment.Click += btnRemoveAssignment_Click;
            rbValue.Content = text.Labels.T_Value;
            rbValue.ToolTip = text.ToolTips.T_SetValue;
            rbReference.Content = text.Labels.T_Reference;
            rbReference.ToolTip = text.ToolTips.T_ReferenceValue;
            btnSelectReference.Glyph = IconHandler.ImageSource("link");
            btnSelectReference.ToolTip = text.Labels.T_SelectReference;
            btnSelectReference.Click += btnSelectReference_Click;
            rbValue.Checked += (s, e) => SwitchMode(false);
            rbReference.Checked += (s, e) => SwitchMode(true);
            tbValue.LostFocus += (s, e) => CommitValue();
            tbValue.KeyUp += (s, e) => { if (e.Key == System.Windows.Input.Key.Enter) CommitValue(); };

            // A value can be typed only for parameters whose value is read from text (a column mapping is
            // set in its dialog); a parameter that must be referenced offers only the reference.
            bool isMapping = ParameterSignature is ColumnMappingParameterSignature;
            bool canType = (isMapping || ParameterSignature is IAssignableFromString) && !ParameterSignature.MustBeReferenced && !(IsArrayElement && ParameterSignature.ListItemsMustBeReferenced);
            bool canReference = ParameterSignature.CanBeReferenced || ParameterSignature.MustBeReferenced || ParameterSignature.ListItemsMustBeReferenced;
            rbValue.IsEnabled = canType;
            rbReference.IsEnabled = canReference;
            tbValue.IsReadOnly = isMapping;
            btnColumnMapping.Content = text.Dialogs.T_ColumnMappingEditorDialog;
            btnColumnMapping.Glyph = IconHandler.ImageSource("table_field");
            btnColumnMapping.Click += btnColumnMapping_Click;

            StackPanel modes = new StackPanel { Orientation = Orientation.Horizontal };
            modes.Children.Add(btnRemoveAssignment);
            modes.Children.Add(rbValue);
            modes.Children.Add(rbReference);

            DockPanel.SetDock(btnSelectReference, Dock.Right);
            panelReference.Children.Add(btnSelectReference);
            panelReference.Children.Add(tbReference);

            StackPanel panel = new StackPanel { Margin = new Thickness(0, 2, 0, 2) };
            panel.Children.Add(modes);
            panel.Children.Add(tbValue);
            if (isMapping) panel.Children.Add(btnColumnMapping);
            panel.Children.Add(panelReference);
            panel.Children.Add(txtStatus);
            Content = panel;

            bool isReference = Assignment is ReferenceAssignment || (!canType && canReference);
            if (isReference) rbReference.IsChecked = true; else rbValue.IsChecked = true;
            SwitchMode(isReference);
            ShowAssignment();
            Logging.TraceLeaveMethods();
        }

        private void SwitchMode(bool reference)
        {
            tbValue.Visibility = reference ? Visibility.Collapsed : Visibility.Visible;
            panelReference.Visibility = reference ? Visibility.Visible : Visibility.Collapsed;
            btnColumnMapping.Visibility = tbValue.Visibility;
            if (_setup) return;
            // The other kind of assignment starts empty.
            if (reference != (Assignment is ReferenceAssignment))
            {
                ReplaceAssignment(null);
            }
            ShowAssignment();
        }

        private void ShowAssignment()
        {
            if (Assignment is ReferenceAssignment reference)
                tbReference.Text = reference.Reference == null ? string.Empty : reference.Reference.ToString(Project);
            else if (Assignment != null)
                tbValue.Text = Assignment.DataObject?.GetValueDisplayString() ?? string.Empty;
            else
            {
                tbReference.Text = string.Empty;
                tbValue.Text = string.Empty;
            }
            if (Assignment == null)
                txtStatus.Text = string.Empty;
            else
            {
                var status = Assignment.IsValid();
                txtStatus.Text = status.Code == ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.Valid ? string.Empty : status.Message;
            }
        }

        /// <summary>
        /// Reads the typed text through the parameter's own text conversion (on a copy of the signature, so
        /// the parameter keeps its assignments until the value is valid).
        /// </summary>
        private void CommitValue()
        {
            try
            {
                if (rbReference.IsChecked == true || tbValue.IsReadOnly) return;
                string text = tbValue.Text;
                if (string.IsNullOrEmpty(text))
                {
                    ReplaceAssignment(null);
                    ShowAssignment();
                    return;
                }
                BaseParameterSignature copy = ParameterSignature.Clone(false);
                copy.Assignments = new System.Collections.Generic.List<BaseAssignment>();
                ((IAssignableFromString)copy).AssignFromString(text, Project, CultureInfo.CurrentCulture);
                if (copy.Assignments.Count == 0)
                {
                    txtStatus.Text = string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DeepLTranslateErrorInvalidValue, text);
                    return;
                }
                if (Assignment is ValueAssignment valueAssignment)
                {
                    valueAssignment.DataObject = copy.Assignments[0].DataObject;
                    if (!ParameterSignature.Assignments.Contains(valueAssignment)) ReplaceAssignment(valueAssignment);
                }
                else
                {
                    ReplaceAssignment(new ValueAssignment(copy.Assignments[0].DataObject, Project));
                }
                ShowAssignment();
                ParentDialog?.EditValueChanged(ParameterSignature);
            }
            catch (Exception ex)
            {
                ParentDialog?.ParentWindow?.DisplayException(ex);
            }
        }

        /// <summary>
        /// Puts newAssignment in the place of the edited one in the signature (null removes it; an array
        /// element keeps its place with an empty assignment of the kind shown).
        /// </summary>
        private void ReplaceAssignment(BaseAssignment newAssignment)
        {
            if (newAssignment == null && IsArrayElement)
                newAssignment = rbReference.IsChecked == true ? new ReferenceAssignment(null, Project) : new ValueAssignment(null, Project);
            int index = Assignment == null ? -1 : ParameterSignature.Assignments.IndexOf(Assignment);
            if (index >= 0)
            {
                if (newAssignment == null) ParameterSignature.Assignments.RemoveAt(index);
                else ParameterSignature.Assignments[index] = newAssignment;
            }
            else if (newAssignment != null)
            {
                // A single parameter holds just this assignment; an array element is added to the list.
                if (!IsArrayElement) ParameterSignature.Assignments.Clear();
                ParameterSignature.AddAssignment(newAssignment);
            }
            Assignment = newAssignment;
        }

        private void btnSelectReference_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ItemReference current = (Assignment as ReferenceAssignment)?.Reference as ItemReference;
                ReferenceTreeDialog dlg = new ReferenceTreeDialog(ParentDialog?.ParentWindow, NodeHandler, ParameterSignature.DataObjectType, current);
                if (dlg.ShowDialog() == true)
                {
                    if (Assignment is ReferenceAssignment reference && ParameterSignature.Assignments.Contains(reference))
                        reference.Reference = dlg.Reference;
                    else
                        ReplaceAssignment(new ReferenceAssignment(dlg.Reference, Project));
                    ShowAssignment();
                    ParentDialog?.EditValueChanged(ParameterSignature);
                }
            }
            catch (Exception ex)
            {
                ParentDialog?.ParentWindow?.DisplayException(ex);
            }
        }

        /// <summary>
        /// Opens the column selection on the assignment's mapping, or on a new mapping; a mapping without table
        /// (none yet, or the parameter's default) gets a table picked among the results. The confirmed mapping
        /// becomes the assignment.
        /// </summary>
        private void btnColumnMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ColumnMappingDataObject mapping = (Assignment as ValueAssignment)?.DataObject as ColumnMappingDataObject;
                if (mapping?.Reference == null)
                {
                    ReferenceTreeDialog tables = new ReferenceTreeDialog(ParentDialog?.ParentWindow, NodeHandler, typeof(TableReferenceDataObject), null);
                    // Only a table result can carry a mapping (a table parameter is no PropertyReference).
                    if (tables.ShowDialog() != true || !(tables.Reference is PropertyReference table)) return;
                    mapping ??= new ColumnMappingDataObject(Project);
                    mapping.Reference = table;
                }
                ColumnMappingEditorDialog dlg = new ColumnMappingEditorDialog(ParentDialog?.ParentWindow, NodeHandler, (ColumnMappingParameterSignature)ParameterSignature, mapping);
                if (dlg.ShowDialog() == true)
                {
                    if (Assignment?.DataObject != mapping || !ParameterSignature.Assignments.Contains(Assignment))
                        ReplaceAssignment(new ValueAssignment(mapping, Project));
                    ShowAssignment();
                    ParentDialog?.EditValueChanged(ParameterSignature);
                }
            }
            catch (Exception ex)
            {
                ParentDialog?.ParentWindow?.DisplayException(ex);
            }
        }

        private void btnRemoveAssignment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ParameterSignature.Assignments.Clear();
                Assignment = null;
                if (ParentDialog != null && ParentItem != null)
                    ParentDialog.RemoveEditor(NodeHandler, ParameterSignature, ParentItem);
                else
                    ShowAssignment();
            }
            catch (Exception ex)
            {
                ParentDialog?.ParentWindow?.DisplayException(ex);
            }
        }
    }
}
