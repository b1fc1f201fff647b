/*
 * Keeps a master list of compilation diagnostics in `errors` and rebuilds the bound row collection
 * `source` from it, filtered by two toggles, one for errors and one for warnings. Setting Debugger
 * moves the subscriptions to the script run's ScriptError and ScriptCompiled events, and both
 * handlers marshal onto the UI thread with Dispatcher.Invoke. A nesting counter driven by
 * BeginUpdate/EndUpdate suspends redrawing. While it is above zero, incoming diagnostics
 * accumulate, and the list is redrawn when EndUpdate brings it back to zero. Double-clicking a row
 * or using the next/previous menu items raises ErrorClick with the selected diagnostic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Veldevik.Scripter.Debugger;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Interaction logic for Errors.xaml
    /// </summary>
    public partial class Errors : UserControl, INotifyPropertyChanged, IUpdate
    {
        #region Nested classes

        /// <summary>
        /// One displayed row. Tag holds the diagnostic it was built from, which SelectedError and
        /// the copy command read back.
        /// </summary>
        protected class ListViewItemData
        {
            public string Code { get; set; }

            public string Description { get; set; }

            public string File { get; set; }

            /// <summary>
            /// Holds the one-based line number as text, since AddCompilerError stores error.Line +
            /// 1.
            /// </summary>
            public string Line { get; set; }

            public object Tag { get; set; }

            public BitmapSource Image { get; set; }
        }

        #endregion

        #region Private consts

        private const int ErrorIndex = 0;
        private const int WarningIndex = 1;
        #endregion
        #region Private data members
        
        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Nesting depth of suspended updates; Update redraws only when it is zero.
        /// </summary>
        private int updateCount = 0;

        #endregion
        #region Protected data members

        /// <summary>
        /// The collection bound as the list's ItemsSource. PopulateListbox clears it and refills it
        /// from `errors`, so it holds only the rows that pass the current filters.
        /// </summary>
        protected System.Collections.ObjectModel.ObservableCollection<ListViewItemData>
            source =
            new System.Collections.ObjectModel.ObservableCollection<ListViewItemData>();
        /// <summary>
        /// Every diagnostic received, whatever the filters; the status bar counts are computed from
        /// this list, not from the visible rows.
        /// </summary>
        protected IList<ScriptCompilationDiagnostic> errors =
            new List<ScriptCompilationDiagnostic>();

        /// <summary>
        /// Filter toggles flipped by the status bar buttons; both start on, so everything is shown.
        /// </summary>
        protected bool showErrors = true;
        protected bool showWarnings = true;

        #endregion

        #region Public constructor

        public Errors()
        {
            InitializeComponent();
        }
        #endregion

        #region Ui handlers

        /// <summary>
        /// Raised only through NavigateToError, and only when the selection yields a non-empty
        /// diagnostic.
        /// </summary>
        public event EventHandler<ErrorClickEventArgs> ErrorClick;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the debugger.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }
            set
            {
                // Assigning the same instance again does nothing, so handlers are never attached
                // twice.
                if (debugger != value)
                {
                    // Handlers are detached from the previous debugger's script run first, so that
                    // run no longer feeds this control.
                    if (debugger != null && debugger.ScriptRun != null)
                    {
                        debugger.ScriptRun.ScriptError -= ScriptRun_ScriptError;
                        debugger.ScriptRun.ScriptCompiled -= ScriptRun_ScriptCompiled;
                    }

                    debugger = value;

                    if (debugger != null && debugger.ScriptRun != null)
                    {
                        debugger.ScriptRun.ScriptError += ScriptRun_ScriptError;
                        debugger.ScriptRun.ScriptCompiled += ScriptRun_ScriptCompiled;
                    }

                    RaisePropertyChanged(nameof(Debugger));
                }
            }
        }

        /// <summary>
        /// Gets the selected error.
        /// </summary>
        /// <value>
        /// The selected error.
        /// </value>
        public ScriptCompilationDiagnostic SelectedError
        {
            get
            {
                // Returns ScriptCompilationDiagnostic.Zero when nothing is selected or the row's
                // Tag is not a diagnostic. Callers test IsEmpty instead of null.
                object
                    obj = lvErrorList.SelectedItem;
                if (obj != null && obj is ListViewItemData)
                {
                    object
                        error = (obj as ListViewItemData).Tag;
                    if (error != null && error is ScriptCompilationDiagnostic)
                    {
                        return (ScriptCompilationDiagnostic)error;
                    }
                }
                return ScriptCompilationDiagnostic.Zero;
            }
        }

        public int UpdateCount => updateCount;

        #endregion

        #region Public methods

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public virtual void Clear()
        {
            Reset();
        }

        /// <summary>
        /// Clears the error list using filter function to remove errors.
        /// </summary>
        /// <param name="getFilterFunc">The get filter function.</param>
        public virtual void Clear(Func<ScriptCompilationDiagnostic, bool> getFilterFunc)
        {
            // Walks backward so RemoveAt does not shift entries not yet visited. With five
            // entries, removing index 2 leaves indexes 0 and 1 still to check, unchanged.
            for (int it = errors.Count - 1; it >= 0; it--)
            {
                ScriptCompilationDiagnostic
                    error = errors[it];
                if (getFilterFunc(error))
                {
                    errors.RemoveAt(it);
                }
            }

            // Unlike Reset, this keeps the surviving entries, recounts them and redraws without
            // checking the update counter.
            UpdateButtonText();
            PopulateListbox();
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public virtual void Reset()
        {
            // Unbinds the list and empties the master list; `source` itself is cleared on the next
            // PopulateListbox. UpdateButtonText then shows zero counts.
            lvErrorList.ItemsSource = null;
            errors.Clear();
            statusBar.IsEnabled = false;
            UpdateButtonText();
        }

        /// <summary>
        /// Adds the compiler error.
        /// </summary>
        /// <param name="error">The error.</param>
        public virtual void AddCompilerError(ScriptCompilationDiagnostic error)
        {
            // Builds one row and appends it to `source` only; it does not touch `errors`.
            // PopulateListbox calls it once for each visible diagnostic.
            if (source != null)
            {
                IScopeResolutionService?
                    resolver = debugger?.ScopeResolutionService;

                // Shows the file path relative to the debugger's scope resolution service when one
                // is available, otherwise the raw file name.
                string
                    file = resolver is not null ? resolver.GetRelativeFilePath(error.FileName) : error.FileName;

                ListViewItemData
                    dataRow = new ListViewItemData();

                dataRow.Code = error.Code;
                dataRow.Description = error.Message;
                dataRow.File = file;
                dataRow.Line = (error.Line + 1).ToString();

                string
                    imageName = GetImageName(error.Kind);

                // Kinds other than Error and Warning get an empty name from GetImageName and so no
                // icon.
                if (imageName != string.Empty)
                {
                    dataRow.Image = new BitmapImage(new Uri(imageName, UriKind.Relative));
                }

                dataRow.Tag = error;

                source.Add(dataRow);
            }
        }

        /// <summary>
        /// Adds a range of compiler errors.
        /// </summary>
        /// <param name="errors">List of errors.</param>
        public virtual void AddCompilerErrors(ScriptCompilationDiagnostic[] errors)
        {
            // Appends to the master list without clearing it, so calling twice keeps both sets,
            // duplicates included. The array must not be null; the event handlers check this
            // before calling.
            foreach (ScriptCompilationDiagnostic
                error in errors)
            {
                this.errors.Add(error);
            }

            lvErrorList.ItemsSource = source;
            // Redraws now only if no update is pending; otherwise the new entries appear at the
            // final EndUpdate.
            Update();
        }

        /// <summary>
        /// Localize all messages.
        /// </summary>
        public void Localize()
        {
            // LoadFromResource writes plain captions into the status buttons, so the counts stay
            // hidden until UpdateButtonText runs again.
            LoadFromResource();
        }

        #region IUpdate

        /// <summary>
        /// BeginUpdate and DisableUpdate both just increment the counter. They differ only in their
        /// matching end call: EndUpdate redraws on reaching zero, EnableUpdate does not. For
        /// example, Begin, Begin gives 2; End gives 1 with no redraw; End gives 0 and redraws.
        /// </summary>
        public int BeginUpdate()
        {
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// End update, invalidate if no more updates.
        /// </summary>
        public int EndUpdate()
        {
            updateCount--;

            if (updateCount == 0)
            {
                Update();
            }

            return updateCount;
        }

        /// <summary>
        /// Disables the update, but does not marks this instance as changed.
        /// </summary>
        public int DisableUpdate()
        {
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Enables the update, but does not invalidates the object (does not
        /// update its instances).
        /// </summary>
        public virtual int EnableUpdate()
        {
            updateCount--;
            return updateCount;
        }

        /// <summary>
        /// Updates this instance if the update count is 0.
        /// </summary>
        public virtual void Update()
        {
            // The single gate for redrawing; AddCompilerErrors and EndUpdate both go through it.
            if (updateCount == 0)
            {
                UpdateButtonText();
                PopulateListbox();
            }
        }

        #endregion
        #endregion

        #region Private methods

        private void ScriptRun_ScriptError(object sender, ScriptErrorEventArgs e)
        {
            // While updates are suspended, errors are appended on the UI thread as they come,
            // without Reset or stopping the debugger. They are shown at the final EndUpdate.
            if (updateCount > 0)
            {
                Dispatcher.Invoke(() =>
                {
                    if (e.Errors != null)
                    {
                        AddCompilerErrors(e.Errors);
                    }
                });
                return;
            }

            // Normal path: a debugging session still running is stopped without awaiting it. The
            // new diagnostics then replace the old ones through Reset. If e.Errors is null, the
            // list is left as it was.
            Dispatcher.Invoke(() =>
            {
                if (Debugger.IsStarted)
                {
                    Debugger.StopDebuggingAsync();
                }

                if (e.Errors != null)
                {
                    Reset();
                    AddCompilerErrors(e.Errors);
                }
            });
        }

        /// <summary>
        /// Whenever a compilation finishes, the list is emptied, except while updates are
        /// suspended, so diagnostics gathered during a batch survive.
        /// </summary>
        private void ScriptRun_ScriptCompiled(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (updateCount == 0)
                {
                    Reset();
                }
            });
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Maps a kind to a relative image path; only Error and Warning have one.
        /// </summary>
        protected string GetImageName(ScriptCompilationDiagnosticKind kind)
        {
            switch (kind)
            {
                case ScriptCompilationDiagnosticKind.Error:
                    return string.Format("Images/{0}", "StatusCriticalError_12x_16x.png");
                case ScriptCompilationDiagnosticKind.Warning:
                    return string.Format("Images/{0}", "StatusWarning_12x_16x.png");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Navigates to current error.
        /// </summary>
        private void NavigateToError()
        {
            // Relies on SelectedError returning an empty diagnostic rather than null when no row
            // is usable.
            ScriptCompilationDiagnostic error = SelectedError;
            if (!error.IsEmpty && ErrorClick != null)
            {
                ErrorClick(this, new ErrorClickEventArgs()
                {
                    Error = error
                });
            }
        }

        private void ErrorListListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NavigateToError();
        }

        private void ErrorsButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips the filter and rebuilds the rows from the master list; the master list and the
            // counts are unchanged.
            showErrors = !showErrors;
            PopulateListbox();
        }

        private void WarningButton_Click(object sender, RoutedEventArgs e)
        {
            showWarnings = !showWarnings;
            PopulateListbox();
        }

        private void UpdateButtonText()
        {
            // The Info brush marks a filter that is on, the Control brush one that is off.
            sslErrors.Background = showErrors ? SystemColors.InfoBrush : SystemColors.ControlBrush;
            sslWarning.Background = showWarnings ? SystemColors.InfoBrush : SystemColors.ControlBrush;

            int
                warnings = 0;
            int
                errorCount = 0;

            foreach (ScriptCompilationDiagnostic
                error in errors)
            {
                switch (error.Kind)
                {
                    case ScriptCompilationDiagnosticKind.Error:
                        errorCount++;
                        break;
                    case ScriptCompilationDiagnosticKind.Warning:
                        warnings++;
                        break;
                    default:
                        break;
                }
            }
            // The singular format is used only for exactly one: 0 and 2 use ErrorsText, 1 uses
            // ErrorText. Warnings follow the same rule.
            sslErrors.Content = errorCount == 1 ?
                string.Format(StringConsts.ErrorText, errorCount) :
                string.Format(StringConsts.ErrorsText, errorCount);
            sslWarning.Content = warnings == 1 ?
                string.Format(StringConsts.WarningText, warnings) :
                string.Format(StringConsts.WarningsText, warnings);
            // The status bar is enabled only when at least one error or warning exists; other
            // kinds do not count.
            statusBar.IsEnabled = (errorCount > 0) || (warnings > 0);
        }

        private void PopulateListbox()
        {
            // Warnings are added before errors, so they appear above errors whatever their order
            // in the master list. Diagnostics of any other kind are never shown.
            source.Clear();

            if (showWarnings)
            {
                foreach (ScriptCompilationDiagnostic
                    error in errors)
                {
                    if (error.Kind == ScriptCompilationDiagnosticKind.Warning)
                    {
                        AddCompilerError(error);
                    }
                }
            }

            if (showErrors)
            {
                foreach (ScriptCompilationDiagnostic
                    error in errors)
                {
                    if (error.Kind == ScriptCompilationDiagnosticKind.Error)
                    {
                        AddCompilerError(error);
                    }
                }
            }

            // Rebinding is needed because Reset may have set ItemsSource to null.
            lvErrorList.ItemsSource = source;
        }

        private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Builds one line per selected row from the StringConsts.ErrorCode format, with a
            // one-based line number and the full FileName rather than the relative path. Lines are
            // joined by newlines with none trailing, and empty diagnostics are skipped.
            StringBuilder
                sb = new StringBuilder();

            if (lvErrorList.SelectedItems.Count > 0)
            {
                for (int it = 0; it < lvErrorList.SelectedItems.Count; it++)
                {
                    ListViewItemData
                        data = lvErrorList.SelectedItems[it] as ListViewItemData;
                    if (data != null)
                    {
                        // Tag is always set to a diagnostic by AddCompilerError, so the cast holds
                        // for rows built there.
                        ScriptCompilationDiagnostic
                            error = (ScriptCompilationDiagnostic)data.Tag;
                        if (!error.IsEmpty)
                        {
                            string
                                st = string.Format(StringConsts.ErrorCode,
                                    error.Code,  // 0
                                    error.Message, // 1
                                    error.FileName, // 2
                                    error.Line + 1); // 3

                            if (sb.Length > 0)
                            {
                                sb.AppendLine();
                            }

                            sb.Append(st);
                        }
                    }
                }

                // If every selected row was skipped, the clipboard receives an empty string.
                Clipboard.SetText(sb.ToString());
            }
        }

        private void ClearAllContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void NextErrorContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lvErrorList.SelectedItems.Count > 0)
            {
                // Works from SelectedIndex and wraps around. With five rows, index 4 moves to 0.
                // The menu item is enabled only when exactly one row is selected.
                int
                    index = lvErrorList.SelectedIndex;

                lvErrorList.SelectedItems.Remove(lvErrorList.SelectedItems[0]);

                index = (index == lvErrorList.Items.Count - 1) ? 0 : index + 1;
                lvErrorList.SelectedItems.Add(lvErrorList.Items[index]);

                NavigateToError();
            }
        }

        private void PreviousErrorContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lvErrorList.SelectedItems.Count > 0)
            {
                int
                    index = lvErrorList.SelectedIndex;

                lvErrorList.SelectedItems.Remove(lvErrorList.SelectedItems[0]);

                // Wraps backward: index 0 moves to the last row, Count - 1.
                index = (index == 0) ? lvErrorList.Items.Count - 1 : index - 1;
                lvErrorList.SelectedItems.Add(lvErrorList.Items[index]);

                NavigateToError();
            }
        }

        private void ErrorListListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Copy depends on the first selected row holding a diagnostic; Next and Previous need
            // exactly one selection.
            cmiCopy.IsEnabled = !SelectedError.IsEmpty;
            cmiClearAll.IsEnabled = (this.lvErrorList.Items.Count > 0);
            cmiNextError.IsEnabled = (this.lvErrorList.SelectedItems.Count == 1);
            cmiPreviousError.IsEnabled = (this.lvErrorList.SelectedItems.Count == 1);
        }

        #endregion
        #region INotifyPropertyChanged Members

        /// <summary>
        /// The event that is fired when any child property changes its value
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for property.
        /// </summary>
        /// <param name="name">The name.</param>
        protected void RaisePropertyChanged(string name)
        {
            if (PropertyChanged is not null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Loaded events

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: LoadFromResource puts plain captions into the status buttons, and
            // UpdateButtonText then replaces them with the counts.
            LoadFromResource();
            UpdateButtonText();
        }

        /// <summary>
        /// Reads properties from resources.
        /// </summary>
        private void LoadFromResource()
        {
            chCode.Header = StringConsts.ColumnHeaderCode;
            chDescription.Header = StringConsts.ColumnHeaderDescription;
            chFile.Header = StringConsts.ColumnHeaderFile;
            chLine.Header = StringConsts.ColumnHeaderLine;

            cmiCopy.Header = StringConsts.CopyCaption;
            cmiClearAll.Header = StringConsts.ClearAllCaption;
            cmiNextError.Header = StringConsts.NextErrorCaption;
            cmiPreviousError.Header = StringConsts.PreviousErrorCaption;

            sslErrors.Content = StringConsts.ErrorsCaption;
            sslWarning.Content = StringConsts.WarningsCaption;
        }

        #endregion

    }
}
