using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Scripter.Debugger.UI.Wpf;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// List of items to use in overriden ongetting list of suggestions controls.
    /// </summary>
    [DesignTimeVisible(false)]
    public class CodeCompletionList : Control, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// This is the dependency property for EmptyTemplate.
        /// </summary>
        public static readonly DependencyProperty EmptyTemplateProperty =
            DependencyProperty.Register(
                nameof(EmptyTemplate),
                typeof(ControlTemplate),
                typeof(CodeCompletionList),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// Gets or sets filtered out items display mode
        /// for all newly created instances of <see cref="CodeCompletionList"/> class.
        /// </summary>
        public static AllItemsFilteredOutDisplayMode DefaultFilteredOutDisplayMode { get; set; }
            = AllItemsFilteredOutDisplayMode.NoItems;

        /// <summary>
        /// Defines what do we need to display when all items are filtered out.
        /// </summary>
        public enum AllItemsFilteredOutDisplayMode
        {
            /// <summary>
            /// All items.
            /// </summary>
            AllItems,

            /// <summary>
            /// No items.
            /// </summary>
            NoItems,
        }

        private int updateCount;
        private Syntax.CodeCompletion.ICodeCompletionProvider? provider;
        private CodeCompletionListBox? listBox;
        private TextEditor? editor;
        private bool filtered;
        private AllItemsFilteredOutDisplayMode? filteredOutDisplayMode;
        private readonly CodeCompletionImageCache imageCache = new();
        private System.Collections.ObjectModel.ObservableCollection<ItemData> items
            = new();
        private CompletionListFilterOptions filterOptions
            = CompletionListFilterOptions.LookForAbbreviations
                | CompletionListFilterOptions.HighlightMatchedText;
        private string filter = string.Empty;
        private int priority = -1;
        private ResourceDictionary currentTheme = new XamlTheme();

        static CodeCompletionList()
        {
            // Points the default style lookup at this type, so the theme style with PART_ListBox
            // is used.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CodeCompletionList),
                new FrameworkPropertyMetadata(typeof(CodeCompletionList)));
        }

        /// <summary>
        /// Gets or sets a visibility of the no suggestions message.
        /// </summary>
        public Visibility NoSuggestionsMessageVisibility
        {
            get;
            internal set;
        } = Visibility.Collapsed;

        /// <summary>
        /// Gets or sets a value indicating the no suggestions message.
        /// </summary>
        public string NoSuggestionsText
        {
            get;
            internal set;
        } = StringConsts.NoCodeCompletionSuggestions;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeCompletionList"/> class.
        /// </summary>
        /// <param name="editor">The editor.</param>
        public CodeCompletionList(TextEditor editor)
        {
            // The editor is stored before DataContext is set. The template's bindings resolve
            // against this control.
            Editor = editor;
            DataContext = this;
        }

        /// <summary>
        /// Occurs when the <see cref="SelectedIndex"/> property has changed.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add => AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, value);
            remove => RemoveHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, value);
        }

        /// <summary>
        /// Represents a method that will handle <see cref="INotifyPropertyChanged"/> events.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Gets or sets filtered out items display mode
        /// for current instance of <see cref="CodeCompletionList"/> class.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual AllItemsFilteredOutDisplayMode? FilteredOutDisplayMode
        {
            get { return filteredOutDisplayMode; }
            set { filteredOutDisplayMode = value; }
        }

        /// <summary>
        /// Gets an items collection that contains all items in the <see cref="CodeCompletionList"/>.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ItemData> Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// Gets or sets a completion list provider.
        /// </summary>
        /// <value>
        /// Completion list provider.
        /// </value>
        public Syntax.CodeCompletion.ICodeCompletionProvider? Provider
        {
            get => provider;
            set
            {
                if (provider != value)
                {
                    provider = value;
                    ProviderChanged();
                }
            }
        }

        /// <summary>
        /// Gets the list box itself.
        /// </summary>
        public CodeCompletionListBox? ListBox
        {
            get
            {
                // Forces the template to apply so the part can be found. This can still be null if
                // the template has no PART_ListBox.
                if (listBox is null)
                    ApplyTemplate();
                return listBox;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to use HTML formatting.
        /// </summary>
        public bool UseHtmlFormatting
        {
            get => Provider?.UseHtmlFormatting ?? false;
        }

        /// <summary>
        /// Gets a <see cref="ScrollViewer"/>.
        /// </summary>
        public ScrollViewer? ScrollViewer
        {
            get
            {
                return listBox?.ScrollViewer;
            }
        }

        /// <summary>
        /// Gets or sets the style that is used by the item when there are no items to display.
        /// </summary>
        public ControlTemplate? EmptyTemplate
        {
            get { return (ControlTemplate?)GetValue(EmptyTemplateProperty); }
            set { SetValue(EmptyTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether items are filtered or not.
        /// </summary>
        public bool Filtered
        {
            get => filtered;
            set
            {
                if (filtered != value)
                {
                    filtered = value;
                    OnFilteredChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a visibility of the list box.
        /// </summary>
        public Visibility ListBoxVisibility
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the options to filter items.
        /// </summary>
        public CompletionListFilterOptions FilterOptions
        {
            get => filterOptions;
            set
            {
                if (filterOptions != value)
                {
                    filterOptions = value;
                    OnFilterOptionsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a string to filter items.
        /// </summary>
        public string Filter
        {
            get => filter;
            set
            {
                if (filter != value)
                {
                    filter = value;
                    OnFilterChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets an arbitrary integer value to filter items.
        /// </summary>
        public int Priority
        {
            get => priority;
            set
            {
                if (priority != value)
                {
                    priority = value;
                    OnPriorityChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a selected item index.
        /// </summary>
        public int SelectedIndex
        {
            // Goes through ListBox, which applies the template on first use.
            get => ListBox.SelectedIndex;
            set
            {
                ListBox.SelectedIndex = value;

                // Setting -1 clears the selection and scrolls back to the first item, if there is
                // one.
                if (value != -1)
                {
                    ListBox.ScrollIntoView(ListBox.Items[value]);
                }
                else
                {
                    if (ListBox.Items.Count > 0)
                        ListBox.ScrollIntoView(ListBox.Items[0]);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="TextEditor"/> control on which to display the list.
        /// </summary>
        public TextEditor? Editor
        {
            get
            {
                return editor;
            }

            set
            {
                editor = value;
                // Through the ListBox getter this can apply the template while the constructor is
                // still running. OnApplyTemplate then sees the editor already stored.
                if (ListBox is not null)
                    ListBox.Editor = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the list shows all focused items.
        /// </summary>
        public Syntax.CodeCompletion.ItemFocusMode FocusMode
        {
            get => ListBox.FocusMode;
            set => ListBox.FocusMode = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether items are sorted.
        /// </summary>
        public bool Sorted { get; set; }

        /// <summary>
        /// Gets or sets a current theme to use to display icons.
        /// </summary>
        public ResourceDictionary CurrentTheme
        {
            get => currentTheme;
            set
            {
                // An unchanged theme raises no notification.
                if (currentTheme == value)
                    return;
                currentTheme = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentTheme)));
            }
        }

        /// <summary>
        /// Gets a value indicating whether any filters are applied to the completion list.
        /// </summary>
        protected virtual bool AnyFiltersApplied
        {
            get
            {
                if (!Filtered)
                    return false;

                // -1 is the "no priority filter" value. A priority other than -1 or a non-empty
                // filter counts as a filter, but only while Filtered is true.
                if (priority != -1 || !string.IsNullOrEmpty(filter))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Measures the size of the specified text if it were displayed on the editor's UI.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="fontFamily">The font family to use to display.</param>
        /// <param name="fontStyle">The font style to use to display.</param>
        /// <param name="fontWeight">The font weight to use to display.</param>
        /// <param name="fontStretch">The font stretch to use to display.</param>
        /// <param name="fontSize">The font size to use to display.</param>
        /// <returns>Measued size.</returns>
        public Size MeasureTextSize(
            string text,
            FontFamily fontFamily,
            FontStyle fontStyle,
            FontWeight fontWeight,
            FontStretch fontStretch,
            double fontSize)
        {
            var fmtText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily, fontStyle, fontWeight, fontStretch),
                fontSize,
                Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            return new Size(fmtText.Width, fmtText.Height);
        }

        /// <inheritdoc/>
        public override void BeginInit()
        {
            // Nested calls are counted, and only the outermost pair reaches the base. Example:
            // ResetContent(int) opens a scope and ProviderChanged opens a second, so the count
            // goes 1, 2, 1, 0 and the base EndInit runs once.
            if (updateCount == 0)
                base.BeginInit();
            updateCount++;
        }

        /// <inheritdoc/>
        public override void EndInit()
        {
            updateCount--;
            if (updateCount == 0)
                base.EndInit();
        }

        /// <summary>
        /// Gets an index of an item in the provider that is currently focused.
        /// It considers current filter options.
        /// </summary>
        /// <returns>An index of an item in the provider that is currently focused, -1 otherwise.
        /// </returns>
        public int GetIndex()
        {
            // Only a focused item counts. In any other focus mode nothing would be inserted, so -1
            // is returned.
            if (ListBox.FocusMode == Syntax.CodeCompletion.ItemFocusMode.Focused)
                return GetIndex(SelectedIndex);
            return -1;
        }

        /// <summary>
        /// Gets an index of an item in the provider that is either currently focused
        /// or last selected (if acceptIfFocused is False).
        /// It considers current filter options.
        /// </summary>
        /// <returns>An index of an item would be inserted if insert happens now,
        /// -1 otherwise.
        /// </returns>
        public int GetIndex(bool acceptIfFocused)
        {
            // acceptIfFocused lets the selected row count even when the list is not in focused
            // mode.
            if (ListBox.FocusMode == Syntax.CodeCompletion.ItemFocusMode.Focused || acceptIfFocused)
                return GetIndex(SelectedIndex);
            return -1;
        }

        /// <summary>
        /// Gets an index of an item in the provider.
        /// It considers current filter options.
        /// </summary>
        /// <param name="index">A unfiltered index of an item in the provider list.</param>
        /// <returns>An index of an item in the provider.
        /// </returns>
        public int GetIndex(int index)
        {
            // Maps a visible row to its provider index. Out-of-range values, including -1, come
            // back unchanged. When nothing is sorted, filtered or priority-limited, rows and
            // provider indices coincide. This tests the Filtered flag rather than
            // AnyFiltersApplied, so an empty filter still takes the lookup path, which gives the
            // same result.
            if (index < 0 || index >= Items.Count
                || (!Sorted && !Filtered && Priority == -1))
                return index;
            // The row's ItemData keeps the provider index it was built from. Example: after
            // sorting, row 0 may hold provider item 7, so 7 is returned.
            var item = (ItemData)ListBox.Items[index];
            return item.Index;
        }

        /// <summary>
        /// Updates list items from the provider.
        /// </summary>
        /// <param name="index">An item index to select.</param>
        public void ResetContent(int index)
        {
            // Selection is set inside the same scope as the refill, so it is applied before the
            // batched update ends. An index outside the new item range leaves the selection as the
            // list box has it.
            BeginInit();
            try
            {
                ResetContent();
                if (index >= 0 && index < items.Count)
                    ListBox.SelectedIndex = index;
            }
            finally
            {
                EndInit();
            }
        }

        /// <summary>
        /// Updates list items from the provider.
        /// </summary>
        public void ResetContent() => ProviderChanged();

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The part is optional. Without it, the list box properties stay unset and key
            // handling is skipped.
            listBox = GetTemplateChild("PART_ListBox") as CodeCompletionListBox;
            if (listBox is not null)
            {
                listBox.Editor = Editor;
                // The list box shows the shared items collection. Later refills modify this
                // collection in place rather than replacing it.
                listBox.ItemsSource = items;
                listBox.PropertyChanged += ListBox_PropertyChanged;
            }
        }

        /// <summary>
        /// Handler common key presses.
        /// </summary>
        /// <param name="e">Key press data.</param>
        public void HandleKey(KeyEventArgs e)
        {
            if (listBox is null)
                return;
            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = true;
                    // Up, Down, PageUp and PageDown move by 1 or by the visible row count.
                    // SelectIndex receives the raw target, which may be out of range.
                    listBox.SelectIndex(listBox.SelectedIndex - 1);
                    break;
                case Key.Down:
                    e.Handled = true;
                    listBox.SelectIndex(listBox.SelectedIndex + 1);
                    break;
                case Key.PageUp:
                    e.Handled = true;
                    listBox.SelectIndex(listBox.SelectedIndex - listBox.VisibleItemCount);
                    break;
                case Key.PageDown:
                    e.Handled = true;
                    listBox.SelectIndex(listBox.SelectedIndex + listBox.VisibleItemCount);
                    break;
                // Tab and Enter are marked handled without acting here, so they do not reach other
                // handlers of this control.
                case Key.Tab:
                case Key.Enter:
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Searches an item that begins with the characters that were typed.
        /// </summary>
        public void SelectItem(string text)
        {
            if (listBox is null)
                ApplyTemplate();
        }

        /// <summary>
        /// Called when string is tested with <see cref="Filter"/> property.
        /// This can be overridden for additional filtering.
        /// </summary>
        /// <param name="s">String to test.</param>
        /// <param name="filterTextMatch">Reference to a string filter match instance.</param>
        /// <returns>True if string passes the filter.</returns>
        protected virtual bool IsFilteredString(
            string s,
            out ItemFilterTextMatch? filterTextMatch)
        {
            // With filtering off or an empty filter, every string passes. The match has no spans,
            // so the item renders as a single unhighlighted run.
            if (!Filtered || filter == null || filter == string.Empty)
            {
                filterTextMatch = new(Enumerable.Empty<TextSpan>());
                return true;
            }

            // Abbreviation matching is tried before substring matching, so when both succeed the
            // abbreviation spans are the ones highlighted.
            if ((FilterOptions & CompletionListFilterOptions.LookForAbbreviations) != 0
                && IsAbbreviatedFilterMatch(s, out filterTextMatch))
            {
                return true;
            }

            if (IsSubstringFilterMatch(s, out filterTextMatch))
                return true;

            filterTextMatch = null;
            return false;
        }

        /// <summary>
        /// Determines whether the specified string is matched by substring with
        /// <see cref="Filter" />.
        /// </summary>
        /// <param name="s">The string to check.</param>
        /// <param name="filterTextMatch">The filter match instance, if string matches.</param>
        /// <returns><see langword="true" /> if the specified string matches; otherwise,
        /// <see langword="false" />.</returns>
        protected virtual bool IsSubstringFilterMatch(string s, out ItemFilterTextMatch? filterTextMatch)
        {
            // Only word starts are tried as match positions: index 0, uppercase letters and
            // non-letters. Example: "getValue" with filter "val" matches at 3 with span (3,3), but
            // filter "alue" does not match, because position 4 is not a word start. Comparison
            // ignores case.
            var chars = s.ToCharArray();

            for (var i = 0; i < chars.Length; i++)
            {
                var c = chars[i];

                if (i == 0 || char.IsUpper(c) || !char.IsLetter(c))
                {
                    if (s.Substring(i).StartsWith(filter, StringComparison.OrdinalIgnoreCase))
                    {
                        filterTextMatch = new(new[]
                        {
                            new TextSpan(i, filter.Length),
                        });
                        return true;
                    }
                }
            }

            filterTextMatch = null;
            return false;
        }

        /// <summary>
        /// Determines whether the specified string is matched by abbreviated substring
        /// with <see cref="Filter" />.
        /// </summary>
        /// <param name="s">The string to check.</param>
        /// <param name="filterTextMatch">The filter match instance, if string matches.</param>
        /// <returns><see langword="true" /> if the specified string matches; otherwise,
        /// <see langword="false" />.</returns>
        protected virtual bool IsAbbreviatedFilterMatch(
            string s,
            out ItemFilterTextMatch? filterTextMatch)
        {
            // Stays null unless a match is found, so callers can tell a miss from a hit.
            filterTextMatch = null;

            var filterChars = filter.ToCharArray();

            if (filterChars.Length == 0)
                return false;

            // Builds an abbreviation from the word starts: the first character, every uppercase
            // letter and every non-letter. indices[n] is the position in s of abbreviation
            // character n. Example: "BeginEdit" gives "BE" with indices [0, 5]. "get_value" gives
            // "g_" with indices [0, 3].
            var abrevBuilder = new StringBuilder();
            var indices = new List<int>();
            var chars = s.ToCharArray();

            for (var i = 0; i < chars.Length; i++)
            {
                var c = chars[i];

                if (i == 0 || char.IsUpper(c) || !char.IsLetter(c))
                {
                    abrevBuilder.Append(c);
                    indices.Add(i);
                }
            }

            // An uppercase first filter character makes the abbreviation search case-sensitive. A
            // lowercase one makes it ignore case, so "be" and "BE" both match "BeginEdit" here,
            // with spans (0,1) and (5,1).
            var matchCase = char.IsUpper(filterChars[0]);

            // 1: eg. BBC = BritishBroadcastCorporation
            var startIndex = abrevBuilder.ToString().IndexOf(
                filter,
                matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            if (startIndex >= 0)
            {
                var spans = new List<TextSpan>();
                // Each abbreviation character found maps back to one highlighted character in s.
                for (var i = startIndex; i < filter.Length + startIndex; i++)
                    spans.Add(new TextSpan(indices[i], 1));
                filterTextMatch = new ItemFilterTextMatch(spans);
                return true;
            }

            // 2: eg. be = BeginEdit
            var filterIndex = 0;
            var list = new List<TextSpan>();

            foreach (var i in indices)
            {
                TextSpan? span = null;
                var j = filterIndex;

                while (j < filter.Length)
                {
                    // k is the position in s that lines up with filter character j when the piece
                    // starts at word start i.
                    var k = i + (j - filterIndex);

                    if (k >= chars.Length || chars[k] != filterChars[j])
                        break;

                    span = span == null ? new TextSpan(k, 1) : span.WithLength(span.Length + 1);

                    j++;
                }

                // Once a piece has matched, a word start that cannot continue the filter ends the
                // search. Pieces must therefore come from consecutive word starts.
                if (span != null)
                {
                    list.Add(span);
                    filterIndex += span.Length;
                }
                else if (list.Count > 0)
                {
                    break;
                }
            }

            // At least two pieces are required. A single piece is a plain prefix at one word
            // start, which the substring test handles. Pieces must cover the whole filter:
            // "BegX" on "BeginEdit" gives only one piece and is rejected, and "BeEX" gives (0,2)
            // and (5,1) but leaves "X" unmatched, so it is rejected too.
            if (list.Count > 1 && filterIndex == filter.Length)
            {
                filterTextMatch = new ItemFilterTextMatch(list);
                return true;
            }

            // filterTextMatch is still null at this point, so this path never returns true.
            if (filterTextMatch != null)
                return true;

            return false;
        }

        /// <summary>
        /// Called when the visibility of the no suggestions message needs to be updated.
        /// </summary>
        /// <param name="items">Filtered items to be shown.</param>
        protected virtual void UpdateNoSuggestionsMessageVisibility(
            IList<FilteredItemData> items)
        {
            // These are plain properties, so changes are announced explicitly for the template
            // bindings. Exactly one of the list and the message is visible.
            var hasItems = items.Any();

            ListBoxVisibility = hasItems ? Visibility.Visible : Visibility.Collapsed;
            NoSuggestionsMessageVisibility
                = hasItems ? Visibility.Collapsed : Visibility.Visible;

            NoSuggestionsText
                = StringConsts.NoCodeCompletionSuggestions;

            OnPropertyChanged(nameof(ListBoxVisibility));
            OnPropertyChanged(nameof(NoSuggestionsMessageVisibility));
            OnPropertyChanged(nameof(NoSuggestionsText));
        }

        /// <summary>
        /// Called when an integer is tested with <see cref="Priority"/> property.
        /// This can be overridden for additional filtering.
        /// </summary>
        /// <param name="priority">Priority to test.</param>
        /// <returns>True if <paramref name="priority"/> passes the filter.</returns>
        protected virtual bool IsFilteredPriority(int priority)
        {
            // -1 disables priority filtering, and any other value admits only items with exactly
            // that priority.
            return this.priority == -1 || priority == this.priority;
        }

        /// <summary>
        /// Called when the specified item is tested with filters.
        /// </summary>
        /// <param name="itemIndex">Provider's item index to test.</param>
        /// <param name="filterTextMatch">Reference to a filter match.</param>
        /// <returns>True if the item passes the filters.</returns>
        protected virtual bool IsFiltered(int itemIndex, out ItemFilterTextMatch? filterTextMatch)
        {
            return IsFiltered(
                provider!.GetName(itemIndex),
                provider.GetPriority(itemIndex),
                out filterTextMatch);
        }

        /// <summary>
        /// Called when the specified string is tested with filters.
        /// </summary>
        /// <param name="s">String to test.</param>
        /// <param name="priority">Priority to test.</param>
        /// <returns>True if the values pass the filters.</returns>
        protected virtual bool IsFiltered(string s, int priority)
        {
            return IsFiltered(s, priority, out _);
        }

        /// <summary>
        /// Called when the specified string is tested with filters.
        /// </summary>
        /// <param name="s">String to test.</param>
        /// <param name="priority">Priority to test.</param>
        /// <param name="filterTextMatch">Reference to a filter match.</param>
        /// <returns>True if the values pass the filters.</returns>
        protected virtual bool IsFiltered(
            string s,
            int priority,
            out ItemFilterTextMatch? filterTextMatch)
        {
            filterTextMatch = null;

            // Priority is tested first. On a priority miss the string matchers are not run and the
            // match stays null.
            return IsFilteredPriority(priority)
                && IsFilteredString(s, out filterTextMatch);
        }

        /// <summary>
        /// Called when the value of the <see cref="Filtered"/> property has changed.
        /// The <see cref="ResetContent()"/> method is called.
        /// </summary>
        protected virtual void OnFilteredChanged()
        {
            ResetContent();
        }

        /// <summary>
        /// Called when the value of the <see cref="FilterOptions"/> property has changed.
        /// The <see cref="ResetContent()"/> method is called.
        /// </summary>
        protected virtual void OnFilterOptionsChanged()
        {
            ResetContent();
        }

        /// <summary>
        /// Called when the value of the <see cref="Filter"/> property has changed,
        /// and the value of the <see cref="Filtered"/> property is equal to <see langword="true"/>.
        /// The <see cref="ResetContent()"/> method is called.
        /// </summary>
        protected virtual void OnFilterChanged()
        {
            // The filter text is ignored while Filtered is false, so there is nothing to rebuild.
            if (Filtered)
                ResetContent();
        }

        /// <summary>
        /// Called when the value of the <see cref="Priority"/> property has changed.
        /// The <see cref="ResetContent()"/> method is called.
        /// </summary>
        protected virtual void OnPriorityChanged()
        {
            ResetContent();
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled)
                HandleKey(e);
        }

        /// <summary>
        /// Called to determine whether <see cref="AllItemsFilteredOutDisplayMode.AllItems"/>
        /// should be used when filters are applied and when no items are left.
        /// For WPF version this method relies on the value of <see cref="FilteredOutDisplayMode"/>
        /// property.
        /// </summary>
        /// <returns>True when <see cref="AllItemsFilteredOutDisplayMode.AllItems"/> should
        /// be used.</returns>
        protected virtual bool RequireAllItemsWhenFilteredOut()
        {
            var mode = GetAllItemsFilteredOutDisplayMode();
            switch (mode)
            {
                case AllItemsFilteredOutDisplayMode.AllItems:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets <see cref="AllItemsFilteredOutDisplayMode"/> this instance should use.
        /// This method relies on the value of
        /// <see cref="FilteredOutDisplayMode"/> property followed with
        /// <see cref="DefaultFilteredOutDisplayMode"/> fallback.
        /// </summary>
        /// <returns>Filtered out items display mode.</returns>
        protected virtual AllItemsFilteredOutDisplayMode GetAllItemsFilteredOutDisplayMode()
        {
            return FilteredOutDisplayMode ?? DefaultFilteredOutDisplayMode;
        }

        /// <summary>
        /// Fills list <paramref name="items"/> with the items of the provider which pass filters
        /// if <paramref name="useFilter"/> is true, or returns all items if false.
        /// </summary>
        /// <param name="items">List of items.</param>
        /// <param name="useFilter">Value indicating whether to use filtering.</param>
        /// <returns>True if items were added.</returns>
        protected virtual bool GetListBoxItems(
            List<FilteredItemData> items,
            bool useFilter)
        {
            // Spans are passed to items only when highlighting is on. Otherwise the item gets no
            // match and displays its raw string.
            var highlightMatchedText
                = (FilterOptions & CompletionListFilterOptions.HighlightMatchedText) != 0;

            items.Clear();

            // Requires a provider. ProviderChanged calls this only when provider is set.
            for (var itemIndex = 0; itemIndex < provider!.Count; itemIndex++)
            {
                ItemFilterTextMatch? filterTextMatch = null;
                // When useFilter is false, IsFiltered is not called and filterTextMatch stays null
                // for every item.
                if (!useFilter || IsFiltered(itemIndex, out filterTextMatch))
                {
                    var itemText = provider.GetName(itemIndex);
                    var imageSource = GetImageFromItem(itemIndex);
                    items.Add(new FilteredItemData(
                        itemText,
                        itemIndex,
                        imageSource,
                        provider.UseHtmlFormatting,
                        highlightMatchedText ? filterTextMatch! : null!));
                }
            }

            // Sorting happens after filtering, using a comparer built from the current filter, so
            // the order can depend on the typed text.
            if (Sorted)
                items.Sort(CreateListBoxItemComparer());

            return items.Count > 0;
        }

        /// <summary>
        /// Called to create a comparer used when sorting the list box items.
        /// </summary>
        /// <returns>List box items comparer.</returns>
        protected virtual IComparer<FilteredItemData> CreateListBoxItemComparer()
        {
            return new CompletionItemDataComparer(
                new Syntax.CodeCompletion.CompletionListItemComparer(Filter));
        }

        /// <summary>
        /// Called to test two providers for equality.
        /// </summary>
        /// <param name="provider1">First provider to test.</param>
        /// <param name="provider2">Second provider to test.</param>
        /// <returns>True if providers are equal.</returns>
        protected bool IsImageEqual(
            Syntax.CodeCompletion.ICodeCompletionProvider? provider1,
            Syntax.CodeCompletion.ICodeCompletionProvider? provider2)
        {
            var images1 = provider1?.Images;
            var images2 = provider2?.Images;
            // Compares the image lists by reference, so two providers sharing one image list count
            // as equal. Two null providers also count as equal.
            if (images1 != images2)
                return false;

            return true;
        }

        /// <summary>
        /// Called to test two collections of items for equality.
        /// </summary>
        /// <param name="items1">First collection of items to compare.</param>
        /// <param name="items2">Second collection of items to compare.</param>
        /// <returns>True if collections are equal.</returns>
        protected bool IsContentEqual(
            IList<FilteredItemData> items1,
            System.Collections.IList items2)
        {
            // Items are compared pairwise in order. A row that is not ItemData compares as null.
            if (items1.Count != items2!.Count)
                return false;

            for (var i = 0; i < items1.Count; i++)
            {
                var item1 = items1[i];

                var item2 = items2[i] as ItemData;

                if (item1 != item2)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Called when <see cref="Provider"/> property has changed.
        /// </summary>
        protected virtual void ProviderChanged()
        {
            // Candidate items are computed first into a temporary list, so that an unchanged
            // result can skip the rebuild.
            var tempItems = new List<FilteredItemData>();
            var filtersApplied = AnyFiltersApplied;

            if (provider != null)
            {
                if (!filtersApplied)
                {
                    GetListBoxItems(tempItems, false);
                }
                else
                {
                    // When filters leave nothing, the display mode decides whether to fall back to
                    // the full list. filtersApplied is cleared so the fill treats the result as
                    // unfiltered.
                    if (!GetListBoxItems(tempItems, true))
                    {
                        if (RequireAllItemsWhenFilteredOut())
                        {
                            filtersApplied = false;
                            GetListBoxItems(tempItems, false);
                        }
                    }
                }
            }

            // If the image list and the produced items equal what is already shown, nothing is
            // touched. This keeps the current selection and scroll position while typing does not
            // change the result.
            if (IsImageEqual(ListBox?.Provider!, provider)
                && IsContentEqual(tempItems, items))
                return;

            // The clear and refill are batched inside one init scope. BeginInit and EndInit nest
            // by count, so the outer ResetContent(int) scope wraps this one.
            BeginInit();
            try
            {
                ListBox.Provider = provider;
                // The cache is cleared after the candidate items were built. Images already
                // attached to those items stay with them, and later lookups fetch again from the
                // new provider's images.
                imageCache.Clear();
                items.Clear();

                if (provider != null)
                    FillListBox(tempItems, filtersApplied);

                UpdateControlSize();
            }
            finally
            {
                EndInit();
            }
        }

        /// <summary>
        /// Fills list box with items from the provider and calculates the width of the
        /// items control.
        /// </summary>
        /// <param name="items">Items to fill the list box with.</param>
        /// <param name="useFilter">Value indicating whether to use filtering.</param>
        protected virtual void FillListBox(
            IList<FilteredItemData> items,
            bool useFilter)
        {
            double MeasureWidth(string s) => MeasureTextSize(
                s,
                ListBox.FontFamily,
                ListBox.FontStyle,
                ListBox.FontWeight,
                ListBox.FontStretch,
                ListBox.FontSize).Width;

            // Width is derived from the widest item: text width plus image width, then 20 units of
            // padding. Example: a longest text of 100 with a 16-wide image gives 136 before the
            // scrollbar is added. With no items, the width of the no-suggestions text is used,
            // without padding.
            var maxItemWidth = 0.0;

            if (items.Count == 0)
            {
                maxItemWidth = MeasureWidth(NoSuggestionsText);
            }
            else
            {
                foreach (var item in items)
                {
                    // Width is measured on the provider's plain name, not the marked-up display
                    // string, so bold tags do not add width.
                    var s = provider!.GetName(item.Index);

                    var imageSource = item.Image;
                    var imageWidth = imageSource?.Width ?? 0;

                    var itemWidth = MeasureWidth(s) + imageWidth;

                    if (maxItemWidth < itemWidth)
                        maxItemWidth = itemWidth;

                    Items.Add(item);
                }

                maxItemWidth += 20; // add some for padding
            }

            // The width is set before the visibility update, so the empty message is laid out at
            // the width it was measured for.
            Width = GetFinalWidth(maxItemWidth);

            UpdateNoSuggestionsMessageVisibility(items);
        }

        /// <summary>
        /// Called when control width should be calculated after list items were updated.
        /// </summary>
        /// <param name="maxItemWidth">Maximum width of list box items.</param>
        /// <returns>The final control width.</returns>
        protected virtual double GetFinalWidth(double maxItemWidth)
        {
            // Adds room for the system vertical scrollbar width as reported by Windows Forms.
            // Example: 136 plus 17 gives 153.
            return maxItemWidth + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
        }

        /// <summary>
        /// Updates the size of the control based on list item changes.
        /// </summary>
        protected void UpdateControlSize()
        {
        }

        /// <inheritdoc/>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // A left double-click is consumed here, so it does not bubble further.
            if (e.ChangedButton == MouseButton.Left)
                e.Handled = true;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ListBox_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Forwards the list box's FocusMode change under this control's property name, because
            // FocusMode only passes through to the list box.
            if (e.PropertyName == nameof(FocusMode))
                OnPropertyChanged(nameof(FocusMode));
        }

        private ImageSource? GetImageFromItem(int itemIndex)
        {
            var imageIndex = provider!.GetImageIndex(itemIndex);
            ImageSource? iSource = null;
            var winFormsImages = provider.Images as System.Windows.Forms.ImageList;
            var wpfImages = provider.Images as AlphaImageList;
            // AlphaImageList is checked before the Windows Forms ImageList. An image index of -1
            // means the item has no image, and null is returned.
            if (wpfImages != null && imageIndex != -1)
                iSource = imageCache.GetImage(wpfImages, imageIndex);
            else if (winFormsImages != null && imageIndex != -1)
                iSource = imageCache.GetImage(winFormsImages, imageIndex);
            return iSource;
        }

        /// <summary>
        /// Represents the text string to display for a completion item and its display options.
        /// </summary>
        public class ItemData
            : ValueObject<ItemData>, System.ComponentModel.INotifyPropertyChanged
        {
            private Brush itemBorderBrush;

            /// <summary>
            /// Initializes a new instance of the <see cref="ItemData"/> class.
            /// </summary>
            /// <param name="s">Item value to display.</param>
            /// <param name="index">Item index in the provider.</param>
            /// <param name="image">Item image.</param>
            /// <param name="useHtmlFormatting">Item value to display.</param>
            public ItemData(string s, int index, ImageSource? image, bool useHtmlFormatting)
            {
                String = s;
                Index = index;
                UseHtmlFormatting = useHtmlFormatting;
                Image = image;
                ItemBorderBrush = Brushes.Transparent;
            }

            /// <inheritdoc/>
            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// Gets or sets the string to display.
            /// </summary>
            public virtual string String { get; set; }

            /// <summary>
            /// Gets a value indicating whether to use HTML formatting.
            /// </summary>
            public bool UseHtmlFormatting { get; }

            /// <summary>
            /// Gets or sets the item index in the provider.
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// Gets or sets an image to display.
            /// </summary>
            public ImageSource? Image { get; set; }

            /// <summary>
            /// Gets or sets a border brush to display.
            /// </summary>
            public Brush ItemBorderBrush
            {
                get
                {
                    return itemBorderBrush;
                }

                set
                {
                    if (itemBorderBrush == value)
                        return;

                    itemBorderBrush = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(ItemBorderBrush)));
                }
            }

            /// <inheritdoc/>
            public override string ToString() => String;

            /// <inheritdoc/>
            protected override bool EqualsCore(ItemData other)
            {
                // Identity is the provider index plus the displayed string. For FilteredItemData
                // that string includes highlight markup.
                return Index == other.Index && String == other.String;
            }

            /// <inheritdoc/>
            protected override int GetHashCodeCore()
            {
                return HashCodeHelper.CombineHashCodes(new[]
                {
                    Index.GetHashCode(),
                    String?.GetHashCode() ?? 0,
                });
            }
        }

        /// <summary>
        /// Specifies a portion of a character string.
        /// </summary>
        [DebuggerDisplay("Start: {" + nameof(Start) + "}, Length: {" + nameof(Length) + "}")]
        public class TextSpan : ValueObject<TextSpan>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TextSpan"/> class.
            /// </summary>
            /// <param name="start">The zero-based starting character position of a range
            /// of characters in a string.</param>
            /// <param name="length">The number of characters in the range.</param>
            public TextSpan(int start, int length)
            {
                Start = start;
                Length = length;
            }

            /// <summary>
            /// Gets the zero-based starting character position of a range of characters in
            /// a string.
            /// </summary>
            public int Start { get; }

            /// <summary>
            /// Gets the number of characters in the range.
            /// </summary>
            public int Length { get; }

            /// <summary>
            /// Returns a <see cref="TextSpan" /> with the specified length combined with
            /// the current <see cref="Start" />.
            /// </summary>
            /// <param name="length">The number of characters in the range.</param>
            /// <returns>A <see cref="TextSpan" /> with the specified length combined with the
            /// current <see cref="Start" />.</returns>
            public TextSpan WithLength(int length)
            {
                return new TextSpan(Start, length);
            }

            /// <summary>
            /// Determines whether the specified position is within the range of this instance.
            /// </summary>
            /// <param name="position">The position to locate.</param>
            /// <returns><see langword="true" /> if the specified position is within the range of this
            /// instance; otherwise, <see langword="false" />.</returns>
            public bool Contains(int position) => (uint)(position - Start) < (uint)Length;

            /// <inheritdoc/>
            protected override bool EqualsCore(TextSpan other)
            {
                return Start == other.Start && Length == other.Length;
            }

            /// <inheritdoc/>
            protected override int GetHashCodeCore()
            {
                return HashCodeHelper.CombineHashCodes(new[]
                {
                    Start.GetHashCode(), Length.GetHashCode(),
                });
            }
        }

        /// <summary>
        /// Contains information about a filter match.
        /// </summary>
        public class ItemFilterTextMatch : ValueObject<ItemFilterTextMatch>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ItemFilterTextMatch"/> class.
            /// </summary>
            /// <param name="matchedTextSpans">The matched text spans.</param>
            public ItemFilterTextMatch(IEnumerable<TextSpan> matchedTextSpans)
            {
                if (matchedTextSpans == null)
                    throw new ArgumentNullException(nameof(matchedTextSpans));

                // The spans are copied into an array, so later changes to the source sequence do
                // not affect this match.
                MatchedTextSpans = matchedTextSpans.ToArray();
            }

            /// <summary>
            /// Gets all the info about matched substrings in a
            /// string filtered with <see cref="Filter"/>.
            /// </summary>
            public IReadOnlyList<TextSpan> MatchedTextSpans { get; }

            /// <inheritdoc/>
            protected override bool EqualsCore(ItemFilterTextMatch other)
            {
                return MatchedTextSpans.SequenceEqual(other.MatchedTextSpans);
            }

            /// <inheritdoc/>
            protected override int GetHashCodeCore()
            {
                return HashCodeHelper.CombineHashCodesForObjects(new object[]
                {
                    MatchedTextSpans,
                });
            }
        }

        /// <summary>
        /// Serves as an extension to <see cref="ItemData"/> required for filtering and sorting.
        /// </summary>
        public class FilteredItemData : ItemData
        {
            private IList<SpanWithHighlight>? filterMatchHighlight;
            private string? @string;

            /// <summary>
            /// Initializes a new instance of the <see cref="FilteredItemData"/> class.
            /// </summary>
            /// <param name="s">The item string.</param>
            /// <param name="index">Thr item index in the provider.</param>
            /// <param name="image">Item image.</param>
            /// <param name="useHtmlFormatting">Item value to display.</param>
            /// <param name="textMatch">The filter match instance.</param>
            public FilteredItemData(
                string s,
                int index,
                ImageSource? image,
                bool useHtmlFormatting,
                ItemFilterTextMatch? textMatch)
                : base(s, index, image, useHtmlFormatting)
            {
                TextMatch = textMatch;
            }

            /// <summary>
            /// Gets an instance of string filter match.
            /// </summary>
            public ItemFilterTextMatch? TextMatch { get; }

            /// <summary>
            /// Gets a string to display.
            /// Being HTML-formatted, depending on the value of
            /// <see cref="ItemData.UseHtmlFormatting"/> property.
            /// </summary>
            public override string String
            {
                get
                {
                    // When a match exists, the displayed string is the marked-up version with
                    // matched runs wrapped in <b> tags. It is built lazily and cached. Without a
                    // match, the raw string is returned.
                    if (TextMatch != null)
                    {
                        if (htmlString == null)
                            htmlString = GetHtmlString();
                        return htmlString;
                    }

                    // SourceString holds the raw text without markup. The comparer uses it, so
                    // tags never affect sort order.
                    return @string!;
                }

                set
                {
                    @string = value;
                }
            }

            private string? htmlString;

            /// <summary>
            /// Gets an item string, without any filter match highlights.
            /// </summary>
            public string? SourceString { get => @string; }

            /// <summary>
            /// Gets a sequence of <see cref="SpanWithHighlight"/> objects representing lists's item
            /// string processed with <see cref="Filter"/> string filter.
            /// </summary>
            /// <returns>A sequence of <see cref="SpanWithHighlight"/> objects representing
            /// lists's item string.</returns>
            public IEnumerable<SpanWithHighlight> GetFilterMatchHighlightedSpans()
            {
                // Built once and cached. TextMatch and the source string are set at construction,
                // and String's setter does not reset this cache.
                if (filterMatchHighlight == null)
                {
                    filterMatchHighlight = new List<SpanWithHighlight>();

                    var itemString = @string!;
                    var textSpans = TextMatch?.MatchedTextSpans;

                    // The walk assumes the spans are in ascending order and do not overlap, as
                    // both matchers produce them. Example: "BeginEdit" with spans (0,1) and (5,1)
                    // yields highlighted (0,1), plain (1,4), highlighted (5,1), plain (6,3).
                    // Together the runs cover the string exactly once.
                    if (textSpans != null && textSpans.Any())
                    {
                        var beginIndexToCrop = 0;
                        var charsToCrop = 0;
                        var spanIndex = 0;
                        for (var charIndex = 0; charIndex < itemString.Length; charIndex++)
                        {
                            // Only spans not yet emitted are tested, so a character belongs to an
                            // unmatched run until the next pending span reaches it.
                            if (textSpans.Skip(spanIndex).All(x => !x.Contains(charIndex)))
                            {
                                // we're not within a highlight-able sub-string
                                charsToCrop++;
                            }
                            else
                            {
                                if (charsToCrop > 0)
                                {
                                    filterMatchHighlight.Add(
                                        new SpanWithHighlight(
                                            new TextSpan(beginIndexToCrop, charsToCrop), false));
                                }

                                var textSpan = textSpans[spanIndex];
                                filterMatchHighlight.Add(new SpanWithHighlight(textSpan, true));

                                spanIndex++;
                                // Jumps to the last character of the span. The loop increment then
                                // moves past it, and the next plain run starts right after the
                                // span.
                                charIndex += textSpan.Length - 1;
                                beginIndexToCrop = charIndex + 1;
                                charsToCrop = 0;
                            }
                        }

                        // Flushes the plain tail after the last highlighted span.
                        if (charsToCrop > 0)
                        {
                            filterMatchHighlight.Add(
                                new SpanWithHighlight(
                                    new TextSpan(beginIndexToCrop, charsToCrop), false));
                        }
                    }
                    else
                    {
                        filterMatchHighlight.Add(
                            new SpanWithHighlight(new TextSpan(0, itemString.Length), false));
                    }
                }

                return filterMatchHighlight;
            }

            /// <inheritdoc/>
            protected override int GetHashCodeCore()
            {
                // Combines the base hash (index and string) with the match, consistent with
                // EqualsCore.
                return HashCodeHelper.CombineHashCodes(new[]
                {
                    base.GetHashCodeCore(),
                    TextMatch?.GetHashCode() ?? 0,
                });
            }

            /// <inheritdoc/>
            protected override bool EqualsCore(ItemData other)
            {
                if (!base.EqualsCore(other))
                    return false;

                if (other is not FilteredItemData fOther)
                    return false;

                // Items compare equal only when provider index, displayed string and match spans
                // all agree. A changed highlight therefore counts as different content and forces
                // a rebuild.
                return TextMatch == fOther.TextMatch;
            }

            private string GetHtmlString()
            {
                var itemString = @string!;

                if (TextMatch == null)
                    return itemString;

                var builder = new StringBuilder();

                // The runs cover the whole string in order, so concatenating them reproduces the
                // text with bold tags around the matched parts.
                foreach (var span in GetFilterMatchHighlightedSpans())
                {
                    var filterMatch = span.Span;
                    var str = itemString.Substring(filterMatch.Start, filterMatch.Length);
                    builder.Append(span.Highlighted ? "<b>" + str + "</b>" : str);
                }

                return builder.ToString();
            }

            /// <summary>
            /// Provides a contract for substring highlighting.
            /// </summary>
            public class SpanWithHighlight
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="SpanWithHighlight"/> class.
                /// </summary>
                /// <param name="span">A string.</param>
                /// <param name="highlighted">Whether to highlight or not.</param>
                public SpanWithHighlight(TextSpan span, bool highlighted)
                {
                    Span = span;
                    Highlighted = highlighted;
                }

                /// <summary>
                /// Gets a value that contains text position information
                /// to be matched against code completion list filter.
                /// </summary>
                public TextSpan Span { get; }

                /// <summary>
                /// Gets a value indicating whether text needs highlighting or not.
                /// </summary>
                public bool Highlighted { get; }
            }
        }

        /// <summary>
        /// Defines a class that allows objects to be sorted. Intended to sort
        /// <see cref="FilteredItemData"/>.
        /// </summary>
        protected class CompletionItemDataComparer : IComparer<FilteredItemData>
        {
            private readonly IComparer<string?> comparer;

            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="CompletionItemDataComparer"/> class.
            /// </summary>
            /// <param name="comparer">The comparer.</param>
            public CompletionItemDataComparer(IComparer<string?> comparer)
            {
                this.comparer = comparer;
            }

            /// <summary>
            /// Compares two instances of <see cref="FilteredItemData"/>.
            /// </summary>
            /// <param name="itemX">The first item to compare.</param>
            /// <param name="itemY">The second item to compare.</param>
            /// <returns>A signed integer that indicates the relative values of
            /// <paramref name="itemX" /> and <paramref name="itemY" />, as shown in the following table.
            /// <list type="table"><listheader><term> Value</term><description> Meaning</description></listheader>
            /// <item><term> Less than zero</term><description> <paramref name="itemX" /> is less
            /// than <paramref name="itemY" />.</description></item>
            /// <item><term> Zero</term><description> <paramref name="itemX" /> equals
            /// <paramref name="itemY" />.</description></item><item><term> Greater than zero</term>
            /// <description> <paramref name="itemX" /> is greater than
            /// <paramref name="itemY" />.</description></item></list></returns>
            public int Compare(FilteredItemData itemX, FilteredItemData itemY)
            {
                // Compares raw source strings. The display string may carry bold markup that would
                // distort ordering.
                return comparer.Compare(itemX.SourceString, itemY.SourceString);
            }
        }
    }
}
