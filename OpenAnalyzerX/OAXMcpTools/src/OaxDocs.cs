using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationLogic.DatabaseWrapper.Columns;

namespace OAXMcpTools
{
    /// <summary>
    /// The app documentation library (app-docs/*.md and _axes.json), built once by the loader.
    /// </summary>
    public sealed class OaxAppDocLibrary
    {
        public int DocVersion { get; init; }
        public IReadOnlyList<OaxAppProfileInfo> Profiles { get; init; } = Array.Empty<OaxAppProfileInfo>();
        public OaxDocFormatInfo DocFormat { get; init; }

        /// <summary>
        /// The text of an app document (extension null) or of one of its extensions, else null.
        /// </summary>
        public Func<string, string, string> TryGetText { get; init; } = (_, _) => null;
    }

    /// <summary>
    /// The effect profile of one app, read from the front matter of its document.
    /// </summary>
    public sealed class OaxAppProfileInfo
    {
        public string GlobalId { get; init; }
        public string Name { get; init; }
        public string Role { get; init; }
        public string Summary { get; init; }
        public string AppVersion { get; init; }
        public IReadOnlyList<string> Consumes { get; init; }
        public string RowEffect { get; init; }
        public OaxColumnEffectInfo ColumnEffect { get; init; }
        public string Scope { get; init; }
        public bool OrderDependent { get; init; }
        public IReadOnlyList<string> Operation { get; init; }
        public IReadOnlyList<OaxAppProducesInfo> Produces { get; init; }
        public IReadOnlyList<OaxAppExtensionInfo> Extensions { get; init; }
        public IReadOnlyList<OaxLocalVocabularyInfo> LocalVocabulary { get; init; }
    }

    public sealed class OaxColumnEffectInfo
    {
        public string InputColumns { get; init; }
        public string AddsColumns { get; init; }
        public bool ModifiesExistingValues { get; init; }
        public bool DynamicColumnNames { get; init; }
    }

    public sealed class OaxAppProducesInfo
    {
        public string Kind { get; init; }
        public string Name { get; init; }
    }

    public sealed class OaxAppExtensionInfo
    {
        public string Name { get; init; }
        public string Title { get; init; }
        public string Summary { get; init; }
    }

    public sealed class OaxLocalVocabularyInfo
    {
        public string Axis { get; init; }
        public string Field { get; init; }
        public string Value { get; init; }
        public string Meaning { get; init; }
    }

    public sealed class OaxDocFormatInfo
    {
        public int DocVersion { get; init; }
        public string Note { get; init; }
        public string ExamplesAreNotACatalogue { get; init; }
        public IReadOnlyList<OaxDocFormatAxisInfo> Axes { get; init; } = Array.Empty<OaxDocFormatAxisInfo>();
    }

    public sealed class OaxDocFormatAxisInfo
    {
        public string Axis { get; init; }
        public string Purpose { get; init; }
        public string Type { get; init; }
        public string NotToConfuseWith { get; init; }
        public IReadOnlyList<string> TrueExamples { get; init; }
        public IReadOnlyList<OaxDocFormatValueInfo> Values { get; init; }
    }

    public sealed class OaxDocFormatValueInfo
    {
        public string Value { get; init; }
        public string Meaning { get; init; }
        public string NotToConfuseWith { get; init; }
        public IReadOnlyList<string> Examples { get; init; }
        public string Status { get; init; }
    }

    /// <summary>
    /// The concept documentation: one text per topic and the index that describes them.
    /// </summary>
    public sealed class OaxConceptLibrary
    {
        public string About { get; init; }
        public string Language { get; init; }
        public string AppliesTo { get; init; }
        public IReadOnlyList<OaxConceptTopicInfo> Topics { get; init; } = Array.Empty<OaxConceptTopicInfo>();
        public IReadOnlyList<OaxConceptMark> Marks { get; init; } = Array.Empty<OaxConceptMark>();
        public Func<string, string> TryGetText { get; init; } = _ => null;
    }

    public sealed class OaxConceptTopicInfo
    {
        public string Topic { get; init; }
        public string Title { get; init; }
        public string Purpose { get; init; }
        public IReadOnlyList<string> Headings { get; init; } = Array.Empty<string>();
    }

    /// <summary>
    /// A mark (a word the answers of the tools use) and the topic that explains it.
    /// </summary>
    public sealed class OaxConceptMark
    {
        public string Mark { get; init; }
        public string Topic { get; init; }
    }

    /// <summary>
    /// The topics the concept tool offers in its schema. The installed documentation is compared
    /// against them when it is loaded.
    /// </summary>
    public static class OaxConceptTopics
    {
        public static readonly IReadOnlyList<string> Advertised = new[]
        {
            "project",
            "nodes",
            "apps",
            "parameters",
            "columnMappings",
            "results",
            "releaseLevels",
            "approvals",
            "runThrough",
            "resourcePool"
        };

        public static bool IsAdvertised(string topic) => topic is not null && Advertised.Contains(topic, StringComparer.Ordinal);

        public static void Compare(IEnumerable<string> installedTopics, out List<string> advertisedButMissing, out List<string> installedButNotAdvertised)
        {
            var installed = new HashSet<string>(installedTopics ?? Enumerable.Empty<string>(), StringComparer.Ordinal);

            advertisedButMissing = Advertised.Where(topic => !installed.Contains(topic)).ToList();
            installedButNotAdvertised = installed.Where(topic => !IsAdvertised(topic)).OrderBy(topic => topic, StringComparer.Ordinal).ToList();
        }
    }

    /// <summary>
    /// The type name of a database column as the tools report it.
    /// </summary>
    public static class OaxColumnTypeName
    {
        public static string Of(BaseColumn column)
        {
            return column switch
            {
                null => null,
                TextColumn => "Text",
                LongColumn => "WholeNumber",
                DecimalColumn => "RealNumber",
                BoolColumn => "Bool",
                GuidColumn => "Guid",
                // Exact types: a type derived from DateColumn or TimeColumn is not one of them.
                _ when column.GetType() == typeof(DateColumn) => "Date",
                _ when column.GetType() == typeof(TimeColumn) => "Time",
                _ => column.GetType().Name.Replace("Column", string.Empty)
            };
        }
    }
}
