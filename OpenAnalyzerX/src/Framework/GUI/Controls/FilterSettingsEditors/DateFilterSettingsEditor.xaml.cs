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
using FilterCriteria = ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.DateFilterSettings.FilterCriteria;

namespace Framework.GUI.Controls.FilterSettingsEditors
{
    public partial class DateFilterSettingsEditor : UserControl
    {
        /// <summary>
        /// Edits a DateFilterSettings in place. Day of week (0 = Sunday), month and day of month
        /// compare against a number, the other value criteria against a date. Which kind of
        /// assignment is saved depends on tbRef.Tag, not on which toggle button is checked.
        /// </summary>
        public DateFilterSettings Settings { get; private set; }
        public ColumnMappingEditor ParentEditor { get; private set; }
        public MainWindow ParentWindow => ParentEditor.ParentDialog.MainWin;

        public DateFilterSettingsEditor(DateFilterSettings settings, ColumnMappingEditor parent)
        {
            InitializeComponent();

            this.Settings = settings;
            this.ParentEditor = parent;

            SetupControl();
        }

        private static bool IsNumberCriteria(FilterCriteria criteria)
        {
            return criteria == FilterCriteria.DayOfWeek || criteria == FilterCriteria.Month || criteria == FilterCriteria.DayOfMonth;
        }

        private static bool IsCriteriaWithoutValue(FilterCriteria criteria)
        {
            return criteria == FilterCriteria.EndOfMonth || criteria == FilterCriteria.Null || criteria == FilterCriteria.NotNull;
        }

        private void SetupControl()
        {
            FilterReferenceBox.Setup(txtCriterium, txtCompareValue1, btnVal, btnRef);

            var labels = Application.LanguageHandler.AllText.Labels;
            AddCriteria(labels.T_Equals, FilterCriteria.Equal);
            AddCriteria(labels.T_NotEquals, FilterCriteria.NotEqual);
            AddCriteria(labels.T_BeforeDate, FilterCriteria.BeforeExclusive);
            AddCriteria(labels.T_UpToDate, FilterCriteria.BeforeIncusive);
            AddCriteria(labels.T_AfterDate, FilterCriteria.AfterExclusive);
            AddCriteria(labels.T_FromDate, FilterCriteria.AfterInclusive);
            AddCriteria(labels.T_DayOfWeek, FilterCriteria.DayOfWeek);
            AddCriteria(labels.T_Month, FilterCriteria.Month);
            AddCriteria(labels.T_DayOfMonth, FilterCriteria.DayOfMonth);
            AddCriteria(labels.T_EndOfMonth, FilterCriteria.EndOfMonth);
            AddCriteria(labels.T_Null, FilterCriteria.Null);
            AddCriteria(labels.T_NotNull, FilterCriteria.NotNull);

            // Restores the reference mode, else the value.
            if (!FilterReferenceBox.Restore(tbRef, this.Settings.Assignment, btnVal, btnRef, ParentEditor))
            {
                // The number is read only for number criteria: a date compare value is no number.
                if (IsNumberCriteria(this.Settings.Criteria))
                    this.seCompareNumber.EditValue = this.Settings.CompareNumber;
                else if (this.Settings.Assignment?.FirstAssignedDataObject?.Value != null)
                    this.dpCompareValue.SelectedDate = this.Settings.CompareValue;
            }

            ComboBoxEditTags.Select(cbFilterCriteria, this.Settings.Criteria);
            cbFilterCriteria.IsTextEditable = false;
            ShowValueInput();
        }

        private void AddCriteria(string label, FilterCriteria criteria)
        {
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = label, Tag = criteria });
        }

        private FilterCriteria? SelectedCriteria => (cbFilterCriteria.SelectedItem as ComboBoxEditItem)?.Tag as FilterCriteria?;

        /// <summary>
        /// Shows the reference box in reference mode, else the number box for number criteria and
        /// the date box for the others; criteria without a compare value disable the inputs.
        /// </summary>
        private void ShowValueInput()
        {
            var criteria = SelectedCriteria;
            bool refMode = btnRef.IsChecked == true;
            bool numberMode = criteria.HasValue && IsNumberCriteria(criteria.Value);

            tbRef.Visibility = refMode ? Visibility.Visible : Visibility.Collapsed;
            seCompareNumber.Visibility = !refMode && numberMode ? Visibility.Visible : Visibility.Collapsed;
            dpCompareValue.Visibility = !refMode && !numberMode ? Visibility.Visible : Visibility.Collapsed;

            bool enabled = !(criteria.HasValue && IsCriteriaWithoutValue(criteria.Value));
            dpCompareValue.IsEnabled = enabled;
            seCompareNumber.IsEnabled = enabled;
            tbRef.IsEnabled = enabled;
            btnRef.IsEnabled = enabled;
            btnVal.IsEnabled = enabled;
        }

        public void UpdateSettings()
        {
            ComboBoxEditItem item = cbFilterCriteria.SelectedItem as ComboBoxEditItem;
            this.Settings.Criteria = (FilterCriteria)item.Tag;

            // A non-null Tag means a reference was picked. btnVal_Click clears Tag, so a typed
            // value is saved instead; an empty date box gives today.
            if (tbRef.Tag is ItemReference reference)
            {
                this.Settings.Assignment = new ReferenceAssignment(reference, ParentWindow.ProjectController.Project);
            }
            else if (IsNumberCriteria(this.Settings.Criteria))
            {
                this.Settings.CompareNumber = Convert.ToInt32(seCompareNumber.Value);
            }
            else
            {
                this.Settings.CompareValue = dpCompareValue.SelectedDate ?? DateTime.Today;
            }

            // Hands the edited object back to the parent editor's column mapping settings.
            ParentEditor.Settings.FilterSettings = this.Settings;
        }

        private void cbFilterCriteria_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            FilterReferenceBox.Handle(ParentEditor, ShowValueInput);
        }

        private void btnRef_Click(object sender, RoutedEventArgs e)
        {
            // Number criteria pick a number, the others a date. Any current reference is passed to the dialog.
            var criteria = SelectedCriteria;
            Type dataType = criteria.HasValue && IsNumberCriteria(criteria.Value) ? typeof(NumberDataObject) : typeof(DateDataObject);
            FilterReferenceBox.Handle(ParentEditor, () => FilterReferenceBox.ReferenceMode(tbRef, btnVal, btnRef, ShowValueInput, ParentEditor, dataType));
        }

        private void btnVal_Click(object sender, RoutedEventArgs e)
        {
            FilterReferenceBox.Handle(ParentEditor, () => FilterReferenceBox.ValueMode(tbRef, btnVal, btnRef, ShowValueInput));
        }
    }
}
