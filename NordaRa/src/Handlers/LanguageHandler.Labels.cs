/*
 * Supplies the built-in German wording for menus, dialog titles, status lines and command-line
 * output as string fields of the nested class LanguageHandler.C_AllText.C_AllLabels. The code has
 * no methods and no static state. Each field is an instance field whose initializer runs when a
 * C_AllLabels object is built, so a new instance starts with these German texts and holds its own
 * set of references. The fields are loosely grouped by area: headless export, speed test,
 * localization editor, splash screen, PDF import, resource tables, charts, table layouts, log
 * viewer and the MCP run-through dialog. Texts that contain {n} are format templates filled in by
 * callers; the others are shown as they stand.
 */
namespace NordaRa.Handlers
{
    public partial class LanguageHandler
    {
        public partial class C_AllText
        {
            /// <summary>
            /// Default German texts for labels, menus, dialogs and console output. Every member is
            /// a public, writable instance field rather than a const or readonly one, because
            /// loaded language files replace these values at run time, and a const is fixed at
            /// compile time. An override has to match a field's name and its placeholder layout, so
            /// renaming a field or changing which {n} indices it uses affects every language file
            /// that supplies it. In names starting with T1_ to T4_, the digit matches the number of
            /// {n} arguments the text uses, with the exceptions noted at those fields.
            /// String.Format throws a FormatException when a text refers to an index beyond the
            /// supplied arguments, so an override must not add placeholders the default lacks. A
            /// literal brace in a formatted text must be written {{ or }}. Names ending in an
            /// underscore have text ending in "..."; the reverse does not hold, e.g. T_EditIcon.
            /// Line breaks are written as "\r\n".
            /// </summary>
            public class C_AllLabels
            {


                /// <summary>
                /// Option text for compressing exported output. The archive format is written in
                /// parentheses inside the text itself, so a translation has to carry the ZIP tag
                /// over by hand.
                /// </summary>
                public string T_CompressAfterExport = "@Nach Export komprimieren (ZIP)";
                /// <summary>
                /// First of two progress texts for preparing and then starting a debugging session.
                /// Neither takes an argument, so formatting either one with String.Format returns
                /// the text unchanged.
                /// </summary>
                public string T_StartDebuggerStepPrepare = "@Debugging Session wird vorbereitet...";
                /// <summary>
                /// The program name is written literally into this text rather than passed as an
                /// argument. A translation therefore has to copy it over exactly, and a change of
                /// name means editing every language file that overrides this field.
                /// </summary>
                public string T_StartDebuggerStepStart = "@Starte openAnalyzerX Debugger Prozess...";

                /// <summary>
                /// Forms a pair with T_TextDialogFileImportContentEnd to frame the imported file
                /// content.
                /// </summary>
                public string T_TextDialogFileImportContentStart = "@==== Inhalt START ================";
                /// <summary>
                /// Closing marker that pairs with T_TextDialogFileImportContentStart. It takes no
                /// argument. A translation may reword "Inhalt ENDE", but it should keep the two
                /// markers easy to tell apart so the start and end of the framed content stay
                /// visible.
                /// </summary>
                public string T_TextDialogFileImportContentEnd = "@==== Inhalt ENDE ================";
                /// <summary>
                /// {0} is the line limit at which the import preview stops.
                /// </summary>
                public string T1_TextDialogFileImportTruncateMaxLen = "@... maximale Anzahl Zeilen erreicht ({0}).";

                /// <summary>
                /// Ends in a colon and has no placeholder. Any catalogue file path printed with
                /// this line therefore cannot come from String.Format and has to be written after
                /// the text separately.
                /// </summary>
                public string T_HeadlessModeExportResultsCatalogue = "@Schreibe ExportResults JSON Katalog Datei:";
                /// <summary>
                /// {0} is the number of files. For example, 5 gives "Schreibe ExportResult Dateien
                /// (Anzahl=5)...". With no format specifier, String.Format prints the argument
                /// through its default ToString under the current culture.
                /// </summary>
                public string T1_HeadlessModeExportResults = "@Schreibe ExportResult Dateien (Anzahl={0})...";
                /// <summary>
                /// Arguments appear out of order: {0} in brackets, then {2}, then {1} at the end.
                /// An override must keep each index tied to its meaning, not to its position. With
                /// arguments A, B, C the line reads "[A] C - Schreibe... B".
                /// </summary>
                public string T3_HeadlessModeExportResultWriting = "@[{0}] {2} - Schreibe... {1}";
                /// <summary>
                /// {0} is a byte count and {1} a duration.
                /// T1_HeadlessModeExportResultWritingSkipped reports only the byte count.
                /// </summary>
                public string T2_HeadlessModeExportResultWritingDone = "@---> Fertig... {0} Bytes, Dauer: {1}";
                /// <summary>
                /// Uses the same "[{0}]" opening as T3_HeadlessModeExportResultWriting, but a fixed
                /// CHART-PNG tag stands where that line carries {2}, and {1} ends the line.
                /// Arguments A and B give "[A] CHART-PNG - Übersprungen (PNG-Export im
                /// Headless-Modus nicht verfügbar): B".
                /// </summary>
                public string T2_HeadlessModeExportResultPNGChartSkipped = "@[{0}] CHART-PNG - Übersprungen (PNG-Export im Headless-Modus nicht verfügbar): {1}";
                /// <summary>
                /// Starts with the same "---&gt; Fertig..." as
                /// T2_HeadlessModeExportResultWritingDone but uses only {0}. If both arguments of
                /// the two-argument form are passed, String.Format ignores the second one, so no
                /// duration appears and no exception is thrown.
                /// </summary>
                public string T1_HeadlessModeExportResultWritingSkipped = "@---> Fertig... {0} Bytes (Datei musste nicht kopiert werden)";
                /// <summary>
                /// Same argument order as T3_HeadlessModeExportResultWriting: {2} before {1}.
                /// </summary>
                public string T3_HeadlessModeExportResultWritingFileNotExist = "@[{0}] {2} - Datei existiert nicht... {1}";
                /// <summary>
                /// {1} is printed first and the exception text {0} last.
                /// </summary>
                public string T2_HeadlessModeExportResultWritingError = "@---> FEHLER... {1} | Write_ProjectResultExportFile, EXCEPTION: {0}";


                /// <summary>
                /// Two labels for per-result overrides: this one names a target directory and
                /// T_CustomName a file name. Neither takes an argument.
                /// </summary>
                public string T_CustomSaveTarget = "@Benutzerdefiniertes Speicherziel (Verzeichnis)";
                public string T_CustomName = "@Benutzerdefinierter Dateiname";

                public string T_Options = "@Optionen";


                /// <summary>
                /// The four Save...Task fields below differ only in the result kind: chart, text,
                /// file and table. A translation should keep the four parallel so the save actions
                /// can still be told apart.
                /// </summary>
                public string T_EditExportResult = "@Export Ergebnis Einstellungen bearbeiten";
                public string T_SaveExportResultFile = "@Export Ergebnis Datei speichern unter";
                public string T_SaveExportResultFileChartTask = "@Chart Ergebnis speichern";
                public string T_SaveExportResultFileTextTask = "@Text Ergebnis speichern";
                public string T_SaveExportResultFileFileTask = "@Datei Ergebnis speichern";
                public string T_SaveExportResultFileTableTask = "@Tabellen Ergebnis speichern";
                public string T_SaveAllExportResults = "@Alle Export Ergebnisse speichern";
                /// <summary>
                /// Narrower form of T_SaveAllExportResults. The parenthesis limits the action to
                /// the current Baustein, so the two texts have to stay distinguishable in any
                /// translation.
                /// </summary>
                public string T_SaveAllExportResultsAppNode = "@Alle Export Ergebnisse speichern (nur aktueller Baustein)";
                /// <summary>
                /// Undoes T_UseAsExportResult. Together the two form a toggle pair for marking a
                /// result for export.
                /// </summary>
                public string T_DiscardExportResult = "@Nicht mehr als Export Ergebnis verwenden";
                public string T_UseAsExportResult = "@Als Export Ergebnis verwenden";
                /// <summary>
                /// Singular and plural are separate fields with no count argument. The choice
                /// between them therefore cannot come from a number inside the text, and each form
                /// can be translated on its own.
                /// </summary>
                public string T_ExportResult = "@Export Ergebnis";
                public string T_ExportResults = "@Export Ergebnisse";


                /// <summary>
                /// The double line break puts a blank line between the label and the path in {0}.
                /// </summary>
                public string T1_SpeedTestResult_TargetDir = "@Zielverzeichnis:\r\n\r\n{0}";
                /// <summary>
                /// {0} is a size value already formatted by the caller.
                /// T1_SpeedTestResult_TestDataSizeSmall repeats the same label and adds the
                /// small-file note, so both result lines begin alike.
                /// </summary>
                public string T1_SpeedTestResult_TestDataSize = "@Test-Daten Größe: {0}";
                public string T1_SpeedTestResult_TestDataSizeSmall = "@Test-Daten Größe: {0} (kleine Dateien)";
                /// <summary>
                /// {0} is the read figure. T1_SpeedTestResult_Write uses the same one-argument
                /// layout for writing, so the two lines line up in the result text.
                /// </summary>
                public string T1_SpeedTestResult_Read = "@Lesen: {0}";
                /// <summary>
                /// {1} is the repeat count of the small-file test, shown as "{1} mal". The same
                /// layout is used by T2_SpeedTestResult_WriteSmall.
                /// </summary>
                public string T2_SpeedTestResult_ReadSmall = "@Lesen: {0} (kleine Dateien, {1} mal)";
                public string T1_SpeedTestResult_Write = "@Schreiben: {0}";
                public string T2_SpeedTestResult_WriteSmall = "@Schreiben: {0} (kleine Dateien, {1} mal)";
                /// <summary>
                /// {0} is the total time of the test run. No unit is added around the placeholder,
                /// so the argument's own text has to include one if a unit should be shown.
                /// </summary>
                public string T1_SpeedTestResult_TimeTotal = "@Zeit (total): {0}";



                /// <summary>
                /// "\r\n" splits the task title over two lines. The same applies to the other
                /// button labels with an embedded line break.
                /// </summary>
                public string T_TaskSpeedTest = "@Performance Test\r\n(DB Lesen/Schreiben)";
                /// <summary>
                /// The counters [1/4] to [4/4] are fixed text spread over four fields. Adding or
                /// removing a test step means renumbering all of them. The cleanup text carries no
                /// counter.
                /// </summary>
                public string T_TaskSpeedTestStepWrite = "@[1/4] ... Test: Schreiben";
                /// <summary>
                /// Second counted step. All four step texts share the "... Test:" body, so between
                /// them only the counter and the kind of test change.
                /// </summary>
                public string T_TaskSpeedTestStepWriteSmall = "@[2/4] ... Test: Schreiben (kleine Dateien)";
                public string T_TaskSpeedTestStepRead = "@[3/4] ... Test: Lesen";
                public string T_TaskSpeedTestStepReadSmall = "@[4/4] ... Test: Lesen (kleine Dateien)";
                public string T_TaskSpeedTestStepCleanup = "@Daten bereinigen...";


                public string T_Replace = "Ersetzen";

                public string T_ReleaseNotes = "@Release Notes";
                /// <summary>
                /// Menu entry that leads to the release notes. T_ReleaseNotes holds the plain title
                /// without the trailing dots.
                /// </summary>
                public string T_ShowReleaseNotesDialog_ = "@Release Notes anzeigen...";

                /// <summary>
                /// {0} is a path. This field, T2_LangFileIssueFile and T_LangFileIssueHeader make
                /// up the report of language-file entries that look untranslated, as the header
                /// text itself states.
                /// </summary>
                public string T1_LangFileIssuePath = "@Pfad... {0}";
                /// <summary>
                /// {0} is the language file and {1} the number of hits.
                /// </summary>
                public string T2_LangFileIssueFile = "@---- Sprachdatei: {0} ({1} Treffer) ----";
                public string T_LangFileIssueHeader = "@Folgende Sprachdatei-Einträge wurden vermutlich noch nicht lokalisiert:";

                /// <summary>
                /// These two words, "Knoten" and "Baustein", name the elements of the project tree.
                /// "Baustein" also appears inside many other texts here, so changing the term in
                /// one translation means changing it in all of them to stay consistent.
                /// </summary>
                public string T_Node = "@Knoten";
                public string T_App = "@Baustein";

                /// <summary>
                /// Labels of the translation dialog: a content list, a source language and a target
                /// language. T_DeepLTranslateLangID is a parenthesised hint with no argument.
                /// </summary>
                public string T_DeepLTranslateDialogItemList = "@Inhalte";
                public string T_DeepLTranslateDialogFrom = "@Von";
                public string T_DeepLTranslateDialogTo = "@Nach";
                public string T_DeepLTranslateLangID = "@(Sprach-ID)";
                /// <summary>
                /// Same text as T_LocalizationTableDeepLTask. The dialog title and the table task
                /// are separate keys, so each can be translated differently.
                /// </summary>
                public string T_DeepLTranslateDialogTitle = "@DeepL Übersetzung";

                /// <summary>
                /// {0} is a language ID. For example, "de" gives "DEV Sprach-ID = de". The DEV tag
                /// also appears in T_CopyContentFromDEV and T_LocalizationTableCopyFromDEV, so
                /// translations should keep it spelled the same way.
                /// </summary>
                public string T1_LocalizationEditorAppTemplateLangID = "@DEV Sprach-ID = {0}";


                public string T_LocalizationTableEditorHeader = "@Lokalisierungs-Editor";
                public string T_LocalizationTableDeepLTask = "@DeepL Übersetzung";
                /// <summary>
                /// Same wording as T_AddMessage, kept as a separate key. The Add/Remove pairs for
                /// messages and language IDs in the editor are
                /// T_LocalizationTableAddMessage/RemoveMessage and AddLanguage/RemoveLanguage.
                /// </summary>
                public string T_LocalizationTableAddMessage = "@Message-ID hinzufügen";

                public string T_LocalizationTableMessageID = "@Message-ID";
                public string T_LocalizationTableLanguageID = "@Sprach-ID";
                /// <summary>
                /// Lock and unlock act on a whole column, as the "(Spalte)" suffix says. The DeepL
                /// request texts that follow come in cell and column scope, and a translation
                /// should keep the scope words so the two actions differ.
                /// </summary>
                public string T_LocalizationTableLockColumn = "@Sperren (Spalte)";
                public string T_LocalizationTableUnlockColumn = "@Entsperren (Spalte)";
                public string T_LocalizationTableRequestDeepLCell = "@DeepL Übersetzung abfragen (Zelle)";
                public string T_LocalizationTableRequestDeepLColumn = "@DeepL Übersetzung abfragen (Spalte)";

