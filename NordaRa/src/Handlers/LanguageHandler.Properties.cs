/*
 * Holds German interface texts as public string fields, grouped in nested classes under
 * LanguageHandler.C_AllText: labels for item values and properties, longer help texts, and the
 * wording of the filter-criteria export. No logic runs here. C_AllItemProperties and
 * C_AllProperties create their text holders through field initializers, so constructing the outer
 * object gives a filled set without further calls. A consumer picks a holder and then a field,
 * such as DisplayName.T_Language next to Description.T_Language. The T, T1, T2 and T3 prefixes
 * track how many format arguments a string needs, and every value keeps a leading '@' that nothing
 * here removes.
 */
using System;

namespace NordaRa.Handlers
{
    public partial class LanguageHandler
    {
        public partial class C_AllText
        {
            // ### Item Properties ### //
            public class C_AllItemProperties
            {
                /// <summary>
                /// The field initializer creates one texts instance per owning object.
                /// </summary>
                public C_ItemNames ItemNames = new C_ItemNames();
                /// <summary>
                /// Empty class with no texts.
                /// </summary>
                public class C_GroupNames { }
                /// <summary>
                /// Texts for item properties, as distinct from C_AllProperties below.
                /// </summary>
                public class C_ItemNames
                {
                    /// <summary>
                    /// Both item texts are plain T_ labels without placeholders, so they can be
                    /// shown as they are. The fields are public and not readonly, so any code
                    /// holding a C_ItemNames can replace a text for that one instance only.
                    /// </summary>
                    public string T_RecordCount = "@Anzahl Datensätze";
                    public string T_Duration = "@Laufzeit";
                }
            }

            // ### Properties ### //
            public class C_AllProperties
            {
                /// <summary>
                /// Display names and descriptions live in separate nested classes. A property can
                /// have an entry in both, under the same T_ field name in each.
                /// </summary>
                public C_DisplayName DisplayName = new C_DisplayName();
                /// <summary>
                /// Matching by name holds for only some entries. T_Language and the T_Override
                /// texts match, but most parameter help texts use a T_Parameter prefix, and the
                /// table-search help texts start with T2_ rather than T_. A lookup with a label's
                /// exact field name therefore does not find those help texts.
                /// </summary>
                public C_Description Description = new C_Description();


                /// <summary>
                /// Empty class with no texts.
                /// </summary>
                public class C_Category { }
                /// <summary>
                /// Property labels. Field names carry a T prefix, or Tn where the text takes n
                /// format arguments. Every value starts with "@", and the "@" appears only inside
                /// the strings.
                /// </summary>
                public class C_DisplayName
                {
                    // MISC

                    public string T_Misc = "@Sonstiges";
                    /// <summary>
                    /// T_Language has a field of the same name in C_Description, so the label and
                    /// its help text can be fetched with one name.
                    /// </summary>
                    public string T_Language = "@Sprache";

