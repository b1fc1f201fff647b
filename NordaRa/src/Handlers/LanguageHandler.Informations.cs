/*
 * German user-facing texts for information boxes, status-line notes and confirmation prompts, held
 * as string fields of a class nested inside three partial classes. Each field initializer joins
 * literal pieces into one fixed string, with "\r\n" pieces where a message spans several lines.
 * Texts with {0}, {1} and similar items use .NET composite format syntax, so a caller formatting
 * one must supply at least as many arguments as the highest index plus one. Several groups pair a
 * full text with a shorter variant that leaves out one index but keeps the others, so both accept
 * the same argument list.
 */
namespace NordaRa.Handlers;


public partial class LanguageHandler
{
    public partial class C_AllText
    {
        public partial class C_AllMessages
        {
            /// <summary>
            /// Unlike its enclosing classes this one is not partial, so all of its texts are
            /// declared here. Every member is a public, non-readonly instance field, so each
            /// instance starts with these German defaults and any code holding an instance can
            /// overwrite a single text.
            /// </summary>
            public class C_Informations
            {
                /// <summary>
                /// Placeholder {0} sits between two blank lines (two "\r\n" on each side), so the
                /// inserted path stands alone. The text then closes with a question, which suits a
                /// yes/no box. With "Ergebnis.xlsx" the box shows the heading, an empty line, the
                /// file name, an empty line and then the question.
                /// </summary>
                public string T1_SaveExportResultFileSuccessInfo = @"Export Ergebnis Datei erfolgreich gespeichert:" + "\r\n" + "\r\n" + @"{0}" + "\r\n" + "\r\n" + @"Verzeichnis im Datei-Explorer öffnen?";
                /// <summary>
                /// Same layout as the text above but without the closing question, so it reads as
                /// plain information.
                /// </summary>
                public string T1_SaveExportResultReportFileSuccess = @"Export Ergebnis Katalog erfolgreich gespeichert:" + "\r\n" + "\r\n" + @"{0}";
                /// <summary>
                /// Three counts in a fixed order: succeeded, failed, cancelled. Arguments (8, 1, 2)
                /// give "Batch-Export abgeschlossen: 8 erfolgreich, 1 fehlgeschlagen, 2
                /// abgebrochen."
                /// </summary>
                public string T3_ExportResultBatchModeSummary = @"Batch-Export abgeschlossen: {0} erfolgreich, {1} fehlgeschlagen, {2} abgebrochen.";
                /// <summary>
                /// Bare headings with no placeholder and no line break, so any list shown under
                /// them needs its own separator.
                /// </summary>
                public string T_ExportResultBatchModeCancelledHeader = @"Abgebrochen:";
                public string T_ExportResultBatchModeErrorHeader = @"Fehlgeschlagen:";

                public string T_ValueListExportSuccess = @"Die Liste wurde in die Zwischenablage kopiert (XML).";


                public string T_AppLocalizationNoParamsFound = @"Keine Kandidaten (Parameter) für Lokalisierung gefunden.";
                /// <summary>
                /// The name in {0} is wrapped in single quotes. The export text on the next line
                /// uses the same slot and layout.
                /// </summary>
                public string T1_AppLocalizationDataImportSuccess = @"Die Lokalisierungsdaten für den Baustein '{0}' wurden erfolgreich importiert.";
                public string T1_AppLocalizationDataExportSuccess = @"Die Lokalisierungsdaten für den Baustein '{0}' wurden erfolgreich exportiert.";

                /// <summary>
                /// Three values on three lines, each a label with dots followed by its value.
                /// Arguments (12, 4, 3) end the lines in 12, 4 and 3.
                /// </summary>
                public string T3_TreeAnalysisResult = @"Anzahl Apps... {0}" + "\r\n" + @"Anzahl Gruppen-Knoten... {1}" + "\r\n" + @"Max. Tiefe... {2}";

                public string T_PaletteNameExists = @"Farbpaletten-Name ist bereits vergeben.";

                public string T_NoProjectParametersAvailable = @"Keine Projekt-Parameter vorhanden.";

                /// <summary>
                /// The format N0 prints group separators and no decimals in the culture used for
                /// formatting. For example, 1234567 becomes "1.234.567" under German culture and
                /// "1,234,567" under the invariant culture. A string argument ignores the N0 part.
                /// </summary>
                public string T1_NumTableRowsLoaded = @"{0:N0} Tabellenzeilen geladen...";
                /// <summary>
                /// The first literal is not verbatim but holds no escapes, so it reads the same as
                /// the others. The script name fills {0}, and the character and line counts fill
                /// {1} and {2} on a second line in parentheses.
                /// </summary>
                public string T3_CopyAppScriptToClipboadSuccess = "Quellcode von Script '{0}' wurde in die Zwischenablage kopiert." + "\r\n" + @"(Anzahl Zeichen: {1}, Anzahl Zeilen: {2})";
                public string T1_CopyAppScriptObjectToClipboadSuccess = "Script '{0}' wurde als Objekt in die Zwischenablage kopiert.";
                /// <summary>
                /// {0} is the number of files and {1} the target folder, which is set after a blank
                /// line.
                /// </summary>
                public string T2_SaveAllScriptFilesSuccess = "{0} Script-Datei(en) wurden gespeichert unter:" + "\r\n" + "\r\n" + "{1}";
                /// <summary>
                /// A parenthetical with no placeholder and no line break, suited to being appended
                /// to another message.
                /// </summary>
                public string T_ParameterSignatureFileNote = @"(inkl. Parameter-Signaturdatei _parameter_signature.json)";
                public string T1_SelectedCellsToRessourceSuccess = "Ressourcen-Datei wurde erstellt:" + "\r\n" + @"{0}";

