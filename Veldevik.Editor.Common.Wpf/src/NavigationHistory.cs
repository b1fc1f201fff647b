/*
 * Keeps a most-recent-first list of visited code locations and mirrors a window of it into a
 * drop-down menu with back and forward buttons. `AddToHistory` and `SaveCurrentLocationToHistory`
 * insert entries at index 0, labeled "file:line - text", and skip duplicate labels.
 * `UpdateHistory` sets the current index, picks a window of at most 13 entries around it, rebuilds
 * the menu items when needed, checks the current one and enables or disables the buttons.
 * `lastOffset` remembers where that window started, so a relative menu index can be turned back
 * into a history index.
 */
using System;
using System.Collections.Generic;

using Wpf = System.Windows.Controls;
using System.Windows;
using Veldevik.Common;
using Veldevik.Syntax;
using System.IO;

namespace Veldevik.Editor.Common.Wpf
{
    // NavigationHistory
    /// <summary>
    /// Provides navigation history functionality
    /// </summary>
    public class NavigationHistory
    {
        /// <summary>
        /// The menu window is centred on the current entry, with 13 / 2 = 6 entries before it when
        /// possible.
        /// </summary>
        private const int MaxVisibleHistory = 13;

        // Current history index
        private int currentHistoryIndex = -1;

        // List of navigation history entries - formatted text : location
        private List<KeyValuePair<string, SymbolLocation>> history =
            new List<KeyValuePair<string, SymbolLocation>>();

        /// <summary>
        /// Nesting counter for `BeginUpdate` and `EndUpdate`; only `ClearCurrentHistory` checks it.
        /// </summary>
        private int historyUpdateCount;
        /// <summary>
        /// History index of the first menu item from the last `UpdateHistory`.
        /// </summary>
        private int lastOffset;

        /// <summary>
        /// Gets the next history entry
        /// </summary>
        /// <returns>Index of the next history entry, or -1 if not present</returns>
        public int GetNextHistory(ref KeyValuePair<string, SymbolLocation> pair)
        {
            // Returns the next-older entry without moving the current index. For example, with 5
            // entries and current 2 it returns index 3. It returns -1 at the oldest entry or when
            // nothing is current.
            if (this.currentHistoryIndex >= 0 && currentHistoryIndex < this.history.Count - 1)
            {
                pair = this.history[this.currentHistoryIndex + 1];
                return this.currentHistoryIndex + 1;
            }

            return -1;
        }

        /// <summary>
        /// Gets the previous history entry
        /// </summary>
        /// <returns>Index of the previous history entry, or -1 if not present</returns>
        public int GetPrevHistory(ref KeyValuePair<string, SymbolLocation> pair)
        {
            // Returns the next-newer entry, one index lower; it returns -1 when current is 0 or
            // less.
            if (this.currentHistoryIndex > 0 && currentHistoryIndex < this.history.Count)
            {
                pair = this.history[this.currentHistoryIndex - 1];
                return this.currentHistoryIndex - 1;
            }

            return -1;
        }

        // Add to history
        public void AddToHistory(SymbolLocation location, string text)
        {
            var s = this.GetFormattedHistoryString(location, text);

            // Duplicates are found by the formatted label, so the same file, line and text is kept
            // only once, at its original position.
            foreach (var i in this.history)
            {
                if (String.Compare(i.Key, s) == 0)
                    return;
            }
            this.history.Insert(0, new KeyValuePair<string, SymbolLocation>(s, location));
        }

        public void SaveCurrentLocationToHistory(System.Drawing.Point position, string fileName, string code)
        {
            var loc = new SymbolLocation();
            loc.Column = position.X;
            loc.Line = position.Y;
            loc.FileName = fileName;

            // Long text is cut at the last separator or punctuation at or before index 40. For
            // example, a space at index 25 keeps 25 characters, trimmed. If the scan reaches index
            // 1 or 0 without a match, 40 characters are kept.
            if (code.Length > 40)
            {
                int maxLen = 40;
                for (; maxLen > 0; maxLen--)
                {
                    char ch = code[maxLen];
                    if (char.IsSeparator(ch) || char.IsPunctuation(ch))
                        break;
                }

                maxLen = (maxLen <= 1) ? 40 : maxLen;
                code = code.Substring(0, maxLen).TrimEnd();
            }
            this.AddToHistory(loc, code);
        }

        // Clears navigation history
        public void ClearHistory(System.Windows.Controls.ItemCollection items,
          UIElement backward,
          UIElement backwardMenu,
          UIElement forward,
          RoutedEventHandler action)
        {
            this.history.Clear();
            // With an empty list, the index becomes min(-1, -1) = -1. No item is checked and all
            // three buttons are disabled.
            this.UpdateHistory(items, -1, backward, backwardMenu, forward, action);
        }