                    /// <summary>
                    /// This group labels the user settings that can replace System-Config values.
                    /// According to the matching help text in C_Description,
                    /// T_EnableSystemSettingsOverride switches all of these replacements on or off
                    /// together.
                    /// </summary>
                    public string T_TableSearch = "@Suche (Tabellen-Ergebnisse)";
                    public string T_SystemSettingsOverride_Web = "@Benutzerdefinierte Web-Features";
                    public string T_SystemSettingsOverride_ProjectDir = "@Benutzerdefiniertes Projekt-Verzeichnis";
                    public string T_SystemSettingsOverride_CustomDB = "@Benutzerdefiniertes Datenbank-Verzeichnis";
                    public string T_SystemSettingsOverride = "@System-Config Variablen überschreiben";
                    public string T_EnableSystemSettingsOverride = "@Benutzer-Einstellungen anwenden";
                    /// <summary>
                    /// The T_OverrideEnable labels name options, and the T_Override...Dir labels
                    /// name the paths those options activate. C_Description holds a help text for
                    /// every one of these under the same field name.
                    /// </summary>
                    public string T_OverrideEnableCustomDatabaseRoot = "@Benutzerdefiniertes Datenbank-Verzeichnis verwenden";
                    public string T_OverrideEnableInitialProjectRoot = "@Benutzerdefiniertes Initialverzeichnis für Projekte verwenden";
                    public string T_OverrideEnableWebfeatures = "@Web-Features aktivieren";
                    public string T_OverrideAutoInstallAppsOnStartup = "@Neue Bausteine bei Programmstart automatisch installieren";
                    public string T_OverrideAutoUpdateAppsOnStartup = "@Bausteine bei Programmstart automatisch aktualisieren";
                    public string T_OverrideCustomDatabaseRootDir = "@Pfad: Benutzerdefiniertes Datenbank-Verzeichnis";
                    public string T_OverrideInitialProjectRootDir = "@Pfad: Initialverzeichnis für Projekte";
                    /// <summary>
                    /// This plain T_ label and the next one pair with the help texts
                    /// T2_TableSearchMaxDataRows and T2_TableSearchFetchRowPageSize. Those help
                    /// texts need two format arguments, and these labels need none.
                    /// </summary>
                    public string T_TableSearchMaxDataRows = "@Max. Anzahl durchsuchbarer Zeilen";
                    public string T_TableSearchFetchRowPageSize = "@Paketgröße für das Laden von weiteren Daten (Anzahl Zeilen)";

                    /// <summary>
                    /// These general labels serve several kinds of objects. T_Description here is a
                    /// label field and has nothing to do with the separate C_Description class.
                    /// </summary>
                    public string T_ID = "@ID";
                    /// <summary>
                    /// The '(DEV)' suffix is part of the displayed text.
                    /// </summary>
                    public string T_TemplateName = "@Template Name (DEV)";
                    public string T_TemplateLanguageID = "@Template Sprach-ID";
                    public string T_LocalID = "@Lokale ID";
                    public string T_VersionNr = "@Versionsnummer";
                    public string T_Description = "@Beschreibung";
                    public string T_Groups = "@Gruppen";
                    public string T_FileFilter = "@Dateifilter";

                    public string T_SettingsVersion = "@Version";
                    public string T_SettingsMajorVersion = "@Major Version";
                    public string T_SettingsMinorVersion = "@Minor Version";
                    public string T_SettingsVersionDescription = "@Versionsbeschreibung";

                    public string T_SettingsMinRequiredApplicationVersion = "@Minimal benötigte Programmversion";
                    public string T_OSCompatibility = "@OS Kompatibilität";

                    /// <summary>
                    /// Unlike most labels, this value is English text after the '@'.
                    /// </summary>
                    public string T_GenericUpdatePattern = "@Generic Update Pattern";

                    /// <summary>
                    /// The two culture labels separate the culture of the running application from
                    /// the culture stored with a project. Neither takes format arguments.
                    /// </summary>
                    public string T_AppRuntimeCultureInfoName = "@Sprachkultur (App Runtime)";
                    public string T_ProjectCultureInfoName = "@Sprachkultur (Projekt)";
                    public string T_ProjectWorkingDirectory = "@Arbeitsverzeichnis (Projekt CWD)";
                    public string T_CreatedUnderProgramVersion = "@Erzeugt/Gespeichert mit Programmversion";
                    public string T_ProjectDatabasePath = "@Projekt-Datenbank Pfad";
                    public string T_ProjectFilePath = "@Projektdatei Pfad";

                    /// <summary>
                    /// This label and T_SettingsMinRequiredApplicationVersion both name a minimum
                    /// program version, with different wording. They are independent fields.
                    /// </summary>
                    public string T_MinimalProgramVersionRequired = "@Benötigte Programmversion (Ausführung)";

                    public string T_LastSaveUserName = "@Zuletzt gespeichert von";
                    public string T_LastSaveDateTime = "@Zeitpunkt letzte Speicherung";