                /// <summary>
                /// {0} is the line count; the "(n)" suffixes cover singular and plural without a
                /// second text.
                /// </summary>
                public string T1_CopyToClipboardLines = @"Es wurde(n) {0} Zeile(n) in die Zwischenablage kopiert.";

                /// <summary>
                /// The embedded quotes use \" escapes, which only work in a non-verbatim literal; a
                /// verbatim literal would need doubled quotes instead.
                /// </summary>
                public string T_MaintenanceModeNotRequiredCancel = "Der aktuelle Anwendungsmodus ist \"Entwickler\" und es liegt ein \"Vendor Key\" vor." + "\r\n" + "Der Wechsel in den Wartungsmodus ist nicht notwendig und wird abgebrochen.";
                /// <summary>
                /// These status texts and the OCR texts below take no argument and end in "...", so
                /// they are complete without formatting.
                /// </summary>
                public string T_StatusInfoSetUpdateOverlay = @"Aktualisiere App-Informationen...";
                public string T_StatusInfoSetRefreshVideoTutorials = @"Aktualisiere Video Tutorial URLs...";
                public string T_OcrRenderBitmap = @"Rendere OCR Bitmap...";
                public string T_OcrLoadTesseractEngine = @"Lade Tesseract Engine...";
                public string T_OcrRenderTesseractBitmap = @"Rendere Tesseract OCR Bitmap...";
                public string T_OcrLoadTesseractBitmap = @"Lade Tesseract OCR Bitmap...";
                public string T_OcrStartTesseractEngine = @"Starte Tesseract Engine...";
                public string T_OcrSetup = @"OCR Setup...";
                public string T_OcrParseTesseractData = @"Parse Tesseract OCR Daten...";

                /// <summary>
                /// Two sentences on two lines, no placeholder.
                /// </summary>
                public string T_UserSettingsChangedRestartProjectCloseFailed = "Das aktuelle Projekt konnte nicht geschlossen werden." + "\r\n" + "Der openAnalyzerX wird nicht automatisch neu gestartet.";
                public string T1_HeadlessModeResultRestoreHandlerDone = "Fertig - {0})";


                /// <summary>
                /// The culture name goes in quotes as {0} and the second value in square brackets
                /// as {1}, in that order.
                /// </summary>
                public string T2_HeadlessModeSetProjectCulture = "Sprachkultur für die Ausführung des Projekts: '{0}' [{1}]";
                /// <summary>
                /// This text holds two leading spaces and only the bracketed value, so it reads as
                /// an indented entry when placed below another line.
                /// </summary>
                public string T1_HeadlessModeAppNodeProjectCulture = "  [{0}]";

                /// <summary>
                /// {0} is the quoted Baustein name and {1} the new version number.
                /// </summary>
                public string T2_AppUpdateSuccess = "Baustein '{0}' wurde aktualisiert auf Versionsnummer {1}";

                /// <summary>
                /// Each text of this group ends with "\r\n". Several of them can therefore be
                /// joined one after another and still land on separate lines.
                /// </summary>
                public string T_ImportAppPackageUserCancel = "Der Import wurde durch den Benutzer abgebrochen." + "\r\n";
                public string T_ImportAppPackageNoAppImported = "Es wurden KEINE Bausteine importiert (App Store)." + "\r\n";
                /// <summary>
                /// Imported and skipped counts are separate texts, each taking one count as {0}.
                /// </summary>
                public string T1_ImportAppPackageAppImportCount = "Anzahl importierter Bausteine (App Store): {0}" + "\r\n";
                public string T1_ImportAppPackageAppSkipCount = "Anzahl übersprungener Bausteine (ältere Version): {0}" + "\r\n";




                /// <summary>
                /// The resource name is quoted and placed after a blank line.
                /// </summary>
                public string T1_ConvertAnalysisUpdateSuccess = "Die Baustein-Ressource wurde erfolgreich aktualisiert:" + "\r\n" + "\r\n" + "'{0}'";


                public string T_SearchTableNoMoreMatchesFound    = "Keine Treffer gefunden.";
                public string T_ResourcePoolDragDropBlockedFolder = @"Das Verschieben von Ordnern ist nicht erlaubt.";
                public string T_ResourcePoolDragDropBlocked       = @"Ein Element dieses Typs kann nicht verschoben werden.";
                /// <summary>
                /// {0} is the count in square brackets and {1} the list of files, placed after a
                /// blank line.
                /// </summary>
                public string T2_ImportResourceFileSuccess       = @"Es wurde(n) [{0}] Ressourcendateie(n) importiert:" + "\r\n" + "\r\n" + @"{1}";
                public string T_ImportResourceFileNone          = @"Es wurden keine Ressourcendateien importiert.";

                /// <summary>
                /// The placeholders appear in reverse order: {1} is printed first and {0} last,
                /// each set off by blank lines. Formatting with arguments (a, b) shows b above a,
                /// so swapping arguments at a call swaps the two blocks.
                /// </summary>
                public string T2_ProjectIsLocked = "Das Projekt ist aktuell gesperrt von:" + "\r\n" + "\r\n" + "{1}" + "\r\n" + "\r\n" + "{0}";


