/*
 * Shows search results as rows in a WPF list view and turns a user's choice back into a file
 * range. The master list is `references`; `UpdateContent` rebuilds the bound `source` collection
 * from it, using the current column flags. Each row keeps its range in `Tag`. `SelectedRange`
 * reads that tag back for navigation and copying. Toggling a column flag resizes the columns and
 * rebuilds every row. The context-menu items and column headers get their captions from
 * `StringConsts` through `LoadFromResource`.
 */
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Editor;

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

using Wpf = System.Windows.Controls;

namespace Veldevik.Editor.Common.Wpf
{
    // Used to show find results in separate panel
    public partial class FindResults : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Rows bound to the list view. It is rebuilt from `references` on every `UpdateContent`,
        /// so it holds display text only.
        /// </summary>
        ObservableCollection<ListViewItemData> source = new ObservableCollection<ListViewItemData>();
        bool showFileNames = true;
        bool showLineNumbers = true;
        bool showSourceText = true;
        /// <summary>
        /// Master list of result ranges. `Clear`, `AddFindResult` and `AddFindResults` change it,
        /// and the rows are regenerated from it.
        /// </summary>
        IRangeList references = new RangeList();

        /// <summary>
        /// Only decides whether the File column shows the full path or just the file name. Setting
        /// it does not rebuild rows, so it takes effect at the next `UpdateContent`.
        /// </summary>
        public bool ShowFilePath { get; set; } = true;

        public FindResults()
        {
            InitializeComponent();
            // `LoadFromResource` later walks this menu's items, so the menu must be attached here,
            // before the control loads.
            this.lvFindResults.ContextMenu =
                this.lvFindResults.Resources["cmFindResults"] as
                System.Windows.Controls.ContextMenu;
        }

        // Occurs when user double clicks a find result item
        public event EventHandler<FindResultClickEventArgs> FindResultClick;

        public bool ShowFileNames
        {
            get { return this.showFileNames; }
            set
            {
                // The equality check avoids a full row rebuild when the value is unchanged; the
                // same applies to the next two flags.
                if (this.showFileNames != value)
                {
                    this.showFileNames = value;
                    this.ColumnsChanged();
                }
            }
        }

        public bool ShowLineNumbers
        {
            get { return this.showLineNumbers; }
            set
            {
                if (this.showLineNumbers != value)
                {
                    this.showLineNumbers = value;
                    this.ColumnsChanged();
                }
            }
        }

        public bool ShowSourceText
        {
            get { return this.showSourceText; }
            set
            {
                if (this.showSourceText != value)
                {
                    this.showSourceText = value;
                    this.ColumnsChanged();
                }
            }
        }

        // Get current/last navigated to range in results
        public IFileRange SelectedRange
        {
            get
            {
                // Rows are `ListViewItemData`, whose `Tag` holds the range; any other kind of item
                // yields null.
                var item = this.lvFindResults.SelectedItem;
                if (item != null && item is ListViewItemData)
                    return (item as ListViewItemData).Tag as IFileRange;
                else
                    return null;
            }
        }

        // Is Results Available
        public bool ResultsAvailable
        {
            // After `Clear` the `ItemsSource` is null, so this reports false until results are
            // added again.
            get { return this.lvFindResults.Items.Count > 0; }
        }

        /// <summary>
        /// The binding is dropped and references and source are emptied, so the next
        /// UpdateContent or AddFindResult starts from an empty list.
        /// </summary>
        public void Clear()
        {
            // Both lists are emptied before unbinding, so no stale rows survive; the status text
            // is reset to "0 matches found".
            this.references.Clear();
            this.source.Clear();
            this.lvFindResults.ItemsSource = null;
            this.UpdateButtonText(0);
        }

        /// <summary>
        /// Localizes captions of internal controls using current culture.
        /// </summary>
        public void Localize()
        {
            this.LoadFromResource();
        }

        // Add specific find result
        public virtual void AddFindResult(IFileRange range)
        {
            // The clone is used only as a type test. The range passed in is what gets stored and
            // shown, and it is appended without rebuilding the existing rows.
            if (range.Clone() is IFileRange clone)
            {
                this.references.Add(range);
                this.AddFindResultCore(range);
                this.lvFindResults.ItemsSource = this.source;
            }
        }

        public virtual void AddFindResults(IRangeList references, bool preserveExisting = false)
        {
            // When not preserving, earlier results are replaced; otherwise the new ones are
            // appended after them.
            if(!preserveExisting)
                this.references.Clear();

            foreach (var r in references)
            {
                // Only clones that are `IFileRange` are kept; other ranges in the list are
                // skipped.
                if (r.Clone() is IFileRange clone)
                {
                    this.references.Add(clone);
                }
            }
            this.UpdateContent();
        }

        protected virtual void ColumnsChanged()
        {
            // Widths are set first so hidden columns collapse; then the rows are regenerated so
            // hidden fields hold empty text.
            this.UpdateColumnVisibility();
            this.UpdateContent();
        }

