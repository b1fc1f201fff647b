using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using auditAnalyzer;
using DevExpress.Xpf.Editors;
using Framework.GUI.Controls.DataObjectEditors;
using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using Microsoft.Win32;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using static ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.NumberFilterSettings;

namespace Framework.GUI.Controls.FilterSettingsEditors
{
    public partial class GuidFilterSettingsEditor : UserControl
    {
        /// <summary>
        /// Identifier filters have no editable settings, so the view is an empty grid. The control
        /// only holds the settings object and its parent editor for the caller.
        /// </summary>
        public GuidFilterSettings Settings { get; private set; }
        public ColumnMappingEditor ParentEditor { get; private set; }

        public GuidFilterSettingsEditor(GuidFilterSettings settings, ColumnMappingEditor parent)
        {
            InitializeComponent();

            this.Settings = settings;
            this.ParentEditor = parent;
        }

        /// <summary>
        /// ColumnMappingEditor.UpdateSettings calls this by reflection on every sub editor; without it
        /// the call failed. The empty view has nothing to take over, so the settings are only handed
        /// back to the parent editor's column mapping settings, as the other filter editors do.
        /// </summary>
        public void UpdateSettings()
        {
            ParentEditor.Settings.FilterSettings = this.Settings;
        }

    }
}
