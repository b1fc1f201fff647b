using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GUIToolbox.Handlers;

namespace Framework.GUI.ContextMenu
{
    /// <summary>
    /// One entry of a context menu: text, icon (IconHandler name), shortcut text and the action it runs; an entry
    /// without action can hold sub entries. Other kinds of entries derive from it and build their own control.
    /// </summary>
    public class ContextMenuItem
    {
        public string Header { get; set; }
        public string IconName { get; set; }
        public Action Action { get; set; }
        public string InputGestureText { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Sub entries; null stands for a separator.
        /// </summary>
        public List<ContextMenuItem> SubItems { get; } = new List<ContextMenuItem>();

        public ContextMenuItem(string header, string iconName = null, Action action = null)
        {
            Header = header;
            IconName = iconName;
            Action = action;
        }

        public void AddSubItem(ContextMenuItem item)
        {
            SubItems.Add(item);
        }

        public void AddSeparator()
        {
            SubItems.Add(null);
        }

        /// <summary>
        /// The WPF menu entry with its sub entries.
        /// </summary>
        public virtual Control BuildMenuItem()
        {
            MenuItem menuItem = new MenuItem { Header = Header, InputGestureText = InputGestureText ?? string.Empty, IsEnabled = Enabled };
            if (!string.IsNullOrWhiteSpace(IconName))
            {
                var icon = IconHandler.ImageSource(IconName);
                if (icon != null) menuItem.Icon = new Image { Source = icon, Width = 16, Height = 16 };
            }
            if (Action != null)
                menuItem.Click += (s, e) => Action();
            foreach (ContextMenuItem subItem in SubItems)
                menuItem.Items.Add(subItem == null ? new Separator() : subItem.BuildMenuItem());
            return menuItem;
        }
    }

    /// <summary>
    /// Collects entries and separators and builds the WPF context menu from them.
    /// </summary>
    public class ContextMenuBuilder
    {
        private readonly List<ContextMenuItem> _items = new List<ContextMenuItem>();

        public void AddItem(ContextMenuItem item)
        {
            _items.Add(item);
        }

        public void AddSeparator()
        {
            _items.Add(null);
        }

        public System.Windows.Controls.ContextMenu BuildContextMenu()
        {
            System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu();
            foreach (ContextMenuItem item in _items)
                menu.Items.Add(item == null ? new Separator() : item.BuildMenuItem());
            return menu;
        }
    }
}
