/*
 * Declares the default German texts for tooltips and descriptions as public string fields in
 * nested classes of C_AllText, which the other part of LanguageHandler reaches through its AllText
 * field. Lookup goes by reflection over public instance fields. GetValueByString turns a path such
 * as "ToolTips.T_Run" into a value, RegexSearchAllEntries reports the paths of matching fields,
 * and DoSubstitutionsAllEntriesRecursive rewrites the values in place. A field's name is its key,
 * so renaming one changes every path that names it, and an old path then resolves to a "NoKey:"
 * marker. Turning a field into a property hides it from all three walks.
 */
using System;
using System.Xml.Serialization;
using OACustomization = NordaRa.Customizing;

namespace NordaRa.Handlers
{
	public partial class LanguageHandler
	{
		/***************************************************************************************************************/
		public partial class C_AllText
		{
			/// <summary>
			/// Tooltip texts, one public string field per text. The digit after T in a field name
			/// equals the number of format items the text takes: T_ has none, T1_ uses {0}, T2_
			/// uses {0} and {1}, T3_ uses {0} to {2}. Every value begins with '@', like all other
			/// entries here.
			/// </summary>
			public class C_ToolTips
			{
				/// <summary>
				/// A pair of resize hints: the first says more content is available, the second
				/// tells the user to drag here to change the height. Neither takes a value.
				/// </summary>
				public string T_ResizeDescriptionMore = "@Mehr Inhalt verfügbar";
				public string T_ResizeDescriptionHeight = "@Hier ziehen, um die Höhe anzupassen.";

				/// <summary>
				/// Available and not-available variants of one state. The two texts differ only by
				/// the capitalized NICHT (not).
				/// </summary>
				public string T_ResultAvailable = "@Ergebnis verfügbar";
				public string T_ResultNotAvailable = "@Ergebnis NICHT verfügbar";
				
				/// <summary>
				/// A heading with no format items, placed above the detail lines that follow. Each
				/// of those T1 texts fills its single {0} with one value, such as the path, the
				/// time or the size.
				/// </summary>
				public string T_ProjectResultExportFileWrittenInfo = "@Infos zum letzten Export:";
				public string T1_ProjectResultExportFileWrittenInfoPath = "@Pfad: {0}";
				public string T1_ProjectResultExportFileWrittenInfoTimestamp = "@Zeitpunkt: {0}";
				public string T1_ProjectResultExportFileWrittenInfoSize = "@Dateigröße: {0}";
				public string T1_ProjectResultExportMetaInfoExtension = "@Dateierweiterung: {0}";
				public string T1_ProjectResultExportMetaInfoLengthChars = "@Länge: {0} Zeichen";
				public string T1_ProjectResultExportMetaInfoRowCount = "@Zeilenanzahl: {0}";
				/// <summary>
				/// {0} takes the column count and {1} the row count, in that order; 5 and 120 give
				/// "5 Spalten, 120 Zeilen".
				/// </summary>
				public string T2_ProjectResultExportMetaInfoTableDimensions = "@Tabellen-Dimensionen: {0} Spalten, {1} Zeilen";
				/// <summary>
				/// {0} receives the result type, shown after its label.
				/// </summary>
				public string T1_ProjectResultExportMetaInfoType = "@Typ: {0}";
				public string T1_ProjectResultExportMetaInfoPNGSize = "@Size: {0}";
				/// <summary>
				/// The line break puts the path on its own line below the label, so a long path
				/// does not share the label's line.
				/// </summary>
				public string T1_ProjectResultExportMetaInfoTargetPath = "@Export Pfad:\r\n{0}";

				/// <summary>
				/// Both counts end in \r\n, so any text appended after them starts on a new line.
				/// </summary>
				public string T1_NodeProjectResults = "@Anzahl Projekt Ergebnisse: {0}\r\n";
				public string T1_NodeProjectExportResults = "@Anzahl Export Ergebnisse: {0}\r\n";

				/// <summary>
				/// The embedded \r\n splits the tooltip into two lines. The first says what the
				/// test does. The second says temporary test data is written to the cache
				/// directory, read back, and the read and write rates measured. The text has no
				/// format items.
				/// </summary>
				public string T_PerformanceTest = "@Startet einen Perfomance-Test für das aktuell vom openAnalyzerX verwendete Datenbank-Cache-Verzeichnis.\r\nIn diesem Verzeichnis werden temporäre Test-Daten geschrieben, wieder eingelesen die und jeweiligen Lese- und Schreib-Raten gemessen.";

				/// <summary>
				/// Shown in place of release notes when there are none.
				/// </summary>
				public string T_EmptyReleaseNotes = "@Keine Release Notes vorhanden.";
				/// <summary>
				/// Explains that this column's values can only be changed in the component's
				/// parameter settings, because the column holds the default language.
				/// </summary>
				public string T_LocalizationEditorTableDefaultColumn = "@Die Werte dieser Spalte können nur in den Parameter-Einstellungen des Bausteins geändert werden. (Default Sprache)";
				/// <summary>
				/// Three refresh tooltips for three scopes: the whole project tree, this node
				/// alone, and every node in the branch. All three say the view is redrawn.
				/// </summary>
				public string T_RefreshViewProjectTree = "@Aktualisiert die Ansicht von allen Knoten im Projektbaum (neu zeichnen)";
				public string T_RefreshViewNode = "@Aktualisiert die Ansicht von diesem Knoten (neu zeichnen)";
				public string T_RefreshViewBranch = "@Aktualisiert die Ansicht von allen Knoten im Zweig (neu zeichnen)";