                    public string T_TemplateLicenseVendorCompanyName = "@Hersteller";

                    public string T_Name = "@Name";
                    public string T_CurrDisplayName = "@Anzeigename";
                    public string T_Keywords = "@Schlagworte";
                    public string T_LocalizationLanguageIDs = "@Lokalisierung (Sprachen)";
                    public string T_LocalizationComplete = "@Lokalisierung vollständig?";
                    public string T_TutorialUrl = "@Video Tutorial";

                    /// <summary>
                    /// From here to T_PlausibilityFunction the labels name parameter settings.
                    /// C_Description explains most of them under T_Parameter names with different
                    /// wording, for example T_MaxValues against T_ParameterMaxAssignments.
                    /// </summary>
                    public string T_Parameters = "@Parameter";
                    public string T_Text = "@Text";
                    public string T_ProgressSteps = "@Anzahl Arbeitsschritte";
                    public string T_ElementDescription = "@Elementbeschreibung";
                    public string T_Optional = "@Optional";
                    public string T_MaxValues = "@Max. Anzahl an zugeordneten Werten";
                    public string T_CanBeReferenced = "@kann Referenz sein";
                    public string T_MustBeReferenced = "@muss Referenz sein";
                    public string T_ListItemsMustBeReferenced = "@muss Referenz sein (Listen Einträge)";
                    public string T_MinColumns = "@Min. Spalten auswählbar";
                    public string T_MaxColumns = "@Max. Spalten auswählbar";
                    public string T_CanFilter = "@kann Filtern";
                    public string T_CanAggregate = "@kann Aggregieren";
                    public string T_CanSort = "@kann Sortieren";
                    public string T_IsImportMapping = "@Ist Import Mapping";
                    public string T_FileMustExist = "@Datei muss existieren";
                    public string T_FolderOnly = "@Verzeichnis auswählen";
                    /// <summary>
                    /// This labels the list that C_Description.T_ParameterValueList tells users to
                    /// enter as values separated by ';'.
                    /// </summary>
                    public string T_ValueList = "@Auswahlliste";
                    public string T_ValueListOnly = "@Nur Werte aus Auswahlliste erlauben";
                    public string T_ValueListFunction = "@Funktionsname der Listenfunktion";
                    public string T_DataType = "@Datentyp";
                    public string T_AllowDecimal = "@Kommazahlen erlauben";
                    public string T_EditorFormatMask = "@Formatierungsmaske für Editor";
                    /// <summary>
                    /// T_DefaultValue and T_OptionalValue label two different values. By their help
                    /// texts, the first fills in a value after assignment, and the second applies
                    /// when an optional parameter is left unassigned.
                    /// </summary>
                    public string T_DefaultValue = "@Standard Wert";
                    public string T_OptionalValue = "@optionaler Wert";
                    public string T_DefaultLayout = "@Standard Layout";
                    public string T_AssignmentHelper = "@Zuordnungshilfe";
                    public string T_UseDefaultValue = "@Standard Wert verwenden";
                    public string T_UseAssignmentHistory = "@Zuordnungs Historie verwenden";
                    public string T_UseContextValue = "@Kontextbezogenen Zuordnung verwenden";
                    public string T_Private = "@Privat";
                    public string T_PlausibilityFunction = "@Plausibilisierungs-Funktion";

                    public string T_LicenseBinding = "@Lizenzbindung";

                    public string T_LastExecuted = "@Zuletzt ausgeführt";
                    public string T_LastExecutedBy = "@Zuletzt ausgeführt von";
                    /// <summary>
                    /// These two labels match in subject C_Description.T_ParameterPatterns and
                    /// C_Description.T_CodeSnippet. Only T_CodeSnippet uses the same field name in
                    /// both classes.
                    /// </summary>
                    public string T_Patterns = "@Syntax Patterns";
                    public string T_CodeSnippet = "@Code Snippets";