                /// <summary>
                /// {0} is placed in single quotes. For example, greeting gives "Message-ID
                /// 'greeting'". A translation should keep the quotes around the placeholder so the
                /// ID stays marked off.
                /// </summary>
                public string T1_LocalizationMessageID = "@Message-ID '{0}'";

                public string T_LocalizationMessages = "@Messages";



                /// <summary>
                /// Every splash status text here ends in "...", and only
                /// T1_SplashStatusCopyAppTemplate takes an argument. The others return unchanged
                /// when formatted.
                /// </summary>
                public string T_SplashStatusInitAppStore = "@Initialisiere App-Store...";

                public string T_SplashStatusStartupFinished = "@Startup abgeschlossen...";

                public string T_SplashStatusCreateUserView = "@Erzeuge UserView...";
                /// <summary>
                /// {0} is the template name, placed before the trailing dots. For example, Demo
                /// gives "Kopiere App Template: Demo...".
                /// </summary>
                public string T1_SplashStatusCopyAppTemplate = "@Kopiere App Template: {0}...";
                /// <summary>
                /// Shown while another process handles the app installation. There is no argument,
                /// so the other process is not named in the text.
                /// </summary>
                public string T_SplashStatusWaitingForInstalledDirUnpack = "@Warte auf App-Installation durch anderen Prozess...";


                public string T_SplashStatusInitComponents = "@Initialisiere Komponenten...";
                public string T_SplashStatusInitHandles = "@Initialisiere Handles...";
                public string T_SplashStatusInitApplication = "@Initialisiere Applikation...";



                /// <summary>
                /// Whole tree versus a single branch. The same tree/branch split runs through
                /// T_TestProject and T_TestBranch, and through T_SearchProject and T_SearchBranch.
                /// </summary>
                public string T_TreeAnalysis = "@Projektbaum analysieren";
                public string T_BranchAnalysis = "@Zweig analysieren";



                /// <summary>
                /// Dialog title with no argument. The single title covers both licensing and
                /// certificate problems.
                /// </summary>
                public string T_LicenseCertIssuesDialogTitle = "@Lizenzierungs- oder Zertifikat-Fehler";



                public string T_StartupNoAppsTitle = "@Keine Apps geladen";


                /// <summary>
                /// Same text as T_ClearProjectCulture, but kept as a separate field so each menu
                /// can be translated on its own. Merging them would drop one override key.
                /// </summary>
                public string T_ClearProjectWorkDir = "@Eintrag entfernen";
                public string T_ClearProjectCulture = "@Eintrag entfernen";



                /// <summary>
                /// Directory picker entry. T_ClearProjectWorkDir removes the chosen entry again.
                /// </summary>
                public string T_SelectProjectWorkDir = "@Verzeichnis auswählen...";



                /// <summary>
                /// {0} comes before the colon, so the menu entry reads "X: Lizenzinformationen
                /// anzeigen..." for an argument X.
                /// </summary>
                public string T1_LicenseInfoContextMenu = "@{0}: Lizenzinformationen anzeigen...";

                /// <summary>
                /// The suffix "(Fehler)" marks error variants of a title. The same pattern is used
                /// by T_SaveUserSettingsRestartError, T_GotoTableRowDialogTitleError and the
                /// resource pool titles.
                /// </summary>
                public string T_RestartErrorTitle = "@openAnalyzerX Neustart (Fehler)";
                public string T_SaveUserSettingsRestart = "@Benutzer-Einstellungen Speichern, Neustart";
                public string T_SaveUserSettingsRestartError = "@Benutzer-Einstellungen Speichern, Neustart (Fehler)";

                /// <summary>
                /// Each of the paste, delete and drop error titles has a plain counterpart below.
                /// This root-folder delete title has none. All of them begin with "Ressourcenpool:"
                /// so dialogs from that area share a prefix.
                /// </summary>
                public string T_ResourcePoolDeleteRootFolderErrorDialogTitle = "@Ressourcenpool: Löschvorgang nicht erlaubt";
                public string T_ResourcePoolPasteClipboardErrorDialogTitle = "@Ressourcenpool: Einfügen aus Zwischenablage (Fehler)";
                public string T_ResourcePoolDeleteErrorDialogTitle = "@Ressourcenpool: Löschen von Dateien/Verzeichnissen (Fehler)";
                public string T_ResourcePoolDropRecordsErrorDialogTitle = "@Ressourcenpool: Dateien verschieben (Fehler)";

                /// <summary>
                /// Plain titles for the paste, drop and delete operations. They match the error
                /// titles above, minus the "(Fehler)" suffix.
                /// </summary>
                public string T_ResourcePoolPasteClipboardDialogTitle = "@Ressourcenpool: Einfügen aus Zwischenablage";
                public string T_ResourcePoolDropRecordsDialogTitle = "@Ressourcenpool: Dateien verschieben";
                public string T_ResourcePoolDeleteDialogTitle = "@Ressourcenpool: Löschen von Dateien/Verzeichnissen";



                /// <summary>
                /// Dialog title pair for jumping to a table row. T_GotoTableRow holds the shorter
                /// field label "Gehe zu Zeile:".
                /// </summary>
                public string T_GotoTableRowDialogTitle = "@Gehe zu Tabellenzeile";
                public string T_GotoTableRowDialogTitleError = "@Gehe zu Tabellenzeile (Fehler)";


                public string T_ViewSourcecodeDialogTitle = "@Baustein Script anzeigen (Quellcode)";
                /// <summary>
                /// Four arguments: {0} Baustein name, {1} script, {2} GlobalID, {3} version. The
                /// Script line comes last even though it is argument {1}. T3_ViewSourcecodeHeader
                /// uses {1} for the GlobalID instead, so the two variants cannot be filled from the
                /// same argument list. Every line starts with the same [__COMM__] token in both
                /// variants, and an override should keep it on each line.
                /// </summary>
                public string T4_ViewSourcecodeHeader = "@[__COMM__] Quellcode von Baustein: '{0}'\r\n[__COMM__] GlobalID: '{2}'\r\n[__COMM__] Version: '{3}'\r\n[__COMM__] Script: '{1}'";
                /// <summary>
                /// Three-argument form without the script line: {0} Baustein name, {1} GlobalID,
                /// {2} version.
                /// </summary>
                public string T3_ViewSourcecodeHeader = "@[__COMM__] Quellcode von Baustein: '{0}'\r\n[__COMM__] GlobalID: '{1}'\r\n[__COMM__] Version: '{2}'";


                /// <summary>
                /// Title of the column statistics detail view. The three count labels that follow
                /// end in a colon and have no placeholder, so the numbers are shown beside them and
                /// not formatted into them.
                /// </summary>
                public string T_GroupColumnDetailsTitle = "@Spalten-Statistik (Details)";
                public string T_GroupColumnDetailsCountTotal = "@Anzahl (total):";
                public string T_GroupColumnDetailsCountListed = "@Anzahl (gelistet):";
                /// <summary>
                /// The label covers both a count and a share of the selected rows, as
                /// "Anzahl/Anteil" says. "sel." is an abbreviation kept short for its label.
                /// </summary>
                public string T_GroupColumnDetailsCountQuotaSelected = "@Anzahl/Anteil (sel.):";


                /// <summary>
                /// Has no argument, so the reason OCR is unavailable is not part of the text.
                /// </summary>
                public string T_OcrNotAvailable = "@OCR Modus nicht verfügbar";


                /// <summary>
                /// Titles for the two password checks: an empty entry, and two entries that do not
                /// match. These fit the two input labels T_Password and T_PasswordRepeat.
                /// </summary>
                public string T_DialogTitlePasswordEmptyError = "@Fehler: Passwort leer";
                public string T_DialogTitlePasswordMismatchError = "@Fehler: Passwort Übereinstimmung";


                /// <summary>
                /// T_OpenTutorialVideo_ opens a video. T_RefreshTutorialVideos reloads the list of
                /// video URLs, as its text says.
                /// </summary>
                public string T_OpenTutorialVideo_ = "@Tutorial Video öffnen...";
                public string T_RefreshTutorialVideos = "@Tutorial Video URLs aktualisieren";


                /// <summary>
                /// T_OcrConfLevelOk and T_OcrConfLevelError are a recognised / not recognised pair
                /// of status words for OCR results.
                /// </summary>
                public string T_OcrTaskTitle = "@Texterkennung (OCR)...";
                public string T_OcrConfLevelError = "@Nicht erkannt";
                public string T_OcrConfLevelOk = "@Erkannt";

                public string T_PropertyEditorUserSettingsShowSystemConfig = "@System-Config anzeigen";
                /// <summary>
                /// Explains the "(**)" marker. The text contains no braces, so formatting leaves
                /// the marker untouched, and a translation should keep "(**)" exactly so it still
                /// matches the marked entries.
                /// </summary>
                public string T_SystemSettingsViewerInfoLabel = "@(**) Durch Benutzer-Einstellungen überschrieben";
                /// <summary>
                /// {0} is the version number printed after "v".
                /// </summary>
                public string T1_HeadlessModeHelpHeader = "@Contoso openAnalyzerXCL v{0} - Kommandozeilen Parameter";
                /// <summary>
                /// Each help line pairs a German description with literal command syntax after the
                /// colon, such as -h or -p. A translation should change only the description and
                /// leave the switches and quoted names as written.
                /// </summary>
                public string T_HeadlessModeHelpParamHelp = "@Kommandozeilen Parameter Hilfe anzeigen: -h";
                /// <summary>
                /// The escaped quotes print as real double quotes, so the help shows the path
                /// placeholder inside quotes, as it has to be typed on the command line.
                /// </summary>
                public string T_HeadlessModeHelpProjectFile = "@Projektdatei:  -p \"projektdatei_pfad\"";
                /// <summary>
                /// -cu takes a culture name in language-region form, as the examples de-DE and
                /// en-US show.
                /// </summary>
                public string T_HeadlessModeHelpProjectCulture = "@Sprachkultur für Projekt-Ausführung:  -cu \"culture_name\" (zB. \"de-DE\", \"en-US\")";
                /// <summary>
                /// The "\\" escapes print as single backslashes, so the help shows C:\temp\workdir.
                /// </summary>
                public string T_HeadlessModeHelpProjectExecuteWorkDir = "@Arbeitsverzeichnis für Projekt-Ausführung:  -cwd \"verzeichnis_pfad\" (zB. \"C:\\temp\\workdir\")";

                /// <summary>
                /// Shows the -parN "value" pattern repeated, with a space between each switch and
                /// its value and between the pairs.
                /// </summary>
                public string T_HeadlessModeHelpParamAndValues = "@Parameter und Werte (getrennt durch Leerzeichen):  -par0 \"val0\" -par1 \"val1\" -par3 \"val3\"";
                /// <summary>
                /// The L suffix marks a list parameter. The example separates the values with ";",
                /// which is the default delimiter the text refers to.
                /// </summary>
                public string T_HeadlessModeHelpListParam = "@Listen-Parameter L (Default Trennzeichen):  -par0L \"val0;val1;val2\"";
                /// <summary>
                /// -par0DL replaces the default delimiter that T_HeadlessModeHelpListParam shows as
                /// ";". The example uses "|".
                /// </summary>
                public string T_HeadlessModeHelpListParamCustomDelimiter = "@Listen-Parameter L (Custom Trennzeichen DL):  -par0L \"val0|val1|val2\" -par0DL \"|\"";
                /// <summary>
                /// Per-parameter form of the project culture switch: -par0cu sets the culture for a
                /// single parameter, while -cu in T_HeadlessModeHelpProjectCulture applies to the
                /// whole run.
                /// </summary>
                public string T_HeadlessModeHelpListParamCulture = "@Sprachkultur für Parameter:  -par0cu \"culture_name\" (zB. \"de-DE\", \"en-US\")";
                /// <summary>
                /// The examples are .NET custom date and time format patterns, shown as plain text.
                /// They contain no braces, so formatting the line does not alter them.
                /// </summary>
                public string T_HeadlessModeHelpListParamFormat = "@Formatvorlage für Date/Time-Parameter:  -par0fr \"format\" (zB. \"yyyy-MM-dd HH:mm:ss\", \"dd/MM/yyyy\")";


                /// <summary>
                /// The four command help lines begin their syntax with the capitalised words
                /// EXECUTE, PARAMETERS, RESULTS and EXPORT-CATALOG. Square brackets mark optional
                /// parts, such as the parameter list here or -service for RESULTS.
                /// </summary>
                public string T_HeadlessModeHelpExecuteProject = "@Projektdatei ausführen:  EXECUTE -p \"projektdatei_pfad\" [Parameter und Werte] [Sprachkultur für Projekt]";
                public string T_HeadlessModeHelpGetParamInfo = "@Infos zu Projekt-Parametern auflisten:  PARAMETERS -p \"projektdatei_pfad\"";
                public string T_HeadlessModeHelpGetResultInfo = "@Ergebnis-Vorschau auflisten:  RESULTS -p \"projektdatei_pfad\" [-service]";
                public string T_HeadlessModeHelpGetExportCatalog = "@Export-Katalog JSON erstellen:  EXPORT-CATALOG -p \"projektdatei_pfad\"";
                /// <summary>
                /// From here through T_HeadlessModeExportCatalogWritten, the texts use {n}
                /// placeholders although their names start with plain T_.
                /// T_HeadlessModeResultsExportEntry takes three arguments.
                /// </summary>
                public string T_HeadlessModeResultsProjectResults = "@Projektergebnisse ({0}):";
                /// <summary>
                /// {0} sits in parentheses before the colon. For example, 3 gives
                /// "Export-Ergebnisse (3):".
                /// </summary>
                public string T_HeadlessModeResultsExportResults = "@Export-Ergebnisse ({0}):";
                /// <summary>
                /// Two spaces and a dash indent each entry under the result headers above. {0} is
                /// the entry text.
                /// </summary>
                public string T_HeadlessModeResultsEntry = "@  - {0}";
                /// <summary>
                /// {2} follows the closing bracket with no space, so the value passed as {2} must
                /// carry its own separator. The two leading spaces indent entries under the result
                /// headers.
                /// </summary>
                public string T_HeadlessModeResultsExportEntry = "@  - {0} [{1}]{2}";
                /// <summary>
                /// Same indentation as the other entries. A fixed [ExportCatalog] tag stands where
                /// T_HeadlessModeResultsExportEntry has [{1}], and the field takes one argument.
                /// </summary>
                public string T_HeadlessModeResultsExportCatalogEntry = "@  - {0} [ExportCatalog]";
                /// <summary>
                /// {0} ends the line, so whatever the caller passes, for example a file path,
                /// follows the colon and a space.
                /// </summary>
                public string T_HeadlessModeResultsPreviewWritten = "@Vorschau-Datei geschrieben: {0}";
                public string T_HeadlessModeExportCatalogWritten = "@Export-Katalog JSON geschrieben: {0}";
                /// <summary>
                /// No placeholder. The text states that no export setups were configured and that
                /// an empty catalogue was created anyway, the counterpart of
                /// T_HeadlessModeExportCatalogWritten.
                /// </summary>
                public string T_HeadlessModeExportCatalogEmpty = "@Keine Export-Setups konfiguriert. Leerer Katalog erstellt.";
                public string T_HeadlessModeAssignedParamValues = "@Zugewiesene Parameterwerte:";
                /// <summary>
                /// {0} is a runtime value. No unit is added, so the argument's own text has to
                /// carry one.
                /// </summary>
                public string T1_HeadlessModeRuntime = "@Laufzeit: {0}";
                public string T_HeadlessModeHelpRequested = "@Kommandozeilen-Hilfe (-h) angefordert...";



