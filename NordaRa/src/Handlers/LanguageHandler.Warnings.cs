/*
 * Holds German warning texts as public string fields that are grouped inside the nested message
 * classes of LanguageHandler. Each field's initializer is its default text. The fields are plain
 * instance fields, not constants, so any holder of a C_Warnings instance can read or reassign
 * them. Texts containing {0} are composite-format templates that expect one argument. Every value
 * starts with an @ character, which is part of the string content because the literals are not
 * verbatim.
 */
using System.Resources;

namespace NordaRa.Handlers
{
    public partial class LanguageHandler
    {
        public partial class C_AllText
        {
            public partial class C_AllMessages
            {
                /// <summary>
                /// Nesting the class inside C_AllMessages under C_AllText keeps the warnings apart
                /// from the other message groups while they share the enclosing LanguageHandler.
                /// </summary>
                public class C_Warnings
                {
                    /// <summary>
                    /// Tells the user that switching the web features back on needs a restart.
                    /// </summary>
                    public string T_MaintenanceProxyFeaturesDisabled = "@Die Proxy-Einstellungen sind aktuell nicht verfügbar, weil die Web-Features des openAnalyzerX in den Einstellungen ausgeschaltet wurden. Schalten Sie die Web-Features in den Einstellungen ein und starten Sie anschließend den openAnalyzerX neu, um Proxy-Einstellungen vorzunehmen.";
                    /// <summary>
                    /// Covers the case where the web features are blocked for the current session
                    /// only. Unlike the text above, it says that a successful proxy test re-enables
                    /// them without a restart.
                    /// </summary>
                    public string T_MaintenanceProxyFeaturesDisabledSession = "@Die Web-Features sind für die aktuelle Sitzung gesperrt, weil beim Start keine gültige Proxy-Anmeldung erfolgte. Bitte hinterlegen Sie korrekte Proxy-Zugangsdaten und testen Sie die Verbindung erneut – nach einem erfolgreichen Test werden die Web-Features ohne Neustart wieder freigegeben.";
                    public string T_StartupLicenseCertIssuesHeader = "@Beim Laden des Programms wurden Probleme mit den Lizenzierungs- oder Zertifikat-Dateien festgestellt:";
                    /// <summary>
                    /// {0} receives the directory that was searched for module licenses.
                    /// </summary>
                    public string T1_StartupAppLicenseIssues = "@Es konnten keine gültigen Baustein-Lizenzen importiert/gefunden werden. Bitte überprüfen Sie das Verzeichnis '{0}'";
                    /// <summary>
                    /// {0} receives the directory that was searched for *.vCert files.
                    /// </summary>
                    public string T1_StartupVendorCertIssues = "@Es wurde kein Vendor-Zertifikat (*.vCert) geladen/gefunden. Bitte überprüfen Sie das Verzeichnis '{0}'";
                    /// <summary>
                    /// Contains no format item. It reads as a follow-on sentence to the
                    /// vendor-certificate text before it.
                    /// </summary>
                    public string T1_StartupVendorCertIssues2 = "@Ohne Vendor-Zertifikat können keine Bausteine/Apps ausgeführt werden, sowie keine Baustein-Lizenzen validiert werden.";
                    /// <summary>
                    /// {0} receives the timeout in seconds. Since the literal is not verbatim, \r\n
                    /// becomes a real CR LF line break.
                    /// </summary>
                    public string T1_AutoRestartFailed = "@Der automatische Neustart des openAnalyzerX ist gescheitert (Timeout = {0} Sek.).\r\nBitte schließen Sie das Programm manuell.";
                    /// <summary>
                    /// {0} receives how many base-folder links are currently selected. The text
                    /// says that this folder type can only be deleted one at a time.
                    /// </summary>
                    public string T1_DeleteResourceRootFolder = "@Löschvorgang nicht erlaubt: Es sind aktuell {0} Basis-Ordner Verknüpfungen ausgewählt.\r\nOrdner dieses Typs können nur einzeln gelöscht werden.";
                    /// <summary>
                    /// The double \r\n leaves a blank line before {0}, which receives the error
                    /// detail from the proxy test.
                    /// </summary>
                    public string T1_MaintenanceDialogProxyCheckFailed = "@Beim Testen der Proxy-Verbindung ist ein Fehler aufgetreten.\r\n\r\n{0}";
                    /// <summary>
                    /// Describes the accepted proxy address shape as a scheme of http or https,
                    /// then host and port.
                    /// </summary>
                    public string T_ProxyAddressFormat = "@Ungültiges Format. Erwartet: 'http[s]://host:port' (z.B. 'https://proxy.beispiel.example:8080')";
                    /// <summary>
                    /// {0} receives the starter path that could not be found. Blank lines set it
                    /// apart from the surrounding text.
                    /// </summary>
                    public string T1_AutomaticRestartError = "@Der automatische Neustart des openAnalyzerX kann nicht durchgeführt werden.\r\nStarter nicht gefunden:\r\n\r\n{0}\r\n\r\nBitte starten Sie den openAnalyzerX manuell neu.";
                    public string T_WriteBatchFileSaveDeniedByUser = "@Die Änderungen im Projekt wurden nicht gespeichert.\r\nDie gezeigten Projektparameter sind möglicherweise bei der Ausführung nicht verfügbar.";
                    public string T_WriteBatchFileSaveChangesRequired = "@Änderungen im Projekt müssen gespeichert werden, bevor eine Start-Datei exportiert werden kann.";
                    public string T_ProjectExtractReleaseCandidatesNoneSelected = "@Es wurden keine Release-Kandidaten für die Extraktion ausgewählt.";
                    public string T_ProjectExtractReleaseCandidatesOutputPath = "@Das angegebene Zielverzeichnis ist ungültig.";
                    public string T1_ExecuteNotLicensed = "@Es liegt keine Lizenz zum Ausführen des Bausteins '{0}' vor.";
                    public string T_EditNotLicensed = "@Es liegt keine Lizenz zum Bearbeiten des Bausteins vor.";
                    public string T_DirectoryIsNotProjectDirectory = "@Das ausgewählte Verzeichnis ist nicht das Projektverzeichnis";
                    /// <summary>
                    /// Phrased as a yes/no question, so the caller can use the answer to decide
                    /// whether to split the table across several sheets.
                    /// </summary>
                    public string T1_TableTooBigForExcel = "@Die Tabelle '{0}' enthält mehr Datensätze als auf ein Excel Tabellenblatt passen. Soll diese Tabelle trotzdem exportiert werden (die Tabelle wird auf mehrere Tabellenblätter aufgeteilt)?";
                    public string T1_DuplicateColumnName = "@Spalte '{0}' existiert bereits";
                    public string T_ColumnNameEmpty = "@Spaltennamen dürfen nicht leer sein";
                    public string T_ProxyCheckFailed = "@Proxy-Check ist gescheitert.";
                    public string T_OnlineGetAppVersionsFailed = "@Es konnten keine aktuellen Baustein-Versionsnummern vom Download-Center abgerufen werden.";
                    public string T_ProjectGetAppNodesFailed = "@Es konnten keine Release-Kandidaten für Baustein-Knoten (Apps) im Projektbaum ermittelt werden.";
                    public string T_ProjectNoAppNodesFound = "@Es wurden keine Baustein-Knoten im Projektbaum gefunden.";
                    public string T_ProjectExtractAppNodesFailed = "@Die Extraktion von Release-Kandidaten (Bausteinen) kann nicht durchgeführt werden.\r\n(Keine Bausteine gewählt oder Zielverzeichnis ist ungültig).";
                    /// <summary>
                    /// {0} receives the global ID of the app that was marked as a release candidate
                    /// more than once.
                    /// </summary>
                    public string T1_ProjectGetAppNodesNotUnique = "@Die App mit der globalen ID '{0}' wurde mehrfach\r\nim Projekt als 'Release Kandidat' markiert.";
                    /// <summary>
                    /// Shown when no apps were loaded at all. It points the user to installation or
                    /// license configuration, or to support.
                    /// </summary>
                    public string T_StartupNoAppsLoaded = "@Es wurden keine Apps geladen — der App-Store ist leer. Dies deutet üblicherweise auf ein Problem mit der Konfiguration oder der Lizenzierung hin.\r\n\r\nBitte prüfen Sie die Installations- bzw. Lizenz-Konfiguration oder kontaktieren Sie den Support.";
                }
            }
        }
    }
}
