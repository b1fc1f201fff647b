using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Veldevik.Editor.Wpf;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
using Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion;
using System.Windows.Media;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Syntax;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Provides code completion functionality for an expression text box.
    /// </summary>
    /// <seealso cref="EvaluationCodeCompletionController" />
    public class EditorCodeCompletionController : EvaluationCodeCompletionController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditorCodeCompletionController"/> class.
        /// </summary>
        /// <param name="site">Provides access to the control's settings.</param>
        /// <param name="debugger">Debugger that is used to get code completion data.</param>
        /// <param name="expressionTextBox">The expression text box for which to enable code completion.</param>
        public EditorCodeCompletionController(ISite site, IScriptDebuggerBase debugger, TextBox expressionTextBox)
            : base(site, debugger, expressionTextBox)
        {
        }

        /// <inheritdoc />
        protected override ICodeCompletionPopup CreateCodeCompletionPopup(CodeCompletionPopupConfiguration configuration)
        {
            // The popup and the hint are each built around a control owned by the expression text
            // box, so both open for that box and not for a code editor.
            return new CodeCompletionPopup(new CodeCompletionBox(ExpressionTextBox), configuration);
        }

        /// <inheritdoc />
        protected override IParameterInfoToolTip CreateParameterInfoToolTip(ParameterInfoToolTipConfiguration configuration)
        {
            return new ParameterInfoToolTip(new CodeCompletionHint(ExpressionTextBox), configuration);
        }

        /// <summary>
        /// Joins two optional texts with a line break between them. Returns null only when both are
        /// null or empty. A null string2 returns string1 unchanged. An empty string2 with a
        /// non-empty string1 still appends the break. Plain text example: "int F()" and "Sums."
        /// give "int F()\r\nSums.".
        /// </summary>
        private static string ConcatStringsWithLineBreak(string string1, string string2, bool useHtmlFormatting)
        {
            if (string.IsNullOrEmpty(string1) && string.IsNullOrEmpty(string2))
            {
                return null;
            }

            string newPart = null;

            if(string2 != null)
            {
                // In HTML mode each CRLF inside string2 also becomes a break tag, because raw line
                // breaks would not show as breaks there.
                newPart = useHtmlFormatting
                    ? SyntaxConsts.DefaultBrTag + string2.Replace("\r\n", SyntaxConsts.DefaultBrTag)
                    : "\r\n" + string2;
            }

            if (!string.IsNullOrEmpty(newPart))
            {
                return string1 + newPart;
            }

            return string1;
        }

        /// <summary>
        /// Custom <see cref="Veldevik.Editor.Wpf.CodeCompletionHint"/> that is shown for the expression text box.
        /// </summary>
        /// <seealso cref="Veldevik.Editor.Wpf.CodeCompletionHint" />
        public class CodeCompletionHint : Veldevik.Editor.Wpf.CodeCompletionHint
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CodeCompletionHint"/> class.
            /// </summary>
            /// <param name="owner">The owner control.</param>
            public CodeCompletionHint(Control owner)
                : base(owner)
            {
            }
        }

        /// <summary>
        /// Custom <see cref="Veldevik.Editor.Wpf.CodeCompletionBox"/> that allows us to set focus to text box without closing the popup (that is a base behavior) when clicking on the popup.
        /// It also simulates double click event when the user clicks twice.
        /// </summary>
        /// <remarks>
        /// <see cref="Veldevik.Editor.Wpf.CodeCompletionBox"/> does not simulate double clicking on the completion items and does not do so in the original Debugger Module as well.
        /// </remarks>
        /// <seealso cref="Veldevik.Editor.Wpf.CodeCompletionBox" />
        public class CodeCompletionBox : Veldevik.Editor.Wpf.CodeCompletionBox
        {
            /// <summary>
            /// Starts on the first click inside the list and is restarted on every later click, so
            /// each click is timed against the one before it.
            /// </summary>
            private Stopwatch doubleClickStopwatch = new Stopwatch();

            /// <summary>
            /// Returns the system double-click interval in milliseconds, so the simulated double
            /// click follows the user's Windows setting.
            /// </summary>
            [DllImport("user32.dll")]
            private static extern uint GetDoubleClickTime();

            /// <summary>
            /// Initializes a new instance of the <see cref="CodeCompletionBox"/> class.
            /// </summary>
            /// <param name="owner">The owner control.</param>
            public CodeCompletionBox(Control owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Gets the list.
            /// </summary>
            /// <value>
            /// The list.
            /// </value>
            public new CodeCompletionList List => base.List;

            /// <inheritdoc />
            protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
            {
                // Only clicks inside the list box are taken over. Clicks elsewhere on the popup
                // reach the base handler unhandled.
                if (IsMouseWithinPopupBounds(e))
                {
                    SelectItemUnderMouseCursor();

                    // The item is selected before the double-click check, so the Enter sent on a
                    // second click commits the item that was just clicked.
                    TrySimulateDoubleClick();

                    // Marked handled so the base behaviour of closing the popup on a click does
                    // not apply to clicks on items.
                    e.Handled = true;
                }

                base.OnPreviewMouseDown(e);
            }

            /// <inheritdoc />
            protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
            {
                // Mouse-up inside the list is swallowed as well, so only the mouse-down logic
                // reacts to clicks there.
                if (IsMouseWithinPopupBounds(e))
                {
                    e.Handled = true;
                }

                base.OnPreviewMouseUp(e);
            }

            /// <summary>
            /// Timing example with a 500 ms interval: clicks at 0 and 300 ms send Enter. Clicks at
            /// 0 and 700 ms do not, and the 700 ms click becomes the new reference. The stopwatch
            /// keeps running between popups.
            /// </summary>
            private void TrySimulateDoubleClick()
            {
                // Do nothing on the first click.
                if (!doubleClickStopwatch.IsRunning)
                {
                    doubleClickStopwatch.Start();
                    return;
                }

                // If the elapsed time between two clicks is less than the double click time then simulate double click.
                if (doubleClickStopwatch.ElapsedMilliseconds <= GetDoubleClickTime())
                {
                    // Enter goes in as a key press, so the item is committed the same way as from
                    // the keyboard.
                    KeyboardUtility.SendKey(Key.Enter);
                }

                // Restart the Stopwatch on subsequent clicks.
                doubleClickStopwatch.Restart();
            }

            /// <summary>
            /// Hit-tests at the cursor and climbs to the enclosing ListBoxItem. A click that hits
            /// no item leaves the selection as it was.
            /// </summary>
            private void SelectItemUnderMouseCursor()
            {
                var listBox = List.ListBox;
                var position = Mouse.GetPosition(listBox);

                var listBoxItem = FindParent<ListBoxItem>(listBox.InputHitTest(position) as DependencyObject);

                if (listBoxItem is null)
                {
                    return;
                }

                var clickedIndex = listBox.ItemContainerGenerator.IndexFromContainer(listBoxItem);

                listBox.SelectedIndex = clickedIndex;
            }

            /// <summary>
            /// Climbs parents until one of type T is found. Returns null for a null start or when
            /// the root is reached.
            /// </summary>
            private T FindParent<T>(DependencyObject child)
                where T : DependencyObject
            {
                if (child is null)
                {
                    return null;
                }

                // VisualTreeHelper.GetParent throws for a content element that is not a Visual, so
                // those use their logical Parent instead.
                Func<DependencyObject, DependencyObject> getParent = o => o is System.Windows.Media.Visual || o is not FrameworkContentElement
                    ? System.Windows.Media.VisualTreeHelper.GetParent(o)
                    : ((FrameworkContentElement)o).Parent;

                // We're not interested in FrameworkContentElements, so we skip those. VisualTreeHelper.GetParents throws otherwise
                var parentObject = getParent(child);

                // We've reached the end of the tree
                while (parentObject is not null)
                {
                    // Check if the parent matches the type we're looking for
                    if (parentObject is T parent)
                    {
                        return parent;
                    }

                    parentObject = getParent(parentObject);
                }

                return null;
            }

            // Determines whether MouseEventArgs is a click event with its location inside the ListBox. Comparing to popup, since popup window may not be of the same size.
            private bool IsMouseWithinPopupBounds(MouseButtonEventArgs e)
            {
                var listBox = List.ListBox;
                // The rectangle is in the list box's own coordinates, with its origin at 0,0. A
                // point at (-3, 10), for example on the popup border, counts as outside.
                var rect = new Rect(0, 0, listBox.ActualWidth, listBox.ActualHeight);

                return rect.Contains(e.GetPosition(listBox));
            }
        }

        /// <summary>
        /// Represents UI hint with information about the method signature and the argument that the caret is currently pointing at.
        /// </summary>
        /// <seealso cref="IParameterInfoToolTip" />
        public class ParameterInfoToolTip : IParameterInfoToolTip
        {
            private ParameterInfoToolTipConfiguration configuration;
            private CodeCompletionHint hint;

            /// <summary>
            /// Initializes a new instance of the <see cref="ParameterInfoToolTip"/> class.
            /// </summary>
            /// <param name="hint">The code completion hint.</param>
            /// <param name="configuration">The configuration.</param>
            public ParameterInfoToolTip(CodeCompletionHint hint, ParameterInfoToolTipConfiguration configuration)
            {
                this.hint = hint;
                this.configuration = configuration;
            }

            /// <inheritdoc />
            public bool Visible => hint.IsVisible;

            /// <inheritdoc />
            public void Close() => hint.Close(false);

            /// <inheritdoc />
            public Size GetPreferredSize()
            {
                // Assumes the hint content is a Control. ActualWidth and ActualHeight stay 0 until
                // that content has been laid out.
                Control content = (Control)hint.Content;
                
                return new Size(content.ActualWidth, content.ActualHeight);
            }

            /// <inheritdoc />
            public void ShowPopup(ParameterInfoSymbol data, Point position)
            {
                ParameterInfo provider = MakeProvider(data);
                // Provider is set before SelectedIndex, so the index refers to the overloads of
                // the new provider.
                hint.Provider = provider;
                hint.SelectedIndex = data.CurrentSymbolIndex;

                // Popup is a different window, so the position is screen relative.
                Point location = configuration.OwnerControl.PointToScreen(position);

                hint.PopupAt(location);
            }

            /// <summary>
            /// Adds one entry per overload, so the hint can show the overload count and switch
            /// between them. Only the entry at CurrentSymbolIndex has text. Example: SymbolsCount 3
            /// and CurrentSymbolIndex 1 give [empty, filled, empty]. A SymbolsCount of 0 gives an
            /// empty provider.
            /// </summary>
            private ParameterInfo MakeProvider(ParameterInfoSymbol data)
            {
                ParameterInfo provider = new ParameterInfo();

                Func<ListMember> defaultCreationFunc = () => new ListMember();

                // Attach each overload to the provider.
                for (int symbolIndex = 0; symbolIndex < data.SymbolsCount; symbolIndex++)
                {
                    ListMember listMember;

                    // For the current method use data.
                    if (symbolIndex == data.CurrentSymbolIndex)
                    {
                        listMember = MakeListMember(data);
                    }
                    // Create an empty provider element for the other methods since we need to switch between them and not process them.
                    // We use this approach instead of changing provider in the popup box because, otherwise, we will need to process all significant changes in the Evaluation control - strings around the caret and overload info.
                    // And, moreover, with an approach with empty elements, the position of the control looks pretty natural and close to what the VS one.
                    else
                    {
                        listMember = defaultCreationFunc();
                    }

                    provider.Add(listMember);
                }

                return provider;
            }

            private ListMember MakeListMember(ParameterInfoSymbol data)
            {
                return new ListMember
                {
                    Name = data.DisplayText, // Method signature.
                    Description = MakeDescription(data) // Summary, etc.
                };
            }

            /// <summary>
            /// Always uses HTML breaks. The parameter description goes on its own line under the
            /// symbol description.
            /// </summary>
            private string MakeDescription(ParameterInfoSymbol data) => ConcatStringsWithLineBreak(data.SymbolDescription, data.ParameterDescription, useHtmlFormatting: true);
        }

        /// <summary>
        /// Represents a code completion popup that suggests available properties/variables/methods etc.
        /// </summary>
        /// <seealso cref="ICodeCompletionPopup" />
        public class CodeCompletionPopup : ICodeCompletionPopup
        {
            private CodeCompletionBox box;
            private CodeCompletionPopupConfiguration configuration;
            private System.Windows.Forms.ImageList imageList;
            private AlphaImageList alphaImageList;
            /// <summary>
            /// Marks the first item as the default choice while nothing is selected; see
            /// UpdateFirstItemBorderBrush.
            /// </summary>
            private Brush firstItemBorderBrush = new SolidColorBrush(Color.FromRgb(229, 195, 101));

            /// <summary>
            /// Initializes a new instance of the <see cref="CodeCompletionPopup"/> class.
            /// </summary>
            /// <param name="box">The code completion popup.</param>
            /// <param name="configuration">The configuration.</param>
            public CodeCompletionPopup(CodeCompletionBox box, CodeCompletionPopupConfiguration configuration)
            {
                this.box = box;
                this.configuration = configuration;

                // Keeps the first-item border in step with every selection change, whether it
                // comes from the mouse, the keyboard or ShiftSelection.
                box.List.ListBox.SelectionChanged += (o, e) => UpdateFirstItemBorderBrush();
            }

            /// <inheritdoc />
            public bool Visible => box.IsVisible;

            /// <inheritdoc />
            public void ChangeSelection(ChangePopupSelectionCommand command)
            {
                int amount = 0;

                switch (command)
                {
                    case ChangePopupSelectionCommand.Up:
                        amount = -1;
                        break;
                    case ChangePopupSelectionCommand.Down:
                        amount = 1;
                        break;
                    case ChangePopupSelectionCommand.PageUp:
                        // Paging moves by the drop-down's visible row count. If that count were 8,
                        // PageDown from index 2 would land on 10, clamped to the last item.
                        amount = -EditConsts.MaxDropDownCount;
                        break;
                    case ChangePopupSelectionCommand.PageDown:
                        amount = EditConsts.MaxDropDownCount;
                        break;
                    default:
                        // Unmapped commands throw, so each new enum member needs a case here.
                        throw Check.GetEnumValueNotSupportedException(command);
                }

                if (amount != 0)
                {
                    ShiftSelection(amount);
                }
            }

            /// <inheritdoc />
            public void Close() => box.Close(false);

            /// <inheritdoc />
            public IEnumerable<string> GetItems()
            {
                // Empty until SetItems has assigned a provider. Names come back in provider order.
                var provider = box.Provider;
                if (provider is null)
                {
                    return Enumerable.Empty<string>();
                }

                return provider.Cast<ListMember>().Select(x => x.Name);
            }

            /// <inheritdoc />
            public string GetSelectedItem()
            {
                CodeCompletionList list = box.List;

                int selectedIndex = list.SelectedIndex;

                // Null when the list is empty or nothing is selected. Otherwise the text comes
                // from the item's ToString.
                if (list.ListBox.Items.Count == 0 || selectedIndex < 0)
                {
                    return null;
                }

                return list.ListBox.Items[selectedIndex].ToString();
            }

            /// <inheritdoc />
            public void SetItems(IEnumerable<Symbol> items)
            {
                // Each call builds a fresh provider that replaces the previous one, so items never
                // accumulate.
                Veldevik.Syntax.CodeCompletion.ListMembers provider = new ListMembers();
                provider.ShowDescriptions = true;

                foreach (Symbol symbol in items)
                {
                    // Documentation is read only when a description is requested, not while the
                    // list is filled. Each foreach iteration captures its own symbol.
                    LazyDescriptionListMember listMember = new LazyDescriptionListMember(descriptionFactory: () =>
                    {
                        var doc = symbol.Documentation.Value;

                        if (doc is null)
                            return null;

                        // UseHtmlFormatting is read when the description is requested, not when
                        // the item is added.
                        return GetDescriptionText(doc, provider.UseHtmlFormatting);
                    })
                    {
                        Name = symbol.Name,
                        ImageIndex = configuration.GetImageListIndexFunc(symbol.Kind)
                    };

                    provider.AddListMember(listMember);
                }

                // The alpha image list takes precedence. The plain ImageList is used only when no
                // alpha list is configured.
                provider.Images = GetAlphaImageList();

                if (provider.Images is null)
                {
                    provider.Images = GetImageList();
                }

                box.Provider = provider;

                // Applies the first-item border to the newly loaded items.
                UpdateFirstItemBorderBrush();
            }

            /// <inheritdoc />
            public void Show(Control ownerControl, Point position)
            {
                // Popup is a different window, so the position is screen relative.
                var location = ownerControl.PointToScreen(position);

                box.PopupAt(location);
            }

            /// <summary>
            /// Converted once on first use and cached, so later changes to configuration.ImageList
            /// are not picked up. Returns null when none is configured.
            /// </summary>
            private System.Windows.Forms.ImageList GetImageList()
            {
                if (imageList is null && configuration.ImageList != null)
                {
                    imageList = new System.Windows.Forms.ImageList();

                    foreach (ImageSource image in configuration.ImageList)
                    {
                        imageList.Images.Add(WpfImageToGdi(image));
                    }
                }
                return imageList;
            }

            private AlphaImageList GetAlphaImageList()
            {
                if (alphaImageList is null && configuration.AlphaImageList != null)
                {
                    IList<System.Drawing.Image> images = new List<System.Drawing.Image>();
                    foreach (ImageSource image in configuration.AlphaImageList)
                    {
                        images.Add(WpfImageToGdi(image));
                    }
                    alphaImageList = new AlphaImageList(images);
                }

                return alphaImageList;
            }

            /// <summary>
            /// Only item 0 is touched. It gets the coloured border while nothing is selected and a
            /// transparent one once any item is selected. Items are assumed to be
            /// CodeCompletionList.ItemData.
            /// </summary>
            private void UpdateFirstItemBorderBrush()
            {
                CodeCompletionListBox listBox = box.List.ListBox;
                ItemCollection items = listBox.Items;
                if (items.Count > 0)
                {
                    CodeCompletionList.ItemData itemData = (CodeCompletionList.ItemData)items[0];
                    if (listBox.SelectedIndex == -1)
                    {
                        itemData.ItemBorderBrush = firstItemBorderBrush;
                    }
                    else
                    {
                        itemData.ItemBorderBrush = Brushes.Transparent;
                    }
                }
            }

            /// <summary>
            /// Converts by encoding the WPF bitmap as PNG in memory and loading it with
            /// System.Drawing. The image must be a BitmapSource. The stream is not disposed because
            /// a GDI+ Image needs its stream open for its whole lifetime.
            /// </summary>
            private System.Drawing.Image WpfImageToGdi(ImageSource image)
            {
                MemoryStream stream = new MemoryStream();

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image as BitmapSource));
                encoder.Save(stream);
                stream.Flush();
                return System.Drawing.Image.FromStream(stream);
            }

            private string GetDescriptionText(SymbolDocumentation documentation, bool useHtmlFormatting)
            {
                return ConcatStringsWithLineBreak(documentation.Definition, documentation.Summary, useHtmlFormatting);
            }

            // Moves the currently selected item by the specified number of items. Does not move the selection if there are no items.
            private void ShiftSelection(int amount)
            {
                CodeCompletionList list = box.List;

                if (list.Items.Count == 0)
                {
                    return;
                }

                // With nothing selected, any move selects the first item instead of shifting. Up
                // or PageUp therefore also lands on index 0.
                if (list.SelectedIndex < 0)
                {
                    list.SelectedIndex = 0;
                    return;
                }

                // Example with 10 items: index 7 plus 8 clamps to 9, and index 2 minus 8 clamps to
                // 0.
                int newIndex = MathUtilities.Clamp(list.SelectedIndex + amount, 0, list.Items.Count - 1);
                list.SelectedIndex = newIndex;
            }

            // Used to implement getting documentation on-demand since our getter does not cache results.
            private class LazyDescriptionListMember : ListMember
            {
                // Factory that returns the description text.
                public Func<string> DescriptionFactory { get; private set; }

                public LazyDescriptionListMember(Func<string> descriptionFactory)
                {
                    DescriptionFactory = descriptionFactory;
                }

                /// <summary>
                /// Calls the factory again on every read, with no caching. Writes are dropped so
                /// that assigned text cannot replace the on-demand description.
                /// </summary>
                public override string Description
                {
                    get
                    {
                        return DescriptionFactory();
                    }
                    set
                    {
                        // Ignored.
                    }
                }
            }
        }
    }
}
