using System;
using System.Globalization;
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
    public partial class TimeFilterSettingsEditor : UserControl
    {
        /// <summary>
        /// Edits a TimeFilterSettings in place. Only the criteria a time filter shows are offered
        /// (no day, month or end of month). The compare time is typed as text in the current
        /// culture's time format (e.g. 13:45:00). Which kind of assignment is saved depends on
        /// tbRef.Tag, not on which toggle button is checked.
        /// </summary>
        public TimeFilterSettings Settings { get; private set; }
        public ColumnMappingEditor ParentEditor { get; private set; }
        public MainWindow ParentWindow => ParentEditor.ParentDialog.MainWin;

        public TimeFilterSettingsEditor(TimeFilterSettings settings, ColumnMappingEditor parent)
        {
            InitializeComponent();

            this.Settings = settings;
            this.ParentEditor = parent;

            SetupControl();
        }

        private static bool IsCriteriaWithoutValue(FilterCriteria criteria)
        {
            return criteria == FilterCriteria.Null || criteria == FilterCriteria.NotNull;
        }

        private void SetupControl()
        {
            FilterReferenceBox.Setup(txtCriterium, txtCompareValue1, btnVal, btnRef);

            var labels = Application.LanguageHandler.AllText.Labels;
            AddCriteria(labels.T_Equals, FilterCriteria.Equal);
            AddCriteria(labels.T_NotEquals, FilterCriteria.NotEqual);
            AddCriteria(labels.T_Before, FilterCriteria.BeforeExclusive);
            AddCriteria(labels.T_UpTo, FilterCriteria.BeforeIncusive);
            AddCriteria(labels.T_After, FilterCriteria.AfterExclusive);
            AddCriteria(labels.T_From, FilterCriteria.AfterInclusive);
            AddCriteria(labels.T_Null, FilterCriteria.Null);
            AddCriteria(labels.T_NotNull, FilterCriteria.NotNull);

            // Restores the reference mode, else the value.
            if (!FilterReferenceBox.Restore(tbRef, this.Settings.Assignment, btnVal, btnRef, ParentEditor))
                this.tbCompareValue.Text = this.Settings.CompareValue.ToString("T");

            ComboBoxEditTags.Select(cbFilterCriteria, this.Settings.Criteria);
            cbFilterCriteria.IsTextEditable = false;
            ShowValueInput();
        }

        private void AddCriteria(string label, FilterCriteria criteria)
        {
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = label, Tag = criteria });
        }

        private void ShowValueInput()
        {
            var criteria = (cbFilterCriteria.SelectedItem as ComboBoxEditItem)?.Tag as FilterCriteria?;
            bool refMode = btnRef.IsChecked == true;

            tbRef.Visibility = refMode ? Visibility.Visible : Visibility.Collapsed;
            tbCompareValue.Visibility = refMode ? Visibility.Collapsed : Visibility.Visible;

            bool enabled = !(criteria.HasValue && IsCriteriaWithoutValue(criteria.Value));
            tbCompareValue.IsEnabled = enabled;
            tbRef.IsEnabled = enabled;
            btnRef.IsEnabled = enabled;
            btnVal.IsEnabled = enabled;
        }

        /// <summary>
        /// A typed time that does not parse throws, so the dialog shows the error instead of
        /// storing a wrong time.
        /// </summary>
        public void UpdateSettings()
        {
            ComboBoxEditItem item = cbFilterCriteria.SelectedItem as ComboBoxEditItem;
            this.Settings.Criteria = (FilterCriteria)item.Tag;

            if (tbRef.Tag is ItemReference reference)
            {
                this.Settings.Assignment = new ReferenceAssignment(reference, ParentWindow.ProjectController.Project);
            }
            else if (!IsCriteriaWithoutValue(this.Settings.Criteria))
            {
                // Stored on the day after DateTime.MinValue, as TimeFilterSettings itself does.
                var time = TimeSpan.Parse(tbCompareValue.Text.Trim(), CultureInfo.CurrentCulture);
                this.Settings.Assignment = new ValueAssignment(new TimeDataObject(DateTime.MinValue.AddDays(1).Add(time)));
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
            // Only TimeDataObject items can be picked. Any current reference is passed to the dialog.
            FilterReferenceBox.Handle(ParentEditor, () => FilterReferenceBox.ReferenceMode(tbRef, btnVal, btnRef, ShowValueInput, ParentEditor, typeof(TimeDataObject)));
        }

        private void btnVal_Click(object sender, RoutedEventArgs e)
        {
            FilterReferenceBox.Handle(ParentEditor, () => FilterReferenceBox.ValueMode(tbRef, btnVal, btnRef, ShowValueInput));
        }
    }
}
