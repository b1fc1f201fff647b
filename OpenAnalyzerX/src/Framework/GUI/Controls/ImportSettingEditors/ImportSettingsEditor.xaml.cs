/*
 * Fills a type dropdown with seven destination types and shows the stored type, data format and
 * culture of one ImportMappingSettings. UpdateSettings, called by the owner, writes the type and
 * format back into the same object, and the culture is only displayed.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;
using DevExpress.Xpf.Editors;
using Application = ApplicationLogic.Application;
using DataType = Database.DatabaseDataModel.DataType;

namespace Framework.GUI.Controls.ImportSettingEditors
{
    /// <summary>
    /// Edits the destination type and data format of one imported column (ImportMappingSettings) in place.
    /// The culture the source values are read with is shown; without one the line stays hidden.
    /// </summary>
    public partial class ImportSettingsEditor : UserControl
    {
        public ImportMappingSettings Settings { get; private set; }
        /// <summary>
        /// Never written back; when it is null, SetupControl collapses both culture text blocks.
        /// </summary>
        public CultureInfo UsedCultureInfo { get; private set; }

        public ImportSettingsEditor(ImportMappingSettings settings, CultureInfo usedCultureInfo)
        {
            InitializeComponent();

            this.Settings = settings;
            this.UsedCultureInfo = usedCultureInfo;

            SetupControl();
        }

        private void SetupControl()
        {
            txtDataType.Text = Application.LanguageHandler.AllText.Labels.T_DataType;
            txtDataFormat.Text = Application.LanguageHandler.AllText.Labels.T_ColumnDataFormat;
            txtCulture.Text = Application.LanguageHandler.AllText.Labels.T_CultureName;

            // Each item carries its DataType in Tag, which ComboBoxEditTags uses to select the
            // stored type and to read the chosen one.
            cbDataType.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_Text, Tag = DataType.Text });
            cbDataType.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_WholeNumber, Tag = DataType.WholeNumber });
            cbDataType.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_RealNumber, Tag = DataType.RealNumber });
            cbDataType.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_Boolean, Tag = DataType.Bool });
            cbDataType.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_Date, Tag = DataType.Date });
            cbDataType.Items.Add(new ComboBoxEditItem() { Content = Application.LanguageHandler.AllText.Labels.T_Time, Tag = DataType.Time });
            // This label is fixed text, not taken from the language handler.
            cbDataType.Items.Add(new ComboBoxEditItem() { Content = "GUID", Tag = DataType.Guid });

            // Selection happens after all seven items are added so the stored type can be matched.
            ComboBoxEditTags.Select(cbDataType, Settings.DestinationType);
            cbDataType.IsTextEditable = false;

            // A null format shows as an empty box, and UpdateSettings turns a blank box back into
            // null.
            tbDataFormat.Text = Settings.DataFormat;

            if (UsedCultureInfo != null)
            {
                txtCultureName.Text = UsedCultureInfo.Name;
            }
            else
            {
                txtCulture.Visibility = Visibility.Collapsed;
                txtCultureName.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Writes the chosen type and the format (blank gives null, meaning no format) into the settings.
        /// </summary>
        public void UpdateSettings()
        {
            this.Settings.DestinationType = ComboBoxEditTags.Chosen(cbDataType, this.Settings.DestinationType);

            // For example, "  yyyy-MM-dd " is stored as "yyyy-MM-dd", and a box holding only
            // spaces is stored as null.
            this.Settings.DataFormat = string.IsNullOrWhiteSpace(tbDataFormat.Text) ? null : tbDataFormat.Text.Trim();
        }
    }
}
