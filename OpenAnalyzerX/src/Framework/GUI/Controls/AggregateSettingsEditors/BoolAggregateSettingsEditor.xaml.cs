using System;
using System.Windows.Controls;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls.AggregateSettingsEditors
{
    /// <summary>
    /// Edits the aggregate of a bool column in place.
    /// The choice is written back by UpdateSettings, which ColumnMappingEditor calls by reflection.
    /// </summary>
    public partial class BoolAggregateSettingsEditor : UserControl
    {
        public BoolAggregateSettings Settings { get; private set; }

        public BoolAggregateSettingsEditor(BoolAggregateSettings settings)
        {
            InitializeComponent();

            this.Settings = settings;

            SetupControl();
        }

        private void SetupControl()
        {
            txtAggregate.Text = Application.LanguageHandler.AllText.Labels.T_AggregateFunction;

            var aggregates = (BoolAggregateSettings.AggregateTypes[])Enum.GetValues(typeof(BoolAggregateSettings.AggregateTypes));

            ComboBoxEditTags.Fill(cbAggregate, aggregates, a => new BoolAggregateSettings(a).GetSettingsDisplayString(), Settings.Aggregate);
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
