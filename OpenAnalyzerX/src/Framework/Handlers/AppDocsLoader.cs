/*
 * Builds a read-only library of app documents from a configured directory and caches it until it
 * is invalidated. An app document is a top-level Markdown file whose front-matter globalId equals
 * its file name; extension files are named globalId.extension.md, and there is also a JSON
 * vocabulary resource. Get holds a lock and calls Load only when nothing is cached, and Invalidate
 * clears the cache so the next Get rebuilds it. Load lists the files and reads each app document
 * through ReadProfile, which also pulls in its declared extensions and glossary entries; it then
 * sorts the profiles, reads the axes resource and settles one docVersion. Bodies with their front
 * matter removed are kept in a dictionary that the published TryGetText delegate looks up by
 * globalId or globalId.extension. Unreadable or inconsistent input is logged and skipped rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using dorvitec.Mcp.Server.Logging;
using NordaRa.Settings;
using OAXMcpTools;

namespace Framework.Handlers;

/// <summary>
/// Liest die Datei-Bibliothek (app-docs/*.md) und die Dokumentformat-Ressource (app-docs/_axes.json)
/// fuer die App-Dokumentations-Tools und publiziert sie als OaxAppDocLibrary.
///
/// Der globalId im Front Matter wird gegen den Dateinamen geprueft, der docVersion der Dokumente
/// gegen den der Ressource.
///
/// Strikt lesend: die Bibliothek wird einmalig gebaut und ist danach unveraenderlich, bis sie
/// freigegeben wird.
/// </summary>
internal static class AppDocsLoader
   {
   private const string AxesFileName = "_axes.json";

   /// <summary>
   /// The cache is marked filled by this flag rather than by a null check on _library, so a Load
   /// that returns null is cached too. A missing directory is then not probed again until
   /// Invalidate runs.
   /// </summary>
   private static bool _loaded;
   private static OaxAppDocLibrary _library;

   /// <summary>
   /// IsExtensionFile matches these names as file suffixes ignoring case, while ReadExtensions and
   /// TryGetText compare declared or requested names ordinally, so there the casing must match
   /// exactly.
   /// </summary>
   private static readonly string[] KnownExtensions = { "katalog", "verfahren", "diagnose", "fachregeln" };
   /// <summary>
   /// ReportIncompleteProfile expects these keys, the first at the top level of the front matter
   /// and the second inside the columnEffect map; a missing key only produces a warning.
   /// </summary>
   private static readonly string[] AxisKeys = { "rowEffect", "scope", "orderDependent", "operation" };
   private static readonly string[] ColumnEffectKeys = { "inputColumns", "addsColumns", "modifiesExistingValues", "dynamicColumnNames" };
   /// <summary>
   /// Pairs each front-matter glossary block with the axis name stored on its entries;
   /// ReadLocalVocabulary walks the blocks in this order, so local vocabulary comes out grouped in
   /// this order.
   /// </summary>
   private static readonly (string, string)[] GlossaryBlocks =
      {
      ("operationGlossary", "operation"),
      ("rowEffectGlossary", "rowEffect"),
      ("scopeGlossary", "scope"),
      ("columnEffectGlossary", "columnEffect")
      };
   /// <summary>
   /// Multiline lets ^ and $ match at line breaks and Singleline lets .*? span lines, so group 1 is
   /// everything after the heading up to the next level-two heading or the end of the text. For
   /// example '## Zweck\nSorts rows.\n## Next' gives '\nSorts rows.\n'.
   /// </summary>
   private static readonly Regex PurposeSection = new Regex (@"^##\s+Zweck\s*$(.*?)(?=^##\s|\Z)", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
   /// <summary>
   /// Takes text lazily up to the first '.', '!' or '?' that is followed by whitespace or the end.
   /// 'v1.2 splits rows. Then' therefore yields 'v1.2 splits rows.' and not 'v1.'.
   /// </summary>
   private static readonly Regex FirstSentence = new Regex (@"(.+?[.!?])(\s|$)", RegexOptions.Compiled);
   private static readonly object Gate = new object ();

   /// <summary>
   /// Die Bibliothek fuer diese App, einmalig und unveraenderlich. Null, wenn das Verzeichnis nicht
   /// verfuegbar ist; die betroffenen Tools melden sich daraufhin als nicht verfuegbar.
   /// </summary>
   public static OaxAppDocLibrary Get (SystemSettings settings, IMcpLog log)
      {
      // The lock is held across Load, so concurrent first callers wait for one build instead of
      // each reading the directory.
      lock (Gate)
         {
         if (_loaded)
            return _library;
         _loaded = true;
         _library = Load (settings, log);
         return _library;
         }
      }

   /// <summary>Gibt die Bibliothek zum erneuten Einlesen frei; greift erst bei der naechsten Abfrage.</summary>
   public static void Invalidate ()
      {
      lock (Gate)
         {
         // Invalidate waits for any build that is running under the lock; the first Get after it
         // runs Load again.
         _loaded = false;
         _library = null;
         }
      }

   private static OaxAppDocLibrary Load (SystemSettings settings, IMcpLog log)
      {
      // A null settings object is treated like a missing directory.
      string directory = settings == null ? null : settings.ResolvedAppDocsDir;
      if (string.IsNullOrWhiteSpace (directory) || !Directory.Exists (directory))
         {
         log?.Warn ("MCP app documentation: the configured directory does not exist; the app documentation tools will report it as unavailable.");
         return null;
         }

      List<string> files;
      try
         {
         // The pattern without a SearchOption searches only the top directory. Names that start
         // with '_' are dropped, and the ordinal sort fixes the order in which documents are read
         // and warnings are logged.
         files = Directory.EnumerateFiles (directory, "*.md")
                          .Select (Path.GetFileName)
                          .Where (name => !name.StartsWith ("_", StringComparison.Ordinal))
                          .OrderBy (name => name, StringComparer.Ordinal)
                          .ToList ();
         }
      catch (Exception exc)
         {
         log?.Error ("MCP app documentation could not be listed; the app documentation tools will report it as unavailable.", exc);
         return null;
         }

      // Erweiterungs-Dateien enden auf .<erweiterung>.md und gelten nie als App-Dokument.
      HashSet<string> extensionFiles = new HashSet<string> (files.Where (IsExtensionFile), StringComparer.OrdinalIgnoreCase);

      // ReadProfile fills these accumulators. texts maps 'globalId' and 'globalId.extension' to
      // bodies, declaredExtensionFiles gets every extension file name that a document declares,
      // and docVersions gets one entry per document whose docVersion parses as an integer.
      List<OaxAppProfileInfo> profiles = new List<OaxAppProfileInfo> ();
      Dictionary<string, string> texts = new Dictionary<string, string> (StringComparer.Ordinal);
      HashSet<string> declaredExtensionFiles = new HashSet<string> (StringComparer.OrdinalIgnoreCase);
      List<int> docVersions = new List<int> ();
      foreach (string file in files.Where (name => !IsExtensionFile (name)))
         {
         // A failure in one document is logged and only that document is dropped; the remaining
         // documents are still read.
         try
            {
            OaxAppProfileInfo profile = ReadProfile (directory, file, extensionFiles, texts, declaredExtensionFiles, docVersions, log);
            if (profile != null)
               profiles.Add (profile);
            }
         catch (Exception exc)
            {
            log?.Error ($"MCP app documentation: '{file}' could not be read and is not offered.", exc);
            }
         }

      // Without at least one profile the whole library is null, even when the vocabulary resource
      // exists.
      if (profiles.Count == 0)
         {
         log?.Warn ("MCP app documentation: the directory holds no readable app document.");
         return null;
         }

      // Runs after all documents are read, because declaredExtensionFiles is complete only at that
      // point.
      ReportOrphans (extensionFiles, declaredExtensionFiles, log);

      // Sorts by display name ignoring case, falling back to globalId when appName is absent, and
      // breaks ties by globalId. For example 'beta', 'Alpha' and a nameless 'gamma' are listed as
      // Alpha, beta, gamma.
      profiles = profiles.OrderBy (profile => (profile.Name ?? profile.GlobalId).ToLowerInvariant (), StringComparer.Ordinal)
                         .ThenBy (profile => profile.GlobalId, StringComparer.Ordinal)
                         .ToList ();

      OaxDocFormatInfo docFormat = null;
      // A broken resource only drops the format description; the library is still published, with
      // DocFormat null.
      try
         {
         docFormat = LoadAxes (directory, log);
         }
      catch (Exception exc)
         {
         log?.Error ($"MCP app documentation: '{AxesFileName}' could not be read; the vocabulary cannot be explained.", exc);
         }

      int docVersion = ResolveDocVersion (docVersions, docFormat, log);

      return new OaxAppDocLibrary
         {
         DocVersion = docVersion,
         Profiles = profiles,
         DocFormat = docFormat,
         TryGetText = (globalId, extension) => TryGetText (texts, globalId, extension)
         };
      }

   private static bool IsExtensionFile (string name)
      {
      // For example 'orders.verfahren.md' and 'orders.Diagnose.md' match and 'orders.md' does not.
      // An app document whose globalId itself ends in '.katalog' is therefore classified as an
      // extension file and never read as a profile.
      return KnownExtensions.Any (extension => name.EndsWith ("." + extension + ".md", StringComparison.OrdinalIgnoreCase));
      }

   private static OaxAppProfileInfo ReadProfile (string directory, string file, HashSet<string> extensionFiles, Dictionary<string, string> texts, HashSet<string> declaredExtensionFiles, List<int> docVersions, IMcpLog log)
      {
      // Returns null after a warning when the front matter or globalId fails a check, and
      // otherwise returns the profile after copying its texts into the shared dictionary.
      string full = File.ReadAllText (Path.Combine (directory, file));

      if (!AppDocFrontMatter.TryParse (full, out AppDocFrontMatter front))
         {
         log?.Warn ($"MCP app documentation: '{file}' has no readable front matter and is not offered.");
         return null;
         }

      // Die globalId stammt aus derselben Quelle wie der Dateiname (File-Is-Truth): ein Kreuzcheck,
      // kein zweiter Schluessel.
      string globalId = front.String ("globalId");
      if (string.IsNullOrWhiteSpace (globalId))
         {
         log?.Warn ($"MCP app documentation: '{file}' declares no globalId and is not offered.");
         return null;
         }
      // Path.GetFileName strips any directory part, so 'sub/orders' becomes 'orders' and fails
      // this comparison; the globalId must be a bare file-name stem.
      if (!string.Equals (globalId, Path.GetFileName (globalId), StringComparison.Ordinal))
         {
         log?.Warn ($"MCP app documentation: '{file}' declares a globalId with a path part and is not offered.");
         return null;
         }
      // The comparison ignores case, so globalId 'Orders' in 'orders.md' passes. The front-matter
      // casing is kept, and extension file names and text keys are built from it, so TryGetText
      // must be called with that casing.
      if (!string.Equals (globalId + ".md", file, StringComparison.OrdinalIgnoreCase))
         {
         log?.Warn ($"MCP app documentation: '{file}' declares the globalId '{globalId}', which does not match its file name; it is not offered.");
         return null;
         }

      string body = StripFrontMatter (full);
      // This document's texts go into a local dictionary first and reach texts only once the
      // profile is fully built, so a document that throws midway leaves no text behind.
      Dictionary<string, string> own = new Dictionary<string, string> (StringComparer.Ordinal) { [globalId] = body };

      string purpose = PurposeSummary (body);
      if (string.IsNullOrWhiteSpace (purpose))
         log?.Warn ($"MCP app documentation: '{file}' has no '## Zweck' section, so it is listed without a summary a client could pick it by.");

      ReportIncompleteProfile (file, front, log);

      // A missing or non-numeric docVersion adds nothing, so such a document plays no part in
      // ResolveDocVersion.
      if (int.TryParse (front.String ("docVersion"), out int version))
         docVersions.Add (version);

      OaxAppProfileInfo profile = new OaxAppProfileInfo
         {
         GlobalId = globalId,
         Name = front.String ("appName"),
         Role = front.String ("role"),
         Summary = purpose,
         AppVersion = front.String ("appVersion"),
         Consumes = front.List ("consumes"),
         RowEffect = front.String ("rowEffect"),
         ColumnEffect = ReadColumnEffect (front),
         Scope = front.String ("scope"),
         OrderDependent = front.Flag ("orderDependent"),
         Operation = front.List ("operation"),
         Produces = front.Items ("produces")
                          .Select (produced => new OaxAppProducesInfo { Kind = Value (produced, "kind"), Name = Value (produced, "name") })
                          .ToList (),
         Extensions = ReadExtensions (front, globalId, file, extensionFiles, directory, own, declaredExtensionFiles, log),
         LocalVocabulary = ReadLocalVocabulary (front, file, log)
         };

      // The indexer overwrites, so a later document that yields the same keys replaces the earlier
      // texts instead of throwing.
      foreach (KeyValuePair<string, string> entry in own)
         texts[entry.Key] = entry.Value;
      return profile;
      }

   /// <summary>Meldet die Achsen und columnEffect-Felder, die im Front Matter fehlen.</summary>
   private static void ReportIncompleteProfile (string file, AppDocFrontMatter front, IMcpLog log)
      {
      // Axis names always come before columnEffect fields. For example, front matter that lacks
      // scope and columnEffect.addsColumns logs 'missing: scope, columnEffect.addsColumns'.
      var missing = AxisKeys.Where (axis => !front.Has (axis))
                            .Concat (ColumnEffectKeys.Where (field => !front.HasField ("columnEffect", field))
                                                     .Select (field => "columnEffect." + field))
                            .ToList ();
      if (missing.Count > 0)
         log?.Warn ($"MCP app documentation: '{file}' has an incomplete effect profile; " +
                    $"missing: {string.Join (", ", missing)}. It is offered without them.");
      }

   private static OaxColumnEffectInfo ReadColumnEffect (AppDocFrontMatter front)
      {
      // Without a columnEffect map the profile carries null rather than an empty object, so an
      // absent map stays distinguishable from a map with empty fields.
      if (!front.HasMap ("columnEffect"))
         return null;
      return new OaxColumnEffectInfo
         {
         InputColumns = front.Field ("columnEffect", "inputColumns"),
         AddsColumns = front.Field ("columnEffect", "addsColumns"),
         ModifiesExistingValues = front.FieldFlag ("columnEffect", "modifiesExistingValues"),
         DynamicColumnNames = front.FieldFlag ("columnEffect", "dynamicColumnNames")
         };
      }

   /// <summary>
   /// Liest die Erweiterungen, die die App-Datei deklariert; fehlt ihre Datei, wird die Erweiterung
   /// nicht gemeldet. Nicht deklarierte Erweiterungs-Dateien meldet der Verwaiste-Bericht.
   /// </summary>
   private static List<OaxAppExtensionInfo> ReadExtensions (AppDocFrontMatter front, string globalId, string file, HashSet<string> extensionFiles, string directory, Dictionary<string, string> pending, HashSet<string> declaredExtensionFiles, IMcpLog log)
      {
      List<OaxAppExtensionInfo> list = new List<OaxAppExtensionInfo> ();
      foreach (Dictionary<string, string> entry in front.Items ("extensions"))
         {
         string name = Value (entry, "name");
         if (string.IsNullOrWhiteSpace (name))
            continue;
         // For example globalId 'orders' with name 'verfahren' expects the file
         // 'orders.verfahren.md', and its text is stored under 'orders.verfahren', the same key
         // that TryGetText builds.
         string extensionFile = globalId + "." + name + ".md";
         // Die Datei gilt als deklariert, auch wenn die Erweiterung unbekannt ist.
         declaredExtensionFiles.Add (extensionFile);
         // This check is ordinal, so 'Verfahren' counts as unknown here even though
         // IsExtensionFile would accept a file with that casing.
         if (!KnownExtensions.Contains (name, StringComparer.Ordinal))
            {
            log?.Warn ($"MCP app documentation: '{file}' declares the unknown extension '{name}'; it is not offered.");
            continue;
            }
         // extensionFiles ignores case, so the file's casing may differ from the declaration.
         if (!extensionFiles.Contains (extensionFile))
            {
            log?.Warn ($"MCP app documentation: '{file}' declares the extension '{name}' but its file is missing; it is not offered.");
            continue;
            }
         try
            {
            // pending is the caller's local dictionary, so this text becomes visible only if the
            // whole profile succeeds.
            pending[globalId + "." + name] = StripFrontMatter (File.ReadAllText (Path.Combine (directory, extensionFile)));
            }
         catch (Exception exc)
            {
            log?.Error ($"MCP app documentation: extension '{name}' of '{file}' could not be read and is not offered.", exc);
            continue;
            }
         string title = Value (entry, "title"), summary = Value (entry, "summary");
         // A missing title or summary only warns; the extension is still listed, with null in
         // place of the missing values.
         if (string.IsNullOrWhiteSpace (title) || string.IsNullOrWhiteSpace (summary))
            log?.Warn ($"MCP app documentation: '{file}' declares the extension '{name}' without a title or summary; a client has nothing to decide by.");
         list.Add (new OaxAppExtensionInfo { Name = name, Title = title, Summary = summary });
         }
      return list;
      }

   private static List<OaxLocalVocabularyInfo> ReadLocalVocabulary (AppDocFrontMatter front, string file, IMcpLog log)
      {
      List<OaxLocalVocabularyInfo> list = new List<OaxLocalVocabularyInfo> ();
      foreach ((string blockKey, string axis) in GlossaryBlocks)
         {
         foreach (Dictionary<string, string> entry in front.Items (blockKey))
            {
            // Entries without a value are dropped. Entries without a meaning are kept with Meaning
            // null, and field is taken as it is and may be null.
            string value = Value (entry, "value");
            if (string.IsNullOrWhiteSpace (value))
               {
               log?.Warn ($"MCP app documentation: '{file}' has a '{blockKey}' entry without a value; it is skipped.");
               continue;
               }
            string meaning = Value (entry, "meaning");
            if (string.IsNullOrWhiteSpace (meaning))
               log?.Warn ($"MCP app documentation: '{file}' defines '{value}' in '{blockKey}' without a meaning; it is offered unexplained.");
            list.Add (new OaxLocalVocabularyInfo { Axis = axis, Field = Value (entry, "field"), Value = value, Meaning = meaning });
            }
         }
      return list;
      }

   private static int ResolveDocVersion (List<int> docVersions, OaxDocFormatInfo docFormat, IMcpLog log)
      {
      // With no parsed versions the result is 0 and no warning is checked.
      if (docVersions.Count == 0)
         return 0;
      int max = docVersions.Max ();
      if (docVersions.Distinct ().Count () > 1)
         log?.Warn ($"MCP app documentation: the documents declare differing docVersion values ({string.Join (", ", docVersions.Distinct ().OrderBy (value => value))}); the highest one ({max}) is published.");
      // A resource docVersion of 0, which ReadInt also returns for a missing or non-integer value,
      // is not compared. For example, documents 3, 3 and 4 with resource 3 publish 4 and log two
      // warnings: the differing values (3, 4) and the mismatch with the resource.
      if (docFormat != null && docFormat.DocVersion != 0 && docFormat.DocVersion != max)
         log?.Warn ($"MCP app documentation: the documents declare docVersion {max} while '{AxesFileName}' declares {docFormat.DocVersion}.");
      return max;
      }

   /// <summary>
   /// Die Zweck-Passage (Abschnitt '## Zweck') zu einer Zeile zusammengezogen, bis zum ersten Satzende.
   /// </summary>
   private static string PurposeSummary (string body)
      {
      Match section = PurposeSection.Match (body ?? string.Empty);
      if (!section.Success)
         return null;
      // Trimming each line after splitting on '\n' also removes '\r', so CRLF text flattens the
      // same way, and blank lines disappear. For example '\nSorts rows by key.\nKeeps ties.\n'
      // becomes 'Sorts rows by key. Keeps ties.'.
      string flattened = string.Join (" ", section.Groups[1].Value.Split ('\n').Select (line => line.Trim ()).Where (line => line.Length > 0));
      if (flattened.Length == 0)
         return null;
      Match first = FirstSentence.Match (flattened);
      // Text without a sentence end is returned whole; otherwise the example above is cut to
      // 'Sorts rows by key.'.
      return (first.Success ? first.Groups[1].Value : flattened).Trim ();
      }

   /// <summary>Liefert den Text eines App-Dokuments oder einer seiner bekannten Erweiterungen, sonst null.</summary>
   private static string TryGetText (Dictionary<string, string> texts, string globalId, string extension)
      {
      if (string.IsNullOrWhiteSpace (globalId))
         return null;
      string key = globalId;
      if (!string.IsNullOrWhiteSpace (extension))
         {
         // An unknown extension yields null even if a key of that form exists, and the globalId
         // match is ordinal.
         if (!KnownExtensions.Contains (extension, StringComparer.Ordinal))
            return null;
         key = globalId + "." + extension;
         }
      return texts.TryGetValue (key, out string text) ? text : null;
      }

   private static OaxDocFormatInfo LoadAxes (string directory, IMcpLog log)
      {
      string path = Path.Combine (directory, AxesFileName);
      if (!File.Exists (path))
         {
         log?.Warn ($"MCP app documentation: '{AxesFileName}' is missing; the vocabulary cannot be explained, which leaves a client unable to resolve an unfamiliar profile value.");
         return null;
         }

      // Comments and trailing commas are accepted; malformed JSON throws here and Load catches it.
      using (JsonDocument document = JsonDocument.Parse (File.ReadAllText (path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
         {
         JsonElement root = document.RootElement;

         List<OaxDocFormatAxisInfo> axes = new List<OaxDocFormatAxisInfo> ();
         // Each axis is added and is directly followed by one entry per member of its 'fields'
         // object, named like 'columnEffect.addsColumns'. If 'axes' is missing or not an object,
         // the list stays empty.
         if (root.TryGetProperty ("axes", out JsonElement axesElement) && axesElement.ValueKind == JsonValueKind.Object)
            foreach (JsonProperty axis in axesElement.EnumerateObject ())
               {
               axes.Add (ReadAxis (axis.Name, axis.Value));
               if (axis.Value.TryGetProperty ("fields", out JsonElement fields) && fields.ValueKind == JsonValueKind.Object)
                  foreach (JsonProperty field in fields.EnumerateObject ())
                     axes.Add (ReadAxis (axis.Name + "." + field.Name, field.Value));
               }

         return new OaxDocFormatInfo
            {
            DocVersion = ReadInt (root, "docVersion"),
            Note = ReadString (root, "note"),
            ExamplesAreNotACatalogue = ReadString (root, "examplesAreNotACatalogue"),
            Axes = axes
            };
         }
      }

   private static OaxDocFormatAxisInfo ReadAxis (string name, JsonElement element)
      {
      return new OaxDocFormatAxisInfo
         {
         Axis = name,
         Purpose = ReadString (element, "purpose"),
         Type = ReadString (element, "type"),
         NotToConfuseWith = ReadString (element, "notToConfuseWith"),
         TrueExamples = ReadStringList (element, "trueExamples"),
         Values = ReadArray (element, "values")
                   .Select (value => new OaxDocFormatValueInfo
                      {
                      Value = ReadString (value, "value"),
                      Meaning = ReadString (value, "meaning"),
                      NotToConfuseWith = ReadString (value, "notToConfuseWith"),
                      Examples = ReadStringList (value, "examples"),
                      Status = ReadString (value, "status")
                      })
                   .ToList ()
         };
      }

   /// <summary>Meldet Erweiterungs-Dateien, die kein App-Dokument deklariert.</summary>
   private static void ReportOrphans (HashSet<string> extensionFiles, HashSet<string> declaredExtensionFiles, IMcpLog log)
      {
      // Membership is tested ignoring case, so a declaration that differs only in case still
      // counts as declaring the file.
      List<string> orphans = extensionFiles.Where (name => !declaredExtensionFiles.Contains (name)).OrderBy (name => name, StringComparer.Ordinal).ToList ();
      if (orphans.Count > 0)
         log?.Warn ("MCP app documentation: extension file(s) are declared by no app document and cannot be reached: '" + string.Join ("', '", orphans) + "'.");
      }

   /// <summary>
   /// Entfernt YAML-Front-Matter und fuehrende Leerzeilen; ist keines vorhanden, wird der Text unveraendert geliefert.
   /// </summary>
   private static string StripFrontMatter (string text)
      {
      // The cheap prefix test skips the reader for plain text. After it, the first line must be
      // exactly '---' once trimmed, so '----' or '--- x' is not front matter.
      if (string.IsNullOrEmpty (text) || !text.StartsWith ("---", StringComparison.Ordinal))
         return text;

      using (StringReader reader = new StringReader (text))
         {
         string first = reader.ReadLine ();
         if (first == null || first.Trim () != "---")
            return text;

         string line;
         while ((line = reader.ReadLine ()) != null)
            {
            // Returns what follows the closing line with leading CR and LF removed; lines that
            // contain only spaces are kept.
            if (line.Trim () == "---")
               return reader.ReadToEnd ()?.TrimStart ('\r', '\n') ?? string.Empty;
            }

         // ungeschlossenes Front Matter: nichts weglassen
         return text;
         }
      }

   /// <summary>
   /// A null map and a missing key both give null, which callers treat like a blank value.
   /// </summary>
   private static string Value (Dictionary<string, string> map, string key)
      => map != null && map.TryGetValue (key, out string value) ? value : null;

   private static IEnumerable<JsonElement> ReadArray (JsonElement element, string name)
      => element.ValueKind == JsonValueKind.Object && element.TryGetProperty (name, out JsonElement value) && value.ValueKind == JsonValueKind.Array
         ? value.EnumerateArray () : Enumerable.Empty<JsonElement> ();

   /// <summary>
   /// Entries that are not strings are skipped, so ["a", 1, null] gives ["a"].
   /// </summary>
   private static List<string> ReadStringList (JsonElement element, string name)
      => ReadArray (element, name).Where (entry => entry.ValueKind == JsonValueKind.String).Select (entry => entry.GetString ()).ToList ();

   private static string ReadString (JsonElement element, string name)
      => element.ValueKind == JsonValueKind.Object && element.TryGetProperty (name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString () : null;

   /// <summary>
   /// Fractions and numbers beyond Int32, such as 2.5 or 3000000000, give 0, as do missing or
   /// non-numeric values.
   /// </summary>
   private static int ReadInt (JsonElement element, string name)
      => element.ValueKind == JsonValueKind.Object && element.TryGetProperty (name, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32 (out int number) ? number : 0;
   }
