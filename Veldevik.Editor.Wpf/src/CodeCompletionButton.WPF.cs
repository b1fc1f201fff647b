using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using wpf=System.Windows.Controls;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Provides a button with pop-up menu.
    /// </summary>
    public class CompletionButton : wpf.Control, ICompletionButton
    {
        /// <summary>
        /// Defines flags for dependency properties.
        /// </summary>
        public static readonly FrameworkPropertyMetadataOptions Flags =
            FrameworkPropertyMetadataOptions.AffectsMeasure |
            FrameworkPropertyMetadataOptions.AffectsArrange |
            FrameworkPropertyMetadataOptions.AffectsParentMeasure |
            FrameworkPropertyMetadataOptions.AffectsParentArrange |
            FrameworkPropertyMetadataOptions.AffectsRender;

        /// <summary>
        /// Defines a <see cref="Image"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(
                nameof(Image),
                typeof(ImageSource),
                typeof(CompletionButton),
                new FrameworkPropertyMetadata(null, Flags));

        /// <summary>
        /// Defines a <see cref="ImageWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register(
                nameof(ImageWidth),
                typeof(double),
                typeof(CompletionButton),
                new FrameworkPropertyMetadata(0.0, Flags));

        /// <summary>
        /// Defines a <see cref="ImageHeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(
                nameof(ImageHeight),
                typeof(double),
                typeof(CompletionButton),
                new FrameworkPropertyMetadata(0.0, Flags));

        /// <summary>
        /// Defines a <see cref="ContextMenuBorderColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContextMenuBorderColorProperty =
            DependencyProperty.Register(
                nameof(ContextMenuBorderColor),
                typeof(Color),
                typeof(CompletionButton),
                new UIPropertyMetadata(
                    Color.FromArgb(
                        EditConsts.DefaultContextMenuBorderColor.A,
                        EditConsts.DefaultContextMenuBorderColor.R,
                        EditConsts.DefaultContextMenuBorderColor.G,
                        EditConsts.DefaultContextMenuBorderColor.B),
                    ContextMenuBorderColorPropertyChanged));

        /// <summary>
        /// Defines a <see cref="ContextMenuBackgroundProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContextMenuBackgroundProperty =
            DependencyProperty.Register(
                nameof(ContextMenuBackground),
                typeof(Brush),
                typeof(CompletionButton),
                new UIPropertyMetadata(
                    new SolidColorBrush(Color.FromArgb(
                        EditConsts.DefaultContextMenuBackgroundColor.A,
                        EditConsts.DefaultContextMenuBackgroundColor.R,
                        EditConsts.DefaultContextMenuBackgroundColor.G,
                        EditConsts.DefaultContextMenuBackgroundColor.B)),
                    ContextMenuBackColorPropertyChanged));

        /// <summary>
        /// Defines a <see cref="CompletionButtonBackgroundProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CompletionButtonBackgroundProperty =
            DependencyProperty.Register(
                nameof(CompletionButtonBackground),
                typeof(Brush),
                typeof(CompletionButton),
                new UIPropertyMetadata(
                    new SolidColorBrush(Color.FromRgb(DefaultBackgroundColor.R, DefaultBackgroundColor.G, DefaultBackgroundColor.B)),
                    new PropertyChangedCallback(CompletionButtonBackgroundPropertyPropertyChanged)));

        /// <summary>
        /// Defines a <see cref="ContextMenuHighlightBackgoundProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContextMenuHighlightBackgoundProperty =
            DependencyProperty.Register(
                nameof(ContextMenuHighlightBackgound),
                typeof(Brush),
                typeof(CompletionButton),
                new UIPropertyMetadata(
                    new SolidColorBrush(Color.FromRgb(DefaultHighlightBackgroundColor.R, DefaultHighlightBackgroundColor.G, DefaultHighlightBackgroundColor.B)),
                    new PropertyChangedCallback(ContextMenuHighlightBackgoundPropertyChanged)));

        /// <summary>
        /// Defines a <see cref="ContextMenuHighlightBorderProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContextMenuHighlightBorderProperty =
            DependencyProperty.Register(
                nameof(ContextMenuHighlightBorder),
                typeof(Brush),
                typeof(CompletionButton),
                new UIPropertyMetadata(
                    new SolidColorBrush(Color.FromRgb(DefaultHighlightBorderColor.R, DefaultHighlightBorderColor.G, DefaultHighlightBorderColor.B)),
                    new PropertyChangedCallback(ContextMenuHighlightBorderPropertyChanged)));

        /// <summary>
        /// Defines a <see cref="CompletionButtonArrowProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CompletionButtonArrowProperty =
            DependencyProperty.Register(
                nameof(CompletionButtonArrow),
                typeof(Brush),
                typeof(CompletionButton),
                new UIPropertyMetadata(
                    new SolidColorBrush(Color.FromRgb(DefaultArrowColor.R, DefaultArrowColor.G, DefaultArrowColor.B)),
                    CompletionButtonArrowPropertyPropertyChanged));

        /// <summary>
        /// Defines the default background color of the button.
        /// </summary>
        public static readonly Color DefaultBackgroundColor = Color.FromRgb(EditConsts.DefaultPopupBackColor.R, EditConsts.DefaultPopupBackColor.G, EditConsts.DefaultPopupBackColor.B);

        /// <summary>
        /// Defines the default arrow color of the button.
        /// </summary>
        public static readonly Color DefaultArrowColor = Color.FromRgb(EditConsts.DefaultArrowBackColor.R, EditConsts.DefaultArrowBackColor.G, EditConsts.DefaultArrowBackColor.B);

        /// <summary>
        /// Defines the default highlight background color.
        /// </summary>
        public static readonly Color DefaultHighlightBackgroundColor = Color.FromRgb(Veldevik.Common.Consts.DefaultHighlightMenuBackgroundColor.R, Veldevik.Common.Consts.DefaultHighlightMenuBackgroundColor.G, Veldevik.Common.Consts.DefaultHighlightMenuBackgroundColor.B);

        /// <summary>
        /// Defines the default highlight border color.
        /// </summary>
        public static readonly Color DefaultHighlightBorderColor = Color.FromRgb(Veldevik.Common.Consts.DefaultHighlightMenuBorderColor.R, Veldevik.Common.Consts.DefaultHighlightMenuBorderColor.G, Veldevik.Common.Consts.DefaultHighlightMenuBorderColor.B);

        /// <summary>
        /// Can be null until Provider is first assigned; ProviderChanged checks for that before
        /// reading it.
        /// </summary>
        private Syntax.CodeCompletion.ICodeCompletionProvider provider;

        /// <summary>
        /// Closed when the user clicks a menu entry.
        /// </summary>
        private ICodeCompletionButton owner;
        /// <summary>
        /// Null until a menu entry is clicked; only DoItemClick assigns it.
        /// </summary>
        private Syntax.CodeCompletion.ICodeCompletionProviderItem? currentItem;
        private wpf.Border? border;

        static CompletionButton()
        {
            // Points the default style key at this type so the theme style for CompletionButton is
            // applied. Without it the control gets no template, and PART_Border is never found.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CompletionButton),
                new FrameworkPropertyMetadata(typeof(CompletionButton)));
        }

        /// <summary>
        /// Gets or sets instance of the <see cref="wpf.ContextMenu"/>.
        /// </summary>
        public wpf.ContextMenu Menu { get; set; } = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="CompletionButton"/> class.
        /// </summary>
        /// <param name="owner">Parent.</param>
        public CompletionButton(ICodeCompletionButton owner)
        {
            // Each call below sets a local value, so each button gets its own brush instead of
            // sharing the single default brush stored in the property metadata.
            this.owner = owner;
            CompletionButtonBackground = new SolidColorBrush(DefaultBackgroundColor);
            CompletionButtonArrow = new SolidColorBrush(DefaultArrowColor);
            ContextMenuHighlightBackgound = new SolidColorBrush(DefaultHighlightBackgroundColor);
            ContextMenuHighlightBorder = new SolidColorBrush(DefaultHighlightBorderColor);
        }

        /// <summary>
        /// Gets or sets the button background.
        /// </summary>
        public Brush CompletionButtonBackground
        {
            get => (Brush)GetValue(CompletionButtonBackgroundProperty);
            set => SetValue(CompletionButtonBackgroundProperty, value);
        }

        /// <summary>
        /// Gets or sets the context menu highlight items background.
        /// </summary>
        public Brush ContextMenuHighlightBackgound
        {
            get => (Brush)GetValue(ContextMenuHighlightBackgoundProperty);
            set => SetValue(ContextMenuHighlightBackgoundProperty, value);
        }

        /// <summary>
        /// Gets or sets the context menu highlight items border.
        /// </summary>
        public Brush ContextMenuHighlightBorder
        {
            get => (Brush)GetValue(ContextMenuHighlightBorderProperty);
            set => SetValue(ContextMenuHighlightBorderProperty, value);
        }

        /// <summary>
        /// Gets or sets the button arrow color.
        /// </summary>
        public Brush CompletionButtonArrow
        {
            get => (Brush)GetValue(CompletionButtonArrowProperty);
            set => SetValue(CompletionButtonArrowProperty, value);
        }

        /// <summary>
        /// Gets or sets the context menu background.
        /// </summary>
        public Brush ContextMenuBackground
        {
            get => (Brush)GetValue(ContextMenuBackgroundProperty);
            set => SetValue(ContextMenuBackgroundProperty, value);
        }

        /// <summary>
        /// Gets or sets the context menu border color.
        /// </summary>
        public Color ContextMenuBorderColor
        {
            get => (Color)GetValue(ContextMenuBorderColorProperty);
            set => SetValue(ContextMenuBorderColorProperty, value);
        }

        /// <summary>
        /// Gets or sets a image source for <see cref="CompletionButton"/>.
        /// </summary>
        public ImageSource? Image
        {
            get => (ImageSource?)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        /// <summary>
        /// Gets or sets a image width for <see cref="CompletionButton"/>.
        /// </summary>
        public double ImageWidth
        {
            get => (double)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        /// <summary>
        /// Gets or sets a image height for <see cref="CompletionButton"/>.
        /// </summary>
        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="Syntax.CodeCompletion.ICodeCompletionProvider"/> associated
        /// with this <see cref="CompletionButton"/>.
        /// </summary>
        public Syntax.CodeCompletion.ICodeCompletionProvider Provider
        {
            get => provider;
            set
            {
                // ProviderChanged clears and rebuilds the whole menu, so assigning the same
                // provider again does nothing. Use ResetContent to rebuild with an unchanged
                // provider.
                if (provider != value)
                {
                    provider = value;
                    ProviderChanged();
                }
            }
        }

        /// <summary>
        /// Gets whether dropdown is opened.
        /// </summary>
        public bool IsDropDown => Menu != null && (Menu.IsOpen || Menu.IsVisible);

        /// <summary>
        /// Updates the placement.
        /// </summary>
        public void UpdatePlacement()
        {
            // Runs on every rebuild, before the placement target and mode are set.
            Veldevik.Common.Wpf.SystemMenuDropAlignmentFixer.Fix();
            // Opens the menu directly below this button instead of at the mouse position.
            Menu.PlacementTarget = this;
            Menu.Placement = PlacementMode.Bottom;
        }

        /// <summary>
        /// Resets the content.
        /// </summary>
        public void ResetContent()
        {
            // Rebuilds from the current provider even when it has not been replaced, for example
            // after its entries change.
            ProviderChanged();
        }

        /// <inheritdoc/>
        public Syntax.CodeCompletion.ICodeCompletionProviderItem? GetSelectedItem(bool acceptIfFocused)
        {
            // Returns the entry from the last menu click, or null if nothing has been clicked yet.
            return currentItem;
        }

        /// <summary>
        /// Drops down menu if possible.
        /// </summary>
        public void DropDown()
        {
            // Menu has a public setter and may be set to null, so it is checked before opening.
            if (Menu != null)
            {
                Menu.IsOpen = true;
            }
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no PART_Border Border, this stays null and MeasureOverride falls
            // back to the base measure.
            border = GetTemplateChild("PART_Border") as wpf.Border;

            // The dictionary is loaded again each time a template is applied. The direct cast
            // throws if the resource is not a ResourceDictionary.
            var dic = (ResourceDictionary)Application.LoadComponent(new Uri("/Veldevik.Editor.Wpf.v10;component/Themes/Generic.xaml", UriKind.Relative));
            if (dic != null)
            {
                // If the key is missing, the style ends up null and the menu uses its default
                // look.
                Menu.Style = dic["ButtonContextMenuTemplate"] as Style;
            }
        }

        /// <summary>
        /// Measures the size in layout required for child elements and determines a size for the
        /// <see cref="wpf.Control" />-derived class.
        /// </summary>
        /// <param name="constraint">The available size that parent can give to the child.</param>
        /// <returns>The size that this element determines it needs during layout, based
        /// on its calculations of child element sizes.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            if (border != null)
            {
                // The button reports the border's desired size as its own and passes the
                // constraint through unchanged.
                border.Measure(constraint);
                return border.DesiredSize;
            }

            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Handle any updating that is necessary if the provider changes.
        /// </summary>
        protected virtual void ProviderChanged()
        {
            // Remove any option we have laying around
            Menu.Items.Clear();

            // A null provider leaves the menu empty but still updates placement.
            if (provider is not null)
            {
                for (var i = 0; i < provider.Count; i++)
                {
                    // Entries that do not implement the named-item interface are skipped and get
                    // no menu entry.
                    if (provider[i] is Syntax.CodeCompletion.ICodeCompletionProviderNamedItem item)
                    {
                        AddMenuItem(Menu.Items, item);
                    }
                }
            }

            // Placement is set again after every rebuild.
            UpdatePlacement();
        }

        /// <summary>
        /// Adds a menuitem to the specified items.
        /// </summary>
        /// <param name="menuItems">The menu items.</param>
        /// <param name="providerItem">The provider item.</param>
        protected virtual void AddMenuItem(wpf.ItemCollection menuItems, Syntax.CodeCompletion.ICodeCompletionProviderNamedItem providerItem)
        {
            // A null or empty description produces a separator. The separator has no Tag and no
            // click handler, and any child items of that entry are dropped.
            if (string.IsNullOrEmpty(providerItem.Description))
            {
                menuItems.Add(new wpf.Separator());
            }
            else
            {
                var menuItem = new wpf.MenuItem();
                menuItem.Header = providerItem.Description;
                // The Tag carries the provider entry back to DoItemClick, which reads it as the
                // selection.
                menuItem.Tag = providerItem;
                // Every entry with a description gets the handler, including entries that have
                // their own child items.
                menuItem.Click += new RoutedEventHandler(DoItemClick);
                menuItems.Add(menuItem);

                var childItems = providerItem.ChildItems;

                if (childItems is not null)
                {
                    // The explicit element type in foreach casts each child, so a child that is
                    // not a named item throws InvalidCastException. Recursion goes as deep as the
                    // child nesting.
                    foreach (Syntax.CodeCompletion.ICodeCompletionProviderNamedItem childItem in childItems)
                    {
                        AddMenuItem(menuItem.Items, childItem);
                    }
                }
            }
        }

        /// <summary>
        /// Handle item's clicks.
        /// </summary>
        protected void DoItemClick(object sender, EventArgs e)
        {
            // A click on a nested entry bubbles up to its parent entries; only the clicked entry is handled.
            if (e is RoutedEventArgs routedArgs && routedArgs.OriginalSource != sender)
            {
                return;
            }
            // If the sender is not a MenuItem or its Tag is not a provider item, this becomes null
            // and the owner is still closed.
            currentItem = (sender as wpf.MenuItem)?.Tag as Syntax.CodeCompletion.ICodeCompletionProviderItem;
            // The selection is recorded first, so GetSelectedItem already returns it while Close
            // runs.
            owner.Close(true);
        }

        private static void CompletionButtonBackgroundPropertyPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
        }

        private static void ContextMenuHighlightBackgoundPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
        }

        private static void ContextMenuHighlightBorderPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
        }

        private static void CompletionButtonArrowPropertyPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
        }

        private static void ContextMenuBorderColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void ContextMenuBackColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
