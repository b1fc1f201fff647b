/*
 * Decides what part of a parameter signature's value may be reported through MCP, and in what
 * form: published text, a file name alone, a reason for withholding, a column mapping, a formula,
 * or a list of per-entry results. Describe is the entry point: column mappings always go to
 * DescribeMapping, while every other signature needs the Values release level and then passes
 * through DescribeCore's ordered checks. The single-value, optional-value and list-entry paths
 * share FormatValue, DescribeValueList and FileName, so they format values alike. Exceptions are
 * logged and become a "notReadable" withholding instead of propagating.
 */
using System.Globalization;
using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.ParameterSignatures;
using OAXMcpTools;

namespace Framework.Handlers;

internal static class OaxMcpValuePolicy
{
    /// <summary>
    /// Fixed labels written into the result as value treatments, withholding reasons and the value
    /// source.
    /// </summary>
    const string TreatmentPublish = "publish";
    const string TreatmentFileNameOnly = "fileNameOnly";
    const string ReasonPassword = "password";
    const string ReasonConfidential = "confidential";
    const string ReasonException = "exception";
    const string ReasonFormula = "formula";
    const string ReasonHiddenParameter = "hiddenParameter";
    const string ReasonReference = "reference";
    const string ReasonColumnMapping = "columnMapping";
    const string ReasonMultipleAssignments = "multipleAssignments";
    const string ReasonNotPublishable = "notPublishable";
    const string ReasonNotReadable = "notReadable";
    const string SourceOptionalValue = "optionalValue";

    /// <summary>
    /// Returns null for a null signature, and also for any non-mapping signature when Values is not
    /// released. A column mapping is still described without Values, but with its values stripped.
    /// </summary>
    public static OaxParameterValue? Describe(
        BaseParameterSignature? signature,
        OaxReleaseLevel levels)
    {
        if (signature is null)
            return null;

        // True only when every bit of the Values flag is set in levels.
        bool values = (levels & OaxReleaseLevel.Values) == OaxReleaseLevel.Values;
        try
        {
            if (signature is ColumnMappingParameterSignature columnMapping)
                return DescribeMapping(columnMapping, levels, values);
            if (!values)
                return null;
            return DescribeCore(signature, levels);
        }
        catch (Exception ex)
        {
            // Any failure below ends here. The result is still marked sensitive from the signature
            // alone, so a failing password parameter keeps its flag.
            _Log.Warn(ex, $"MCP could not describe the value of parameter '{signature.Name}'.");
            return Withheld(ReasonNotReadable, IsSensibleSignature(signature));
        }
    }

    /// <summary>
    /// The order of checks is the policy: password and confidential checks come first, so such a
    /// value never reaches FormatValue. Hidden parameters are withheld before unassigned ones fall
    /// back to their optional value.
    /// </summary>
    private static OaxParameterValue DescribeCore(
        BaseParameterSignature signature,
        OaxReleaseLevel levels)
    {
        // The data-object test also sees the optional default of an unassigned parameter, through
        // PublishableDataObjects.
        if (signature is PasswordParameterSignature
            || AnyPublishableDataObject(signature, data => data is PasswordDataObject))
            return Withheld(ReasonPassword, true);

        if (signature.IsSensible)
            return Withheld(ReasonConfidential, true);

        if (AnyPublishableDataObject(signature, data => data is ExceptionDataObject))
            return Withheld(ReasonException, false);

        if (signature.IsHidden)
            return Withheld(ReasonHiddenParameter, false);

        if (!signature.IsAssigned)
            return DescribeOptionalValue(signature);

        // Scripts are checked before the count and reference tests, so a transformation script is
        // described even when it has several assignments.
        if (signature is TransformationScriptParameterSignature)
            return DescribeFormula(signature, levels);
        // Only arrays with two or more assignments become a per-entry list, where references turn
        // into links. A single-entry array falls through to the checks below, so a reference there
        // is withheld as "reference".
        if (signature.IsArray && signature.Assignments.Count > 1)
            return DescribeList(signature);

        if (signature.Assignments.Any(assignment => assignment is ReferenceAssignment))
            return Withheld(ReasonReference, false);
        if (signature.Assignments.Count > 1)
            return Withheld(ReasonMultipleAssignments, false);

        // A null first assignment, or one without a data object, reports no value rather than a
        // withholding reason.
        var dataObject = signature.Assignments[0]?.DataObject;
        if (dataObject is null)
            return NoValue();

        if (dataObject is ColumnMappingDataObject)
            return Withheld(ReasonColumnMapping, false);

        // A table reference's value is withheld rather than published.
        if (signature is TableReferenceParameterSignature
            || dataObject is TableReferenceDataObject)
            return Withheld(ReasonReference, false);

        // The value-list label is computed first so a file name can carry a display label too.
        var (singleDisplay, dynamicList) = DescribeValueList(signature, dataObject);
        // The type must match exactly. A subclass skips the file-name path, and FormatValue also
        // rejects it, so it ends as "notPublishable".
        if (dataObject.GetType() == typeof(FileReferenceDataObject))
            return FileName(dataObject.Value as string, singleDisplay, dynamicList);

        string? valueText = FormatValue(dataObject);
        return valueText is null
            ? Withheld(ReasonNotPublishable, false)
            : Published(valueText, singleDisplay, dynamicList);
    }

