#nullable disable

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Syntax;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Encapsulates all searching functions for <see cref="TextEditorBase"/>
    /// and <see cref="TextEditor"/>.
    /// Can be used <see cref="Shared"/> by all editors within application.
    /// </summary>
    public class SearchManager
    {
        private static SearchManager? sharedSearch;

        private static SearchManager? declarationSearch;

        /// <summary>
        /// Files of a multi-source pass, in visiting order; filled only by InitSearch handlers.
        /// </summary>
        private readonly List<string> searchList = new List<string>();

        /// <summary>
        /// Set back to true by each new Find, ReplaceAll or MarkAll.
        /// </summary>
        private bool firstSearch = true;

        // Current search engine created when Find called and search interval.
        private ISearch? search;

        // Search engine of control which starts search.
        private ISearch? curSearch;

        // Last search text.
        private string searchText = string.Empty;

        // True if search engine is shared.
        private bool shared;

        // Search <see cref="InCycledSearch"/>.
        private bool inCycledSearch;

        // Search options.
        private SearchOptions searchOptions;

        // Search expression.
        private Regex? searchExpression;

        // Number of update searches.
        private int updateCount;

        /// <summary>
        /// Occurs when init search called.
        /// </summary>
        public event InitSearchEvent? InitSearch;

        /// <summary>
        /// Occurs when got search from file name.
        /// </summary>
        public event GetSearchEvent? GetSearch;

        /// <summary>
        /// Occurs when provided search changed.
        /// </summary>
        public event EventHandler<SearchChangedEventArgs>? SearchChanged;

        /// <summary>
        /// Occurs when search results are available.
        /// </summary>
        public event EventHandler<SearchResultsEventArgs>? SearchResultsAvailable;

        /// <summary>
        /// Occurs when text found.
        /// </summary>
        public event TextFoundEvent? TextFound;

        /// <summary>
        /// Gets shared search.
        /// </summary>
        public static SearchManager SharedSearch
        {
            // Created on first read; later reads return the same instance.
            get
            {
                if (sharedSearch == null)
                {
                    sharedSearch = new SearchManager();
                }

                return sharedSearch;
            }
        }

        /// <summary>
        ///  Gets or sets declaration search manager.
        /// </summary>
        public static SearchManager? DeclarationSearch
        {
            get
            {
                return declarationSearch;
            }

            set
            {
                declarationSearch = value;
            }
        }

        /// <summary>
        /// Gets or sets whether begins new search or repeats (search Next).
        /// </summary>
        /// <value><c>true</c> if first search; otherwise <c>false</c>.</value>
        public bool FirstSearch
        {
            get
            {
                return firstSearch;
            }

            set
            {
                firstSearch = value;
            }
        }

        /// <summary>
        /// Gets whether currently in cycled search.
        /// </summary>
        /// <value><c>true</c> if in cycled search; otherwise <c>false</c>.</value>
        public bool InCycledSearch
        {
            get
            {
                return inCycledSearch;
            }

            set
            {
                inCycledSearch = value;
            }
        }

        /// <summary>
        /// Gets current search engine.
        /// Only one search engine in application can provide search interval: selected or all
        /// editor (file).
        /// </summary>
        public ISearch? Search
        {
            get
            {
                return search;
            }
        }

        /// <summary>
        /// Gets whether in incremental search.
        /// </summary>
        public bool InIncrementalSearch
        {
            get
            {
                Init(ref search, SearchOptions.None);

                if (search == null)
                {
                    return false;
                }

                return search.InIncrementalSearch;
            }
        }

        /// <summary>
        /// Gets incremental search string.
        /// </summary>
        public string IncrementalSearchString
        {
            get
            {
                Init(ref search, SearchOptions.None);

                if (search == null)
                {
                    return string.Empty;
                }

                return search.IncrementalSearchString;
            }
        }

        /// <summary>
        /// Gets or sets current search position.
        /// </summary>
        public Point SearchPos
        {
            get
            {
                Init(ref search, SearchOptions.None);

                if (search == null)
                {
                    return Point.Empty;
                }

                return search.SearchPos;
            }

            set
            {
                ISearch? s = Search;
                // Init also writes the engine it settles on into the search field, so Search below
                // returns the engine InitSearch chose, not the local copy.
                Init(ref s, SearchOptions.None);
                if (Search != null)
                {
                    Search.SearchPos = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets search options <see cref="SearchOptions"/>.
        /// </summary>
        public SearchOptions SearchOptions
        {
            get
            {
                Init(ref search, SearchOptions.None);

                if (search == null)
                {
                    return SearchOptions.None;
                }

                return search.SearchOptions;
            }

            set
            {
                Init(ref search, SearchOptions.None);

                if (search != null)
                {
                    search.SearchOptions = value;
                }
            }
        }

        /// <summary>
        /// Gets found text length.
        /// </summary>
        public int SearchLen
        {
            get
            {
                Init(ref search, SearchOptions.None);

                if (search == null)
                {
                    return 0;
                }

                return search.SearchLen;
            }
        }

        /// <summary>
        /// Gets or sets search dialog.
        /// </summary>
        /// <value><see cref="ISearchDialog"/> instance.</value>
        public ISearchDialog? SearchDialog
        {
            get
            {
                Init(ref search, SearchOptions.None);

                if (search == null)
                {
                    return null;
                }

                return search.SearchDialog;
            }

            set
            {
                Init(ref search, SearchOptions.None);

                if (search != null)
                {
                    search.SearchDialog = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets go to line dialog.
        /// </summary>
        /// <value><see cref="IGotoLineDialog"/> instance.</value>
        public IGotoLineDialog? GotoLineDialog
        {
            get
            {
                Init(ref search, SearchOptions.None);

                if (search == null)
                {
                    return null;
                }

                return search.GotoLineDialog;
            }

            set
            {
                Init(ref search, SearchOptions.None);

                if (search != null)
                {
                    search.GotoLineDialog = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether search is shared.
        /// <seealso cref="SearchManager.SharedSearch"/>
        /// </summary>
        /// <value><c>true</c> if search is shared; otherwise <c>false</c>.</value>
        public bool Shared
        {
            get
            {
                return shared;
            }

            set
            {
                shared = value;
            }
        }

        /// <summary>
        /// Inits search list if needed and calls <see cref="InitSearch"/> event.
        /// </summary>
        /// <param name="search">Search before call.</param>
        /// <param name="filter">Additional filter.</param>
        public void InitSearchList(
            ref ISearch? search,
            SearchOptions options,
            string? filter = "")
        {
            // The list is cleared on every call. Without an InitSearch subscriber it stays empty
            // and the engine is left as passed.
            searchList.Clear();

            if (InitSearch != null)
            {
                InitSearchEventArgs e = new InitSearchEventArgs(search, searchList, options, filter);
                InitSearch(this, e);
                search = e.Search;
            }
        }

        /// <summary>
        /// Updates search.
        /// </summary>
        /// <param name="search">New current search.</param>
        /// <param name="update">If set, updates internal search field.</param>
        public virtual void UpdateSearch(ISearch? search, bool update)
        {
            this.search = search;

            // While FindText is reporting a file found on disk, updateCount is above zero. Engines
            // handed in during that time replace the current search but not curSearch, which stays
            // the marker for where a multi-source pass began.
            if (update && updateCount == 0)
            {
                curSearch = search;
            }
        }

        /// <summary>
        /// Being called when search engine <c>search</c> finished search (for example,
        /// source file being closed).
        /// </summary>
        public virtual void Done(ISearch? search)
        {
            // The static SearchDialog.Done runs for every engine passed in, whether or not it is
            // current here.
            global::Veldevik.Editor.Wpf.SearchDialog.Done(search);

            // Only references equal to this engine are dropped. Resetting FirstSearch makes the
            // next search start over.
            if (this.search == search)
            {
                this.search = null;
                FirstSearch = true;
            }

            if (curSearch == search)
            {
                curSearch = null;
            }
        }

        /// <summary>
        /// Inits search: creates search list via InitSearch event.
        /// If searchOptions has <see cref="SearchOptions.CurrentProject"/> or
        /// <see cref="SearchOptions.EntireSolution"/>, searchList will be filled.
        /// </summary>
        /// <seealso cref="InitSearch"/>
        public virtual void Init(
            ref ISearch? search,
            SearchOptions options,
            string? filter = "")
        {
            // Rebuilds the file list and lets InitSearch swap the engine, then points both the
            // current engine and curSearch at the result. Nearly every member here calls this
            // first. So even reading a property such as SearchPos or SearchLen can refill the
            // list, change Search and move curSearch.
            InitSearchList(ref search, options, filter);
            this.search = search;
            curSearch = search;
        }

        /// <summary>
        /// Finds text in file using search options.
        /// </summary>
        /// <param name="fileName">File to search.</param>
        /// <param name="text">Text to find.</param>
        /// <param name="options">Search options (forward, whole word, etc.).</param>
        /// <param name="expression">Regular expressions or <c>null</c>.</param>
        /// <param name="search">Opened source will be assigned with search interface.</param>
        /// <returns><c>true</c> if found; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// If <paramref name="text"/> is found, then fires <see cref="TextFound"/>.
        /// <para>
        /// If event consumer provided search interface (to manipulate with opened source),
        /// then <paramref name="search"/> is returned with this consumer.
        /// </para>
        /// </remarks>
        public virtual bool FindText(
            string fileName,
            string? text,
            SearchOptions options,
            Regex? expression,
            out ISearch? search)
        {
            bool foundInFile = false;
            search = null;

            FileInfo fileInfo = new FileInfo(fileName);

            // A missing file is skipped: the result is false with search null, and nothing is
            // thrown.
            if (fileInfo.Exists)
            {
                ITextStrings lines = new TextStrings();
                // The whole file is loaded into a fresh TextStrings, apart from any editor that
                // has it open.
                lines.LoadFile(fileName);

                Point position = Point.Empty;

                if ((options & SearchOptions.BackwardSearch) != 0 && lines.Count > 0)
                {
                    // Backward search starts after the last character of the last line. Point
                    // holds the column in X and the line in Y: for 3 lines with the last one 10
                    // characters long, the position is (10, 2).
                    position = new Point(lines[lines.Count - 1].Length, lines.Count - 1);
                }

                foundInFile = lines.Find(
                    text,
                    options,
                    expression,
                    ref position,
                    out int len,
                    out Match? match,
                    false);

                if (foundInFile)
                {
                    // The count is raised around OnTextFound so that UpdateSearch calls made by
                    // TextFound handlers leave curSearch alone. The finally block lowers it again
                    // even when a handler throws.
                    updateCount++;

                    try
                    {
                        // multiLine is true only when a regex is given with
                        // RegexOptions.Multiline.
                        OnTextFound(fileName, text, options, expression, match, position, len,
                            expression != null && (expression.Options & RegexOptions.Multiline) != 0,
                            out search);
                        // Only a hit in a disk file clears FirstSearch here.
                        FirstSearch = false;
                    }
                    finally
                    {
                        updateCount--;
                    }
                }
            }

            return foundInFile;
        }

        /// <summary>
        /// Does search using sourceObject with specified text and options.
        /// </summary>
        /// <param name="search">
        /// <see cref="ISearch" /> object to launch search (for example,
        /// for <see cref="TextEditorBase" /> sourceObject contains interface returned
        /// by function <c>OnQueryInterface</c> of <see cref="TextEditorBase" />).
        /// </param>
        /// <param name="text">String to search.</param>
        /// <param name="options">Special search options (see <see cref="SearchOptions"/>).</param>
        /// <param name="expression">String represented regular expression.</param>
        /// <returns>
        /// <see langword="true" /> if <paramref name="text" /> is found, <see langword="false" />
        /// otherwise.
        /// </returns>
        /// <remarks>
        /// If string found, search opens (if sourceObject with item
        /// <see cref="ISearch.SourceFileName" /> opened) file and moves cursor to position of
        /// occurs of found string.
        /// If SearchOptions.EntireSolution is provided in options string searches in all files of
        /// project and sourceObject.
        /// </remarks>
        public virtual bool Find(ISearch? search, string? text, SearchOptions options, Regex? expression)
        {
            // Init runs first, so an InitSearch handler may replace the engine before its file
            // name is read below.
            Init(ref search, options);
            firstSearch = true;
            searchOptions = options;
            searchExpression = expression;
            // Kept for FindNext and FindPrevious, which reuse it when called without text.
            searchText = text!;

            string fileName = GetSourceFileNameFromSearch(search);

            // The current engine is tried first. The loop below runs only when there is no engine
            // or it found nothing.
            bool found = search != null &&
                search.Find(text, options, expression);

            // Marker for a full circle: the loop stops when NextSearch hands back this engine.
            ISearch? startSearch = curSearch ?? search;

            string lastFileSearched = string.Empty;

            while (!found)
            {
                ISearch? newSearch = search;

                if (!NextSearch(searchOptions, ref fileName, ref newSearch))
                {
                    break;
                }

                if (newSearch != null)
                {
                    if (newSearch == startSearch)
                    {
                        break;
                    }

                    _ = newSearch.SearchOptions;
                    // Other sources are searched whole (EntireScope) and without wrapping; going
                    // around is done by moving across sources instead.
                    found = newSearch.Find(text, options & ~SearchOptions.CycledSearch | SearchOptions.EntireScope, expression, true, false);
                    _ = newSearch.SearchOptions;
                }
                else
                {
                    // Files with no open engine are tracked by name. The first one reached is
                    // remembered, and meeting it again means every listed file was tried.
                    // string.Compare here is culture-sensitive and case-sensitive.
                    if (!string.IsNullOrEmpty(lastFileSearched) && string.Compare(lastFileSearched, fileName) == 0)
                    {
                        break;
                    }

                    // Disk files are searched forward from their start, whatever direction was
                    // requested.
                    found = FindText(fileName, text,
                        options & ~SearchOptions.BackwardSearch &
                            ~SearchOptions.CycledSearch | SearchOptions.EntireScope,
                        searchExpression, out newSearch);
                }

                // Set only once, on the first pass, so it keeps the first file name reached.
                if (lastFileSearched == string.Empty)
                {
                    lastFileSearched = fileName;
                }
            }

            return found;
        }

        /// <summary>
        /// Finds text in current search (<see cref="Search"/> property) using search options.
        /// </summary>
        /// <param name="s">Text to find.</param>
        /// <param name="options">Search options (forward, whole word, etc.).</param>
        /// <param name="expression">Regular expressions or <c>null</c>.</param>
        /// <param name="position">If found, updates current position.</param>
        /// <param name="len">Length of found text.</param>
        /// <param name="match">Found match.</param>
        /// <returns><c>true</c> if found; otherwise <c>false</c>.</returns>
        public bool Find(
            string? s,
            SearchOptions options,
            Regex? expression,
            ref Point position,
            out int len,
            out Match? match)
        {
            Init(ref search, SearchOptions.None);
            len = 0;
            // Outputs default to 0 and Match.Empty when there is no engine.
            match = Match.Empty;

            if (search == null)
            {
                return false;
            }

            return search.Find(s, options, expression, ref position, out len, out match, false);
        }

        /// <summary>
        /// Finds text in search using current settings of text and search options.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if something found, <see langword="false" /> otherwise.
        /// </returns>
        /// <remarks>
        /// Finds text in search with backward direction.
        /// <para>If text was not found in current source then searches in next sources.
        /// </para>
        /// </remarks>
        public virtual bool FindPrevious()
        {
            return FindPrevious(null);
        }

        /// <summary>
        /// Finds text in search using current settings of text and search options.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if something found, <see langword="false" /> otherwise.
        /// </returns>
        public virtual bool FindNext()
        {
            return FindNext(null);
        }

        /// <summary>
        /// Whether can call <see cref="FindPrevious"/>.
        /// </summary>
        public virtual bool CanFindPrevious()
        {
            // FirstSearch is cleared when FindText reports a hit or by a caller. Find, ReplaceAll,
            // MarkAll and Done set it back.
            return !firstSearch && search != null;
        }

        /// <summary>
        /// Whether can call <see cref="FindNext"/>.
        /// </summary>
        public virtual bool CanFindNext()
        {
            return !firstSearch && search != null;
        }

        /// <summary>
        /// Gets whether can search selected text.
        /// </summary>
        public virtual bool CanFindNextSelected()
        {
            return search is TextEditor && search.CanFindNextSelected();
        }

        /// <summary>
        /// Gets whether can search selected text.
        /// </summary>
        public virtual bool CanFindPreviousSelected()
        {
            return search is TextEditor && search.CanFindPreviousSelected();
        }

        /// <summary>
        /// Finds next selected text.
        /// </summary>
        public virtual bool FindNextSelected()
        {
            // Short-circuit: the cast runs only after CanFindNextSelected has shown that search is
            // a TextEditor.
            return CanFindNextSelected() &&
                FindNext(((TextEditor)search!).Selection.SelectedText);
        }

        /// <summary>
        /// Finds previous selected text.
        /// </summary>
        public virtual bool FindPreviousSelected()
        {
            // The cast runs only after CanFindPreviousSelected has shown that search is a
            // TextEditor.
            return CanFindPreviousSelected() &&
                FindPrevious(((TextEditor)search!).Selection.SelectedText);
        }

        /// <summary>
        /// Replaces all text in search with replace.
        /// </summary>
        /// <param name="search">Source to replace.</param>
        /// <param name="text">Text to search.</param>
        /// <param name="replaceWith">Text to replace.</param>
        /// <param name="options">Search options (see <see cref="SearchOptions"/>).</param>
        /// <param name="expression">String represented regular expression.</param>
        /// <param name="count">Number of replacements.</param>
        /// <param name="abort">
        /// Internal, indicates whether entire search solution must be aborted.
        /// </param>
        /// <returns>
        /// <see langword="true" /> if <paramref name="text" /> was replaced at least once,
        /// <see langword="false" /> otherwise.
        /// </returns>
        /// <remarks>
        /// If sourceObject has <see cref="SearchOptions.EntireScope" /> option, then the method
        /// searches and replaces text through entire sourceObject (project, all sources (documents),
        /// etc.).
        /// </remarks>
        public virtual bool ReplaceAll(
            ISearch? search,
            string? text,
            string replaceWith,
            SearchOptions options,
            Regex? expression,
            out int count,
            out bool abort)
        {
            // Each ReplaceAll call below overwrites abort, so on return it holds the value from
            // the last call made.
            abort = false;
            Init(ref search, options);
            firstSearch = true;
            searchOptions = options;
            searchExpression = expression;
            searchText = text!;

            count = 0;
            int cnt = 0;
            string fileName = GetSourceFileNameFromSearch(search);
            if (search != null)
            {
                // PromptOnReplace is removed so nothing is asked per occurrence. EntireScope
                // without CycledSearch makes each source be processed once, from start to end.
                search.ReplaceAll(text, replaceWith,
                    (options | SearchOptions.EntireScope) &
                        ~SearchOptions.CycledSearch &
                        ~SearchOptions.PromptOnReplace,
                    expression, out cnt, out abort);
                count += cnt;
            }

            // The loop stops when NextSearch comes back to this engine.
            ISearch? startSearch = curSearch ?? search;

            ISearch? newSearch = search;

            while (!abort && NextSearch(searchOptions, ref fileName, ref newSearch))
            {
                if (newSearch != null)
                {
                    // If neither marker was set, the first engine met becomes the start, so the
                    // loop ends when the list brings it round again.
                    if (startSearch == null)
                    {
                        startSearch = newSearch;
                    }

                    if (newSearch == startSearch)
                    {
                        break;
                    }

                    cnt = 0;
                    newSearch.ReplaceAll(text, replaceWith,
                        (options | SearchOptions.EntireScope) &
                            ~SearchOptions.CycledSearch &
                            ~SearchOptions.PromptOnReplace,
                        expression, out cnt, out abort);
                    count += cnt;
                }
                else
                {
                    // A file with no open engine gets replacements only when FindText finds the
                    // text and a TextFound handler hands back an engine for it. Otherwise the file
                    // is left as it is.
                    if (FindText(fileName, text,
                            searchOptions & ~SearchOptions.CycledSearch &
                            ~SearchOptions.BackwardSearch | SearchOptions.EntireScope,
                            searchExpression, out newSearch) &&
                        newSearch != null)
                    {
                        cnt = 0;
                        newSearch.ReplaceAll(text, replaceWith,
                            (options | SearchOptions.EntireScope) &
                                ~SearchOptions.CycledSearch &
                                ~SearchOptions.PromptOnReplace,
                            expression, out cnt, out abort);
                        count += cnt;
                    }
                }
            }

            // The count is summed over all sources; the result is true when at least one
            // replacement was made.
            return count > 0;
        }

        /// <summary>
        /// Marks all entries of text.
        /// </summary>
        /// <param name="search">Search to use.</param>
        /// <param name="text">Text to search to mark.</param>
        /// <param name="options">Search options.</param>
        /// <param name="expression">Regular expressions or <c>null</c>.</param>
        /// <param name="clearPrevious">Whether previous marks must be cleared before search.</param>
        /// <returns>Number of entries marked.</returns>
        public virtual int MarkAll(
            ISearch? search,
            string text,
            SearchOptions options,
            Regex? expression,
            bool clearPrevious)
        {
            // Set before Init; Init does not touch it.
            firstSearch = true;
            Init(ref search, options);
            searchOptions = options;
            searchExpression = expression;
            searchText = text;

            int count = 0;
            int cnt = 0;
            string fileName = GetSourceFileNameFromSearch(search);
            if (search != null)
            {
                // clearPrevious is passed to every source, not only the first one.
                cnt = search.MarkAll(
                    text,
                    (options | SearchOptions.EntireScope) & ~SearchOptions.CycledSearch,
                    expression,
                    clearPrevious);
                count += cnt;
            }

            ISearch? startSearch = curSearch ?? search;

            ISearch? newSearch = search;

            while (NextSearch(searchOptions, ref fileName, ref newSearch))
            {
                if (newSearch != null)
                {
                    // If neither marker was set, the first engine met becomes the start of the
                    // cycle.
                    if (startSearch == null)
                    {
                        startSearch = newSearch;
                    }

                    if (newSearch == startSearch)
                    {
                        break;
                    }

                    cnt = newSearch.MarkAll(
                        text,
                        (options | SearchOptions.EntireScope) & ~SearchOptions.CycledSearch,
                        expression,
                        clearPrevious);
                    count += cnt;
                }
                else
                {
                    // A disk file is marked only when FindText finds the text and a TextFound
                    // handler hands back an engine for it.
                    if (FindText(fileName, text,
                            searchOptions & ~SearchOptions.CycledSearch &
                            ~SearchOptions.BackwardSearch | SearchOptions.EntireScope,
                            searchExpression, out newSearch) &&
                        newSearch != null)
                    {
                        cnt = newSearch.MarkAll(
                            text,
                            (options | SearchOptions.EntireScope) &
                            ~SearchOptions.CycledSearch,
                            expression,
                            clearPrevious);
                        count += cnt;
                    }
                }
            }

            // The sum of marks over every source visited.
            return count;
        }

        /// <summary>
        /// Called when text was found. Fires <see cref="TextFound"/> event and, as result
        /// can return search interface.
        /// </summary>
        /// <remarks>
        /// Derived class can provide any actions when text found.<br/>
        /// May optionally return search interface of found text: if this interface
        /// is provided, <see cref="Done"/> method will be called when search elements will be
        /// destroyed.
        /// <para>
        /// If <paramref name="search"/> is assigned, then derived
        /// class must delete search interface object in Done function!
        /// </para>
        /// </remarks>
        public virtual void OnTextFound(
            string fileName,
            string? text,
            SearchOptions options,
            Regex? expression,
            Match? match,
            Point position,
            int len,
            bool multiLine,
            out ISearch? search)
        {
            // Only the event fills search; without subscribers it stays null. SearchChanged fires
            // when the returned engine differs from the current one, but the current engine is not
            // replaced here.
            ISearch? oldSearch = this.search;
            search = null;

            if (TextFound != null)
            {
                TextFoundEventArgs e = new TextFoundEventArgs(
                    fileName,
                    text,
                    options,
                    expression,
                    match,
                    position,
                    len,
                    multiLine);
                TextFound(this, e);

                search = e.Search;

                if (oldSearch != search)
                {
                    OnSearchChanged(oldSearch, search);
                }
            }
        }

        /// <summary>
        /// Calls <see cref="TextFound"/> event and optionally returns search interface.
        /// </summary>
        public virtual void OnTextFound(ISearch? search)
        {
            // The current engine is replaced before handlers run, so they see it through Search.
            this.search = search;

            if (TextFound != null)
            {
                TextFound(this, new TextFoundEventArgs(search!));
            }
        }

        /// <summary>
        /// Shows text not found.
        /// </summary>
        /// <remarks>
        /// Before being called <see cref="Done"/> removes all created search capabilities (for
        /// example, release source).
        /// </remarks>
        public virtual void ShowNotFound(ISearch? search, string? caption)
        {
            // With CycledSearch, once FirstSearch has been cleared, the message says the search
            // came back to its start position rather than that the text was not found. searchText
            // fills the placeholder in either message.
            bool reachStartPos = (searchOptions & SearchOptions.CycledSearch) != 0 && !FirstSearch;

            // SilentSearch hides only the message; the rest of this method still runs.
            if ((searchOptions & SearchOptions.SilentSearch) == 0)
            {
                MessageBoxWpfHandler.Show(
                    string.Format(reachStartPos ? StringConsts.SearchReachedStartPos :
                        StringConsts.StringNotFound, searchText), caption);
            }

            if (reachStartPos)
            {
                FirstSearch = false;
            }
        }

        /// <summary>
        /// Finds all text between start and end ranges of interval.
        /// </summary>
        /// <param name="text">Text to find.</param>
        /// <param name="options">Special search options (see <see cref="SearchOptions"/>).</param>
        /// <param name="expression">String represented regular expression.</param>
        /// <param name="ranges">Ranges of editor to search.</param>
        /// <returns>
        /// <see langword="true" /> if <paramref name="text" /> is found, <see langword="false"/>
        /// otherwise.
        /// </returns>
        /// <remarks>
        /// Interval is defined by ranges where start coordinate is the first item in span and end
        /// coordinate is the last one.
        /// </remarks>
        public bool Find(string? text, SearchOptions options, Regex? expression,
            IList<IRange> ranges)
        {
            Init(ref search, options);

            if (search == null)
            {
                return false;
            }

            return search.Find(text, options, expression, ranges);
        }

        /// <summary>
        /// Replaces selection with <c>replaceWith</c> if found.
        /// </summary>
        /// <param name="text">Text to search.</param>
        /// <param name="replaceWith">Text to replace.</param>
        /// <returns>
        /// <see langword="true" /> if text is found and selection now contains new text
        /// <paramref name="replaceWith" />, <see langword="false"/> otherwise.
        /// </returns>
        public bool Replace(string? text, string? replaceWith)
        {
            Init(ref search, SearchOptions.None);

            if (search == null)
            {
                return false;
            }

            return search.Replace(text, replaceWith);
        }

        /// <summary>
        /// Replaces selection with <c>replaceWith</c> if found.
        /// </summary>
        /// <param name="text">Text to search.</param>
        /// <param name="replaceWith">Text to replace.</param>
        /// <param name="options">Special search this.options.</param>
        /// <returns>
        /// <see langword="true" /> if text is found and selection now contains new text
        /// <paramref name="replaceWith" />, <see langword="false"/> otherwise.
        /// </returns>
        public bool Replace(string? text, string? replaceWith, SearchOptions options)
        {
            Init(ref search, options);

            if (search == null)
            {
                return false;
            }

            return search.Replace(text, replaceWith, options);
        }

        /// <summary>
        /// Replaces selection with <c>replaceWith</c> if found.
        /// </summary>
        /// <param name="text">Text to search.</param>
        /// <param name="replaceWith">Text to replace.</param>
        /// <param name="options">Special search options.</param>
        /// <param name="expression">String represented regular expression.</param>
        /// <returns>
        /// <see langword="true" /> if text is found and selection now contains new text
        /// <paramref name="replaceWith" />,
        /// <see langword="false"/> otherwise.
        /// </returns>
        public bool Replace(string? text, string? replaceWith, SearchOptions options,
            Regex? expression)
        {
            Init(ref search, options);

            if (search == null)
            {
                return false;
            }

            return search.Replace(text, replaceWith, options, expression);
        }

        /// <summary>
        /// Gets whether need prompt on replace and returns found match.
        /// </summary>
        /// <param name="match">Match found.</param>
        /// <remarks>
        /// Current search dialog can call this function to test whether prompting required.
        /// </remarks>
        public bool NeedReplaceCurrent(out Match? match)
        {
            match = Match.Empty;
            Init(ref search, SearchOptions.None);

            if (search == null)
            {
                return false;
            }

            return search.NeedReplaceCurrent(out match);
        }

        /// <summary>
        /// Replaces current occurance of text.
        /// </summary>
        /// <param name="replaceWith">Text to replace.</param>
        /// <param name="options">Options used in regular expressions.</param>
        /// <param name="match">Match used in regular expression.</param>
        public bool ReplaceCurrent(string? replaceWith, SearchOptions options, Match? match)
        {
            Init(ref search, options);

            if (search == null)
            {
                return false;
            }

            return search.ReplaceCurrent(replaceWith, options, match);
        }

        /// <summary>
        /// Starts incremental search.
        /// </summary>
        public void StartIncrementalSearch()
        {
            Init(ref search, SearchOptions.None);

            if (search != null)
            {
                search.StartIncrementalSearch();
            }
        }

        /// <summary>
        /// Starts increments search.
        /// </summary>
        /// <param name="backwardSearch">
        /// <see langword="true" /> for backward incremental search,
        /// <see langword="false"/> otherwise.
        /// </param>
        public void StartIncrementalSearch(bool backwardSearch)
        {
            Init(ref search, SearchOptions.None);

            if (search != null)
            {
                search.StartIncrementalSearch(backwardSearch);
            }
        }

        /// <summary>
        /// Finishes increments search.
        /// </summary>
        public void FinishIncrementalSearch()
        {
            Init(ref search, SearchOptions.None);

            if (search != null)
            {
                search.FinishIncrementalSearch();
            }
        }

        /// <summary>
        /// Incremental search with the specified key. Returns <see langword="true"/> if key
        /// was recognized as (back)space/enter/escape. Returns <see langword="false"/> if not
        /// recognized and should search.
        /// </summary>
        /// <param name="key">Key to add to search string.</param>
        /// <param name="deleteLast">
        /// <see langword="true" /> to delete last character, <see langword="false"/> otherwise.
        /// </param>
        public bool IncrementalSearch(string key, bool deleteLast)
        {
            Init(ref search, SearchOptions.None);

            if (search == null)
            {
                return false;
            }

            return search.IncrementalSearch(key, deleteLast);
        }

        /// <summary>
        /// Gets text at cursor: selected text is returned or a word at cursor position.
        /// </summary>
        public string GetTextToSearchAtCursor()
        {
            Init(ref search, SearchOptions.None);

            if (search == null)
            {
                return string.Empty;
            }

            return search.GetTextToSearchAtCursor();
        }

        /// <summary>
        /// Gets whether current search can search specified text (at cursor or selected).
        /// </summary>
        public bool CanSearchSelection(out string selectedText)
        {
            selectedText = string.Empty;
            Init(ref search, SearchOptions.None);

            if (search == null)
            {
                return false;
            }

            return search.CanSearchSelection(out selectedText);
        }

        /// <summary>
        /// Searches for a text in current search engine.
        /// </summary>
        /// <param name="str">Text to search.</param>
        /// <param name="expression">Regular expression.</param>
        /// <param name="options">Search options.</param>
        /// <param name="firstSearch">Indicates whether is is the first search.</param>
        /// <param name="silent">Silent mode (no messages).</param>
        public bool DoFind(string str, SearchOptions options, Regex? expression,
            bool firstSearch, bool silent)
        {
            Init(ref search, options);

            if (search == null)
            {
                return false;
            }

            return search.Find(str, options, expression, FirstSearch, silent);
        }

        /// <summary>
        /// Searches for a text in current search engine.
        /// </summary>
        /// <param name="str">Text to search.</param>
        /// <param name="expression">Regular expression.</param>
        /// <param name="options">Search options.</param>
        /// <param name="silent">Silent mode (no messages).</param>
        public bool SearchCycled(string str, SearchOptions options, Regex? expression, bool silent)
        {
            Init(ref search, options);

            if (search == null)
            {
                return false;
            }

            return search.CycledSearch(str, options, expression, silent);
        }

        /// <summary>
        /// Finds all found occurances of text.
        /// </summary>
        /// <param name="search">Search to use.</param>
        /// <param name="text">Text to find.</param>
        /// <param name="options">Special search options (see <see cref="SearchOptions"/>).</param>
        /// <param name="expression">String represented regular expression.</param>
        /// <param name="filter">Additional filter.</param>
        /// <returns>Ranges which define found text ranges.</returns>
        /// <remarks>
        /// If text was not found then ranges parameter returned with Count equal to zero.<br/>
        /// Interval of searching defined be search options.
        /// </remarks>
        public virtual IList<IFileRange> FindAll(
            ISearch? search,
            string? text,
            SearchOptions options,
            Regex? expression,
            string? filter)
        {
            Init(ref search, options, filter);

            IList<IFileRange> ranges = new List<IFileRange>();

            // The given engine is scanned first, whether or not InitSearch filled the list.
            if (search != null)
            {
                DoFindAll(ranges, search, text,
                    (options | SearchOptions.EntireScope) &
                        ~SearchOptions.CycledSearch,
                    expression);
            }

            // The given engine is the start marker here; curSearch is not used. If it is null, the
            // first engine met takes its place.
            ISearch? startSearch = null;

            if (startSearch == null)
            {
                startSearch = search;
            }

            string fileName = GetSourceFileNameFromSearch(search);

            ISearch? newSearch = search;

            while (NextSearch(options, ref fileName, ref newSearch))
            {
                if (newSearch != null)
                {
                    if (startSearch == null)
                    {
                        startSearch = newSearch;
                    }

                    if (newSearch == startSearch)
                    {
                        break;
                    }

                    DoFindAll(ranges, newSearch, text,
                        (options | SearchOptions.EntireScope) &
                            ~SearchOptions.CycledSearch,
                        expression);
                }
                else
                {
                    // Files with no open engine are loaded from disk and scanned there.
                    DoFindAll(ranges, fileName, text,
                        options & ~SearchOptions.CycledSearch &
                            ~SearchOptions.BackwardSearch | SearchOptions.EntireScope,
                        expression);
                }
            }

            // Fired even when nothing was found, with an empty list.
            if (SearchResultsAvailable != null)
            {
                SearchResultsAvailable(this, new SearchResultsEventArgs(ranges));
            }

            return ranges;
        }

        /// <summary>
        /// Gets search from file.
        /// </summary>
        /// <remarks>
        /// Optionally derived class can return search engine of specified source.
        /// </remarks>
        protected ISearch? GetSearchFromFile(string fileName)
        {
            if (GetSearch != null)
            {
                // Null from the handler, or no handler at all, means the file has no open engine.
                GetSearchEventArgs e = new GetSearchEventArgs(fileName);
                GetSearch(this, e);

                return e.Search;
            }

            return null;
        }

        /// <summary>
        /// Called when search changed.
        /// </summary>
        protected void OnSearchChanged(ISearch? oldSearch, ISearch? search)
        {
            if (SearchChanged != null)
            {
                SearchChanged(this, new SearchChangedEventArgs(oldSearch, search));
            }
        }

        /// <summary>
        /// Specifies whether entire solution needed and gets next source to search.
        /// </summary>
        /// <param name="searchOptions">
        /// Search <see cref="SearchOptions"/>.
        /// </param>
        /// <param name="fileName">
        /// Current source fileName (for example, with which search engine <c>search</c>
        /// closed its file).
        /// </param>
        /// <param name="search">
        /// If assigned, current search engine to search in this interface.
        /// <para>
        /// User can close document, but not delete search engine for this documents.
        /// </para>
        /// </param>
        /// <returns><see langword="true" /> if next search engine found, <see langword="false"/>
        /// otherwise.
        /// </returns>
        /// <remarks>
        /// If next search engine found, then document of search engine is opened (if not opened
        /// before) and can be extracted from search engine.<br/>
        /// In <paramref name="search"/> returned search interface for document if editor opened
        /// this document before <see cref="SearchManager.NextSearch"/> called.
        /// <para>
        /// On return, search assigned as new search interface for file.
        /// </para>
        /// </remarks>
        protected bool NextSearch(SearchOptions searchOptions, ref string fileName, ref ISearch? search)
        {
            // Without AllDocuments, CurrentProject or EntireSolution there is no list to walk. The
            // engine is left as passed in, and the result only says whether one exists. Callers
            // then compare it with their start engine to end their loop.
            if ((searchOptions & SearchOptions.AllDocuments) == 0 &&
                (searchOptions & SearchOptions.CurrentProject) == 0 &&
                (searchOptions & SearchOptions.EntireSolution) == 0)
            {
                return search != null;
            }

            ISearch? oldSearch = search;
            // Null on return means the next file has no open engine, and callers search it on disk
            // by name.
            search = null;

            // An empty name (no engine, or one that is not a TextEditor) starts the walk at the
            // first listed file.
            if (fileName == string.Empty)
            {
                if (searchList.Count > 0)
                {
                    fileName = searchList[0];

                    ISearch? fileSearch = GetSearchFromFile(fileName);

                    if (fileSearch != null)
                    {
                        search = fileSearch;
                        OnSearchChanged(oldSearch, fileSearch);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }

            // List IndexOf uses ordinal, case-sensitive equality and finds the first entry. A name
            // listed twice always moves on from its first position, and a name missing from the
            // list ends the walk with false.
            int index = searchList.IndexOf(fileName);

            if (index >= 0)
            {
                // Wraps after the last entry: with the list [a, b, c] and fileName c, the next
                // file is a. Callers end the cycle by meeting their start engine or their first
                // file again.
                if (index < searchList.Count - 1)
                {
                    fileName = searchList[index + 1];
                }
                else
                {
                    fileName = searchList[0];
                }

                ISearch? fileSearch = GetSearchFromFile(fileName);

                // SearchChanged fires only when the GetSearch handler supplies an engine, and
                // reports the engine held on entry as the old one.
                if (fileSearch != null)
                {
                    search = fileSearch;
                    OnSearchChanged(oldSearch, fileSearch);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets source file name from search interface.
        /// </summary>
        protected virtual string GetSourceFileNameFromSearch(ISearch? search)
        {
            // A null or non-TextEditor engine gives an empty name, which makes NextSearch start
            // from the first listed file.
            if (!(search is TextEditor))
            {
                return string.Empty;
            }

            return ((TextEditor)search).Source.FileName;
        }

        /// <summary>
        /// Finds previous.
        /// </summary>
        /// <param name="text">Text to find.</param>
        /// <returns>true if found; otherwise false.</returns>
        protected virtual bool FindPrevious(string? text)
        {
            // Needs FirstSearch cleared and an engine present; otherwise it returns false without
            // searching.
            if (CanFindPrevious())
            {
                if (text == null)
                {
                    text = searchText;
                }

                // The stored expression is rebuilt with RightToLeft and kept that way for later
                // calls; FindNext rebuilds it without the flag. The pattern and the other options
                // are carried over through ToString() and Options.
                if (searchExpression != null &&
                    (searchExpression.Options & RegexOptions.RightToLeft) == 0)
                {
                    searchExpression = new Regex(searchExpression.ToString(),
                        searchExpression.Options | RegexOptions.RightToLeft);
                }

                string lastFile = GetSourceFileNameFromSearch(search!);

                bool found = false;

                ISearch? startSearch = curSearch ?? search;

                // CycledSearch is kept only when the current engine is the one the pass began in.
                // In other sources, wrapping is replaced by moving on to the next source.
                SearchOptions curSearchOptions = searchOptions | SearchOptions.BackwardSearch;

                if (startSearch != search)
                {
                    curSearchOptions &= ~SearchOptions.CycledSearch;
                }

                // Options are saved and restored around Find, so the engine's SearchOptions after
                // this call equal those before it.
                SearchOptions searchOpt = search!.SearchOptions;
                // FirstSearch tells the engine whether to begin a new search or continue from the
                // last hit.
                found = search.Find(text, curSearchOptions, searchExpression, FirstSearch, false);
                search.SearchOptions = searchOpt;

                string lastFileSearched = string.Empty;

                while (!found)
                {
                    ISearch? newSearch = search;

                    if (!NextSearch(searchOptions, ref lastFile, ref newSearch))
                    {
                        break;
                    }

                    if (newSearch != null)
                    {
                        if (newSearch == startSearch)
                        {
                            break;
                        }

                        searchOpt = newSearch.SearchOptions;
                        found = newSearch.Find(text,
                            (searchOptions | SearchOptions.BackwardSearch) &
                                ~SearchOptions.CycledSearch | SearchOptions.EntireScope,
                            searchExpression, true, false);
                        newSearch.SearchOptions = searchOpt;
                    }
                    else
                    {
                        // Same stop rule as in Find: reaching the first file name again ends the
                        // walk.
                        if (!string.IsNullOrEmpty(lastFileSearched) &&
                            string.Compare(lastFileSearched, lastFile) == 0)
                        {
                            break;
                        }

                        // Unlike the other sources, this disk file is searched with
                        // BackwardSearch, so FindText starts from the end of its last line.
                        found = FindText(
                            lastFile,
                            text,
                            searchOptions | SearchOptions.BackwardSearch |
                                SearchOptions.EntireScope,
                            searchExpression, out newSearch);
                    }

                    if (lastFileSearched == string.Empty)
                    {
                        lastFileSearched = lastFile;
                    }
                }

                return found;
            }

            return false;
        }

        /// <summary>
        /// Finds next.
        /// </summary>
        /// <param name="text">Text to find.</param>
        /// <returns>true if found; otherwise false.</returns>
        protected virtual bool FindNext(string? text)
        {
            if (CanFindNext())
            {
                // Null text repeats the text of the last Find, ReplaceAll or MarkAll.
                if (text == null)
                {
                    text = searchText;
                }

                // Removes the RightToLeft flag that FindPrevious may have added.
                if (searchExpression != null &&
                    ((searchExpression.Options & RegexOptions.RightToLeft) != 0))
                {
                    searchExpression = new Regex(searchExpression.ToString(),
                        searchExpression.Options & ~RegexOptions.RightToLeft);
                }

                string lastFile = GetSourceFileNameFromSearch(search);

                bool found = false;

                SearchOptions curSearchOptions =
                    searchOptions & ~SearchOptions.BackwardSearch;

                ISearch? startSearch = curSearch ?? search;

                // As in FindPrevious, only the engine the pass began in may wrap around.
                if (startSearch != search)
                {
                    curSearchOptions &= ~SearchOptions.CycledSearch;
                }

                // Options are saved and restored around Find, so the engine keeps its own
                // SearchOptions.
                SearchOptions searchOpt = search!.SearchOptions;
                found = search.Find(text, curSearchOptions, searchExpression, FirstSearch, false);
                search.SearchOptions = searchOpt;

                string lastFileSearched = string.Empty;

                while (!found)
                {
                    ISearch? newSearch = search;

                    if (!NextSearch(searchOptions, ref lastFile, ref newSearch))
                    {
                        break;
                    }

                    if (newSearch != null)
                    {
                        if (newSearch == startSearch)
                        {
                            break;
                        }

                        searchOpt = newSearch.SearchOptions;
                        found = newSearch.Find(text,
                            searchOptions & ~SearchOptions.CycledSearch &
                                ~SearchOptions.BackwardSearch | SearchOptions.EntireScope,
                            searchExpression, true, false);
                        newSearch.SearchOptions = searchOpt;
                    }
                    else
                    {
                        // Reaching the first file name again means every listed file was tried.
                        if (!string.IsNullOrEmpty(lastFileSearched) &&
                            string.Compare(lastFileSearched, lastFile) == 0)
                        {
                            break;
                        }

                        // The disk file is searched forward from its start.
                        found = FindText(
                            lastFile,
                            text,
                            searchOptions & ~SearchOptions.CycledSearch &
                            ~SearchOptions.BackwardSearch | SearchOptions.EntireScope,
                            searchExpression,
                            out newSearch);
                    }

                    if (lastFileSearched == string.Empty)
                    {
                        lastFileSearched = lastFile;
                    }
                }

                return found;
            }

            return false;
        }

        private void DoFindAll(IList<IFileRange> ranges, ISearch search, string? str,
            SearchOptions options, Regex? expr)
        {
            // Only TextEditor engines are scanned; others add nothing.
            TextEditor? editor = search as TextEditor;
            if (editor != null)
            {
                DoFindAll(ranges, editor.Source.FileName, editor.Lines, str, options, expr);
            }
        }

        private void DoFindAll(IList<IFileRange> ranges, string fileName,
            ITextStrings lines, string? str, SearchOptions options, Regex? expr)
        {
            Point position = new Point(0, 0);

            int len;
            Match? match;
            SearchOptions curSearchOptions = searchOptions;

            try
            {
                // Each match is recorded as a range on one line, from its start to X + len,
                // together with the full text of that line.
                while (lines.Find(str, options, expr, ref position, out len, out match, false))
                {
                    FileRange range = new FileRange(position,
                        new Point(position.X + len, position.Y), fileName,
                        lines.GetItem(position.Y).String);
                    ranges.Add(range);
                    // Scanning resumes right after the match: a 3-character hit at (4, 2) sends
                    // the next search from (7, 2).
                    position.X += len;
                }
            }
            finally
            {
                // searchOptions gets back its value from entry, even if Find throws.
                searchOptions = curSearchOptions;
            }
        }

        private void DoFindAll(IList<IFileRange> ranges, string fileName, string? str,
            SearchOptions options, Regex? expr)
        {
            // The file is read fresh from disk, apart from any editor that has it open.
            ITextStrings lines = new TextStrings();
            lines.LoadFile(fileName);

            DoFindAll(ranges, fileName, lines, str, options, expr);
        }
    }
}