                /// <summary>
                /// This text and the root-node text below take the node name as {0} and differ only
                /// in wording.
                /// </summary>
                public string T1_NodeNoParametersToEdit     = @"Der Knoten '{0}' besitzt keine Parameter, welche bearbeitet werden können.";
                public string T1_RootNodeNoParametersToEdit = @"Der Haupt-Knoten '{0}' besitzt aktuell keine Projekt-Parameter, welche bearbeitet werden können.";

                public string T_ExportBatchFileCommandClipboard = @"Die Kommandozeile wurde in die Zwischenablage kopiert (Text).";
                /// <summary>
                /// The tab separator is named on a second line; neither clipboard note takes an
                /// argument.
                /// </summary>
                public string T_ExportBatchFileGridClipboard    = @"Die Parameter-Informationen wurden in die Zwischenablage kopiert" + "\r\n" + @"(Text-Tabelle, Trennzeichen: Tabulator).";
                /// <summary>
                /// Ends with a question after the file path, like the export-file text at the top.
                /// </summary>
                public string T1_ExportBatchFileSuccess        = @"Die Start-Datei wurde erfolgreich geschrieben:" + "\r\n" + "\r\n" + @"{0}" + "\r\n" + "\r\n" + @"Verzeichnis öffnen?";

                public string T1_ProjectConvertBackupSuccess = @"Es wurde eine Sicherungskopie für das konvertierte Projekt erstellt:" + "\r\n" + "\r\n" + @"{0}";


                public string T_ExportCriteriaReportNoCriteriaSetupsFound = @"Es wurden keine Filterkriterien gefunden.";
                public string T_ProjectTestScriptsOK                    = @"Der Test aller im Projekt enthaltenen Baustein-Skripte lieferte keine Fehler.";
                /// <summary>
                /// {0} is the quoted search text, and {1} and {2} are the regex and case flags,
                /// printed as passed; a bool prints as True or False. The App Store text below uses
                /// the same three slots.
                /// </summary>
                public string T3_ProjectSearchScriptsNoMatches          = @"Die Suche in allen im Projekt enthaltenen Baustein-Skripten nach '{0}' (Regex={1}, CaseSensitiv={2}) lieferte keine Treffer.";
                public string T3_AppStoreSearchScriptsNoMatches         = @"Die Suche in allen im App-Store enthaltenen Baustein-Skripten nach '{0}' (Regex={1}, CaseSensitiv={2}) lieferte keine Treffer.";
                /// <summary>
                /// {0} goes in square brackets in the first sentence and {1} in quotes at the very
                /// end, after the question. The argument order therefore matters.
                /// </summary>
                public string T2_OpenResourceFileNotEditable           = @"Dateien vom Format [{0}] können nicht zum Editieren geöffnet werden." + "\r\n" + "\r\n" + @"Möchten Sie die Ressource als Verknüpfung ins Projekt einfügen?" + "\r\n" + "\r\n" + @"'{1}'";

                /// <summary>
                /// These four clipboard texts share one layout. The plain ones end with an
                /// instruction and the Append ones with a question. In the Text variants {0} is a
                /// character count and {1} a line count, not rows and columns, so those two counts
                /// go in that order.
                /// </summary>
                public string T2_ResTableEditor_CopyClipboard        = @"Daten wurden in die Zwischenablage kopiert:" + "\r\n" + "\r\n" + @"{0} Zeile(n), {1} Spalte(n)" + "\r\n" + "\r\n" + "Sie können die Daten nun an der gewünschten Stelle in der Tabelle einfügen.";
                public string T2_ResTableEditor_CopyClipboardText   = @"Daten wurden in die Zwischenablage kopiert:" + "\r\n" + "\r\n" + @"{0} Zeichen, {1} Zeilen" + "\r\n" + "\r\n" + "Sie können die Daten nun an der gewünschten Stelle in der Tabelle einfügen.";
                public string T2_ResTableEditor_CopyClipboardAppend  = @"Daten wurden in die Zwischenablage kopiert:" + "\r\n" + "\r\n" + @"{0} Zeile(n), {1} Spalte(n)" + "\r\n" + "\r\n" + "Daten in Tabelle einfügen?";
                public string T2_ResTableEditor_CopyClipboardAppendText = @"Daten wurden in die Zwischenablage kopiert:" + "\r\n" + "\r\n" + @"{0} Zeichen, {1} Zeilen" + "\r\n" + "\r\n" + "Daten in Tabelle einfügen?";


                /// <summary>
                /// Holds the saved template path after a blank line.
                /// </summary>
                public string T1_PDFImportSaveTableTemplate = "Das Tabellen-Template wurde erfolgreich gespeichert:" + "\r\n" + "\r\n" + "{0}";
                /// <summary>
                /// These two hints take no arguments: the first line states what is missing and the
                /// second what to do.
                /// </summary>
                public string T_PDFImportNoRectAreaAvailable = "Aktuell ist keine Tabellenfläche definiert." + "\r\n" + "Bitte ziehen Sie hierfür ein Rechteck um die gewünschte Stelle auf der PDF-Seite.";
                public string T_PDFImportNoPdfInfoAvailable = "Aktuell sind keine PDF-Informationen vorhanden." + "\r\n" + "Bitte laden Sie eine PDF-Datei.";



