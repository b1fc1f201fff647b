using System;
using System.Windows.Controls;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls.AggregateSettingsEditors
{
    /// <summary>
    /// Edits the aggregate of a date or time column (DateAggregateSettings or TimeAggregateSettings) in place.
    /// The choice is written back by UpdateSettings, which ColumnMappingEditor calls by reflection.
    /// </summary>
    public partial class DateAggregateSettingsEditor : UserControl
    {
        public DateAggregateSettings Settings { get; private set; }

        public DateAggregateSettingsEditor(DateAggregateSettings settings)
        {
            InitializeComponent();

            this.Settings = settings;

            SetupControl();
        }

        private void SetupControl()
        {
            txtAggregate.Text = Application.LanguageHandler.AllText.Labels.T_AggregateFunction;

            // Time settings only build Earliest, Latest and the null/not-null counts; every other
            // aggregate throws in TimeAggregateSettings.GetAggregate, so only these are offered.
            var aggregates = Settings is TimeAggregateSettings
                ? new[] { DateAggregateSettings.AggregateTypes.Earliest, DateAggregateSettings.AggregateTypes.Latest, DateAggregateSettings.AggregateTypes.Count, DateAggregateSettings.AggregateTypes.CountNull, DateAggregateSettings.AggregateTypes.CountNotNull }
                : (DateAggregateSettings.AggregateTypes[])Enum.GetValues(typeof(DateAggregateSettings.AggregateTypes));

            ComboBoxEditTags.Fill(cbAggregate, aggregates, a => new DateAggregateSettings(a).GetSettingsDisplayString(), Settings.Aggregate);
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