				/// <summary>
				/// Condition help text, split over the numbered entries up to 8. The syntax it
				/// describes: an optional #, an operator out of &gt;, &gt;=, &lt;, &lt;=, = and ==,
				/// then a number, date or timestamp. The &amp; sign joins several such conditions
				/// with AND.
				/// </summary>
				public string T_TableSearchModeCondition = "@Der Zelleninhalt muss die gegebene Bedingung erfüllen. Eine Bedingung kann mit folgender Syntax definiert werden:";
				/// <summary>
				/// The syntax template of the condition help. The # modifier sits in parentheses as
				/// optional, and the operator and value sit in brackets.
				/// </summary>
				public string T_TableSearchModeCondition2 = "@(#)[OPERATOR][WERT]";
				/// <summary>
				/// The operators are separated by semicolons. The "..." separates each term from
				/// its explanation, here and in the lines that follow.
				/// </summary>
				public string T_TableSearchModeCondition3 = "@[OPERATOR]  ...  >;>=;<;<=;=;==";
				/// <summary>
				/// The value may be a number, a date or a timestamp. Which one applies is not
				/// checked by this text.
				/// </summary>
				public string T_TableSearchModeCondition4 = "@[WERT]  ...  Zahl, Datum, oder Zeitstempel";
				/// <summary>
				/// With # set, cells holding text are skipped instead of being read as numbers. The
				/// two examples below show the same range with and without it.
				/// </summary>
				public string T_TableSearchModeCondition5 = "@#  ...  Numerischer Modifikator: Wenn gesetzt, dann werden Zellen mit Text nicht geprüft";
				/// <summary>
				/// Each joined part repeats the full (#)[OPERATOR][WERT] form, so a range needs two
				/// conditions.
				/// </summary>
				public string T_TableSearchModeCondition6 = "@&  ...  Mehrere (#)[OPERATOR][WERT] Bedingungen können mit dem & Operator UND-verknüpft werden";
				/// <summary>
				/// The first example. A blank line separates it from the Beispiele heading. Without
				/// #, text cells are read as numbers.
				/// </summary>
				public string T_TableSearchModeCondition7 = "@Beispiele:\r\n\r\n>=40.000 & <=55.000\r\n...  Wert als Zahl muss zwischen 40.000 und 55.000 liegen (Texte werden als Zahl interpretiert)";
				/// <summary>
				/// The second example uses the same range with # before each condition, so cells
				/// holding text are ignored instead of interpreted.
				/// </summary>
				public string T_TableSearchModeCondition8 = "@#>=40.000 & #<=55.000\r\n...  Wert in numerischer Spalte muss zwischen 40.000 und 55.000 liegen (Texte werden ignoriert)";
				/// <summary>
				/// Regex help in three lines split by \r\n. The example follows in
				/// T_TableSearchModeRegex2.
				/// </summary>
				public string T_TableSearchModeRegex = "@Der Zelleninhalt muss dem Regulären Ausdruck (Regex) entsprechen.\r\nEin regulärer Ausdruck ist eine Beschreibung von Mengen von Zeichenketten\r\nmit Hilfe bestimmter syntaktischer Regeln.";
				/// <summary>
				/// [0-9]{2} and [0-9]{4} are regex repeat counts, not format items, so this text
				/// passed to string.Format would throw FormatException. The C# \\. becomes \. in
				/// the text, a literal dot. The pattern reads two digits, dot, two digits, dot,
				/// four digits, a space, then three two-digit groups joined by colons.
				/// </summary>
				public string T_TableSearchModeRegex2 = "@Beispiel:\r\n\r\n[0-9]{2}\\.[0-9]{2}\\.[0-9]{4} [0-9]{2}:[0-9]{2}:[0-9]{2}\r\n...  Beschreibt eine Kombination von Ziffern, welche einem Datum-Zeitstempel 'dd.MM.yyyy HH:mm:ss' entspricht.";

				/// <summary>
				/// Contains mode: the cell passes when it holds the search term anywhere.
				/// </summary>
				public string T_TableSearchModeContains = "@Der Zelleninhalt muss den Suchbegriff enthalten.";
				/// <summary>
				/// Ends with a colon because the list of placeholders follows in
				/// T_TableSearchModeWildcard2.
				/// </summary>
				public string T_TableSearchModeWildcard = "@Der Zelleninhalt muss dem Suchmuster entsprechen.\r\nDas Suchmuster kann Platzhalter enhalten:";
				/// <summary>
				/// These wildcards (*, ?, #, [charlist], [!charlist]) are the pattern set of Visual
				/// Basic's Like operator. Here # stands for exactly one digit from 0 to 9, and *
				/// also matches no characters at all.
				/// </summary>
				public string T_TableSearchModeWildcard2 = "@*  ...  Kein oder mehrere beliebige Zeichen\r\n?  ...  Ein beliebiges einzelnes Zeichen\r\n#  ...  Eine beliebige einstellige Zahl (0–9)\r\n[charlist]  ...  Ein beliebiges einzelnes Zeichen in 'charlist'\r\n[!charlist]  ...  Ein beliebiges einzelnes Zeichen, das NICHT in 'charlist' ist";

