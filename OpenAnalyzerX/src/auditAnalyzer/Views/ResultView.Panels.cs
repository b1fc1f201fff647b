/*
 * Builds the docking panels that show single results in the result view: an exception result, a
 * text result and a result whose view the app renders itself, plus a small loading indicator for
 * charts. Each of the three Create…Result methods builds its WPF element tree in code and wraps it
 * in a LayoutPanel that cannot be closed, floated, dragged or hidden. The panel's Tag holds the
 * result paired with its node handler, and the panel goes through GetResultCaptionTemplate by
 * reference before it is returned. Each panel attaches the class's layoutPanel_Drop and
 * layoutPanel_DragOver handlers, to the panel and to its inner text box where there is one. An
 * Unloaded handler detaches them and then detaches itself. The display panel also clears its
 * content on unload and restores content and handlers on Loaded, so it survives repeated unload
 * and load cycles.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using static ApplicationLogic.Application;
using ApplicationLogic.Apps.DataProviders;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tree;
using DevExpress.Mvvm;
using DevExpress.Xpf.Docking;

using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using NordaRa;
using ImageSizes = GUIToolbox.Handlers.IconHandler.ImageSizes;

namespace auditAnalyzer.Views
{
    public partial class ResultView : UserControl
    {
        private LayoutPanel CreateExceptionResult(ExceptionResult exceptionResult, AppNodeHandler nodeHandler)
        {
            Logging.TraceEnterMethods();
            // Three rows: a header (auto height), the message box that takes the remaining space,
            // and the word-wrap checkbox (auto height).
            Grid mainGrid = new Grid
            {
                Margin = new Thickness(20.0)
            };
            // The header puts the icon in an auto-width column and the More info button in the
            // star column beside it.
            Grid headerGrid = new Grid
            {
                Margin = new Thickness(0.0)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Star)
            });
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            headerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Auto)
            });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            Grid.SetRow(headerGrid, 0);
            Grid.SetColumn(headerGrid, 0);
            Image icon = new Image
            {
                Height = 32.0,
                Width = 32.0,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Source = IconHandler.ImageSource(exceptionResult.DataObject.ImageKey, ImageSizes.Large)
            };
            Grid.SetColumn(icon, 0);
            Grid.SetRow(icon, 0);
            string summaryMessage = "";
            // The explicit cast requires the result's data object to be an ExceptionDataObject;
            // any other type throws InvalidCastException here.
            Exception ex = ((ExceptionDataObject)exceptionResult.DataObject).Exception;
            List<string> exceptionMessages = new List<string>();
            int maxPriority = 0;
            ResultDataMissingException resultDataMissingException = null;
            // Walks from the outermost exception down through InnerException and collects every
            // message in that order. It keeps only the first, outermost ResultDataMissingException
            // it meets.
            while (ex != null)
            {
                exceptionMessages.Add(ex.Message);
                if (resultDataMissingException == null)
                {
                    resultDataMissingException = ex as ResultDataMissingException;
                }
                // Any exception type with a public property named Priority takes part, found by
                // reflection; its value is unboxed as an int. Because the test is >= and
                // maxPriority starts at 0, ties go to the deeper exception and a priority of 0
                // still qualifies. Example: outer 2 and inner 2 pick the inner message; outer 3
                // and inner 1 keep the outer one.
                PropertyInfo property = ex.GetType().GetProperty("Priority");
                if (property != null)
                {
                    int priority = (int)property.GetValue(ex);
                    if (priority >= maxPriority)
                    {
                        maxPriority = priority;
                        summaryMessage = ex.Message;
                    }
                }
                ex = ex.InnerException;
            }
            // Used when no exception in the chain has a Priority property, or when the chosen
            // message is blank; the summary then falls back to the outermost message.
            if (string.IsNullOrWhiteSpace(summaryMessage))
            {
                summaryMessage = exceptionMessages[0];
            }
            // The full chain of messages, split by a separator line, is what the More info dialog
            // shows when no ResultDataMissingException was found.
            string details = string.Join("\n===================================================\n", exceptionMessages);
            TextBox textBlock = new TextBox
            {
                Margin = new Thickness(0.0, 10.0, 0.0, 0.0),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Text = summaryMessage,
                FontSize = 15.0
            };
            // Read-only, borderless and scrollable in both directions; it starts without wrapping,
            // to match the checkbox starting checked.
            textBlock.IsReadOnly = true;
            textBlock.FontFamily = new FontFamily("Tahoma");
            textBlock.TextWrapping = TextWrapping.NoWrap;
            textBlock.BorderThickness = new Thickness(0.0);
            textBlock.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            textBlock.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            textBlock.AllowDrop = true;
            // The command lambda needs the checkbox, so the variable is declared as null first and
            // assigned once the checkbox is built; the null check covers that gap.
            CheckBox cbWordWrap = null;
            CheckBox wordWrapCheckBox = new CheckBox();
            wordWrapCheckBox.Content = LanguageHandler.AllText.Labels.T_AutomaticWordWrap;
            wordWrapCheckBox.IsChecked = true;
            wordWrapCheckBox.HorizontalContentAlignment = HorizontalAlignment.Left;
            wordWrapCheckBox.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
            wordWrapCheckBox.FontSize = 11.0;
            // By the time the command runs, a click has already toggled IsChecked. Checked
            // therefore maps to NoWrap and unchecked to Wrap, the same pairing as the initial
            // state.
            wordWrapCheckBox.Command = new DelegateCommand(() =>
            {
                if (cbWordWrap != null)
                {
                    if (cbWordWrap.IsChecked.GetValueOrDefault())
                    {
                        textBlock.TextWrapping = TextWrapping.NoWrap;
                    }
                    else
                    {
                        textBlock.TextWrapping = TextWrapping.Wrap;
                    }
                }
            });
            cbWordWrap = wordWrapCheckBox;
            Grid.SetColumn(textBlock, 0);
            Grid.SetRow(textBlock, 1);
            Grid.SetColumn(cbWordWrap, 0);
            Grid.SetRow(cbWordWrap, 2);
            DevExpress.Xpf.Core.SimpleButton moreInfoButton = new DevExpress.Xpf.Core.SimpleButton();
            moreInfoButton.Content = LanguageHandler.AllText.Labels.T_ExceptionResultButtonMoreInfo;
            moreInfoButton.Glyph = IconHandler.ImageSource("info", ImageSizes.Small);
            moreInfoButton.Margin = new Thickness(10.0, 0.0, 10.0, 0.0);
            moreInfoButton.ToolTip = LanguageHandler.AllText.Messages.Informations.T_ExceptionResultButtonTooltip;
            moreInfoButton.HorizontalAlignment = HorizontalAlignment.Left;
            moreInfoButton.VerticalAlignment = VerticalAlignment.Center;
            // If the chain held a ResultDataMissingException, its ChainText is shown unwrapped.
            // Otherwise the joined messages of the whole chain are shown; both dialogs are modal
            // over ParentWindow.
            moreInfoButton.Command = new DelegateCommand(() =>
            {
                if (resultDataMissingException != null)
                {
                    TextDialog chainDialog = new TextDialog(resultDataMissingException.ChainText, ParentWindow);
                    chainDialog.SetTextWrap(state: false);
                    chainDialog.ShowDialog();
                }
                else
                {
                    TextDialog detailsDialog = new TextDialog(details, ParentWindow);
                    detailsDialog.ShowDialog();
                }
            });
            moreInfoButton.Height = 32.0;
            moreInfoButton.CornerRadius = new CornerRadius(3.0);
            moreInfoButton.BorderThickness = new Thickness(1.0);
            moreInfoButton.Background = new SolidColorBrush(Colors.OldLace);
            // A chain with one exception disables the button even when that exception is a
            // ResultDataMissingException. Two or more enable it.
            moreInfoButton.IsEnabled = exceptionMessages.Count > 1;
            Grid.SetColumn(moreInfoButton, 1);
            Grid.SetRow(moreInfoButton, 0);
            headerGrid.Children.Add(icon);
            headerGrid.Children.Add(moreInfoButton);
            mainGrid.Children.Add(headerGrid);
            mainGrid.Children.Add(textBlock);
            mainGrid.Children.Add(cbWordWrap);
            LayoutPanel layoutPanel = new LayoutPanel();
            layoutPanel.Caption = exceptionResult.Name;
            layoutPanel.Background = Brushes.White;
            layoutPanel.CaptionImage = IconHandler.ImageSource(exceptionResult.DataObject.ImageKey, ImageSizes.Small);
            layoutPanel.Content = mainGrid;
            layoutPanel.AllowClose = false;
            layoutPanel.AllowFloat = false;
            layoutPanel.AllowDrag = false;
            layoutPanel.AllowDrop = true;
            layoutPanel.AllowHide = false;
            layoutPanel.AllowContextMenu = false;
            // Stores the exception result with its node handler as the panel's Tag.
            layoutPanel.Tag = new Tuple<BaseResult, AppNodeHandler>(exceptionResult, nodeHandler);
            layoutPanel.BorderThickness = new Thickness(0.0);
            // A TextBox handles drag-over itself, so the tunnelling PreviewDragOver is used to
            // reach the shared handler before it does.
            textBlock.Drop += layoutPanel_Drop;
            textBlock.PreviewDragOver += layoutPanel_DragOver;
            layoutPanel.Drop += layoutPanel_Drop;
            layoutPanel.DragOver += layoutPanel_DragOver;
            // Declared as null before assignment so the delegate can refer to itself and
            // unsubscribe. Nothing here re-adds the handlers on a later Loaded.
            RoutedEventHandler unloadHandler = null;
            layoutPanel.Unloaded += unloadHandler = delegate
            {
                textBlock.Drop -= layoutPanel_Drop;
                textBlock.PreviewDragOver -= layoutPanel_DragOver;
                layoutPanel.Drop -= layoutPanel_Drop;
                layoutPanel.DragOver -= layoutPanel_DragOver;
                layoutPanel.Unloaded -= unloadHandler;
            };
            // Because layoutPanel is passed by ref, the call may replace it. The Unloaded delegate
            // reads the same captured variable, and the method returns whatever panel is left in
            // it.
            GetResultCaptionTemplate(exceptionResult, nodeHandler, ref layoutPanel);
            Logging.TraceLeaveMethods();
            return layoutPanel;
        }
        /// <summary>
        /// A centred, thin, indeterminate progress bar above a localized loading label. It returns
        /// a bare StackPanel with no docking panel and no drag handlers.
        /// </summary>
        private StackPanel CreateChartLoadingContent()
        {
            var progressBar = new ProgressBar
            {
                IsIndeterminate = true,
                Height = 4,
                MinWidth = 250,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(224, 232, 244)),
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(11, 83, 131)),
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 10)
            };
            var label = new TextBlock
            {
                Text = LanguageHandler.AllText.Messages.Informations.T_LoadingResults_,
                FontFamily = new System.Windows.Media.FontFamily("Tahoma"),
                FontSize = 13,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 85, 85)),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            var panel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            panel.Children.Add(progressBar);
            panel.Children.Add(label);
            return panel;
        }

        /// <summary>
        /// Same panel settings and drop wiring as the exception panel. It shows the data object's
        /// value as text and adds a context menu from GetBaseContextMenu.
        /// </summary>
        private LayoutPanel CreateTextResult(TextResult textResult, AppNodeHandler nodeHandler)
        {
            Logging.TraceEnterMethods();
            // Row 0 holds the text and takes the remaining space; row 1 holds the options strip at
            // auto height.
            Grid mainGrid = new Grid
            {
                Margin = new Thickness(20.0),
                AllowDrop = true
            };
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Star)
            });
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            // The text comes from DataObject.Value.ToString() and wraps by default, matching the
            // checkbox starting unchecked.
            TextBox txtBox = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Top,
                Text = textResult.DataObject.Value.ToString(),
                FontSize = 15.0,
                FontFamily = new System.Windows.Media.FontFamily("Tahoma"),
                TextWrapping = TextWrapping.Wrap
            };
            txtBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            txtBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            txtBox.Margin = new Thickness(0.0);
            txtBox.BorderThickness = new Thickness(0.0);
            txtBox.IsReadOnly = true;
            // MinLines and MaxLines bound the box's measured height in lines, between 1 and 10000.
            txtBox.MaxLines = 10000;
            txtBox.MinLines = 1;
            txtBox.AllowDrop = true;
            Grid.SetRow(txtBox, 0);
            Grid.SetColumn(txtBox, 0);
            // The variable is assigned after construction so the command lambda can reach the
            // checkbox. As in the exception panel, checked means NoWrap and unchecked means Wrap.
            CheckBox chkWrap = null;
            CheckBox wrapCheckBox = new CheckBox();
            wrapCheckBox.HorizontalAlignment = HorizontalAlignment.Left;
            wrapCheckBox.VerticalAlignment = VerticalAlignment.Center;
            wrapCheckBox.FontSize = 11.0;
            wrapCheckBox.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
            wrapCheckBox.IsChecked = false;
            wrapCheckBox.Content = LanguageHandler.AllText.Labels.T_AutoWordWrap;
            wrapCheckBox.Command = new DelegateCommand(() =>
            {
                if (chkWrap != null)
                {
                    if (chkWrap.IsChecked.GetValueOrDefault())
                    {
                        txtBox.TextWrapping = TextWrapping.NoWrap;
                    }
                    else
                    {
                        txtBox.TextWrapping = TextWrapping.Wrap;
                    }
                }
            });
            chkWrap = wrapCheckBox;
            Grid.SetRow(chkWrap, 0);
            Grid.SetColumn(chkWrap, 0);
            // Three auto-width columns, of which only column 0 is filled, holding the wrap
            // checkbox.
            Grid optionsGrid = new Grid
            {
                Margin = new Thickness(0.0, 10.0, 0.0, 5.0)
            };
            optionsGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Auto)
            });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Auto)
            });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Auto)
            });
            Grid.SetRow(optionsGrid, 1);
            Grid.SetColumn(optionsGrid, 0);
            optionsGrid.Children.Add(chkWrap);
            mainGrid.Children.Add(txtBox);
            mainGrid.Children.Add(optionsGrid);
            // DisplayFlagWordWrap starts the panel checked and unwrapped, keeping the checkbox and
            // the text box in the same pairing. If the data object is not a TextDataObject, the
            // checkbox is disabled and collapsed and the text stays wrapped.
            TextDataObject textDataObject = textResult.DataObject as TextDataObject;
            if (textDataObject != null)
            {
                if (textDataObject.DisplayFlagWordWrap)
                {
                    chkWrap.IsChecked = true;
                    txtBox.TextWrapping = TextWrapping.NoWrap;
                }
            }
            else
            {
                chkWrap.IsEnabled = false;
                chkWrap.Visibility = Visibility.Collapsed;
            }
            LayoutPanel layoutPanel = new LayoutPanel();
            // Falls back to Name when DisplayName is null, empty or whitespace.
            layoutPanel.Caption = string.IsNullOrWhiteSpace(textResult.DisplayName) ? textResult.Name : textResult.DisplayName;
            layoutPanel.Background = Brushes.White;
            layoutPanel.CaptionImage = IconHandler.ImageSource(textResult.DataObject.ImageKey, ImageSizes.Small);
            layoutPanel.Content = mainGrid;
            layoutPanel.AllowClose = false;
            layoutPanel.AllowFloat = false;
            layoutPanel.AllowDrag = false;
            layoutPanel.AllowDrop = true;
            layoutPanel.AllowHide = false;
            layoutPanel.AllowContextMenu = false;
            layoutPanel.Tag = new Tuple<BaseResult, AppNodeHandler>(textResult, nodeHandler);
            layoutPanel.BorderThickness = new Thickness(0.0);
            layoutPanel.ContextMenu = GetBaseContextMenu(textResult, nodeHandler);
            // The text box uses the tunnelling PreviewDragOver for the same reason as in the
            // exception panel.
            txtBox.Drop += layoutPanel_Drop;
            txtBox.PreviewDragOver += layoutPanel_DragOver;
            layoutPanel.Drop += layoutPanel_Drop;
            layoutPanel.DragOver += layoutPanel_DragOver;
            // A self-removing unload handler, as in CreateExceptionResult. It is not re-added when
            // the panel loads again.
            RoutedEventHandler unloadHandler = null;
            layoutPanel.Unloaded += unloadHandler = delegate
            {
                txtBox.Drop -= layoutPanel_Drop;
                txtBox.PreviewDragOver -= layoutPanel_DragOver;
                layoutPanel.Drop -= layoutPanel_Drop;
                layoutPanel.DragOver -= layoutPanel_DragOver;
                layoutPanel.Unloaded -= unloadHandler;
            };
            // The panel may be replaced through the ref argument before it is returned.
            GetResultCaptionTemplate(textResult, nodeHandler, ref layoutPanel);
            Logging.TraceLeaveMethods();
            return layoutPanel;
        }
        private LayoutPanel CreateDisplayResult(DisplayResult displayResult, AppNodeHandler nodeHandler)
        {
            Logging.TraceEnterMethods();
            // The node's app builds the view from a CalculationDataProvider for this node and
            // Project and from the result value as a string. The as cast leaves the panel empty if
            // the app returns something that is not a FrameworkElement.
            FrameworkElement displayContent = nodeHandler.App.CallDisplayResultFunction(new CalculationDataProvider(nodeHandler, Project, null), displayResult.DataObject.Value.ToString()) as FrameworkElement;
            LayoutPanel layoutPanel = new LayoutPanel();
            layoutPanel.Caption = string.IsNullOrWhiteSpace(displayResult.DisplayName) ? displayResult.Name : displayResult.DisplayName;
            layoutPanel.Background = Brushes.White;
            // Uses a fixed "screen" icon rather than an image key from the data object.
            layoutPanel.CaptionImage = IconHandler.ImageSource("screen", ImageSizes.Small);
            layoutPanel.Content = displayContent;
            layoutPanel.AllowClose = false;
            layoutPanel.AllowFloat = false;
            layoutPanel.AllowDrag = false;
            layoutPanel.AllowDrop = true;
            layoutPanel.AllowHide = false;
            layoutPanel.AllowContextMenu = false;
            layoutPanel.Tag = new Tuple<BaseResult, AppNodeHandler>(displayResult, nodeHandler);
            layoutPanel.BorderThickness = new Thickness(0.0);
            layoutPanel.Drop += layoutPanel_Drop;
            layoutPanel.DragOver += layoutPanel_DragOver;
            // Unloading also clears Content, detaching the app-built element from the panel. Only
            // the captured displayContent keeps a reference to it for the next load.
            RoutedEventHandler unloadHandler = null;
            layoutPanel.Unloaded += unloadHandler = delegate
            {
                layoutPanel.Drop -= layoutPanel_Drop;
                layoutPanel.DragOver -= layoutPanel_DragOver;
                layoutPanel.Content = null;
                layoutPanel.Unloaded -= unloadHandler;
            };
            // Puts the app-supplied view and the drag handlers back when the panel loads again.
            layoutPanel.Loaded += delegate
            {
                if (layoutPanel.Content == null)
                {
                    layoutPanel.Content = displayContent;
                }
                // Removing before adding keeps each handler attached exactly once, because
                // removing an absent delegate does nothing. On the first load after creation the
                // Drop handler goes from 1 to 0 and back to 1. After an unload it goes from 0 to 0
                // to 1.
                layoutPanel.Drop -= layoutPanel_Drop;
                layoutPanel.Drop += layoutPanel_Drop;
                layoutPanel.DragOver -= layoutPanel_DragOver;
                layoutPanel.DragOver += layoutPanel_DragOver;
                // The unload handler removed itself on the previous unload, so it is re-added
                // here; remove-then-add again keeps a single subscription.
                layoutPanel.Unloaded -= unloadHandler;
                layoutPanel.Unloaded += unloadHandler;
            };
            // The panel may be replaced through the ref argument. The Loaded and Unloaded
            // delegates read the captured variable, so they act on the panel it finally holds.
            GetResultCaptionTemplate(displayResult, nodeHandler, ref layoutPanel);
            Logging.TraceLeaveMethods();
            return layoutPanel;
        }
    }
}
