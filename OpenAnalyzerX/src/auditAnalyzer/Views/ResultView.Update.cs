/*
 * Replaces and relabels result tabs in the `resultGroup` docking group. Each tab is a
 * `LayoutPanel` whose `Tag` is a (`BaseResult`, `AppNodeHandler`) tuple, and the lookup methods
 * find tabs through that tag. `UpdateResultAsync` builds a new panel for the result's type and
 * inserts it right after the old tab. It then selects it, carries over the horizontal offset of
 * the inner `ScrollViewer` named "scr", removes the old tab and refreshes the caption. Charts go
 * through an interim loading panel instead, whose placeholder content appears only if building
 * takes longer than two seconds. `BuildInProgress` is raised at the start of a rebuild and lowered
 * once the replacement is in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ApplicationLogic;
using static ApplicationLogic.Application;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Docking;
using Framework.GUI.ViewComponents;
using Microsoft.Win32;
using NordaRa;
using LayoutHelper = DevExpress.Xpf.Core.Native.LayoutHelper;

namespace auditAnalyzer.Views;
    public partial class ResultView : UserControl
    {
        /// <summary>
        /// Selects the first tab whose tagged result equals `res` by `==`; nothing happens for a
        /// null result, an empty group or no match.
        /// </summary>
        public void FindResultAndSelectTab(BaseResult res)
        {
            if (res == null)
            {
                return;
            }
            if (resultGroup == null || resultGroup.Items == null || resultGroup.Items.Count == 0)
            {
                return;
            }
            for (int num = 0; num < resultGroup.Items.Count; num++)
            {
                LayoutPanel layoutPanel = resultGroup.Items[num] as LayoutPanel;
                if (layoutPanel != null && layoutPanel.Tag != null)
                {
                    Tuple<BaseResult, AppNodeHandler> tuple = layoutPanel.Tag as Tuple<BaseResult, AppNodeHandler>;
                    // A tab counts only when its node handler has a non-blank `LocalID` and its
                    // result has a non-blank `Name`, so an equal result on a tab failing either
                    // test is never selected.
                    if (tuple != null && !string.IsNullOrWhiteSpace(tuple.Item2.LocalID) && tuple.Item1 != null && !string.IsNullOrWhiteSpace(tuple.Item1.Name) && tuple.Item1 != null && tuple.Item1 == res)
                    {
                        resultGroup.SelectedTabIndex = num;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same tag matching as `FindResultAndSelectTab`, but for the first match sets the
        /// caption to `DisplayName` and reapplies the caption template.
        /// </summary>
        private void UpdateResultCaptionForResult(BaseResult res)
        {
            if (res == null)
            {
                return;
            }
            if (resultGroup == null || resultGroup.Items == null || resultGroup.Items.Count == 0)
            {
                return;
            }
            foreach (BaseLayoutItem item in resultGroup.Items)
            {
                LayoutPanel panel = item as LayoutPanel;
                if (panel == null || panel.Tag == null)
                {
                    continue;
                }
                Tuple<BaseResult, AppNodeHandler> tuple = panel.Tag as Tuple<BaseResult, AppNodeHandler>;
                if (tuple == null || string.IsNullOrWhiteSpace(tuple.Item2.LocalID) || tuple.Item1 == null || string.IsNullOrWhiteSpace(tuple.Item1.Name) || tuple.Item1 == null || !(tuple.Item1 == res))
                {
                    continue;
                }
                item.Caption = res.DisplayName;
                // The panel is passed by `ref`, so the call may swap the local reference; the loop
                // stops after the first match either way.
                GetResultCaptionTemplate(res, tuple.Item2, ref panel);
                break;
            }
        }
        /// <summary>
        /// `tabIndexToUpdate` must be a valid index into `resultGroup.Items`, since the old tab is
        /// read there directly. The two layout flags only affect table results. Example: the old
        /// tab at index 2 gets its replacement inserted at 3, and removing index 2 leaves the new
        /// tab at 2.
        /// </summary>
        public async Task UpdateResultAsync(int tabIndexToUpdate, BaseResult result, AppNodeHandler nodeHandler, bool flagLayoutRestore = false, bool flagLayoutParentRefChanged = false)
        {
         Logging.TraceEnterMethods();

         // Close any open context menu
         if (_cMenuOpen != null && _cMenuOpen.IsOpen)
         {
          _cMenuOpen.IsOpen = false;
          _cMenuOpen = null;
         }

         BuildInProgress = true; // Flag that we're building a new result 

          LayoutPanel layoutPanel = null;

  // Process table references
  if (result is TableReferenceResult temResult)
  {
    // The grid comes from the currently selected tab, not from `tabIndexToUpdate`; if that tab
    // holds no `TableResultGrid`, the restore and the button toggle below are skipped.
    TableResultGrid? grid = null;
    LayoutPanel? panelItem = resultGroup.SelectedItem as LayoutPanel;
    if (panelItem != null && panelItem.Content is TableResultGrid)
    {
     grid = panelItem.Content as TableResultGrid;
    }

    // Runs before `GetPullInheritanceFlag` reads `temResult.Layout`, so the flag is taken from the
    // checked layout.
    temResult.CheckLayoutChanged(flagLayoutRestore);   // Test if the layout changed and update if needed

    // A layout restore needs both the pull-inheritance flag of the layout and `flagLayoutRestore`.
    if (GetPullInheritanceFlag(temResult.Layout))
    {
     // Restore layout only if indicated
     if (flagLayoutRestore)
      grid?.Do_RestoreLayout(result, nodeHandler, flagLayoutParentRefChanged);
    }

    grid?.ToggleLayoutButtonVisibility();

    layoutPanel = await CreateTableResultAsync(temResult, nodeHandler);

    // Update the LayoutIndicatorKeyAndSize-Property for this and every result which inherits its layout/ sort / filter settings
    if (IsTempResult == false)
    {
     // Temporary results skip this, so the inheritance chain and the indicator property change
     // only for results that belong to the node.
     nodeHandler.ProcessLayoutInheritanceChainDownwards();
     nodeHandler.UpdateProperty(nameof(ExecutableNodeHandler.LayoutIndicatorKeyAndSize));
    }
   }
  else if (result is ChartResult chart)
  {
   // The old chart's horizontal offset is saved before its tab goes away; without a "scr" viewer
   // it defaults to 0.
   ScrollViewer? scrollViewer = LayoutHelper.FindElementByName(resultGroup.Items[tabIndexToUpdate], "scr") as ScrollViewer;
   double chartScrollPos = scrollViewer?.HorizontalOffset ?? 0;

   // Build a loading panel
   LayoutPanel lpLoadingPanel = new LayoutPanel()
   {
    Caption = chart.Name,
    Background = Brushes.White,
    };
    // Inserting after the old tab and then removing the old one leaves the loading panel at
    // `tabIndexToUpdate`.
    resultGroup.Items.Insert(tabIndexToUpdate + 1, lpLoadingPanel);
    lpLoadingPanel.IsSelectedItem = true;
    resultGroup.Items.RemoveAt(tabIndexToUpdate);

   // Placeholder content is only shown when chart creation runs past 2000 ms. The continuation
   // runs on the default scheduler, so the UI change goes through the `Dispatcher`.
   var timerCts = new CancellationTokenSource();
   _ = Task.Delay(2000, timerCts.Token)
    .ContinueWith(
     t =>
     {
      if (t.IsCanceled)
       return;

      Dispatcher.BeginInvoke(() =>
      {
       // Checked again on the UI thread because cancellation can happen after the delay finished
       // but before this callback runs.
       if (!timerCts.IsCancellationRequested)
       {
        lpLoadingPanel.Content = CreateChartLoadingContent();
       }
      });
     },
     TaskScheduler.Default);

   LayoutPanel? createdLayoutPanel = null;
   try
   {
    createdLayoutPanel = await CreateChartResultAsync(chart, nodeHandler);
   }
   finally
   {
    // Cancelling in `finally` stops the placeholder even when chart creation throws; the exception
    // still propagates.
    timerCts.Cancel();
   }

   // The loading panel is looked up again because the tab list may have changed during the await.
   // If it is gone, no chart is inserted; if creation returned null, the tab is simply removed.
   int indexOfLoadingPanel = resultGroup.Items.IndexOf(lpLoadingPanel);
   if (createdLayoutPanel != null && indexOfLoadingPanel >= 0)
   {
    resultGroup.Items.Insert(indexOfLoadingPanel + 1, createdLayoutPanel);
    createdLayoutPanel.IsSelectedItem = true;
    createdLayoutPanel.UpdateLayout();

    scrollViewer = LayoutHelper.FindElementByName(createdLayoutPanel, "scr") as ScrollViewer;
    scrollViewer?.ScrollToHorizontalOffset(chartScrollPos);

    // Inserting after the loading panel does not shift its index, so removing it leaves the chart
    // in its slot.
    resultGroup.Items.RemoveAt(resultGroup.Items.IndexOf(lpLoadingPanel));
   }
   else if (indexOfLoadingPanel >= 0)
   {
    resultGroup.Items.RemoveAt(indexOfLoadingPanel);
   }

   // The chart path returns here, bypassing the shared replacement code below.
   UpdateResultCaptionForResult(result);
   BuildInProgress = false; 
           Logging.TraceLeaveMethods();
           return;
  }
  else if (result is FileReferenceResult fr)
  {
         // File, text, display and exception results are built synchronously and then share the
         // replacement steps below.
         layoutPanel = CreateFileResult(fr, nodeHandler);
  }
  else if (result is TextResult txt)
  {
         layoutPanel = CreateTextResult(txt, nodeHandler);
  }
  else if (result is DisplayResult disp)
  {
         layoutPanel = CreateDisplayResult(disp, nodeHandler);
  }
  else if (result is ExceptionResult er)
  {
         layoutPanel = CreateExceptionResult(er, nodeHandler);
  }

         // The offset is read from the old tab before it is replaced, so the new tab opens at the
         // same horizontal position.
         double currentHorizontalOffset = 0;
         // Save previous layout's horizontal offset if present
         ScrollViewer? prevScrollViewer = LayoutHelper.FindElementByName(resultGroup.Items[tabIndexToUpdate], "scr") as ScrollViewer;
         if (prevScrollViewer != null)
         {
          currentHorizontalOffset = prevScrollViewer.HorizontalOffset;
         }

         // Replace tab with new layout
         resultGroup.Items.Insert(tabIndexToUpdate + 1, layoutPanel);
         layoutPanel.IsSelectedItem = true;
         // Forces a layout pass so the new panel's "scr" viewer can be found and scrolled right
         // away.
         layoutPanel.UpdateLayout();

        // Apply horizontal offset after layout update
        ScrollViewer? newScrollViewer = LayoutHelper.FindElementByName(layoutPanel, "scr") as ScrollViewer;
         if (newScrollViewer != null)
         {
          newScrollViewer.ScrollToHorizontalOffset(currentHorizontalOffset);
         }

         resultGroup.Items.RemoveAt(tabIndexToUpdate);

         // The caption lookup finds the new panel through the tag tuple it carries.
         UpdateResultCaptionForResult(result);

         BuildInProgress = false; // Done!
          Logging.TraceLeaveMethods();
    }
        /// <summary>
        /// Builds the panel for a file result: a folder button and a read-only text box showing the
        /// resolved path plus the file size. The panel is tagged for tab lookup, and every handler
        /// it attaches is removed again when it unloads.
        /// </summary>
        private LayoutPanel CreateFileResult(FileReferenceResult fileResult, AppNodeHandler nodeHandler)
        {
            Logging.TraceEnterMethods();
            StackPanel stackPanel = new() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Orientation = Orientation.Vertical, Margin= new Thickness(20) };

            string fileInfo = string.Empty;
            string absFilePath = string.Empty; // needed for button tooltip text

            // Determine file path
            if (fileResult.DataObject is FileReferenceDataObject && ((FileReferenceDataObject)fileResult.DataObject).Value is string strPath)
            {
                // If path is relative, convert to absolute path

                if (nodeHandler.Project != null)
                {
                    // A relative path is resolved first against the project working directory, if
                    // that is fully qualified and exists. Failing that, it uses the folder of the
                    // project save file, and as a last resort the process's current directory.
                    // Example: "out\a.pdf" with working directory "C:\Proj" becomes
                    // "C:\Proj\out\a.pdf". Absolute paths just get normalized. If the data object
                    // holds no string path, `absFilePath` stays empty.
                    if (!Path.IsPathFullyQualified(strPath) && !string.IsNullOrEmpty(nodeHandler.Project.ProjectWorkingDirectory) && Path.IsPathFullyQualified(nodeHandler.Project.ProjectWorkingDirectory.Trim()) && Directory.Exists(nodeHandler.Project.ProjectWorkingDirectory.Trim()))
                    {
                        absFilePath = Path.GetFullPath(strPath, nodeHandler.Project.ProjectWorkingDirectory.Trim());
                    }

                    else if (!Path.IsPathFullyQualified(strPath) && !string.IsNullOrEmpty(nodeHandler.Project.ProjectSaveFilePath) && Path.IsPathFullyQualified(nodeHandler.Project.ProjectSaveFilePath.Trim()) && Directory.Exists(Path.GetDirectoryName(nodeHandler.Project.ProjectSaveFilePath.Trim())))
                    {
                        absFilePath = Path.GetFullPath(strPath, Path.GetDirectoryName(nodeHandler.Project.ProjectSaveFilePath.Trim()));
                    }
                    else
                    {
                        absFilePath = Path.GetFullPath(strPath);
                    }
                }
                else
                {
                    absFilePath = Path.GetFullPath(strPath);
                }
                
            }


            // Prüfen, ob die Datei existiert und ggf. Informationen anzeigen
            bool flagFileExists = false;
            // A failure while reading the size only drops the size line; `flagFileExists` may
            // already be true at that point.
            try
            {
                if (File.Exists(absFilePath))
                {
                    flagFileExists = true;
                    FileInfo fi = new FileInfo(absFilePath);
                    fileInfo = System.Environment.NewLine + System.Environment.NewLine + string.Format(LanguageHandler.AllText.Labels.T1_PDFImport_FileInfoSize, StringHelper.GetFileSizeString(fi));
                }

            }
            catch
            {
                fileInfo = string.Empty;
            }
               

                TextBox txtBox = new TextBox()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Top,
                    Text = LanguageHandler.AllText.Messages.Informations.T_FileCreatedAt + System.Environment.NewLine + absFilePath + fileInfo,
                    ToolTip = LanguageHandler.AllText.Messages.Informations.T_FileResultButtonTooltip,
                    FontSize= 15,
                    FontFamily = new FontFamily("Tahoma"),
                    TextWrapping = TextWrapping.WrapWithOverflow,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    BorderThickness = new Thickness(0),
                    IsReadOnly = true,
                    AllowDrop = true
                };

                // Permit drag + drop
                txtBox.Drop += layoutPanel_Drop;
                txtBox.PreviewDragOver += layoutPanel_DragOver;

               // Button to open containing folder
                SimpleButton button = new SimpleButton()
                {
                    Glyph = GUIToolbox.Handlers.IconHandler.ImageSource("folder_open", GUIToolbox.Handlers.IconHandler.ImageSizes._24x24),
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(5, 0,0, 5),
                    Padding = new Thickness(2),
                    HorizontalAlignment = HorizontalAlignment.Left,
                };
                // Opens the file's folder through the shell; any exception is shown to the user
                // rather than thrown.
                RoutedEventHandler buttonClick = (o, e) =>
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(Path.GetDirectoryName(absFilePath)!) { UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        ParentWindow.DisplayException(ex);
                    }
                };
                button.Click += buttonClick;

            // For a missing file, the whole text is replaced by the error message, so the creation
            // note and the size are not shown.
            if (!flagFileExists)
                {
                txtBox.Text = string.Format(LanguageHandler.AllText.Messages.Errors.T1_FileResultErrorDoesNotExist, absFilePath);
            }

            // Compose
            stackPanel.Children.Add(button);
            stackPanel.Children.Add(txtBox);

            // The caption falls back to `Name` when `DisplayName` is blank. The tag tuple is what
            // `FindResultAndSelectTab` and `UpdateResultCaptionForResult` match on.
            LayoutPanel layoutPanel = new()
            {
                Caption = string.IsNullOrWhiteSpace(fileResult.DisplayName) ? fileResult.Name : fileResult.DisplayName,
                Background = Brushes.White,
                CaptionImage = GUIToolbox.Handlers.IconHandler.ImageSource(fileResult.DataObject.ImageKey, GUIToolbox.Handlers.IconHandler.ImageSizes._16x16),
                Content = stackPanel,
                AllowClose = false,
                AllowFloat = false,
                AllowDrag = false,
                AllowDrop = true,
                AllowHide = false,
                AllowContextMenu = false,
                BorderThickness = new Thickness(0),
                Tag = new Tuple<BaseResult, AppNodeHandler>(fileResult, nodeHandler),
                ContextMenu = GetBaseContextMenu(fileResult, nodeHandler)
            };

            layoutPanel.Drop += layoutPanel_Drop;
            layoutPanel.DragOver += layoutPanel_DragOver;

            // Detach event handlers on unload
            RoutedEventHandler? unloadHandler = null;
 
            // The handler is declared first so the lambda can unsubscribe itself. Keeping
            // `buttonClick` in a variable is what makes its removal possible.
            unloadHandler = (s, e) =>
            {
                txtBox.Drop -= layoutPanel_Drop;
                txtBox.PreviewDragOver -= layoutPanel_DragOver;
                layoutPanel.Drop -= layoutPanel_Drop;
                layoutPanel.DragOver -= layoutPanel_DragOver;
                button.Click -= buttonClick;
                layoutPanel.Unloaded -= unloadHandler;
            };
            layoutPanel.Unloaded += unloadHandler;

         // Because `layoutPanel` is passed by `ref`, the method returns whatever the variable
         // holds after this call.
         GetResultCaptionTemplate(fileResult, nodeHandler, ref layoutPanel);

            Logging.TraceLeaveMethods();
            return layoutPanel;
        }
    }