				/// <summary>
				/// Two checkbox tooltips for the resource table editor. The culture setting
				/// controls how numbers and dates are read in. The header setting makes the first
				/// row the column headings.
				/// </summary>
				public string T_ResTableEditor_CheckUseCulture = "@Aktivieren Sie diese Checkbox, wenn Sie die Sprachkultur für die Tabellendaten festlegen möchten.\r\nDie Sprachkultur definiert, wie Zahlen- und Datumswerte beim Einlesen interpretiert werden müssen.";
				public string T_ResTableEditor_CheckHasHeader = "@Aktivieren Sie diese Checkbox, wenn die erste Zeile der Tabelle als Tabellen-Header interpretiert werden soll.\r\nWenn aktiviert, werden die Inhalte der ersten Zeile als Spaltenüberschriften in der Tabelle im Projekt verwendet.";

				/// <summary>
				/// {0} is the largest number of groups the details view shows.
				/// </summary>
				public string T1_StackedBarControlMoreGroupDetails = "@Mehr Details anzeigen (max. {0} Gruppen)";

				/// <summary>
				/// Column selection narrows the search. The reset entry undoes that selection.
				/// </summary>
				public string T_TableSearchColumnSelect = "@Tabellenspalten auswählen (Suche eingrenzen)";
				public string T_TableSearchColumnSelectReset = "@Spalten-Auswahl zurücksetzen";

				/// <summary>
				/// One toggle text covers both showing and hiding the OCR settings.
				/// </summary>
				public string T_ShowHideOcrSetup = "@OCR Einstellungen anzeigen/ausblenden";

				/// <summary>
				/// Locking sets a password that is then needed to open the project. Unlocking
				/// removes it and asks for it first.
				/// </summary>
				public string T_LockProject = "@Sperrt das Projekt, indem ein Passwort gesetzt wird. Das Passwort wird anschließend benötigt, um das Projekt zu öffnen.";
				public string T_UnLockProject = "@Hebt die Sperrung für das Projekt auf, indem das Passwort entfernt wird. Die Eingabe des Passwortes ist hierfür notwendig.";

				/// <summary>
				/// Status texts for template licenses: unlimited expiry, expired, unknown user name
				/// and invalid signature. None takes a value.
				/// </summary>
				public string T_TemplateLicenseExpiryUnlimited = "@Gültig bis: unbegrenzt";
				public string T_TemplateLicenseExpired = "@Lizenz ist abgelaufen";
				public string T_TemplateLicenseUsernameNotFound = "@Benutzername nicht gefunden";
				public string T_TemplateLicenseInvalidSignature = "@Signatur ist ungültig";
				/// <summary>
				/// The counterpart of the unlimited text above, with {0} receiving the expiry date.
				/// T1_TemplateLicenseCreated takes the creation date the same way.
				/// </summary>
				public string T1_TemplateLicenseExpiryUntil = "@Gültig bis: {0}";
				public string T1_TemplateLicenseCreated = "@Erzeugt: {0}";
				/// <summary>
				/// OK is followed by two detail lines and ABGELEHNT (rejected) by three, one line
				/// per format item.
				/// </summary>
				public string T2_TemplateLicenseOk = "@OK\r\n{0}\r\n{1}";
				/// <summary>
				/// ABGELEHNT means rejected. The detail values go into {0}, {1} and {2} in that
				/// order, each on its own line.
				/// </summary>
				public string T3_TemplateLicenseSkipped = "@ABGELEHNT\r\n{0}\r\n{1}\r\n{2}";

				/// <summary>
				/// {0} is the recognized text, {1} the guess and {2} the confidence, which goes on
				/// its own line below its label.
				/// </summary>
				public string T3_OcrConfMarkerTag = "@Text: {0}\r\nGuess: {1}\r\nKonfidenz:\r\n{2}";
				/// <summary>
				/// {?} is literal text shown to the user, the same marker T_OcrConfidence names. It
				/// is not a valid format item, so string.Format on this text would throw
				/// FormatException.
				/// </summary>
				public string T_OcrConfLevelError = "@Texte mit dieser Markierung konnten bei der OCR Analyse nicht korrekt erkannt werden.\r\nAlle zweifelhaften Inhalte wurden durch {?} Platzhalter ersetzt.\r\nBitte prüfen Sie die OCR Einstellungen und ändern Sie dort den Modus und/oder das Konfidenzlevel.";
				/// <summary>
				/// The counterpart of T_OcrConfLevelError for marked texts that the OCR judged
				/// probably correct. It names no placeholder marker and has no format items.
				/// </summary>
				public string T_OcrConfLevelOk = "@Texte mit dieser Markierung wurden laut OCR Analyse wahrscheinlich korrekt erkannt.";

				/// <summary>
				/// OCR setup labels for the recognition mode, the language model and the layout
				/// analysis mode.
				/// </summary>
				public string T_OcrMode = "@Texterkennung via OCR (Tesseract)";
				public string T_OcrTessdata = "@Sprachmodell (Tesseract)";
				public string T_OcrTessmode = "@Tesseract Modus (Layout Analyse)";
				/// <summary>
				/// The escaped quotes show "Nur-Text-Modus" in quotation marks in the displayed
				/// text.
				/// </summary>
				public string T_OcrPlainTextMode = "@Seite neu laden im \"Nur-Text-Modus\"";
				/// <summary>
				/// Names the font used when the PDF page is rendered again.
				/// </summary>
				public string T_OcrPlainTextFont = "@Schriftart, mit der die PDF-Seite neu gerendert wird";
				/// <summary>
				/// Characters below the chosen percentage threshold are described as replaced by
				/// {?}. This marker must stay the same as in T_OcrConfLevelError, which names it
				/// too.
				/// </summary>
				public string T_OcrConfidence = "@Prozentuale Konfidenz (Schwellwert)\r\nDer Konfidenzwert gibt an, mit wieviel Prozent Wahrscheinlichkeit die OCR Engine ein Zeichen korrekt erkannt hat.\r\nAlle Zeichen, die den gewählten Schwellwert unterschreiten, werden durch einen Platzhalter {?} ersetzt.";