                    public string T_Path = "@Pfad";
                    public string T_Criteria = "@Kriterien";
                    /// <summary>
                    /// Suffix with one argument that is added after a criterion label. It starts
                    /// with a space so that it can be appended directly, as in "Kriterien
                    /// (Parameter 'X')".
                    /// </summary>
                    public string T1_CriteriaParameterSuffix = "@ (Parameter '{0}')";
                    /// <summary>
                    /// Base name for the exported filter-criteria report.
                    /// </summary>
                    public string T_FiltercriteriaExportInitName = "@FilterkriterienReport";
                    public string T_FiltercriteriaExportTimeStamp = "@Zeitstempel";
                    public string T_FiltercriteriaExportAppId = "@App-ID";
                    public string T_FiltercriteriaExportAppVersion = "@Version";
                    public string T_FiltercriteriaExportHtmlBodyTitle = "@Filterkriterien Report";
                    public string T_FiltercriteriaExportHtmlCriteria = "@Filterkriterien";
                    public string T_FiltercriteriaExportHtmlResultTile = "@Ergebnisse (Tabellen)";
                    public string T_FiltercriteriaExportHtmlResultTableName = "@Name";
                    /// <summary>
                    /// This row-count heading is fixed text. The plain-text result line
                    /// T2_ExportFilterCriteriaTxtResult instead takes the count as its second
                    /// argument.
                    /// </summary>
                    public string T_FiltercriteriaExportHtmlResultTableRowCount = "@Anzahl Zeilen";
                    /// <summary>
                    /// Positional text template for the header of the plain-text filter-criteria
                    /// export: {0} is the project name, {1} the version number, {2} the project
                    /// path and {3} the timestamp. The lines are separated by \r\n, so the output
                    /// uses Windows line breaks.
                    /// </summary>
                    public string T3_ExportFilterCriteriaTxtHeader = "@Filterkriterien Report\r\n\r\nProjektname: {0}\r\n\r\nVersionsnummer: {1}\r\nProjektpfad: {2}\r\nZeitstempel: {3}";
                    /// <summary>
                    /// This takes one argument, the path, and renders as "Pfad: C:\x".
                    /// </summary>
                    public string T1_ExportFilterCriteriaTxtPath = "@Pfad: {0}";
                    /// <summary>
                    /// Unlike T_ExportFilterCriteriaTxtResults on the next line, this heading has
                    /// no trailing colon.
                    /// </summary>
                    public string T_ExportFilterCriteriaTxtCriteria = "@Filterkriterien";
                    public string T_ExportFilterCriteriaTxtResults = "@Ergebnisse:";
                    /// <summary>
                    /// Result line with two arguments: {0} is the table name and {1} the row count.
                    /// For example, it renders as "Tabelle 'A' = 12 Zeilen".
                    /// </summary>
                    public string T2_ExportFilterCriteriaTxtResult = "@Tabelle '{0}' = {1} Zeilen";
                    /// <summary>
                    /// T_Signature has no field of the same name in C_Description.
                    /// </summary>
                    public string T_Signature = "@Signatur";
                }

                /// <summary>
                /// Longer help texts for properties. Entries whose field name starts with T2_
                /// expect two format arguments.
                /// </summary>
                public class C_Description
                {
                    /// <summary>
                    /// The help texts for the two startup options differ only in what is
                    /// downloaded: updates for installed modules, or new modules. Both name the
                    /// application inside the string, so renaming it means editing each text.
                    /// </summary>
                    public string T_OverrideAutoUpdateAppsOnStartup = "@Wenn Sie diese Option aktivieren, wird der openAnalyzerX beim Start versuchen, verfügbare Baustein-Updates herunterzuladen und zu installieren.";

                    public string T_OverrideAutoInstallAppsOnStartup = "@Wenn Sie diese Option aktivieren, wird der openAnalyzerX beim Start versuchen, neue Bausteine automatisch herunterzuladen und zu installieren.";

