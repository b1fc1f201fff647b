using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NordaRa.Licensing
{
    /// <summary>
    /// The descriptive lines of a legacy list ("Key=Value", in the order first set). Setting a key again
    /// replaces its value. Keys hold no "=" and no line break, values no line break, so each stays one line.
    /// </summary>
    public class LegacyListMeta
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public string this[string key]
        {
            set
            {
                if (string.IsNullOrEmpty(key) || key.IndexOfAny(new[] { '=', '\r', '\n' }) >= 0)
                {
                    throw new ArgumentException($"Ungültiger Schlüssel '{key}' für die Legacy-Liste.", nameof(key));
                }
                if (value != null && value.IndexOfAny(new[] { '\r', '\n' }) >= 0)
                {
                    throw new ArgumentException($"Der Wert zu '{key}' darf keinen Zeilenumbruch enthalten.", nameof(value));
                }

                int i = _items.FindIndex(x => x.Key == key);
                var item = new KeyValuePair<string, string>(key, value ?? string.Empty);
                if (i < 0)
                {
                    _items.Add(item);
                }
                else
                {
                    _items[i] = item;
                }
            }
        }

        internal IReadOnlyList<KeyValuePair<string, string>> Items => _items;

        /// <summary>
        /// The lines every list starts with: the program that wrote it, the source of its entries and when.
        /// </summary>
        public static LegacyListMeta Common(string generator, string source, string created)
        {
            var meta = new LegacyListMeta();
            meta["Generator"] = generator;
            meta["Source"] = source;
            meta["Created"] = created;
            return meta;
        }

        /// <summary>
        /// The file names (without folders) of the given paths, comma separated.
        /// </summary>
        public static string FileNames(IEnumerable<string> paths)
        {
            return string.Join(", ", paths.Select(Path.GetFileName));
        }

        /// <summary>
        /// One line per app of the entries: "AppVersions|GlobalId" with its listed versions.
        /// </summary>
        public static void AddAppVersions(LegacyListMeta meta, IEnumerable<AppSignatureEntry> entries)
        {
            foreach (var app in entries.GroupBy(e => e.GlobalId))
            {
                meta[$"AppVersions|{app.Key}"] = string.Join(", ", app.Select(e => e.Version).Distinct());
            }
        }
    }
}