				/// <summary>
				/// Warns that this name differs from the store's name for the same GlobalID, with
				/// !Achtung! right after the @ prefix. C_Questions holds the related export
				/// confirmations T3_AppExportAppNameMismatchStore and
				/// T2_AppExportAppNameNotFoundInStore.
				/// </summary>
				public string T_AppExportAppNameWarning = "@!Achtung! Dieser Name stimmt nicht mit dem Bezeichner der App im AppStore überein! (Gleiche GlobalID)";

				/// <summary>
				/// A marker for one optional parameter, followed by the show and hide toggles for
				/// the optional parameter list.
				/// </summary>
				public string T_OptionalParameters = "@Dieser Parameter ist optional";
				public string T_OptionalParametersShow = "@Optionale Parameter einblenden";
				public string T_OptionalParametersHide = "@Optionale Parameter ausblenden";
				
				/// <summary>
				/// Search bar tooltips for the mode selector, the case-sensitivity switch and the
				/// history list.
				/// </summary>
				public string T_SearchComboMode = "@Suchmodus";
				public string T_SearchCaseSensitive = "@Groß-/Kleinschreibung beachten";
				public string T_SearchHistory = "@Zuletzt verwendet";

				/// <summary>
				/// Search forward and backward. The filter entry finds and lists all hits at once,
				/// and the last entry closes the search.
				/// </summary>
				public string T_SearchDown = "@Suche: vorwärts";
				public string T_SearchUp = "@Suche: rückwärts";
				public string T_SearchFilter = "@Alle Treffer ermitteln und anzeigen";
				public string T_SearchClose = "@Suche schließen";

				/// <summary>
				/// {0} is the component's name, shown in single quotes.
				/// </summary>
				public string T1_DownloadCenterAppNoLicense = "@Für den Baustein '{0}' liegt keine Lizenz vor.";

				public string T_LicenseInfo = "@Lizenzinformationen anzeigen";

				public string T_MaintenanceModeOff = "@Wartungsmodus beenden";
				
				/// <summary>
				/// The Current texts state the active mode, while the Change texts are shorter
				/// labels naming a mode. User and developer each have one of both.
				/// </summary>
				public string T_CurrentApplicationModeUser = "@Aktueller Modus: Benutzer";
				public string T_ChangeApplicationModeUser = "@Modus: Benutzer";
				public string T_CurrentApplicationModeDeveloper = "@Aktueller Modus: Entwickler";
				public string T_ChangeApplicationModeDeveloper = "@Modus: Entwickler";

				/// <summary>
				/// Marks a row either as being edited or as newly added.
				/// </summary>
				public string T_TableRowEdit = "@Zeile wird editiert";
				public string T_TableRowNew = "@Neue Zeile";

				/// <summary>
				/// Lock and unlock texts for a resource. Once locked, changes cannot be saved
				/// without the password.
				/// </summary>
				public string T_ResourceTableEditorLockTable = "@Ressource sperren: Es können keine Änderungen gespeichert werden ohne Angabe des Passworts.";
				public string T_ResourceTableEditorUnLockTable = "@Ressource entsperren: Eingabe des Passworts ist notwendig.";

				/// <summary>
				/// One button copies the command line to the clipboard, the other copies the
				/// parameter information.
				/// </summary>
				public string T_ExportBatchFileCopyCommand = "@Kommandozeile in Zwischenablage kopieren.";
				public string T_ExportBatchFileCopyGrid = "@Parameter-Informationen in Zwischenablage kopieren.";

				public string T_TableFreeTextSearchDialogTitleAllCols = "@Suche erfolgte über alle Tabellenspalten.";
				/// <summary>
				/// {0} is the number of selected columns and {1} their list, placed after a blank
				/// line. T_TableFreeTextSearchDialogTitleAllCols is the variant for a search over
				/// all columns and takes no values.
				/// </summary>
				public string T2_TableFreeTextSearchDialogTitleSelCols = "@Suche erfolgte über {0} Tabellenspalte(n):\r\n\r\n{1}";

				/// <summary>
				/// Tests every script of every component in the project tree for compiler errors.
				/// </summary>
				public string T_ProjectTestAppScripts = "@Testet alle Skripte für alle Bausteine im Projektbaum auf Compiler-Fehlermeldungen (Exceptions).";

				public string T_ProjectExtractReleaseCandidateOutputPath = "@Zielverzeichnis für extrahierte Baustein-Apps wählen.";

				/// <summary>
				/// Two ways to fill a parameter: reference a value or type one in.
				/// </summary>
				public string T_ReferenceValue = "@Wert referenzieren";
				public string T_SetValue = "@Wert eingeben";

