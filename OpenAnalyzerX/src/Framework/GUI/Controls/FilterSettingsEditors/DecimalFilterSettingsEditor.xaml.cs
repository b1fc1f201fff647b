/*
 * Edits a numeric filter: the comparison operator, and the value it compares against, which is
 * either a typed number or a reference picked from the project tree. The constructor fills the
 * operator list and restores the current operator and value from the settings. The two toggle
 * buttons switch which input is shown. tbRef.Tag holds the chosen reference and is the shared
 * state that decides the mode. UpdateSettings writes the edited operator and assignment into the
 * settings object and hands it to the parent editor's column mapping settings.
 */
using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using auditAnalyzer;
using DevExpress.Xpf.Editors;
using Framework.GUI.Controls.DataObjectEditors;
using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using Microsoft.Win32;
using System;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.NumberFilterSettings;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls.FilterSettingsEditors
{
    public partial class DecimalFilterSettingsEditor : UserControl
    {
        /// <summary>
        /// Edited in place by UpdateSettings rather than replaced, and the same instance is then
        /// passed to the parent editor.
        /// </summary>
        public DecimalFilterSettings Settings { get; private set; }
        public ColumnMappingEditor ParentEditor { get; private set; } 
        /// <summary>
        /// Resolved through the parent editor on each access, so it works only once ParentEditor is
        /// set; it supplies the project and the exception display.
        /// </summary>
        public MainWindow ParentWindow => ParentEditor.ParentDialog.MainWin;

        public DecimalFilterSettingsEditor(DecimalFilterSettings settings, ColumnMappingEditor parent)
        {
            // Must run before SetupControl, which reads and fills the named controls created here.
            InitializeComponent();

            this.Settings = settings;
            this.ParentEditor = parent;

            SetupControl();
        }

        private void SetupControl()
        {
            txtCriterium.Text = Application.LanguageHandler.AllText.Labels.T_FilterCriterium;
            txtCompareValue1.Text = Application.LanguageHandler.AllText.Labels.T_CompareValue;

            this.btnVal.ToolTip = Application.LanguageHandler.AllText.ToolTips.T_SetValue;
            this.btnRef.ToolTip = Application.LanguageHandler.AllText.ToolTips.T_ReferenceValue;

            this.btnVal.Glyph = GUIToolbox.Handlers.IconHandler.ImageSource("keyboard", GUIToolbox.Handlers.IconHandler.ImageSizes.Small);
            this.btnRef.Glyph = GUIToolbox.Handlers.IconHandler.ImageSource("link", GUIToolbox.Handlers.IconHandler.ImageSizes.Small);

            // Each item carries its FilterCriteria in Tag, and SelectItem, UpdateSettings and the
            // selection handler all read the operator from Tag rather than from the shown text.
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = "=", Tag = FilterCriteria.Equal });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = "<>", Tag = FilterCriteria.NotEqual });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = ">", Tag = FilterCriteria.Greater });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = ">=", Tag = FilterCriteria.GreaterOrEqual });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = "<", Tag = FilterCriteria.Lesser });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = "<=", Tag = FilterCriteria.LesserOrEqual });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_Null, Tag = FilterCriteria.Null });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_NotNull, Tag = FilterCriteria.NotNull });

            // If the stored criteria matches no item, SelectItem leaves the index at -1 and
            // nothing is selected.
            SelectItem(this.Settings.Criteria);
            cbFilterCriteria.IsTextEditable = false;

            // A reference assignment starts the editor in reference mode, with the reference
            // stored in tbRef.Tag, which UpdateSettings later checks to pick the assignment type.
            if (this.Settings.Assignment is ReferenceAssignment ra)
            {
                this.tbRef.Tag = ra.Reference;
                this.tbRef.Text = ra.Reference.ToString(ParentWindow.ProjectController.Project);

                this.tbRef.Visibility = Visibility.Visible;
                this.seCompareValue.Visibility = Visibility.Collapsed;

                btnRef.IsChecked = true;
            }
            else
            {
                // With no assignment or no first data object, the null-conditional chain gives
                // null and the spin editor starts empty.
                this.seCompareValue.EditValue = Settings.Assignment?.FirstAssignedDataObject?.Value;
                btnVal.IsChecked = true;
            }
        }

        private void SelectItem(FilterCriteria criteria)
        {
            // -1 is the combo box's no-selection index and is kept when no item's Tag equals
            // criteria; for example, Greater is the third item added and yields index 2.
            int selIndex = -1;
            int i = 0;
            foreach (ListBoxItem item in cbFilterCriteria.Items)
            {
                if (item.Tag is FilterCriteria fc)
                {
                    if (fc == criteria)
                    {
                        selIndex = i;
                        break;
                    }
                }
                // Counts every item, including any without a FilterCriteria tag, so i stays equal
                // to the item's combo box index.
                i++;
            }

            cbFilterCriteria.SelectedIndex = selIndex;
        }

        public void UpdateSettings()
        {
            ComboBoxEditItem item = cbFilterCriteria.SelectedItem as ComboBoxEditItem;
            this.Settings.Criteria = (FilterCriteria)item.Tag;

            // The mode is decided by tbRef.Tag, not by the toggle buttons; btnVal_Click clears the
            // Tag, so value mode falls to the else branch.
            if (tbRef.Tag is ItemReference reference)
            {
                this.Settings.Assignment = new ReferenceAssignment(reference, ParentWindow.ProjectController.Project);
            }
            else
            {
                // Value mode wraps the spin editor's current value in a new NumberDataObject,
                // replacing any earlier assignment.
                this.Settings.Assignment = new ValueAssignment(new NumberDataObject(seCompareValue.Value));
            }

            ParentEditor.Settings.FilterSettings = this.Settings;
        }

        private void cbFilterCriteria_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                ComboBoxEdit cbValue = e.OriginalSource as ComboBoxEdit;
                ComboBoxEditItem item = cbValue.SelectedItem as ComboBoxEditItem;
                FilterCriteria criteria = (FilterCriteria)item.Tag;
                // Null and NotNull need no compare value, so every input control is disabled;
                // choosing any other operator enables them again.
                if (criteria == FilterCriteria.Null || criteria == FilterCriteria.NotNull)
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
                // The exception is shown through the main window instead of leaving the event
                // handler.
                this.ParentEditor.ParentDialog.MainWin.DisplayException(ex);
            }
        }

        private void btnRef_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnRef.IsChecked = true;
                btnVal.IsChecked = false;

                tbRef.Visibility = Visibility.Visible;
                seCompareValue.Visibility = Visibility.Collapsed;


                // The dialog is limited to NumberDataObject items and starts from the current
                // reference; if it is cancelled, the previous Tag and text are kept, even when
                // there was no reference.
                var dia = new ReferenceTreeDialog(ParentWindow, ParentEditor.ParentDialog.NodeHandler, typeof(NumberDataObject), tbRef.Tag as ItemReference);
                if (dia.ShowDialog() == true)
                {
                    this.tbRef.Text = dia.Reference.ToString(ParentWindow.ProjectController.Project);
                    this.tbRef.Tag = dia.Reference;
                }

            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private void btnVal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnRef.IsChecked = false;
                btnVal.IsChecked = true;
                // Clearing the Tag is what makes UpdateSettings build a value assignment; changing
                // the visibility alone would not.
                this.tbRef.Text = null;
                this.tbRef.Tag = null;

                this.tbRef.Visibility = Visibility.Collapsed;
                this.seCompareValue.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }
    }
}
