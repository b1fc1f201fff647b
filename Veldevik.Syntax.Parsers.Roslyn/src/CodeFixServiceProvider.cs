/*
 * Finds Roslyn code fix providers by scanning the Features assemblies for types exported with
 * ExportCodeFixProviderAttribute, instantiates them per language, and asks them for fixes to one
 * diagnostic. GetCodeFixes and HasCodeFixes look up a PerLanguageCodeFixProvider for the
 * document's project language in a static, lock-guarded dictionary. The entry is built on first
 * use, which is when the assemblies are scanned. The per-language object then runs each matching
 * provider with a CodeFixContext whose callback filters actions through CanBeApplied. Providers
 * that throw while being created or while registering fixes are skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides Roslyn-based code fixes support.
    /// </summary>
    public class CodeFixServiceProvider : ICodeFixServiceProvider
    {
        /// <summary>
        /// One entry per language name such as "C#", shared by all instances; entries are added on
        /// first request and never removed.
        /// </summary>
        static IDictionary<string, PerLanguageCodeFixProvider> providers =
            new Dictionary<string, PerLanguageCodeFixProvider>();

        /// <summary>
        /// Holds the instantiated providers for one language, filled by LoadProviders from the
        /// constructor and then enumerated by the fix queries.
        /// </summary>
        internal class PerLanguageCodeFixProvider
        {
            private IList<CodeFixProvider> providers = new List<CodeFixProvider>();

            public PerLanguageCodeFixProvider(string language)
            {
                LoadProviders(language);
            }

            public void LoadProviders(string language)
            {
                // Language-neutral providers load first, so they are asked before
                // language-specific ones; a language other than the two named below gets only the
                // shared ones.
                LoadSharedProviders(language);
                switch (language)
                {
                    case "C#":
                        LoadCSProviders(language);
                        break;
                    case "Visual Basic":
                        LoadVBProviders(language);
                        break;
                }
            }

            public async Task<IEnumerable<CodeFixCollection>> GetFixesAsync(
                Document document,
                TextSpan textSpan,
                Diagnostic diagnostic,
                bool allDocuments,
                CancellationToken cancellationToken)
            {
                // Every context built below carries this single diagnostic.
                var diagnostics = ImmutableArray.Create(diagnostic);
                var result = new List<CodeFixCollection>();

                foreach (var provider in providers)
                {
                    // Providers whose FixableDiagnosticIds lack this diagnostic's Id are not run;
                    // for example, a provider listing only CS0168 is skipped for CS0219.
                    if (!CanProvideCodeFix(provider, diagnostic))
                        continue;

                    var fixes = new List<CodeFix>();

                    var context = new CodeFixContext(
                        document,
                        textSpan,
                        diagnostics,
                        (action, applicableDiagnostics) =>
                        {
                            // A provider may register from several threads, so additions to this
                            // per-provider list are serialized. Actions with no applicable
                            // diagnostics, or rejected by CanBeApplied, are dropped.
                            lock (fixes)
                            {
                                if (!applicableDiagnostics.IsEmpty
                                    && action.CanBeApplied(document, allDocuments))
                                {
                                    fixes.Add(new CodeFix(document.Project, action, applicableDiagnostics));
                                }
                            }
                        },
                        cancellationToken);

                    // A provider returning a null task is treated as finished. Any exception it
                    // throws, cancellation included, is swallowed, so that provider adds nothing
                    // and the loop moves on.
                    try
                    {
                        // This await may throw an exception
                        // The method may end with the fixes list being empty
                        await
                            (provider.RegisterCodeFixesAsync(context) ?? Task.CompletedTask)
                            .ConfigureAwait(false);

                        // Each provider with at least one accepted action becomes its own
                        // collection, in load order.
                        if (fixes.Any())
                            result.Add(new CodeFixCollection(provider, textSpan, fixes));
                    }
                    catch
                    {
                    }

                    // The catch above also absorbs cancellation thrown by a provider, so this
                    // check is what stops the loop once the token is cancelled.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                return result;
            }

            public async Task<bool> HasFixesAsync(
                Document document,
                TextSpan textSpan,
                Diagnostic diagnostic,
                bool allDocuments,
                CancellationToken cancellationToken)
            {
                var diagnostics = ImmutableArray.Create(diagnostic);
                // Uses the same filtering as GetFixesAsync but only records whether anything was
                // accepted. It returns true at the first provider that registers an acceptable
                // action, so later providers are not run.
                var hasCodeFix = false;

                foreach (var provider in providers)
                {
                    if (!CanProvideCodeFix(provider, diagnostic))
                        continue;

                    var context = new CodeFixContext(
                        document,
                        textSpan,
                        diagnostics,
                        (action, applicableDiagnostics) =>
                        {
                            if (!applicableDiagnostics.IsEmpty
                                && action.CanBeApplied(document, allDocuments))
                            {
                                hasCodeFix = true;
                            }
                        },
                        cancellationToken);

                    try
                    {
                        // This await may throw an exception
                        // The method may end with the hasCodeFix being false
                        await
                            (provider.RegisterCodeFixesAsync(context) ?? Task.CompletedTask)
                            .ConfigureAwait(false);
                        if (hasCodeFix)
                            return true;
                    }
                    catch
                    {
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }

                return false;
            }

            private void LoadSharedProviders(string language)
            {
                // If this assembly cannot be found or loaded, no shared providers are added, and
                // LoadProviders still goes on to the language-specific step.
                var assembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.Features");
                if (assembly == null)
                    return;

                foreach (var type in assembly.GetTypes())
                {
                    TryLoadProviderFromType(type, language);
                }
            }

            private void LoadCSProviders(string language)
            {
                var assembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.CSharp.Features");
                if (assembly == null)
                    return;

                foreach (var type in assembly.GetTypes())
                {
                    TryLoadProviderFromType(type, language);
                }
            }

            private void LoadVBProviders(string language)
            {
                var assembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.VisualBasic.Features");
                if (assembly == null)
                    return;

                foreach (var type in assembly.GetTypes())
                {
                    TryLoadProviderFromType(type, language);
                }
            }

            private void TryLoadProviderFromType(System.Type type, string language)
            {
                // The attribute is matched by full type name from its metadata, so it is never
                // instantiated; only the first matching attribute on a type is checked.
                var attribute = type.GetCustomAttributesData()
                    .Where(x => x.AttributeType.FullName == "Microsoft.CodeAnalysis.CodeFixes.ExportCodeFixProviderAttribute")
                    .FirstOrDefault();

                if (attribute != null && attribute.IsSupportedLanguage(language))
                    LoadProvider(type);
            }

            private void LoadProvider(System.Type type)
            {
                try
                {
                    // Needs a public parameterless constructor; a type that cannot be created, or
                    // is not a CodeFixProvider, is skipped without error.
                    var provider = Activator.CreateInstance(type) as CodeFixProvider;
                    if (provider != null)
                        providers.Add(provider);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Indicates if the code fix provider can provide fixes for the
            /// specific diagnostic.
            /// </summary>
            private bool CanProvideCodeFix(CodeFixProvider provider, Diagnostic diagnostic)
            {
                // Diagnostic Ids are compared exactly, including case.
                return provider.FixableDiagnosticIds.Any(x => x == diagnostic.Id);
            }
        }

        public async Task<IEnumerable<CodeFixCollection>> GetCodeFixes(
            Document document,
            TextSpan textSpan,
            Diagnostic diagnostic,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            // Provider set for the project's language, e.g. "C#"; the first request for a language
            // pays for the assembly scan.
            var provider = LoadProvider(document.Project.Language);
            if (provider == null)
                return default;
            return await provider.GetFixesAsync(
                document,
                textSpan,
                diagnostic,
                allDocuments,
                cancellationToken);
        }

        public async Task<bool> HasCodeFixes(
            Document document,
            TextSpan textSpan,
            Diagnostic diagnostic,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            var provider = LoadProvider(document.Project.Language);
            if (provider == null)
                return false;
            return await provider.HasFixesAsync(
                document,
                textSpan,
                diagnostic,
                allDocuments,
                cancellationToken);
        }

        private static PerLanguageCodeFixProvider LoadProvider(string language)
        {
            PerLanguageCodeFixProvider provider;
            // Construction runs inside the lock, so concurrent first requests for one language
            // build a single provider set. Requests for any other language wait meanwhile.
            lock (providers)
            {
                if (!providers.TryGetValue(language, out provider))
                {
                    provider = new PerLanguageCodeFixProvider(language);
                    providers[language] = provider;
                }
            }

            return provider;
        }

        private static Assembly FindOrLoadAssembly(string name)
        {
            // An assembly already loaded in the domain is reused by simple name. Assembly.Load is
            // tried only when none is found, and a load failure leaves the result null.
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(x => x.GetName().Name == name);
            try
            {
                if (assembly == null)
                    assembly = Assembly.Load(name);
            }
            catch
            {
            }

            return assembly;
        }
    }
}
