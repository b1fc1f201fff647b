/*
 * Produces signature help by reaching into Roslyn's feature assemblies through reflection. For
 * each language an aggregate finds Roslyn's signature-help item types and the types marked with
 * ExportSignatureHelpProviderAttribute for that language. On a request it asks every provider for
 * items at the position and keeps the result whose applicable span covers the position and starts
 * latest. It then copies that result's properties into this library's own item types. Aggregates
 * are created on first use, one per language name, and kept in a static dictionary under a lock,
 * so assembly scanning happens once per language. When helper types or assemblies are missing, the
 * aggregate has no providers and GetItems returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides signatures (one or more) in syntax format to appear at
    /// <c>triggerPosition</c> relative to <c>root</c> when a snippet
    /// of text preceding this position is inserted in an editor.
    /// </summary>
    public class SignatureHelpProvider : ISignatureHelpProvider
    {
        /// <summary>
        /// A data holder filled only by CreateHelpItems(object) from the reflected Roslyn result.
        /// Its setters are internal.
        /// </summary>
        internal class SignatureHelpItems : ISignatureHelpItems
        {
            public IList<SignatureHelpItem> Items { get; internal set; }

            public TextSpan ApplicableSpan { get; internal set; }

            public int ArgumentIndex { get; internal set; }

            public int ArgumentCount { get; internal set; }

            public string ArgumentName { get; internal set; }

            public int? SelectedItemIndex { get; internal set; }
        }

        /// <summary>
        /// Holds the reflected Roslyn types and the provider list for one language, both filled
        /// once in the constructor.
        /// </summary>
        internal class AggregateSignatureHelpProvider
        {
            /// <summary>
            /// Wraps one discovered provider type together with its GetItemsAsync method and a
            /// display-options object passed on each call.
            /// </summary>
            internal class SignatureProvider
            {
                private object provider;

                public string Name { get; set; }

                public string Language { get; set; }

                public Type ProviderType { get; set; }

                public MethodInfo GetItemsMethod { get; set; }

                public object MemberDisplayOptions { get; set; }

                /// <summary>
                /// The instance is created on first access. If SafeCreateInstance yields null, the
                /// field stays null and creation is attempted again on the next access.
                /// </summary>
                public object Provider
                {
                    get
                    {
                        if (provider == null)
                            provider = AssemblyUtilities.SafeCreateInstance(ProviderType);
                        return provider;
                    }
                }

                public object GetItems(Document document, int position, object trigger, Type signatureItemsType, CancellationToken cancellationToken)
                {
                    if (Provider == null)
                        return null;
                    // The argument order must match the reflected GetItemsAsync signature:
                    // document, position, trigger, options, then cancellation token.
                    object[] pars = new object[] { document, position, trigger, MemberDisplayOptions, cancellationToken };
                    // The method returns a task. Reading Result through Task<T>, built from the
                    // reflected items type, blocks until the provider finishes.
                    Task task = GetItemsMethod.Invoke(Provider, pars) as Task;
                    return typeof(Task<>).MakeGenericType(signatureItemsType).GetProperty("Result").GetValue(task);
                }
            }

            /// <summary>
            /// These types are found by LoadHelperClasses. The aggregate needs all of them before
            /// it can create triggers or read results.
            /// </summary>
            private Type triggerInfoType;
            private Type signatureItemsType;
            private Type signatureItemType;
            private Type signatureParameterType;
            private Type memberDisplayOptionsType;

            /// <summary>
            /// Stays empty when helper types are missing, when no providers are found, or when the
            /// language is neither C# nor Visual Basic.
            /// </summary>
            private IList<SignatureProvider> providers = new List<SignatureProvider>();

            public AggregateSignatureHelpProvider(string language)
            {
                LoadProviders(language);
            }

            public ISignatureHelpItems GetItems(
              Document document,
              int position,
              SignatureHelpTriggerInfo triggerInfo,
              CancellationToken cancellationToken = default(CancellationToken))
            {
                // With no providers there is nothing to ask, so the method returns null at once.
                if (providers.Count == 0)
                    return null;
                object bestItems = null;
                foreach (SignatureProvider provider in providers)
                {
                    // Cancellation is checked outside the try, so it ends the whole loop instead
                    // of being swallowed.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Any exception from one provider, including a failing trigger construction,
                    // is caught so the remaining providers still run.
                    try
                    {
                        object items = provider.GetItems(document, position, CreateTrigger(triggerInfo), signatureItemsType, cancellationToken);
                        if (items != null)
                        {
                            TextSpan applicableSpan = GetApplicableSpan(items);
                            // The innermost call wins. For example, if spans starting at 5 and at
                            // 20 both cover position 25, the one starting at 20 is kept. On equal
                            // starts the first result found stays.
                            if (applicableSpan.IntersectsWith(position) && IsBetter(bestItems, applicableSpan))
                                bestItems = items;
                        }
                    }
                    catch
                    {
                    }
                }
                if (bestItems == null)
                    return null;
                // Passing an object selects the CreateHelpItems overload that returns a single
                // SignatureHelpItems, not the list overload.
                return CreateHelpItems(bestItems);
            }

            private bool IsBetter(object bestItems, TextSpan? currentTextSpan)
            {
                // A first result is always accepted. After that, only a strictly later start
                // replaces the current best.
                return bestItems == null || currentTextSpan?.Start > GetApplicableSpan(bestItems).Start;
            }

            /// <summary>
            /// Looks first among the assemblies already loaded, by simple name, and then tries
            /// Assembly.Load. A failed load yields null.
            /// </summary>
            private Assembly FindOrLoadAssembly(string name)
            {
                Assembly result = AppDomain
                    .CurrentDomain
                    .GetAssemblies()
                    .FirstOrDefault(x => x.GetName().Name == name);
                try
                {
                    if (result == null)
                        result = Assembly.Load(name);
                }
                catch
                {
                }
                return result;
            }

            private bool LoadHelperClasses()
            {
                // Types are matched by simple name only, and the first match is used.
                Assembly featuresAssembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.Features");
                if (featuresAssembly == null)
                    return false;
                var feautresTypes = featuresAssembly.GetTypes();
                triggerInfoType = feautresTypes
                    .FirstOrDefault(x => x.Name == "SignatureHelpTriggerInfo");
                signatureItemsType = feautresTypes
                    .FirstOrDefault(x => x.Name == "SignatureHelpItems");
                signatureItemType = feautresTypes
                    .FirstOrDefault(x => x.Name == "SignatureHelpItem");
                signatureParameterType = feautresTypes
                    .FirstOrDefault(x => x.Name == "SignatureHelpParameter");
                // All four types are required. Without any one of them no providers are loaded.
                if ((triggerInfoType == null) || (signatureItemsType == null) ||
                    (signatureItemType == null) || (signatureParameterType == null))
                    return false;

                var workspaceAssembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.Workspaces");
                if (workspaceAssembly == null)
                    return false;
                var workspaceTypes = workspaceAssembly.GetTypes();

                memberDisplayOptionsType = workspaceTypes
                    .FirstOrDefault(x => x.Name == "MemberDisplayOptions");
                if (memberDisplayOptionsType == null)
                    return false;
                return true;
            }

            private void LoadProviders(string language)
            {
                // If the helper classes fail to load, the provider list stays empty.
                if (!LoadHelperClasses())
                    return;
                // Any other language name leaves the aggregate with no providers.
                switch (language)
                {
                    case LanguageNames.CSharp:
                        LoadCSProviders(language);
                        break;
                    case LanguageNames.VisualBasic:
                        LoadVBProviders(language);
                        break;
                }
            }

            private void LoadProvider(Type type, string language)
            {
                // Types without a GetItemsAsync method are skipped.
                MethodInfo methodInfo = type.GetMethod("GetItemsAsync");
                if (methodInfo == null)
                    return;
                // Each provider gets its own default display-options instance.
                object memberDisplayOption = AssemblyUtilities.SafeCreateInstance(memberDisplayOptionsType);
                providers.Add(new SignatureProvider()
                {
                    Name = type.Name,
                    Language = language,
                    ProviderType = type,
                    GetItemsMethod = methodInfo,
                    MemberDisplayOptions = memberDisplayOption
                });
            }

            private void LoadCSProviders(string language)
            {
                Assembly featuresAssembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.CSharp.Features");
                if (featuresAssembly == null)
                    return;
                // Every type in the assembly is checked for the export attribute.
                foreach (Type type in featuresAssembly.GetTypes())
                {
                    TryLoadProviderFromType(type, language);
                }
            }

            private void LoadVBProviders(string language)
            {
                Assembly featuresAssembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.VisualBasic.Features");
                if (featuresAssembly == null)
                    return;
                foreach (Type type in featuresAssembly.GetTypes())
                {
                    TryLoadProviderFromType(type, language);
                }
            }

            private void TryLoadProviderFromType(Type type, string language)
            {
                // The attribute is matched by its full name string, so no compile-time reference
                // to the features assembly is needed.
                CustomAttributeData attribute = type.GetCustomAttributesData()
                    .Where(x => x.AttributeType.FullName ==
                    "Microsoft.CodeAnalysis.SignatureHelp.ExportSignatureHelpProviderAttribute")?
                    .FirstOrDefault();
                // Only types whose export attribute accepts this language are registered.
                if (attribute?.IsSupportedLanguage(language) == true)
                    LoadProvider(type, language);
            }

            private object CreateTrigger(SignatureHelpTriggerInfo triggerInfo)
            {
                BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic;
                object[] parameters = new object[] { triggerInfo.TriggerReason, triggerInfo.TriggerCharacter };
                // The trigger type is built through its only non-public instance constructor,
                // taking the reason and the character. Single throws unless exactly one such
                // constructor exists.
                return triggerInfoType.GetConstructors(bindingFlags).Single().Invoke(parameters);
            }

            private IList<SignatureHelpItem.SignatureHelpParameter> CreateHelpParameters(IEnumerable parameters)
            {
                List<SignatureHelpItem.SignatureHelpParameter> result = new List<SignatureHelpItem.SignatureHelpParameter>();
                foreach (object parameter in parameters)
                {
                    result.Add(CreateHelpParameter(parameter));
                }
                return result;
            }

            /// <summary>
            /// Copies seven properties by name from a reflected parameter. The casts rely on the
            /// Roslyn property types.
            /// </summary>
            private SignatureHelpItem.SignatureHelpParameter CreateHelpParameter(object parameter)
            {
                var result = new SignatureHelpItem.SignatureHelpParameter();
                PropertyInfo prop = signatureParameterType.GetProperty("Name");
                result.Name = (string)prop.GetValue(parameter);
                prop = signatureParameterType.GetProperty("IsOptional");
                result.IsOptional = (bool)prop.GetValue(parameter);
                prop = signatureParameterType.GetProperty("PrefixDisplayParts");
                result.PrefixDisplayParts = (IList)prop.GetValue(parameter);
                prop = signatureParameterType.GetProperty("SuffixDisplayParts");
                result.SuffixDisplayParts = (IList)prop.GetValue(parameter);
                prop = signatureParameterType.GetProperty("DisplayParts");
                result.DisplayParts = (IList)prop.GetValue(parameter);
                prop = signatureParameterType.GetProperty("SelectedDisplayParts");
                result.SelectedDisplayParts = (IList)prop.GetValue(parameter);
                prop = signatureParameterType.GetProperty("DocumentationFactory");
                result.DocumentationFactory = (Func<CancellationToken, IEnumerable>)prop.GetValue(parameter);
                return result;
            }

            /// <summary>
            /// Copies the item's display parts and documentation factory, then converts its nested
            /// parameters.
            /// </summary>
            private SignatureHelpItem CreateHelpItem(object item)
            {
                var result = new SignatureHelpItem();
                PropertyInfo prop = signatureItemType.GetProperty("IsVariadic");
                result.IsVariadic = (bool)prop.GetValue(item);
                prop = signatureItemType.GetProperty("PrefixDisplayParts");
                result.PrefixDisplayParts = (IList)prop.GetValue(item);
                prop = signatureItemType.GetProperty("SuffixDisplayParts");
                result.SuffixDisplayParts = (IList)prop.GetValue(item);
                prop = signatureItemType.GetProperty("SeparatorDisplayParts");
                result.SeparatorDisplayParts = (IList)prop.GetValue(item);
                prop = signatureItemType.GetProperty("DescriptionParts");
                result.DescriptionParts = (IList)prop.GetValue(item);
                prop = signatureItemType.GetProperty("DocumentationFactory");
                result.DocumentationFactory = (Func<CancellationToken, IEnumerable>)prop.GetValue(item);
                prop = signatureItemType.GetProperty("Parameters");
                // The nested parameter list goes through CreateHelpParameters, one entry per
                // reflected parameter.
                result.Parameters = CreateHelpParameters((IEnumerable)prop.GetValue(item));
                return result;
            }

            private IList<SignatureHelpItem> CreateHelpItems(IEnumerable items)
            {
                List<SignatureHelpItem> result = new List<SignatureHelpItem>();
                foreach (object item in items)
                {
                    result.Add(CreateHelpItem(item));
                }
                return result;
            }

            /// <summary>
            /// Used while ranking results to read a span without converting the whole result.
            /// </summary>
            private TextSpan GetApplicableSpan(object items)
            {
                var prop = signatureItemsType.GetProperty("ApplicableSpan");
                return (TextSpan)prop.GetValue(items);
            }

            private SignatureHelpItems CreateHelpItems(object items)
            {
                var result = new SignatureHelpItems();
                PropertyInfo prop = signatureItemsType.GetProperty("ApplicableSpan");
                result.ApplicableSpan = (TextSpan)prop.GetValue(items);
                prop = signatureItemsType.GetProperty("SemanticParameterIndex");
                // Roslyn's SemanticParameterIndex becomes ArgumentIndex, and
                // SyntacticArgumentCount becomes ArgumentCount.
                result.ArgumentIndex = (int)prop.GetValue(items);
                prop = signatureItemsType.GetProperty("SyntacticArgumentCount");
                result.ArgumentCount = (int)prop.GetValue(items);
                prop = signatureItemsType.GetProperty("ArgumentName");
                result.ArgumentName = (string)prop.GetValue(items);
                prop = signatureItemsType.GetProperty("SelectedItemIndex");
                result.SelectedItemIndex = (int?)prop.GetValue(items);
                prop = signatureItemsType.GetProperty("Items");
                // The cast to IEnumerable selects the list overload, which converts each reflected
                // item.
                result.Items = CreateHelpItems((IEnumerable)prop.GetValue(items));
                return result;
            }
        }

        /// <summary>
        /// A static cache keyed by language name and shared by every instance.
        /// </summary>
        private static IDictionary<string, AggregateSignatureHelpProvider> providers =
            new Dictionary<string, AggregateSignatureHelpProvider>();

        /// <summary>
        /// Gets the signature help items for the specified position in the document.
        /// </summary>
        /// <param name="document">The document to analyze.</param>
        /// <param name="position">The position in the document.</param>
        /// <param name="triggerInfo">Information about what triggered the signature help.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The signature help items, or null if none are available.</returns>
        public ISignatureHelpItems GetItems(
          Document document,
          int position,
          SignatureHelpTriggerInfo triggerInfo,
          CancellationToken cancellationToken = default(CancellationToken))
        {
            // The aggregate is chosen by the language of the document's project.
            AggregateSignatureHelpProvider provider = LoadProvider(document.Project.Language);
            if (provider == null)
                return null;
            return provider.GetItems(document, position, triggerInfo, cancellationToken);
        }

        private static AggregateSignatureHelpProvider LoadProvider(string language)
        {
            // The lock ensures concurrent first requests create only one aggregate per language.
            // Because the aggregate is built inside the lock, assembly scanning blocks other
            // callers until it finishes.
            lock (providers)
            {
                if (providers.TryGetValue(language, out AggregateSignatureHelpProvider provider) == false)
                {
                    provider = new AggregateSignatureHelpProvider(language);
                    providers[language] = provider;
                }
                return provider;
            }
        }
    }
}
