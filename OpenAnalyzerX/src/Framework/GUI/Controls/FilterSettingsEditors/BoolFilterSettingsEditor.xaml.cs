/*
 * Lets the user pick one of five bool filter criteria and, for the reference criterion, a
 * referenced bool. SetupControl fills and preselects the combo box, shows any existing reference
 * and sets which controls are enabled. Selection changes and the reference button both go through
 * FilterReferenceBox.Handle with a callback. Nothing reaches the settings until UpdateSettings is
 * called, which writes the criterion, the assignment and the settings object back into the parent
 * editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using auditAnalyzer;
using DevExpress.Xpf.Editors;
using Framework.GUI.Controls.DataObjectEditors;
using Framework.GUI.Dialogs;
using Application = ApplicationLogic.Application;
using FilterCriteria = ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.BoolFilterSettings.FilterCriteria;

namespace Framework.GUI.Controls.FilterSettingsEditors
{
    public partial class BoolFilterSettingsEditor : UserControl
    {
        /// <summary>
        /// Edits a BoolFilterSettings in place. Yes, no, null and not null need no compare value;
        /// only the reference criterion compares against a referenced bool, picked with btnRef.
        /// </summary>
        public BoolFilterSettings Settings { get; private set; }
        public ColumnMappingEditor ParentEditor { get; private set; }
        /// <summary>
        /// Resolved anew on each read through the parent editor's dialog. UpdateSettings uses it to
        /// get the project for a new reference assignment.
        /// </summary>
        public MainWindow ParentWindow => ParentEditor.ParentDialog.MainWin;

        public BoolFilterSettingsEditor(BoolFilterSettings settings, ColumnMappingEditor parent)
        {
            InitializeComponent();

            this.Settings = settings;
            this.ParentEditor = parent;

            SetupControl();
        }

        private void SetupControl()
        {
            FilterReferenceBox.Setup(txtCriterium, txtCompareValue1, null, btnRef);

            var labels = Application.LanguageHandler.AllText.Labels;
            // Each item carries its FilterCriteria in Tag, which ComboBoxEditTags.Select,
            // IsReferenceSelected and UpdateSettings read back.
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = labels.T_Yes, Tag = FilterCriteria.True });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = labels.T_No, Tag = FilterCriteria.False });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = labels.T_Null, Tag = FilterCriteria.Null });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = labels.T_NotNull, Tag = FilterCriteria.NotNull });
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = labels.T_Reference, Tag = FilterCriteria.Reference });

            // An existing reference is shown even when another criterion is stored; ShowValueInput
            // then leaves it disabled.
            if (this.Settings.Assignment is ReferenceAssignment ra)
            {
                FilterReferenceBox.Show(tbRef, ra.Reference, ParentEditor);
            }

            // If the stored criterion matches none of the five items, nothing is selected (-1).
            ComboBoxEditTags.Select(cbFilterCriteria, this.Settings.Criteria);
            cbFilterCriteria.IsTextEditable = false;
            // Runs after the preselection, so the reference controls are enabled only when the
            // reference item is the one selected.
            ShowValueInput();
        }

        /// <summary>
        /// False when nothing is selected or when the selected Tag holds another criterion.
        /// </summary>
        private bool IsReferenceSelected => (cbFilterCriteria.SelectedItem as ComboBoxEditItem)?.Tag is FilterCriteria.Reference;

        private void ShowValueInput()
        {
            bool refMode = IsReferenceSelected;
            btnRef.IsEnabled = refMode;
            tbRef.IsEnabled = refMode;
        }

        /// <summary>
        /// The reference criterion keeps the picked reference; the other criteria need none, so
        /// their assignment is cleared.
        /// </summary>
        public void UpdateSettings()
        {
            // A criterion must be selected here: with none, item is null and reading item.Tag
            // throws a NullReferenceException.
            ComboBoxEditItem item = cbFilterCriteria.SelectedItem as ComboBoxEditItem;
            this.Settings.Criteria = (FilterCriteria)item.Tag;

            // Example: with the reference criterion chosen but no ItemReference in tbRef.Tag
            // (nothing picked), neither branch runs, so the previous Assignment stays.
            if (this.Settings.Criteria == FilterCriteria.Reference && tbRef.Tag is ItemReference reference)
            {
                this.Settings.Assignment = new ReferenceAssignment(reference, ParentWindow.ProjectController.Project);
            }
            else if (this.Settings.Criteria != FilterCriteria.Reference)
            {
                // A switch from the reference criterion to, say, Yes drops the reference picked
                // before.
                this.Settings.Assignment = null;
            }

            // Hands the edited object back to the parent editor's column mapping settings.
            ParentEditor.Settings.FilterSettings = this.Settings;
        }

        /// <summary>
        /// Refreshes the enabled state of btnRef and tbRef each time the selection changes.
        /// </summary>
        private void cbFilterCriteria_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            FilterReferenceBox.Handle(ParentEditor, ShowValueInput);
        }

        private void btnRef_Click(object sender, RoutedEventArgs e)
        {
            // Only BoolDataObject items can be picked. Any current reference is passed to the dialog; on
            // cancel it stays.
            FilterReferenceBox.Handle(ParentEditor, () => FilterReferenceBox.Pick(tbRef, ParentEditor, typeof(BoolDataObject)));
        }
    }
}
