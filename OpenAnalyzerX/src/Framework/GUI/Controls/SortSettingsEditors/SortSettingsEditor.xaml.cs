/*
 * Shows a two-item combo box of localized ascending and descending labels, each tagged with its
 * SortSettings.SortMode, and preselects the current mode. UpdateSettings writes the choice into
 * the same SortSettings object and attaches it to the parent ColumnMappingEditor's settings.
 */
using System.Windows.Controls;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using DevExpress.Xpf.Editors;
using Framework.GUI.Controls.DataObjectEditors;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls.SortSettingsEditors
{
    /// <summary>
    /// Edits the sort direction of one column (SortSettings) in place.
    /// </summary>
    public partial class SortSettingsEditor : UserControl
    {
        public SortSettings Settings { get; private set; }
        public ColumnMappingEditor ParentEditor { get; private set; }

        public SortSettingsEditor(SortSettings settings, ColumnMappingEditor parent)
        {
            InitializeComponent();

            this.Settings = settings;
            this.ParentEditor = parent;

            SetupControl();
        }

        private void SetupControl()
        {
            txtSortMode.Text = Application.LanguageHandler.AllText.Labels.T_SortMode;

            cbSortMode.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_SortAsc_Short, Tag = SortSettings.SortMode.Ascending });
            cbSortMode.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_SortDesc_Short, Tag = SortSettings.SortMode.Descending });

            // The index follows the insertion order above: Descending maps to 1, and any other
            // mode falls back to 0 (Ascending).
            cbSortMode.SelectedIndex = this.Settings.Mode == SortSettings.SortMode.Descending ? 1 : 0;
            cbSortMode.IsTextEditable = false;
        }

        /// <summary>
        /// Writes the chosen direction and hands the settings back to the parent editor's column mapping
        /// settings.
        /// </summary>
        public void UpdateSettings()
        {
            this.Settings.Mode = ComboBoxEditTags.Chosen(cbSortMode, this.Settings.Mode);

            // Settings is changed in place and then assigned, so the parent ends up referring to
            // this same instance even if it held another before.
            ParentEditor.Settings.SortSettings = this.Settings;
        }
    }
}