                    /// <summary>
                    /// The &lt;...&gt; tokens name System-Config keys. They are literal text and
                    /// are not format placeholders.
                    /// </summary>
                    public string T_OverrideEnableWebfeatures = "@Wenn Sie diese Option aktivieren, wird die Einstellung <EnableWebfeatures> aus der System-Config überschrieben.\r\nDie Einstellung <EnableWebfeatures> steuert, ob der openAnalyzerX Online-Features wie zB. das Download-Center für Updates vewenden darf.";
                    /// <summary>
                    /// The last sentence says that an empty path falls back to the
                    /// InitialProjectRootDir value from the System-Config.
                    /// </summary>
                    public string T_OverrideInitialProjectRootDir = "@Hier können Sie ein Verzeichnis festlegen, welches beim Laden eines neuen openAnalyzerX Projekts für die Dateiauswahl geöffnet werden soll.\r\nWenn Sie hier kein Verzeichnis angeben, wird das <InitialProjectRootDir> aus der System-Config verwendet.";
                    public string T_OverrideEnableInitialProjectRoot = "@Wenn Sie diese Option aktivieren, wird beim Laden eines neuen openAnalyzerX Projekts immer das unten definierte Verzeichnis geöffnet für die Dateiauswahl.";
                    /// <summary>
                    /// This text warns about free disk space because project runs can produce large
                    /// amounts of data. It names CustomDatabaseRootDir as the fallback when no path
                    /// is given.
                    /// </summary>
                    public string T_OverrideCustomDatabaseRootDir = "@Hier können Sie ein Verzeichnis festlegen, welches für die Datenbank-Verzeichnisse der geöffneten openAnalyzerX Projekte verwendet werden soll.\r\nBitte beachten Sie bzgl. freiem Speicherplatz, dass für manche openAnalyzerX Projekte große Datenmengen bei der Ausführung anfallen können.\r\nWenn Sie hier kein Verzeichnis angeben, wird das <CustomDatabaseRootDir> aus der System-Config verwendet.";
                    /// <summary>
                    /// The \r\n sequences split the help text into separate lines.
                    /// </summary>
                    public string T_OverrideEnableCustomDatabaseRoot = "@Wenn Sie diese Option aktivieren, werden die Datenbank-Verzeichnisse für geöffnete openAnalyzerX Projekte NICHT neben der Projektdatei angelegt.\r\nNutzen Sie diesen Option, wenn Ihre Projekte zB. auf einem Netzlaufwerk gespeichert sind und Sie für die Datenbank-Verzeichnisse ein (schnelleres) lokales Laufwerk nutzen möchten.\r\nHierdurch können Sie die Performance bei der Projekt-Ausführung erheblich steigern.";
                    /// <summary>
                    /// This help text refers to override values shown 'below'. That describes the
                    /// order of fields in whatever view lists them, and nothing in this class sets
                    /// that order.
                    /// </summary>
                    public string T_EnableSystemSettingsOverride = "@Diese Checkbox steuert, ob vorhandene System-Config Variablen generell mit den unten aufgeführten Werten aus der User-Config überschrieben werden.";

                    /// <summary>
                    /// Text shown with two format arguments. {0:N0} and {1:N0} are the minimum and
                    /// the maximum row limit, written with group separators and no decimals under
                    /// the formatting culture. For example, 1000 becomes "1.000" under German
                    /// culture. Any caller must supply both arguments, or string.Format throws a
                    /// FormatException.
                    /// </summary>
                    public string T2_TableSearchMaxDataRows = "@Dieser Wert N definiert, wieviele Zeilen einer Ergebnis-Tabelle über die Suchfunktion (CTRL+F) durchsucht werden dürfen.\r\nDas Suchen und das Markieren der Treffer wird auf die ersten N Zeilen der Tabelle eingegrenzt.\r\nMinimalwert: {0:N0}, Maximalwert: {1:N0}";
                    /// <summary>
                    /// This takes the same two arguments as T2_TableSearchMaxDataRows: {0} is the
                    /// minimum and {1} the maximum page size, both formatted as N0.
                    /// </summary>
                    public string T2_TableSearchFetchRowPageSize = "@Dieser Wert N definiert, wieviele Datenzeilen einer Ergebnis-Tabelle als nächstes Datenpaket nachgeladen werden dürfen, wenn für die Suchfunktion (CTRL+F) weitere Zeilen geladen werden müssen.\r\nMinimalwert: {0:N0}, Maximalwert: {1:N0}";