                public string T_AppNodeLicensed = "@Dieser Baustein ist nicht lizensiert. Er kann nicht ausgeführt werden.";
                /// <summary>
                /// {0} goes in square brackets. For example, en-US gives "Keine Lokalisierung für
                /// die aktuelle Sprache [en-US]."
                /// </summary>
                public string T1_AppHasNoLocalizationAvailable = "@Keine Lokalisierung für die aktuelle Sprache [{0}].";
                /// <summary>
                /// Status hint with no argument, so the available version is not named.
                /// T_ConvertAnalysisUpdatePleaseWait is the wait text shown while a Baustein
                /// resource is being updated.
                /// </summary>
                public string T_AppNodeUpdateAvailable = "@Dieser Baustein kann aktualisiert werden.";
                public string T_ConvertAnalysisUpdatePleaseWait = "@Baustein-Ressource wird aktualisiert...";


                public string T_Optional = "@Optional";


                /// <summary>
                /// Direction pair for searching in a table: "zurück" searches backward and "vor"
                /// forward.
                /// </summary>
                public string T_SearchTableTaskTitleUp = "@Suche (zurück)";
                public string T_SearchTableTaskTitleDown = "@Suche (vor)";
                /// <summary>
                /// The four mode captions end in a colon. They correspond to the shorter mode names
                /// T_SearchModeRegex, T_SearchModeCondition, T_SearchModeWildcard and
                /// T_SearchModeContains further down.
                /// </summary>
                public string T_SearchTableModeRegex = "@Regulärer Ausdruck:";
                public string T_SearchTableModeCondition = "@Bedingung:";
                public string T_SearchTableModeWildcard = "@Platzhalter Ausdruck:";
                public string T_SearchTableModeContains = "@Suchbegriff:";
                public string T_SearchTableAddCurrentSearchHistory = "@Aktuelle Suche hinzufügen";


                /// <summary>
                /// {0} is the Baustein name inside single quotes. T1_FreezeAppExceptionsDialogTitle
                /// takes the same single argument, so both texts can be filled from one value.
                /// </summary>
                public string T1_FreezeAppExceptionsCollected = "@Folgende Fehler (Exceptions) wurden beim Einfrieren des Bausteins '{0}' gesammelt:";
                public string T1_FreezeAppExceptionsDialogTitle = "@Baustein '{0}' Einfrieren: Exceptions";


                /// <summary>
                /// {0} is the current result and {1} the total, e.g. "Ergebnis 3 von 10 wird
                /// eingefroren...".
                /// </summary>
                public string T2_WaitForResultStoreIdle = "@Ergebnis {0} von {1} wird eingefroren...";


                /// <summary>
                /// Same text as T_AutomaticWordWrap and T_LogWordWrap. The three are independent
                /// keys, so each can be overridden on its own.
                /// </summary>
                public string T_AutoWordWrap = "@Automatischer Zeilenumbruch";


                /// <summary>
                /// T_Locked is a state word, while T_Lock and T_UnLock below are the matching
                /// actions.
                /// </summary>
                public string T_Locked = "@Gesperrt";


                public string T_Lock = "@Sperren";
                public string T_UnLock = "@Entsperren";


                /// <summary>
                /// Three labels for the start-file export dialog: parameter info, command line and
                /// target path. Each ends in a colon with no placeholder.
                /// </summary>
                public string T_ExportBatchFileDialogParamInfo = "@Projektparameter Informationen:";
                public string T_ExportBatchFileDialogCommand = "@Kommandozeile:";
                public string T_ExportBatchFileDialogPath = "@Pfad für Export-Datei:";


                /// <summary>
                /// Report and folder actions for export results. T_SaveExportResultReportFile saves
                /// the catalogue, as its text says, and the name differs from that wording.
                /// </summary>
                public string T_ExportFilterCriteria = "@Filterkriterien Report erstellen";
                public string T_SaveExportResultReportFile = "@Export Ergebnis Katalog speichern";
                public string T_OpenExportResultTargetFolder = "@Export Verzeichnis öffnen";


                /// <summary>
                /// Logical operators written in square brackets and capitals. A translation should
                /// keep the brackets so that "[UND]" and "[ODER]" still stand out from the words
                /// around them.
                /// </summary>
                public string T_LogicalAnd = "@[UND]";
                public string T_LogicalOr = "@[ODER]";

                /// <summary>
                /// {0} is the number of rows and {1} the number of conditions.
                /// </summary>
                public string T2_FunctionResultDialogHeaderFilter = "@{0} Reihe(n) | {1} Bedingunge(n)";


                /// <summary>
                /// One sentence that includes a double-click hint. There is no argument, so the new
                /// content is not named.
                /// </summary>
                public string T_NewContentAvailable = "@Neue Inhalte verfügbar. Sie können das Download-Center hier per Doppelklick öffnen.";
                public string T_DownloadCenterUpdateAllErrors = "@Fehler beim Aktualisieren";


                /// <summary>
                /// The "Toggle:" prefix marks a menu entry that switches the release-candidate flag
                /// on or off, not one that only sets it.
                /// </summary>
                public string T_ProjectAppnodeToggleRelease = "@Toggle: Release-Kandidat Flag";
                public string T_ProjectExtractReleaseCandidateApps = "@Vorlagen-Updates extrahieren (Release-Kandidaten)";
                public string T_ProjectExtractReleaseCandidateAppsButton = "@Updates extrahieren\r\n(Release-Kandidaten)";
                public string T_ProjectExtractReleaseCandidateAppsErrors = "@Fehler beim Export von Vorlagen-Dateien";
                /// <summary>
                /// Shorter menu form of T_ProjectExtractReleaseCandidateApps. The "2_" ending
                /// separates this key from that one and also marks the trailing dots.
                /// </summary>
                public string T_ProjectExtractReleaseCandidateApps2_ = "@Vorlagen-Updates extrahieren...";
                /// <summary>
                /// The labels from here to T_ProjectExtractReleaseCandidatesSelect end in a colon
                /// and take no argument. They caption the fields of the extraction dialog.
                /// </summary>
                public string T_ProjectExtractReleaseCandidatesTree = "@Release-Kandidaten (App Nodes):";
                public string T_ProjectExtractReleaseCandidateDescription = "@Release-Notes:";
                public string T_ProjectExtractReleaseCandidatesOutputPath = "@Zielverzeichnis:";
                public string T_ProjectExtractReleaseCandidatesDescription = "@Beschreibung:";
                public string T_ProjectExtractReleaseCandidatesKeywords = "@Schlagworte:";
                public string T_ProjectExtractReleaseCandidatesCategory = "@Gruppe:";
                public string T_ProjectExtractReleaseCandidatesVersionOnline = "@Version (Online):";
                public string T_ProjectExtractReleaseCandidatesSelect = "@Auswählen:";
                /// <summary>
                /// {0} is the number of selected items. For example, 4 gives "Anzahl ausgewählt:
                /// 4".
                /// </summary>
                public string T1_ProjectExtractReleaseSelectedInfo = "@Anzahl ausgewählt: {0}";

                /// <summary>
                /// Same wording as T_TestProject. Likewise T_ProjectSearchScripts matches
                /// T_SearchProject and T_AppStoreSearchScripts matches T_SearchAppStore, and all of
                /// these are separate keys.
                /// </summary>
                public string T_ProjectTestScripts = "@Projektbaum testen (Baustein-Skripte)";
                public string T_ProjectTestScriptsButton = "@Projektbaum testen\r\n(Baustein-Skripte)";
                public string T_ProjectSearchScripts = "@Projektbaum durchsuchen (Baustein-Skripte)";
                public string T_AppStoreSearchScripts = "@App-Store durchsuchen (Alle Baustein-Skripte)";
                public string T_ProjectSearchScriptsButton = "@Projektbaum durchsuchen\r\n(Baustein-Skripte)";
                public string T_ProjectTestScripts2_ = "@Skripte testen...";
                /// <summary>
                /// {0} is the number of Baustein script errors.
                /// </summary>
                public string T1_ProjectTestScriptsResultTitle = "@Projekt Testergebnisse (Baustein-Skriptfehler: {0})";
                /// <summary>
                /// Result window titles with no argument, unlike T1_ProjectTestScriptsResultTitle,
                /// which shows an error count.
                /// </summary>
                public string T_ProjectSearchScriptsResultTitle = "@Projekt Suchergebnisse (Baustein-Skripte)";
                public string T_AppStoreSearchScriptsResultTitle = "@App-Store Suchergebnisse (Alle Baustein-Skripte)";
                /// <summary>
                /// {0} is the search text, {1} the regex flag and {2} the case-sensitivity flag.
                /// </summary>
                public string T3_ProjectSearchScriptsResultTextHeader = "@Die Suche nach '{0}' (Regex={1}, CaseSensitiv={2}) liefert folgende Ergebnisse:";

                /// <summary>
                /// {0} is the number of selected columns. For example, 2 gives "Ausgewählt: 2".
                /// </summary>
                public string T1_TableFreeTextSearchDialogColCount = "@Ausgewählt: {0}";
                public string T_TableFreeTextSearchDialogGroupColumns = "@Spalten (Suche)";
                public string T_TableFreeTextSearchDialogGroupSettings = "@Sucheinstellungen";
                public string T_TableFreeTextSearchDialogPattern = "@Suchbegriff:";
                public string T_TableFreeTextSearchDialogCriterion = "@Suchkriterium:";
                /// <summary>
                /// The wording asks to ignore case, the opposite of T_CaseSensitve, which asks to
                /// respect it. A translation has to keep this sense so the checked state still
                /// means the same thing.
                /// </summary>
                public string T_TableFreeTextSearchDialogCheckCase = "@Groß-/Kleinschreibung ignorieren";
                public string T_TableFreeTextSearchDialogCheckTrim = "@Textinhalte trimmen (Leerzeichen)";
                public string T_TableFreeTextSearchDialogTitle = "@Freitextsuche";

                /// <summary>
                /// Menu form of the free-text search. T_TableFreeTextSearchDialogTitle is the
                /// dialog title.
                /// </summary>
                public string T_TableFreeTextSearch = "@Filtern (Freitext)";

                /// <summary>
                /// {0} is a point in time. With no format specifier, String.Format uses the
                /// argument's default ToString, so the date layout follows the current culture
                /// unless the caller passes preformatted text.
                /// </summary>
                public string T1_ProjectTestScriptsResultReportDateTime = "@Zeitpunkt der Auswertung: {0}";
                /// <summary>
                /// Three one-argument lines, this one and the two below, that identify a Baustein
                /// by display name, local ID and global ID in the test report.
                /// </summary>
                public string T1_ProjectTestScriptsResultAppDisplayName = "@Baustein Name: {0}";
                public string T1_ProjectTestScriptsResultAppLocal = "@Local ID: {0}";
                public string T1_ProjectTestScriptsResultAppGlobal = "@Global ID: {0}";
                public string T_ProjectTestScriptsResultTree = "@Bausteine mit Skriptfehlern:";
                /// <summary>
                /// Section captions of the script test report. They end in a colon and the listed
                /// content follows them.
                /// </summary>
                public string T_ProjectTestScriptsExceptions = "@Fehler (Exceptions):";
                public string T_ProjectTestScriptsPathTree = "@Baustein-Pfad (Projektbaum):";
                public string T_ProjectTestScriptsButtonText = "@Fehlerprotokoll anzeigen (Text)";


