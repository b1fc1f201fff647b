/*
 * Holds a serializable sort mode (ascending, descending or none) and turns it into a short,
 * bracketed, localized label; ColumnSortSettingsContainer pairs a column name with such a mode.
 */
using System;
using System.Xml.Serialization;
using ApplicationLogic.Helper;
using ApplicationLogic.DataObjects;

namespace ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort
{
    [Serializable]
    public class SortSettings
    {
        /// <summary>
        /// The nested enum gets its own XML type name, SortSettingsMode, in serialized output.
        /// </summary>
        [XmlType("SortSettingsMode")]
        public enum SortMode
        {
            Ascending,
            Descending,
            // no sorting (the tree resets the sort settings of a copied sort app to it)
            None
        };

        /// <summary>
        /// Ascending is the enum's zero value, so a new SortSettings starts ascending unless Mode
        /// is set.
        /// </summary>
        public SortMode Mode { get; set; }


        public SortSettings()
        {

        }

        /// <summary>
        /// Returns a short localized label in brackets, or "[N/A]" for a value outside the enum.
        /// </summary>
        public String GetSettingsDisplayString()
        {
            String sortModeString = "";
            switch (Mode)
            {
                case SortMode.Ascending:
                    sortModeString =
                        String.Format("[{0}]", Application.LanguageHandler.AllText.Labels.T_SortAsc_ShortDisplay);
                    break;
                case SortMode.Descending:
                    sortModeString =
                        String.Format("[{0}]", Application.LanguageHandler.AllText.Labels.T_SortDesc_ShortDisplay);
                    break;
                // Mode None also lands here and shows "[N/A]", not just values outside the enum.
                default:
                    sortModeString = "[N/A]";
                    break;

            }

            return sortModeString;
        }

    }

    public class ColumnSortSettingsContainer
    {
        public SortSettings.SortMode Mode { get; set; }
        public String ColumnName { get; set; }

        /// <summary>
        /// Stores the name and mode as given, with no null or empty check on the name.
        /// </summary>
        public ColumnSortSettingsContainer(String psColName, SortSettings.SortMode penMode)
        {
            Mode = penMode;
            ColumnName = psColName;
        }
    }
}
