/*
 * Reaches Roslyn classification through reflection. It builds a ClassificationOptions object from
 * the Classifier assembly, finds a non-public static GetClassifiedSpans overload on Classifier
 * that accepts that object, and invokes it. GetClassifiedSpansAsync chains the steps: it creates
 * options with regex colorizing off, obtains the document's semantic model, and passes the
 * solution services, project, model and span to the reflected call. The resolved MethodInfo is
 * kept in one static field shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.Text;

/// <summary>
/// Provides helpers to <see cref="Microsoft.CodeAnalysis.Classification.ClassificationOptions"/>.
/// </summary>
public static class ClassificationOptionsHelper
{
    /// <summary>
    /// Cached reflected overload, filled on the first CallGetClassifiedSpansWithOptions call from
    /// the argument types of that call and reused afterwards; while no match is found it stays
    /// null, so the lookup is retried on each later call.
    /// </summary>
    private static MethodInfo methodGetClassifiedSpansWithOptions;

    /// <summary>
    /// Returns the required semantic model of this <paramref name="document"/>. If the
    /// <paramref name="document"/> does not support syntax trees or has no semantic model,
    /// then an <see cref="InvalidOperationException"/> is thrown.
    /// </summary>
    public static async ValueTask<SemanticModel> GetRequiredSemanticModelAsync(
        this Document document,
        CancellationToken cancellationToken)
    {
        // When a computed model is already available it is returned synchronously, with no await.
        if (document.TryGetSemanticModel(out var model))
            return model;

        model = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);
        // A null model from the async call means the document cannot supply one, and this is
        // reported as an exception instead of being returned.
        if (model == null)
        {
            throw new InvalidOperationException(
                $"SyntaxTree is required to accomplish the task but is not supported by document {document.Name}");
        }

        return model;
    }

    /// <summary>
    /// Calls a <see cref="Classifier"/>.GetClassifiedSpans with
    /// <paramref name="classificationOptions"/> argument.
    /// </summary>
    public static IEnumerable<ClassifiedSpan> CallGetClassifiedSpansWithOptions(
        object solutionServices,
        Project project,
        SemanticModel semanticModel,
        TextSpan textSpan,
        object classificationOptions,
        CancellationToken cancellationToken = default)
    {
        if (methodGetClassifiedSpansWithOptions is null)
        {
            var type = typeof(Classifier);
            // The overload is matched by exact parameter types, and two of them are the runtime
            // types of solutionServices and classificationOptions because their static type is
            // object. This order must match the argument array built below.
            var types = new Type[]
            {
                solutionServices.GetType(), typeof(Project), typeof(SemanticModel),
                typeof(TextSpan), classificationOptions.GetType(), typeof(CancellationToken)
            };
            methodGetClassifiedSpansWithOptions = type.GetMethod("GetClassifiedSpans",
                BindingFlags.Static | BindingFlags.NonPublic, null, types, null);
        }

        // Reached when Classifier has no non-public static overload with exactly this signature.
        if (methodGetClassifiedSpansWithOptions == null)
            throw new InvalidOperationException("GetClassifiedSpans method not found");

        var parameters = new object[]
        {
            solutionServices, project, semanticModel, textSpan, classificationOptions, cancellationToken
        };

        // The method is static, so the target is null; an exception thrown inside it surfaces
        // wrapped in a TargetInvocationException.
        return (IEnumerable<ClassifiedSpan>)methodGetClassifiedSpansWithOptions
            .Invoke(null, parameters);
    }

    /// <summary>
    /// Calls a <see cref="Classifier"/>.GetClassifiedSpans with ClassificationOptions
    /// with ColorizeRegexPatterns set to false.
    /// </summary>
    public static async Task<IEnumerable<ClassifiedSpan>> GetClassifiedSpansAsync(
        Document document,
        TextSpan span,
        CancellationToken cancellationToken = default)
    {
        // Regex pattern colorizing is turned off for the spans returned by this helper.
        var options = CreateClassificationOptions(false);
        SemanticModel semanticModel =
            await document.GetRequiredSemanticModelAsync(cancellationToken).ConfigureAwait(false);
        // The runtime type of Solution.Services is the first parameter type used to select the
        // overload.
        return CallGetClassifiedSpansWithOptions(
            document.Project.Solution.Services,
            document.Project,
            semanticModel,
            span,
            options,
            cancellationToken);
    }

    /// <summary>
    /// Creates <see cref="Microsoft.CodeAnalysis.Classification.ClassificationOptions"/>
    /// with ColorizeRegexPatterns set to <paramref name="colorizeRegexPatterns"/>.
    /// </summary>
    public static object CreateClassificationOptions(bool colorizeRegexPatterns)
    {
        // The options type is found by full name in the assembly that holds Classifier, then
        // created with its parameterless constructor.
        var type = typeof(Classifier).Assembly.GetType(
            "Microsoft.CodeAnalysis.Classification.ClassificationOptions");
        if (type == null)
            throw new InvalidOperationException("Type not found");

        var result = Activator.CreateInstance(type);
        var propInfo = type.GetProperty("ColorizeRegexPatterns");
        // A writable property is set directly. Otherwise the value is written into the
        // auto-property's backing field, and if neither exists the object is returned with its
        // default setting.
        if (propInfo != null && propInfo.CanWrite)
        {
            propInfo.SetValue(result, colorizeRegexPatterns);
            return result;
        }
        var fieldInfo = type.GetField("<ColorizeRegexPatterns>k__BackingField",
            BindingFlags.NonPublic | BindingFlags.Instance);
        if (fieldInfo != null)
            fieldInfo.SetValue(result, colorizeRegexPatterns);
        return result;
    }

    /// <summary>
    /// Gets ColorizeRegexPatterns property value from
    /// <paramref name="classificationOptions"/> object.
    /// </summary>
    public static bool GetColorizeRegexPatterns(object classificationOptions)
    {
        var type = classificationOptions.GetType();
        // Mirrors CreateClassificationOptions by reading the property first and then the backing
        // field; when both are missing this throws instead of returning a default.
        var propInfo = type.GetProperty("ColorizeRegexPatterns");
        if (propInfo != null)
            return (bool)propInfo.GetValue(classificationOptions);

        var fieldInfo = type.GetField("<ColorizeRegexPatterns>k__BackingField",
            BindingFlags.NonPublic | BindingFlags.Instance);
        if (fieldInfo != null)
            return (bool)fieldInfo.GetValue(classificationOptions);

        throw new InvalidOperationException("Property not found");
    }
}