        // Clears current navigation history
        public void ClearCurrentHistory(System.Windows.Controls.ItemCollection items,
          UIElement backward,
          UIElement backwardMenu,
          UIElement forward,
          RoutedEventHandler action)
        {
            // Skipped while an update is in progress, or when the current entry is already the
            // newest.
            if (this.historyUpdateCount > 0)
                return;
            if (this.currentHistoryIndex <= 0)
                return;
            // Removes every entry newer than the current one. For example, with current 3, indices
            // 2, 1 and 0 are removed in turn, and the old current entry ends up at index 0.
            for (; this.currentHistoryIndex > 0; this.currentHistoryIndex--)
                this.history.RemoveAt(this.currentHistoryIndex - 1);
            this.UpdateHistory(items, 0, backward, backwardMenu, forward, action);
        }

        // Updates drop down history and enables/disables appropriate buttons
        public void UpdateHistory(System.Windows.Controls.ItemCollection items,
          int newIndex,
          UIElement backward,
          UIElement backwardMenu,
          UIElement forward,
          RoutedEventHandler action)
        {
            this.UpdateHistory(items, newIndex, backward, backwardMenu, forward, false, action);
        }

        // Updates drop down history and enables/disables appropriate buttons
        public void UpdateHistory(System.Windows.Controls.ItemCollection items,
          int newIndex,
          UIElement backward,
          UIElement backwardMenu,
          UIElement forward,
          bool relative,
          RoutedEventHandler action)
        {
            // In relative mode, `newIndex` is a menu position offset by `lastOffset`. For example,
            // menu item 3 with offset 4 maps to history index 7. The result is capped at the last
            // entry.
            this.currentHistoryIndex = Math.Min((this.lastOffset > 0 & relative) ? (this.lastOffset + newIndex) : newIndex, this.history.Count - 1);

            int offset = 0;
            bool historyChanged = false;

            if (this.history.Count > MaxVisibleHistory)
            {
                // Example: with 20 entries and current 10, the offset is max(0, 10 - 6) = 4, so
                // the menu shows entries 4 to 16.
                offset = Math.Max(0, this.currentHistoryIndex - (MaxVisibleHistory / 2));
            }

            // Up to 13 entries, a count mismatch between history and menu forces a rebuild.
            if (this.history.Count <= MaxVisibleHistory)
                historyChanged = this.history.Count != items.Count;

            this.lastOffset = offset;
            // Determine whether the menu items need to be updated.  They need to be
            // updated if History count is different from the menu item count, or the
            // location of the first visible history entry is different from the
            // location stored in the first menu item.
            if ((this.history.Count > offset) && (items.Count > 0))
            {
                KeyValuePair<string, SymbolLocation> pair = this.history[offset];
                SymbolLocation loc = items.Count > 0 && items[0] is System.Windows.Controls.MenuItem ?
                    (items[0] as System.Windows.Controls.MenuItem).Tag as SymbolLocation : null;
                if (loc != null)
                {

                    // A rebuild is also forced when the first menu item's line or column no longer
                    // matches the first visible history entry.
                    if ((pair.Value.Line != loc.Line) ||
                        (pair.Value.Column != loc.Column))
                    {
                        historyChanged = true;
                    }
                }
            }

            if (historyChanged)
            {
                items.Clear();
                for (int index = offset; index < this.history.Count; index++)
                {
                    // The menu is capped at 13 items even when more entries follow the offset.
                    if (items.Count >= MaxVisibleHistory)
                        break;
                    KeyValuePair<string, SymbolLocation> pair = this.history[index];
                    System.Windows.Controls.MenuItem itemMenu = new System.Windows.Controls.MenuItem();
                    itemMenu.Header = pair.Key;
                    itemMenu.Tag = pair.Value;
                    items.Add(itemMenu);
                    itemMenu.Click += action;
                }
            }


            // The checked item is the current entry's position within the window: 10 - 4 = 6 in
            // the example above.
            for (int i = 0; i < items.Count; i++)
            {
                (items[i] as System.Windows.Controls.MenuItem).IsChecked =
                    (i == (this.currentHistoryIndex - offset));
            }

            // Back goes to older entries, so it needs one above the current index; forward needs a
            // newer one below it.
            backward.IsEnabled = (this.history.Count > 0) &&
              (this.currentHistoryIndex < (this.history.Count - 1));
            backwardMenu.IsEnabled = (this.history.Count > 0) &&
              (this.currentHistoryIndex < (this.history.Count - 1));
            forward.IsEnabled = (this.history.Count > 0) &&
              (this.currentHistoryIndex > 0);
        }

        public int BeginUpdate()
        {
            this.historyUpdateCount++;
            return this.historyUpdateCount;
        }

        public int EndUpdate()
        {
            this.historyUpdateCount--;
            return this.historyUpdateCount;
        }

        // Formats text of a history entry
        private string GetFormattedHistoryString(SymbolLocation location, string text)
        {
            var fileName = Path.GetFileName(location.FileName);

            // The line is printed as stored, without adding one, and the text is trimmed.
            return string.Format("{0}:{1} - {2}", fileName, location.Line, text.Trim());
        }
    }
}