    private static OaxParameterValue DescribeOptionalValue(BaseParameterSignature signature)
    {
        // An unassigned required parameter reports no value and no reason.
        if (!signature.IsOptional)
            return NoValue();

        var dataObject = signature.OptionalValue;
        if (dataObject is null)
            return NoValue();

        var (optionalDisplay, optionalDynamic) = DescribeValueList(signature, dataObject);
        // A file-name result can still be a "notReadable" withholding. Its Value is null, so the
        // check below leaves the source unset.
        var described = dataObject.GetType() == typeof(FileReferenceDataObject)
            ? FileName(dataObject.Value as string, optionalDisplay, optionalDynamic)
            : (FormatValue(dataObject) is { } valueText
                ? Published(valueText, optionalDisplay, optionalDynamic)
                : NoValue());

        // Only a published optional value is valueSource="optionalValue".
        return described.Value is null ? described : described with { ValueSource = SourceOptionalValue };
    }

    /// <summary>
    /// Sensitivity is reported only when Values is released; otherwise it is null. A reason is
    /// given only when values were released but blocked, by confidentiality first and then by
    /// hiding.
    /// </summary>
    private static OaxParameterValue DescribeMapping(
        ColumnMappingParameterSignature signature,
        OaxReleaseLevel levels,
        bool values)
    {
        bool sensible = IsSensibleSignature(signature);
        bool publishValues = values && !signature.IsHidden && !sensible;
        var mappingLevels = publishValues
            ? levels
            : levels & ~OaxReleaseLevel.Values;
        // Takes the first value assignment whose data is a column mapping, or null when there is
        // none or Assignments is null.
        var mapping = OaxMcpColumnMappingPolicy.Describe(
            signature,
            signature.Assignments?.OfType<ValueAssignment>()
                .Select(assignment => assignment.DataObject as ColumnMappingDataObject)
                .FirstOrDefault(candidate => candidate is not null),
            mappingLevels);
        string? mappingReason = !values
            ? null
            : sensible
                ? ReasonConfidential
                : signature.IsHidden
                    ? ReasonHiddenParameter
                    : null;

        return new OaxParameterValue(
            null,
            null,
            values ? sensible : null,
            mappingReason,
            null,
            mapping);
    }

    /// <summary>
    /// Uses the first value assignment holding a script. When there is none, or the formula policy
    /// returns null, the result is a "formula" withholding.
    /// </summary>
    private static OaxParameterValue DescribeFormula(
        BaseParameterSignature signature,
        OaxReleaseLevel levels)
    {
        var dataObject = signature.Assignments?.OfType<ValueAssignment>()
            .Select(assignment => assignment.DataObject as TransformationScriptDataObject)
            .FirstOrDefault(candidate => candidate is not null);
        if (dataObject is null)
            return Withheld(ReasonFormula);

        var formula = OaxMcpFormulaPolicy.Describe(dataObject, levels);
        return formula is null
            ? Withheld(ReasonFormula)
            : new OaxParameterValue(null, null, false, null, null, null, null, formula);
    }

