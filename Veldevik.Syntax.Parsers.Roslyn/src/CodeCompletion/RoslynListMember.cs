/*
 * Wraps one Roslyn completion result or signature-help result as a list member that the shared
 * completion list can show. A member built from a CompletionItem sets its preselection, category,
 * image index and insertion text when it is constructed. These come from the item's match
 * priority, tags and properties, and a category dictionary that callers may share lets members
 * with the same image index reuse one category object. Its description is fetched lazily from the
 * Roslyn completion service, through the solution and document id, on the first read of
 * Description. The current parameter's description is appended on every read. A member built from
 * a SignatureHelpItem supplies the bracket, separator and closing text that GetParamText wraps
 * around the parameter list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;

using static Veldevik.Common.ValueExtensions;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents the implementation of <see cref="IListMember"/> that works with Roslyn compiler.
    /// </summary>
    public class RoslynListMember : ListMember
    {
        /// <summary>
        /// Defines well-known Roslyn tags.
        /// Tags are described here: https://devblogs.microsoft.com/dotnet/supernova-icons-update/.
        /// </summary>
        public static class WellKnownTags
        {
            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Public = nameof(Public);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Protected = nameof(Protected);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Private = nameof(Private);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Internal = nameof(Internal);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string File = nameof(File);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Project = nameof(Project);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Folder = nameof(Folder);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Assembly = nameof(Assembly);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Class = nameof(Class);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Constant = nameof(Constant);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Delegate = nameof(Delegate);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Enum = nameof(Enum);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string EnumMember = nameof(EnumMember);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Event = nameof(Event);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string ExtensionMethod = nameof(ExtensionMethod);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Field = nameof(Field);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Interface = nameof(Interface);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Intrinsic = nameof(Intrinsic);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Keyword = nameof(Keyword);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Label = nameof(Label);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Local = nameof(Local);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Namespace = nameof(Namespace);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Method = nameof(Method);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Module = nameof(Module);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Operator = nameof(Operator);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Parameter = nameof(Parameter);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Property = nameof(Property);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string RangeVariable = nameof(RangeVariable);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Reference = nameof(Reference);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Structure = nameof(Structure);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string TypeParameter = nameof(TypeParameter);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Snippet = nameof(Snippet);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Error = nameof(Error);

            /// <summary>
            /// Well-known tag.
            /// </summary>
            public const string Warning = nameof(Warning);
        }

        /// <summary>
        /// Fallback category for a member when an unrecognized tag is seen before any category is
        /// set. This one instance is shared by every member.
        /// </summary>
        private static CodeCompletionCategory uncategorized = new CodeCompletionCategory(
            "Uncategorized",
            "Uncategorized");

        /// <summary>
        /// Set once the description lookup has run, so the lookup happens at most once per member,
        /// even when it finds nothing.
        /// </summary>
        private bool descriptionInitialized;

        /// <summary>
        /// Set only by the constructor taking a CompletionItem. When it is null, IsSimpleContent
        /// returns true and no description lookup is done.
        /// </summary>
        private CompletionItem? item;
        /// <summary>
        /// Set only by the constructor taking a SignatureHelpItem. GetPrefix, GetSuffix and
        /// GetSeparator read its display parts and fall back to "(", ")" and ", " when it is null.
        /// </summary>
        private SignatureHelpItem? parameterItem;

        /// <summary>
        /// Together with solution, locates the Roslyn document that the completion service needs in
        /// order to produce the item's description.
        /// </summary>
        private DocumentId? documentId;
        private IRoslynSolution? solution;

        /// <summary>
        /// Optional cache keyed by image index that GetMemberCategoryInfo fills, so members built
        /// with the same dictionary share category objects. When it is null, a new category object
        /// is created on every lookup.
        /// </summary>
        private Dictionary<MemberImageIndex, CodeCompletionCategory>? categories;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynListMember"/> class.
        /// </summary>
        /// <param name="owner">An <see cref="IListMembers"/> that contains this member.</param>
        public RoslynListMember(IListMembers owner)
        {
            // Members built this way carry no Roslyn data, so they rely entirely on values set
            // through the base class and get the default brackets and separator.
            Owner = owner;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynListMember"/> class.
        /// </summary>
        /// <param name="owner">An <see cref="IListMembers"/> that contains this member.</param>
        /// <param name="solution">Solution <see cref="IRoslynSolution"/>.</param>
        /// <param name="documentId"><see cref="CompletionItem"/> document id.</param>
        /// <param name="item"><see cref="CompletionItem"/> instance.</param>
        /// <param name="categories">Categories dictionary.</param>
        public RoslynListMember(
            IListMembers owner,
            IRoslynSolution solution,
            DocumentId documentId,
            CompletionItem item,
            Dictionary<MemberImageIndex, CodeCompletionCategory>? categories = null)
        {
            Owner = owner;
            this.solution = solution;
            this.documentId = documentId;
            this.item = item;
            // Roslyn's preselect priority marks the item that the list should highlight first; any
            // other priority leaves the member unselected.
            Selected = item.Rules.MatchPriority == MatchPriority.Preselect;
            // The categories field must be assigned before RetrieveImageAndCategory runs, because
            // GetCategory reads it to reuse or record categories; swapping these lines would make
            // every member create its own categories.
            this.categories = categories;
            RetrieveImageAndCategory(item.Tags);
            // Leaves InsertText as the base class holds it unless the item carries an
            // InsertionText property.
            RetrieveInsertText(item.Properties);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynListMember"/> class.
        /// </summary>
        /// <param name="owner">An <see cref="IListMembers"/> that contains this member.</param>
        /// <param name="parameterItem"><see cref="SignatureHelpItem"/> instance.</param>
        public RoslynListMember(
            IListMembers owner,
            SignatureHelpItem parameterItem)
        {
            Owner = owner;
            // Only the parameter item is kept, so this member has no completion item or document
            // and never looks up a description.
            this.parameterItem = parameterItem;
        }

        /// <summary>
        /// Gets or sets value indicating whether this instance is preselected in the list.
        /// </summary>
        public bool Selected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets <see cref="CompletionItem"/> instance.
        /// </summary>
        public CompletionItem? Item => item;

        /// <summary>
        /// Gets <see cref="CompletionItem"/> document id.
        /// </summary>
        public DocumentId? DocumentId => documentId;

        /// <inheritdoc/>
        public override string? Description
        {
            get
            {
                // The lookup waits until the description is first needed. The flag is set
                // afterwards whether or not RetrieveDescription found a document, so a failed
                // lookup is not retried.
                if (!descriptionInitialized)
                {
                    RetrieveDescription();
                    descriptionInitialized = true;
                }

                // base.Description holds what RetrieveDescription assigned, because this override
                // defines only a getter and assignments go to the base property.
                string s = base.Description;
                // The current parameter's description is appended only when CurrentParamIndex lies
                // within Parameters and that parameter has a non-empty description. The text is
                // rebuilt on every read, so moving the parameter index changes the result without
                // a new lookup.
                if (Parameters != null && CurrentParamIndex >= 0 && CurrentParamIndex < Parameters.Count &&
                    !string.IsNullOrEmpty(Parameters[CurrentParamIndex].Description))
                {
                    if (Owner != null && Owner.UseHtmlFormatting)
                    {
                        // For example, take a base description D and a current parameter x
                        // described as count. The result is D, a line-break tag, then x: in bold
                        // and " count", all inside italic tags. The break is dropped when D is
                        // empty.
                        s += $"{(string.IsNullOrEmpty(s) ? string.Empty : SyntaxConsts.DefaultBrTag)}" +
                             $"{SyntaxConsts.DefaultItalicTag}{SyntaxConsts.DefaultBoldTag}" +
                             $"{Parameters[CurrentParamIndex].Name}:{SyntaxConsts.DefaultBoldEndTag}" +
                             $" {Parameters[CurrentParamIndex].Description}{SyntaxConsts.DefaultItalicEndTag}";
                    }
                    else
                    {
                        // Plain text joins the parts with a CRLF line break and writes the name
                        // and description as x:count, with no space after the colon.
                        s += $"{(string.IsNullOrEmpty(s) ? string.Empty : "\r\n")}" +
                             $"{Parameters[CurrentParamIndex].Name}:{Parameters[CurrentParamIndex].Description}";
                    }
                }

                return s;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the item insertion text is determined by its label
        /// and its property is set accordingly.
        /// </summary>
        public bool IsSimpleContent
        {
            get
            {
                // Members without a completion item, such as signature-help members, count as
                // simple content.
                if (item == null)
                {
                    return true;
                }

                // Get the provider name for the current item.
                if (item.Properties.TryGetValue("Provider", out string? provider))
                {
                    return IsSimpleContentProvider(provider);
                }

                // get the internal provider name for compatibility reasons with old versions of Roslyn
                var property = typeof(CompletionItem).GetProperty(
                    "ProviderName",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                // If neither a Provider property nor a ProviderName property exists, the item is
                // treated as simple content.
                if (property != null)
                {
                    // A null or non-string property value becomes null through the as cast, and
                    // IsSimpleContentProvider treats null as not simple.
                    return IsSimpleContentProvider(property.GetValue(item) as string);
                }

                return true;
            }
        }

        /// <inheritdoc/>
        public Color[]? LexerColors { get; set; }

        /// <inheritdoc/>
        public override string GetParamText(bool useFormatting)
        {
            string result = string.Empty;
            // When Parameters is set, the text is built here even if the list is empty; in that
            // case an empty string is returned without prefix or suffix. Only a null list falls
            // back to the base implementation.
            if (Parameters != null)
            {
                string sep = GetSeparator(useFormatting);
                for (int i = 0; i < Parameters.Count; i++)
                {
                    string t = Parameters[i].Text;
                    // Only the parameter at CurrentParamIndex is wrapped in bold tags, and only
                    // when formatting. The parameter text itself is not passed through ToHtml
                    // here, while the prefix, suffix and separator are.
                    if (useFormatting && i == CurrentParamIndex)
                    {
                        t = SyntaxConsts.DefaultBoldTag + t + SyntaxConsts.DefaultBoldEndTag;
                    }

                    // The separator goes only between items, so none leads or trails. For
                    // parameters int a and string b with no parameter item and no formatting, the
                    // wrapped result is (int a, string b).
                    result = result != string.Empty ?
                        result + sep + t : t;
                }

                if (result != string.Empty)
                {
                    return GetPrefix(useFormatting) + result + GetSuffix(useFormatting);
                }

                return result;
            }

            return base.GetParamText(useFormatting);
        }

        /// <summary>
        /// Gets prefix of parameter string.
        /// </summary>
        /// <param name="useFormatting">Whether to use formatting.</param>
        /// <returns></returns>
        protected string GetPrefix(bool useFormatting)
        {
            // Get the opening token of method prefix.
            IList? parts = parameterItem?.PrefixDisplayParts;

            // Only the last prefix part is examined. An empty or missing list yields an empty
            // string and therefore the default parenthesis.
            string? displayText =
                parts != null && parts.Count > 0 ?
                parts[parts.Count - 1].ToString() : string.Empty;

            string result;
            // Only a square bracket, angle bracket or parenthesis is kept as the opener. Any other
            // last part, for example a name, is replaced by "(".
            if (displayText == "[" || displayText == "<" || displayText == "(")
            {
                result = displayText;
            }
            else
            {
                result = "(";
            }

            if (!useFormatting)
                return result;
            // With formatting the opener passes through ToHtml, the same as the suffix and
            // separator, so all three are converted the same way before being joined with the
            // bold-tagged parameter.
            return result.ToHtml();
        }

        /// <summary>
        /// Gets suffix of parameter string.
        /// </summary>
        /// <param name="useFormatting">Whether to use formatting.</param>
        /// <returns></returns>
        protected string GetSuffix(bool useFormatting)
        {
            // Get the closing token of method suffix.
            IList? parts = parameterItem?.SuffixDisplayParts;

            string result = string.Empty;
            if (parts != null)
            {
                // All suffix parts are concatenated in order. If they produce nothing, or there is
                // no parameter item, a closing parenthesis is used instead.
                foreach (var part in parts)
                {
                    result = string.IsNullOrEmpty(result) ? part.ToString() :
                        result + part.ToString();
                }
            }

            if (string.IsNullOrEmpty(result))
            {
                result = ")";
            }

            if (!useFormatting)
                return result;
            return result.ToHtml();
        }

        /// <summary>
        /// Gets separator of method argument.
        /// </summary>
        /// <param name="useFormatting">Whether to use formatting.</param>
        /// <returns></returns>
        protected string GetSeparator(bool useFormatting)
        {
            // Get the method arguments seperator.
            IList? parts = parameterItem?.SeparatorDisplayParts;

            string result = string.Empty;
            if (parts != null)
            {
                // All separator parts are concatenated. An empty result falls back to a comma and
                // a space, which GetParamText places between parameters.
                foreach (var part in parts)
                {
                    result = string.IsNullOrEmpty(result) ? part.ToString() :
                        result + part.ToString();
                }
            }

            if (string.IsNullOrEmpty(result))
            {
                result = ", ";
            }

            if (!useFormatting)
                return result;
            return result.ToHtml();
        }

        /// <summary>
        /// Gets the member image index based on <paramref name="index"/> and <paramref name="accessibility"/> values.
        /// </summary>
        /// <param name="index">Member index.</param>
        /// <param name="accessibility">Code element accessibility.</param>
        /// <returns></returns>
        protected int GetImageIndex(
            int index,
            Accessibility accessibility)
        {
            // Adds an offset for the access level to the base index. With a base of 20, public
            // gives 20, any internal form (including both protected-internal combinations) gives
            // 21, private gives 22 and protected gives 23.
            switch (accessibility)
            {
                case Accessibility.Public:
                    return index;
                case Accessibility.ProtectedAndInternal:
                case Accessibility.Internal:
                case Accessibility.ProtectedOrInternal:
                    return index + 1;
                case Accessibility.Private:
                    return index + 2;
                case Accessibility.Protected:
                    return index + 3;
            }

            // Accessibilities without a case, including NotApplicable, return 0 rather than the
            // base index.
            return 0;
        }

        private static bool IsSimpleContentProvider(string? provider)
        {
            // Matches by case-sensitive substring, so any provider name containing Symbol,
            // ObjectCreation or Keyword counts. A null name gives false because the
            // null-conditional result is not equal to true.
            return provider?.Contains("Symbol") == true ||
                provider?.Contains("ObjectCreation") == true ||
                provider?.Contains("Keyword") == true;
        }

        private static Accessibility GetAccessibility(IList<string> tags)
        {
            // Tags are checked in a fixed order and the first match wins, so a list holding both
            // Protected and Internal yields Protected. Enum members count as public even without a
            // Public tag.
            if (tags.Contains(WellKnownTags.Public) ||
                tags.Contains(WellKnownTags.EnumMember))
                return Accessibility.Public;

            if (tags.Contains(WellKnownTags.Protected))
                return Accessibility.Protected;

            if (tags.Contains(WellKnownTags.Internal))
                return Accessibility.Internal;

            if (tags.Contains(WellKnownTags.Private))
                return Accessibility.Private;

            // With no access tag, GetImageIndex returns 0 for categories that require
            // accessibility.
            return Accessibility.NotApplicable;
        }

        private void RetrieveInsertText(IDictionary<string, string> properties)
        {
            // Without an InsertionText property, the existing InsertText is left unchanged.
            if (properties.TryGetValue("InsertionText", out string? insertionText))
            {
                InsertText = insertionText;
            }
        }

        private MemberCategoryInfo? GetMemberCategoryInfo(string tag)
        {
            // Returns the category cached for this image index when there is one. Otherwise it
            // creates a category named after the enum value, with the image index as its integer
            // argument, and caches it if a dictionary was supplied.
            CodeCompletionCategory GetCategory(MemberImageIndex memberImageIndex, string categoryName, string categoryDisplayName)
            {
                if (categories != null && categories.TryGetValue(memberImageIndex, out CodeCompletionCategory? category))
                {
                    return category;
                }

                category = new CodeCompletionCategory(
                    memberImageIndex.ToString(),
                    categoryName,
                    categoryDisplayName,
                    (int)memberImageIndex);

                if (categories != null)
                {
                    // Several tags map to MemberImageIndex.Field, so whichever creates the Field
                    // category first supplies it for all of them. They all pass the same names, so
                    // the result does not depend on which came first.
                    categories.Add(memberImageIndex, category);
                }

                return category;
            }

            // Marks the category so that RetrieveImageAndCategory offsets the image by the
            // accessibility found in the tags.
            MemberCategoryInfo RequireAccessibilityMemberCategoryInfo(
                MemberImageIndex memberImageIndex,
                string categoryName,
                string categoryDisplayName)
            {
                return new MemberCategoryInfo(
                    memberImageIndex,
                    GetCategory(memberImageIndex, categoryName, categoryDisplayName),
                    requireAccessibility: true);
            }

            // Marks the category so that RetrieveImageAndCategory uses the image index as it
            // stands, with no accessibility offset.
            MemberCategoryInfo NoRequireAccessibilityMemberCategoryInfo(
                MemberImageIndex memberImageIndex,
                string categoryName,
                string categoyDisplayName)
            {
                return new MemberCategoryInfo(
                    memberImageIndex,
                    GetCategory(memberImageIndex, categoryName, categoyDisplayName),
                    requireAccessibility: false);
            }

            // Tags not listed here, such as the accessibility tags, Intrinsic, File, Project,
            // Folder, Error and Warning, return null, and the caller then keeps any category
            // already set.
            switch (tag)
            {
                case WellKnownTags.Assembly:
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Assembly, "Assemblies", StringConsts.CategoryAssemblies);
                case WellKnownTags.Class:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Class, "Classes", StringConsts.CategoryClasses);
                case WellKnownTags.Constant:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Constant, "Constants", StringConsts.CategoryConstants);
                case WellKnownTags.Delegate:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Delegate, "Delegates", StringConsts.CategoryDelegates);
                case WellKnownTags.Enum:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Enum, "Enums", StringConsts.CategoryEnums);
                case WellKnownTags.EnumMember:
                    // Enum members use the field image and category; GetAccessibility treats them
                    // as public, so their image gets no offset.
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Field, "Fields", StringConsts.CategoryFields);
                case WellKnownTags.Event:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Event, "Events", StringConsts.CategoryEvents);
                case WellKnownTags.ExtensionMethod:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.MethodExtension, "Extension Methods", StringConsts.CategoryExtensionMethods);
                case WellKnownTags.Field:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Field, "Fields", StringConsts.CategoryFields);
                case WellKnownTags.Interface:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Interface, "Interfaces", StringConsts.CategoryInterfaces);
                case WellKnownTags.Keyword:
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Keyword, "Keywords", StringConsts.CategoryKeywords);
                case WellKnownTags.Namespace:
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Namespace, "Namespaces", StringConsts.CategoryNamespaces);
                case WellKnownTags.Method:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Method, "Methods", StringConsts.CategoryMethods);
                case WellKnownTags.Module:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Module, "Modules", StringConsts.CategoryModules);
                case WellKnownTags.Operator:
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Operator, "Operators", StringConsts.CategoryOperators);
                case WellKnownTags.Parameter:
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Parameter, "Parameters", StringConsts.CategoryParameters);
                case WellKnownTags.Local:
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Local, "Locals", StringConsts.CategoryLocals);
                case WellKnownTags.Label:
                case WellKnownTags.RangeVariable:
                case WellKnownTags.TypeParameter:
                    // Labels, range variables and type parameters also show as fields, but without
                    // an accessibility offset.
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Field, "Fields", StringConsts.CategoryFields);
                case WellKnownTags.Property:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Property, "Properties", StringConsts.CategoryProperties);
                case WellKnownTags.Structure:
                    return RequireAccessibilityMemberCategoryInfo(MemberImageIndex.Struct, "Structs", StringConsts.CategoryStructs);
                case WellKnownTags.Snippet:
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Snippet, "Snippets", StringConsts.CategorySnippets);
                case WellKnownTags.Reference:
                    return NoRequireAccessibilityMemberCategoryInfo(MemberImageIndex.Reference, "References", StringConsts.CategoryReferences);
            }

            return null;
        }

        private void RetrieveImageAndCategory(IList<string> tags)
        {
            // Every tag is visited and the last recognized one decides the category and image. For
            // tags Public, Method: Public is unrecognized, so Category becomes the shared
            // uncategorized value. Method then sets the Methods category and, with Public found by
            // GetAccessibility, the method image index plus 0.
            foreach (var tag in tags)
            {
                var categoryInfo = GetMemberCategoryInfo(tag);
                if (categoryInfo != null)
                {
                    Category = categoryInfo.Category;
                    if (categoryInfo.AccessModifierRequired)
                    {
                        // Accessibility is read from the whole tag list, not from the current tag,
                        // so the position of the access tag does not change the offset.
                        ImageIndex = GetImageIndex((int)categoryInfo.ImageIndex, GetAccessibility(tags));
                    }
                    else
                    {
                        ImageIndex = (int)categoryInfo.ImageIndex;
                    }
                }
                else if (Category == null)
                {
                    // An unrecognized tag never replaces a category already set; it only fills in
                    // the fallback when none is set yet.
                    Category = uncategorized;
                }
            }
        }

        private void RetrieveDescription()
        {
            // Members without a document id or completion item have no description to fetch, and
            // Description then returns whatever the base class holds.
            if (documentId == null || item == null)
            {
                return;
            }

            // A missing solution, or a document no longer in it, also ends the lookup without
            // setting a description.
            Document? document = solution?.Solution?.GetDocument(documentId);
            if (document == null)
            {
                return;
            }

            CompletionService? service = CompletionService.GetService(document);

            // Blocks on the asynchronous description call until it finishes, passing no
            // cancellation token.
            CompletionDescription description =
                CompletionService.GetService(document).GetDescriptionAsync(
                    document,
                    item,
                    default(CancellationToken)).Result;

            // The tagged parts are rendered as HTML when the owner uses HTML formatting, coloured
            // with LexerColors, and stored through the base Description setter that the getter
            // reads back.
            this.Description = description.TaggedParts.ToDisplayString(
                Owner != null && Owner.UseHtmlFormatting,
                LexerColors);
        }

        /// <summary>
        /// Pairs the image index and category chosen for a tag with whether that image needs an
        /// accessibility offset.
        /// </summary>
        private class MemberCategoryInfo
        {
            public MemberCategoryInfo(
                MemberImageIndex imageIndex,
                CodeCompletionCategory category,
                bool requireAccessibility)
            {
                ImageIndex = imageIndex;
                Category = category;
                AccessModifierRequired = requireAccessibility;
            }

            public MemberImageIndex ImageIndex
            {
                get;
            }

            public CodeCompletionCategory Category
            {
                get;
            }

            public bool AccessModifierRequired
            {
                get;
            }
        }
    }
}
