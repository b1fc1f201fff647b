using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Framework.Handlers;

/// <summary>
/// A minimal parser for the small YAML subset used by app-flow documentation
/// front matter: top-level scalar keys, inline lists, nested one-level maps,
/// and fixed item-sequence keys. It has no dependency beyond the BCL and maps
/// scalars to strings with flags to bool, inline/one-level nested lists to
/// string lists, and fixed item sequences to maps of scalar values.
/// </summary>
internal sealed class AppDocFrontMatter
{
    static readonly HashSet<string> ItemListKeys = new(StringComparer.Ordinal)
        { "produces", "extensions", "operationGlossary", "rowEffectGlossary", "scopeGlossary", "columnEffectGlossary" };
    static readonly Regex ScalarLine =
        new(@"^(?<indent>[ ]*)(?<key>[A-Za-z_][A-Za-z0-9_]*):[ \t]*(?<val>.*)$", RegexOptions.Compiled);
    static readonly Regex ItemLine =
        new(@"^(?<indent>[ ]*)-[ \t]*(?<rest>.*)$", RegexOptions.Compiled);

    readonly Dictionary<string, string> _scalars = new(StringComparer.Ordinal);
    readonly Dictionary<string, List<string>> _lists = new(StringComparer.Ordinal);
    readonly Dictionary<string, Dictionary<string, string>> _maps = new(StringComparer.Ordinal);
    readonly Dictionary<string, List<Dictionary<string, string>>> _items = new(StringComparer.Ordinal);

    AppDocFrontMatter()
    {
    }

    /// <summary>Parses markdown content containing a leading front matter block.</summary>
    public static bool TryParse(string text, out AppDocFrontMatter frontMatter)
    {
        frontMatter = null;
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        var lines = ReadLines(text);
        // Only a leading "---" line opens the block. Trim lets it carry trailing spaces or a '\r',
        // but any text before it means the page has no front matter.
        if (lines.Count == 0 || lines[0].Trim() != "---")
        {
            return false;
        }

        var end = -1;
        for (var i = 1; i < lines.Count; i++)
        {
            if (lines[i].Trim() == "---")
            {
                end = i;
                break;
            }
        }

        if (end < 0)
        {
            return false;
        }

        frontMatter = Parse(lines, end);
        return true;
    }

    static List<string> ReadLines(string text)
    {
        var lines = new List<string>();
        using (var reader = new StringReader(text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                lines.Add(line);
            }
        }

        return lines;
    }

    static AppDocFrontMatter Parse(List<string> lines, int end)
    {
        var fm = new AppDocFrontMatter();
        string mapKey = null;
        string itemKey = null;
        Dictionary<string, string> currentItem = null;

        // Only lines strictly between the two delimiters are parsed. Everything after the closing
        // "---" is page body and is never read.
        for (var i = 1; i < end; i++)
        {
            var line = lines[i];
            // Only whole-line comments are skipped. A '#' after a value stays part of that value.
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
            {
                continue;
            }

            // A "- " line can only be an item of the active item-sequence key
            // (indented at most two spaces). Handled before the key check because
            // a block-sequence item under a key also matches ScalarLine (the text
            // after the dash is a second scalar on the same line).
            var item = ItemLine.Match(line);
            if (item.Success && itemKey != null && item.Groups["indent"].Length <= 2)
            {
                currentItem = new Dictionary<string, string>(StringComparer.Ordinal);
                fm._items[itemKey].Add(currentItem);
                // "- name: a" starts the item {name: a}. A bare "- a" still adds an item, but it
                // stays empty.
                var inline = ScalarLine.Match(item.Groups["rest"].Value);
                if (inline.Success)
                {
                    currentItem[inline.Groups["key"].Value] = Unquote(inline.Groups["val"].Value);
                }

                continue;
            }

            var match = ScalarLine.Match(line);
            if (!match.Success)
            {
                continue;
            }

            var indent = match.Groups["indent"].Length;
            var key = match.Groups["key"].Value;
            var value = match.Groups["val"].Value;

            // Any top-level key ends the open map or item sequence. Indented lines that follow it
            // are then dropped.
            if (indent == 0)
            {
                mapKey = null;
                itemKey = null;
                currentItem = null;
                if (value.Trim().Length == 0)
                {
                    // A key with no inline value is either a block item-sequence
                    // (fixed key) or a one-level scalar map (children indented below).
                    if (ItemListKeys.Contains(key))
                    {
                        // Repeating a fixed key starts a fresh sequence, so items collected under
                        // its earlier occurrence are lost.
                        fm._items[key] = new List<Dictionary<string, string>>();
                        itemKey = key;
                    }
                    else
                    {
                        // A non-fixed key with no value always becomes a map, even when no
                        // children follow. Has then returns true while String returns null.
                        fm._maps[key] = new Dictionary<string, string>(StringComparer.Ordinal);
                        mapKey = key;
                    }
                }
                else if (TryInlineList(value, out var list))
                {
                    fm._lists[key] = list;
                }
                else
                {
                    fm._scalars[key] = Unquote(value);
                }
            }
            else if (indent == 2 && mapKey != null)
            {
                fm._maps[mapKey][key] = Unquote(value);
            }
            else if (indent == 4 && currentItem != null)
            {
                currentItem[key] = Unquote(value);
            }
        }

        return fm;
    }