				/// <summary>
				/// Only this entry takes no value. The T1 column statistics below each fill {0}
				/// with one computed figure, such as a count, a string length, a minimum, an
				/// average or a sum.
				/// </summary>
				public string T_ResultStatus_RecordCount = "@Anzahl Datensätze der Tabelle";
				public string T1_ResultStatus_NullValueCount = "@Anzahl <NULL> Werte der Spalte: {0}";
				public string T1_ResultStatus_TrueCount = "@Anzahl True der Spalte: {0}";
				public string T1_ResultStatus_FalseCount = "@Anzahl False der Spalte: {0}";
				public string T1_ResultStatus_MinStrLen = "@Kürzeste Zeichenfolge der Spalte: {0}";
				public string T1_ResultStatus_MaxStrLen = "@Längste Zeichenfolge der Spalte: {0}";
				public string T1_ResultStatus_MinValue = "@Minimalwert der Spalte: {0}";
				public string T1_ResultStatus_MaxValue = "@Maximalwert der Spalte: {0}";
				public string T1_ResultStatus_AverageValue = "@Durchschnittswert der Spalte: {0}";
				public string T1_ResultStatus_SumValue = "@Summe der Spalte: {0}";

				/// <summary>
				/// Tooltips for switching the column view and choosing a table.
				/// </summary>
				public string T_ChangeColumnView = "@Spalten-Ansicht wechseln";
				public string T_SelectTable = "@Tabelle auswählen";

				/// <summary>
				/// Category names of one or two words each, ending with T_All for the whole list.
				/// </summary>
				public string T_ResourcePools = "@Ressourcenpools";
				public string T_AppStore = "@Bausteinvorlagen";
				public string T_TableLayoutStore = "@Tabellenlayouts";
				public string T_Import = "@Import";
				public string T_Export = "@Export";
				public string T_Analyses = "@Analysen";
				public string T_Favorites = "@Favoriten";
				public string T_FlowControl = "@Schalter";
				public string T_Charts = "@Diagramme";
				public string T_All = "@Alle";

				/// <summary>
				/// Labels for counts of hidden and of new columns. Neither takes a value.
				/// </summary>
				public string T_NumHiddenColumns = "@Anzahl ausgeblendeter Spalten";
				public string T_NumNewColumns = "@Anzahl neuer Spalten";

