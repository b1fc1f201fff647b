/*
 * Builds WPF context menus from a flat list of entries in which null marks a separator.
 * BuildContextMenu walks the list and asks each entry for its MenuItem, and entries build their
 * sub entries the same way, recursively. Subclasses replace the built item with one holding a text
 * box, an editable combo box or colour swatches. The text box and combo box entries close the
 * surrounding menu themselves by walking up to the ContextMenu. Every build creates new controls,
 * so one builder or entry can produce several menus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GUIToolbox.Handlers;

namespace Framework.GUI.ContextMenu
{
    /// <summary>
    /// Collects menu entries and separators in order and builds a WPF context menu from them.
    /// </summary>
    public class ContextMenuBuilder
    {
        // A null entry stands for a separator.
        private readonly List<ContextMenuItem> _Items = new List<ContextMenuItem>();

        /// <summary>
        /// A null item is stored as is and later becomes a separator.
        /// </summary>
        public void AddItem(ContextMenuItem item)
        {
            _Items.Add(item);
        }

        public void AddSeparator()
        {
            _Items.Add(null);
        }

        /// <summary>
        /// Entries appear in the order they were added; an empty builder gives an empty menu.
        /// </summary>
        public System.Windows.Controls.ContextMenu BuildContextMenu()
        {
            var menu = new System.Windows.Controls.ContextMenu();
            foreach (var item in _Items)
            {
                menu.Items.Add(item == null ? new Separator() : item.BuildMenuItem());
            }
            return menu;
        }
    }

    /// <summary>
    /// One menu entry: text, icon (name for the IconHandler), action on click, optional sub entries.
    /// </summary>
    public class ContextMenuItem
    {
        public string Header { get; set; }

        public string IconName { get; set; }

        public Action Action { get; set; }

        /// <summary>
        /// Entries are enabled unless this is set to false before building.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// This is only text shown next to the header; WPF does not bind a key from it.
        /// </summary>
        public string InputGestureText { get; set; }

        // A null entry stands for a separator.
        protected List<ContextMenuItem> SubItems { get; } = new List<ContextMenuItem>();

        public ContextMenuItem(string header) : this(header, null, null) { }

        public ContextMenuItem(string header, string iconName) : this(header, iconName, null) { }

        /// <summary>
        /// Header, icon name and action may each be left null.
        /// </summary>
        public ContextMenuItem(string header, string iconName, Action action)
        {
            Header = header;
            IconName = iconName;
            Action = action;
        }

        /// <summary>
        /// A null sub entry becomes a separator in the sub menu.
        /// </summary>
        public void AddSubItem(ContextMenuItem item)
        {
            SubItems.Add(item);
        }

        public void AddSeparator()
        {
            SubItems.Add(null);
        }

        /// <summary>
        /// Properties are read at build time, so later changes do not reach an item that is already
        /// built.
        /// </summary>
        internal virtual MenuItem BuildMenuItem()
        {
            var menuItem = new MenuItem
            {
                Header = Header,
                IsEnabled = Enabled,
                InputGestureText = InputGestureText,
                Icon = CreateIcon(IconName),
            };

            foreach (var sub in SubItems)
            {
                menuItem.Items.Add(sub == null ? new Separator() : sub.BuildMenuItem());
            }

            // Only entries without sub entries run an action; a parent just opens its sub menu.
            if (SubItems.Count == 0 && Action != null)
            {
                menuItem.Click += (s, e) => Action();
            }

            return menuItem;
        }

        /// <summary>
        /// A missing image gives no icon at all; a found image is shown at 16 by 16.
        /// </summary>
        protected static Image CreateIcon(string iconName)
        {
            var source = IconHandler.ImageSource(iconName);
            return source == null ? null : new Image { Source = source, Width = 16, Height = 16 };
        }
    }

    /// <summary>
    /// A menu entry holding a text box; Enter hands the text to the action and closes the menu.
    /// </summary>
    public class ContextMenuTextEditItem : ContextMenuItem
    {
        public string Text { get; set; }

        public Action<string> TextAction { get; set; }

        /// <summary>
        /// The base entry gets no header text because the text box takes its place.
        /// </summary>
        public ContextMenuTextEditItem(string iconName, string text, Action<string> textAction) : base(null, iconName)
        {
            Text = text;
            TextAction = textAction;
        }

        internal override MenuItem BuildMenuItem()
        {
            var textBox = new TextBox { Text = Text, MinWidth = 150 };
            // StaysOpenOnClick keeps the menu open while the user clicks into the box to type.
            var menuItem = new MenuItem
            {
                Header = textBox,
                IsEnabled = Enabled,
                Icon = CreateIcon(IconName),
                StaysOpenOnClick = true,
            };
            textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    // Marking the key as handled keeps Enter from being handled again further up.
                    e.Handled = true;
                    TextAction?.Invoke(textBox.Text);
                    // The menu has to be closed by hand because it stays open on clicks.
                    CloseMenu(menuItem);
                }
            };
            return menuItem;
        }

        /// <summary>
        /// Walks up from the element until it reaches a ContextMenu, taking the logical parent and
        /// falling back to the visual parent where there is none. If no ContextMenu is found, the
        /// walk ends at null and nothing is closed.
        /// </summary>
        internal static void CloseMenu(FrameworkElement element)
        {
            DependencyObject current = element;
            while (current != null && current is not System.Windows.Controls.ContextMenu)
            {
                current = LogicalTreeHelper.GetParent(current) ?? VisualTreeHelper.GetParent(current);
            }
            if (current is System.Windows.Controls.ContextMenu menu)
                menu.IsOpen = false;
        }
    }

    /// <summary>
    /// A menu entry holding an editable combo box with the current value; Enter or picking an entry
    /// hands the value to the action.
    /// </summary>
    public class ContextMenuComboBoxItem : ContextMenuItem
    {
        public string Value { get; set; }

        /// <summary>
        /// Values are copied into the combo box when it is built, so they must be filled before
        /// BuildMenuItem.
        /// </summary>
        public List<string> Values { get; } = new List<string>();

        public Action<string> ValueAction { get; set; }

        public ContextMenuComboBoxItem(string iconName, string value, Action<string> valueAction) : base(null, iconName)
        {
            Value = value;
            ValueAction = valueAction;
        }

        internal override MenuItem BuildMenuItem()
        {
            var comboBox = new ComboBox { IsEditable = true, MinWidth = 150 };
            foreach (var v in Values)
                comboBox.Items.Add(v);
            // The text is set after the items, so the box shows the current value even when it is
            // not one of them.
            comboBox.Text = Value;

            var menuItem = new MenuItem
            {
                Header = comboBox,
                IsEnabled = Enabled,
                Icon = CreateIcon(IconName),
                StaysOpenOnClick = true,
            };
            // Enter hands over whatever is typed, including a value that is not in the list.
            comboBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    ValueAction?.Invoke(comboBox.Text);
                    ContextMenuTextEditItem.CloseMenu(menuItem);
                }
            };
            // These handlers are attached only after the items and text are set, so setting up the
            // box never reaches ValueAction. Picking a string entry hands it over and closes the
            // menu.
            comboBox.SelectionChanged += (s, e) =>
            {
                if (comboBox.SelectedItem is string selected)
                {
                    ValueAction?.Invoke(selected);
                    ContextMenuTextEditItem.CloseMenu(menuItem);
                }
            };
            return menuItem;
        }
    }

    /// <summary>
    /// A menu entry whose sub menu offers the colours of the selected palette plus transparent; picking one
    /// hands the colour to the action.
    /// </summary>
    public class ContextMenuColorEditItem : ContextMenuItem
    {
        public Color Color { get; set; }

        public Action<Color> ColorAction { get; set; }

        /// <summary>
        /// The entry has no header text and no icon; a swatch of the current colour serves as its
        /// header.
        /// </summary>
        public ContextMenuColorEditItem(Color color, Action<Color> colorAction) : base(null, null)
        {
            Color = color;
            ColorAction = colorAction;
        }

        internal override MenuItem BuildMenuItem()
        {
            var menuItem = new MenuItem
            {
                Header = Swatch(Color, false),
                IsEnabled = Enabled,
            };

            // Transparent is always offered first, followed by the palette's colours in order.
            var colors = new List<Color> { Colors.Transparent };
            // A new ColorHandler is asked on each build; without a palette or its colours, only
            // transparent is offered.
            var palette = new ColorHandler().GetSelectedPalette();
            if (palette?.Colors != null)
            {
                var converter = new GUIToolbox.Converter.ColorContainerConverter();
                foreach (var container in palette.Colors)
                    colors.Add(converter.ColorFromContainer(container));
            }

            foreach (var c in colors)
            {
                // Each click handler captures its own colour.
                var color = c;
                // Every entry equal to the current colour gets the thick frame; if the current
                // colour is not offered, none does.
                var colorItem = new MenuItem
                {
                    Header = Swatch(color, color == Color),
                };
                // Picking a colour hands it over; unlike the text and combo box entries, this
                // handler does not call CloseMenu.
                colorItem.Click += (s, e) => ColorAction?.Invoke(color);
                menuItem.Items.Add(colorItem);
            }

            return menuItem;
        }

        /// <summary>
        /// A colour field of the menu; the current colour has a thicker black frame.
        /// </summary>
        private static Border Swatch(Color color, bool current)
        {
            // Each swatch is 60 by 14; the current one has a black frame 2 wide, the others a gray
            // frame 1 wide.
            return new Border
            {
                Width = 60,
                Height = 14,
                BorderThickness = new Thickness(current ? 2 : 1),
                BorderBrush = current ? Brushes.Black : Brushes.Gray,
                Background = new SolidColorBrush(color),
            };
        }
    }
}
