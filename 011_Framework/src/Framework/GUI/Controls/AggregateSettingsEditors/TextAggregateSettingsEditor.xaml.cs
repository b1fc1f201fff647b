using System;
using System.Windows.Controls;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using DevExpress.Xpf.Editors;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls.AggregateSettingsEditors
{
    /// <summary>
    /// Edits the aggregate of a text column in place.
    /// The choice is written back by UpdateSettings, which ColumnMappingEditor calls by reflection.
    /// </summary>
    public partial class TextAggregateSettingsEditor : UserControl
    {
        public TextAggregateSettings Settings { get; private set; }

        public TextAggregateSettingsEditor(TextAggregateSettings settings)
        {
            InitializeComponent();

            this.Settings = settings;

            SetupControl();
        }

        private void SetupControl()
        {
            txtAggregate.Text = Application.LanguageHandler.AllText.Labels.T_AggregateFunction;

            var aggregates = (TextAggregateSettings.AggregateTypes[])Enum.GetValues(typeof(TextAggregateSettings.AggregateTypes));

            foreach (var aggregate in aggregates)
            {
                cbAggregate.Items.Add(new ComboBoxEditItem() { Content = new TextAggregateSettings(aggregate).GetSettingsDisplayString(), Tag = aggregate });
            }

            // Preselects the stored aggregate; an unknown value leaves no selection.
            int i = 0;
            foreach (ComboBoxEditItem item in cbAggregate.Items)
            {
                if (item.Tag is TextAggregateSettings.AggregateTypes aggregate && aggregate == Settings.Aggregate)
                {
                    cbAggregate.SelectedIndex = i;
                    break;
                }
                i++;
            }
            cbAggregate.IsTextEditable = false;
        }

        /// <summary>
        /// Writes the chosen aggregate into the settings; without a choice the settings stay as they are.
        /// </summary>
        public void UpdateSettings()
        {
            if (cbAggregate.SelectedItem is ComboBoxEditItem item)
            {
                this.Settings.Aggregate = (TextAggregateSettings.AggregateTypes)item.Tag;
            }
        }
    }
}