                /// <summary>
                /// PDF file info lines, each with one argument: page count, size, date, author and
                /// producing app.
                /// </summary>
                public string T1_PDFImport_FileInfoPage = "@Anzahl Seiten: {0}";
                public string T1_PDFImport_FileInfoSize = "@Dateigröße: {0}";
                public string T1_PDFImport_FileInfoDate = "@Datum: {0}";
                public string T1_PDFImport_FileInfoAuthor = "@Autor: {0}";
                public string T1_PDFImport_FileInfoApp = "@App: {0}";
                /// <summary>
                /// The "Trenner" context entries come in add, remove and reset-all forms for
                /// columns and rows, plus one entry that resets both. Texts that end in "..." are
                /// the reset and template actions.
                /// </summary>
                public string T_PDFImport_ContextMenuDelHandle = "@Trenner zurücksetzen...";
                public string T_PDFImport_ContextMenuDelHandleCol = "@Spalten-Trenner entfernen";
                public string T_PDFImport_ContextMenuDelHandleColAll = "@Alle Spalten-Trenner zurücksetzen...";
                public string T_PDFImport_ContextMenuAddHandleCol = "@Spalten-Trenner hinzufügen";
                public string T_PDFImport_ContextMenuDelHandleRow = "@Zeilen-Trenner entfernen";
                public string T_PDFImport_ContextMenuDelHandleRowAll = "@Alle Zeilen-Trenner zurücksetzen...";
                public string T_PDFImport_ContextMenuDelHandleRowColAll = "@Alle Zeilen- und Spalten-Trenner zurücksetzen...";
                public string T_PDFImport_ContextMenuClearGfx = "@Markierten Bereich und alle Trenner löschen...";
                /// <summary>
                /// Saves the marked area with its separators as a template.
                /// T_PDFImport_ContextMenuLoadGfx loads such a template, and
                /// T_PDFImport_ContextMenuClearGfx clears the same items.
                /// </summary>
                public string T_PDFImport_ContextMenuSaveGfx = "@Markierten Bereich und alle Trenner als Template speichern...";
                public string T_PDFImport_ContextMenuLoadGfx = "@Tabellen-Template laden...";
                public string T_PDFImport_ContextMenuAddHandleRow = "@Zeilen-Trenner hinzufügen";
                /// <summary>
                /// The PDF import labels from here on end in a colon where a value or control
                /// follows.
                /// </summary>
                public string T_PDFImport_PdfFile = "@PDF-Datei:";
                public string T_PDFImport_PdfInfo = "@PDF-Info:";
                /// <summary>
                /// Follows the page number field: {0} = 12 reads "von 12".
                /// </summary>
                public string T1_PDFImport_PdfInfo2 = "@von {0}";
                public string T_PDFImport_PdfPageNum = "@Seite:";
                public string T_PDFImport_PdfZoom = "@Zoom:";
                /// <summary>
                /// Mode pair: mark a table area, or mark text lines. T2_PDFImport_PreviewInfoTable
                /// and T2_PDFImport_PreviewInfoText match these two modes in their counts.
                /// </summary>
                public string T_PDFImport_TableMode = "@Tabelle markieren";
                public string T_PDFImport_TextRowMode = "@Textzeilen markieren";
                public string T_PDFImport_PreviewTable = "@Werte:";
                /// <summary>
                /// Checkbox-style options for line breaks and for keeping markers. Neither takes an
                /// argument.
                /// </summary>
                public string T_PDFImport_CheckMultiLine = "@Zeilenumbrüche";
                public string T_PDFImport_CheckHoldMarkers = "@Markierungen halten";
                public string T_PDFImport_ButtonCopy = "@Werte kopieren";
                /// <summary>
                /// The first literal ends in a space before the "+". Without it, "der" and "Seite"
                /// would run together.
                /// </summary>
                public string T_PDFImport_StartupHelp = "@Bitte laden Sie eine PDF-Datei und wählen dann die gewünschte Seite.\r\nMarkieren Sie anschließend einen Bereich auf der " +
                "Seite, indem Sie mit dem Mauszeiger ein Rechteck zeichnen.";
                /// <summary>
                /// {0} is the column count and {1} the row count. T2_PDFImport_PreviewInfoText uses
                /// {0} for characters and {1} for lines.
                /// </summary>
                public string T2_PDFImport_PreviewInfoTable = "@[{0}] Spalte(n), [{1}] Zeile(n)";
                public string T2_PDFImport_PreviewInfoText = "@[{0}] Zeichen, [{1}] Zeile(n)";



                /// <summary>
                /// Header of the resource table editor. Its tab items, checkboxes and context menu
                /// texts follow.
                /// </summary>
                public string T_ResTableEditor_Header = "@Ressourcen-Tabellen Editor";
                public string T_ResTableEditor_TabItemTable = "@Tabelle";
                public string T_ResTableEditor_TabItemComment = "@Kommentar";
                /// <summary>
                /// Option stating that the table includes column names.
                /// </summary>
                public string T_ResTableEditor_CheckHeader = "@Enthält Spaltennamen";
                public string T_ResTableEditor_CheckCulture = "@Sprachkultur";
                /// <summary>
                /// Append adds an empty column at the end, while insert places it at a position.
                /// The row counterpart is T_ResTableEditor_ContextInsertNewRow.
                /// </summary>
                public string T_ResTableEditor_ContextAddCol = "@Spalte anhängen (leer)";
                public string T_ResTableEditor_ContextInsertNewCol = "@Spalte einfügen (leer)";
                public string T_ResTableEditor_ContextDelCol = "@Spalte(n) löschen";
                public string T_ResTableEditor_ContextDelRow = "@Zeile(n) löschen";
                public string T_ResTableEditor_ContextInsertNewRow = "@Zeile einfügen (leer)";
                public string T_ResTableEditor_ContextClearTable = "@Tabelle leeren (alle Zeilen und Spalten entfernen)";
                public string T_ResTableEditor_ContextClearComment = "@Textfeld für Kommentar leeren";
                /// <summary>
                /// Clipboard entries. Paste and copy are the basic actions, and overwrite, insert
                /// as rows, append below, append right and fill are the choices for where pasted
                /// data goes.
                /// </summary>
                public string T_ResTableEditor_ContextClipboardPaste = "@Einfügen";
                public string T_ResTableEditor_ContextClipboardCopy = "@Kopieren";
                public string T_ResTableEditor_ContextClipboardInsertOverwrite = "@Überschreiben";
                public string T_ResTableEditor_ContextClipboardInsert = "@Als Zeilen einfügen";
                public string T_ResTableEditor_ContextClipboardAppendEnd = "@Unten anhängen";
                public string T_ResTableEditor_ContextClipboardAppendRight = "@Rechts anhängen";
                public string T_ResTableEditor_ContextClipboardFill = "@Füllen (markierte Zellen)";
                /// <summary>
                /// Stores the current table state as the last step. T_ResTableEditor_ContextUndo
                /// and T_ResTableEditor_ContextUndoAll are the matching undo actions.
                /// </summary>
                public string T_ResTableEditor_ContextSnapshot = "@Aktuellen Tabellen-Status als 'letzten Arbeitsschrit' speichern";
                public string T_ResTableEditor_ContextUndo = "@Rückgängig";
                public string T_ResTableEditor_ContextUndoAll = "@Alles rückgängig";
                public string T_ResTableEditor_ClearSelectedCells = "@Zelleninhalte löschen (Auswahl)";


                public string T_Finish = "@Fertig";
                public string T_ChangeIcon_ = "@Symbol ändern...";

                /// <summary>
                /// "Übernehmen" means apply or take over, which is different from T_OK and
                /// T_Finish, so the three are kept as separate keys.
                /// </summary>
                public string T_Assume = "@Übernehmen";
                public string T_New = "@Neu";
                /// <summary>
                /// Inflected form of T_New for use before other words. A separate field lets
                /// languages with different inflection diverge.
                /// </summary>
                public string T_New2 = "@Neue";
                /// <summary>
                /// Three forms of "new": T_New, the inflected T_New2, and this menu form with
                /// trailing dots.
                /// </summary>
                public string T_New_ = "@Neu...";
                public string T_Load = "@Laden";
                public string T_Open_ = "@Öffnen...";
                public string T_Close = "@Schließen";
                public string T_Save = "@Speichern";
                public string T_SaveAs_ = "@Speichern unter...";

                /// <summary>
                /// Title of the parameter order dialog. T_ProjectParametersOrder is the menu entry
                /// that leads to it.
                /// </summary>
                public string T_ProjectParameterOrderTitle = "@Projekt-Parameter: Reihenfolge ändern";
                /// <summary>
                /// The double line breaks split the hint into two paragraphs.
                /// </summary>
                public string T_ProjectParameterOrderInfo = "@Die Reihenfolge der Projekt-Parameter kann in der Liste durch Verschieben (Drag/Drop) der Elemente geändert werden.\r\n\r\nDie neue Reihenfolge wird nach dem Schließen (Speichern) des Dialogs für das Projekt übernommen.";
                public string T_ProjectParameterOrderColName = "@Parametername";
                /// <summary>
                /// Column headers for the parameter list. "IDX" is a short header for the position
                /// index.
                /// </summary>
                public string T_ProjectParameterOrderColIdx = "@IDX";
                public string T_ProjectParameterOrderColType = "@Typ";
                public string T_ProjectParameterOrderColDesc = "@Beschreibung";

                /// <summary>
                /// Menu entries for exporting a project for a given program version.
                /// T_ExportForVersionCurrent and T_ExportForVersionTarget label the two versions
                /// shown in that dialog.
                /// </summary>
                public string T_ExportForVersion = "@Export (Version)...";
                public string T_ExportBatchFile = "@Start-Datei erzeugen...";
                public string T_ExportForVersionTitle = "@Projekt Export (Version)";
                public string T_ImportTableFromPdf = "@Daten aus PDF-Datei kopieren";
                public string T_ExportForVersionCurrent = "@Aktuelle Programmversion:";
                public string T_ExportForVersionTarget = "@Zielversion (Export):";

                public string T_Settings = "@Einstellungen";
                public string T_Copy = "@Kopieren";
                public string T_Change = "@Ändern";
                /// <summary>
                /// Same text as T_AutoWordWrap, kept as its own key.
                /// </summary>
                public string T_AutomaticWordWrap = "@Automatischer Zeilenumbruch";

                public string T_Create = "@Erstellen";
                public string T_Paste = "@Einfügen";
                public string T_Import_ = "@Importieren...";
                public string T_Export_ = "@Exportieren...";
                public string T_Find = "@Suchen";
                public string T_SearchFor = "@Suchen nach";
                public string T_File = "@Datei";
                /// <summary>
                /// Column label for a size. The text is just "Größe", without the word for file.
                /// </summary>
                public string T_FileSize = "@Größe";
                public string T_File_ = "@Datei...";

                /// <summary>
                /// Tree element actions: rename, and edit or delete a note.
                /// </summary>
                public string T_RenameElement = "@Element umbenennen";
                public string T_EditNoteElement = "@Notiz bearbeiten";
                public string T_DeleteNoteElement = "@Notiz löschen";


