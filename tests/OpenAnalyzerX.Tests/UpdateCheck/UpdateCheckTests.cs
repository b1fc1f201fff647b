/*
 * Runs Application.CheckProgramVersion against a local UpdateFileServer that serves files from a
 * folder under the test builder's root. The constructor picks a free port, lays out the served
 * folder, points GetUpdateBasePathURL at the server and runs start-up, which is expected to end in
 * NoLicenseException. Each test writes element_list.txt, and optionally versions.txt, through
 * Publish before checking. Dispose stops the server and then disposes the builder.
 */
using System.Net;
using System.Net.Sockets;
using ApplicationLogic;
using ApplicationLogic.Exceptions;
using CBClient;
using NordaRa.Handlers;
using OpenAnalyzerX.Tests.ApplicationLogic;
using UpdateServer;
using Xunit;

namespace OpenAnalyzerX.Tests.UpdateCheck;

/// <summary>
/// The program's update check (Application.CheckProgramVersion through CBClient) against the
/// update server replacement in stubs/UpdateServer, pointed at by the setting GetUpdateBasePathURL.
/// </summary>
public sealed class UpdateCheckTests : IDisposable
{
    private readonly TestProjectBuilder _builder = new();
    private readonly int _port = FreePort();
    private readonly string _group;
    private readonly UpdateFileServer _server;

    public UpdateCheckTests()
    {
        // The server serves this folder; the URL path maps onto the lower-case folders below it.
        string served = Path.Combine(_builder.Root, "served");
        // BaseHandler lower-cases every URL, so the served folder is laid out in lower case.
        _group = Directory.CreateDirectory(Path.Combine(served, "public", "photon", "contentbroker", "dorvitec", "licensegroups", "dorvitec_openanalyzerx")).FullName;
        _server = new UpdateFileServer(served, _port);
        StartProgramWithUpdateServer($"http://127.0.0.1:{_port}/Public/Photon");
    }

    private Application App => _builder.Application;

    /// <summary>
    /// Binds to port 0 to get a free port from the OS, then releases it for the server to take.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>The start-up reads the setting; it still ends at the missing licence.</summary>
    private void StartProgramWithUpdateServer(string url)
    {
        App.SystemSettings.GetUpdateBasePathURL = url;
        Assert.Throws<NoLicenseException>(() => App.InitApplication(Application.ApplicationStartupPath, Application.SystemConfigPath, App.SystemSettings, App.UserSettings, Application.LanguageHandler));
    }

    private void Publish(string elementList, string versions)
    {
        // element_list.txt names the published elements; the check reports a version only if "app"
        // is listed.
        File.WriteAllText(Path.Combine(_group, "element_list.txt"), elementList);
        // Passing null skips versions.txt, which makes the server answer 404 for it.
        if (versions != null)
        {
            string dir = Directory.CreateDirectory(Path.Combine(_group, "elements", "app", "versions")).FullName;
            File.WriteAllText(Path.Combine(dir, "versions.txt"), versions);
        }
    }

    [Theory]
    [InlineData("1.4.2", "1.5.0")]
    [InlineData("1.5.0", null)]
    public void CheckProgramVersion_ReportsOnlyANewerVersion(string current, string reported)
    {
        // versions.txt starts with a byte-order mark, and its first line holds the newest version,
        // 1.5.0.
        Publish("setup\r\napp\r\n", "\uFEFF1.5.0|01.02.2025 10:00:00|setup\r\n1.4.2|01.12.2024 09:00:00|setup\r\n");

        string message = App.CheckProgramVersion(current);

        // 1.4.2 is older than 1.5.0, so the message names 1.5.0; at 1.5.0 itself the check returns
        // null.
        Assert.Equal(reported == null ? null : string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_NewApplicationVersionAvailable, reported), message);
    }

    [Fact]
    public void CheckProgramVersion_ElementNotOnServer_ReportsNothing()
    {
        Publish("setup\r\n", null);

        Assert.Null(App.CheckProgramVersion("1.0.0"));
    }

    [Fact]
    public void CheckProgramVersion_VersionsMissing_Throws()
    {
        // listed element without versions.txt: the server answers 404
        Publish("app\r\n", null);

        // The 404 comes back as an OAException with the update-check-failed text, wrapping the
        // HttpRequestException.
        var error = Assert.Throws<OAException>(() => App.CheckProgramVersion("1.0.0"));

        Assert.Equal(Application.LanguageHandler.AllText.Messages.Errors.T_ApplicationUpdateCheckFailed, error.Message);
        Assert.IsType<HttpRequestException>(error.InnerException);
    }

    [Theory]
    [InlineData("1.10.0", "1.9.9", 1)]
    [InlineData("2", "1.9.9", 1)]
    [InlineData("1.2", "1.2.0", 0)]
    [InlineData("1.2.3.9", "1.2.3", 0)]
    [InlineData("1.2.3", "1.2.4", -1)]
    [InlineData("1.x.1", "1.0.0", 1)]
    [InlineData("\u200B1.3", "1.2.7", 1)]
    public void CompareVersions_ComparesMainBugHotfix(string a, string b, int expected)
    {
        Assert.Equal(expected, BaseHandler.CompareVersions(a, b));
    }

    public void Dispose()
    {
        // The server serves files from under the builder's root, so it is stopped before the
        // builder is disposed.
        _server.Dispose();
        _builder.Dispose();
    }
}
