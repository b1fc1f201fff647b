/*
 * Describes tools and reads their arguments. Each OaxTool holds a name, a JSON argument schema and
 * a Run delegate, and Run receives an OaxToolCall. OaxToolCall wraps the session id and the raw
 * JSON arguments and reads them leniently. An absent argument and a JSON null both give the
 * fallback or an empty result, and numbers and flags are also accepted as strings. An argument of
 * the wrong shape throws OaxArgumentException, which the registry returns as the tool's error
 * text. OaxSchema turns (name, schema, required) tuples into an object schema with a required
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace OAXMcpTools
{
    /// <summary>
    /// A group of tools around one capability of the instance.
    /// </summary>
    public interface IOaxSubToolProvider
    {
        /// <summary>
        /// The registry flattens these lists from all providers in provider order.
        /// </summary>
        IReadOnlyList<OaxTool> Tools { get; }
    }

    /// <summary>
    /// One tool: its name and argument schema, the data class it serves (null: none, it serves only
    /// alongside the others), whether the session must be paired, and what it does.
    /// </summary>
    public sealed class OaxTool
    {
        public required string Name { get; init; }
        public required string Description { get; init; }
        /// <summary>
        /// The default is an object schema with an empty property set and no required list.
        /// </summary>
        public JsonElement InputSchema { get; init; } = OaxSchema.Object();
        /// <summary>
        /// A tool with no class is listed only when at least one tool of an allowed class exists.
        /// </summary>
        public OaxDataClass? DataClass { get; init; }
        /// <summary>
        /// The registry enforces pairing only when the policy serves user content.
        /// </summary>
        public bool RequiresPairing { get; init; } = true;
        public bool ReadOnly { get; init; } = true;
        /// <summary>
        /// The registry sends a string answer unchanged and serializes any other answer as
        /// camelCase JSON.
        /// </summary>
        public required Func<OaxToolCall, CancellationToken, Task<object>> Run { get; init; }
    }

    /// <summary>
    /// One call of a tool: the calling session and its arguments.
    /// </summary>
    public sealed class OaxToolCall
    {
        public OaxToolCall(string sessionId, JsonElement arguments)
        {
            SessionId = sessionId;
            Arguments = arguments;
        }

        public string SessionId { get; }
        public JsonElement Arguments { get; }

        /// <summary>
        /// Returns false when the arguments are not an object (for example an undefined default
        /// element or an array), when the name is absent, or when its value is null. Every reader
        /// therefore treats null like absent.
        /// </summary>
        private bool TryGet(string name, out JsonElement value)
        {
            value = default;
            return Arguments.ValueKind == JsonValueKind.Object
                && Arguments.TryGetProperty(name, out value)
                && value.ValueKind != JsonValueKind.Null;
        }

        public string String(string name)
        {
            if (!TryGet(name, out var value))
            {
                return null;
            }

            // Non-string values come back as their raw JSON: 42 gives "42", true gives "true", and
            // {"a":1} gives its JSON text.
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        public string RequiredString(string name)
        {
            var value = String(name);

            // Whitespace-only text such as "  " counts as missing, like null or absent.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new OaxArgumentException($"The argument '{name}' is missing.");
            }

            return value;
        }

        public int Int(string name, int fallback)
        {
            if (!TryGet(name, out var value))
            {
                return fallback;
            }

            // A Number that TryGetInt32 rejects, such as 3.5 or 3000000000, skips the string
            // branch and throws below.
            if (value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number))
            {
                return number;
            }

            // A string form such as "12" gives 12, while "12.5" or "twelve" falls through to the
            // exception.
            if (value.ValueKind == JsonValueKind.String && int.TryParse(value.GetString(), out number))
            {
                return number;
            }

            throw new OaxArgumentException($"The argument '{name}' must be a whole number.");
        }

        public bool Bool(string name, bool fallback)
        {
            if (!TryGet(name, out var value))
            {
                return fallback;
            }

            // bool.TryParse ignores case, so "True" and "false" pass, but "1" or "yes" throws.
            return value.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.String when bool.TryParse(value.GetString(), out var flag) => flag,
                _ => throw new OaxArgumentException($"The argument '{name}' must be true or false.")
            };
        }

        /// <summary>An object argument of texts (name to value); values that are no text are taken as written.</summary>
        public IReadOnlyDictionary<string, string> Map(string name)
        {
            if (!TryGet(name, out var value))
            {
                return new Dictionary<string, string>();
            }

            if (value.ValueKind != JsonValueKind.Object)
            {
                throw new OaxArgumentException($"The argument '{name}' must be an object of names and values.");
            }

            // {"a":"x","b":5,"c":null} gives a→"x", b→"5", c→null. If a name is repeated in the
            // object, ToDictionary throws ArgumentException, which the registry reports through
            // its general catch.
            return value.EnumerateObject().ToDictionary(
                property => property.Name,
                property => property.Value.ValueKind switch
                {
                    JsonValueKind.String => property.Value.GetString(),
                    JsonValueKind.Null => null,
                    _ => property.Value.GetRawText()
                },
                StringComparer.Ordinal);
        }

        /// <summary>A list argument of objects, each read as its own set of arguments.</summary>
        public IReadOnlyList<OaxToolCall> Objects(string name)
        {
            if (!TryGet(name, out var value))
            {
                return Array.Empty<OaxToolCall>();
            }

            if (value.ValueKind != JsonValueKind.Array)
            {
                throw new OaxArgumentException($"The argument '{name}' must be a list.");
            }

            // Each entry becomes its own call with the same session. A non-object entry still
            // wraps, but its readers see no arguments because TryGet requires an object.
            return value.EnumerateArray().Select(entry => new OaxToolCall(SessionId, entry)).ToList();
        }

        public IReadOnlyList<string> Strings(string name)
        {
            if (!TryGet(name, out var value))
            {
                return Array.Empty<string>();
            }

            // A single text is accepted as a one-item list.
            if (value.ValueKind == JsonValueKind.String)
            {
                return new[] { value.GetString() };
            }

            if (value.ValueKind != JsonValueKind.Array)
            {
                throw new OaxArgumentException($"The argument '{name}' must be a list of texts.");
            }

            // Entries that are not text are dropped, so ["a",1,null] gives ["a"].
            return value.EnumerateArray()
                .Where(entry => entry.ValueKind == JsonValueKind.String)
                .Select(entry => entry.GetString())
                .ToList();
        }
    }

    /// <summary>
    /// Builds the JSON schemas of the tool arguments.
    /// </summary>
    public static class OaxSchema
    {
        public static (string Name, JsonObject Schema, bool Required) Text(string name, string description, bool required = false) =>
            (name, new JsonObject { ["type"] = "string", ["description"] = description }, required);

        /// <summary>
        /// Maps to JSON Schema "integer", matching Int's whole-number rule.
        /// </summary>
        public static (string Name, JsonObject Schema, bool Required) Number(string name, string description, bool required = false) =>
            (name, new JsonObject { ["type"] = "integer", ["description"] = description }, required);

        public static (string Name, JsonObject Schema, bool Required) Flag(string name, string description, bool required = false) =>
            (name, new JsonObject { ["type"] = "boolean", ["description"] = description }, required);

        /// <summary>
        /// The values become the "enum" array, in the order given.
        /// </summary>
        public static (string Name, JsonObject Schema, bool Required) Choice(string name, string description, IEnumerable<string> values, bool required = false)
        {
            var choices = new JsonArray();

            foreach (var value in values)
            {
                choices.Add(value);
            }

            return (name, new JsonObject { ["type"] = "string", ["description"] = description, ["enum"] = choices }, required);
        }

        public static (string Name, JsonObject Schema, bool Required) TextList(string name, string description, bool required = false) =>
            (name, new JsonObject { ["type"] = "array", ["items"] = new JsonObject { ["type"] = "string" }, ["description"] = description }, required);

        public static (string Name, JsonObject Schema, bool Required) TextMap(string name, string description, bool required = false) =>
            (name, new JsonObject { ["type"] = "object", ["additionalProperties"] = new JsonObject { ["type"] = "string" }, ["description"] = description }, required);

        /// <summary>
        /// The item schema is built with the same ObjectNode as a tool's top-level schema, so item
        /// properties can be required too.
        /// </summary>
        public static (string Name, JsonObject Schema, bool Required) ObjectList(string name, string description, bool required, params (string Name, JsonObject Schema, bool Required)[] itemProperties)
        {
            return (name, new JsonObject { ["type"] = "array", ["items"] = ObjectNode(itemProperties), ["description"] = description }, required);
        }

        /// <summary>
        /// Serialized into a JsonElement so it can be stored in InputSchema. With no properties it
        /// yields {"type":"object","properties":{}}.
        /// </summary>
        public static JsonElement Object(params (string Name, JsonObject Schema, bool Required)[] properties) =>
            JsonSerializer.SerializeToElement(ObjectNode(properties));

        private static JsonObject ObjectNode((string Name, JsonObject Schema, bool Required)[] properties)
        {
            var props = new JsonObject();
            var required = new JsonArray();

            foreach (var (name, schema, isRequired) in properties)
            {
                // A repeated name replaces the earlier schema, but if both occurrences are
                // required the name appears twice in the required list.
                props[name] = schema;

                if (isRequired)
                {
                    required.Add(name);
                }
            }

            var root = new JsonObject { ["type"] = "object", ["properties"] = props };

            // The "required" key is written only when at least one property is required.
            if (required.Count > 0)
            {
                root["required"] = required;
            }

            return root;
        }
    }
}