				/// <summary>
				/// Toolbar tooltips start here. Project commands come first, then run, edit and
				/// component commands, then the PDF import editor.
				/// </summary>
				public string T_New = "@Öffnet ein neues Projekt.";
				public string T_Open = "@Öffnet ein gespeichertes Projekt.";
				public string T_Save = "@Speichert das Projekt.";
				public string T_SaveAs = "@Speichert das Projekt.";
				/// <summary>
				/// States that the other program version number must be lower than the current one.
				/// </summary>
				public string T_ExportForVersion = "@Speichert das Projekt unter Verwendung einer anderen Programm-Versionsnummer (diese muss niedriger sein als die Aktuelle).";
				/// <summary>
				/// Two lines: a batch start file is written, and that file loads and runs the
				/// project in command-line mode.
				/// </summary>
				public string T_ExportBatchFile = "@Erzeugt eine Start-Datei (Stapelverarbeitung *.bat) für das aktuell geladene Projekt.\r\nMit dieser Start-Datei kann das Projekt im Kommandozeilen-Modus geladen und ausgeführt werden.";
				/// <summary>
				/// The zip holds an archive report plus every table of the project as a csv file.
				/// </summary>
				public string T_CreateArchive = "@Erstellt ein Archiv (.zip), das einen Archivbericht und alle Tabellen des Projekts als csv Datei enthält.";
				public string T_Settings = "@Die Wartung ermöglicht ihnen z.B. neue Bausteine herunterzuladen, Lizenzen zu installieren oder Proxyeinstellungen zu testen.";
				/// <summary>
				/// T_Run runs only the selected component, while T_RunBranch runs that component
				/// and every following one.
				/// </summary>
				public string T_Run = "@Führt den ausgewählten Baustein aus.";
				public string T_RunBranch = "@Führt den ausgewählten Baustein und alle Folgebausteine aus.";
				public string T_RunDebugger = "@Startet das Program OADebugger, mit dem das Skript des ausgewählten Bausteins bearbeitet und getestet werden kann.";
				public string T_Refresh = "@Aktualisieren.";
				public string T_AssignParameters = "@Öffnet den Editor-Dialog für die Parameter des aktuell gewählten Bausteins oder Knoten.";
				/// <summary>
				/// Copy may optionally include all following components. Paste inserts the copied
				/// components below the selected one.
				/// </summary>
				public string T_Copy = "@Kopiert den ausgewählten Baustein (optional auch alle Folgebausteine) in die Zwischenablage.";
				public string T_Paste = "@Fügt die in die Zwischenablage kopierten Bausteine unter den ausgewählten Baustein ein.";
				public string T_ParameterDefine = "@Öffnet den Parameter Editor für den ausgewählten Baustein.";
				public string T_AssemblyReferences = "@Öffnet den Namespace Editor für den ausgewählten Baustein.";
				public string T_ExportApp = "@Exportiert den ausgewählten Baustein als Vorlage.";
				/// <summary>
				/// Two cases joined by "oder": candidates whose version is higher than the one in
				/// the download center, or candidates the download center does not yet know.
				/// </summary>
				public string T_ExtractAppsTree = "@Extrahiert alle im Projektbaum als Release-Kandidaten markierten Bausteine, deren Version höher ist als die Version im Download-Center,\r\noder solche Kandidaten, welche im Download-Center noch unbekannt sind.";
				public string T_ImportApp = "@Importiert eine Baustein-Vorlage.";
				public string T_Colors = "@Erlaubt das Ändern und Erstellen von Farbpaletten, die an verschidenen Stellen im Program verwendet werden.";
				/// <summary>
				/// Exports the selected component's tables straight to Excel.
				/// </summary>
				public string T_ExcelExport = "@Exportiert die Tabellen des ausgewählten Bausteins direkt nach Excel.";
				/// <summary>
				/// Copies a table or text area from one PDF page to the clipboard. The
				/// T_PdfImportEditor entries that follow label that editor's controls.
				/// </summary>
				public string T_PdfImport = "@Kopiert eine Tabelle (oder einen Textbereich) von einer Seite aus einem PDF-Dokument in die Zwischenablage zur weiteren Verwendung.";
				public string T_PdfImportEditorInfo = "@Zeigt Informationen zur aktuell geladenen PDF-Datei an.";
				/// <summary>
				/// Clears the marked area and every column and row separator. The key in brackets
				/// is part of the shown text.
				/// </summary>
				public string T_PdfImportEditorClearAll = "@Löscht den markierten Bereich, sowie alle vorhandenen Spalten- und Zeilen-Trenner (Taste [Ctrl+Del]).";
				/// <summary>
				/// Keeps the area, column and row markers when a new page loads.
				/// </summary>
				public string T_PdfImportEditorHoldMarkers = "@Alle Markierungen (Bereich, Spalten, Zeilen) beim Laden einer neuen Seite zur weiteren Verwendung behalten.";
				/// <summary>
				/// The second line gives the placement rule for a new separator: the width of the
				/// previous column if there is one, otherwise the middle of the free space.
				/// T_PdfImportEditorAddRow states the same rule for rows.
				/// </summary>
				public string T_PdfImportEditorAddCol = "@Fügt dem markierten Bereich einen neuen Spalten-Trenner hinzu (Taste [V]).\r\nDie Position wird berechnet: Entweder Breite von der vorigen Spalte, oder Mitte des verfügbaren Platzes.";
				/// <summary>
				/// The row counterpart of T_PdfImportEditorAddCol, with key [H] and the previous
				/// row's height in place of the column width.
				/// </summary>
				public string T_PdfImportEditorAddRow = "@Fügt dem markierten Bereich einen neuen Zeilen-Trenner hinzu (Taste [H]).\r\nDie Position wird berechnet: Entweder Höhe von der vorigen Zeile, oder Mitte des verfügbaren Platzes.";
				/// <summary>
				/// Refreshes only the value preview.
				/// </summary>
				public string T_PdfImportEditorRefresh = "@Aktualisiert die Vorschau der Werte.";
				/// <summary>
				/// Saving and loading a template both cover the marked area and all row and column
				/// separators.
				/// </summary>
				public string T_PdfImportEditorSaveTemplate = "@Speichert den aktuell markierten Bereich, sowie alle Zeilen- und Spalten-Trenner in einer Template-Datei.";
				public string T_PdfImportEditorLoadTemplate = "@Lädt eine Template-Datei und setzt den darin gespeicherten markierten Bereich, sowie die Zeilen- und Spalten-Trenner.";
				/// <summary>
				/// Page navigation forward and back.
				/// </summary>
				public string T_PdfImportEditorNextPage = "@Nächste Seite laden.";
				public string T_PdfImportEditorPrevPage = "@Vorige Seite laden.";
				public string T_PdfImportEditorGrayScale = "@Graustufen-Ansicht verwenden";
				/// <summary>
				/// Zoom in makes the page larger, and zoom out makes it smaller.
				/// </summary>
				public string T_PdfImportEditorZoomIn = "@Zoomstufe erhöhen (größer).";
				public string T_PdfImportEditorZoomOut = "@Zoomstufe verringern (kleiner).";
				/// <summary>
				/// Table mode finds cells automatically or through separators. The text mode below
				/// yields text lines instead and ignores column separators.
				/// </summary>
				public string T_PdfImportEditorTableMode = "@Tabellenmodus:\r\nAus dem markierten Bereich soll eine Tabellen-Struktur extrahiert werden.\r\nZellen werden automatisch ermittelt, oder durch Zeilen- und Spaltentrenner definiert.";
				public string T_PdfImportEditorTextMode = "@Textmodus:\r\nAus dem markierten Bereich soll ein Textbereich (zB. Absatz) extrahiert werden.\r\nDas Resultat sind in diesem Fall Textzeilen.\r\nSpalten-Trenner werden in diesem Modus ignoriert";
				/// <summary>
				/// Like the text mode variant below, this option applies only when no row
				/// separators are set.
				/// </summary>
				public string T_PdfImportEditorMultiLine = "@Der markierte Bereich enthält eine Tabelle mit Zellen, welche Zeilenumbrüche beinhalten.\r\nDiese Option ist nur relevant, wenn KEINE Zeilentrenner verwendet werden.";
				/// <summary>
				/// The text mode counterpart of T_PdfImportEditorMultiLine. Line breaks are kept as
				/// the PDF shows them, or else the marked text is copied into one line.
				/// </summary>
				public string T_PdfImportEditorMultiLineTextmode = "@Zeilenumbrüche werden wie im PDF angezeigt übernommen.\r\nAlternativ wird der markierte Text in eine einzelne Zeile kopiert.\r\nDiese Option ist nur relevant, wenn KEINE Zeilentrenner verwendet werden.";
				/// <summary>
				/// Copies the preview values to the clipboard as text and then closes the form.
				/// </summary>
				public string T_PdfImportEditorImport = "@Kopiert die Werte aus der Vorschau in die Zwischenablage (als Text) und schließt das Formular.";
				public string T_PdfImportEditorSelect = "@PDF-Datei auswählen.";
				/// <summary>
				/// The parentheses name what the last-modified field shows: the user name and the
				/// time.
				/// </summary>
				public string T_ResTableEditor_LastModified = "@Zuletzt modifiziert (Username, Zeitpunkt)";

