/*
 * Holds the default German texts for error and warning messages as public string fields, nested as
 * LanguageHandler.C_AllText.C_AllMessages.C_Errors through partial outer classes. Every value
 * begins with '@', followed by the message text. Numbered placeholders such as {0} use .NET
 * composite format syntax, so the values for them are supplied when a text is passed to
 * string.Format or a similar call. The fields are neither const nor readonly, so a text on an
 * instance can be overwritten after construction. The literals below are only the values each new
 * instance starts with.
 */
namespace NordaRa.Handlers
{
    public partial class LanguageHandler
    {
        public partial class C_AllText
        {
            public partial class C_AllMessages
            {
                /// <summary>
                /// Not static and not partial, so its texts are instance fields set by field
                /// initializers when an instance is constructed. Two instances start with the same
                /// literal values and then change independently if a field on one of them is
                /// reassigned. None of the text contains a literal brace, so no brace has to be
                /// doubled for composite formatting.
                /// </summary>
                public class C_Errors
                {
                    public string T3_ExportResultFileNoPath = "@Export [{0}]: DATEI – Kein Dateipfad verfügbar, Export übersprungen ('{1}', Ref. '{2}').";
                    public string T3_ExportResultTableAppNodeNotFound = "@Export [{0}]: TABELLE – AppNode nicht gefunden, Export übersprungen ('{1}', Ref. '{2}').";
                    public string T3_ExportResultTextNoValue = "@Export [{0}]: TEXT – Kein Wert verfügbar, Export übersprungen ('{1}', Ref. '{2}').";
                    /// <summary>
                    /// The two-placeholder export texts drop the quoted item. {0} still fills the
                    /// brackets, but the reference moves from index 2 to index 1. Arguments passed
                    /// in the order used for the three-placeholder texts would put the quoted item
                    /// where the reference belongs.
                    /// </summary>
                    public string T2_ExportResultNotAvailable = "@Export [{0}]: Ergebnis nicht verfügbar, Export übersprungen. (Ref. '{1}')";
                    public string T2_ExportResultTargetPathUnresolvable = "@Export [{0}]: Zieldateipfad konnte nicht aufgelöst werden, Export übersprungen. (Ref. '{1}')";
                    /// <summary>
                    /// Same argument layout as the other three-placeholder export texts. {1} holds
                    /// the quoted value reported as a missing target directory.
                    /// </summary>
                    public string T3_ExportResultTargetDirectoryNotFound = "@Export [{0}]: Zielverzeichnis existiert nicht, Export übersprungen ('{1}', Ref. '{2}').";
                    /// <summary>
                    /// {0} takes the path that is referenced more than once, and {1} the reference
                    /// shown after 'Ref.'.
                    /// </summary>
                    public string T2_ExportPathConflict_ProjectResults = "@Pfadkonflikt: Pfad '{0}' wird von mehreren Projektergebnissen referenziert (Ref. '{1}').";
                    /// <summary>
                    /// Like the text above, except that {1} is labelled 'Export' instead of 'Ref.',
                    /// and the wording covers several export setups or different results sharing
                    /// one target.
                    /// </summary>
                    public string T2_ExportPathConflict_Setup = "@Pfadkonflikt: Pfad '{0}' wird von mehreren Export-Setups oder verschiedenen Ergebnissen als Ziel verwendet (Export '{1}').";
                    /// <summary>
                    /// Uses a bare "\n" instead of "\r\n". {0} follows a blank line and takes the
                    /// complete conflict listing, which can itself span several lines.
                    /// </summary>
                    public string T1_ExportPathConflicts_SaveError = "@Das Projekt kann nicht gespeichert werden, da Pfadkonflikte in den Export-Ergebnissen vorliegen:\n\n{0}";
                    /// <summary>
                    /// Has no placeholder. If it is passed to string.Format with arguments, they
                    /// are ignored and the text comes out unchanged.
                    /// </summary>
                    public string T_ProxyCheckFailed = "@Proxy-Check ist fehlgeschlagen - keine Update-Funktionalitäten verfügbar.";
                    /// <summary>
                    /// {0} takes the exception text that follows 'Exception:'.
                    /// </summary>
                    public string T1_StartDebuggerException = "@Script Debugger START, Exception: {0}";
                    public string T_TextDialogFileImportErrorNullFile = "@Die Datei ist <NULL>";
                    /// <summary>
                    /// {0} comes after a heading and a blank line, so a list of extensions that
                    /// contains its own line breaks appears as a block below the heading.
                    /// </summary>
                    public string T1_TextDialogFileImportErrorExtension = "@Die Datei hat eine nicht unterstützte Erweiterung.\r\nUnterstützte Erweiterungen sind:\r\n\r\n{0}";
                    /// <summary>
                    /// The rule in the wording (higher than [0.0], with neither Major nor Minor
                    /// below 0) is only text. {0} shows the rejected version inside square
                    /// brackets.
                    /// </summary>
                    public string T1_ExportAppInvalidVersion = "@Ungültige Versionsnummer: [{0}]\r\n\r\nEine Versionsnummer muss höher sein als [0.0]\r\nDie Zahlenwerte für [Major.Minor] dürfen nicht kleiner als 0 sein.";
                    /// <summary>
                    /// {0} takes the block's programming language and {1} the script's, each on its
                    /// own labelled line after a blank line.
                    /// </summary>
                    public string T2_AddAppScriptObjectFromClipboardLanguageMismatch = "@Die Programmiersprache des Bausteins stimmt nicht überein mit dem Script:\r\n\r\nBaustein: {0}\r\nScript: {1}";
                    public string T_ImportValueListFail = "@Die Liste konnte nicht aus der Zwischenablage importiert werden.";
                    /// <summary>
                    /// Extends the plain import failure above with a second line. That line says
                    /// entries already exist, whether as Value or as DisplayValue.
                    /// </summary>
                    public string T_ImportValueListFailDuplicates = "@Die Liste konnte nicht aus der Zwischenablage importiert werden.\r\nDie Import-Liste enthält Einträge (Value oder DisplayValue), welche bereits existieren.";
                    public string T_ExportValueListFail = "@Die Liste konnte nicht in die Zwischenablage exportiert werden.";
                    /// <summary>
                    /// In the localization texts from here to
                    /// T1_AppLocalizationDataExportNoDataAvailable, {0} always takes the quoted
                    /// block name. Only the reason in the wording differs between them.
                    /// </summary>
                    public string T1_AppLocalizationDataImportFail = "@Die Lokalisierungsdatei konnte nicht für den Baustein '{0}' importiert werden.";
                    public string T1_AppLocalizationDataExportFail = "@Es wurden keine Lokalisierungsdateien für den Baustein '{0}' exportiert.";
                    public string T1_AppLocalizationDataImportFileMismatch = "@Die Lokalisierungsdatei passt nicht zum Baustein '{0}' und kann daher nicht importiert werden.";
                    public string T1_AppLocalizationDataImportNoDataAvailable = "@Für den Baustein '{0}' können keine Lokalisierungsdaten importiert werden.";
                    public string T1_AppLocalizationDataExportNoDataAvailable = "@Für den Baustein '{0}' können keine Lokalisierungsdaten exportiert werden.";
                    /// <summary>
                    /// {0} takes the rejected value and appears in square brackets before
                    /// 'Ungültiger Wert'.
                    /// </summary>
                    public string T1_DeepLTranslateErrorInvalidValue = "@[{0}]: Ungültiger Wert";
                    /// <summary>
                    /// The wording states the two-letter rule with DE, EN and FR as examples. {0}
                    /// shows the rejected ID in square brackets.
                    /// </summary>
                    public string T1_LocalizationTableInvalidLangID = "@Sprach-ID [{0}] ist ungültig.\r\nEine Sprach-ID muss aus zwei Buchstaben bestehen. (z.B. DE, EN, FR)";
                    public string T1_LocalizationTableAddLangIdExists = "@Sprach-ID [{0}] existiert bereits.\r\nSprach-IDs müssen eindeutig sein.";
                    /// <summary>
                    /// Counterpart of the language-ID text above, for message IDs. {0} is quoted
                    /// here instead of bracketed.
                    /// </summary>
                    public string T1_LocalizationTableAddMessageExists = "@Message-ID '{0}' existiert bereits.\r\nMessage-IDs müssen eindeutig sein.";
                    /// <summary>
                    /// Names column [DEV] as the source of the texts to translate. Because it has
                    /// no placeholder, the column name is fixed in the wording.
                    /// </summary>
                    public string T_LocalizationTableDeepLTranslationNoSourceTextItems = "@Es wurden keine Ausgangstexte für die Übersetzung in der Spalte [DEV] gefunden.\r\nBitte definieren Sie zuerst in Spalte [DEV] die Texte, welche übersetzt werden müssen.";
                    /// <summary>
                    /// {0} takes the missing file path on the line after the upper-case 'FEHLER'
                    /// prefix.
                    /// </summary>
                    public string T1_FileResultErrorDoesNotExist = "@FEHLER - Datei existiert nicht:\r\n{0}";
                    public string T_GDPDUReaderNoTableInfosAvailable = "@Es konnten keine Tabellen-Informationen in den GDPDU-Daten (Index.xml) gefunden werden.";
                    public string T1_GDPDUReaderTableNotExists = "@Tabelle '{0}' existiert nicht.";
                    /// <summary>
                    /// {0} takes the directory that was searched for the file named in the text.
                    /// </summary>
                    public string T1_GDPDUReaderNoIndexFileFound = "@Es konnte keine Datei 'Index.xml' im Verzeichnis '{0}' gefunden werden.";
                    /// <summary>
                    /// Refers to the -cwd command-line parameter by name. The text for an invalid
                    /// directory below adds the value itself through {0}.
                    /// </summary>
                    public string T_ParamValueCwdEmpty = "@Parameterwert für -cwd darf nicht leer sein.";
                    /// <summary>
                    /// {0} takes the project name, and {1} and {2} take two exception details
                    /// separated by a comma after 'EXCEPTION:'.
                    /// </summary>
                    public string T3_HeadlessModeGetProjectCultureException = "@Fehler beim Auslesen der Projekt-Sprachkultur. Projekt '{0}' - EXCEPTION: {1}, {2}";
                    public string T1_ParamValueCwdInvalidDirecory = "@Parameterwert für -cwd referenziert ein ungültiges Verzeichnis: {0}.";
                    public string T1_DebuggerExeDoesNotExist = "@Debugger ist nicht vorhanden: {0}";
                    public string T1_NoAppFoundWithGlobalID = "@Es konnte keine App mit ID '{0}' gefunden werden";
                    public string T_NoEntrySelected = "@Es wurde kein Eintrag ausgewählt.";
                    public string T_NoSeriesTypesSelected = "@Es wurde kein Serientyp ausgewählt";
                    public string T1_NoCultureInfoFound = "@Es konnte keine CultureInfo gefunden werden für: {0}";
                    public string T1_InvalidCultureInfoName = "@Ungültiger Kultur-Bezeichner: {0}";
                    /// <summary>
                    /// The N0 specifier formats {0} with group separators and no decimals,
                    /// according to the formatting culture. For example, 1234567 gives "1.234.567"
                    /// under de-DE and "1,234,567" under en-US, so the text reads "zwischen 1 und
                    /// 1.234.567".
                    /// </summary>
                    public string T1_GotoTableRowNumberValueError = "@Ungültige Eingabe:\r\nBitte geben Sie einen Wert zwischen 1 und {0:N0} ein.";
                    /// <summary>
                    /// The resource-pool header texts from here to the delete-error header have no
                    /// placeholders. The wording of the first introduces a list of files ('Folgende
                    /// Dateien').
                    /// </summary>
                    public string T_DropResourceFilesFoldersErrorsHeader = "@Folgende Dateien konnten nicht verschoben werden:";
                    public string T_DeleteResourceFilesFoldersErrorsHeader = "@Beim Löschen der Dateien/Verzeichnisse aus dem Ressourcenpool sind Fehler aufgetreten";
                    public string T_PasteResourceFilesFoldersErrorsHeader = "@Beim Einfügen der Dateien/Verzeichnisse aus der Zwischenablage sind Fehler aufgetreten";
                    /// <summary>
                    /// The paste and delete cancel texts differ only in the quoted operation name,
                    /// 'Einfügen' or 'Löschen'.
                    /// </summary>
                    public string T_PasteResourceFilesFoldersUserCancel = "@Der Vorgang 'Einfügen' wurde durch den Benutzer abgebrochen.";
                    public string T_DeleteResourceFilesFoldersUserCancel = "@Der Vorgang 'Löschen' wurde durch den Benutzer abgebrochen.";
                    public string T_PasteResourceFilesFoldersError = "@Keine Informationen für 'Einfügen' in Zwischenablage gefunden, oder Zielverzeichnis ist ungültig.";
                    /// <summary>
                    /// The text states the number of files to copy as '= 0'; the value is written
                    /// into the wording, not passed through a placeholder.
                    /// </summary>
                    public string T_PasteResourceFilesFoldersError2 = "@Die Anzahl der zu kopierenden Dateien beim Vorgang 'Einfügen' ist = 0.";
                    /// <summary>
                    /// {0} takes the source, {1} the target and {2} the exception detail after ' |
                    /// '. The next text uses the same layout for a single file instead of a folder.
                    /// </summary>
                    public string T3_PasteResourceFilesFoldersError3 = "@EXCEPTION beim Kopieren des Ordners '{0}' nach '{1}' | {2}";
                    public string T3_PasteResourceFilesFoldersError4 = "@EXCEPTION beim Kopieren der Datei '{0}' nach '{1}' | {2}";
                    /// <summary>
                    /// {0} comes after a blank line and below three fixed lines of instructions, so
                    /// the duplicated path stands apart from the wording.
                    /// </summary>
                    public string T1_DuplicateRessourceFileExists = "@Datei existiert bereits!\r\nDuplizieren nicht möglich.\r\nBitte wählen Sie ein anderes Ziel (Name, Verzeichnis).\r\n\r\n{0}";
                    public string T1_SelectedCellsToRessourceFail = "@Ressourcen-Datei konnte nicht erstellt werden:\r\n{0}";
                    public string T_OcrErrorNoTessdata = "@Keine Texterkennung via OCR möglich:\r\nEs wurden keine Tesseract Trainingsdaten gefunden (*.traineddata).";
                    public string T_PassWordCheckMismatch = "@Die beiden eingetragenen Passwörter sind nicht identisch.";
                    /// <summary>
                    /// The wording rejects passwords made up only of whitespace or control
                    /// characters such as TAB or line breaks.
                    /// </summary>
                    public string T_PassWordEmpty = "@Passwörter dürfen nicht nur aus Leertext oder Steuerzeichen (TAB, Zeilenumbruch, etc.) bestehen.";
                    public string T_ProjectLockedInvalidPassword = "@Projekt ist gesperrt: Passwort ist ungültig.";
                    public string T1_VendorKeyLoadFail = "@Vendor-Key konnte nicht geladen werden:\r\n{0}";
                    /// <summary>
                    /// Placeholder order in the text differs from index order: {1}, the format
                    /// string, appears before {0}, the parameter number in "-par{0}". Formatting
                    /// with 2 and "yyyy" therefore yields "Format-String 'yyyy' übergeben für
                    /// -par2, ...".
                    /// </summary>
                    public string T2_HeadlessModeFormatStringNoDateTimeParam = "@Format-String '{1}' übergeben für -par{0}, aber Parameter ist NICHT vom Date/Time Typ.";
                    /// <summary>
                    /// {0} takes a number of minutes, shown in parentheses after 'Timeout'.
                    /// </summary>
                    public string T1_HeadlessModeResultRestoreHandlerTimeout = "@Timeout ({0} Minuten)";
                    /// <summary>
                    /// {1} is the parameter number inside "-par{1}cu" and {0} the culture name at
                    /// the end. Formatting with "fr-FR" and 4 gives "-par4cu | Parameter
                    /// Culture-Name ist nicht in der Whitelist (SystemSettings.xml): fr-FR".
                    /// </summary>
                    public string T2_HeadlessModeParamCultureNameWhitelist = "@-par{1}cu | Parameter Culture-Name ist nicht in der Whitelist (SystemSettings.xml): {0}";
                    /// <summary>
                    /// The project-level counterpart uses the fixed prefix "-cu". Its only
                    /// placeholder, {0}, takes the culture name.
                    /// </summary>
                    public string T1_HeadlessModeProjectCultureNameWhitelist = "@-cu | Projekt Culture-Name ist nicht in der Whitelist (SystemSettings.xml): {0}";
                    /// <summary>
                    /// Same argument order as the whitelist text two lines above: {0} is the
                    /// culture name and {1} the parameter number.
                    /// </summary>
                    public string T2_HeadlessModeInvalidParamCultureName = "@-par{1}cu | Parameter Culture-Name ist ungültig: {0}";
                    public string T1_HeadlessModeInvalidProjectCultureName = "@-cu | Projekt Culture-Name ist ungültig: {0}";
                    public string T_HeadlessModeWrongNumParams = "@Falsche Parameter-Anzahl...";
                    public string T_AppExportNameEmpty = "@Der Name der App darf nicht leer sein.";
                    /// <summary>
                    /// Inner detail line with {0} labelled as the block version and {1} as the
                    /// template version. The text below it states the condition: the template
                    /// version must be higher than the block version.
                    /// </summary>
                    public string T2_AppUpdateFailVersionInner = "@Version Baustein = {0}, Version Baustein-Template = {1}";
                    public string T1_AppUpdateFailVersion = "@Baustein kann nicht aktualisiert werden: Die Versionsnummer des geladenen Baustein-Templates muss höher sein als die des Bausteins '{0}'";
                    /// <summary>
                    /// Inner detail line: {0} takes the expected value and {1} the given value.
                    /// </summary>
                    public string T2_AppUpdateFailGlobalIdMismatchInner = "@Erwartet = {0}, Gegeben = {1}";
                    public string T1_AppUpdateFailGlobalIdMismatch = "@Baustein kann nicht aktualisiert werden: Das geladene Baustein-Template ist nicht kompatibel mit dem Baustein '{0}' (GlobalID mismatch)";
                    /// <summary>
                    /// {0} takes the template name in quotes and {1} a second value shown in
                    /// parentheses after it.
                    /// </summary>
                    public string T2_AppUpdateBranchFailNoMatchFound = "@Für das geladene Baustein-Template '{0}' ({1}) wurden im Zweig keine kompatiblen Bausteine gefunden.";
                    public string T_AppUpdateBranchFail = "@Bei der Aktualisierung der Bausteine im Zweig sind Fehler aufgetreten.";
                    public string T1_AppUpdateFailTemplateGlobalIdEmpty = "@Baustein kann nicht aktualisiert werden: Die GlobalID des geladenen Baustein-Templates '{0}' ist leer.";
                    public string T1_AppUpdateFailGlobalIdEmpty = "@Baustein kann nicht aktualisiert werden: Die GlobalID des Bausteins '{0}' ist leer.";
                    public string T_ImportAppPackageNoAppsInZip = "@Die geladene ZIP Datei enthält KEINE Bausteinvorlagen (*.oatx).";
                    /// <summary>
                    /// Ends with "\r\n", as does the error-count text below, so any text appended
                    /// after either of them starts on a new line.
                    /// </summary>
                    public string T_ImportAppPackageAppImportFailLog = "@Bitte prüfen Sie das openAnalyzerX Logfile für Details.\r\n";
                    /// <summary>
                    /// {0} takes the number of errors counted during the import.
                    /// </summary>
                    public string T1_ImportAppPackageAppImportFailCount = "@Anzahl Fehler während des Importvorgangs: {0}\r\n";
                    /// <summary>
                    /// The three numbered exception texts describe different stages: creating the
                    /// backup, writing the updated resource, and overwriting or renaming it. Each
                    /// puts the detail {0} on the line after the message.
                    /// </summary>
                    public string T1_ConvertAnalysisUpdateException = "@Es konnte kein Backup für die Baustein-Ressource angelegt werden:\r\n{0}";
                    public string T1_ConvertAnalysisUpdateException2 = "@Die aktualisierte Version der Baustein-Ressource konnte nicht geschrieben werden:\r\n{0}";
                    public string T1_ConvertAnalysisUpdateException3 = "@Die Baustein-Ressource konnte nicht überschrieben/umbenannt werden:\r\n{0}";
                    public string T1_ConvertAnalysisUpdateFail = "@Die Baustein-Ressource konnte nicht aktualisiert werden:\r\n\r\n'{0}'";
                    /// <summary>
                    /// {0} takes the expression on its own line, and {1} a further detail after a
                    /// blank line.
                    /// </summary>
                    public string T2_SearchPatternCheckFailed = "@Pattern Check ist fehlgeschlagen für Ausdruck:\r\n{0}\r\n\r\n{1}";
                    /// <summary>
                    /// The wording tells the user that the freeze of block {0} is being undone.
                    /// </summary>
                    public string T1_FreezeAppExceptions = "@Beim Einfrieren des Bausteins '{0}' sind Fehler aufgetreten.\r\nDas Einfrieren wird rückgängig gemacht.";
                    public string T1_AppNotFound = "@Der benötigte Baustein konnte nicht gefunden werden.\r\n\r\n[GlobalID] = {0}";
                    /// <summary>
                    /// The three release-candidate texts share {0} as the block name. They differ
                    /// only in the reason: a missing global ID, a global ID without a valid GUID,
                    /// or no license binding.
                    /// </summary>
                    public string T1_ReleaseCandidatMissingGlobalId = "@Der Baustein '{0}' kann nicht als Release-Kandidat markiert werden: Keine globale ID vorhanden.";
                    public string T1_ReleaseCandidatNoGuidInGlobalId = "@Der Baustein '{0}' kann nicht als Release-Kandidat markiert werden: Die globale ID enthält keine (valide) GUID.";
                    public string T1_ReleaseCandidatNoLicenseBinding = "@Der Baustein '{0}' kann nicht als Release-Kandidat markiert werden: Keine Lizenzbindung vorhanden.";
                    /// <summary>
                    /// Icon-change counterpart to the release-candidate texts. It has no
                    /// placeholder, so no block name is shown.
                    /// </summary>
                    public string T_AddAppIconMissingGlobalId = "@Eine Änderung des Baustein-Icons ist nicht zulässig, da die globale ID der App leer oder nicht definiert ist.\r\nBitte weisen Sie der App eine globale ID zu, welche eine (valide) GUID beinhaltet.";
                    public string T_AddAppIconNoGuidInGlobalId = "@Eine Änderung des Baustein-Icons ist nicht zulässig, da die globale ID der App keine (valide) GUID beinhaltet.";
                    public string T1_ResourceFileWrongExtension = "@Eine Ressourcendatei mit der Dateinamenerweiterung '{0}' kann nicht in den Projektbaum eingefügt werden.";
                    /// <summary>
                    /// {1}, shown in brackets, is the count of rejected file types, and {0}, after
                    /// a blank line, is their list. For example, a list and 3 give "[3] unerlaubte
                    /// Dateitypen". The closing lines name a setting in 'SystemConfig.xml'.
                    /// </summary>
                    public string T2_ResourceTableImportExtensions = "@Die Liste der gewählten Dateien enthält [{1}] unerlaubte Dateitypen:\r\n\r\n{0}\r\n\r\nBitte prüfen Sie die Einträge in der 'SystemConfig.xml'\r\n(ResourcePoolExtensionWhiteList).";
                    /// <summary>
                    /// Fixed follow-up sentence with no placeholder, stating that the import is
                    /// aborted because the content might have been altered.
                    /// </summary>
                    public string T_ResourceTableChecksumErrorExceptionInner2 = "@Der Inhalt der Datei könnte manipuliert worden sein. Der Datenimport wird abgebrochen.";
                    /// <summary>
                    /// {0} takes the checksum computed from the content and {1} the checksum stored
                    /// in the file.
                    /// </summary>
                    public string T2_ResourceTableChecksumErrorExceptionInner = "@Die berechnete Checksumme ({0}) stimmt nicht überein mit der Checksumme, welche in der Datei hinterlegt wurde ({1}).";
                    public string T_LockedResourceInvalidPassword = "@Ressource ist gesperrt: Passwort ist ungültig.";
                    /// <summary>
                    /// {0} takes the failure detail after a blank line. The other start-file texts
                    /// below give fixed reasons with no placeholder.
                    /// </summary>
                    public string T1_ExportBatchFileExportFailed = "@Die Start-Datei konnte nicht geschrieben werden:\r\n\r\n{0}";
                    public string T_ExportBatchFileProjectEmptyNotSaved = "@Start-Datei kann nicht geschrieben werden: Das Projekt ist leer, oder es wurde noch nicht gespeichert.";
                    public string T_ExportBatchFileMissingProjectParamInfos = "@Start-Datei kann nicht geschrieben werden: Es liegen keine Informationen zu Projekt-Parametern vor.";
                    public string T_ExportBatchFileMissingBatchInfos = "@Start-Datei kann nicht geschrieben werden: Die benötigten Informationen für den Kommandozeilenbefehl konnten nicht ermittelt werden.";
                    public string T_ExportBatchFileSaveFailed = "@Start-Datei kann nicht geschrieben werden: Das Projekt konnte nicht gespeichert werden.";
                    /// <summary>
                    /// The wording names *.bat as the export file type.
                    /// </summary>
                    public string T_ExportBatchFileInvalidPath = "@Ungültiger Dateipfad für Export-Datei (*.bat).";
                    public string T_ExportBatchFileMissingInfo = "@Start-Datei kann nicht geschrieben werden: Es fehlen benötigte Informationen.";
                    public string T_ProjectConvertBackupError = "@Es konnte kein Backup für die konvertierte Projektdatei erzeugt werden.";
                    /// <summary>
                    /// {0} is the operating system named inside the quoted phrase. The inner text
                    /// that follows takes the executing platform as {0} and the supported platforms
                    /// as {1}.
                    /// </summary>
                    public string T1_NotOSPlatformCompatibleException = "@Dieser Baustein wurde als 'inkompatibel mit der aktuellen Plattform (OS: {0})' markiert.";
                    public string T2_NotOSPlatformCompatibleExceptionInner = "@Ausführende Plattform ist: {0}. Baustein ist kompatibel mit: {1}.";
                    public string T_TableFreeTextSearchEmptyPattern = "@Suchbegriff darf nicht leer sein.";
                    /// <summary>
                    /// The wording requires at least one selected column.
                    /// </summary>
                    public string T_TableFreeTextSearchNoColumnSelected = "@Bitte wählen Sie mindestens 1 Spalte für die Suche aus.";
                    public string T_ExtractReleaseCandidatesErrors = "@Folgende Vorlagen-Dateien konnten nicht exportiert werden:";
                    public string T_LoadOAxResourceFile = "@Die OAx-Ressourcen-Datei konnte nicht geladen werden.";
                    public string T_PDFImportSaveTableTemplate = "@Der markierte Bereich und alle Trenner konnten nicht als Template gespeichert werden.";
                    public string T_ResTableEditor_CopyClipboardFailed = "@Es konnten keine Daten in die Zwischenablage kopiert werden.";
                    public string T_SaveSymbolFailed = "@Symbol konnte nicht gespeichert werden.\r\nDie benötigten Daten können nicht extrahiert werden.";
                    /// <summary>
                    /// Ends with two line breaks, as the description-list text below does, so an
                    /// appended list starts after a blank line.
                    /// </summary>
                    public string T_SaveSymbolFailedList = "@Folgende App-Symbole konnten nicht extrahiert und gespeichert werden:\r\n\r\n";
                    public string T_SaveDescriptionFailedList = "@Folgende App-Beschreibungen konnten nicht extrahiert und gespeichert werden:\r\n\r\n";
                    public string T1_FileNotExist = "@Datei '{0}' existiert nicht!";
                    public string T1_FileNotLoad = "@Datei '{0}' konnte nicht geladen werden";
                    /// <summary>
                    /// {0} takes the error count and comes before the word 'Fehler'.
                    /// </summary>
                    public string T1_ErrorsFound = "@{0} Fehler aufgetreten";
                    public string T1_ParamCheck_AssignmentMissing = "@Parameter '{0}' enthält keine Zuordnung.";
                    /// <summary>
                    /// The parameter-check texts from here to
                    /// T1_ParamCheck_AssignmentPropertyTypeMissmatch take the quoted parameter name
                    /// as {0}, except where noted.
                    /// </summary>
                    public string T1_ParamCheck_AssignmentMissingButOptional = "@Parameter '{0}' wird durch den optionalen Wert zugeordnet.";
                    public string T1_ParamCheck_TargetElementMissing = "@Der Zuordnung des Parameters '{0}' bezieht sich auf einen nicht mehr vorhandenen Baustein.";
                    /// <summary>
                    /// Placeholder order in the text differs from index order: {1}, the property
                    /// ID, appears before {0}, the tree element.
                    /// </summary>
                    public string T2_ParamCheck_AssignedProperyMissing = "@Der zugeordnete Wert konnte nicht gefunden werden. Gesucht wird die Eigenschaft mit der ID '{1}' auf dem Baumelement '{0}'";
                    public string T1_ParamCheck_AssignmentPropertyTypeMissmatch = "@Parameter '{0}' enthält Zuordnungen auf einen falschen Datentyp.";
                    public string T_ParamCheck_NoReference = "@Keine Referenz ausgewählt";
                    /// <summary>
                    /// {0} takes the parameter name. The wording covers both a missing value and
                    /// another parameter following directly.
                    /// </summary>
                    public string T1_CMD_ParamError = "@Der Parameter {0} hat keinen zugewiesenen Wert, oder es folgt direkt ein weiterer Parameter.";
                    public string T_AlreadyAssigned = "@Der Wert wurde bereits zugewiesen und kann nicht mehr verändert werden";
                    public string T_WrongAppSignature = "@Die Signatur des Bausteins stimmt nicht mit dem Baustein überein. Der Baustein kann nicht ausgeführt werden";
                    /// <summary>
                    /// {0} takes the block name and {1} the GlobalID shown in parentheses.
                    /// </summary>
                    public string T2_NoEditRightsForApp = "@Für den Baustein '{0}' liegen keine Berechtigungen zum Editieren vor. (GlobalID: {1})";
                    public string T_ExportErrorNoSignature = "@Der Baustein konnte nicht exportiert werden, da er nicht Signiert werden konnte";
                    public string T_ExportErrorNoAppName = "@Der Baustein kann nicht exportiert werden:\r\n\r\nDer Baustein-Name darf nicht leer sein.";
                    public string T1_NoLicenseBinding = "@Der Baustein '{0}' besitzt keine Lizenzbindung und kann deshalb nicht exportiert werden.";
                    public string T1_NoGlobalID = "@Der Baustein '{0}' besitzt keine globale ID und kann deshalb nicht exportiert werden.";
                    public string T1_GlobalIDNoGuid = "@Die globale ID des Bausteins '{0}' beinhaltet keine (valide) GUID. Der Baustein kann deshalb nicht exportiert werden.";
                    public string T1_SelectedNodeIsNotApp = "@Der ausgewählte Knoten '{0}' im Projektbaum ist kein Baustein.";
                    public string T_SelectedNodeIsNull = "@Es ist aktuell kein Knoten im Projektbaum ausgewählt.";
                    public string T_MultipleProgramLicenses = "@Es wurden mehrere Programlizenzen im Lizenzverzeichnis gefunden. Bitte legen Sie nur die aktuellste Lizenz in dieses Verzeichnis.";
                    /// <summary>
                    /// {0} takes the list of license files found, after a blank line. The closing
                    /// sentence states that the program will now end.
                    /// </summary>
                    public string T1_MultipleProgramLicenses2 = "@Es wurden mehrere Programlizenzen im gewählten Lizenzverzeichnis gefunden:\r\n\r\n{0}\r\n\r\nDieses Verzeichnis darf lediglich eine Programmlizenz-Datei enthalten.\r\n\r\nDas Programm wird nun beendet.";
                    public string T_NoProgramLicense = "@Es liegt keine gültige Programmlizenz vor.";
                    /// <summary>
                    /// {0} takes the searched license directory. As in the multiple-license text
                    /// above, the wording ends by stating that the program will now end.
                    /// </summary>
                    public string T1_NoProgramLicense2 = "@Im gewählten Lizenzverzeichnis konnte keine Programmlizenz-Datei gefunden werden:\r\n\r\n{0}\r\n\r\nDas Programm wird nun beendet.";
                    public string T1_ReferenceNotFound = "@Die DLL '{0}' konnte nicht gefunden werden";
                    public string T_CouldNotPreLoad = "@Die Vorschau konnte nicht geladen werden.\r\nStellen Sie sicher, dass die Parameter dieses Bausteins gesetzt sind";
                    /// <summary>
                    /// {0} takes the block ID and {1} the property ID, both inside the parentheses.
                    /// </summary>
                    public string T2_PropertyNotFound = "@Das referenzierte Property (Baustein ID: {0}, Property ID: {1}) ist nicht vorhanden";
                    /// <summary>
                    /// {0} takes the column name and {1} the table name.
                    /// </summary>
                    public string T2_ColumnDoesNotExist = "@Die Tabellenspalte '{0}' wurde in der Tabelle '{1}' nicht gefunden";
                    public string T1_SeriesValueNotSet = "@Für die Datenserie '{0}' wurden nicht alle benötigten Serienwerte gesetzt";
                    public string T1_SeriesTypeNotSupported = "@Serientyp '{0}' wird nicht unterstützt";
                    public string T1_NoSeriesLayout = "@Für die Datenserie '{0}' ist kein Layout angegeben";
                    public string T_SeriesNameNotSet = "@Serienname nicht gesetzt";
                    /// <summary>
                    /// {0} takes the kind of value that no data series supports.
                    /// </summary>
                    public string T1_NoSeriesSupportsXValues = "@Keine Datenseries unterstützt {0} Werte";
                    public string T1_TableNotFound = "@Die Tabelle '{0}' wurde in der Datenbank nicht gefunden";
                    public string T_LabelColumnNotSet = "@Beschriftungsspalte nicht ausgewählt";
                    public string T1_DuplicateSeriesName = "@Serienname '{0}' ist bereits vergeben";
                    public string T1_AppLoadingError = "@Der Baustein unter '{0}' konnte nicht geladen oder lokalisiert werden ";
                    public string T1_LanguageNotFound = "@Die Sprache '{0}' konnte nicht geladen werden";
                    public string T1_NoEditor = "@Für das Objekt {0} ist kein Editor definiert";
                    /// <summary>
                    /// {0} takes the parameter name, {1} the allowed maximum and {2} the number of
                    /// values actually assigned. For example, "Quelle", 2 and 5 read "... erlaubt
                    /// nur bis zu 2 Zuordnungen. 5 Werte wurden zugeordnet".
                    /// </summary>
                    public string T3_ParamCheck_TooManyAssignments = "@Der Parameter '{0}' erlaubt nur bis zu {1} Zuordnungen. {2} Werte wurden zugeordnet";
                    /// <summary>
                    /// Contains no placeholder, so the text is the same whatever argument is
                    /// passed.
                    /// </summary>
                    public string T1_ParamCheck_TargetAppNotExecuted = "@Der referenzierte Baustein ist nicht ausgeführt";
                    public string T1_VendorCertMissing = "@Für den Baustein '{0}' fehlt das benötigte Vendor-Zertifikat";
                    public string T1_AppAlreadyRegistered = "@Ein anderer Baustein mit der Lokalen ID '{0}' ist bereits im Projekt-Baum vorhanden";
                    public string T1_ChartTypeNotSupported = "@Der Diagrammtyp '{0}' wird nich unterstützt";
                    public string T1_ParameterReferenceInvalid = "@Die Referenz auf den Parameter '{0}' ist ungültig";
                    public string T_EmptyAssignment = "@Eine Parameterzuweisung enthält keinen Wert";
                    public string T_DataObjectValueNotSet = "@Der Wert des Datenobjektes ist nicht gesetzt";
                    public string T_DataObjectValueWrongType = "@Der Wert des Datenobjektes hat den falschen Datentyp";
                    public string T1_DataObjectInvalidValue = "@Der Wert '{0}' des Datenobjekts ist ungültig";
                    /// <summary>
                    /// Uses a bare "\n" between its two sentences, like the save-error text for
                    /// path conflicts.
                    /// </summary>
                    public string T_ApplicationUpdateCheckFailed = "@Die Prüfung auf eine neue Programmversion ist fehlgeschlagen!\nWahrscheinlich besteht keine Internetverbindung.";
                    public string T1_AppDownloadFailed = "@Der Download des Bausteins '{0}' ist fehlgeschlagen";
                    public string T1_DataPoolAlreadyExists = "@Datenpool '{0}' existiert bereits";
                    public string T1_DirectoryDoesNotExist = "@Ordner '{0}' existiert nicht";
                    /// <summary>
                    /// {0} takes the relative path. The wording names two alternatives for
                    /// resolving it: saving the project or setting a working directory.
                    /// </summary>
                    public string T1_RelativePathNoProjectRoot = "@Der relative Pfad '{0}' kann nicht aufgelöst werden, da kein Projekt-Speicherpfad und kein Arbeitsverzeichnis definiert sind. Bitte speichern Sie das Projekt zunächst, oder legen Sie ein Arbeitsverzeichnis fest.";
                    public string T1_ResourcePoolFolderIsOAXRepository = "@Das ausgewählte Verzeichnis ist das openAnalyzerX 'Repository' oder ein Unterverzeichnis davon und kann nicht als Ressourcen-Pool Verknüpfung hinzugefügt werden.\r\n\r\n{0}";
                    public string T_NameNotSet = "@Der Name wurde nicht gesetzt";
                    public string T1_DirectoryAlreadyExists = "@Das Verzeichnis '{0}' existiert bereits";
                    public string T_ValueListCouldNotBeGenerated = "@Die Werte der Auswahlliste konnten nicht erzeugt werden. Stellen Sie sicher, dass alle anderen Parameter des Bausteins zugewiesen sind";
                    /// <summary>
                    /// {0} takes the parameter name and {1} the minimum number of columns. For
                    /// example, "Werte" and 2 give "... mindestens 2 ausgewählte Spalte(n)."
                    /// </summary>
                    public string T1_ParamCheck_NotEnoughColumnsSelected = "@Für den Parameter '{0}' wurden nicht genug Tabellenspalten ausgewählt. Er benötigt mindestens {1} ausgewählte Spalte(n).";
                    /// <summary>
                    /// The allowed sizes, 16x16 and 32x32 pixels, are fixed in the wording. {0}
                    /// takes only the icon name.
                    /// </summary>
                    public string T1_WrongIconDimensions = "@Das Icon '{0}' hat die falschen Maße. Erlaubt sind 16x16 Pixel und 32x32 Pixel";
                    public string T_DatabaseMoveError = "@Beim Verschieben der Datenbank ist ein Fehler aufgetreten";
                    /// <summary>
                    /// {0} takes the requested column count and {1} the maximum, shown after
                    /// 'max.'.
                    /// </summary>
                    public string T2_ColumnCountExceedsExcelMaxColumnCount = "@Die geforderte Anzahl Spalten ({0}) übersteigt die maximal von Excel unterstütze Spaltenanzahl (max. {1})";
                    public string T1_AppHasNoOwner = "@Der Baustein {0} hat keinen Hersteller";
                    /// <summary>
                    /// {0} takes the block name and {1} the owner shown in parentheses.
                    /// </summary>
                    public string T2_NotTheOwner = "@Sie sind nicht der Hersteller des Bausteins {0}. (Hersteller: {1})";
                    public string T1_NameAlreadyExists = "@Name '{0}' ist schon vergeben";
                    public string T1_ProjectAlreadyOpen = "@Das Projekt {0} ist bereits in einer anderen Session geöffnet";
                    public string T1_CannotInitiallyCopyTemplates = "@Die Bausteine konnten nicht initialisiert werden, da Sie keine Schreibberechtigung für das Verzeichnis '{0}' besitzen.";
                    public string T1_AppUpdateFailed = "@Das Update des Bausteins '{0}' ist fehlgeschlagen. Womöglich haben Sie keine Schreibberechtigung auf das Baustein-Verzeichnis.";
                    public string T_CouldNotRegisterExtension = "@Dateiendung konnte nicht registriert werden, womöglich haben Sie keine Berechtigung dazu";
                    public string T_SheetDimensionsMissing = "@Die Dimensionen des Tabellenblattes konnten in der Excel-Datei nicht gefunden werden (Anzahl der verwendeten Zeilen und Spalten). Das Öffnen und erneute Speichern der Datei mit Excel könnte das Problem beheben - Excel korrigiert/erzeugt beim Speichern wahrscheinlich den fehlenden Eintrag.";
                    public string T_XAxisNotSorted = "@Die X-Achsen Beschriftungen können nicht sortiert werden";
                    public string T1_PathAlreadyExists = "@Der Pfad '{0}' existiert bereits";
                    /// <summary>
                    /// {0} takes the source project version and {1} the target project version.
                    /// </summary>
                    public string T2_ConverterFromToDoesNotExist = "@Es existiert keine Konvertierung von Projektversion {0} zu Projektversion {1}";
                    public string T1_DBColumnFileNotFound = "@Das Datenfile für die Tabellenspalte '{0}' wurde nicht gefunden";
                    public string T1_DBColumnInUse = "@Die Tabellenspalte '{0}' wird gerade verwendet";
                    public string T2_DuplicateColumnException = "@Die Tabellenspalte '{0}' ist in der Tabelle '{1}' bereits vorhanden";
                    public string T_InvalidPassword = "@Das Passwort ist nicht korrekt!";
                    /// <summary>
                    /// {0} and {1} take the first and last record of the range that failed to load.
                    /// </summary>
                    public string T2_PreviewFailed = "@Die Vorschau der Datensätze {0} - {1} konnte nicht geladen werden.";
                    public string T1_NoDataSet = "@Für die Spalte '{0}' wurde kein Datenfile angegeben.";
                    public string T_ReqiredTableMissing = "@Eine benötigte Tabelle wurde nicht gefunden. Stellen Sie sicher, dass alle Bausteine, von denen dieser Baustein abhängt, ausgeführt sind.";
                    public string T1_WriteRecordErrorInLine = "@Fehler beim schreiben der Excel Datei in Zeile {0}";
                    public string T1_OpenExcelFile = "@Die Excel Datei '{0}' konnte nicht geöffnet werden. Falls Sie die Excel-Datei bereits geöffnet haben, schließen Sie diese und versuchen Sie es erneut. Haben Sie die Excel-Datei nicht gerade offen ist diese vielleicht fehlerhaft. Probieren Sie bitte aus, ob Sie diese Datei in Excel öffnen können.";
                    /// <summary>
                    /// The 255-character limit is part of the text; {0} takes only the rejected
                    /// path.
                    /// </summary>
                    public string T1_PathToLong = "@Der Pfad '{0}' ist zu lang. Der Pfad darf höchstens 255 Zeichen lang sein.";
                    public string T1_InitialTemplateCopyFailed = "@Beim initialisieren der Bausteine ist ein Fehler aufgetreten. Dateipfad: '{0}'";
                    /// <summary>
                    /// {0} takes the parameter and {1} the maximum number of values, each inside
                    /// angle brackets.
                    /// </summary>
                    public string T2_ParameterMaxAssignments = "@Parameter <{0}> darf nicht mehr als <{1}> Werte zugeordnet haben.";
                    public string T_ParameterListDelimiterEmpty = "@Der Delimiter für eine Parameterliste darf kein Leer-String '' sein.";
                    /// <summary>
                    /// {0} and {1} complete "par" identifiers inside angle brackets. For example, 9
                    /// and 5 give "&lt;par9&gt; ... Max-ID: &lt;par5&gt;".
                    /// </summary>
                    public string T2_ParameterIdUnknown = "@Die Parameter-ID <par{0}> kann im Projekt nicht zugeordnet werden. Max-ID: <par{1}>";
                    public string T_ProjectFinishedTaskFailed = "@[ERROR] Bei der Ausführung des Projektes sind Fehler aufgetreten.";
                    /// <summary>
                    /// {0} takes the user name in angle brackets and {1} the license file path on
                    /// the last line.
                    /// </summary>
                    public string T2_WindowsUserNotInLicenseBinding = "@Die Prüfung der Lizenbindung ist fehlgeschlagen.\r\n\r\nDer aktuelle Windows Benutzer <{0}> ist nicht in der Lizenzdatei eingetragen.\r\n\r\nLizenzdatei:\r\n{1}";
                    public string T1_LicenseBindingCheckFailed = "@Die Prüfung der Lizenbindung ist fehlgeschlagen.\r\n\r\nLizenzdatei:\r\n{0}";
                    /// <summary>
                    /// Has no format specifier, so a DateTime passed as {0} is rendered in the
                    /// formatting culture's general date and time pattern.
                    /// </summary>
                    public string T1_LicenseExpired = "@Die Programmlizenz ist am {0} abgelaufen.";
                    public string T1_LicenseFileNotFound = "@Die Lizenzdatei:\r\n\r\n{0}\r\n\r\n...konnte nicht gefunden werden.";
                    public string T1_LicenseInvalidFile = "@Ungültige Lizenzdatei:\r\n\r\n{0}";
                    public string T1_LicenseInvalidFileSignature = "@Ungültige Dateisignatur in:\r\n\r\n{0}";
                    public string T1_LicenseInvalidScope = "@Kein Eintrag für Produktzuordnung (License.Scope) gefunden:\r\n\r\n{0}";
                    /// <summary>
                    /// {1}, the product, appears before {0}, the license file, in the text.
                    /// </summary>
                    public string T1_LicenseInvalidScope2 = "@Lizenzdatei ist nicht gültig für das Produkt:\r\n{1}\r\n\r\nLizenzdatei:\r\n{0}";
                    public string T1_LicenseLoadError = "@Fehler beim Laden der Programmlizenz!\r\n\r\n{0}";
                    public string T_TableLayoutNameError = "@Der Layout-Name darf nicht leer sein!";
                    public string T_TableLayoutContainerRemoveError = "@Das gewählte Tabellen-Layout konnte nicht gelöscht werden!";
                    public string T_TableLayoutNoMatchingColumns = "@Das Tabellen-Layout enthält keine passenden Spalten-Layouts (Name, Datentyp).";
                    public string T_TableLayoutInvalidMappingNoColumnsAssigned = "@Ungültiges Mapping:\r\nEs wurden keine Spalten zugeordnet.";
                    public string T_TableLayoutInvalidMapping = "@Ungültiges Mapping:";
                    /// <summary>
                    /// This text and the multiple-assignment text below end with a colon, and {0}
                    /// takes the count after 'Anzahl='. A list can therefore be appended directly
                    /// after either heading.
                    /// </summary>
                    public string T1_TableLayoutInvalidMappingNoAssignments = "@Keine Zuordnung (Anzahl={0}):";
                    public string T1_TableLayoutInvalidMappingMultiAssignments = "@Mehrfach zugeordnet (Anzahl={0}):";
                    public string T_ExecuteDependenciesError = "@Beim Ausführen der benötigten Vorgänger-Bausteine (Abhängigkeiten) ist ein Fehler aufgetreten.\r\nDie Ausführung des Bausteines wurde deshalb abgebrochen.";
                    public string T_ExportForVersionTargetFileError = "@Die Zieldatei für den Export darf nicht identisch sein mit dem aktuell geladenen Projekt.";
                    public string T_ExportForVersionEmptyVersionError = "@Die Eingabe für die Zielversion darf nicht leer sein.";
                    /// <summary>
                    /// The wording states the expected pattern [X.X.XXXX]. There is no placeholder,
                    /// so the rejected input is not shown.
                    /// </summary>
                    public string T_ExportForVersionVersionPatternError = "@Die Eingabe für die Zielversion enspricht nicht dem Pattern [X.X.XXXX].";
                    /// <summary>
                    /// {0} takes the current program version in square brackets; the target version
                    /// must be lower than it.
                    /// </summary>
                    public string T1_ExportForVersionVersionNumberError = "@Die eingegebene Zielversion muss niedriger sein als die aktuelle Programmversion [{0}].";
                    public string T1_AppNotInstalled = "@Benötigte App ist nicht installiert.\r\n\r\n[GlobalID] = {0}";
                    public string T1_AppNotFoundInStore = "@Baustein '{0}' konnte nicht im App-Store gefunden werden.";
                    /// <summary>
                    /// Header for a list of update failures. The two texts below label each entry,
                    /// with {0} taking the block name and then the exception detail.
                    /// </summary>
                    public string T_DownloadCenterUpdateAllErrors = "@Beim Aktualisieren der Bausteine sind Fehler aufgetreten:";
                    public string T1_DownloadCenterUpdateAllErrorAppName = "@Baustein: {0}";
                    public string T1_DownloadCenterUpdateAllErrorException = "@Fehler/Exception: {0}";
                    public string T1_OpenExcelFileTimeout = "@Die Excel Datei '{0}' konnte nicht geöffnet werden (Timeout bei Dateizugriff). Falls Sie die Excel-Datei bereits geöffnet haben, schließen Sie diese und versuchen Sie es erneut.";
                    /// <summary>
                    /// No placeholder. The wording ties the ZIP-path rejection to the option 'Nach
                    /// Export komprimieren'.
                    /// </summary>
                    public string T_ExportResultSaveInvalidZipTarget = "@Der gewählte Dateipfad darf keine ZIP-Datei sein, wenn die Option 'Nach Export komprimieren' nicht aktiviert ist.";
                    public string T_ExportResultSaveError = "@Das Ergebnis konnte nicht exportiert werden.";
                    public string T_ExportResultBatchModeNoResults = "@Es sind keine Ergebnisse zum Exportieren vorhanden.";

                    /// <summary>
                    /// {0} takes the block name. The condition in the wording is that the template
                    /// was signed with an earlier key than the block.
                    /// </summary>
                    public string T1_AppUpdateFailEarlierKey = "@Baustein kann nicht aktualisiert werden: Das geladene Baustein-Template ist mit einem früheren Schlüssel signiert als der Baustein '{0}'.";
                    public string T_KeywordsCopyFail = "@Die Schlagworte konnten nicht kopiert werden.";
                    public string T_KeywordsImportFail = "@Die Schlagworte konnten nicht eingefügt werden.";
                    public string T_SignatureCopyFail = "@Die Signatur konnte nicht kopiert werden.";
                }
            }
        }
    }
}
