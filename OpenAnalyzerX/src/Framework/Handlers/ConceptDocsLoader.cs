/*
 * Reads an installed folder of topic documentation into one OaxConceptLibrary, which is cached for
 * the whole process until Invalidate clears it. Get loads lazily under a lock. Load parses the
 * index JSON and hands each entry of its concepts array to ReadEntry, which reads that topic's
 * Markdown file without front matter and collects topic info and marks. WithHeadings then attaches
 * each topic's section headings, leaving out those shared by many topics. Failures inside Load are
 * logged through the optional log and give null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using NordaRa.Settings;
using OAXMcpTools;
using dorvitec.Mcp.Server.Logging;

namespace Framework.Handlers;

/// <summary>
/// Loads the concept documentation from its installation folder.
/// <para>
/// The documentation is not compiled into this program. It is a folder with one Markdown file per topic
/// and a <c>_index.json</c> that holds the overview and the purpose of every topic.
/// </para>
/// </summary>
internal static class ConceptDocsLoader
{
    private const string IndexFileName = "_index.json";
    /// <summary>
    /// Headings found in this many topics or more count as shared structure and are left out of
    /// every topic's heading list; see WithHeadings.
    /// </summary>
    private const int StructuralHeadingSpread = 3;

    private static readonly object Gate = new();
    /// <summary>
    /// _loaded records that a load was attempted, apart from _library, so a null result is cached
    /// as well.
    /// </summary>
    private static bool _loaded;
    private static OaxConceptLibrary? _library;

    /// <summary>
    /// Gets the concept documentation; <c>null</c> when it is not installed or not readable.
    /// </summary>
    public static OaxConceptLibrary? Get(SystemSettings? settings, IMcpLog? log)
    {
        lock (Gate)
        {
            // Settings and log are used only by the call that performs the load; later calls get
            // the cached result whatever their arguments.
            if (_loaded)
            {
                return _library;
            }

            // The flag is set before loading, so a failed load is not retried until Invalidate.
            // The load runs while the lock is held, so concurrent callers wait for it instead of
            // reading the folder twice.
            _loaded = true;
            _library = Load(settings, log);

            return _library;
        }
    }

    /// <summary>
    /// Forgets the loaded documentation so the next request loads it again.
    /// </summary>
    public static void Invalidate()
    {
        lock (Gate)
        {
            // After this the next Get reads the folder again, using the settings it is given.
            _loaded = false;
            _library = null;
        }
    }

    private static OaxConceptLibrary? Load(SystemSettings? settings, IMcpLog? log)
    {
        var directory = settings?.ResolvedConceptDocsDir;

        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            log?.Warn("MCP concept documentation: the configured directory does not exist; the topic tools will report it as unavailable.");

            return null;
        }

        try
        {
            var indexPath = Path.Combine(directory, IndexFileName);

            if (!File.Exists(indexPath))
            {
                log?.Warn($"MCP concept documentation: '{IndexFileName}' is missing; without the index there is no table of contents and no mapping from topic to file.");

                return null;
            }

            // The whole index is parsed at once; malformed JSON throws and is reported by the
            // catch below.
            using var document = JsonDocument.Parse(File.ReadAllText(indexPath));
            var root = document.RootElement;

            var topics = new List<OaxConceptTopicInfo>();
            var marks = new List<OaxConceptMark>();
            var texts = new Dictionary<string, string>(StringComparer.Ordinal);

            // A missing or non-array concepts property leaves topics empty, which returns null
            // just below.
            if (root.TryGetProperty("concepts", out var entries) && entries.ValueKind == JsonValueKind.Array)
            {
                foreach (var entry in entries.EnumerateArray())
                {
                    ReadEntry(entry, directory, topics, marks, texts, log);
                }
            }

            if (topics.Count == 0)
            {
                log?.Warn("MCP concept documentation: the index lists no readable topic.");

                return null;
            }

            // texts has one key for each topic whose file was actually read, so only those topics
            // are compared.
            ReportMismatches(texts.Keys, log);

            // TryGetText captures the texts dictionary, so all topic text stays in memory as long
            // as the library does; an unknown or null topic gives null.
            return new OaxConceptLibrary
            {
                About = ReadString(root, "about"),
                Language = ReadString(root, "language"),
                AppliesTo = ReadString(root, "appliesTo"),
                Topics = WithHeadings(topics, texts),
                Marks = marks,
                TryGetText = topic => topic is not null && texts.TryGetValue(topic, out var text) ? text : null,
            };
        }
        catch (Exception exception)
        {
            log?.Error("MCP concept documentation could not be read; the topic tools will report it as unavailable.", exception);

            return null;
        }
    }

    private static void ReadEntry(JsonElement entry, string directory, List<OaxConceptTopicInfo> topics, List<OaxConceptMark> marks, Dictionary<string, string> texts, IMcpLog? log)
    {
        var topic = ReadString(entry, "topic");
        var file = ReadString(entry, "file");

        // Entries without a topic or file are dropped without a log entry, unlike the skips below.
        if (string.IsNullOrWhiteSpace(topic) || string.IsNullOrWhiteSpace(file))
        {
            return;
        }

        // Path.GetFileName keeps only the last segment, so any directory part makes the strings
        // differ and the entry is skipped. For example, "sub/a.md" gives "a.md". Files must
        // therefore sit directly in the folder.
        if (!string.Equals(file, Path.GetFileName(file), StringComparison.Ordinal))
        {
            log?.Warn($"MCP concept documentation: entry '{topic}' names a file with a path part and was skipped.");

            return;
        }

        var path = Path.Combine(directory, file);

        if (!File.Exists(path))
        {
            log?.Warn($"MCP concept documentation: the file for topic '{topic}' is missing.");

            return;
        }

        // Texts are keyed ordinally by topic, so a topic listed twice keeps the text of its later
        // entry.
        texts[topic] = StripFrontMatter(File.ReadAllText(path));

        topics.Add(new OaxConceptTopicInfo
        {
            Topic = topic,
            Title = ReadString(entry, "title"),
            Purpose = ReadString(entry, "purpose"),
        });

        // Marks are gathered only for topics whose file was found. A mark without a topic property
        // is kept with a null Topic.
        if (entry.TryGetProperty("marks", out var list) && list.ValueKind == JsonValueKind.Array)
        {
            foreach (var mark in list.EnumerateArray())
            {
                var name = ReadString(mark, "mark");

                if (!string.IsNullOrWhiteSpace(name))
                {
                    marks.Add(new OaxConceptMark { Mark = name, Topic = ReadString(mark, "topic") });
                }
            }
        }
    }

    private static List<OaxConceptTopicInfo> WithHeadings(List<OaxConceptTopicInfo> topics, IReadOnlyDictionary<string, string> texts)
    {
        // Headings are read from the stored stripped text, one list per topic in the same order as
        // topics, so index i pairs them below.
        var headingsPerTopic = topics.Select(info => ReadHeadings(texts.TryGetValue(info.Topic, out var text) ? text : null)).ToList();

        var spread = new Dictionary<string, int>(StringComparer.Ordinal);

        // Each heading is counted once per topic, so spread is the number of topics that contain
        // it. Example: "Examples" in three topics gives 3, which is not below
        // StructuralHeadingSpread, so it is dropped everywhere. A heading found in a single topic
        // is kept.
        foreach (var heading in headingsPerTopic.SelectMany(headings => headings.Distinct(StringComparer.Ordinal)))
        {
            spread[heading] = spread.GetValueOrDefault(heading) + 1;
        }

        // New topic infos are built instead of changing the old ones, and repeated headings within
        // one topic are reduced to their first occurrence.
        return topics.Select((info, i) => new OaxConceptTopicInfo
        {
            Topic = info.Topic,
            Title = info.Title,
            Purpose = info.Purpose,
            Headings = headingsPerTopic[i].Where(heading => spread[heading] < StructuralHeadingSpread).Distinct(StringComparer.Ordinal).ToList(),
        }).ToList();
    }

    private static List<string> ReadHeadings(string? text)
    {
        var headings = new List<string>();

        if (string.IsNullOrEmpty(text))
        {
            return headings;
        }

        var inCodeBlock = false;

        using var reader = new StringReader(text);

        for (string? line; (line = reader.ReadLine()) is not null;)
        {
            var trimmed = line.TrimStart();

            // Any line opening with ``` or ~~~ flips the state, and the two fence kinds are not
            // matched against each other. An unclosed fence hides every later heading.
            if (trimmed.StartsWith("```", StringComparison.Ordinal) || trimmed.StartsWith("~~~", StringComparison.Ordinal))
            {
                inCodeBlock = !inCodeBlock;

                continue;
            }

            if (inCodeBlock)
            {
                continue;
            }

            var depth = 0;

            // Hashes are counted on the untrimmed line, so an indented heading is not recognised.
            while (depth < line.Length && line[depth] == '#')
            {
                depth++;
            }

            // Only second- and third-level headings are candidates.
            if (depth < 2 || depth > 3 || depth >= line.Length || line[depth] != ' ')
            {
                continue;
            }

            // Example: "## Setup  " has depth 2 and gives "Setup", while "##Setup" and "####
            // Setup" are skipped.
            var heading = line[depth..].Trim();

            if (heading.Length > 0)
            {
                headings.Add(heading);
            }
        }

        return headings;
    }

    private static void ReportMismatches(IEnumerable<string> installedTopics, IMcpLog? log)
    {
        // Compare is given the topics read from disk and returns two lists through its out
        // parameters: topics offered but not installed, and topics installed but not offered. Each
        // non-empty list is logged as one warning.
        OaxConceptTopics.Compare(installedTopics, out var advertisedButMissing, out var installedButNotAdvertised);

        if (advertisedButMissing.Count > 0)
        {
            log?.Warn($"MCP concept documentation: the tools offer topic(s) that are not installed: '{string.Join("', '", advertisedButMissing)}'. A call for them is refused.");
        }

        if (installedButNotAdvertised.Count > 0)
        {
            log?.Warn($"MCP concept documentation: installed topic(s) are not offered by the tools and cannot be reached: '{string.Join("', '", installedButNotAdvertised)}'. Add them to OaxConceptTopics.");
        }
    }

    private static string StripFrontMatter(string text)
    {
        // Front matter counts only when the text's first line is exactly --- after trimming.
        if (string.IsNullOrEmpty(text) || !text.StartsWith("---", StringComparison.Ordinal))
        {
            return text;
        }

        using var reader = new StringReader(text);

        var first = reader.ReadLine();

        if (first?.Trim() != "---")
        {
            return text;
        }

        // Example: "---\ntitle: x\n---\n\n# Intro" returns "# Intro", because the line breaks
        // after the closing marker are trimmed. Without a closing --- line the text is returned
        // unchanged.
        for (string? line; (line = reader.ReadLine()) is not null;)
        {
            if (line.Trim() == "---")
            {
                return reader.ReadToEnd()?.TrimStart('\r', '\n') ?? string.Empty;
            }
        }

        return text;
    }

    private static string? ReadString(JsonElement element, string name)
    {
        // Gives null unless the element is an object and the property is a JSON string, so a
        // number or array value reads as absent.
        return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }
}
