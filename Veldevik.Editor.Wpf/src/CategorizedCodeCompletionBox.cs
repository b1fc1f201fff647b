/*
 * Hosts a code-completion list with a category filter bar and keeps the two in step. The box
 * builds a CategorizedCodeCompletionList and subscribes to its template event. Each time the
 * list's template supplies a filter UI, the box wires that UI's selection changes back into
 * CategoriesIncludedInFilter and refreshes which categories and images the UI offers. Setting
 * CategoriesIncludedInFilter updates the list's filter first, then the UI's selection, then the
 * change hook. Each show clears any filter and, if DefaultCategoriesIncludedInFilterPredicate is
 * set, applies the provider categories it accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Veldevik.Syntax.CodeCompletion;
using CCBox = Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.Wpf
{
    public class CategorizedCodeCompletionBox : CodeCompletionBox, ICategorizedCodeCompletionBox
    {
        /// <summary>
        /// Starts true, so the filter bar is allowed by default; it still shows only when the
        /// provider offers more than one category.
        /// </summary>
        private bool categoryFilterUiVisible = true;

        public CategorizedCodeCompletionBox(Control owner)
            : base(owner)
        {
            // If the list's template has not been applied yet, CategoryFilterUI is null and this
            // call does nothing; the handler added in CreateCodeCompletionList repeats it once the
            // UI exists.
            UpdateCategoryFilterUI(CategorizedProvider);
        }

        public bool CategoryFilterUiVisible
        {
            get
            {
                return categoryFilterUiVisible;
            }

            set
            {
                if (categoryFilterUiVisible != value)
                {
                    categoryFilterUiVisible = value;
                    // Runs only on a real change, and re-evaluates the bar's visibility and
                    // contents against the current provider.
                    OnCategoryFilterUiVisibleChanged();
                }
            }
        }

        /// <summary>
        /// Read in DoShow to choose the categories filtered by default when the box opens; null
        /// leaves it unfiltered.
        /// </summary>
        public Predicate<CodeCompletionCategory> DefaultCategoriesIncludedInFilterPredicate { get; set; }

        public IReadOnlyList<CodeCompletionCategory> CategoriesIncludedInFilter
        {
            get
            {
                return CategorizedList.CategoriesIncludedInFilter;
            }

            set
            {
                // The list's getter never returns null and builds a new array on each call, so
                // this check returns early mainly when both sequences hold the same categories in
                // the same order.
                var existed = CategorizedList.CategoriesIncludedInFilter;

                if (ReferenceEquals(existed, value) ||
                    ((value != null) && (existed != null) && existed.SequenceEqual(value)))
                {
                    return;
                }

                // The list is updated before the UI, so a selection event raised while syncing the
                // UI finds the list already holding the new set.
                CategorizedList.CategoriesIncludedInFilter = value;

                if (CategoryFilterUI != null)
                {
                    CategoryFilterUI.SelectedCategoryFilters = value;
                }

                OnCategoriesIncludedInFilterChanged();
            }
        }

        public ICategorizedCodeCompletionProvider CategorizedProvider
        {
            get
            {
                // Null when the provider does not implement the categorized interface, which hides
                // the filter bar.
                return Provider as ICategorizedCodeCompletionProvider;
            }
        }

        public CategorizedCodeCompletionList CategorizedList
        {
            get
            {
                return List as CategorizedCodeCompletionList;
            }
        }

        protected virtual CodeCompletionBoxCategoryFilterUI? CategoryFilterUI
        {
            get
            {
                // Dereferences CategorizedList, so List must be a CategorizedCodeCompletionList,
                // the type CreateCodeCompletionList returns.
                return CategorizedList.CategoryFilterUI;
            }
        }

        protected override void DoShow(Point position)
        {
            // Any filter left from the previous session is dropped before showing, so each show
            // starts unfiltered.
            if (CategoriesIncludedInFilter != null && CategoriesIncludedInFilter.Any())
            {
                CategoriesIncludedInFilter = null;
            }

            base.DoShow(position);

            if (DefaultCategoriesIncludedInFilterPredicate is not null)
            {
                // Applies the default only when nothing is filtered after the base show. For
                // example, with provider categories A, B and C and a predicate that accepts only
                // B, the filter becomes [B]. If the predicate accepts none, no filter is set.
                if (CategoriesIncludedInFilter is null || !CategoriesIncludedInFilter.Any())
                {
                    var all = CategorizedProvider?.GetAvailableCategories();
                    var filtered = all?.Where(x => DefaultCategoriesIncludedInFilterPredicate(x));
                    var array = filtered?.ToArray();

                    if (array != null && array.Any())
                    {
                        CategoriesIncludedInFilter = array;
                    }
                }
            }
        }

        protected virtual void OnCategoriesIncludedInFilterChanged()
        {
        }

        protected override void SetProvider(ICodeCompletionProvider? provider)
        {
            UpdateCategoryFilterUI(provider as ICategorizedCodeCompletionProvider);

            base.SetProvider(provider);
        }

        protected virtual void UpdateCategoryFilterUI(ICategorizedCodeCompletionProvider? provider)
        {
            // Visibility follows the parameter, not the stored provider, so in SetProvider it
            // reflects the incoming provider's category count.
            var isVisible = IsUiVisible(provider);

            // When the template has not supplied the UI yet there is nothing to update; the list's
            // CategoryFilterUiChanged handler calls this again later.
            if (CategoryFilterUI != null)
            {
                CategoryFilterUI.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                return;
            }

            // With no provider, the bar is only collapsed and its items are left as they were.
            if (provider == null)
            {
                return;
            }

            var categories = provider?.GetAvailableCategories()?.ToArray();

            // Images are assigned before SetAvailableCategories because the filter UI resolves
            // each item's image while creating it. When hidden, the previous items stay in place.
            if (isVisible)
            {
                CategoryFilterUI.CategoryImages = provider!.Images as System.Windows.Forms.ImageList;
                CategoryFilterUI.CategoryAlphaImages = provider.Images as Veldevik.Common.AlphaImageList;
                CategoryFilterUI.SetAvailableCategories(categories!);
            }
        }

        protected virtual void OnCategoryFilterUiVisibleChanged()
        {
            UpdateCategoryFilterUI(CategorizedProvider);
        }

        protected override CodeCompletionList CreateCodeCompletionList()
        {
            var list = new CategorizedCodeCompletionList(Editor);

            // Raised from the list's OnApplyTemplate, so it runs again each time a template yields
            // a new filter UI. The closure reads CategoryFilterUI at that moment.
            list.CategoryFilterUiChanged += (_, _) =>
            {
                if (CategoryFilterUI != null)
                {
                    CategoryFilterUI.SelectedCategoryFiltersChanged += (_, _) =>
                    {
                        // Pushes the user's selection into the list's filter through the property
                        // setter, whose equality check skips a reset when nothing changed.
                        CategoriesIncludedInFilter = CategoryFilterUI.SelectedCategoryFilters;
                    };
                }

                UpdateCategoryFilterUI(CategorizedProvider);
            };

            return list;
        }

        private bool IsUiVisible(ICategorizedCodeCompletionProvider? provider)
        {
            var categories = provider?.GetAvailableCategories()?.ToArray();

            // Examples: with the flag on, a provider with 2 categories shows the bar, while 1
            // category or a null category list hides it. With the flag off, the bar is always
            // hidden.
            bool isVisibleByProvider = CategoryFilterUiVisible;

            if (isVisibleByProvider)
            {
                if (categories == null)
                {
                    return false;
                }

                return categories.Length > 1;
            }

            return false;
        }

        /// <summary>
        /// These explicit ICodeCompletionWindow members forward to the inherited WPF Control font,
        /// focus and visibility properties.
        /// </summary>
        FontStyle ICodeCompletionWindow.FontStyle
        {
            get
            {
                return FontStyle;
            }

            set
            {
                FontStyle = value;
            }
        }

        FontFamily ICodeCompletionWindow.FontFamily
        {
            get
            {
                return FontFamily;
            }

            set
            {
                FontFamily = value;
            }
        }

        double ICodeCompletionWindow.FontSize
        {
            get
            {
                return FontSize;
            }

            set
            {
                FontSize = value;
            }
        }

        FontStretch ICodeCompletionWindow.FontStretch
        {
            get
            {
                return FontStretch;
            }

            set
            {
                FontStretch = value;
            }
        }

        FontWeight ICodeCompletionWindow.FontWeight
        {
            get
            {
                return FontWeight;
            }

            set
            {
                FontWeight = value;
            }
        }

        bool ICodeCompletionWindow.IsFocused
        {
            get
            {
                return IsFocused;
            }
        }

        bool ICodeCompletionWindow.IsVisible
        {
            get
            {
                return IsVisible;
            }
        }
    }
}
