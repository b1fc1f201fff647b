/*
 * Shows the completion categories as a row of selectable image items and reports selection
 * changes. SetAvailableCategories rebuilds Items as FilterItem controls, each carrying its
 * category, an image and its display name as tooltip. The template must contain a ListBox named
 * PART_ListBox, whose SelectionChanged is re-raised as SelectedCategoryFiltersChanged.
 * SelectedCategoryFilters reads and writes selection through each item's IsSelected. Images come
 * from the category itself, then from an indexed image list, and otherwise from a shared
 * placeholder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Editor.Wpf;
using Veldevik.Syntax.CodeCompletion;
using WForms = System.Windows.Forms;

namespace Veldevik.Editor.Wpf
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    [DesignerCategory("Code")]
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    public class CodeCompletionBoxCategoryFilterUI : Control
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items),
            typeof(FilterItem[]),
            typeof(CodeCompletionBoxCategoryFilterUI));

        /// <summary>
        /// Static, so one placeholder image is shared by every instance; the first instance to need
        /// it creates it.
        /// </summary>
        private static ImageSource? defaultImage;
        private readonly CodeCompletionImageCache imageCache = new();

        public CodeCompletionBoxCategoryFilterUI()
        {
            // Lets template bindings, such as one to Items, resolve against the control itself.
            DataContext = this;
        }

        public event EventHandler? SelectedCategoryFiltersChanged;

        public WForms.ImageList? CategoryImages { get; set; }

        public AlphaImageList? CategoryAlphaImages { get; set; }

        public FilterItem[] Items
        {
            get
            {
                return (FilterItem[])GetValue(ItemsProperty);
            }

            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        public IReadOnlyList<CodeCompletionCategory> SelectedCategoryFilters
        {
            get
            {
                // Both accessors enumerate Items, so they expect SetAvailableCategories to have
                // run.
                return Items.Where(x => x.IsSelected).Select(x => x.Category).ToArray();
            }

            set
            {
                // A null value deselects every item, and categories not present in Items are
                // ignored.
                var temp = value is null ? Enumerable.Empty<CodeCompletionCategory>() : value;
                var set = new HashSet<CodeCompletionCategory>(temp);

                foreach (var item in Items)
                {
                    item.IsSelected = set.Contains(item.Category);
                }
            }
        }

        public void SetAvailableCategories(IEnumerable<CodeCompletionCategory> categories)
        {
            // Creates new items, all unselected, so any previous selection is lost; callers
            // reapply it through SelectedCategoryFilters.
            Items = categories.Select(CreateItem).ToArray();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_ListBox") is not ListBox listBox)
            {
                throw new System.Exception("PART_ListBox is required.");
            }

            listBox.SelectionChanged += (o, e) =>
            {
                OnSelectedCategoryFiltersChanged();
            };
        }

        protected virtual void OnSelectedCategoryFiltersChanged()
        {
            SelectedCategoryFiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual ImageSource CreateDefaultImage()
        {
            // A 16x16 bitmap with an orange ellipse deflated by a 4-pixel padding, converted for
            // WPF use.
            var bmp = new Bitmap(16, 16);

            using (var graphics = Graphics.FromImage(bmp))
            using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.Orange))
            {
                graphics.FillEllipse(brush, new Rectangle(new System.Drawing.Point(), bmp.Size).DeflatedWithPadding(new WForms.Padding(4)));
            }

            return ImageUtility.SystemDrawingBitmapToWpf(bmp);
        }

        private ImageSource GetDefaultImage()
        {
            if (defaultImage is null)
            {
                defaultImage = CreateDefaultImage();
            }

            return defaultImage;
        }

        private FilterItem CreateItem(CodeCompletionCategory category)
        {
            return new FilterItem(category, GetItemImage(category), category.DisplayName);
        }

        private ImageSource GetItemImage(CodeCompletionCategory category)
        {
            // Lookup order: the category's own image, then ImageIndex in the alpha list, then
            // ImageIndex in the plain list, and otherwise the placeholder. For example, index 3
            // with both lists set uses the alpha list's entry 3.
            if (category.Image is System.Drawing.Image bitmap)
            {
                return imageCache.GetImage(bitmap);
            }
            else
            if (category.ImageIndex != null)
            {
                if (CategoryAlphaImages is not null)
                {
                    return imageCache.GetImage(CategoryAlphaImages, category.ImageIndex.Value);
                }

                if (CategoryImages is not null)
                {
                    return imageCache.GetImage(CategoryImages, category.ImageIndex.Value);
                }
            }

            return GetDefaultImage();
        }

        /// <summary>
        /// The image is the visible content and the display name appears only as the tooltip.
        /// </summary>
        public class FilterItem : ListBoxItem
        {
            public FilterItem(CodeCompletionCategory category, ImageSource image, string toolTip)
            {
                Category = category;
                Content = image;
                ToolTip = toolTip;
            }

            public CodeCompletionCategory Category { get; }
        }
    }
}