                public string T_NoEditRights               = @"Sie besitzen keine Berechtigung, diesen Baustein zu bearbeiten";
                public string T_ParameterNotAssigned       = @"Dieser Parameter ist aktuell nicht zugeordnet!";
                public string T_LoadingProject_            = @"Projekt wird geladen...";
                public string T_LoadingResults_            = @"Ergebnisse werden geladen...";
                public string T_CreatingArchive_           = @"Archiv wird erstellt...";
                public string T_InvalidPassword            = @"Falsches Kennwort!";
                /// <summary>
                /// These braces are literal text, not a format item. Used as a format string in
                /// string.Format they would raise a FormatException, so the text is only usable
                /// as-is.
                /// </summary>
                public string T_MappingValueNotAssigned    = @"{Wert nicht zugeordnet}";
                public string T_VendorKeyNotAvailable      = @"Der benötigte Herstellerschlüssel ist nicht vorhanden!";
                /// <summary>
                /// {0} is the maximum number of columns. The next text covers the unlimited case
                /// and has no placeholder.
                /// </summary>
                public string T1_DropColumnsToAdd          = @"Ziehen Sie bis zu {0} Spalte(n) in dieses Feld um diese auszuwählen";
                public string T_DropColumnsToAdd              = @"Ziehen Sie beliebig viele Spalten in dieses Feld um diese auszuwählen.";
                /// <summary>
                /// This text states the filter rule. For example, conditions a and b in one row and
                /// c in another combine as (a AND b) OR c.
                /// </summary>
                public string T_FilterLaneInfo                = @"Ausgewählte Bedingungen in einer Reihe werden mit UND verknüpft, Bedingungen aus unterschiedlichen Reihen mit ODER.";
                public string T_RefTableUnavailable           = @"Die referenzierte Tabelle ist nicht verfügbar." + "\n" + "Möglicherweise müssen übergeordnete Bausteine aktualisiert werden.";
                public string T_BusyPreloadTable              = @"Lade Vorschau...";
                public string T_Preparing                     = @"Vorbereiten";
                /// <summary>
                /// The name goes before the verb, so "Import" reads "Import wird ausgeführt"; the
                /// testing text below works the same way.
                /// </summary>
                public string T1_Executing                    = @"{0} wird ausgeführt";
                public string T1_Testing                      = @"{0} wird getestet";
                public string T_RootNodeCanNotBeDeleted       = "Das Hauptelement kann nicht gelöscht werden";

                public string T_Finishing_                    = @"Fertigstellen...";
                public string T_Aborting_                     = @"Abbrechen...";
                /// <summary>
                /// {0} is the newer version, shown in quotes.
                /// </summary>
                public string T1_NewApplicationVersionAvailable  = "Für dieses Programm steht eine aktuelle Version '{0}' zur verfügung";
                public string T1_SavingTable = @"Tabelle '{0}' wird gespeichert";
                public string T1_ExportingTable = @"Tabelle '{0}' wird exportiert";
                public string T_FinalizingExcel = @"Daten werden an Excel übergeben...";
                public string T1_ExportResultBatchModeExporting = "Ergebnis '{0}' wird exportiert";
                /// <summary>
                /// {0} is the changed resolution; the reminder about the two icon sizes is fixed
                /// text.
                /// </summary>
                public string T1_ChangeAppIconForResolution = @"Sie haben das Baustein-Icon für die Auflösung '{0}' geändert. Achten Sie darauf, dass ein Baustein zwei Icons (16x16, 32x32) benötigt. ";
                public string T_NoColumnsSelected = @"Keine Spalte ausgewählt";
                public string T1_CalculatedColumnStatistic = @"Statistik für Spalte '{0}' wurde berechnet";
                /// <summary>
                /// This text and the next two take a name as {0} and a minimum program version as
                /// {1}. This one names a project; the other two name a Baustein, for running or
                /// installing it.
                /// </summary>
                public string T2_ProjectRequiresVersionX = @"Das Projekt '{0}' benötigt mindestens die Programmversion {1}";
                public string T2_NewerProgramVersionRequiredForExecute = @"Um den Baustein '{0}' auszuführen benötigen Sie mindestens die Programmversion {1}";
                public string T2_NewerProgramVersionRequiredForInstall = @"Um den Baustein '{0}' zu installieren benötigen Sie mindestens die Programmversion {1}";
                public string T_CannotUpdateWhileLoadingTemplates = @"Der Baustein kann erst upgedated werden, wenn alle Baustein-Vorlagen geladen sind";
                public string T_NoTableSelected = @"Tabellenreferenz wurde nicht gefunden. Wählen Sie zuerst die Tabelle, aus der Sie Spalten auswählen möchten";