    /// <summary>
    /// Entries keep assignment order, and each index is that position. The dynamic flag is true
    /// when any entry's value list is dynamic, and null otherwise.
    /// </summary>
    private static OaxParameterValue DescribeList(
        BaseParameterSignature signature)
    {
        var assignments = signature.Assignments.ToList();
        var entries = new List<OaxParameterEntry>(assignments.Count);
        bool dynamic = false;
        for (int index = 0; index < assignments.Count; index++)
        {
            var entry = DescribeEntry(signature, assignments[index], index, out bool dynamicEntry);
            entries.Add(entry);
            dynamic |= dynamicEntry;
        }

        return new OaxParameterValue(
            null,
            null,
            false,
            null,
            null,
            null,
            dynamic ? true : null,
            null,
            null,
            entries);
    }

    /// <summary>
    /// Each entry is handled on its own, so one unreadable entry does not withhold the whole list.
    /// </summary>
    private static OaxParameterEntry DescribeEntry(
        BaseParameterSignature signature,
        BaseAssignment assignment,
        int index,
        out bool dynamicList)
    {
        dynamicList = false;
        try
        {
            if (assignment is ReferenceAssignment referenceAssignment)
            {
                var reference = referenceAssignment.Reference;
                if (reference is null || reference.IsNullReference)
                    return OaxParameterEntry.Withheld(index, ReasonNotReadable);

                // The item ID goes into the parameter slot or the property slot by reference kind.
                // Any other reference links only to its node.
                return reference switch
                {
                    ParameterReference parameter =>
                        OaxParameterEntry.Link(index, reference.NodeID, null, parameter.ItemID),
                    PropertyReference property =>
                        OaxParameterEntry.Link(index, reference.NodeID, property.ItemID, null),
                    _ =>
                        OaxParameterEntry.Link(index, reference.NodeID, null, null)
                };
            }

            // A null assignment is also reported as "notReadable" through the conditional access.
            var dataObject = assignment?.DataObject;
            if (dataObject is null)
                return OaxParameterEntry.Withheld(index, ReasonNotReadable);
            if (dataObject is ColumnMappingDataObject)
                return OaxParameterEntry.Withheld(index, ReasonColumnMapping);
            // As in the single path, a table reference's value is withheld.
            if (signature is TableReferenceParameterSignature
                || dataObject is TableReferenceDataObject)
                return OaxParameterEntry.Withheld(index, ReasonReference);

            var (entryDisplay, entryDynamic) = DescribeValueList(signature, dataObject);
            dynamicList = entryDynamic;
            if (dataObject.GetType() == typeof(FileReferenceDataObject))
            {
                var fileName = FileName(dataObject.Value as string, entryDisplay, entryDynamic);
                // A blank path gives no value and no reason, so the entry falls back to
                // "notReadable".
                return fileName.Value is not null
                    ? OaxParameterEntry.Typed(index, fileName.Value, entryDisplay, TreatmentFileNameOnly)
                    : OaxParameterEntry.Withheld(index, fileName.WithheldReason ?? ReasonNotReadable);
            }

            string? scalar = FormatValue(dataObject);
            return scalar is null
                ? OaxParameterEntry.Withheld(index, ReasonNotPublishable)
                : OaxParameterEntry.Typed(index, scalar, entryDisplay, TreatmentPublish);
        }
        catch (Exception ex)
        {
            _Log.Warn(ex, $"MCP could not describe entry {index} of parameter '{signature.Name}'.");
            return OaxParameterEntry.Withheld(index, ReasonNotReadable);
        }
    }

    /// <summary>
    /// Matching is by exact type, and an unlisted type returns null, so its value is never
    /// published. Numbers use the invariant culture, so 1.5 gives "1.5" whatever the machine's
    /// culture. Dates and times get fixed year-month-day and hour:minute:second patterns.
    /// </summary>
    static string? FormatValue(BaseDataObject dataObject)
    {
        var raw = dataObject.Value;
        if (raw is null)
            return null;

        var type = dataObject.GetType();
        // If the raw value is not a string, the cast yields null and the value counts as not
        // publishable.
        if (type == typeof(TextDataObject) || type == typeof(FreezableTextDataObject))
            return raw as string;
        if (type == typeof(BoolDataObject))
            return raw is true ? "true" : "false";
        if (type == typeof(NumberDataObject))
            return Convert.ToString(raw, CultureInfo.InvariantCulture);
        if (type == typeof(DateDataObject) && raw is DateTime date)
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        if (type == typeof(TimeDataObject) && raw is DateTime time)
            return time.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        return null;
    }

