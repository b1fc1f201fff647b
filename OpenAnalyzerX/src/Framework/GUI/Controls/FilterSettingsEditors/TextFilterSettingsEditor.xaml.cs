/*
 * Lets the user edit one TextFilterSettings through a criterion dropdown, case and trim check
 * boxes, and one compare input: a text box, a number box for length criteria, or a reference box.
 * The constructor loads the stored values into the controls, and the owner later calls
 * UpdateSettings to write them back. btnRef and btnVal switch between reference and value mode
 * through the shared FilterReferenceBox helpers, and the Tag they leave on tbRef is what
 * UpdateSettings reads. ShowValueInput runs again after every criterion or mode change, so
 * visibility and enabling always follow both.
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
using FilterCriteria = ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TextFilterSettings.FilterCriteria;

namespace Framework.GUI.Controls.FilterSettingsEditors
{
    public partial class TextFilterSettingsEditor : UserControl
    {
        /// <summary>
        /// Edits a TextFilterSettings in place. Length criteria compare against a number, the
        /// other value criteria against a text; which kind of assignment is saved depends on
        /// tbRef.Tag, not on which toggle button is checked.
        /// </summary>
        public TextFilterSettings Settings { get; private set; }
        public ColumnMappingEditor ParentEditor { get; private set; }
        /// <summary>
        /// Resolved afresh on each read through the parent dialog; only UpdateSettings uses it, for
        /// the project that a ReferenceAssignment needs.
        /// </summary>
        public MainWindow ParentWindow => ParentEditor.ParentDialog.MainWin;

        public TextFilterSettingsEditor(TextFilterSettings settings, ColumnMappingEditor parent)
        {
            InitializeComponent();

            this.Settings = settings;
            this.ParentEditor = parent;

            // InitializeComponent must run first because it creates the named controls, and
            // SetupControl reads Settings and ParentEditor, so both are assigned before it.
            SetupControl();
        }

        /// <summary>
        /// Keep this list in step with the length entries added in SetupControl; these four
        /// criteria switch the compare input to the number box and the reference picker to
        /// NumberDataObject items.
        /// </summary>
        private static bool IsLengthCriteria(FilterCriteria criteria)
        {
            return criteria == FilterCriteria.LengthEquals || criteria == FilterCriteria.LengthEqualsNot ||
                   criteria == FilterCriteria.LongerThan || criteria == FilterCriteria.ShorterThan;
        }

        /// <summary>
        /// These six criteria compare with nothing, so ShowValueInput disables every input while
        /// one of them is selected.
        /// </summary>
        private static bool IsCriteriaWithoutValue(FilterCriteria criteria)
        {
            return criteria == FilterCriteria.Null || criteria == FilterCriteria.NotNull ||
                   criteria == FilterCriteria.IsNumeric || criteria == FilterCriteria.IsNotNumeric ||
                   criteria == FilterCriteria.IsDate || criteria == FilterCriteria.IsNotDate;
        }

        private void SetupControl()
        {
            FilterReferenceBox.Setup(txtCriterium, txtCompareValue1, btnVal, btnRef);
            chkCaseSensitive.Content = Application.LanguageHandler.AllText.Labels.T_CaseSensitve;
            chkTrimText.Content = Application.LanguageHandler.AllText.Labels.T_TrimText;

            // WildCard and Condition have no filter function in TextFilterSettings and are not offered.
            var labels = Application.LanguageHandler.AllText.Labels;
            // The order of these calls is the order of the dropdown; each item carries its
            // criterion in Tag, which is how SelectedCriteria and UpdateSettings read it back.
            AddCriteria(labels.T_Equals, FilterCriteria.Equal);
            AddCriteria(labels.T_NotEquals, FilterCriteria.NotEqual);
            AddCriteria(labels.T_Contains, FilterCriteria.Contains);
            AddCriteria(labels.T_ContainsNot, FilterCriteria.ContainsNot);
            AddCriteria(labels.T_StartsWith, FilterCriteria.StartsWith);
            AddCriteria(labels.T_NotStartsWith, FilterCriteria.NotStartsWith);
            AddCriteria(labels.T_EndsWith, FilterCriteria.EndsWith);
            AddCriteria(labels.T_NotEndsWith, FilterCriteria.NotEndsWith);
            AddCriteria(labels.T_ContainsTextThatSoundsLike, FilterCriteria.ContainsTextThatSoundsLike);
            AddCriteria(labels.T_DoesNotContainTextThatSoundsLike, FilterCriteria.DoesNotContainTextThatSoundsLike);
            AddCriteria(labels.T_SoundsLike, FilterCriteria.SoundsLike);
            AddCriteria(labels.T_SoundsNotLike, FilterCriteria.SoundsNotLike);
            AddCriteria(labels.T_MatchesPattern, FilterCriteria.Regex);
            AddCriteria(labels.T_LengthEquals, FilterCriteria.LengthEquals);
            AddCriteria(labels.T_LengthNotEquals, FilterCriteria.LengthEqualsNot);
            AddCriteria(labels.T_LongerThan, FilterCriteria.LongerThan);
            AddCriteria(labels.T_ShorterThan, FilterCriteria.ShorterThan);
            AddCriteria(labels.T_Null, FilterCriteria.Null);
            AddCriteria(labels.T_NotNull, FilterCriteria.NotNull);
            AddCriteria(labels.T_IsNumeric, FilterCriteria.IsNumeric);
            AddCriteria(labels.T_IsNotNumeric, FilterCriteria.IsNotNumeric);
            AddCriteria(labels.T_IsDate, FilterCriteria.IsDate);
            AddCriteria(labels.T_IsNotDate, FilterCriteria.IsNotDate);

            // Loaded before the compare value but saved on every UpdateSettings, whatever the
            // mode.
            chkCaseSensitive.IsChecked = this.Settings.CaseSensitive;
            chkTrimText.IsChecked = this.Settings.TrimText;

            // Restores the reference mode, else the value.
            if (!FilterReferenceBox.Restore(tbRef, this.Settings.Assignment, btnVal, btnRef, ParentEditor))
            {
                // The length is read only for length criteria: a text compare value is no number.
                if (IsLengthCriteria(this.Settings.Criteria))
                    this.seCompareLength.EditValue = this.Settings.CompareLength;
                else
                    this.tbCompareValue.Text = this.Settings.CompareValue;
            }

            // Runs after all items are added so the stored criterion can be found among them;
            // ShowValueInput comes last because it reads both this selection and the toggle state
            // Restore set.
            ComboBoxEditTags.Select(cbFilterCriteria, this.Settings.Criteria);
            cbFilterCriteria.IsTextEditable = false;
            ShowValueInput();
        }

        private void AddCriteria(string label, FilterCriteria criteria)
        {
            cbFilterCriteria.Items.Add(new ComboBoxEditItem() { Content = label, Tag = criteria });
        }

        /// <summary>
        /// Null when nothing is selected or the Tag is not a FilterCriteria; in that case
        /// ShowValueInput shows the text box with all inputs enabled.
        /// </summary>
        private FilterCriteria? SelectedCriteria => (cbFilterCriteria.SelectedItem as ComboBoxEditItem)?.Tag as FilterCriteria?;

        /// <summary>
        /// Shows the reference box in reference mode, else the number box for length criteria and
        /// the text box for the others; criteria without a compare value disable the inputs.
        /// </summary>
        private void ShowValueInput()
        {
            var criteria = SelectedCriteria;
            // For example, LongerThan in value mode shows only seCompareLength, while in reference
            // mode both value inputs are collapsed and tbRef is shown.
            bool refMode = btnRef.IsChecked == true;
            bool lengthMode = criteria.HasValue && IsLengthCriteria(criteria.Value);

            tbRef.Visibility = refMode ? Visibility.Visible : Visibility.Collapsed;
            seCompareLength.Visibility = !refMode && lengthMode ? Visibility.Visible : Visibility.Collapsed;
            tbCompareValue.Visibility = !refMode && !lengthMode ? Visibility.Visible : Visibility.Collapsed;

            // With a no-value criterion in reference mode, tbRef stays visible but disabled and
            // btnVal is disabled too, so the mode can only change after another criterion is
            // chosen.
            bool enabled = !(criteria.HasValue && IsCriteriaWithoutValue(criteria.Value));
            tbCompareValue.IsEnabled = enabled;
            seCompareLength.IsEnabled = enabled;
            tbRef.IsEnabled = enabled;
            btnRef.IsEnabled = enabled;
            btnVal.IsEnabled = enabled;
        }

        public void UpdateSettings()
        {
            // The criterion is cast straight from the selected item's Tag, so a criterion must be
            // selected when this is called.
            ComboBoxEditItem item = cbFilterCriteria.SelectedItem as ComboBoxEditItem;
            this.Settings.Criteria = (FilterCriteria)item.Tag;
            // IsChecked is a nullable bool; comparing with true turns an unset state into false.
            this.Settings.CaseSensitive = chkCaseSensitive.IsChecked == true;
            this.Settings.TrimText = chkTrimText.IsChecked == true;

            // A non-null Tag means a reference was picked. btnVal_Click clears Tag, so a typed
            // value is saved instead.
            if (tbRef.Tag is ItemReference reference)
            {
                // Only this branch sets Assignment; the two value branches write CompareLength or
                // CompareValue instead.
                this.Settings.Assignment = new ReferenceAssignment(reference, ParentWindow.ProjectController.Project);
            }
            else if (IsLengthCriteria(this.Settings.Criteria))
            {
                // Convert.ToInt32 rounds a fractional value to the nearest whole number, with
                // halves going to the even one, so 2.5 gives 2 and 3.5 gives 4.
                this.Settings.CompareLength = Convert.ToInt32(seCompareLength.Value);
            }
            else
            {
                // The text is stored as typed, without trimming; a WPF text box gives an empty
                // string, never null, when cleared. Criteria without a value also reach this
                // branch and store whatever the disabled box holds.
                this.Settings.CompareValue = tbCompareValue.Text;
            }

            // Hands the edited object back to the parent editor's column mapping settings.
            ParentEditor.Settings.FilterSettings = this.Settings;
        }

        private void cbFilterCriteria_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // This only redraws the inputs and leaves tbRef.Tag as it is, so a reference picked
            // under a text criterion is kept after switching to a length criterion.
            FilterReferenceBox.Handle(ParentEditor, ShowValueInput);
        }

        private void btnRef_Click(object sender, RoutedEventArgs e)
        {
            // Length criteria pick a number, the others a text. Any current reference is passed to the dialog.
            var criteria = SelectedCriteria;
            // The type is taken from the criterion selected at click time, so the picker offers
            // only items that the criterion can compare with.
            Type dataType = criteria.HasValue && IsLengthCriteria(criteria.Value) ? typeof(NumberDataObject) : typeof(TextDataObject);
            // ReferenceMode checks btnRef and redraws before opening the picker; if the picker is
            // cancelled, the earlier reference stays in tbRef.
            FilterReferenceBox.Handle(ParentEditor, () => FilterReferenceBox.ReferenceMode(tbRef, btnVal, btnRef, ShowValueInput, ParentEditor, dataType));
        }

        private void btnVal_Click(object sender, RoutedEventArgs e)
        {
            // Any error thrown here is shown by the main window instead of leaving the handler.
            FilterReferenceBox.Handle(ParentEditor, () => FilterReferenceBox.ValueMode(tbRef, btnVal, btnRef, ShowValueInput));
        }
    }
}
