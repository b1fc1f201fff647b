using System;
using System.Windows.Controls;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls.AggregateSettingsEditors
{
    /// <summary>
    /// Edits the aggregate of a long or decimal column (LongAggregateSettings or DecimalAggregateSettings) in place.
    /// The choice is written back by UpdateSettings, which ColumnMappingEditor calls by reflection.
    /// </summary>
    public partial class NumberAggregateSettingsEditor : UserControl
    {
        public NumberAggregateSettings Settings { get; private set; }

        public NumberAggregateSettingsEditor(NumberAggregateSettings settings)
        {
            InitializeComponent();

            this.Settings = settings;

            SetupControl();
        }

        private void SetupControl()
        {
            txtAggregate.Text = Application.LanguageHandler.AllText.Labels.T_AggregateFunction;

            var aggregates = (NumberAggregateSettings.AggregateTypes[])Enum.GetValues(typeof(NumberAggregateSettings.AggregateTypes));

            ComboBoxEditTags.Fill(cbAggregate, aggregates, a => new LongAggregateSettings(a).GetSettingsDisplayString(), Settings.Aggregate);
        }

        /// <summary>
        /// Writes the chosen aggregate into the settings; without a choice the settings stay as they are.
        /// </summary>
        public void UpdateSettings()
        {
            this.Settings.Aggregate = ComboBoxEditTags.Chosen(cbAggregate, this.Settings.Aggregate);
        }
    }
}