                public string T_Category = "@Kategorie:";
                public string T_CopyToExcel = "@Nach Excel kopieren";
                public string T_RefreshTemplates = "@Vorlagen aktualisieren";
                public string T_RefreshView = "@Ansicht aktualisieren";
                public string T_UpdateTemplate = "Update herunterladen";
                public string T_CopyElement = "@Element kopieren";
                public string T_InsertAppFromFile_ = "@Baustein Template-Datei laden...";
                /// <summary>
                /// Uses the word "App" where nearby texts say "Baustein". Both terms appear across
                /// this class, so a translation has to follow each text as written.
                /// </summary>
                public string T_InsertApp = "@App einfügen";
                public string T_Delete = "@Löschen";
                public string T_Clear = "@Leeren";
                public string T_Project = "@Projekt";
                public string T_Project_ = "@Projekt...";
                public string T_Parameter = "@Parameter";
                public string T_Drilldown = "@Datensätze anzeigen";
                public string T_Extras = "@Extras";
                public string T_Value = "@Wert";
                public string T_Values = "@Werte";
                public string T_Scripts = "@Skripte";
                public string T_Script = "@Skript";
                public string T_Diagram = "@Diagramm";
                public string T_Source = "@Quelle";
                /// <summary>
                /// Symbol and description extraction entries. The AppStoreSelected and AppStoreAll
                /// variants pick one app or all apps, each ending in "...".
                /// </summary>
                public string T_ExtractSymbol = "@Symbol extrahieren...";
                public string T_ExtractSymbolsAppStore = "@App-Symbole extrahieren...";
                public string T_ExtractDescriptionsAppStore = "@App-Beschreibungen extrahieren...";
                public string T_ExtractSymbolsAppStoreSelected = "@Nur für ausgewählte App...";
                public string T_ExtractSymbolsAppStoreAll = "@Für alle Apps...";
                public string T_DevAppDescriptionJson = "@Baustein Beschreibung (JSON)";
                public string T_DevAppDescriptionShow = "@Anzeigen...";
                public string T_DevAppDescriptionSaveToFile = "@In Datei speichern...";
                /// <summary>
                /// The sizes 32x32 and 16x16 are fixed wording, not placeholders, so a translation
                /// must keep the numbers as written.
                /// </summary>
                public string T_SaveSymbol32 = "@Symbol (32x32) Speichern unter...";
                public string T_SaveSymbol16 = "@Symbol (16x16) Speichern unter...";
                public string T_Properties = "@Eigenschaften";
                public string T_Result = "@Ergebnis";
                public string T_Results = "@Ergebnisse";
                public string T_Templates = "@Vorlagen";
                public string T_Tree = "@Baum";
                public string T_ProjectTree = "@Projektbaum";
                public string T_Name = "@Name";
                public string T_StatValue = "@Statistikwert";
                public string T_TotalValues = "@Gesamt-Statistikwerte";
                public string T_ColumnNameLayout = "@Spalten-Name (Layout)";
                public string T_Type = "@Typ";
                public string T_DataType = "@Datentyp";
                public string T_Path = "@Pfad";
                public string T_State = "@Status";
                public string T_ResultState = "@Ergebnis Status";
                public string T_Rejected = "@Abgelehnt";
                public string T_Reason = "@Begründung";
                public string T_Badges = "@Verweise";
                public string T_Dependency = "@Abhängigkeit";
                public string T_User = "@Benutzer";
                public string T_Description = "@Beschreibung";
                /// <summary>
                /// Layout mapping prompts. The first asks for a layout and the second asks to
                /// assign a table column to each layout column name.
                /// </summary>
                public string T_PleaseSelectTableLayout = "@Bitte wählen Sie ein Tabellen-Layout:";
                public string T_PleaseAssignTableColumnToLayoutColumn = "@Bitte ordnen Sie jedem Spaltennamen im Layout jeweils eine Spalte aus der Tabelle zu.";
                /// <summary>
                /// Suffix filter labels for column candidates. Both end in a colon because the
                /// suffix value follows.
                /// </summary>
                public string T_AssignTableColumnSuffix = "@Alle Spalten-Kandidaten mit folgendem Suffix wählen:";
                public string T_CheckboxTableLayoutFilter = "@Nur Spalten-Namen anzeigen mit Suffix:";
                public string T_CheckboxMergeTableLayouts = "@Vorhandenes Layout komplett ersetzen";
                /// <summary>
                /// The line breaks shape the tooltip into three blocks.
                /// </summary>
                public string T_CheckboxMergeTableLayoutsToolTip = "@Wenn Sie diese Checkbox setzen, dann wird das Tabellen-Layout zurückgesetzt,\r\nbevor das Mapping übernommen wird.\r\n\r\nDas Resultat ist ein komplett neues Tabellen-Layout.";
                /// <summary>
                /// Column headers of the mapping grid: candidates, candidate count, active flag,
                /// layout info and column type.
                /// </summary>
                public string T_ColumnMatchCandidatesTable = "@Spalten-Kandidaten (Tabelle)";
                public string T_ColumnMatchCandidatesCount = "@Anzahl Kandidaten";
                public string T_ColumnActive = "@Aktiv";
                public string T_ColumnMappingToggleActive = "@Aktiv-Status für alle sichtbaren Spalten";
                public string T_ColumnLayoutInfo = "@Layout Info";
                public string T_ColumnLayoutType = "@Spalten-Typ";
                public string T_RecordCounters = "@Datensätze";
                public string T_General = "@Allgemein";
                public string T_Directories = "@Verzeichnisse";
                public string T_Directory = "@Verzeichnis";
                public string T_Insert = "@Einfügen";
                /// <summary>
                /// Help viewer texts. T_ShowCodeSnippetsButtonPrev and T_ShowCodeSnippetsButtonNext
                /// flip through examples under the "Umblättern:" label.
                /// </summary>
                public string T_ShowCodeSnippets = "@Hilfe anzeigen...";
                public string T_ShowCodeSnippetsHeader = "@Hilfe für Funktion:";
                public string T_ShowCodeSnippetsLabelHeader = "@Beispiel-Skript/Hilfe:";
                public string T_ShowCodeSnippetsButtonCopy = "@In Zwischenablage kopieren";
                public string T_ShowCodeSnippetsButtonPrev = "@Zurück";
                public string T_ShowCodeSnippetsButtonNext = "@Weiter";
                public string T_ShowCodeSnippetsLabelPrevNext = "@Umblättern:";
                public string T_Install = "@Installieren";
                public string T_Installed = "@Installiert";
                /// <summary>
                /// Language column actions for the localization editor. T_CopyContentFromDEV copies
                /// content from the [DEV] column.
                /// </summary>
                public string T_AddLanguage = "@Sprache hinzufügen";
                public string T_DeleteLanguage = "@Sprache entfernen";
                public string T_ClearColumn = "@Spalte leeren";
                public string T_CopyContentFromDEV = "@Inhalte übernehmen von [DEV]";
                public string T_Default = "@Standard";
                public string T_Move = "@Verschieben";
                public string T_LoadColumnStatistics = "@Spaltenstatistik laden";
                public string T_Text = "@Text";
                /// <summary>
                /// Same text as T_Diagram, kept separate for the same reason.
                /// </summary>
                public string T_Chart = "@Diagramm";
                /// <summary>
                /// General captions for editing, license info, errors and sorting.
                /// </summary>
                public string T_Edit = "@Bearbeiten";
                public string T_LicenseInfos = "@Lizenzinformationen";
                public string T_Error = "@Fehler";
                public string T_SortMode = "@Sortierung";
                /// <summary>
                /// Each sort direction has three lengths: full menu text, a short word, and a
                /// compact display form such as "AUF" or "AB".
                /// </summary>
                public string T_SortAsc = "@Aufsteigend sortieren";
                public string T_SortAsc_Short = "@Aufsteigend";
                public string T_SortAsc_ShortDisplay = "@AUF";
                public string T_SortDesc = "@Absteigend sortieren";
                public string T_SortDesc_Short = "@Absteigend";
                public string T_SortDesc_ShortDisplay = "@AB";
                public string T_OK = "@OK";
                /// <summary>
                /// Same text as T_Execute, "Ausführen"; the two are separate keys.
                /// </summary>
                public string T_Run = "@Ausführen";
                public string T_Abort = "@Abbrechen";
                public string T_Line = "@Zeile";
                public string T_LineNumber = "@Zeilennummer";
                public string T_License = "@Lizenz";
                public string T_LicenseFiles = "@Lizenzdateien";
                public string T_LicenseKey = "@Lizenzschlüssel";
                public string T_VendorKey = "@Herstellerschlüssel";
                public string T_Sum = "@Summe";
                /// <summary>
                /// Abbreviated captions with a trailing dot, short enough for narrow headers.
                /// T_Amount holds the full word "Anzahl".
                /// </summary>
                public string T_Avg = "@Avg.";
                public string T_Count = "@Anz.";
                public string T_TimeSpan = "@Dauer";
                public string T_Start = "@Start";
                public string T_End = "@Ende";
                public string T_ColumnName = "@Spaltenname";
                public string T_FormatString = "@Format";
                public string T_FileFormat = "@Dateiformat";
                public string T_Standard = "@Standard";
                public string T_AdvancedOptions = "@Erweiterte Optionen";
                /// <summary>
                /// Selection scope words: all, selected only and none.
                /// </summary>
                public string T_All = "@Alle";
                public string T_SelectedOnly = "@Nur ausgewählte";
                public string T_None = "@Keine";
                public string T_Group = "@Gruppe";
                /// <summary>
                /// The repeat label is abbreviated as "wiederh." so it stays short next to
                /// T_Password.
                /// </summary>
                public string T_Password = "@Kennwort";
                public string T_PasswordRepeat = "@Kennwort wiederh.";
                public string T_Property = "@Eigenschaft";
                public string T_Table = "@Tabelle";
                public string T_Yes = "@Ja";
                public string T_No = "@Nein";
                /// <summary>
                /// Same text as T_Abort, kept separate so the two can differ in other languages.
                /// </summary>
                public string T_Cancel = "@Abbrechen";
                public string T_Filter = "@Filter";
                public string T_Filter_ = "@Filter...";
                public string T_ID = "@ID";
                public string T_Keywords = "@Schlagworte";
                public string T_LicenseBinding = "@Lizenzbindung";
                public string T_Version = "@Version";
                public string T_VersionDescription = "@Versionsbeschreibung";
                /// <summary>
                /// The text is in the plural, "Icons", while the field name is singular.
                /// </summary>
                public string T_Icon = "@Icons";
                public string T_Template = "@Vorlage";
                public string T_Archive = "@Archivierung";
                /// <summary>
                /// Archive and localization menu entries. The ones ending in "..." are the edit,
                /// export, import and create actions.
                /// </summary>
                public string T_CreateArchive_ = "@Archiv erstellen...";
                public string T_Localization = "@Lokalisierung";
                public string T_LocalizationEdit_ = "@Lokalisierung bearbeiten...";
                public string T_LocalizationExport_ = "@Lokalisierung exportieren...";
                public string T_LocalizationImport_ = "@Lokalisierung importieren...";
                public string T_LocalizationReset = "@Lokalisierung zurücksetzen";
                public string T_Execute = "@Ausführen";
                /// <summary>
                /// Branch-scoped execute, test and search entries. The project-wide forms follow
                /// them.
                /// </summary>
                public string T_ExecuteBranch = "@Zweig ausführen";
                public string T_TestBranch = "@Zweig testen (Baustein-Skripte)";
                public string T_TestProject = "@Projektbaum testen (Baustein-Skripte)";
                public string T_SearchBranch = "@Zweig durchsuchen (Baustein-Skripte)";
                public string T_SearchProject = "@Projektbaum durchsuchen (Baustein-Skripte)";
                public string T_SearchAppStore = "@App-Store durchsuchen (Alle Baustein-Skripte)";
                /// <summary>
                /// Parameter entries. T_ProjectParametersOrder leads to the dialog titled by
                /// T_ProjectParameterOrderTitle.
                /// </summary>
                public string T_ParameterEdit = "@Parameter bearbeiten...";
                public string T_AssignParameters = "@Parameter zuordnen...";
                public string T_ProjectParametersOrder = "@Projekt-Parameter Reihenfolge ändern...";
                public string T_PasteElement = "@Element einfügen";
                public string T_Color = "@Farbe";
                public string T_Colors_ = "@Farben...";
                public string T_Colors = "@Farben";
                public string T_ParameterName = "@Parametername";
                public string T_Parameters = "@Parameter";
                public string T_AddParameter = "@Parameter hinzufügen";
                public string T_RemoveParameter = "@Parameter entfernen";
                public string T_Reference = "@Referenz";
                public string T_References = "@Referenzen";
                /// <summary>
                /// Contains the literal token #appName# rather than a {n} placeholder.
                /// String.Format leaves such a token unchanged, so an override should keep it
                /// spelled exactly as written.
                /// </summary>
                public string T_AppUnavailable = "@Benötigter Ziel-Baustein #appName# nicht verfügbar";
                /// <summary>
                /// Mapping captions: the columns of a table, the selected columns, and groups.
                /// </summary>
                public string T_ColumnMapping = "@Spaltenmapping";
                public string T_ColumnsOfTable = "@Spalten der Tabelle";
                public string T_SelectedColumns = "@Ausgewählte Spalten";
                public string T_Groups = "@Gruppen";
                public string T_EditIcon = "@Symbol ändern...";
                /// <summary>
                /// Data type names shown for parameters and columns, from yes/no through number
                /// kinds, table and file references, and date.
                /// </summary>
                public string T_Boolean = "@Ja / Nein";
                public string T_Number = "@Zahl";
                public string T_WholeNumber = "@Ganzzahl";
                public string T_RealNumber = "@Kommazahl";
                public string T_TableReference = "@Tabellenreferenz";
                public string T_FileReference = "@Dateipfad";
                public string T_Date = "@Datum";
                public string T_ChangeDate = "@Änderungsdatum";
                public string T_TableLayout = "@Tabellen-Layout";
                public string T_TableTemplateVisual = "@Tabellen-Template";
                /// <summary>
                /// Layout inheritance actions between a Baustein and its successor or predecessor.
                /// Replace and insert are the two ways of pulling a parent layout.
                /// </summary>
                public string T_InheritTableLayoutChild = "@Layout an Nachfolge-Baustein weitergeben";
                public string T_PullParentTableLayout = "@Kompatibles Layout von Vorgänger-Baustein ziehen";
                public string T_PullParentTableLayoutReplaceLocal = "@Layout komplett ersetzen";
                public string T_PullParentTableLayoutInsert = "@Layout einfügen";
                public string T_ChartLayout = "@Diagramm-Layout";
                public string T_Object = "@Objekt";
                public string T_ColumnLayouts = "@Spaltenlayouts";
                public string T_ColumnDataFormat = "@Spaltenformat";
                public string T_TableDisplayName = "@Anzeigename der Tabelle";
                public string T_RemoveAssignment = "@Zuordnung entfernen";
                public string T_DisplayName = "@Anzeigename";
                public string T_FilterCriterium = "@Filterkriterium";
                public string T_CompareValue = "@Vergleichswert";
                /// <summary>
                /// Filter operators are lowercase fragments that read as part of a condition, such
                /// as a column followed by "enthält" and a value. Each positive form here is
                /// followed by its negative.
                /// </summary>
                public string T_Equals = "@gleich";
                public string T_NotEquals = "@nicht gleich";
                public string T_Contains = "@enthält";
                public string T_ContainsNot = "@enthält nicht";
                public string T_StartsWith = "@beginnt mit";
                public string T_NotStartsWith = "@beginnt nicht mit";
                public string T_EndsWith = "@endet auf";
                public string T_NotEndsWith = "@endet nicht auf";
                public string T_LengthEquals = "@Länge gleich";
                public string T_LengthNotEquals = "Länge nicht gleich";
                public string T_LongerThan = "@länger als";
                public string T_ShorterThan = "@kürzer als";
                public string T_Null = "@NULL";
                public string T_NotNull = "@nicht NULL";
                public string T_IsNumeric = "@ist eine Zahl";
                public string T_IsNotNumeric = "@ist keine Zahl";
                public string T_IsDate = "@ist ein Datum";
                public string T_IsNotDate = "@ist kein Datum";
                /// <summary>
                /// Date operators "vor dem", "bis zum", "nach dem" and "ab dem" pair with the plain
                /// forms "vor", "bis", "nach" and "ab" below.
                /// </summary>
                public string T_BeforeDate = "@vor dem";
                public string T_UpToDate = "@bis zum";
                public string T_AfterDate = "@nach dem";
                public string T_FromDate = "@ab dem";
                public string T_Before = "@vor";
                public string T_UpTo = "@bis";
                public string T_After = "@nach";
                public string T_From = "@ab";
                public string T_AggregateFunction = "@Agregatfunktion";
                /// <summary>
                /// Aggregate names for counts, extremes, averages and spreads. The "(Stichprobe)"
                /// forms are the sample variants of variance and standard deviation.
                /// </summary>
                public string T_NumYes = "@Anzahl Ja";
                public string T_NumNo = "@Anzahl Nein";
                public string T_Amount = "@Anzahl";
                public string T_NumNull = "@Anzahl NULL";
                public string T_NumNotNull = "@Anzahl nicht NULL";
                public string T_Earliest = "@Am frühsten";
                public string T_Latest = "Am spätesten";
                public string T_LongestText = "@längster Text";
                public string T_ShortestText = "@kürzester Text";
                public string T_Maximum = "@Maximum";
                public string T_Minimum = "@Minimum";
                public string T_Average = "@Durchschnitt";
                public string T_Median = "@Median";
                public string T_Variance = "@Varianz";
                public string T_VarianceSample = "@Varianz (Stichprobe)";
                public string T_SD = "@Standardabweichung";
                public string T_SDSample = "@Standardabweichung (Stichprobe)";
                /// <summary>
                /// Text length aggregates: largest, smallest and average length.
                /// </summary>
                public string T_MaxTextLen = "@größte Länge";
                public string T_MinTextLen = "@kleinste Länge";
                public string T_AvgTextLen = "@Durchschnittslänge";
                public string T_Runtime = "@Laufzeit";
                public string T_DataSets = "@Datensätze";
                public string T_LicenseInfoDialogTitle = "@Lizenzinformationen anzeigen";
                /// <summary>
                /// License detail captions. T_LicenseExpireNoLimit is the word used when there is
                /// no expiry.
                /// </summary>
                public string T_LicenseExpire = "@Gültig bis";
                public string T_LicenseExpireNoLimit = "@unbegrenzt";
                public string T_LicenseCustomer = "@Kunde";
                /// <summary>
                /// {0} is a file name or path. T1_LicenseInfoCreatedAt takes an issue date in the
                /// same one-argument layout.
                /// </summary>
                public string T1_LicenseInfoLicenseFile = "@Lizenzdatei: {0}";
                public string T1_LicenseInfoCreatedAt = "@Ausgestellt: {0}";
                /// <summary>
                /// {0} goes in brackets and {1} after the colon.
                /// T1_LicenseInfoLicenseKeyExpireNoLimit keeps the same bracket but replaces {1}
                /// with fixed text.
                /// </summary>
                public string T2_LicenseInfoLicenseKey = "@Lizenz-Schlüssel [{0}]: {1}";
                public string T1_LicenseInfoLicenseKeyExpireNoLimit = "@Lizenz-Schlüssel [{0}]: unbegrenzt";
                /// <summary>
                /// Same layout as T2_LicenseInfoLicenseKey: {0} in brackets, then {1} after the
                /// colon.
                /// </summary>
                public string T2_LicenseInfoLicenseBinding = "@Lizenz-Bindung [{0}]: {1}";
                /// <summary>
                /// {0} goes in brackets and is followed by the user names.
                /// T_LicenseInfoUserNameActiveSuffix marks the active one.
                /// </summary>
                public string T1_LicenseInfoUserNames = "@Benutzernamen [{0}]:";
                /// <summary>
                /// The leading space separates the marker from the user name it is appended to.
                /// </summary>
                public string T_LicenseInfoUserNameActiveSuffix = "@ <- aktiv";
                public string T_Application = "@Programm";
                public string T_ShowDetails = "@Details anzeigen...";
                public string T_Add = "@Hinzufügen";
                /// <summary>
                /// Same wording as T_LocalizationTableAddMessage; the two are separate keys.
                /// </summary>
                public string T_AddMessage = "@Message-ID hinzufügen";
                public string T_ReadIn = "@einlesen";
                public string T_Developer = "@Entwickler";
                public string T_TemplateExport_ = "@Vorlage exportieren...";
                public string T_TemplateImport_ = "@Vorlage importieren...";
                public string T_Mode = "@Modus";
                /// <summary>
                /// Mode captions. T_MaintenanceModeOff ends maintenance mode, and T_MaintenanceMode
                /// with trailing dots enters it.
                /// </summary>
                public string T_ChangeMode = "@Modus wechseln";
                public string T_MaintenanceModeOff = "@Wartungsmodus beenden";
                public string T_Definition = "@Definition";
                public string T_Columns = "@Spalten";
                public string T_CultureName = "@Sprachen Kürzel";
                /// <summary>
                /// Baustein kind names: analysis, import, export and switch. T_Analyses, T_Import,
                /// T_Export and T_FlowControl further down are the matching category names, and
                /// T_FlowControl reads "Schalter".
                /// </summary>
                public string T_CalculationApp = "@Analyse Baustein";
                public string T_ImportApp = "@Import Baustein";
                public string T_ExportApp = "@Export Baustein";
                public string T_SwitchApp = "@Schalter Baustein";
                public string T_Time = "@Uhrzeit";
                /// <summary>
                /// The leading space separates this fragment from the word it follows, such as
                /// "Suche" in T1_SearchPattern. Dropping it joins the two words.
                /// </summary>
                public string T1_SearchPatternPlaceholder = "@ nach '{0}'";
                /// <summary>
                /// Search captions. T_SearchAllColumns and T_SearchSelectedColumns set the column
                /// scope.
                /// </summary>
                public string T_Search = "@Suche";
                public string T_SearchAllColumns = "@Alle Spalten...";
                public string T_SearchSelectedColumns = "@Ausgewählte Spalten...";
                /// <summary>
                /// {0} is an optional fragment such as the output of T1_SearchPatternPlaceholder.
                /// With abc as that fragment's argument the line reads "Suche nach 'abc'...", and
                /// with an empty {0} it reads "Suche...".
                /// </summary>
                public string T1_SearchPattern = "@Suche{0}...";
                /// <summary>
                /// {2} is the column count and is printed before {0} and {1}.
                /// T2_SearchResult_AllCols uses the same {0} and {1} without a column count.
                /// </summary>
                public string T3_SearchResult_v2 = "@Suche ({2} Spalte(n)): {0} '{1}'";
                public string T2_SearchResult_AllCols = "@Suche (alle Spalten): {0} '{1}'";
                public string T_Search_ = "@Suchen...";
                /// <summary>
                /// {0} is the hit count. For example, 12 gives "Treffer: 12".
                /// </summary>
                public string T1_SearchAllGenericUpdatePattern = "@Treffer: {0}";
                public string T_Refresh = "@Aktualisieren";
                public string T_FunctionCall = "@Funktionsaufruf";
                /// <summary>
                /// ".Net" is written in the text and should stay as written in a translation.
                /// </summary>
                public string T_DotNet_ = "@.Net...";
                public string T_DotNetModuleName = "@.Net Modulname";
                public string T_EditLayout = "@Layout bearbeiten";
                public string T_NumberFormat = "@Zahlenformat";
                public string T_NumberFormats = "@Zahlenformate";
                public string T_DateFormats = "@Datumsformate";
                public string T_Other = "@Sonstige";
                public string T_More = "@Weitere";
                /// <summary>
                /// The "mehr" and "weniger" labels each have a separate arrow field holding a
                /// single glyph, so the word and the arrow can be styled or translated
                /// independently.
                /// </summary>
                public string T_MoreOptionalParameters = "@mehr";
                public string T_MoreOptionalParametersArrow = "@˅";
                public string T_LessOptionalParameters = "@weniger";
                public string T_LessOptionalParametersArrow = "@˄";
                public string T_MoreOptions_ = "@Weitere Einstellungen...";
                public string T_LoadPreview = "@Vorschau laden";
                /// <summary>
                /// "de/aktivieren" names a toggle that turns editing on and off. T_HideUnhideColumn
                /// does the same for column visibility, next to the one-way forms hide and unhide.
                /// </summary>
                public string T_ActivateEdit = "@Bearbeitung de/aktivieren";
                public string T_HideUnhideColumn = "@Spalte aus/einblenden";
                public string T_HideColumn = "@Spalte ausblenden";
                public string T_UnhideColumn = "@Spalte einblenden";
                public string T_Layout = "@Layout";
                /// <summary>
                /// Series type names. The qualifiers in parentheses follow the field names: Stacked
                /// is "gestapelt", FullStacked adds "anteilig", Spline is "abgerundet", Step is
                /// "gestuft". For example, T_FullStackedSplineAreaSeries reads "Fläche (abgerundet,
                /// gestapelt, anteilig)".
                /// </summary>
                public string T_PieSeries = "@Kuchen";
                public string T_DonutSeries = "@Donut";
                public string T_NestedDonutSeries = "@Donut (gestapelt)";
                public string T_FunnelSeries = "@Trichter";
                public string T_LineSeries = "@Linie";
                public string T_AreaSeries = "@Fläche";
                public string T_StackedAreaSeries = "@Fläche (gestapelt)";
                public string T_FullStackedAreaSeries = "@Fläche (gerade, gestapelt, anteilig)";
                public string T_FullStackedSplineAreaSeries = "@Fläche (abgerundet, gestapelt, anteilig)";
                public string T_SplineAreaSeries = "@Fläche (abgerundet)";
                public string T_StackedSplineAreaSeries = "@Fläche (abgerundet, gestapelt)";
                public string T_StepAreaSeries = "@Fläche (gestuft)";
                /// <summary>
                /// Bar variants for side by side, stacked and proportional. A translation should
                /// keep the three qualifier words consistent with the area and line series.
                /// </summary>
                public string T_SideBySideBarSeries = "@Balken (nebeneinander)";
                public string T_SideBySideStackedBarSeries = "@Balken (nebeneinander, gestapelt)";
                public string T_SideBySideFullStackedBarSeries = "@Balken (nebeneinander, gestapelt, anteilig)";
                public string T_FullStackedBarSeries = "@Balken (gestapelt, anteilig)";
                public string T_SplineSeries = "@Kurve";
                public string T_StackedLineSeries = "@Linie (gestapelt)";
                public string T_FullStackedLineSeries = "@Linie (gestapelt, anteilig)";
                public string T_StepLineSeries = "@Linie (gestuft)";
                public string T_ScatterLineSeries = "@Scatter Line";
                public string T_PointSeries = "@Punkt";
                public string T_StackedStepAreaSeries = "@Fläche (gestuft, gestapelt)";
                public string T_FullStackedStepAreaSeries = "@Fläche (gestuft, gestapelt, anteilig)";
                public string T_WaterfallSeries = "@Wasserfall";
                /// <summary>
                /// Range, bubble, financial and box plot types. "Scatter Line" in
                /// T_ScatterLineSeries is left in English in the German text.
                /// </summary>
                public string T_OverlappedRangeBar = "@Bereich (überlappend)";
                public string T_RangeArea = "@Fläche (Bereich)";
                public string T_SideBySideRangeBar = "@Bereich (nebeneinander)";
                public string T_Bubble = "@Bubble";
                public string T_CandleStick = "@Finanzen (Kerze)";
                public string T_Stock = "@Finanzen (Kurs)";
                public string T_Boxplot = "@Boxplot";
                /// <summary>
                /// Diagram kinds: without axes for a single or several series, and XY for absolute
                /// or proportional values.
                /// </summary>
                public string T_NoAxisSingleSeriesDiagram2D = "@Achsenloses Diagramm (einzelne Serie)";
                public string T_NoAxisMultiSeriesDiagram2D = "@Achsenloses Diagramm (mehrere Serien)";
                public string T_XYDiagramAbsolute2D = "@XY-Diagramm (absolut)";
                public string T_XYDiagramRelative2D = "@XY-Diagramm (anteilig)";
                /// <summary>
                /// Series property captions: name, bubble size, opening and closing price, and
                /// color.
                /// </summary>
                public string T_SeriesName = "@Serienname";
                public string T_BubbleSize = "@Blasengröße";
                public string T_OpeningPrice = "@Öffnungskurs";
                public string T_ClosingPrice = "@Schlusskurs";
                public string T_DataSeries = "@Datenserie";
                public string T_DataSeriesPlural = "@Datenserien";
                public string T_SeriesColor = "@Serienfarbe";
                public string T_ShowInLegend = "@In Legende anzeigen";
                public string T_ChartTitle = "@Diagrammtitel";
                public string T_XAxisTitle = "@X-Achsentitel";
                public string T_YAxisTitle = "@Y-Achsentitel";
                public string T_ChartType = "@Diagrammtyp";
                public string T_ShowLegend = "@Legende anzeigen";
                public string T_Legend = "@Legende";
                public string T_LegendTitle = "@Legendentitel";
                public string T_LabelColumn = "@Beschriftungsspalte";
                public string T_AddSeries = "@Datenserie hinzufügen";
                /// <summary>
                /// Series kinds by the number of values per data point: one, two or four.
                /// </summary>
                public string T_SingleValueDataSeries = "@Einwert-Serie";
                public string T_DoubleValueDataSeries = "@Zweiwert-Serie";
                public string T_FourValueDataSeries = "@Vierwert-Serie";
                public string T_DefaultSeriesType = "@Standard Serientypen";
                /// <summary>
                /// Message type captions: information, warning and question.
                /// </summary>
                public string T_Info = "@Information";
                public string T_Warning = "@Warnung";
                public string T_Question = "@Frage";
                /// <summary>
                /// Preview limit caption. The tooltip states that turning the limit off loads all
                /// data points.
                /// </summary>
                public string T_PreviewLimit = "@Vorschaulimit";
                public string T_PreviewLimitEnabledTooltip = "@Vorschaulimit aktivieren. Wenn deaktiviert, werden alle Datenpunkte geladen (ohne Begrenzung).";
                /// <summary>
                /// {0} is the number of overridden column layouts. For example, 3 gives
                /// "Überschriebene Spaltenlayouts: 3".
                /// </summary>
                public string T1_TableLayoutDetails = "@Überschriebene Spaltenlayouts: {0}";
                public string T_AddScript = "@Script hinzufügen";
                public string T_RemoveScript = "@Script entfernen";
                /// <summary>
                /// {0} is the script name in single quotes. T1_CopyScriptObjectToClipboard,
                /// T1_LoadScriptToViewer and T1_SaveAppScriptToFile take the same single argument.
                /// </summary>
                public string T1_CopyScriptToClipboard = "@Quellcode von Script '{0}' in Zwischenablage kopieren (Text)";
                public string T1_CopyScriptObjectToClipboard = "@Script '{0}' in Zwischenablage kopieren (Objekt)";
                public string T_PasteScriptObjectFromClipboard = "@Script aus Zwischenablage einfügen (Objekt)";
                public string T1_LoadScriptToViewer = "@Quellcode von Script '{0}' anzeigen...";
                public string T1_SaveAppScriptToFile = "@Script-Datei speichern für '{0}'...";
                public string T_SaveAllScriptFiles = "@Alle Script-Dateien speichern...";
                public string T_LoadScriptToViewer = "@Quellcode anzeigen...";
                public string T_Note = "@Notiz";
                public string T_PointLabels = "@Datenpunkte beschriften";
                /// <summary>
                /// The leading space makes this a suffix to a series name. {0} is shown with a "k",
                /// so it is given in thousands: {0} = 12 reads " (~12k Pkt.)".
                /// </summary>
                public string T1_ChartSeriesReducedPointsSuffix = "@ (~{0}k Pkt.)";
                /// <summary>
                /// {0} is the approximate total of points, shown without the thousands unit used by
                /// T1_ChartSeriesReducedPointsSuffix.
                /// </summary>
                public string T1_ChartAnnotationReducedPoints = "@Darstellung: Punkte reduziert (~{0} gesamt)";
                /// <summary>
                /// Contains no placeholder despite the T1_ prefix. String.Format ignores surplus
                /// arguments, so passing one leaves the text unchanged.
                /// </summary>
                public string T1_ChartAnnotationReducedPointsMulti = "@Darstellung: Punkte reduziert";
                /// <summary>
                /// Contains no placeholder despite the T1_ prefix, so any argument passed is
                /// ignored.
                /// </summary>
                public string T1_ChartErrorSeriesTypeMixForbidden = "@Dieses Diagramm enthält Serien-Typen, die nicht kombiniert werden können (z. B. Kreis- oder Trichterdiagramme zusammen mit Linien-, Balken- oder Punkt-Diagrammen).\r\nBitte verwenden Sie in einem Diagramm nur gleiche Typen.";
                /// <summary>
                /// {0} is the maximum number of data points allowed for pie and funnel charts. The
                /// text tells the user this limit is adjustable in the user settings.
                /// </summary>
                public string T1_ChartErrorPieThresholdExceeded = "@Für Kreis- und Trichterdiagramme sind maximal {0} Datenpunkte erlaubt – bei mehr Segmenten ist das Diagramm kaum noch lesbar.\r\nDie Grenze kann in den Benutzereinstellungen angepasst werden.";
                /// <summary>
                /// Chart validation messages without placeholders, so they can be shown without
                /// formatting.
                /// </summary>
                public string T_ChartErrorNoChartTypeSelected = "@Es wurde kein Diagrammtyp ausgewählt.";
                public string T_ChartErrorNoSeriesTypeSelected = "@Für eine oder mehrere Datenserien ist kein Serientyp ausgewählt.";

