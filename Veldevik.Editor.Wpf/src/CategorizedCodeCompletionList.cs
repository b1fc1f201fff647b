/*
 * Adds category filtering to the completion list. A non-empty set of categories restricts the
 * items, and an empty or null input removes the filter. Any change to the set resets the list's
 * content. When its template is applied, the list finds the filter UI part and raises
 * CategoryFilterUiChanged so the owning box can wire it. The popup's width grows to fit that UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Veldevik.Editor;
using Veldevik.Syntax.CodeCompletion;
using CCBox = Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.Wpf
{
    public class CategorizedCodeCompletionList : CodeCompletionList
    {
        /// <summary>
        /// Null means no category filter; the setter never stores an empty set.
        /// </summary>
        private HashSet<CodeCompletionCategory>? categoriesIncludedInFilter;

        static CategorizedCodeCompletionList()
        {
            // Points WPF at the style keyed to this type, whose template is expected to hold
            // PART_CategoryFilterUI.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CategorizedCodeCompletionList),
                new FrameworkPropertyMetadata(typeof(CategorizedCodeCompletionList)));
        }

        public CategorizedCodeCompletionList(TextEditor editor)
            : base(editor)
        {
        }

        public event EventHandler? CategoryFilterUiChanged;

        public IReadOnlyList<CodeCompletionCategory> CategoriesIncludedInFilter
        {
            get
            {
                if (categoriesIncludedInFilter is null)
                {
                    return Array.Empty<CodeCompletionCategory>();
                }

                // Returns a fresh copy each time, in the set's enumeration order, so callers
                // cannot alter the filter through it.
                return categoriesIncludedInFilter.ToArray();
            }

            set
            {
                if (value != null && value.Count > 0)
                {
                    categoriesIncludedInFilter = new(value);
                }
                else
                {
                    categoriesIncludedInFilter = null;
                }

                // Fires even when the new set equals the old one, which leads to a content reset.
                OnCategoriesIncludedInFilterChanged();
            }
        }

        public CodeCompletionBoxCategoryFilterUI? CategoryFilterUI { get; private set; }

        public ICategorizedCodeCompletionProvider? CategorizedProvider
        {
            get
            {
                return Provider as ICategorizedCodeCompletionProvider;
            }
        }

        protected override bool AnyFiltersApplied => (categoriesIncludedInFilter?.Any() ?? false) || base.AnyFiltersApplied;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Null if the template lacks the part; the event is raised either way so listeners
            // re-check.
            CategoryFilterUI = GetTemplateChild("PART_CategoryFilterUI") as CodeCompletionBoxCategoryFilterUI;

            CategoryFilterUiChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override double GetFinalWidth(double maxItemWidth)
        {
            double filterUiMaxWidth = 0;

            if (CategoryFilterUI != null)
            {
                CategoryFilterUI.InvalidateMeasure();
                // Measuring against an effectively unbounded size yields the UI's natural width.
                // For example, items needing 180 and a bar needing 220 give a width of 220.
                CategoryFilterUI.Measure(new Size(int.MaxValue, int.MaxValue));
                filterUiMaxWidth = CategoryFilterUI.DesiredSize.Width;
            }

            return Math.Max(base.GetFinalWidth(maxItemWidth), filterUiMaxWidth);
        }

        protected virtual void OnCategoriesIncludedInFilterChanged()
        {
            ResetContent();
        }

        protected override bool IsFiltered(int itemIndex, out ItemFilterTextMatch filterTextMatch)
        {
            if(!base.IsFiltered(itemIndex, out filterTextMatch))
            {
                return false;
            }

            var categorized = CategorizedProvider;

            // With only base filters active this passes the item; category membership is checked
            // only when the provider is categorized and a category set exists. For example, with
            // the set {Methods}, an item whose category is Fields fails.
            if (!AnyFiltersApplied)
            {
                return true;
            }

            if (categorized != null)
            {
                return categoriesIncludedInFilter?.Contains(categorized.GetCategory(itemIndex)) ?? true;
            }

            return true;
        }
    }
}
