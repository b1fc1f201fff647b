/*
 * Collects Roslyn code refactorings for a span by running every refactoring provider exported for
 * the document's language from the Features assemblies. A static, lock-guarded dictionary holds
 * one PerLanguageCodeRefactoringProvider per language name, created on first request. Its
 * constructor scans the shared assembly and then the C# or Visual Basic one, instantiating each
 * type exported with ExportCodeRefactoringProviderAttribute. Queries pass a CodeRefactoringContext
 * whose callback keeps only actions that CanBeApplied accepts. No diagnostic filter applies, so
 * every loaded provider is run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Text;
using System.Reflection;
using Microsoft.CodeAnalysis.CodeRefactorings;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides Roslyn-based code refactorings support.
    /// </summary>
    public class CodeRefactoringServiceProvider : ICodeRefactoringServiceProvider
    {
        /// <summary>
        /// Shared across instances and keyed by project language; entries are added on first use
        /// and never removed.
        /// </summary>
        static IDictionary<string, PerLanguageCodeRefactoringProvider> providers =
            new Dictionary<string, PerLanguageCodeRefactoringProvider>();

        internal class PerLanguageCodeRefactoringProvider
        {
            /// <summary>
            /// Filled while the constructor runs and only enumerated afterwards.
            /// </summary>
            private IList<CodeRefactoringProvider> providers =
                new List<CodeRefactoringProvider>();

            public PerLanguageCodeRefactoringProvider(string language)
            {
                LoadProviders(language);
            }

            public void LoadProviders(string language)
            {
                // Shared providers load first and so are asked first; a language other than C# or
                // Visual Basic gets only these.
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

            public async Task<IEnumerable<CodeRefactoring>> GetRefactoringsAsync(
                Document document,
                TextSpan textSpan,
                bool allDocuments,
                CancellationToken cancellationToken)
            {
                var result = new List<CodeRefactoring>();

                // Every provider is asked, in load order. Each one that registers at least one
                // accepted action yields one CodeRefactoring holding that provider's actions.
                foreach (var provider in providers)
                {
                    var actions = new List<CodeAction>();

                    var context = new CodeRefactoringContext(
                        document,
                        textSpan,
                        (action) =>
                        {
                            // Guards the list because a provider may register actions
                            // concurrently.
                            lock (actions)
                            {
                                if (action.CanBeApplied(document, allDocuments))
                                    actions.Add(action);
                            }
                        },
                        cancellationToken);

                    // A null task counts as done. An exception from the provider, cancellation
                    // included, is swallowed, and that provider contributes nothing.
                    try
                    {
                        // This await may throw an exception
                        // The actions list can be empty
                        await
                            (provider.ComputeRefactoringsAsync(context) ?? Task.CompletedTask)
                            .ConfigureAwait(false);

                        if (actions.Any())
                            result.Add(new CodeRefactoring(provider, textSpan, actions));
                    }
                    catch
                    {
                    }

                    // Rethrows cancellation that the catch above would otherwise absorb, ending
                    // the loop.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                return result;
            }

            public async Task<bool> HasCodeRefactors(
                Document document,
                TextSpan textSpan,
                bool allDocuments,
                CancellationToken cancellationToken)
            {
                // Set from the callback; once it is true, the query returns before asking the next
                // provider.
                var hasCodeRefactors = false;

                foreach (var provider in providers)
                {
                    var context = new CodeRefactoringContext(
                        document,
                        textSpan,
                        (action) =>
                        {
                            if (action.CanBeApplied(document, allDocuments))
                                hasCodeRefactors = true;
                        },
                        cancellationToken);

                    try
                    {
                        // The await may throw an exception
                        await
                            (provider.ComputeRefactoringsAsync(context) ?? Task.CompletedTask)
                            .ConfigureAwait(false);
                        if (hasCodeRefactors)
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
                // Without this assembly no shared refactorings load, but LoadProviders still runs
                // the language step.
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
                // Read from attribute metadata by full name, so the attribute is not created;
                // IsSupportedLanguage then checks its constructor arguments.
                var attribute = type.GetCustomAttributesData()
                    .Where(x => x.AttributeType.FullName == "Microsoft.CodeAnalysis.CodeRefactorings.ExportCodeRefactoringProviderAttribute")
                    .FirstOrDefault();

                if (attribute != null && attribute.IsSupportedLanguage(language))
                    LoadProvider(type);
            }

            private void LoadProvider(System.Type type)
            {
                try
                {
                    // Uses the public parameterless constructor; failures, and types that are not
                    // a CodeRefactoringProvider, are dropped silently.
                    var provider = Activator.CreateInstance(type) as CodeRefactoringProvider;
                    if (provider != null)
                        providers.Add(provider);
                }
                catch
                {
                }
            }
        }

        public async Task<IEnumerable<CodeRefactoring>> GetRefactoringsAsync(
            Document document,
            TextSpan textSpan,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            // Looks up, or builds on first request, the provider set for the document's language.
            var provider = LoadProvider(document.Project.Language);
            if (provider == null)
                return default;
            return await provider.GetRefactoringsAsync(
                document,
                textSpan,
                allDocuments,
                cancellationToken);
        }

        public async Task<bool> HasCodeRefactors(
            Document document,
            TextSpan textSpan,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            var provider = LoadProvider(document.Project.Language);
            if (provider == null)
                return false;
            return await provider.HasCodeRefactors(
                document,
                textSpan,
                allDocuments,
                cancellationToken);
        }

        private static PerLanguageCodeRefactoringProvider LoadProvider(string language)
        {
            PerLanguageCodeRefactoringProvider provider;
            // Built under the lock, so a language's assembly scan runs once even with concurrent
            // callers.
            lock (providers)
            {
                if (!providers.TryGetValue(language, out provider))
                {
                    provider = new PerLanguageCodeRefactoringProvider(language);
                    providers[language] = provider;
                }
            }

            return provider;
        }

        private static Assembly FindOrLoadAssembly(string name)
        {
            // Prefers an assembly already in the domain by simple name and falls back to
            // Assembly.Load; the result is null when both fail.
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