                /// <summary>
                /// "\r\n" splits the message into a statement and an instruction on two lines.
                /// </summary>
                public string T_ChartErrorStackedSeriesMustBeSameType = "@Bei gestapelten Diagrammtypen müssen alle Datenserien vom gleichen Serientyp sein.\r\nBitte verwenden Sie ausschließlich den gleichen gestapelten Serientyp für alle Serien.";

                /// <summary>
                /// Legend positions. Outside positions have full texts with "(außerhalb)", and
                /// inside corners use "(innen)". The radio button forms below leave these
                /// qualifiers out.
                /// </summary>
                public string T_LegendPosition = "@Legende positionieren";
                public string T_LegendPositionTopOutside = "@Oben (außerhalb)";
                public string T_LegendPositionBottomOutside = "@Unten (außerhalb)";
                public string T_LegendPositionLeftOutside = "@Links (außerhalb)";
                public string T_LegendPositionRightOutside = "@Rechts (außerhalb)";
                public string T_LegendPositionLeftTop = "@Links oben (innen)";
                public string T_LegendPositionLeftBottom = "@Links unten (innen)";
                public string T_LegendPositionRightTop = "@Rechts oben (innen)";
                public string T_LegendPositionRightBottom = "@Rechts unten (innen)";
                public string T_LegendPositionTopOutsideRadioButton = "@Oben";
                public string T_LegendPositionBottomOutsideRadioButton = "@Unten";
                public string T_LegendPositionLeftOutsideRadioButton = "@Links";
                public string T_LegendPositionRightOutsideRadioButton = "@Rechts";
                /// <summary>
                /// "\r\n" stacks the corner-position labels on two lines, while the edge positions
                /// stay on one line.
                /// </summary>
                public string T_LegendPositionLeftTopRadioButton = "@Links,\r\noben";
                public string T_LegendPositionLeftBottomRadioButton = "@Links,\r\nunten";
                public string T_LegendPositionRightTopRadioButton = "@Rechts,\r\noben";
                public string T_LegendPositionRightBottomRadioButton = "@Rechts,\r\nunten";