				/// <summary>
				/// Removes this parameter's assignment.
				/// </summary>
				public string T_RemoveAssignment = "@Entfernt die Zuordnung dieses Parameters.";
				/// <summary>
				/// Tooltips for the edit buttons of the different parameter editors: chart, table
				/// layout, layout, column selection, file or folder, reference and script.
				/// </summary>
				public string T_EditChartDataObject = "@Diagramm bearbeiten";
				public string T_EditTableLayoutDataObject = "@Tabellen-Layout bearbeiten";
				public string T_EditLayout = "@Layout bearbeiten";
				public string T_EditColumnMappingDataObject = "@Spalten auswählen";
				public string T_OpenFile = "@Datei oder Verzeichnis auswählen";
				public string T_EditReference = "@Referenz bearbeiten";
				public string T_EditTransformationScriptDataObject = "@Skript bearbeiten";

				/// <summary>
				/// Shown when an update is requested while no table column is chosen.
				/// </summary>
				public string T_UpdateColumnStatsNotPossible = "@Aktualisierung nicht möglich: Keine Tabellen-Spalte gewählt.";

				/// <summary>
				/// Tooltips for the three reset buttons. C_Questions holds confirmation texts under
				/// the same three names, so only the path prefix, ToolTips or Messages.Questions,
				/// tells them apart.
				/// </summary>
				public string T_ResetColumns = "@Die Layout-Informationen (Name, Farbe, Format, Sichtbarkeit) aller Spalten zurücksetzen.";
				public string T_ResetOrder = "@Die Spalten-Reihenfolge auf die ursprüngliche Sortierung zurücksetzen.";
				public string T_ResetWidth = "@Die Spalten-Breite auf die ursprünglichen Werte zurücksetzen.";

				/// <summary>
				/// C_Questions also has a T_ResetProxyCredentials, a question that adds that the
				/// stored proxy login data will be deleted.
				/// </summary>
				public string T_ResetProxyCredentials = "@Proxy-Benutzername und -Passwort zurücksetzen.";

