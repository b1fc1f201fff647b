/*
 * Shows the properties of an app, a read-only app wrapper or a project wrapper in a DevExpress
 * property grid, and adds row context-menu commands for renaming, new IDs, the project work
 * directory and culture, keywords and the signature. The constructor runs SetupControl once, which
 * registers categories and property definitions whose menu items call the private edit methods.
 * Each edit method reads the grid's SelectedObject, changes it, clears SelectedObject and passes
 * the same object back through SetGridContent, so the rows are rebuilt and ReadOnly is worked out
 * again. ReadOnly, set only in SetGridContentObject, gates keyword editing. Edits to the app whose
 * node is selected in the project tree schedule a refresh of that node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;

using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.PropertyGrid;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.Settings;

using NordaRa;
using GUIToolbox.Handlers;
using auditAnalyzer;
using ApplicationLogic;

using Application = ApplicationLogic.Application;
using Apps = ApplicationLogic.Apps;
using Tree = ApplicationLogic.Tree;


namespace Framework.GUI.ViewComponents
{
    /// <summary>
    /// View for the apps properties
    /// </summary>
    public partial class PropertyEditor : UserControl
    {
        /// <summary>
        /// Owner window, set once in the constructor. It supplies the dialogs, the info and
        /// question messages, exception display, the application state and the project controller.
        /// </summary>
        public MainWindow ParentWindow { get; private set; }

        /// <summary>
        /// InitializeComponent must run before SetupControl, because SetupControl uses the
        /// XAML-created propGrid and looks up the XAML resource SignatureCellTemplate.
        /// </summary>
        public PropertyEditor(MainWindow mainWindow)
        {
            InitializeComponent();
            ParentWindow = mainWindow;
            SetupControl();
        }


        /// <summary>
        /// Menu items created in SetupControl and attached to their rows' MenuCustomizations. Their
        /// commands call the private methods below.
        /// </summary>
        private BarButtonItem _currDispNameButtonItem;
        private BarButtonItem _idButtonItem;
        private BarButtonItem _selectProjectWorkDirButtonItem;
        private BarButtonItem _clearProjectWorkDirButtonItem;
        private BarButtonItem _clearProjectCultureButtonItem;
        private BarButtonItem _keywordsImportButtonItem;
        private BarButtonItem _keywordsCopyButtonItem;
        private BarButtonItem _keywordsClearButtonItem;
        private BarButtonItem _signatureCopyButtonItem;

        /// <summary>
        /// Shared by the signature definition and propGrid_MenuOpening. For read-only wrappers,
        /// that handler lets only this row open its menu.
        /// </summary>
        private const string SignaturePropertyPath = "SignatureDisplay";

        /// <summary>
        /// Registers five categories and nine property definitions on propGrid. Category headers
        /// and menu texts come from the language handler at the time of this call.
        /// </summary>
        private void SetupControl()
        {
            Logging.TraceEnterMethods();

            var categoryGeneral = new CategoryDefinition()
            {
                Path = "General",
                Header = Application.LanguageHandler.AllText.Labels.T_General,
            };
            propGrid.PropertyDefinitions.Add(categoryGeneral);


            var categoryVersion = new CategoryDefinition()
            {
                Path = "Version",
                Header = Application.LanguageHandler.AllText.Labels.T_Version,
            };

            propGrid.PropertyDefinitions.Add(categoryVersion);


            CategoryDefinition categoryTemplate = new CategoryDefinition()
            {
                Path = "Template",
                Header = Application.LanguageHandler.AllText.Labels.T_Template,
            };
            propGrid.PropertyDefinitions.Add(categoryTemplate);


            var categoryParameter = new CategoryDefinition()
            {
                Path = "Parameter",
                Header = Application.LanguageHandler.AllText.Labels.T_Parameters,
            };
            propGrid.PropertyDefinitions.Add(categoryParameter);


            var categoryLicense = new CategoryDefinition()
            {
                Path = "License",
                Header = Application.LanguageHandler.AllText.Labels.T_LicenseInfos,
            };
            propGrid.PropertyDefinitions.Add(categoryLicense);


            // Rename item on the display-name row. F2 and double-click on that row reach the same
            // Rename method.
            var pdName = new PropertyDefinition()
            {
                Path= "CurrentDisplayName",
            };
            _currDispNameButtonItem = new BarButtonItem()
            {
                Glyph = IconHandler.ImageSource("rename"),
                Content = Application.LanguageHandler.AllText.Labels.T_Rename,
                Command = new DelegateCommand(() =>
                {
                    Rename();
                }),
            };
            pdName.MenuCustomizations.Add(_currDispNameButtonItem);


            // The "new" item on the GlobalID row replaces the ID through NewID.
            var pdId = new PropertyDefinition()
            {
                Path = "GlobalID",
            };
            _idButtonItem = new BarButtonItem()
            {
                Glyph = IconHandler.ImageSource("new"),
                Content = Application.LanguageHandler.AllText.Labels.T_New,
                Command = new DelegateCommand(() =>
                {
                    NewID();
                }),
            };
            pdId.MenuCustomizations.Add(_idButtonItem);


            // Culture row menu. Its only item resets ProjectCultureInfoName to an empty string.
            var pdProjectCulture = new PropertyDefinition()
            {
                Path = "ProjectCultureInfoName",
            };
            _clearProjectCultureButtonItem = new BarButtonItem()
            {
                Content = Application.LanguageHandler.AllText.Labels.T_ClearProjectCulture,
                Glyph = IconHandler.ImageSource("delete_soft"),
                Command = new DelegateCommand(() =>
                {
                    ClearProjectCulture();
                }),
            };
            pdProjectCulture.MenuCustomizations.Add(_clearProjectCultureButtonItem);


            // Work-directory row. Its select and clear items act only when a
            // ProjectPropertyWrapper is shown.
            var pdProjectWorkDir = new PropertyDefinition()
            {
                Path = "ProjectWorkingDirectory",
            };
            _selectProjectWorkDirButtonItem = new BarButtonItem()
            {
                Content = Application.LanguageHandler.AllText.Labels.T_SelectProjectWorkDir,
                Glyph = IconHandler.ImageSource("folder_open"),
                Command = new DelegateCommand(() =>
                {
                    SelectProjectWorkDir();
                }),
            };
            _clearProjectWorkDirButtonItem = new BarButtonItem()
            {
                Content = Application.LanguageHandler.AllText.Labels.T_ClearProjectWorkDir,
                Glyph = IconHandler.ImageSource("delete_soft"),
                Command = new DelegateCommand(() =>
                {
                    ClearProjectWorkDir();
                }),
            };


            // Menu order is select, separator, clear.
            pdProjectWorkDir.MenuCustomizations.Add(_selectProjectWorkDirButtonItem);
            pdProjectWorkDir.MenuCustomizations.Add(new BarItemSeparator());
            pdProjectWorkDir.MenuCustomizations.Add(_clearProjectWorkDirButtonItem);


            // Description uses a wrapping memo popup. Wrapped text needs only a vertical scroll
            // bar.
            var pdDescription = new PropertyDefinition()
            {
                Path = "Description",
                Header = Application.LanguageHandler.AllText.Labels.T_Description,
                EditSettings = new MemoEditSettings()
                {
                    ShowIcon = false,
                    ShowText = true,
                    MemoTextWrapping = System.Windows.TextWrapping.Wrap,
                    MemoVerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    PopupMaxWidth = 1000,
                    PopupMaxHeight = 250,
                },
            };

            // Version description does not wrap, so both scroll bars are set to Auto, with the
            // same popup limits as Description.
            var pdDescriptionVersion = new PropertyDefinition()
            {
                Path = "VersionDescription",
                Header = Application.LanguageHandler.AllText.Labels.T_VersionDescription,
                EditSettings = new MemoEditSettings()
                {
                    ShowIcon = false,
                    ShowText = true,
                    MemoTextWrapping = System.Windows.TextWrapping.NoWrap,
                    MemoVerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    MemoHorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    PopupMaxWidth = 1000,
                    PopupMaxHeight = 250,
                },
            };


            // Multiline keyword view. The keyword commands clear and reselect the grid so this row
            // shows their new values.
            var pdKeywordsMultiline = new PropertyDefinition()
            {
                Path = "KeywordsMultiLine",
                Header = Application.LanguageHandler.AllText.Labels.T_Keywords,
                EditSettings = new MemoEditSettings()
                {
                    ShowIcon = false,
                    ShowText = true,
                    MemoTextWrapping = System.Windows.TextWrapping.NoWrap,
                    MemoVerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    MemoHorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    PopupMaxWidth = 1000,
                    PopupMaxHeight = 250,
                },
            };
            // Keywords row. Each command below has a CanExecute predicate: import needs an
            // editable BaseApp, copy needs at least one non-blank keyword, and clear needs both.
            var pdKeywords = new PropertyDefinition()
            {
                Path = "Keywords",
            };
            _keywordsImportButtonItem = new BarButtonItem()
            {
                Content = Application.LanguageHandler.AllText.Labels.T_KeywordsImportClipboard,
                Glyph = IconHandler.ImageSource("clipboard_paste"),
                Command = new DelegateCommand(() =>
                {
                    ImportKeywordsFromClipboard();
                }, () => CanEditKeywords()),
            };
            _keywordsCopyButtonItem = new BarButtonItem()
            {
                Content = Application.LanguageHandler.AllText.Labels.T_KeywordsCopyClipboard,
                Glyph = IconHandler.ImageSource("clipboard_copy"),
                Command = new DelegateCommand(() =>
                {
                    CopyKeywordsToClipboard();
                }, () => HasKeywords()),
            };
            _keywordsClearButtonItem = new BarButtonItem()
            {
                Content = Application.LanguageHandler.AllText.Labels.T_KeywordsClear,
                Glyph = IconHandler.ImageSource("delete_soft"),
                Command = new DelegateCommand(() =>
                {
                    ClearKeywords();
                }, () => CanEditKeywords() && HasKeywords()),
            };
            // The leading separator sets the keyword items apart from any items before them in the
            // row menu.
            pdKeywords.MenuCustomizations.Add(new BarItemSeparator());
            pdKeywords.MenuCustomizations.Add(_keywordsImportButtonItem);
            pdKeywords.MenuCustomizations.Add(_keywordsCopyButtonItem);
            pdKeywords.MenuCustomizations.Add(new BarItemSeparator());
            pdKeywords.MenuCustomizations.Add(_keywordsClearButtonItem);


            // FindResource throws if SignatureCellTemplate is not found in the resource lookup.
            var pdSignature = new PropertyDefinition()
            {
                Path = SignaturePropertyPath,
                CellTemplate = (DataTemplate)FindResource("SignatureCellTemplate"),
            };
            // Copy is enabled only when GetSelectedSignature returns non-blank text. The selected
            // object can be either an app or a read-only wrapper.
            _signatureCopyButtonItem = new BarButtonItem()
            {
                Content = Application.LanguageHandler.AllText.Labels.T_SignatureCopyClipboard,
                Glyph = IconHandler.ImageSource("clipboard_copy"),
                Command = new DelegateCommand(() =>
                {
                    CopySignatureToClipboard();
                }, () => !string.IsNullOrWhiteSpace(GetSelectedSignature())),
            };
            pdSignature.MenuCustomizations.Add(_signatureCopyButtonItem);


            // Property definitions are added after all five categories.
            propGrid.PropertyDefinitions.Add(pdName);
            propGrid.PropertyDefinitions.Add(pdId);
            propGrid.PropertyDefinitions.Add(pdKeywords);
            propGrid.PropertyDefinitions.Add(pdProjectWorkDir);
            propGrid.PropertyDefinitions.Add(pdProjectCulture);
            propGrid.PropertyDefinitions.Add(pdDescription);
            propGrid.PropertyDefinitions.Add(pdDescriptionVersion);
            propGrid.PropertyDefinitions.Add(pdKeywordsMultiline);
            propGrid.PropertyDefinitions.Add(pdSignature);

            Logging.TraceLeaveMethods();
        }


        /// <summary>
        /// Acts only on a ProjectPropertyWrapper. If the stored path, once trimmed, names an
        /// existing folder, the dialog starts there; otherwise it opens at its default location.
        /// </summary>
        void SelectProjectWorkDir()
        {
            var wrapper = this.propGrid.SelectedObject as ProjectPropertyWrapper;
            if (wrapper != null)
            {
                // WPF's own folder dialog (the WinForms one needs Windows Forms, which the program does not use).
                var folderDlg = new Microsoft.Win32.OpenFolderDialog();
                if (!string.IsNullOrEmpty(wrapper.ProjectWorkingDirectory) && Directory.Exists(wrapper.ProjectWorkingDirectory.Trim()))
                {
                    try
                    {
                        // Setting InitialDirectory is wrapped so a rejected path still lets the
                        // dialog open.
                        folderDlg.InitialDirectory = wrapper.ProjectWorkingDirectory.Trim();
                    }
                    catch
                    {
                    }
                }

                // Only an OK result writes the folder. Cancelling leaves the stored value and the
                // grid unchanged.
                if (folderDlg.ShowDialog() == true)
                {
                    wrapper.ProjectWorkingDirectory = folderDlg.FolderName;
                    // Setting null first and then reassigning the same object through
                    // SetGridContent makes the grid rebuild its rows and recompute ReadOnly.
                    this.propGrid.SelectedObject = null; // To view changes of parameters
                    SetGridContent(wrapper);
                }
            }
        }

        /// <summary>
        /// Resets the project culture to an empty string, not null, and rebinds the grid. Other
        /// selected object types are ignored.
        /// </summary>
        void ClearProjectCulture()
        {
            var wrapper = this.propGrid.SelectedObject as ProjectPropertyWrapper;
            if (wrapper != null)
            {
                wrapper.ProjectCultureInfoName = string.Empty;
                this.propGrid.SelectedObject = null; // To view changes of parameters
                SetGridContent(wrapper);
            }
        }

        /// <summary>
        /// Resets the project work directory to an empty string and rebinds the grid.
        /// </summary>
        void ClearProjectWorkDir()
        {
            var wrapper = this.propGrid.SelectedObject as ProjectPropertyWrapper;
            if (wrapper != null)
            {
                wrapper.ProjectWorkingDirectory = string.Empty;
                this.propGrid.SelectedObject = null; // To update changes of parameters
                SetGridContent(wrapper);
            }
        }

        /// <summary>
        /// Opens the rename dialog prefilled with CurrentDisplayName and writes the result to Name.
        /// Any exception, including one from the dialog, is shown by the parent window.
        /// </summary>
        void Rename()
        {
            try
            {
                var baseApp = this.propGrid.SelectedObject as Apps.BaseApp;
                if (baseApp != null)
                {
                    // capture the current value
                    var old = baseApp.CurrentDisplayName;

                    // The element found for the selected row is handed to the dialog together with
                    // the current name.
                    var rowElement = GetSelectedRowElement(this.propGrid);
                    var dlg = new Framework.GUI.Dialogs.SimpleAddRenameDialog(this.ParentWindow,
                        Application.LanguageHandler.AllText.Labels.T_App, baseApp.CurrentDisplayName,
                        Framework.GUI.Dialogs.AddRenameDialogMode.Rename, rowElement, true);
                    if (dlg.ShowDialog() == true)
                    {
                        var result = dlg.Result;
                        // string.Equals is ordinal, so "app" to "App" counts as a change. An
                        // unchanged result skips the write and all refreshes.
                        if (!string.Equals(old, result))
                        {
                            baseApp.Name = result;
                            this.propGrid.SelectedObject = null; // To update changes of parameters
                            SetGridContent(baseApp);

                            // Unlike RefreshNodeOfEditedApp, this refresh runs at once and does
                            // not check which app the selected node holds.
                            ParentWindow.ProjectController.SelectedNodeHandler.UpdateAll();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Searches the grid's visual tree through LayoutHelper.FindElement for a FrameworkElement
        /// whose DataContext is a RowData with FullPath equal to SelectedPropertyPath.
        /// </summary>
        private FrameworkElement GetSelectedRowElement(PropertyGridControl propertyGrid)
        {
            return LayoutHelper.FindElement(propertyGrid, el => 
                {
                    if (el is FrameworkElement fEl)
                    {
                        if (fEl.DataContext is RowData rd)
                        {
                            return rd.FullPath == propertyGrid.SelectedPropertyPath;
                        }
                    }

                    return false;
                });
        }

        /// <summary>
        /// Separators used by ParseKeywords: comma, semicolon, CR and LF. For example, "a,
        /// b;c\r\nd" yields a, b, c, d.
        /// </summary>
        private static readonly char[] KeywordSeparators = new[] { ',', ';', '\r', '\n' };

        /// <summary>
        /// Preview limits for the import question: at most 5 keywords, each cut to 60 characters
        /// plus the ellipsis.
        /// </summary>
        private const int KeywordPreviewCount = 5;
        private const int KeywordPreviewMaxLength = 60;
        private const string KeywordPreviewEllipsis = "...";

        /// <summary>
        /// True only for a BaseApp on a grid that SetGridContentObject left editable. A read-only
        /// wrapper or a project wrapper gives false.
        /// </summary>
        private bool CanEditKeywords()
        {
            return this.propGrid.SelectedObject is Apps.BaseApp && !this.propGrid.ReadOnly;
        }

        /// <summary>
        /// True when Keywords is not null and holds at least one non-blank entry. An empty list or
        /// a list of blank entries gives false.
        /// </summary>
        private bool HasKeywords()
        {
            var baseApp = this.propGrid.SelectedObject as Apps.BaseApp;
            return baseApp?.Keywords != null && baseApp.Keywords.Any(k => !string.IsNullOrWhiteSpace(k));
        }

        /// <summary>
        /// Parses clipboard text into keywords, asks the user how to merge them and stores the
        /// result. Any exception is wrapped in a localized import error, with the original as the
        /// inner exception.
        /// </summary>
        private void ImportKeywordsFromClipboard()
        {
            try
            {
                // Checked again here as well as in the command's CanExecute.
                if (!CanEditKeywords())
                    return;

                var baseApp = this.propGrid.SelectedObject as Apps.BaseApp;
                if (baseApp == null)
                    return;

                // With no text on the clipboard, ParseKeywords gets null and returns an empty
                // list, which leads to the "clipboard empty" info and no change.
                var importedKeywords = ParseKeywords(Clipboard.ContainsText() ? Clipboard.GetText() : null);
                if (importedKeywords.Count == 0)
                {
                    ParentWindow.DisplayInfoMessage(Application.LanguageHandler.AllText.Messages.Informations.T_KeywordsClipboardEmpty);
                    return;
                }

                // Blank existing entries are dropped before counting and merging. Null Keywords
                // counts as an empty list.
                var existingKeywords = baseApp.Keywords?.Where(k => !string.IsNullOrWhiteSpace(k)).ToList() ?? new List<string>();
                var preview = BuildKeywordPreview(importedKeywords);
                List<string> resultKeywords;
                // With no existing keywords, a yes/no question decides whether to add. With
                // existing keywords, a yes/no/cancel question follows.
                if (existingKeywords.Count == 0)
                {
                    var confirmMessage = string.Format(Application.LanguageHandler.AllText.Messages.Questions.T2_KeywordsImportAdd, importedKeywords.Count, preview);
                    if (!ParentWindow.DisplayYesNoMessage(confirmMessage))
                        return;

                    resultKeywords = importedKeywords;
                }
                else
                {
                    // Format arguments are the imported count, the existing count and the preview
                    // text.
                    var confirmMessage = string.Format(Application.LanguageHandler.AllText.Messages.Questions.T3_KeywordsImportReplace, importedKeywords.Count, existingKeywords.Count, preview);
                    var result = ParentWindow.DisplayYesNoCancelMessage(confirmMessage);
                    // Null means Cancel: nothing is changed.
                    if (result == null)
                        return;

                    // Yes replaces the keywords with the imported list. No appends the imported
                    // entries that are not already present.
                    resultKeywords = result.Value
                        ? importedKeywords
                        : AppendKeywords(existingKeywords, importedKeywords);
                }

                baseApp.Keywords = resultKeywords;
                // Rebinding refreshes both the Keywords row and the KeywordsMultiLine row.
                this.propGrid.SelectedObject = null; // To update keyword multiline view
                SetGridContent(baseApp);
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(new Exception(Application.LanguageHandler.AllText.Messages.Errors.T_KeywordsImportFail, ex));
            }
        }

        /// <summary>
        /// Copies the trimmed non-blank keywords joined with ", ". For example, [" a", "", "b"]
        /// gives "a, b" and reports a count of 2. Null or all-blank keywords copy nothing and show
        /// no message.
        /// </summary>
        private void CopyKeywordsToClipboard()
        {
            try
            {
                var baseApp = this.propGrid.SelectedObject as Apps.BaseApp;
                if (baseApp?.Keywords == null)
                    return;

                var keywords = baseApp.Keywords.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()).ToList();
                if (keywords.Count == 0)
                    return;

                Clipboard.SetText(string.Join(", ", keywords));
                ParentWindow.DisplayInfoMessage(string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_KeywordsCopiedClipboard, keywords.Count));
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(new Exception(Application.LanguageHandler.AllText.Messages.Errors.T_KeywordsCopyFail, ex));
            }
        }

        /// <summary>
        /// A BaseApp gives Signature and a read-only wrapper gives SignatureDisplay. Any other
        /// object, including a project wrapper or null, gives null.
        /// </summary>
        private string GetSelectedSignature()
        {
            if (this.propGrid.SelectedObject is Apps.BaseApp baseApp)
                return baseApp.Signature;

            if (this.propGrid.SelectedObject is Apps.ReadOnlyBaseAppPropertyWrapper readOnlyWrapper)
                return readOnlyWrapper.SignatureDisplay;

            return null;
        }

        /// <summary>
        /// The signature is copied as is, without trimming. Blank or missing signatures are skipped
        /// without a message.
        /// </summary>
        private void CopySignatureToClipboard()
        {
            try
            {
                var signature = GetSelectedSignature();
                if (string.IsNullOrWhiteSpace(signature))
                    return;

                Clipboard.SetText(signature);
                ParentWindow.DisplayInfoMessage(Application.LanguageHandler.AllText.Messages.Informations.T_SignatureCopiedClipboard);
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(new Exception(Application.LanguageHandler.AllText.Messages.Errors.T_SignatureCopyFail, ex));
            }
        }

        /// <summary>
        /// Asks for confirmation, with No as the default button and the count of non-blank keywords
        /// in the text, then replaces the keywords.
        /// </summary>
        private void ClearKeywords()
        {
            try
            {
                if (!CanEditKeywords())
                    return;

                var baseApp = this.propGrid.SelectedObject as Apps.BaseApp;
                // Null Keywords means there is nothing to clear, so no question is asked.
                if (baseApp?.Keywords == null)
                    return;

                var confirmMessage = string.Format(Application.LanguageHandler.AllText.Messages.Questions.T1_KeywordsClear, baseApp.Keywords.Count(k => !string.IsNullOrWhiteSpace(k)));
                if (!ParentWindow.DisplayYesNoMessage(confirmMessage, defaultButton: Framework.GUI.Dialogs.MessageBoxDialog.MessageBoxButtonID.No))
                    return;

                // An empty list, not null, is stored, so HasKeywords is false afterwards and the
                // copy and clear commands disable.
                baseApp.Keywords = new List<string>();
                this.propGrid.SelectedObject = null; // To update keyword multiline view
                SetGridContent(baseApp);
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Splits on KeywordSeparators, trims, drops empty pieces, lowercases with the invariant
        /// culture and keeps the first occurrence of each. For example, "Foo, bar;FOO\n\n baz"
        /// gives [foo, bar, baz]. Null or blank text gives an empty list.
        /// </summary>
        private static List<string> ParseKeywords(string text)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(text))
                return result;

            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var keyword in text.Split(KeywordSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var normalized = keyword.ToLowerInvariant();
                if (set.Add(normalized))
                    result.Add(normalized);
            }

            return result;
        }

        /// <summary>
        /// Keeps the existing entries unchanged in order and case, including any duplicates among
        /// them. It then appends imported entries whose text is not already present, comparing
        /// case-insensitively against the trimmed existing entries. For example, [Alpha] plus
        /// [alpha, beta] gives [Alpha, beta].
        /// </summary>
        private static List<string> AppendKeywords(List<string> existing, List<string> imported)
        {
            var result = new List<string>(existing);
            var set = new HashSet<string>(existing.Select(k => k.Trim()), StringComparer.OrdinalIgnoreCase);
            foreach (var keyword in imported)
            {
                if (set.Add(keyword))
                    result.Add(keyword);
            }

            return result;
        }

        /// <summary>
        /// Builds one line per keyword, joined by CRLF. For example, with 7 keywords the preview
        /// holds the first 5, the last of these cut to 60 characters plus "..." if it has 70,
        /// followed by a final "..." line because 7 &gt; 5.
        /// </summary>
        private static string BuildKeywordPreview(List<string> keywords)
        {
            var preview = keywords.Take(KeywordPreviewCount)
                .Select(k => k.Length > KeywordPreviewMaxLength 
                    ? k.Substring(0, KeywordPreviewMaxLength) + KeywordPreviewEllipsis 
                    : k)
                .ToList();
            
            if (keywords.Count > KeywordPreviewCount)
                preview.Add(KeywordPreviewEllipsis);

            return string.Join("\r\n", preview);
        }

        /// <summary>
        /// Assigns a fresh GUID string in the default hyphenated form. It then rebinds the grid and
        /// refreshes the tree node if the node shows this app.
        /// </summary>
        void NewID()
        {
            var baseApp = this.propGrid.SelectedObject as Apps.BaseApp;
            if (baseApp != null)
            {
                baseApp.GlobalID = Guid.NewGuid().ToString();
                this.propGrid.SelectedObject = null; // To update changes of ID
                SetGridContent(baseApp);

                RefreshNodeOfEditedApp(baseApp);
            }
        }


        /// <summary>
        /// The typed overloads limit callers to the three supported object kinds. All of them pass
        /// through SetGridContentObject, which also sets ReadOnly.
        /// </summary>
        public void SetGridContent(Apps.BaseApp app)
        {
            SetGridContentObject(app);
        }

        public void SetGridContent(Apps.ReadOnlyBaseAppPropertyWrapper appWrapper)
        {
            SetGridContentObject(appWrapper);
        }

        public void SetGridContent(ProjectPropertyWrapper wrapper)
        {
            SetGridContentObject(wrapper);
        }

        /// <summary>
        /// Empties the grid. SetGridContentObject then leaves it editable, since null matches
        /// neither app type.
        /// </summary>
        public void SetGridContentEmpty()
        {
            SetGridContentObject(null);
        }

        /// <summary>
        /// The object is assigned before ReadOnly is decided. The keyword commands' CanExecute
        /// reads both.
        /// </summary>
        private void SetGridContentObject(object obj)
        {
            Logging.TraceEnterMethods();

            this.propGrid.SelectedObject = obj;


            if (obj is Apps.BaseApp baseApp)
            {
                // A BaseApp is editable only in developer or maintenance mode and when the
                // template licenses grant edit rights for this app, given whether the current user
                // is a developer.
                this.propGrid.ReadOnly = !ParentWindow.Application.IsInDeveloperOrMaintenanceMode ||
                                       !ParentWindow.Application.TemplateLicenses.HasEditRights(baseApp, ParentWindow.Application.ApplicationLicense.IsCurrentUserDeveloper);
            }
            else if (obj is Apps.ReadOnlyBaseAppPropertyWrapper)
            {
                // Wrapped apps are always shown read-only.
                this.propGrid.ReadOnly = true;
            }
            else
            {
                // Project wrappers and null leave the grid editable.
                this.propGrid.ReadOnly = false;
            }

            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Suppresses context menus by marking the event handled: for BaseApp_OSBitmask values, and
        /// for every row other than the signature row when a read-only wrapper is shown.
        /// </summary>
        private void propGrid_MenuOpening(object sender, PropertyGridMenuEventArgs e)
        {
            try
            {
                if (e.Value is Apps.BaseApp_OSBitmask)
                {
                    e.Handled = true;
                }

                var propertyGrid = sender as PropertyGridControl;
                if (propertyGrid?.SelectedObject is Apps.ReadOnlyBaseAppPropertyWrapper)
                {
                    // A null Row yields a null path, which differs from the signature path, so the
                    // menu is also suppressed.
                    if (e.Row?.FullPath != SignaturePropertyPath)
                    {
                        e.Handled = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// F2 on the display-name row of a BaseApp opens Rename. This path does not check ReadOnly.
        /// </summary>
        private void propGrid_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (this.propGrid.SelectedObject is Apps.BaseApp)
                {
                    var propGridControl = sender as PropertyGridControl;
                    if (propGridControl != null && propGridControl.SelectedPropertyPath == "CurrentDisplayName" && e.Key == System.Windows.Input.Key.F2)
                    {
                        Rename();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// After any cell edit on a BaseApp, asks for its tree node to be refreshed. Project and
        /// read-only wrappers trigger nothing.
        /// </summary>
        private void propGrid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                var baseApp = this.propGrid.SelectedObject as Apps.BaseApp;
                if (baseApp != null)
                {
                    RefreshNodeOfEditedApp(baseApp);
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Refreshes only when the selected node handler is an AppNodeHandler whose App equals the
        /// edited app under ==. The UpdateAll call is queued at Background priority, so it runs
        /// after the current edit and input work. Its exceptions are caught inside the queued call
        /// and shown there.
        /// </summary>
        private void RefreshNodeOfEditedApp(Apps.BaseApp app)
        {
            var nodeHandler = ParentWindow.ProjectController.SelectedNodeHandler;
            if (nodeHandler is Tree.AppNodeHandler handler && handler.App == app)
            {
                base.Dispatcher.BeginInvoke(new Action(delegate
                {
                    try
                    {
                        handler.UpdateAll();
                    }
                    catch (Exception ex)
                    {
                        ParentWindow.DisplayException(ex);
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Double-clicking the display-name row of a BaseApp opens Rename, the same as F2 and the
        /// Rename menu item.
        /// </summary>
        private void propGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (this.propGrid.SelectedObject is Apps.BaseApp)
                {
                    var propGridControl = sender as PropertyGridControl;
                    if (propGridControl != null && propGridControl.SelectedPropertyPath == "CurrentDisplayName")
                    {
                        Rename();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