                /// <summary>
                /// Update entries for a Baustein, one loaded from a package file, the whole
                /// project, or one branch.
                /// </summary>
                public string T_ReplaceWithTemplate = "@Baustein aktualisieren";
                public string T_ReplaceWithTemplatePackage = "@Baustein aktualisieren (Datei laden)";
                public string T_ReplaceWithTemplateRoot = "@Alle Bausteine im Projekt aktualisieren";
                public string T_ReplaceWithTemplateBranch = "@Alle Bausteine im Zweig aktualisieren";
                public string T_EditScript_ = "@Skript bearbeiten...";


                /// <summary>
                /// Without the trailing dots. T_EditScript_ is the menu form with them.
                /// </summary>
                public string T_EditScript = "@Skript bearbeiten";
                public string T_EditReferences_ = "@Referenzen bearbeiten...";
                public string T_BackupTable = "@Tabelle speichern";
                public string T_NewDirectory = "@Neuer Ordner";
                public string T_NewResourceFile = "@Neue Ressourcen-Datei";
                public string T_ImportResourceFile = "@Datei importieren...";
                /// <summary>
                /// Same text as T_RefreshBaseDirectory, "Aktualisieren"; the two are separate keys.
                /// </summary>
                public string T_RefreshResources = "@Aktualisieren";
                public string T_RefreshBaseDirectory = "@Aktualisieren";
                public string T_AddBaseDirectory = "@Basis-Ordner hinzufügen";
                public string T_RemoveDirectory = "@Basis-Ordner Verknüpfung entfernen";
                public string T_OpenDirectory = "@Im File-Explorer anzeigen...";
                public string T_DeleteResource = "@Löschen";
                public string T_ImportResource = "@Verknüpfung ins Projekt einfügen";
                public string T_CreateDirectory = "@Unterordner";
                public string T_OATableBackup = "@OA Tabellen-Backup";
                /// <summary>
                /// {0} is a file type name. For example, PDF gives "PDF-Datei...". The fixed
                /// variants below have the same "...-Datei..." shape for Excel, text and CSV.
                /// </summary>
                public string T1_NewResourceTemplatePlaceholder_ = "@{0}-Datei...";
                public string T_NewResourceTemplateExcel_ = "@Excel-Datei...";
                public string T_NewResourceTemplateText_ = "@Text-Datei...";
                public string T_NewResourceTemplateCSV_ = "@CSV-Datei...";
                public string T_NewResourceTemplateOAx_ = "@OA-Tabelle...";
                public string T_NewResourceTemplateAllFiles_ = "@Alle Dateien...";
                /// <summary>
                /// Freeze and unfreeze pair for a Baustein.
                /// </summary>
                public string T_FreezeApp = "@Baustein einfrieren";
                public string T_UnFreezeApp = "@Baustein auftauen";
                public string T_Function = "@Funktion";
                public string T_Variants = "@Anzahl verschiedener Werte";
                public string T_ProjectParameter = "@Als Projekt Parameter verwenden";
                /// <summary>
                /// Same text as T_ProjectResultRemove, "Von Projekt-Element lösen", for detaching a
                /// parameter or a result. The two are separate keys.
                /// </summary>
                public string T_ProjectParameterRemove = "@Von Projekt-Element lösen";
                public string T_ProjectResult = "@An Projekt-Element anheften";
                public string T_ProjectResultRemove = "@Von Projekt-Element lösen";
                public string T_ResultsAndProperties = "@Ergebnisse / Eigenschaften";
                public string T_Reset = "@Zurücksetzen";
                public string T_ResetCustomName = "@Bezeichner zurücksetzen";
                public string T_GotoTreeNode = "@Springe zu Baustein";
                public string T_ResetColumnLayout = "@Spalten-Layout zurücksetzen";
                public string T_CopyColumnLayout = "@Spalten-Layout kopieren";
                /// <summary>
                /// Merge and replace are the two paste modes for a table layout. T_TableLayoutPaste
                /// and T_TableLayoutPasteReplace show a similar pair in other wording.
                /// </summary>
                public string T_PasteTableLayoutMerge = "@Tabellen-Layout einfügen (Verschmelzen)";
                public string T_PasteTableLayoutReplace = "@Tabellen-Layout einfügen (Ersetzen)";
                public string T_PasteColumnLayout = "@Spalten-Layout einfügen";
                public string T_DeleteColumnLayout = "@Spalten-Layout entfernen";
                public string T_DeleteColumnPosition = "@Spalten-Position zurücksetzen";
                public string T_DeleteColumnWidth = "@Spalten-Breite zurücksetzen";
                public string T_SaveTableLayout = "@Tabellen-Layout speichern";
                public string T_RemoveTableLayout = "@Tabellen-Layout entfernen";
                public string T_RestoreTableLayout = "@Tabellen-Layout zurücksetzen/entfernen";
                public string T_AddNewTableLayout = "@Neues Tabellen-Layout hinzufügen";
                public string T_CopyTableLayout = "@Tabellen-Layout kopieren";
                public string T_DuplicateTableLayout = "@Tabellen-Layout duplizieren";
                public string T_ExportTableLayout = "@Tabellen-Layout exportieren...";
                public string T_ImportTableLayout = "@Tabellen-Layout importieren...";
                public string T_EditTableLayout = "@Tabellen-Layout bearbeiten";
                public string T_LoadTableLayout = "@Tabellen-Layout laden";
                public string T_TableLayoutColumnMapping = "@Tabellen-Layout: Spaltenmapping";
                public string T_EditTableLayout2 = "@Tabellen-Layout editieren (Name/Beschreibung)...";
                public string T_EditTableLayoutName = "@Layout-Name:";
                public string T_EditTableLayoutDesc = "@Layout-Beschreibung:";
                public string T_SaveTableLayoutMenu = "@Tabellen-Layout speichern...";
                /// <summary>
                /// Store entries. The "[Store]" tag in square brackets appears in several texts and
                /// should be kept the same across them.
                /// </summary>
                public string T_TableLayoutStore = "@Tabellen-Layout Store";
                public string T_ClearTableLayoutStore = "@Tabellen-Layout [Store] leeren";
                public string T_ExportTableLayoutStore = "@Tabellen-Layout [Store] exportieren...";
                public string T_ImportTableLayoutStore = "@Tabellen-Layout [Store] importieren...";
                /// <summary>
                /// {0} is the number of entries that would be removed.
                /// </summary>
                public string T1_ClearTableLayoutStoreQuestion = "@Soll der Tabellen-Layout [Store] wirklich geleert werden ({0} Einträge)?";
                /// <summary>
                /// {0} is a layout name in single quotes, and the text is a yes/no question. The
                /// three column questions below take a column name the same way.
                /// </summary>
                public string T1_RemoveTableLayoutContainerQuestion = "@Soll das Tabellen-Layout '{0}' aus dem [Store] gelöscht werden?";
                public string T1_RemoveColumnLayoutQuestion = "@Soll das Layout für die Spalte '{0}' aus dem Tabellen-Layout entfernt werden?";
                public string T1_RemoveColumnPositionQuestion = "@Soll die Spalten-Position für die Spalte '{0}' aus dem Tabellen-Layout entfernt werden?";
                public string T1_RemoveColumnWidthQuestion = "@Soll Spalten-Breite für die Spalte '{0}' aus dem Tabellen-Layout entfernt werden?";
                public string T_ColumnLayoutReset = "@Alle Spalten-Layouts zurücksetzen";
                /// <summary>
                /// Short reset targets: layout, order and width. Each is one word because the
                /// caption T_ColumnLayoutReset comes before them.
                /// </summary>
                public string T_ResetColumns = "@Layout";
                public string T_ResetOrder = "@Reihenfolge";
                public string T_ResetWidth = "@Breite";
                public string T_AdvancedTableLayout = "@Table-Layout: Erweiterte Optionen";
                public string T_AdvancedTableLayoutGroupInheritance = "@Layout-Vererbung";
                public string T_AdvancedTableLayoutGroupMode = "@Modus beim Ziehen eines Layouts";
                public string T_Analyses = "@Analysen";
                public string T_Import = "@Import";
                public string T_Export = "@Export";
                public string T_FlowControl = "@Schalter";
                public string T_Charts = "@Diagramme";
                /// <summary>
                /// The text asks to respect case. T_TableFreeTextSearchDialogCheckCase uses the
                /// opposite wording.
                /// </summary>
                public string T_CaseSensitve = "@Groß-, Kleinschreibung beachten";
                public string T_TrimText = "@Text trimmen";
                /// <summary>
                /// Sounds-like operators, each with a negative form, next to the other filter
                /// operators.
                /// </summary>
                public string T_SoundsLike = "@klingt wie";
                public string T_ContainsTextThatSoundsLike = "@enthält Text der klingt wie";
                public string T_DoesNotContainTextThatSoundsLike = "@enthält keinen Text der klingt wie";
                public string T_SoundsNotLike = "@klingt nicht wie";
                public string T_ColorPalette = "@Farbpalette";
                public string T_Rename = "@Umbenennen";
                public string T_Duplicate = "@Duplizieren";
                public string T_DuplicateResource = "@Ressource duplizieren";
                public string T_ResultName = "@Ergebnisname";
                public string T_Tables = "@Tabellen";
                public string T_OfTable = "@aus Tabelle";
                public string T_ShowAll = "@alle anzeigen";
                public string T_SaveTableAsResource_ = "@Tabelle als Ressource speichern...";
                public string T_SaveTableSelectionAsResourceTable_ = "@Ausgewählte Zellen als Ressource speichern...";
                public string T_SaveAppAsResource_ = "@Baustein(e) als Ressource speichern...";
                public string T_Resource = "@Ressource";
                public string T_Total = "@Gesamt";
                public string T_Portion = "@Anteil";
                public string T_Percent = "@Prozent";
                /// <summary>
                /// Union and intersection entries, both ending in "...".
                /// </summary>
                public string T_Union_ = "@Vereinigunsmenge...";
                public string T_Intersection_ = "@Schnittmenge...";
                public string T_DataView = "@Sichtungsmodus";
                public string T_SizeOnHarddrive = "@Speicherplatz";
                public string T_SelectReference = "@Referenz auswählen";
                /// <summary>
                /// Proxy authentication caption, with a trailing-dots form in T_ProxyAuth_ for the
                /// menu.
                /// </summary>
                public string T_ProxyAuth = "@Proxy Authentifizierung";
                public string T_ProxyAuth_ = "@Proxy Authentifizierung...";
                public string T_Username = "@Benutzername";
                public string T_UserRole = "@Rolle";
                public string T_Test = "@Test";
                public string T_SaveSettings = "@Einstellungen speichern";
                public string T_Notification = "";
                public string T_InsertGroup = "@Gruppe einfügen";
                public string T_JumpToAppNode = "@Springe zu Baustein...";
                public string TLoginInfo = "@Anmeldeinformationen";
                public string T_Teamviewer = "@Teamviewer";
                public string T_Forum = "@Forum";
                public string T_Roadmap = "@Ideen/Roadmap";
                public string T_Downloadcenter_ = "@Download-Center...";
                public string T_VideoTutorials = "@Video-Tutorials";
                /// <summary>
                /// Maintenance and update captions. T_Check4AppVersions queries online, and
                /// T_Check4AppVersionsProject works on the project, as the texts say.
                /// </summary>
                public string T_Maintenance = "@Wartung";
                public string T_Maintenance_ = "@Wartung...";
                public string T_UpdateAll = "@Alle aktualisieren";
                public string T_Downloadcenter = "@Download-Center";
                public string T_Download = "@Herunterladen";
                public string T_Download_ = "@Herunterladen...";
                public string T_Component = "@Komponente";
                public string T_Available = "@Verfügbar";
                public string T_Check4Updates = "@Nach Updates suchen";
                public string T_Check4AppVersions = "@App-Versionen abfragen (Online)";
                public string T_Check4AppVersionsProject = "@App-Versionen ermitteln (Projekt)";
                public string T_ExportReleaseCandidates = "@Release-Kandidaten (Bausteine) exportieren";
                /// <summary>
                /// Directory captions for program, user data, licenses, vendor certificates,
                /// Bausteine, downloads and backups.
                /// </summary>
                public string T_ApplicationLicense = "@Programmlizenz";
                public string T_ProgramDir = "@Programm";
                public string T_UserDir = "@Benutzerdaten";
                public string T_ApplicationLicenseDir = "@Lizenzen (Programm)";
                public string T_TemplateLicenseDir = "@Lizenzen (Bausteine)";
                public string T_VendorCertificatesDir = "@Herstellerzertifikate";
                public string T_TemplateDir = "@Bausteine";
                public string T_TemplateDownloadDir = "@Bausteine (Download)";
                public string T_BackupDir = "@Backups (Projekte)";
                public string T_AddTemplateLicense = "@Bausteinlizenz hinzufügen...";
                public string T_ColumnScript = "@Skript";
                public string T_Remove = "@Entfernen";
                /// <summary>
                /// {0} is a count, and "(n)" covers singular and plural without a count-dependent
                /// form. For example, 2 gives "2 neue Spalte(n)".
                /// </summary>
                public string T1_NewColumns = "@{0} neue Spalte(n)";
                /// <summary>
                /// Proxy settings captions: address, bypass for local addresses, and a test action.
                /// </summary>
                public string T_ProxyAddress = "@Adresse";
                public string T_BypassProxyOnLocal = "@Lokale Adressen umgehen";
                public string T_TestConnection_ = "@Verbindung testen...";
                public string T_Proxy = "@Proxy";
                public string T_ProxySetup = "@Proxy Einstellungen";
                public string T_ExportToPng = "@Als Gafik speichern";
                public string T_AssignParameter = "@Parameter zuordnen";
                public string T_Assign = "@Zuordnen";
                public string T_Sort_ = "@Sortieren...";
                /// <summary>
                /// Pair of markers for whether something is allowed in a script.
                /// </summary>
                public string T_ScriptOK = "@Skript erlaubt";
                public string T_ScriptNotOK = "@Nicht im Skript erlaubt";
                /// <summary>
                /// Date part captions, followed by the seven weekday names from Monday to Sunday.
                /// </summary>
                public string T_DayOfWeek = "@Wochentag";
                public string T_Month = "@Monat";
                public string T_DayOfMonth = "@Tag des Monats";
                public string T_EndOfMonth = "@Letzter Tag des Monats";
                public string T_Monday = "@Montag";
                public string T_Tuesday = "@Dienstag";
                public string T_Wednesday = "@Mittwoch";
                public string T_Thursday = "@Donnerstag";
                public string T_Friday = "@Freitag";
                public string T_Saturday = "@Samstag";
                public string T_Sunday = "@Sonntag";
                /// <summary>
                /// Same text as T_ReplaceWithTemplateBranch, "Alle Bausteine im Zweig
                /// aktualisieren"; the two are separate keys.
                /// </summary>
                public string T_ResetAll = "@Alle Bausteine im Zweig aktualisieren";
                public string T_ResetAllPackage = "@Alle Bausteine im Zweig aktualisieren (Datei laden)";
                public string T_Special = "@Spezial";
                public string T_ResetTemplates = "@Bausteine zurücksetzen";
                public string T_ImportAppPackage = "@Bausteine importieren...";
                public string T_MaintenanceMode = "@Wartungsmodus...";
                /// <summary>
                /// Log viewer captions. The five T_LogCol... fields are column headers, and
                /// T_LogColSource reads "Datei".
                /// </summary>
                public string T_LogViewer = "@Log Viewer";
                public string T_CurrentLogs = "@Aktuelle Logs";
                public string T_LogArchive = "@Log-Archiv";
                public string T_LogAllEntries = "@Alle Log Einträge";
                public string T_LogColTimeStamp = "@Zeitstempel";
                public string T_LogColLevel = "@Level";
                public string T_LogColLogger = "@Logger";
                public string T_LogColMessage = "@Meldung";
                public string T_LogColSource = "@Datei";
                /// <summary>
                /// Labels of the log viewer controls, each ending in a colon.
                /// </summary>
                public string T_LogSearch = "@Suche:";
                public string T_LogSelectFile = "@Log-File auswählen:";
                public string T_LogSelectedMessage = "@Ausgewählte Meldung:";
                public string T_LogOpenFolder = "@Verzeichnis im Explorer öffnen";
                public string T_LogCopyMessage = "@Ausgewählte Meldung in die Zwischenablage kopieren";
                public string T_LogWordWrap = "@Automatischer Zeilenumbruch";
                /// <summary>
                /// Takes one argument, the row count, despite the plain T_ prefix.
                /// </summary>
                public string T_LogRowCount = "@{0} Zeilen";
                /// <summary>
                /// General captions for opening a project, first and last value, and the proxy
                /// switch.
                /// </summary>
                public string T_LoadProject = "@Projekt öffnen";
                public string T_FirstValue = "@Erster Wert";
                public string T_LastValue = "@Letzter Wert";
                public string T_UseProxy = "@Proxy verwenden";
                /// <summary>
                /// Pattern operators for schema, wildcard and regex, next to the other filter
                /// operators.
                /// </summary>
                public string T_MatchesPattern = "@entspricht Schema";
                public string T_MatchesWildcard = "@entspricht Wildcard";
                public string T_IsRegex = "@ist Regex Pattern";
                public string T_Customize_ = "@anpassen...";
                /// <summary>
                /// The square brackets mark a hidden column in the text.
                /// </summary>
                public string T_ColumnHidden = "@[ausgeblendet]";
                public string T_ExceptionResultButtonMoreInfo = "@Weitere Infos...";