    static string Unquote(string value)
    {
        value = value.Trim();
        // Only one matching outer quote pair is removed, and escapes are left as written. A lone
        // quote character comes back unchanged.
        return value.Length >= 2 && value[0] == value[^1] && (value[0] == '"' || value[0] == '\'')
            ? value[1..^1]
            : value;
    }

    static bool TryInlineList(string value, out List<string> list)
    {
        list = null;
        value = value.Trim();
        if (!value.StartsWith("[", StringComparison.Ordinal) || !value.EndsWith("]", StringComparison.Ordinal))
        {
            return false;
        }

        var inner = value[1..^1].Trim();
        list = new List<string>();
        // "[]" still counts as a list, so Has is true for it and List returns it empty.
        if (inner.Length == 0)
        {
            return true;
        }

        // Splitting ignores quotes, so a comma inside a quoted element also splits that element.
        foreach (var part in inner.Split(','))
        {
            list.Add(Unquote(part));
        }

        return true;
    }

    /// <summary>Returns a top-level scalar value, or null when absent.</summary>
    public string String(string key)
    {
        return _scalars.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>Returns a top-level boolean scalar, false when absent or not true.</summary>
    public bool Flag(string key)
    {
        // Only lowercase "true" counts. "True", "yes" and "1" all read as false.
        return string.Equals(String(key), "true", StringComparison.Ordinal);
    }

    /// <summary>Returns a top-level list; a scalar value becomes a one-item list.</summary>
    public List<string> List(string key)
    {
        if (_lists.TryGetValue(key, out var list))
        {
            // This returns the stored list itself, so changes made by the caller show up in later
            // calls. The scalar fallback below builds a new list on every call.
            return list;
        }

        var scalar = String(key);
        return scalar != null ? new List<string> { scalar } : new List<string>();
    }

    /// <summary>Returns a scalar inside a one-level map, or null when absent.</summary>
    public string Field(string map, string key)
    {
        return _maps.TryGetValue(map, out var data) && data.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>Returns a boolean scalar inside a one-level map, false when absent or not true.</summary>
    public bool FieldFlag(string map, string key)
    {
        return string.Equals(Field(map, key), "true", StringComparison.Ordinal);
    }

    /// <summary>Returns the ordered items of a known block item-sequence key.</summary>
    public IReadOnlyList<Dictionary<string, string>> Items(string key)
    {
        return _items.TryGetValue(key, out var items) ? (IReadOnlyList<Dictionary<string, string>>)items : System.Array.Empty<Dictionary<string, string>>();
    }

    /// <summary>Returns true when the key exists with any value form.</summary>
    public bool Has(string key)
    {
        return _scalars.ContainsKey(key) || _lists.ContainsKey(key) || _maps.ContainsKey(key) || _items.ContainsKey(key);
    }

    /// <summary>Returns true when the one-level map exists.</summary>
    public bool HasMap(string map)
    {
        return _maps.ContainsKey(map);
    }

    /// <summary>Returns true when the key exists inside the one-level map.</summary>
    public bool HasField(string map, string key)
    {
        return _maps.TryGetValue(map, out var data) && data.ContainsKey(key);
    }
}