                /// <summary>
                /// Both proxy-login texts share two lines. This one adds a third line about asking
                /// an administrator for credentials.
                /// </summary>
                public string T_UpdateNotifierProxyLoginFailed            = @"Da keine Proxy-Anmeldung erfolgte, werden Sie nicht" + "\r\n" + @"automatisch über verfügbare Updates informiert." + "\r\n" + @"Bitte kontaktieren Sie Ihren Systemadministrator für die Proxy-Zugangsdaten.";
                public string T_UpdateNotifierProxyLoginRejected          = @"Da keine Proxy-Anmeldung erfolgte, werden Sie nicht" + "\r\n" + @"automatisch über verfügbare Updates informiert.";
                /// <summary>
                /// In each pair here the T2 text shows an extra block {1} between the quoted
                /// message {0} and the closing advice. The NoResult text leaves that block out.
                /// </summary>
                public string T2_UpdateNotifierSystemProxyError           = @"Aufgrund eines System-Proxy-Fehlers werden Sie nicht automatisch über verfügbare Updates informiert:" + "\r\n" + @"Meldung '{0}'" + "\r\n" + "\r\n" + "{1}" + "\r\n" + "\r\n" + @"Bitte kontaktieren Sie Ihren Systemadministrator.";
                public string T1_UpdateNotifierSystemProxyErrorNoResult   = @"Aufgrund eines System-Proxy-Fehlers werden Sie nicht automatisch über verfügbare Updates informiert:" + "\r\n" + @"Meldung '{0}'" + "\r\n" + "\r\n" + @"Bitte kontaktieren Sie Ihren Systemadministrator.";
                /// <summary>
                /// The manual-proxy texts add a menu path and a note that changed settings take
                /// effect at the next start.
                /// </summary>
                public string T2_UpdateNotifierManualProxyError           = @"Aufgrund eines Fehlers werden Sie nicht automatisch über verfügbare Updates informiert:" + "\r\n" + @"Meldung '{0}'" + "\r\n" + "\r\n" + "{1}" + "\r\n" + "\r\n" + @"Überprüfen Sie bitte die Proxy-Einstellungen [Menü Bearbeiten->Wartung->Proxy] oder" + "\r\n" + @"kontaktieren Sie Ihren Systemadministrator." + "\r\n" + "\r\n" + @"Geänderte Einstellungen werden beim nächsten Programmstart wirksam.";
                public string T1_UpdateNotifierManualProxyErrorNoResult   = @"Aufgrund eines Fehlers werden Sie nicht automatisch über verfügbare Updates informiert:" + "\r\n" + @"Meldung '{0}'" + "\r\n" + "\r\n" + @"Überprüfen Sie bitte die Proxy-Einstellungen [Menü Bearbeiten->Wartung->Proxy] oder" + "\r\n" + @"kontaktieren Sie Ihren Systemadministrator." + "\r\n" + "\r\n" + @"Geänderte Einstellungen werden beim nächsten Programmstart wirksam.";

                public string T1_TimeOutHint_UPDATENOTIFIER  = @"Vermutlich ist der UpdateNotifier auf '{0}' nicht erreichbar.";
                /// <summary>
                /// Takes two values: the address as {0} and the port as {1}.
                /// </summary>
                public string T2_TimeOutHint_PROXY                = @"Vermutlich läuft auf der angegebenen IP-Adresse '{0}' kein Proxy oder der Proxy-Port '{1}' ist falsch.";
                public string T1_ProxyHint_403                = @"Vermutlich ist die URL '{0}' im Proxy gesperrt.";
                public string T1_ProxyHint_404               = "Adresse '{0}' wurde nicht gefunden";
                public string T_ProxyHint_11001               = @"Vermutlich ist der Proxy-Server offline oder die eingetragene IP-Adresse ist falsch.";
                public string T1_ProxyHint_4                  = @"Vermutlich ist ist die URL '{0}' ungültig.";
                public string T1_ProxyTestHostNotFound        = "Der Proxy-Host '{0}' konnte nicht aufgelöst werden. Bitte prüfen Sie die Proxy-Adresse in den Proxy-Einstellungen.";
                public string T_ProxyTestNeedsAuth            = "Der Proxy verlangt eine Anmeldung. Bitte hinterlegen Sie über 'Proxy Authentifizierung…' gültige Zugangsdaten und testen Sie erneut.";
                /// <summary>
                /// {0} is a number of seconds, shown in parentheses.
                /// </summary>
                public string T_ProxyTestInProgress           = "Prüfung läuft. Bitte warten… (max. {0} s)";
                public string T1_GenerellProxyErrorMsg            = @"Die Proxy-Anmeldung war erfolgreich, es ist jedoch ein Fehler aufgetreten:" + "\r\n" + @"Meldung '{0}'" + "\r\n" + "\r\n" + @"Bitte kontaktieren Sie Ihren Systemadministrator.";
                /// <summary>
                /// Both start with " - " and have no placeholder, so they read as a suffix joined
                /// to a preceding text.
                /// </summary>
                public string T_ProxyLoginFailed = " - Anmeldung fehlgeschlagen.";
                public string T_ProxyLoginSuceeded = " - Anmeldung erfolgreich.";
                public string T_CheckProgramVersion                       = @"Nach neuer Programmversion suchen";
                public string T1_CheckAppVersion                          = @"Nach neuer Version für Baustein '{0}' suchen";
                public string T1_CheckAppVersionOnline                    = @"Abfrage: Version für Baustein '{0}'";
                /// <summary>
                /// Short lower-case words without placeholders, suited to being put inside another
                /// sentence or a cell.
                /// </summary>
                public string T_NotAvailable                              = @"nicht verfügbar";
                public string T_NotInstalled                              = @"nicht installiert";
                public string T_ExecutionFinished                         = @"Ausführen beendet";
                public string T1_FolderIsReadOnly                         = @"Das Verzeichnis '{0}' is Readonly";

                /// <summary>
                /// {0} is the project name and {1} the newer version, in parentheses.
                /// </summary>
                public string T2_ProjectCreatedUnderNewerVersion       = @"Das Projekt '{0}' wurde mit einer neueren openAnalyzerX Version ({1}) erstellt. Das Projekt kann mit der installierten Version nicht geöffnet werden.";
                public string T1_ResetNode                             = @"Baustein '{0}' wird mit Vorlage ersetzt";
                /// <summary>
                /// Ends with a colon and no line break, so a path shown after it needs its own
                /// separator.
                /// </summary>
                public string T_FileCreatedAt                          = @"Datei wurde erstellt unter:";
                public string T_FileResultButtonTooltip                = @"Bitte klicken Sie hier, um die Datei im Datei-Explorer zu öffnen...";
                public string T_ExceptionResultButtonTooltip           = @"Bitte klicken Sie hier für weitere Informationen zum Fehler...";
                public string T_CanOnlyReferenceResults                = @"Sie können hier nur auf Ergebnisse und Eigenschaften von Bausteinen verweisen (keine Parameter). Bitte wählen Sie ein Ergebnis oder eine Eigenschaft eines Bausteins aus.";