                // MCP, Schlagworte, Signatur, Bestandsliste, Hervorhebung, Schnappschuss
                public string T_KeywordsClear = "@Schlagworte löschen";
                /// <summary>
                /// Keyword clipboard actions: copy, and paste from the clipboard.
                /// </summary>
                public string T_KeywordsCopyClipboard = "@Schlagworte kopieren";
                public string T_KeywordsImportClipboard = "@Schlagworte aus Zwischenablage einfügen";
                public string T_SignatureCopyClipboard = "@Signatur kopieren";
                public string T_CustomerLegacyListMasterKey = "@Herstellerschlüssel";
                public string T_CustomerLegacyListCustomer = "@Kunde";
                public string T_CustomerLegacyListTarget = "@Zieldatei";
                /// <summary>
                /// {0} is a count. For example, 5 gives "Geprüft: 5", while
                /// T1_CustomerLegacyListReviewed puts the same number in parentheses: "Geprüfte
                /// Bausteine (5)".
                /// </summary>
                public string T1_CustomerLegacyListCountReviewed = "@Geprüft: {0}";
                public string T1_CustomerLegacyListCountNotReviewed = "@Nicht geprüft: {0}";
                public string T1_CustomerLegacyListReviewed = "@Geprüfte Bausteine ({0})";
                public string T1_CustomerLegacyListNotReviewed = "@Nicht geprüfte Bausteine ({0})";
                /// <summary>
                /// MCP instance and PIN captions. T_McpPinLocked is the state word for a locked
                /// PIN.
                /// </summary>
                public string T_McpInstanceId = "@Instanz";
                public string T_McpPin = "@PIN";
                public string T_McpPinLocked = "@gesperrt";
                /// <summary>
                /// Takes one argument despite the plain T_ prefix. {0} is followed by "s", so 10
                /// gives "Auswahl (10 s)".
                /// </summary>
                public string T_McpSelectBadge = "@Auswahl ({0} s)";
                /// <summary>
                /// Release level captions. T_McpReleaseLevelNotEnabled is the word for a level that
                /// is not enabled.
                /// </summary>
                public string T_McpReleaseProjectStructure = "@Projektstruktur freigeben";
                public string T_McpReleaseLevelsAdjust = "@Freigabestufen anpassen";
                public string T_McpReleaseLevelNotEnabled = "@nicht freigeschaltet";
                public string T_McpReleaseLevelParameterValues = "@Parameterwerte";
                public string T_McpReleaseLevelColumnNames = "@Spaltennamen";
                public string T_McpReleaseLevelNodeNames = "@Knotennamen";
                public string T_McpReleaseLevelAppTexts = "@Bausteintexte";
                public string T_McpReleaseLevelNodeComments = "@Knotenkommentare";
                public string T_McpReleaseLevelResourcePool = "@Ressourcen-Pool";
                public string T_McpReleaseLevelStatisticValues = "@Statistikwerte";
                public string T_McpReleaseLevelExecution = "@Ausführung";
                public string T_McpAssignmentReference = "@Referenz";
                public string T_McpAssignmentRemoved = "@entfernt";
                /// <summary>
                /// Both this text and T_McpAssignmentMore take one argument despite the T_ prefix.
                /// For example, 3 gives "3 Werte" and "und 3 weitere".
                /// </summary>
                public string T_McpAssignmentMultiple = "@{0} Werte";
                public string T_McpAssignmentMore = "@und {0} weitere";
                /// <summary>
                /// {0} is added and {1} removed. For example, 3 and 1 give "+3/-1".
                /// </summary>
                public string T2_McpAssignmentEdited = "@+{0}/-{1}";
                public string T_McpRunThroughDialogTitle = "@Durchlauf-Modus";
                /// <summary>
                /// {0} goes after "Für" and {1} inside the parenthesis. Arguments A and B give "Für
                /// A (gekoppelt um B)".
                /// </summary>
                public string T2_McpRunThroughFor = "@Für {0} (gekoppelt um {1})";
                /// <summary>
                /// Header for the list of steps allowed without a prompt. The row texts below name
                /// those steps.
                /// </summary>
                public string T_McpRunThroughListHeader = "@Ohne Rückfrage erlaubt:";
                public string T_McpRunThroughRowInsert = "@Bausteine einfügen";
                public string T_McpRunThroughRowParameters = "@Parameter setzen";
                public string T_McpRunThroughRowMappings = "@Zuordnungen ändern";
                public string T_McpRunThroughRowRename = "@Knoten umbenennen";
                public string T_McpRunThroughRowShow = "@Knoten anzeigen";
                public string T_McpRunThroughRowExecute = "@Knoten ausführen";
                public string T_McpRunThroughRowStatistics = "@Statistik lesen (Rückfrage je nach Freigabe)";
                /// <summary>
                /// Suffix fragments that start with a space and are wrapped in parentheses. {0} is
                /// the missing release level in the first two, and the third takes no argument.
                /// </summary>
                public string T1_McpRunThroughLevelOff = "@ (nicht freigegeben: {0})";
                public string T1_McpRunThroughRenameGroupsOnly = "@ (nur Gruppen; {0} nicht freigegeben)";
                public string T_McpRunThroughFeatureNotEnabled = "@ (nicht freigeschaltet)";
                /// <summary>
                /// Package size caption. The hint below says the mode ends after this number of
                /// steps.
                /// </summary>
                public string T_McpRunThroughPackage = "@Paketgröße (Schritte):";
                public string T_McpRunThroughPackageHint = "@Nach dieser Anzahl Schritte endet der Modus.";
                /// <summary>
                /// Snapshot option. T_McpRunThroughSnapshotReplaces warns that an existing snapshot
                /// gets replaced.
                /// </summary>
                public string T_McpRunThroughSnapshot = "@Vorher einen Schnappschuss des Projekts erstellen";
                public string T_McpRunThroughSnapshotReplaces = "@Der vorhandene Schnappschuss wird ersetzt.";
                /// <summary>
                /// Explains the mode, and T_McpRunThroughWaysOut lists how it ends. Both are full
                /// sentences with no argument.
                /// </summary>
                public string T_McpRunThroughAgentic = "@Im Durchlauf-Modus arbeitet der KI-Client die freigegebenen Schritte ohne einzelne Rückfrage ab.";
                public string T_McpRunThroughWaysOut = "@Der Modus endet mit dem Paket, über die Statusleiste oder beim Schließen des Projekts.";
                public string T_McpRunThroughSwitchOn = "@Einschalten";
                public string T_CopyToClipboard = "@In Zwischenablage kopieren";
                /// <summary>
                /// Result column menu captions: hide, background color, format, name, and the three
                /// reset actions.
                /// </summary>
                public string T_ResultColumnHide = "@Spalte(n) ausblenden";
                public string T_ResultColumnBackgroundColor = "@Hintergrundfarbe";
                public string T_ResultColumnFormat = "@Format";
                public string T_ResultColumnDisplayName = "@Spaltenname";
                public string T_ResultColumnResetWidth = "@Spaltenbreite zurücksetzen";
                public string T_ResultColumnResetPosition = "@Spaltenposition zurücksetzen";
                public string T_ResultColumnResetLayout = "@Spalten-Layout zurücksetzen";
                public string T_TableLayoutCopy = "@Tabellen-Layout kopieren";
                public string T_TableLayoutPaste = "@Tabellen-Layout einfügen";
                public string T_TableLayoutPasteReplace = "@Tabellen-Layout einfügen (ersetzen)";
                /// <summary>
                /// Short search mode names. The longer captions with a colon are the
                /// T_SearchTableMode... fields.
                /// </summary>
                public string T_SearchModeContains = "@Enthält";
                public string T_SearchModeWildcard = "@Platzhalter";
                public string T_SearchModeRegex = "@Regulärer Ausdruck";
                public string T_SearchModeCondition = "@Bedingung";
                public string T_DataMode = "@Datenmodus";
                /// <summary>
                /// Row jump label, ending in a colon. The dialog titles for the same action are
                /// T_GotoTableRowDialogTitle and its error variant.
                /// </summary>
                public string T_GotoTableRow = "@Gehe zu Zeile:";
                /// <summary>
                /// {0} count, {1} sum, {2} minimum, {3} maximum, {4} mean of the selected numeric cells.
                /// </summary>
                public string T5_SelectedCellStatistics = "@Anzahl: {0:N0}   Summe: {1:N2}   Min: {2:N2}   Max: {3:N2}   Mittelwert: {4:N2}";
                /// <summary>
                /// N0 and N2 in T5_SelectedCellStatistics apply to numeric arguments: N0 gives
                /// whole numbers with group separators and N2 two decimals, with culture-specific
                /// separators. Under de-DE, a count of 1234 shows as "1.234" and a sum of 1234.56
                /// as "1.234,56".
                /// </summary>
                public string T_Column = "@Spalte";
                public string T_Rows = "@Zeilen";
                /// <summary>
                /// Localization table actions for adding and removing language and message IDs,
                /// plus copying from [DEV].
                /// </summary>
                public string T_LocalizationTableAddLanguage = "@Sprach-ID hinzufügen";
                public string T_LocalizationTableRemoveLanguage = "@Sprach-ID entfernen";
                public string T_LocalizationTableRemoveMessage = "@Message-ID entfernen";
                public string T_LocalizationTableCopyFromDEV = "@Von [DEV] kopieren";
                /// <summary>
                /// Confirmation with no argument, used once a project snapshot exists, as the text
                /// states.
                /// </summary>
                public string T_SnapshotCaptured = "@Schnappschuss des Projekts erstellt.";
                /// <summary>
                /// Ends the run-through mode, which pairs with T_McpRunThroughSwitchOn.
                /// T_McpCoupledDisconnect separates the coupled AI client.
                /// </summary>
                public string T_McpRunThroughEnd = "@Durchlauf-Modus beenden";
                public string T_McpCoupledDisconnect = "@Verbindung zum gekoppelten KI-Client trennen";
            }
        }


    }
}
