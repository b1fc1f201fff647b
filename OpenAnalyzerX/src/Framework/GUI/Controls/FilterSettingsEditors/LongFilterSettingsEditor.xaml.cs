/*
 * A WPF user control that edits a LongFilterSettings for its owning ColumnMappingEditor. The
 * constructor stores both objects, then SetupControl fills the criterion combo box and shows
 * either a referenced item or a literal compare value. The two toggle buttons switch between these
 * modes, and tbRef.Tag holds the chosen ItemReference as shared state: a non-null Tag means
 * reference mode and null means literal-value mode. Nothing is written back to Settings until
 * UpdateSettings is called, which also hands the settings to the parent editor.
 */
using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using auditAnalyzer;
using Framework.GUI.Controls.DataObjectEditors;
using Framework.GUI.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls.FilterSettingsEditors
{
    /// <summary>
    /// UserControl for number filter settings editing.
    /// </summary>
    public partial class LongFilterSettingsEditor : UserControl
    {
        /// <summary>
        /// The settings object being edited; UpdateSettings changes it in place and then assigns
        /// the same instance to the parent editor's settings.
        /// </summary>
        public LongFilterSettings Settings { get; private set; }

        public ColumnMappingEditor ParentEditor { get; private set; }

        /// <summary>
        /// Resolved through the parent editor's dialog on every read, so ParentEditor must be set
        /// before it is used; the control uses it for project access and exception display.
        /// </summary>
        public MainWindow ParentWindow
        {
            get { return this.ParentEditor.ParentDialog.MainWin; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">Filter settings.</param>
        public LongFilterSettingsEditor(LongFilterSettings settings, ColumnMappingEditor parent)
        {
            InitializeComponent();

            this.Settings = settings;
            this.ParentEditor = parent;

            // Must run after both assignments, since setup reads Settings and reaches the project
            // through ParentEditor.
            this.SetupControl();
        }

        private void SetupControl()
        {
            // set up controls to display currently set values:
            this.txtCriterium.Text = Application.LanguageHandler.AllText.Labels.T_FilterCriterium;
            this.txtCompareValue1.Text = Application.LanguageHandler.AllText.Labels.T_CompareValue;
            this.btnVal.ToolTip = Application.LanguageHandler.AllText.ToolTips.T_SetValue;
            this.btnRef.ToolTip = Application.LanguageHandler.AllText.ToolTips.T_ReferenceValue;
            this.btnVal.Glyph = GUIToolbox.Handlers.IconHandler.ImageSource("keyboard");
            this.btnRef.Glyph = GUIToolbox.Handlers.IconHandler.ImageSource("link");
            // Each item's Tag carries the criterion enum, and SelectItem, UpdateSettings and the
            // selection handler read only the Tag, so the display text, including the localized
            // Null labels, can change without affecting the logic.
            this.cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = "=", Tag = NumberFilterSettings.FilterCriteria.Equal });
            this.cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = "<>", Tag = NumberFilterSettings.FilterCriteria.NotEqual });
            this.cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = ">", Tag = NumberFilterSettings.FilterCriteria.Greater });
            this.cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = ">=", Tag = NumberFilterSettings.FilterCriteria.GreaterOrEqual });
            this.cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = "<", Tag = NumberFilterSettings.FilterCriteria.Lesser });
            this.cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = "<=", Tag = NumberFilterSettings.FilterCriteria.LesserOrEqual });
            this.cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_Null, Tag = NumberFilterSettings.FilterCriteria.Null });
            this.cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_NotNull, Tag = NumberFilterSettings.FilterCriteria.NotNull });
            // Called after all eight items are added so that the matching index exists.
            this.SelectItem(this.Settings.Criteria);
            this.cbFilterCriteria.IsTextEditable = false;

            // set up compare value display object
            ReferenceAssignment refAssignment = this.Settings.Assignment as ReferenceAssignment;
            // Only a ReferenceAssignment puts the control in reference mode; any other assignment,
            // including null, falls through to literal-value mode.
            if (refAssignment != null)
            {
                // a reference is set
                this.tbRef.Tag = refAssignment.Reference;
                this.tbRef.Text = refAssignment.Reference.ToString(this.ParentWindow.ProjectController.Project);
                this.tbRef.Visibility = Visibility.Visible;
                this.seCompareValue.Visibility = Visibility.Hidden;
                this.btnRef.IsChecked = true;
            }
            else
            {
                // compare value is set
                this.seCompareValue.EditValue = this.Settings.Assignment?.FirstAssignedDataObject?.Value;
                this.btnVal.IsChecked = true;
            }
        }
        /// <summary>
        /// Linear search for the first item whose Tag equals the criterion; with the insertion
        /// order above, GreaterOrEqual gives index 3. If nothing matches, -1 clears the selection.
        /// </summary>
        private void SelectItem(NumberFilterSettings.FilterCriteria criteria)
        {
            int selectedIndex = -1;
            int itemIndex = 0;
            foreach (var item in this.cbFilterCriteria.Items)
            {
                if ((item as ComboBoxEditItem).Tag is NumberFilterSettings.FilterCriteria)
                {
                    NumberFilterSettings.FilterCriteria crit = (NumberFilterSettings.FilterCriteria)(item as ComboBoxEditItem).Tag;
                    if (crit == criteria)
                    {
                        selectedIndex = itemIndex;
                        break;
                    }
                }
                // Counts every item, including any whose Tag is not a criterion, so the position
                // stays aligned with SelectedIndex.
                itemIndex++;
            }
            this.cbFilterCriteria.SelectedIndex = selectedIndex;
        }
        /// <summary>
        /// Updates the settings with values from the GUI's controls.
        /// </summary>
        public void UpdateSettings()
        {
            // Precondition: a criterion must be selected, because the Tag is unboxed directly into
            // the enum.
            ComboBoxEditItem item = (this.cbFilterCriteria.SelectedItem as ComboBoxEditItem);
            this.Settings.Criteria = (NumberFilterSettings.FilterCriteria)item.Tag;

            // The Tag is the mode flag. It is set by SetupControl or by a confirmed reference
            // dialog and cleared by btnVal_Click.
            ItemReference itemRef = this.tbRef.Tag as ItemReference;
            if (itemRef != null)
            {
                // a reference is set
                this.Settings.Assignment = new ReferenceAssignment(itemRef, this.ParentWindow.ProjectController.Project);
            }
            else
            {
                // Convert.ToInt64 rounds a fractional decimal to the nearest even value, so 2.5
                // becomes 2 and 3.5 becomes 4; a null value becomes 0.
                this.Settings.CompareValue = Convert.ToInt64(this.seCompareValue.Value);
            }

            // Passes the same Settings instance to the parent's column mapping settings.
            this.ParentEditor.Settings.FilterSettings = this.Settings;
        }

        private void cbFilterCriteria_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                ComboBoxEditItem item = (e.OriginalSource as DevExpress.Xpf.Editors.ComboBoxEdit).SelectedItem as ComboBoxEditItem;
                NumberFilterSettings.FilterCriteria criteria = (NumberFilterSettings.FilterCriteria)item.Tag;
                // Null and NotNull need no compare value, so the controls for both modes are
                // disabled; any other criterion enables them again.
                if (criteria == NumberFilterSettings.FilterCriteria.Null || criteria == NumberFilterSettings.FilterCriteria.NotNull)
                {
                    this.seCompareValue.IsEnabled = false;
                    this.tbRef.IsEnabled = false;
                    this.btnRef.IsEnabled = false;
                    this.btnVal.IsEnabled = false;
                }
                else
                {
                    this.seCompareValue.IsEnabled = true;
                    this.tbRef.IsEnabled = true;
                    this.btnRef.IsEnabled = true;
                    this.btnVal.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown through the main window instead of propagating out of the UI
                // event.
                this.ParentWindow.DisplayException(ex);
            }
        }

        private void btnRef_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switches to reference mode visually before the dialog opens. If the dialog is
                // cancelled, the previous Tag stays, so UpdateSettings still uses value mode when
                // no reference was ever picked.
                this.btnRef.IsChecked = true;
                this.btnVal.IsChecked = false;
                this.tbRef.Visibility = Visibility.Visible;
                this.seCompareValue.Visibility = Visibility.Hidden;

                // open reference selection dialog:
                ReferenceTreeDialog dlg = new ReferenceTreeDialog(this.ParentWindow, this.ParentEditor.ParentDialog.NodeHandler, typeof(NumberDataObject), this.tbRef.Tag as ItemReference);
                // The dialog is limited to NumberDataObject items and preselects the current
                // reference. A null dialog result counts as cancel, and the text and Tag change
                // only on confirmation.
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    this.tbRef.Text = dlg.Reference.ToString(this.ParentWindow.ProjectController.Project);
                    this.tbRef.Tag = dlg.Reference;
                }
            }
            catch (Exception ex)
            {
                this.ParentWindow.DisplayException(ex);
            }
        }

        private void btnVal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btnRef.IsChecked = false;
                this.btnVal.IsChecked = true;
                // Clearing the Tag is what makes UpdateSettings write the spin editor's value
                // instead of a reference.
                this.tbRef.Text = null;
                this.tbRef.Tag = null;
                this.tbRef.Visibility = Visibility.Hidden;
                this.seCompareValue.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                this.ParentWindow.DisplayException(ex);
            }
        }
    }
}