                /// <summary>
                /// {0} and {1} sit on either side of an arrow: arguments (1, 2) give
                /// "Projektkonvertierung: 1 -&gt; 2".
                /// </summary>
                public string T2_ConvertProject             = @"Projektkonvertierung: {0} -> {1}";
                public string T_ColMapMissingCols          = "Das Spaltenmapping (ausgewählte Spalten) enthält Spaltennamen, welche in der Tabelle nicht existieren.";
                public string T_ColMapMissingColsQuestion  = "Sollen diese Spalten aus dem Spaltenmapping entfernt werden?";
                /// <summary>
                /// The header ends in "\r\n" so a list can follow directly, and the footer starts
                /// with " - " and takes the count of names left out. With 12 missing columns of
                /// which 10 are listed, the header gets 12 and the footer 2, giving "[12] fehlende
                /// Spalten:", the list, then " - und [2] weitere...".
                /// </summary>
                public string T1_ColMapMissingColsListHeader = "[{0}] fehlende Spalten:\r\n";
                public string T1_ColMapMissingColsListFooter = " - und [{0}] weitere...";
                /// <summary>
                /// The two save texts differ in where [Store] sits. Each puts {0} after a blank
                /// line.
                /// </summary>
                public string T1_TableLayoutSaveSuccess             = @"Tabellen-Layout erfolgreich im [Store] gespeichert:" + "\r\n" + "\r\n" + @"{0}";
                public string T1_TableLayoutStoreSaveSuccess        = @"Tabellen-Layout [Store] erfolgreich gespeichert:" + "\r\n" + "\r\n" + @"{0}";
                public string T_TableLayoutStoreCleared             = @"Der Tabellen-Layout [Store] wurde erfolgreich geleert.";
                // Inheritance
                public string T_TableLayoutInheritanceInfo_Inherit    = @"Layout wird an Nachfolger weitergegeben.";
                /// <summary>
                /// Yes/no pairs for passing a layout on and taking one over. The last two describe
                /// the two takeover modes, replace or insert. None of these texts takes an
                /// argument.
                /// </summary>
                public string T_TableLayoutInheritanceInfo_NotInherit = @"Layout wird [NICHT] an Nachfolger weitergegeben.";
                public string T_TableLayoutInheritanceInfo_Pull    = @"Layout wird von Vorgänger übernommen.";
                public string T_TableLayoutInheritanceInfo_NotPull = @"Layout wird [NICHT] von Vorgänger übernommen.";
                public string T_TableLayoutInheritanceInfo_Replace = @"Übername-Modus: Lokales Layout komplett ersetzen.";
                public string T_TableLayoutInheritanceInfo_Import  = @"Übername-Modus: Vorgänger-Layout in lokales Layout einfügen.";

                /// <summary>
                /// The copy note is fixed. The help text below takes the function name in square
                /// brackets.
                /// </summary>
                public string T_ShowCodeSnippetsCopyMessage = "Das angezeigte Beispiel-Skript wurde in die Zwischenablage kopiert.";
                public string T1_ShowCodeSnippetsHelpNotAvailable = "Für die Funktion [{0}] sind keine Hilfe-Inhalte verfügbar.";

                public string T_ResultRestoreHandlerWait = @"Ergebnisse werden geladen/gespeichert...";

                public string T_ResultViewBuildWait = @"Ergebnisse werden erzeugt...";

                /// <summary>
                /// "\r\n\r\n" inside one literal gives the same blank line as joining separate
                /// "\r\n" pieces.
                /// </summary>
                public string T_MaintenanceDialogProxyCheckSuccessProxy = "Verbindungstest erfolgreich.\r\n\r\nDer Updateserver wurde über den konfigurierten Proxy erreicht.";
                public string T_MaintenanceDialogProxyCheckSuccessDirect = "Verbindungstest erfolgreich.\r\n\r\nDer Updateserver wurde direkt erreicht (es ist kein Proxy aktiv).";


