using System;
using System.Collections.Generic;
using DevExpress.Xpf.Editors;

namespace Framework.GUI.Controls
{
    /// <summary>
    /// Fills, preselects and reads combo boxes whose items carry their value in Tag (the aggregate
    /// and filter settings editors).
    /// </summary>
    internal static class ComboBoxEditTags
    {
        /// <summary>
        /// Adds one item per value, preselects current and makes the text read-only.
        /// </summary>
        public static void Fill<T>(ComboBoxEdit combo, IEnumerable<T> values, Func<T, string> label, T current) where T : struct, Enum
        {
            foreach (var value in values)
            {
                combo.Items.Add(new ComboBoxEditItem() { Content = label(value), Tag = value });
            }

            Select(combo, current);
            combo.IsTextEditable = false;
        }

        /// <summary>
        /// Selects the item whose Tag is value; if no item matches, none is selected (-1).
        /// </summary>
        public static void Select<T>(ComboBoxEdit combo, T value) where T : struct, Enum
        {
            int selIndex = -1;
            int i = 0;
            foreach (ComboBoxEditItem item in combo.Items)
            {
                if (item.Tag is T tag && EqualityComparer<T>.Default.Equals(tag, value))
                {
                    selIndex = i;
                    break;
                }
                i++;
            }

            combo.SelectedIndex = selIndex;
        }

        /// <summary>
        /// The value of the chosen item; without a choice the current one (the settings stay as they are).
        /// </summary>
        public static T Chosen<T>(ComboBoxEdit combo, T current) where T : struct, Enum
        {
            return combo.SelectedItem is ComboBoxEditItem item ? (T)item.Tag : current;
        }
    }
}
