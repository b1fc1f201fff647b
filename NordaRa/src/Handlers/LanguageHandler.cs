/*
 * Holds the application's UI text as a tree of nested classes whose public string fields carry
 * default texts, and reaches into that tree by reflection. GetValueByString follows a dotted field
 * path from AllText and returns the value it finds, or a "NoKey:" marker when the path does not
 * resolve. RegexSearchAllEntries and DoSubstitutionsAllEntriesRecursive both walk every public
 * instance field, starting from the handler itself. Each walk keeps a reference-identity visited
 * set, so a shared object is handled once and cycles end. The search collects dotted paths of
 * matching string fields, while the substitution rewrites string fields in place, turning the
 * {_AT_} placeholder into "@".
 */
using Microsoft.VisualBasic;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NordaRa.Handlers
{
    public partial class LanguageHandler
    {
        /// <summary>
        /// Fixed language code, exposed read-only through DefaultLanguage.
        /// </summary>
        private const string _defaultLanguage = "de";
        /// <summary>
        /// Placeholder that DoSubstitutionsAllEntriesRecursive() replaces with a literal "@" in
        /// every string field of the text tree.
        /// </summary>
        private const string _patternAtSign = "{_AT_}";

        /// <summary>
        /// Stays null until LoadedLanguage is first assigned a non-blank value; the setter stores
        /// it trimmed and lower-cased.
        /// </summary>
        private string _loadedLanguage;

        /// <summary>
        /// Starts empty. The property hands out this same set, so callers fill it through
        /// AvailableLanguages rather than replacing it.
        /// </summary>
        private SortedSet<string> _availableLanguages = new SortedSet<string>();

        /// <summary>
        /// Root of the text tree and the starting object for GetValueByString. As a public field it
        /// is serialized by XmlSerializer, unlike the XmlIgnore properties of this class.
        /// </summary>
        public C_AllText AllText = new C_AllText();


        /// <summary>
        /// Kept out of XML serialization, so only the text tree in AllText is written and read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string DefaultLanguage
        {
            get { return _defaultLanguage; }
        }

        
        /// <summary>
        /// Without XmlIgnore this read-write property would be serialized next to AllText.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string LoadedLanguage
        {
            get { return _loadedLanguage; }

            set
            {
                // Null or whitespace-only input is ignored and the previous value is kept.
                // Otherwise the value is compared in normalized form, so " DE " and "de" count as
                // equal; for example, " EN " is stored as "en".
                if (!string.IsNullOrWhiteSpace(value) && !string.Equals(_loadedLanguage, value.Trim().ToLower()))
                {
                    // Normalization happens here and only here, so LoadedLanguage always returns a
                    // trimmed lower-case code or null.
                    _loadedLanguage = value.Trim().ToLower();
                }

            }
        }


        /// <summary>
        /// Returns the live set, not a copy, so additions by a caller are seen by every other user
        /// of this handler.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public SortedSet<string> AvailableLanguages
        {
            get { return _availableLanguages; }
        }

        /// <summary>
        /// All state comes from field initializers, so a new instance already holds the complete
        /// default text tree.
        /// </summary>
        public LanguageHandler()
        {

        }

        /// <summary>
        /// Resolves one dotted path segment per call and recurses on the remainder. It returns null
        /// when a segment names no field, so the caller decides how to report a missing key.
        /// GetField(name) matches case-sensitively and, by default, only public fields.
        /// </summary>
        private object _GetValueByString(object poObject, string KeyNameSpace)
        {
            object oRetValue = null;
            // Only the leading segment is taken from the trimmed copy; the remainder passed to the
            // recursion is cut from the argument as given.
            string sKeyNameSpaceTotal = KeyNameSpace.Trim();
            string sKeyNameSpacePart;

            // VB InStr is 1-based and returns 0 when there is no dot, so a value greater than 0
            // means at least one more segment follows. For "Dialogs.T_TextDialog", InStr returns 8
            // and Mid(s, 1, 7) yields "Dialogs".
            if (Microsoft.VisualBasic.Strings.InStr(sKeyNameSpaceTotal, ".", CompareMethod.Binary) > 0)
            {
                // Keynamespace enthält weitere Informationen
                // Teilstring Bis zum .
                sKeyNameSpacePart = Microsoft.VisualBasic.Strings.Mid(sKeyNameSpaceTotal, 1, Microsoft.VisualBasic.Strings.InStr(sKeyNameSpaceTotal, ".", CompareMethod.Binary) - 1);
                // Unknown segment names skip the recursion and leave oRetValue null, so one bad
                // segment turns the whole path into a miss.
                if (poObject.GetType().GetField(sKeyNameSpacePart) is not null)
                {
                    // Reads the field's current value on this object. That value becomes the
                    // starting object for the rest of the path.
                    object oSubObject = poObject.GetType().InvokeMember(sKeyNameSpacePart, System.Reflection.BindingFlags.GetField, null, poObject, null);
                    // Continues after the first dot. In the "Dialogs.T_TextDialog" example,
                    // Mid(KeyNameSpace, 9) passes "T_TextDialog" to the next call.
                    oRetValue = _GetValueByString(oSubObject, Microsoft.VisualBasic.Strings.Mid(KeyNameSpace, Microsoft.VisualBasic.Strings.InStr(KeyNameSpace, ".", CompareMethod.Binary) + 1));
                }
            }
            else
            { 
                // keynamespace ist ein Abschluß, es folgt der Key oder Leerer String
                if (poObject.GetType().GetField(sKeyNameSpaceTotal) is not null)
                {
                    // The last segment may name a string field or a group field. In the second
                    // case the group object itself is returned, not a text.
                    oRetValue = poObject.GetType().InvokeMember(sKeyNameSpaceTotal, System.Reflection.BindingFlags.GetField, null, poObject, null);
                }
            }
            return oRetValue;
        }


        /// <summary>
        /// Public entry for lookups. The path starts below AllText, for example
        /// "Messages.Questions.T_SaveChanges", without the "AllText" or handler prefix.
        /// </summary>
        public object GetValueByString(string KeyNameSpace)
        {
            object oRetValue = _GetValueByString(AllText, KeyNameSpace);
            // A null result covers both an unresolved path and a string field whose value is null.
            // In either case the caller gets "NoKey:" followed by the path it asked for, never
            // null.
            if (oRetValue is null)
            {
                oRetValue = "NoKey:" + KeyNameSpace;
            }
            return oRetValue;
        }


        /// <summary>
        /// Adds to the caller's set rather than clearing it, so repeated calls accumulate paths. A
        /// null regex returns at once and leaves resultPathes untouched, even if it is null.
        /// </summary>
        public void RegexSearchAllEntries(System.Text.RegularExpressions.Regex rxLookfor, ref SortedSet<string> resultPathes)
        {
            if (rxLookfor is null)
                return;

            // Because the set is passed by ref, a set created here is handed back to the caller.
            if (resultPathes is null)
                resultPathes = new SortedSet<string>();

            // Starts at the handler itself, so every reported path begins with the type name
            // "LanguageHandler", for example "LanguageHandler.AllText.Dialogs.T_TextDialog".
            RegexSearchAllEntriesRecursive(this, rxLookfor, ref resultPathes);
        }


        /// <summary>
        /// Depth-first walk over public instance fields. Each string field whose value matches is
        /// recorded as a dotted path, and the walk descends into non-null class-typed fields.
        /// Value-type fields are neither matched nor descended into.
        /// </summary>
        private void RegexSearchAllEntriesRecursive(object obj, System.Text.RegularExpressions.Regex rxLookfor, ref SortedSet<string> resultPathes, string currentPath = "", HashSet<object> visited = null)
        {
            if (obj == null)
                return;

            if (rxLookfor is null)
                return;

            // Reference identity is used, so two distinct objects that compare as equal are both
            // visited. Only the same instance reached twice is skipped.
            if (visited == null)
                visited = new HashSet<object>(ReferenceEqualityComparer.Instance);

            // ensure resultPathes exists to avoid null reference warnings
            if (resultPathes == null)
                resultPathes = new SortedSet<string>();

            // HashSet.Add returns false for an instance already seen. That stops cycles, and a
            // shared object is reported only under the first path that reached it.
            if (!visited.Add(obj)) // zyklische Referenz verhindern
                return;

            var type = obj.GetType();

            // Only the root call arrives with an empty path, because nested calls always pass
            // fieldPath. The root therefore contributes its type name as the first segment.
            if (string.IsNullOrEmpty(currentPath))
                currentPath = type.Name;

            // Nur öffentliche Instanz-Felder betrachten
            foreach (var fieldInfo in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                string fieldName = fieldInfo.Name;
                // Builds the path before the type check, so the same dotted form serves as a
                // result entry or as the prefix for the nested walk.
                string fieldPath = $"{currentPath}.{fieldName}";
                object? fieldValue = fieldInfo.GetValue(obj);

                // Strings are checked first because string is itself a class type and would
                // otherwise go down the recursion branch.
                if (fieldInfo.FieldType == typeof(string))
                {
                    // IsMatch looks for a match anywhere in the text. A regex such as "Datei"
                    // reports every field containing that word, not only fields equal to it.
                    if (rxLookfor.IsMatch((string)(fieldInfo.GetValue(obj)!)))
                        resultPathes.Add(fieldPath);
                }
                else if (fieldValue != null && fieldInfo.FieldType.IsClass)
                {
                    // Passes the shared visited set and the extended path, so deeper results read
                    // like "...Messages.Questions.T1_DeleteFile".
                    RegexSearchAllEntriesRecursive(fieldValue, rxLookfor, ref resultPathes, fieldPath, visited);
                }
            }
        }


        /// <summary>
        /// Replaces the {_AT_} placeholder with "@" in every string field reachable from the
        /// handler, changing the texts in place. For example, "Mail{_AT_}host" becomes "Mail@host".
        /// Texts that only begin with a literal "@" stay as they are.
        /// </summary>
        public void DoSubstitutionsAllEntriesRecursive()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // TryAdd on a fresh dictionary always succeeds, so the table holds exactly this one
            // placeholder.
            dict.TryAdd(_patternAtSign, "@");
            DoSubstitutionsAllEntriesRecursive(this, dict);
        }


        /// <summary>
        /// Same depth-first walk as the regex search, but it assigns each string field back after
        /// applying every substitution. Class-typed fields are recursed into with the shared
        /// visited set, so shared or cyclic objects are rewritten only once.
        /// </summary>
        private void DoSubstitutionsAllEntriesRecursive(object obj, Dictionary<string, string> substitutions, HashSet<object>? visited = null)
        {
            if (obj == null)
                return;

            // With no substitutions there is nothing to change, so the tree is left untouched and
            // not walked at all.
            if (substitutions is null || substitutions.Count == 0)
                return;

            if (visited == null)
                visited = new HashSet<object>(ReferenceEqualityComparer.Instance);

            // A repeated instance is skipped, which also prevents a text from having the same
            // substitution applied twice.
            if (!visited.Add(obj)) // zyklische Referenz verhindern
                return;

            var type = obj.GetType();

            foreach (var fieldInfo in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                object? value = fieldInfo.GetValue(obj);

                // Must precede the class test for the same reason as in the search: string is a
                // class type.
                if (fieldInfo.FieldType == typeof(string))
                {
                    string sourceString = (string)fieldInfo.GetValue(obj);
                    // Null or whitespace-only texts skip the replacement loop but still reach the
                    // SetValue below unchanged.
                    if (!string.IsNullOrWhiteSpace(sourceString))
                    {
                        // Replacements run in dictionary enumeration order, and each one works on
                        // the output of the previous one. A value that contains another key can
                        // therefore be replaced again by a later entry.
                        foreach (string p in substitutions.Keys)
                        {
                            // Skipping blank keys matters because String.Replace throws when the
                            // text to find is empty.
                            if (!string.IsNullOrWhiteSpace(p))
                            {
                                if (sourceString.Contains(p))
                                {
                                    // A null or empty replacement value deletes every occurrence
                                    // of the key from the text.
                                    if (string.IsNullOrEmpty(substitutions[p]))
                                    {
                                        sourceString = sourceString.Replace(p, string.Empty);
                                    }
                                    else
                                    {
                                        sourceString = sourceString.Replace(p, substitutions[p]);
                                    }
                                }
                            }
                        }
                    }
                    // The field is written back whether or not anything changed, including null
                    // values.
                    fieldInfo.SetValue(obj, sourceString);
                }
                else if (value != null && fieldInfo.FieldType.IsClass)
                {
                    // Descends only into non-null class-typed fields. Value-type fields are left
                    // as they are.
                    DoSubstitutionsAllEntriesRecursive(value, substitutions, visited);
                }
            }
        }


        #region "Klasse AllText"

        public partial class C_AllText
        {
            /// <summary>
            /// Each group is built by its own initializer, so a lookup path through these fields
            /// finds a non-null object at this level of the tree.
            /// </summary>
            public C_Descriptions Descriptions = new C_Descriptions();
            public C_ToolTips ToolTips = new C_ToolTips();
            public C_AllProperties Properties = new C_AllProperties();
            public C_AllItemProperties ItemProperties = new C_AllItemProperties();
            public C_AllMessages Messages = new C_AllMessages();
            public C_AllLabels Labels = new C_AllLabels();
            public C_Dialogs Dialogs = new C_Dialogs();

            /// <summary>
            /// Flat group of string fields with no nested groups, so a lookup path into it has
            /// exactly two segments, such as "Dialogs.T_TaskDialog".
            /// </summary>
            public class C_Dialogs
            {
                public string T_TaskStartDebugger = "@Script Debugger Start";
                public string T_ProjectResultExportSetupEditor = "@Export Ergebnis Einstellungen";
                /// <summary>
                /// Every default text here begins with "@"; the substitution pass leaves that
                /// character alone because it only replaces the {_AT_} placeholder.
                /// </summary>
                public string T_ApplicationName = "@openAnalyzerX";
                public string T_LangFileIssues = "@Sprachdatei: Fehlende Lokalisierung";
                public string T_ExportBatchFile = "@Start-Datei schreiben (Batch-File)";
                public string T_ExportBatchFileSaveFile = "@Bitte Ziel-Pfad für Export-Datei wählen...";

                public string T_TextDialog = "@Text";
                public string T_RichtTextDialog = "@Text (RichText)";
                public string T_TaskDialog = "@Ausführen";
                public string T_TableLayoutEditorDialog = "@Tabellen-Layout bearbeiten";
                public string T_SystemReferenceDialog = "@System Referenz hinzufügen";
                public string T_SelectResourceFolderDialog = "@Ressource erstellen";
                public string T_SelectLanguageDialog = "@Sprache auswählen";
                public string T_ReferenceTreeDialog = "@Referenz auswählen";
                public string T_ParameterEditorDialog = "@Parameter bearbeiten";
                public string T_ParameterAssignmentDialog = "@Parameter zuordnen";
                public string T_LocalizationTableDialog = "@Lokalisierung bearbeiten";
                public string T_FunctionResultDialog = "@Ergebnis anzeigen";
                public string T_ExportAppDialog = "@Vorlage exportieren";
                public string T_DefaultSeriesTypesDialog = "@Standard Serientypen bearbeiten";
                public string T_ColumnMappingEditorDialog = "@Spalte(n) auswählen";
                public string T_ColorSettingsDialog = "@Farben bearbeiten";
                public string T_ChartLayoutEditorDialog = "@Diagramm-Layout bearbeiten";
                public string T_ChartDataEditorDialog = "@Diagramm bearbeiten";
                public string T_AssignmentEditorDialog = "@Zuweisung bearbeiten";
                public string T_AssemblyReferenceDialog = "@Projekt-Dll auswählen";
                public string T_DownloadcenterDialog = "@Download-Center";
                public string T_MaintenanceDialog = "@Wartung";
                public string T_ProxyCredentialsDialog = "@Proxy Zugangsdaten";
                public string T_TransformationScriptDialog = "@Skript bearbeiten";
                public string T_TransformationScriptCodeSnippetDialog = "@Hilfe anzeigen";
                public string T_PasswordInputDialog = "@Passwort eingeben";
                public string T_ParameterCustomizationDialog = "@Parameter anpassen";

                // MCP, Schlagworte, Signatur, Bestandsliste, Hervorhebung, Schnappschuss
                public string T_CustomerLegacyListDialog = "@Bestandsliste für Kunden";
                /// <summary>
                /// Placed after the grouping comment above, like the other entries in this group.
                /// </summary>
                public string T_ImportTableFromPDFDialog = "@Tabelle aus PDF kopieren";
            }
            public class C_Specials
            {
            }

            public partial class C_AllMessages
            {
                /// <summary>
                /// Sub-groups are created eagerly, so three-segment paths such as
                /// "Messages.Questions.T_SaveChanges" resolve once the handler exists.
                /// </summary>
                public C_Questions Questions = new C_Questions();
                public C_Errors Errors = new C_Errors();
                public C_Informations Informations = new C_Informations();
                public C_Warnings Warnings = new C_Warnings();

                /// <summary>
                /// Holds the texts for yes/no and continue questions. In every field here, the
                /// digit after "T" equals the number of composite format items such as {0} and {1}
                /// in the text, and fields starting "T_" contain none. Texts use "\r\n" for line
                /// breaks.
                /// </summary>
                public class C_Questions
                {
                    /// <summary>
                    /// The single {0} item is filled by whoever formats this text; the empty lines
                    /// around it set that value apart in the message.
                    /// </summary>
                    public string T1_LocalizationReset = "@Soll die Lokalisierung für diesen Baustein zurückgesetzt werden?\r\n\r\n'{0}'\r\n\r\nHierdurch werden alle vorhandenen Lokalisierungen für alle Sprachen gelöscht.\r\nDie Lokalisierung wird anschließend aus Basis der aktuellen Parameter neu initialisiert.\r\nFortfahren?";
                    public string T1_RemoveProjectExportResult = "@Dieses Ergebnis soll nicht mehr als Export Ergebnis verwendet werden:\r\n\r\n{0}\r\n\r\nFortfahren?";
                    public string T_SaveChanges = "@Änderungen speichern?";
                    public string T1_AddAppScriptObjectFromClipboardScriptExists = "@Der Baustein besitzt schon ein Script mit dem Bezeichner '{0}'.\r\n\r\nMöchten Sie dieses Script ersetzen?\r\n\r\nWählen Sie [Nein], wenn das Script vor dem Hinzufügen umbenannt werden soll.\r\nWählen Sie [Ja], wenn das vorhandene Script überschrieben werden soll.";
                    public string T_SaveAllScriptFilesOverwrite = "@Im Zielverzeichnis sind bereits Script-Dateien oder eine Parameter-Signaturdatei vorhanden.\r\nSollen diese Dateien überschrieben werden?\r\n\r\n[Ja] -> Vorhandene Dateien überschreiben.\r\n[Nein] -> Nur neue Dateien exportieren.\r\n[Abbrechen] -> Vorgang abbrechen.";
                    public string T1_ValueListImportSuffixMore = "@... (+{0} weitere)";
                    public string T1_ValueListImportReplace = "@Soll diese Werte-Liste ({0} Item(s)) importiert werden? Die vorhandene Liste wird hierdurch ersetzt.\r\n\r\nFortfahren?";
                    public string T1_ValueListImportAdd = "@Soll diese Werte-Liste ({0} Item(s)) importiert werden? Die vorhandene Liste wird hierdurch erweitert.\r\n\r\nFortfahren?";
                    public string T1_LocalizationTableClearColumn = "@Dieser Vorgang leert alle Inhalte der Spalte [{0}].\r\nFortfahren?";
                    public string T1_LocalizationTableCopyFromDEV = "@Dieser Vorgang kopiert alle Inhalte von Spalte [DEV] nach Spalte [{0}]\r\nHierbei werden alle vorhandenen Inhalte überschrieben.\r\nFortfahren?";
                    public string T1_LocalizationTableRemoveLanguageID = "@Die Sprach-ID [{0}] wird entfernt.\r\nFortfahren?";
                    public string T1_LocalizationTableRemoveMessageID = "@Die Message mit der ID '{0}' wird entfernt.\r\nFortfahren?";
                    public string T_RefreshViewNodeIncludeChildren = "@Möchten Sie auch die Ansicht für alle untergeordneten Knoten im Zweig aktualisieren?";
                    public string T1_DeleteAppScript = "@Soll das Skript '{0}' wirklich entfernt werden?";
                    public string T2_ClearResourceFolder = "@Das Verzeichnis (inkl. Unterverzeichnisse) enthält {1} Datei(en).\r\nMöchten Sie fortfahren und das Verzeichnis leeren?\r\n\r\n{0}";
                    public string T1_PasteResourceFiles = "@Es werden {0} Dateien eingefügt. Möchten Sie fortfahren?";
                    public string T_SelectedCellsToRessourceColumnNames = "@Die Auswahl enthält umbenannte Spalten.\r\nSollen diese Umbenennungen in der Ressource als Spaltenüberschriften verwendet werden?\r\n\r\n[Nein] - Original Spaltenüberschriften verwenden.";
                    public string T_UnlockProject = "@Das Projekt wird dauerhaft entsperrt (Passwortschutz wird entfernt).\r\nMöchten Sie fortfahren?";
                    public string T_UserSettingsChangedRestart = "@Die Änderungen an den Benutzer-Einstellungen werden erst nach dem Neustart des openAnalyzerX wirksam.\r\n\r\nMöchten Sie den openAnalyzerX nun beenden und automatisch neu starten?";
                    /// <summary>
                    /// The parts joined with + are string constants, so the field holds one
                    /// continuous text with format items {0} to {2}.
                    /// </summary>
                    public string T3_AppExportAppNameMismatchStore = "@Die App mit dieser GlobalID besitzt im AppStore einen abweichenden Namen:\r\n'{0}'" +
                            "\r\n\r\nName der App im AppStore:\r\n'{1}'" +
                            "\r\n\r\nDie App wird mit diesem Namen exportiert:\r\n'{2}'" +
                            "\r\n\r\nTrotzdem fortfahren?";
                    public string T2_AppExportAppNameNotFoundInStore = "@Es wurde keine App mit dieser GlobalID im AppStore gefunden:\r\n'{0}'" +
                            "\r\n\r\nDie App wird mit diesem Namen exportiert:\r\n'{1}'" +
                            "\r\n\r\nFortfahren?";
                    public string T1_ImportAppPackageProceed = "@Anzahl Bausteinvorlagen in der ZIP Datei: {0}\r\n\r\nMöchten Sie diese nun in den App Store importieren?";
                    public string T1_ConvertAnalysisUpdate = "@Die hinzugefügte Baustein-Ressource wurde für die aktuelle openAnalyzerX Version konvertiert:\r\n\r\n'{0}'\r\n\r\nMöchten Sie die neue Version auch in den Ressourcen aktualisieren?\r\n(Backup der Originaldatei wird erstellt.)";
                    public string T1_SearchTableStartFilterSearch = "@Die ersten {0} Zeilen wurden durchsucht.\r\nMöchten Sie die komplette Tabelle durchsuchen?";
                    public string T_ResourceFileImportOverwrite = "@Es befinden sich schon Dateien mit gleichem Namen im Zielverzeichnis.\r\nSollen diese Dateien überschrieben werden?\r\n\r\n[Ja] -> Alle Dateien überschreiben.\r\n[Nein] -> Nur neue Dateien kopieren.";
                    public string T_ResourceSaveChanges = "@Änderungen vor dem Schließen speichern?\r\n\r\n[Ja] -> Speichern und schließen\r\n[Nein] -> Verwerfen und schließen\r\n[Abbrechen] -> Editor offen lassen";
                    public string T_UnlockResource = "@Die Ressource wird dauerhaft entsperrt (Passwortschutz wird entfernt).\r\nMöchten Sie fortfahren?";
                    public string T1_ProjectConvertedBackup = "@Das Projekt wurde beim Laden konvertiert ({0}).\r\n\r\nMöchten Sie eine Sicherungskopie der Originaldatei speichern?";
                    public string T_KeepResultsInBranch = "@Im ausgewählten Zweig sind bereits Ergebnisse vorhanden.\r\nMöchten Sie diese behalten?";
                    public string T_ExecuteAppDiscardChildResults = "@Durch die Ausführung gehen Ergebnisse von Unterelementen verloren.\r\nMöchten Sie fortfahren?";
                    public string T_CopyTreeYN = "@Möchten Sie auch alle Unterelemente im Baum kopieren?";
                    public string T1_SaveFileYN = "@Möchten Sie die Änderungen in der Datei '{0}' speichern?";
                    public string T1_OverwriteExistingFileYN = "@Die Datei '{0}' existiert bereits. Möchen Sie die Datei überschreiben?";
                    public string T_DeleteSelectedElementYN = "@Möchten Sie das ausgewählte Element wirklich löschen?";
                    public string T1_DeleteTemplateYN = "@Möchten Sie die Vorlage '{0}' wirklich löschen?";
                    public string T1_ExpiredTemplateLicense = "@Die Lizenzdatei '{0}' ist abgelaufen. Möchten Sie diese Lizenz deaktivieren, damit diese Meldung nicht erneut angezeigt wird?";
                    public string T1_OverwriteExistingTemplate = "@Die Baustein-Vorlage '{0}' existiert bereits. Wollen Sie sie überschreiben?";
                    /// <summary>
                    /// Same concatenation as above, with {0} to {2} spread across separate lines of
                    /// the joined text.
                    /// </summary>
                    public string T3_OverwriteWithOlderVersion = "@Von der folgenden Baustein-Vorlage ist bereits eine neuere Version installiert:" +
                        "\r\n\r\n'{0}'" +
                            "\r\n\r\nInstallierte Version: {1}" +
                            "\r\nImportierte Version: {2}" +
                            "\r\n\r\nMöchten Sie die installierte Version wirklich durch die ältere ersetzen?";
                    public string T1_ReplaceWithTemplate = "@Möchten Sie den Baustein aktualisieren?\r\n\r\n'{0}'\r\n\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T4_ReplaceWithTemplateHigherAppVersion = "@Der Baustein '{0}' hat eine höhere Version als das Template im App-Store.\r\n\r\n[v{1}] > [v{2}]\r\nGlobalID: {3}\r\n\r\nMöchten Sie trotzdem aktualisieren?";
                    public string T1_ReplaceWithTemplateBranch = "@Möchten Sie den Baustein inkl. aller untergeordneten Bausteine im Zweig aktualisieren?\r\n\r\n'{0}'\r\n\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T_ReplaceWithTemplateBranchRoot = "@Möchten Sie alle Bausteine im Projektbaum aktualisieren?\r\n\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T1_ReplaceWithTemplateBranchGroup = "@Möchten alle untergeordneten Bausteine dieser Gruppe aktualisieren?\r\n\r\n'{0}'\r\n\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T_ReplaceAllWithTemplate = "@Möchten Sie auch alle untergeordneten Bausteine aktualisieren?\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T1_DeleteDirectory = "@Möchten Sie das Verzeichnis löschen?\r\n\r\n{0}\r\n\r\nDateien und Verzeichnisse, die sich in diesem Verzeichnis befinden werden ebenfalls gelöscht.\r\n\r\n!Achtung! Die Dateien werden endgültig aus dem Dateisystem gelöscht.\r\nDieser Schritt kann nicht rückgängig gemacht werden.";
                    public string T1_DeleteFile = "@Möchten Sie die Datei löschen?\r\n\r\n{0}\r\n\r\n!Achtung! Die Datei wird endgültig aus dem Dateisystem gelöscht.\r\nDieser Schritt kann nicht rückgängig gemacht werden.";
                    public string T2_DeleteFilesFolders = "@Möchten Sie die {1} ausgewählten Dateien/Verzeichnisse löschen?\r\n\r\n{0}\r\n\r\n!Achtung! Die Dateien werden endgültig aus dem Dateisystem gelöscht.\r\nDieser Schritt kann nicht rückgängig gemacht werden.";
                    public string T1_RemoveRootFolder = "@Möchten Sie den Verweis auf das Verzeichnis aus dem Ressourcenpool entfernen?\r\n\r\n{0}\r\n\r\nDas Verzeichnis selber und die darin enthaltenen Dateien werden dabei NICHT aus dem Dateisystem gelöscht.";
                    public string T2_RemoveRootFolders = "@Möchten Sie die Verweise auf die {1} ausgewählten Verzeichnisse aus dem Ressourcenpool entfernen?\r\n\r\n{0}\r\n\r\nDie Verzeichnisse selber und die darin enthaltenen Dateien werden dabei NICHT aus dem Dateisystem gelöscht.";
                    public string T1_UpdateNotifierProxyLogin = "@Der Proxyserver verlangt eine Anmeldung{0}Möchten Sie nun die Zugangsdaten eingeben?";
                    public string T_RunLicenseSetup = "@Wollen Sie die Lizenzen automatisch installieren?\r\n\r\nWenn JA, dann wählen Sie das Verzeichnis aus, in dem sich die Lizenzen (Programm-, und Bausteinlizenzen) befinden.";
                    public string T2_ExecuteMissingDependencies = "@Für die Ausführung des Bausteins {0} werden Ergebnisse der Bausteine '{1}' benötigt. Wollen Sie diese Ausführen?";
                    public string T_ResetAllTemplates = "@Wollen Sie alle Baustein-Vorlagen auf die Werkseinstellung zurücksetzen?";
                    public string T_ImportTableLayoutStore = "@Durch den Import einer Table-Layout [Store] Datei wird der aktuelle [Store] Inhalt ersetzt.\r\nTrotzdem fortfahren?";
                    public string T_ClearTableLayout = "@Dieser Vorgang erzeugt ein leeres Tabellen-Layout.\r\nTrotzdem fortfahren?";
                    public string T_RestoreTableLayout = "@Dieser Vorgang setzt das aktuelle Tabellen-Layout zurück. Hierdurch wird die Layout-Übernahme vom Vorgänger-Knoten wieder aktiviert.\r\nTrotzdem fortfahren?";
                    public string T_ResetColumns = "@Dieser Vorgang setzt alle Layout-Informationen (Name, Farbe, Format, Sichtbarkeit) für alle Spalten in der Tabelle zurück. Trotzdem fortfahren?";
                    public string T_ResetOrder = "@Dieser Vorgang setzt die Reihenfolge aller Spalten in der Tabelle auf die ursprüngliche Sortierung zurück. Trotzdem fortfahren?";
                    public string T_ResetWidth = "@Dieser Vorgang setzt die Spaltenbreite aller Spalten in der Tabelle zurück. Trotzdem fortfahren?";
                    public string T_PDFImportClearGfx = "@Markierten Tabellenbereich und alle Spalten- und Zeilen-Trenner löschen?";
                    public string T_PDFImportDiscardColSep = "@Alle Spalten-Trenner entfernen?";
                    public string T_PDFImportDiscardRowSep = "@Alle Zeilen-Trenner entfernen?";
                    public string T_PDFImportDiscardRowColSep = "@Alle Spalten- und Zeilen-Trenner entfernen?";
                    public string T1_ResTableEditor_DelCol = "@Es werden [{0}] Spalten gelöscht. Fortfahren?";
                    public string T1_ResTableEditor_DelRow = "@Es werden [{0}] Zeilen gelöscht. Fortfahren?";
                    public string T_ResTableEditor_ClearTable = "@Dieser Vorgang leert den kompletten aktuellen Tabelleninhalt (Zeilen und Spalten).\r\n\r\nFortfahren?";
                    public string T_ResTableEditor_ClearComment = "@Dieser Vorgang leert das Textfeld für den Kommentar.\r\n\r\nFortfahren?";
                    public string T1_ResTableEditor_UndoAll = "@Dieser Vorgang macht alle [{0}] bisherigen Arbeitsschritte rückgängig.\r\n\r\nFortfahren?";
                    public string T_PDFImportLoadTableTemplate = "@Durch das Laden eines Tabellen-Templates werden der aktuell markierte Tabellenbereich, sowie alle Spalten- und Zeilen-Trenner verworfen.\r\n\r\nFortfahren?";
                    public string T_ResetProxyCredentials = "@Proxy-Benutzername und -Passwort zurücksetzen?\r\n\r\nHierdurch werden die gespeicherten Proxy-Anmeldeinformationen gelöscht.";
                    public string T_SaveProxyCredentialsWithoutTest = "@Die Zugangsdaten wurden geändert, aber nicht geprüft.\r\n\r\nMöchten Sie die geänderten Zugangsdaten trotzdem speichern?";

                    // MCP, Schlagworte, Signatur, Bestandsliste, Hervorhebung, Schnappschuss
                    public string T1_KeywordsClear = "@Sollen alle {0} Schlagworte gelöscht werden?";
                    /// <summary>
                    /// Two format items: {0} appears in the first sentence and {1} after the blank
                    /// line.
                    /// </summary>
                    public string T2_KeywordsImportAdd = "@{0} Schlagworte aus der Zwischenablage hinzufügen?\r\n\r\n{1}";
                    public string T3_KeywordsImportReplace = "@Die {1} vorhandenen Schlagworte durch {0} Schlagworte aus der Zwischenablage ersetzen?\r\n\r\n{2}";
                    public string T1_SnapshotRestore = "@Das Projekt auf den Schnappschuss vom {0} zurücksetzen?\r\n\r\nSeitdem vorgenommene Änderungen und die Ergebnisse gehen verloren.";
                }

            }
        }

        #endregion
    }
}