    // Labels use GetLocalizedValueListItemDisplayName, with DisplayValue as fallback
    // only when it returns null.
    private static (string? DisplayValue, bool DynamicList) DescribeValueList(
        BaseParameterSignature signature,
        BaseDataObject dataObject)
    {
        // A non-value-list signature has no label and no dynamic flag.
        if (signature is not ValueListParameterSignature valueList)
            return (null, false);

        // Dynamic means a value-list function name is set. It is reported even when no item
        // matches.
        bool dynamic = !string.IsNullOrWhiteSpace(valueList.ValueListFunctionName);
        var values = valueList.ValueList;
        if (values is null || values.Count == 0)
            return (null, dynamic);

        object? raw = dataObject.Value;
        if (raw is null)
            return (null, dynamic);

        // Values are compared as invariant strings, ordinally. For example, a stored number 2
        // matches an item whose value is 2 or "2", but not "2.0".
        string rawText = Convert.ToString(raw, CultureInfo.InvariantCulture)!;
        foreach (var item in values)
        {
            if (item is not null &&
                string.Equals(Convert.ToString(item.Value, CultureInfo.InvariantCulture),
                    rawText, StringComparison.Ordinal))
                return (valueList.GetLocalizedValueListItemDisplayName(item, null)
                    ?? item.DisplayValue, dynamic);
        }

        return (null, dynamic);
    }

    static bool IsSensibleSignature(BaseParameterSignature signature)
        => signature is PasswordParameterSignature || signature.IsSensible;

    static bool AnyPublishableDataObject(
        BaseParameterSignature signature,
        Func<BaseDataObject, bool> predicate)
        => PublishableDataObjects(signature).Any(predicate);

    /// <summary>
    /// Yields each non-null data object of the assignments. The optional default is added only
    /// under the same conditions that let DescribeOptionalValue publish it, so the password and
    /// exception checks cover it as well.
    /// </summary>
    static IEnumerable<BaseDataObject> PublishableDataObjects(
        BaseParameterSignature signature)
    {
        var assignments = signature.Assignments;
        if (assignments is not null)
        {
            foreach (var assignment in assignments)
            {
                if (assignment?.DataObject is not null)
                    yield return assignment.DataObject;
            }
        }

        if (!signature.IsAssigned && signature.IsOptional && signature.OptionalValue is not null)
            yield return signature.OptionalValue;
    }

    private static OaxParameterValue FileName(string? path, string? displayValue,
        bool dynamicList)
    {
        // Blank or whitespace paths report no value rather than a withholding.
        if (string.IsNullOrWhiteSpace(path))
            return NoValue();

        string fileName;
        try
        {
            // Only the last path segment is kept. For example, "/data/in.csv " is trimmed to
            // "/data/in.csv", which gives "in.csv".
            fileName = Path.GetFileName(path.Trim());
        }
        catch (Exception)
        {
            return Withheld(ReasonNotReadable);
        }
        // A path ending in a separator gives an empty name and is withheld.
        if (string.IsNullOrEmpty(fileName))
            return Withheld(ReasonNotReadable);

        return Published(fileName, displayValue,
            dynamicList, TreatmentFileNameOnly);
    }

    /// <summary>
    /// A false dynamic flag is stored as null, not false. Published values are never marked
    /// sensitive.
    /// </summary>
    private static OaxParameterValue Published(
        string value,
        string? displayValue,
        bool dynamicList,
        string? valueTreatment = TreatmentPublish)
        => new(value, displayValue, false, null, valueTreatment, null, dynamicList ? true : null);

    /// <summary>
    /// No reason is set, which tells an absent value apart from a withheld one.
    /// </summary>
    private static OaxParameterValue NoValue()
        => new(null, null, false, null);

    private static OaxParameterValue Withheld(string reason, bool isSensible = false)
        => new(null, null, isSensible, reason);

    /// <summary>
    /// All warnings in this policy go to the logger named "MCP".
    /// </summary>
    private static readonly NLog.Logger _Log = NLog.LogManager.GetLogger("MCP");
}