                // MCP, Schlagworte, Signatur, Bestandsliste, Hervorhebung, Schnappschuss
                public string T1_ColumnFormatNotApplicable = "@Das Format '{0}' kann auf diese Spalte nicht angewendet werden.";
                public string T1_KeywordsCopiedClipboard = "@{0} Schlagworte wurden in die Zwischenablage kopiert.";
                public string T_KeywordsClipboardEmpty = "@Die Zwischenablage enthält keine Schlagworte.";
                public string T_SignatureCopiedClipboard = "@Die Signatur wurde in die Zwischenablage kopiert.";
                public string T3_CustomerLegacyListCreated = "@Die Bestandsliste für '{0}' mit {1} Einträgen wurde erstellt:\r\n{2}";
                public string T_CustomerLegacyListInputMissing = "@Bitte Herstellerschlüssel, Kunde und Zieldatei angeben.";
                public string T_StatusInfoMcpListenerStopped = "@Der MCP-Server wurde wegen eines Fehlers beendet.";
                public string T_StatusInfoMcpSelectActivated = "@Diese Instanz wurde für den KI-Client ausgewählt.";
                public string T_StatusInfoMcpSelectExpired = "@Die Auswahlanfrage des KI-Clients ist abgelaufen.";
                public string T_StatusInfoMcpSelectFailed = "@Die Instanz konnte nicht ausgewählt werden.";
                public string T_StatusInfoMcpSelectTooLate = "@Die Auswahlanfrage war bereits abgelaufen.";
                /// <summary>
                /// The three MCP tool texts share two slots: the tool name in quotes as {0} and the
                /// data class as {1}.
                /// </summary>
                public string T2_StatusInfoMcpToolOk = "@MCP: Werkzeug '{0}' ausgeführt (Datenklasse {1}).";
                public string T2_StatusInfoMcpToolDenied = "@MCP: Werkzeug '{0}' abgelehnt (Datenklasse {1}).";
                public string T2_StatusInfoMcpToolFailed = "@MCP: Werkzeug '{0}' fehlgeschlagen (Datenklasse {1}).";
                public string T_McpPinPrompt = "@Bitte die 5-stellige PIN eingeben, die der openAnalyzerX in der Statusleiste anzeigt.";
                public string T_McpSubnodesIncluded = "@mit Unterknoten";
                public string T_McpSubnodesExcluded = "@ohne Unterknoten";
                /// <summary>
                /// These position words fit the {1} slot of the move and copy prompts below, which
                /// read {0} {1} '{2}'.
                /// </summary>
                public string T_McpMovePositionBefore = "@vor";
                public string T_McpMovePositionAfter = "@nach";
                public string T_McpMovePositionInside = "@in";
                /// <summary>
                /// These mode names fit the {0} slot of the column-mapping prompts below.
                /// </summary>
                public string T_McpColumnMappingModeSelection = "@Spaltenauswahl";
                public string T_McpColumnMappingModeSort = "@Sortierung";
                public string T_McpColumnMappingModeAggregation = "@Aggregation";
                public string T_McpShowNodePrompt = "@Der KI-Client möchte den Knoten '{0}' anzeigen. Zulassen?";
                public string T_McpShowNodeSubtreePrompt = "@Der KI-Client möchte den Knoten '{0}' mit allen Unterknoten anzeigen. Zulassen?";
                public string T_McpRenameNodePrompt = "@Der KI-Client möchte einen Knoten in '{0}' umbenennen. Zulassen?";
                /// <summary>
                /// The move prompt and its NoResults variant take the same three arguments; only
                /// the sentence about discarded results differs.
                /// </summary>
                public string T_McpMoveNodePrompt = "@Der KI-Client möchte den Knoten {0} {1} '{2}' verschieben. Vorhandene Ergebnisse werden verworfen. Zulassen?";
                public string T_McpMoveNodePromptNoResults = "@Der KI-Client möchte den Knoten {0} {1} '{2}' verschieben. Zulassen?";
                public string T_McpCopyNodePrompt = "@Der KI-Client möchte den Knoten {0} {1} '{2}' kopieren. Zulassen?";
                /// <summary>
                /// {0} is the name, {1} the script count and {2} the character count.
                /// </summary>
                public string T_McpReadAppSourcePrompt = "@Der KI-Client möchte den Quellcode von '{0}' lesen ({1} Skripte, {2} Zeichen). Zulassen?";
                public string T_McpMarkCustomAppPrompt = "@Der KI-Client möchte '{0}' ({1} Knoten) als geprüft markieren. Zulassen?";
                /// <summary>
                /// The count comes first ({0}) and the target second ({1}). The insert-node prompt
                /// below takes the name first and the target second.
                /// </summary>
                public string T_McpInsertBranchPrompt = "@Der KI-Client möchte einen Zweig mit {0} Knoten in '{1}' einfügen. Zulassen?";
                public string T_McpInsertNodePrompt = "@Der KI-Client möchte den Baustein '{0}' in '{1}' einfügen. Zulassen?";
                /// <summary>
                /// Here {1} appears before {0}. Arguments ("Filter A", 2, 4, x) give "...möchte 2
                /// Parameter von 'Filter A' setzen; die Ergebnisse von 4 Knoten werden verworfen.
                /// x".
                /// </summary>
                public string T_McpSetParametersPrompt = "@Der KI-Client möchte {1} Parameter von '{0}' setzen; die Ergebnisse von {2} Knoten werden verworfen. {3}";
                /// <summary>
                /// This variant leaves out {2} but keeps {3}, so it takes the same four arguments.
                /// string.Format ignores the unused one.
                /// </summary>
                public string T_McpSetParametersPromptNoResults = "@Der KI-Client möchte {1} Parameter von '{0}' setzen. {3}";
                /// <summary>
                /// {1} and {2} are the condition and row counts, {3} the number of nodes and {4}
                /// the trailing text. The NoResults variants skip {3} only.
                /// </summary>
                public string T_McpSetFilterPrompt = "@Der KI-Client möchte den Filter von '{0}' setzen ({1} Bedingungen, {2} Zeilen); die Ergebnisse von {3} Knoten werden verworfen. {4}";
                public string T_McpSetFilterPromptNoResults = "@Der KI-Client möchte den Filter von '{0}' setzen ({1} Bedingungen, {2} Zeilen). {4}";
                public string T_McpSetFilterReplacePrompt = "@Der KI-Client möchte den Filter von '{0}' ersetzen ({1} Bedingungen, {2} Zeilen); die Ergebnisse von {3} Knoten werden verworfen. {4}";
                public string T_McpSetFilterReplacePromptNoResults = "@Der KI-Client möchte den Filter von '{0}' ersetzen ({1} Bedingungen, {2} Zeilen). {4}";
                public string T1_McpSetFilterRowsDropped = "@{0} Filterzeilen werden entfernt.";
                /// <summary>
                /// {1} of {2} columns are changed and {3} removed, {4} is the node count and {5}
                /// the trailing text. The NoResults variant skips {4}.
                /// </summary>
                public string T_McpSetImportMappingPrompt = "@Der KI-Client möchte die Import-Zuordnung von '{0}' ändern ({1} von {2} Spalten geändert, {3} entfernt); die Ergebnisse von {4} Knoten werden verworfen. {5}";
                public string T_McpSetImportMappingPromptNoResults = "@Der KI-Client möchte die Import-Zuordnung von '{0}' ändern ({1} von {2} Spalten geändert, {3} entfernt). {5}";
                public string T_McpSetImportMappingSchema = "@Das Tabellenschema ändert sich.";
                /// <summary>
                /// The mode name comes first as {0} and the node as {1}. Counts 2 and 1 in {2} and
                /// {3} print "(+2/-1 Spalten)". The NoResults and replace variants keep the same
                /// six slots.
                /// </summary>
                public string T_McpSetColumnMappingModePrompt = "@Der KI-Client möchte die {0} von '{1}' ändern (+{2}/-{3} Spalten); die Ergebnisse von {4} Knoten werden verworfen. {5}";
                public string T_McpSetColumnMappingModePromptNoResults = "@Der KI-Client möchte die {0} von '{1}' ändern (+{2}/-{3} Spalten). {5}";
                public string T_McpSetColumnMappingReplacePrompt = "@Der KI-Client möchte die {0} von '{1}' ersetzen (+{2}/-{3} Spalten); die Ergebnisse von {4} Knoten werden verworfen. {5}";
                public string T_McpSetColumnMappingReplacePromptNoResults = "@Der KI-Client möchte die {0} von '{1}' ersetzen (+{2}/-{3} Spalten). {5}";
                public string T1_McpSetColumnMappingValuesChanged = "@{0} Zuordnungswerte werden geändert.";
                public string T1_McpSetColumnMappingReordered = "@Die Reihenfolge der Spalten wird geändert.";
                public string T1_McpSetColumnMappingStep = "@Betrifft den Baustein '{0}'.";
                /// <summary>
                /// Both statistics prompts print {1} before {0}. Here {3} is the trailing text, but
                /// in the compute variant {3} and {4} are column and row counts and the trailing
                /// text moves to {5}. The two therefore need different argument lists.
                /// </summary>
                public string T_McpReadStatisticsPrompt = "@Der KI-Client möchte die Statistik von '{1}' in '{0}' lesen ({2} Spalten). {3}";
                public string T_McpReadStatisticsPromptCompute = "@Der KI-Client möchte die Statistik von '{1}' in '{0}' lesen ({2} Spalten); {3} Spalten werden über {4} Zeilen berechnet. {5}";
                public string T1_McpReadStatisticsColumns = "@Spalten: {0}";
                /// <summary>
                /// The leading space lets this text fill the {2} slot of the node prompts, which
                /// sits directly after the closing quote. An empty string there yields "'X'
                /// ausführen".
                /// </summary>
                public string T_McpExecuteWithDependencies = "@ einschließlich abhängiger Knoten";
                /// <summary>
                /// The NoResults variant leaves out {1}, the discarded-node count, and keeps {0}
                /// and {2}.
                /// </summary>
                public string T_McpExecuteNodePrompt = "@Der KI-Client möchte den Knoten '{0}'{2} ausführen. Die Ergebnisse von {1} Knoten werden verworfen. Zulassen?";
                public string T_McpExecuteNodePromptNoResults = "@Der KI-Client möchte den Knoten '{0}'{2} ausführen. Zulassen?";
                public string T_McpExecuteBranchPrompt = "@Der KI-Client möchte den Zweig '{0}' ({1} Knoten){2} ausführen. Vorhandene Ergebnisse werden verworfen. Zulassen?";
                public string T_McpExecuteBranchPromptPlain = "@Der KI-Client möchte den Zweig '{0}' ({1} Knoten){2} ausführen. Zulassen?";
                /// <summary>
                /// The count of skipped nodes takes {2} here, so the suffix moves to {3}, unlike
                /// the two branch prompts above.
                /// </summary>
                public string T_McpExecuteBranchPromptKeep = "@Der KI-Client möchte den Zweig '{0}' ({1} Knoten, {2} bereits ausgeführte werden übersprungen){3} ausführen. Zulassen?";
                /// <summary>
                /// {0} is the step reached and {1} the total number of steps.
                /// </summary>
                public string T2_McpRunThroughPackageClosed = "@Der KI-Client hat das Paket nach Schritt {0} von {1} beendet.";
                public string T_McpRunThroughPackageUsedUp = "@Das freigegebene Paket ist aufgebraucht.";
                /// <summary>
                /// {0} comes before the question, {1} is the number of steps to allow, and {2} and
                /// {3} are the totals so far.
                /// </summary>
                public string T4_McpRunThroughPackageQuestion = "@{0} Die nächsten {1} Schritte des KI-Clients ohne Einzelrückfrage zulassen? Bisher: {2} Schritte in {3} Paketen.";
                /// <summary>
                /// Both counts use N0, so 12345 hits in 980 rows print with group separators, such
                /// as "12.345" under German culture.
                /// </summary>
                public string T2_TableSearchAllMatchesFound = "@{0:N0} Treffer in {1:N0} Zeilen gefunden.";
            }
        }
    }
   
}