                    public string T_Language = "@Bitte wählen Sie hier eine Sprache für die openAnalyzerX Oberfläche aus.";
                    /// <summary>
                    /// The rule in this text that parameter names must be unique is only wording.
                    /// No code in this class checks it.
                    /// </summary>
                    public string T_ParameterName = "@Name des Parameters. Parameternamen müssen eindeutig sein!";
                    /// <summary>
                    /// The text says that when no parameter text is given, the parameter name is
                    /// shown instead.
                    /// </summary>
                    public string T_ParameterText = "@Geben Sie den Text ein, der bei der Parameterzuordnung angezeigt werden soll. Ist kein Text vorhanden wird der Parametername angezeigt";
                    public string T_ParameterDescription = "@Geben Sie die Beschreibung des Parameters an";
                    public string T_ParameterElementDescription = "@Geben Sie die Beschreibung der Array Elemente an. nur nötig wenn der Parameter mehrere Assignments unterstützt";
                    public string T_ParameterIsOptional = "@Geben Sie an ob dem Parameter ein Wert zugeordnet werden muss";
                    public string T_ParameterMaxAssignments = "@Geben Sie an, wieviele Werte dem Parameter maximal zugeordnet werden dürfen";
                    public string T_ParameterCanReference = "@Kann dieser Parameter durch referenzieren eines Wertes zugewiesen werden?";
                    public string T_ParameterMustReference = "@Muss dieser Parameter durch referenzieren eines Wertes zugewiesen werden?";
                    public string T_ParameterListItemsMustBeReferenced = "@Müssen die Listen-Elemente dieses Parameters durch referenzieren eines Wertes zugewiesen werden?";
                    /// <summary>
                    /// T_ParameterMinColumns and T_ParameterMaxColumns describe a lower and an
                    /// upper bound. Nothing here keeps the minimum at or below the maximum.
                    /// </summary>
                    public string T_ParameterMinColumns = "@Geben Sie an, wie viele Spalten mindestens ausgewählt werden müssen";
                    public string T_ParameterMaxColumns = "@Geben Sie an, wie viele Spalten maximal ausgewählt werden können";
                    public string T_ParameterCanFilter = "@Geben Sie an, ob Sie Filtereintellungen für Tabellenspalten angeben wollen";
                    public string T_ParameterCanAggregate = "@Geben Sie an, ob Sie Aggregateinstellungen für Tabellenspalten angeben wollen";
                    public string T_ParameterIsImportMapping = "@Wird dieses Spaltenmapping für den Import einer Tabelle verwendet";
                    /// <summary>
                    /// The text gives a module's output file as an example of a file that need not
                    /// exist yet.
                    /// </summary>
                    public string T_ParameterFileMustExist = "@Geben Sie an, ob die Datei existieren muss. Wenn es sich bei der angegebenen Datei um eine Ausgabe des Bausteins handelt muss sie z.B. nicht existieren";
                    /// <summary>
                    /// The example filter 'Textdatei|*.txt' uses the pipe-separated
                    /// description|pattern syntax of the Windows Forms FileDialog.Filter property.
                    /// </summary>
                    public string T_ParameterFileFilter = "@Geben Sie Filter für Dateiendungen an. Beispiel für Filter auf Textdateien 'Textdatei|*.txt'. Wird kein Filter angegeben können alle Dateien ausgewählt werden";
                    public string T_ParameterFolderOnly = "@Wählen Sie aus, ob ein ganzes Verzeichnis statt einer Datei ausgewählt werden soll.";
                    /// <summary>
                    /// The text tells users to separate the values of a list with ';'.
                    /// </summary>
                    public string T_ParameterValueList = "@Geben Sie Werte durch ';' getrennt an, die bei der Parameterzuordnung zu Verfügung stehen sollen";
                    /// <summary>
                    /// This text and T_ParameterValueList describe the same list. One covers the
                    /// values themselves, the other whether input is limited to them.
                    /// </summary>
                    public string T_ParameterValueListOnly = "@Sollen nur die Werte aus der Auswahlliste bei der Parameterzuordnung erlaubt sein?";
                    /// <summary>
                    /// By this text, the entry is the name of a script function that returns a list
                    /// of values, not the values themselves.
                    /// </summary>
                    public string T_ParameterValueFunction = "@Geben Sie optional einen Namen einer Funktion im Baustein Skript an, dass eine Liste an Werten zurückgibt";
                    public string T_ParameterColumnType = "@Welche Spaltenarten dürfen ausgewählt werden?";
                    public string T_ParameterDefaultValue = "@Vorbelegung des Wertes nach dem Zuordnen";
                    public string T_ParameterOptionalValue = "@Der Wert den dieser Parameter annehmen soll wenn er optional ist und nicht zugeordnet wurde";
                    /// <summary>
                    /// For column mappings, the text gives the default as the first result table of
                    /// the preceding module, not a value the user picks.
                    /// </summary>
                    public string T_ParameterUseDefaultValue = "@Für diesen Parameter Standardwerte aktivieren. Den Standardwert können Sie selbst bestimmen. Bei Spaltenmappings ist der Standard Wert die erste Ergebnistabelle des vorherigen Bausteins";
                    public string T_ParameterUseAssignmentHistory = "@Für diesen Parameter die Zuordnugshistorie aktivieren";
                    public string T_ParameterUseContextValue = "@Dieser Parameter kann durch Werte vorbelegt werden, wenn der Baustein über das Kontextmenü auf einer Ergebnistabelle eingefügt wurde";
                    public string T_ParameterPlausibilityFunction = "@Geben Sie einen Funkton aus dem Baustein Skript an, die den eingegebenen Parameter-Wert auf seine Plausibilität überprüft";
                    public string T_ParameterAllowDecimal = "@Sind Kommazahlen erlaubt?";
                    /// <summary>
                    /// By this text, the format mask only changes how numbers are displayed in the
                    /// editor during input, for example decimal places and thousands separators.
                    /// </summary>
                    public string T_ParameterEditorFormatMask = "@Hier können Sie eine Formatmaske für numerische Werte eintragen, welche dann im Editor während der Eingabe die Zahlenwerte für die Anzeige formatiert (zB. Anzahl Nachkommastellen, Tausender-Trennzeichen, etc.).";
                    /// <summary>
                    /// The text describes regular-expression patterns paired with syntax styles,
                    /// used for highlighting in the editor.
                    /// </summary>
                    public string T_ParameterPatterns = "@Definieren Sie hier Regex Patterns und Syntax Styles für das Syntax Highlighting im Editor.";
                    /// <summary>
                    /// 'DisplayValue' and 'Value' are the literal member names that the text refers
                    /// to, so they appear unchanged.
                    /// </summary>
                    public string T_CodeSnippet = "@Definieren Sie hier Code-Beispiele für die Funktionen in der Auswahlliste. 'DisplayValue' enthält den gewünschten Inhalt.\r\n'Value' muss dann einem 'Value' aus der Funktions-Auswahlliste entsprechen, damit der Inhalt einer Funktion zugeordnet werden kann.";
                }
            }
        }
    }
}