				// MCP, Schlagworte, Signatur, Bestandsliste, Hervorhebung, Schnappschuss
				public string T_HighlightRunningNode = "@Dieser Knoten wird gerade ausgeführt";
				/// <summary>
				/// Tooltips for a node or a branch that is currently running.
				/// </summary>
				public string T_HighlightRunningBranch = "@Dieser Zweig wird gerade ausgeführt";
				/// <summary>
				/// Shown when a snapshot is requested for an empty project.
				/// </summary>
				public string T_SnapshotCaptureEmptyProject = "@Für ein leeres Projekt kann kein Schnappschuss erstellt werden.";
				/// <summary>
				/// Copies the customer list to the clipboard. The next text is shown when no
				/// manufacturer key is loaded.
				/// </summary>
				public string T_CustomerLegacyListCopy = "@Liste in die Zwischenablage kopieren";
				public string T_CustomerLegacyListNoMasterKey = "@Kein Herstellerschlüssel geladen";
				/// <summary>
				/// {0} to {3} are the manufacturer key, GUID, company and creation time, in that
				/// order, each after its label on its own line.
				/// </summary>
				public string T4_CustomerLegacyListMasterKeyLoaded = "@Herstellerschlüssel: {0}\r\nGUID: {1}\r\nFirma: {2}\r\nErstellt: {3}";
				/// <summary>
				/// The instance ID identifies this instance to the AI (KI) client. The next entry
				/// copies it to the clipboard.
				/// </summary>
				public string T_McpInstanceId = "@Kennung dieser openAnalyzerX-Instanz für den KI-Client";
				public string T_McpInstanceIdCopy = "@Instanz-Kennung in die Zwischenablage kopieren";
				/// <summary>
				/// The PIN the AI client must give for pairing. The prompt field text states it has
				/// five digits and comes from the status bar.
				/// </summary>
				public string T_McpPin = "@PIN, die der KI-Client zur Kopplung angeben muss";
				public string T_McpPinLocked = "@Die PIN ist gesperrt.";
				public string T_McpPinPromptField = "@5-stellige PIN aus der Statusleiste des openAnalyzerX";
				/// <summary>
				/// Shown when there is no MCP activity.
				/// </summary>
				public string T_McpActivityNone = "@Keine MCP-Aktivität";
				public string T_McpActivityTraffic = "@MCP-Aktivität: {0} Aufrufe/s, {1}/s";
				/// <summary>
				/// Shown when a function is not enabled for the MCP server. The next text points to
				/// the MCP log for details.
				/// </summary>
				public string T_McpFeatureNotEnabled = "@Diese Funktion ist für den MCP-Server nicht freigeschaltet.";
				public string T_McpOpenLogHint = "@Details im MCP-Protokoll.";
				/// <summary>
				/// Status texts: server faulted, waiting for the service, and direct connection
				/// only without the service.
				/// </summary>
				public string T_McpStatusFaulted = "@Der MCP-Server ist gestört.";
				public string T_McpStatusRegistered = "@Beim Dienst '{0}' registriert als {1}";
				public string T_McpStatusServiceWaiting = "@Warte auf den MCP-Dienst";
				public string T_McpStatusDirectOnly = "@Nur direkte Verbindung (ohne Dienst)";
				public string T_McpStatusSessions = "@Sitzungen: {0} von {1}";
				public string T_McpStatusSessionsViaService = "@davon über den Dienst: {0}";
				/// <summary>
				/// Shown when there are no sessions.
				/// </summary>
				public string T_McpStatusNoSessions = "@Keine Sitzungen";
				public string T_McpSelectBadge = "@Auswahlanfrage von {0} ({1})";
				/// <summary>
				/// Three hosting states of the model: local, cloud and unknown.
				/// </summary>
				public string T_McpModelHostingLocal = "@Modell läuft lokal";
				public string T_McpModelHostingCloud = "@Modell läuft in der Cloud";
				public string T_McpModelHostingUnknown = "@Modell-Hosting unbekannt";
				/// <summary>
				/// The release switch for the project structure, followed by its on and off states.
				/// </summary>
				public string T_McpReleaseProjectStructure = "@Projektstruktur für den KI-Client freigeben";
				public string T_McpReleaseIsOn = "@Freigabe: ein";
				public string T_McpReleaseIsOff = "@Freigabe: aus";
				/// <summary>
				/// The levels below can be chosen only after the project structure is released.
				/// Each names one kind of data, or node execution, that can be released to the
				/// client.
				/// </summary>
				public string T_McpReleaseLevelsNeedRelease = "@Erst nach Freigabe der Projektstruktur wählbar.";
				public string T_McpReleaseLevelParameterValues = "@Parameterwerte der Bausteine";
				public string T_McpReleaseLevelColumnNames = "@Spaltennamen der Ergebnisse";
				public string T_McpReleaseLevelNodeNames = "@Namen der Knoten";
				public string T_McpReleaseLevelAppTexts = "@Texte der Bausteine (Namen, Beschreibungen)";
				public string T_McpReleaseLevelNodeComments = "@Kommentare der Knoten";
				public string T_McpReleaseLevelResourcePool = "@Inhalte des Ressourcen-Pools";
				public string T_McpReleaseLevelStatisticValues = "@Statistikwerte der Ergebnisse";
				public string T_McpReleaseLevelExecution = "@Ausführen von Knoten";
				/// <summary>
				/// Highlight labels, each starting with "KI-Client:" and naming the action shown on
				/// the node. Move and copy each have a source text and a target text.
				/// </summary>
				public string T_McpHighlightRunThrough = "@KI-Client: Durchlauf-Modus";
				public string T_McpHighlightRenameNode = "@KI-Client: Knoten umbenennen";
				public string T_McpHighlightMoveNodeFrom = "@KI-Client: Knoten wird verschoben (Quelle)";
				public string T_McpHighlightMoveNodeTo = "@KI-Client: Ziel der Verschiebung";
				public string T_McpHighlightCopyNodeFrom = "@KI-Client: Knoten wird kopiert (Quelle)";
				public string T_McpHighlightCopyNodeTo = "@KI-Client: Ziel der Kopie";
				/// <summary>
				/// Inserting and executing each have a single-node and a branch variant.
				/// </summary>
				public string T_McpHighlightInsert = "@KI-Client: Baustein einfügen";
				public string T_McpHighlightInsertBranch = "@KI-Client: Zweig einfügen";
				public string T_McpHighlightExecute = "@KI-Client: Knoten ausführen";
				public string T_McpHighlightExecuteBranch = "@KI-Client: Zweig ausführen";
				public string T_McpHighlightSetParameters = "@KI-Client: Parameter setzen";
				public string T_McpHighlightSetFilter = "@KI-Client: Filter setzen";
				public string T_McpHighlightSetImportMapping = "@KI-Client: Import-Zuordnung ändern";
				public string T_McpHighlightSetColumnMapping = "@KI-Client: {0} ändern";
				public string T_McpHighlightReadStatistics = "@KI-Client: Statistik lesen";
				public string T_McpHighlightReadAppSource = "@KI-Client: Quellcode lesen";
				public string T_McpHighlightMarkCustomApp = "@KI-Client: als geprüft markieren";
			}
			/***************************************************************************************************************/
			public class C_Descriptions
			{
				/// <summary>
				/// The only description text. It says every parameter marked as a project parameter
				/// is shown here and can be assigned.
				/// </summary>
				public string T_ProjectParameters = "@Hier werden alle Parameter, die Sie als Projektparameter markiert haben angezeigt und können zugeordnet werden.";
			}
			/***************************************************************************************************************/
			public class C_AllDataTypeNames
			{
			}
			/***************************************************************************************************************/
			public class C_ResultTypeNames
			{
			}
			/***************************************************************************************************************/
			public class C_PropertyTypeNames
			{
			}
		}
	}
}