        protected virtual void AddFindResultCore(IFileRange range)
        {
            if (this.source != null)
            {
                var itemData = new ListViewItemData();
                // With `ShowFilePath` false, a name like `C:\src\a.cs` is shown as `a.cs`; a
                // hidden column gets an empty string.
                itemData.File = this.ShowFileNames ?
                    this.ShowFilePath ? range.FileName : Path.GetFileName(range.FileName)
                    : String.Empty;
                // `StartPoint.Y` is shown plus one, so a Y of 0 appears as line "1".
                itemData.Line = this.ShowLineNumbers ? (range.StartPoint.Y + 1).ToString() : String.Empty;
                itemData.Source = this.ShowSourceText ? range.SourceText.Trim() : String.Empty;
                // Keeping the range on the row is what lets `SelectedRange`, navigation and
                // copying recover it.
                itemData.Tag = range;
                this.source.Add(itemData);
            }
        }

        protected virtual void UpdateContent()
        {
            this.source.Clear();
            foreach (var r in this.references)
            {
                if(r is IFileRange f)
                    this.AddFindResultCore(f);
            }

            this.lvFindResults.ItemsSource = this.source;
            // The count comes from `references`, which includes entries not shown because they are
            // not `IFileRange`.
            this.UpdateButtonText(this.references.Count);
        }

        // Updates text on status bar button
        private void UpdateButtonText(int count)
        {
            // Only a count of exactly 1 gets the singular wording; 0 and all larger counts use the
            // plural form, for example "3 matches found".
            this.sslFindResults.Content = count == 1 ?
                "Find Symbols Result - " + String.Format("{0} match found", count) :
                "Find Symbols Results - " + String.Format("{0} matches found", count);
        }

        private void UpdateColumnVisibility()
        {
            // A width of 0 hides a column without removing it from the view.
            this.chFile.Width = this.ShowFileNames ? 620 : 0;
            this.chLine.Width = this.ShowLineNumbers ? 60 : 0;
            this.chSource.Width = this.ShowSourceText ? 1000 : 0;
        }

        // Helper method to navigate to range referenced by current find result
        private void NavigateToRange()
        {
            // Nothing happens when no handler is attached or no row with a range is selected.
            if (this.FindResultClick != null)
            {
                var r = this.SelectedRange;
                if (r != null)
                {
                    var arg = new FindResultClickEventArgs();
                    arg.FileRange = r;
                    this.FindResultClick(this, arg);
                }
            }
        }

        private void FindResultsListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.NavigateToRange();
        }

        private void CopyContextMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each selected row with a range becomes a three-part block: file, one-based line and
            // trimmed source. Blocks are separated by a line break.
            var sb = new StringBuilder();

            if (this.lvFindResults.SelectedItems.Count > 0)
            {
                for (int i = 0; i < this.lvFindResults.SelectedItems.Count; i++)
                {
                    var selected = this.lvFindResults.SelectedItems[i] as ListViewItemData;
                    if (selected != null)
                    {
                        var range = selected.Tag as IFileRange;
                        if (range != null)
                        {
                            if (sb.Length > 0)
                                sb.AppendLine();

                            sb.Append(String.Format("Code File: {0} \r\n Line: {1} \r\n Source Text: {2}",
                                range.FileName, range.StartPoint.Y + 1, range.SourceText.Trim()));
                        }
                    }
                }
                // The clipboard is written only when at least one row is selected, even if no
                // block was produced.
                System.Windows.Clipboard.SetText(sb.ToString());
            }
        }

        private void GoToSymbolContextMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.NavigateToRange();
        }

        private void ClearAllContextMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Clear();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.LoadFromResource();
        }

        private void LoadFromResource()
        {
            this.chFile.Header = StringConsts.ColumnHeaderFile;
            this.chLine.Header = StringConsts.ColumnHeaderLine;
            this.chSource.Header = StringConsts.ColumnHeaderSource;

            // Items that are not `MenuItem`s, such as separators, are skipped. Items with
            // unrecognized names keep their captions.
            for (int i = this.lvFindResults.ContextMenu.Items.Count - 1; i >= 0; i--)
            {
                if (this.lvFindResults.ContextMenu.Items[i] is System.Windows.Controls.MenuItem)
                {
                    System.Windows.Controls.MenuItem m = (System.Windows.Controls.MenuItem)
                        this.lvFindResults.ContextMenu.Items[i];
                    switch (m.Name)
                    {
                        case "cmiCopy":
                            m.Header = StringConsts.CopyCaption;
                            break;
                        case "miGoToSymbol":
                            m.Header = StringConsts.GotoLocationCaption;
                            break;
                        case "miClearAll":
                            m.Header = StringConsts.ClearAllCaption;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Row model bound by the list view's columns. `Tag` carries the `IFileRange` behind the
        /// row.
        /// </summary>
        private class ListViewItemData
        {
            public string File { get; set; }
            public string Line { get; set; }
            public object Source { get; set; }
            public object Tag { get; set; }
        }
    }
}
