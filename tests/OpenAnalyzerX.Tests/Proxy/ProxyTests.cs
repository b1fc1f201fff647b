/*
 * Tests ProxyProvider, which installs a proxy as HttpClient.DefaultProxy, publishes what it found
 * as a snapshot in OaxProxy.Current, and probes a target to see whether a proxy is needed or
 * demands a login. The tests cover manual addresses with and without credentials, rejected address
 * forms, targets that bypass the proxy, and a loopback listener that answers every request with
 * 407. Because both the default proxy and the snapshot are process-wide, Dispose restores the
 * saved proxy and publishes the no-proxy snapshot after every test.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using priroLix;
using Xunit;

namespace OpenAnalyzerX.Tests.Proxy;

/// <summary>The provider sets HttpClient.DefaultProxy process-wide: each test restores it. No test leaves this machine.</summary>
public class ProxyTests : IDisposable
{
    /// <summary>
    /// Uses the reserved .test domain; only the proxy lookup is checked, and no request goes to
    /// this host.
    /// </summary>
    private static readonly Uri Target = new("https://update.test/proxytest.txt");
    /// <summary>
    /// xUnit creates a new instance for each test, so the proxy in force before each test is
    /// captured here.
    /// </summary>
    private readonly IWebProxy _savedProxy = HttpClient.DefaultProxy;

    public void Dispose()
    {
        HttpClient.DefaultProxy = _savedProxy;
        new ProxyProvider().PublishNoProxySnapshot();
    }

    [Fact]
    public void ManualProxy_IsInstalledAndPublishedAsSnapshot()
    {
        var provider = new ProxyProvider { ManualProxyAddress = "http://proxy.test:3128", Username = "anna", Password = "geheim" };
        provider.InitDefaultWebProxy(Target, "");
        // GetProxy returns the proxy URI with a trailing slash added.
        Assert.Equal(new Uri("http://proxy.test:3128/"), HttpClient.DefaultProxy.GetProxy(Target));

        provider.PublishProxySnapshot(Target);
        IOaxProxyInfo info = OaxProxy.Current;
        // Username and password were given, so the snapshot requires authentication and does not
        // use default credentials.
        Assert.True(info.IsConfigured && info.IsManual && info.RequiresAuth && !info.UseDefaultCredentials);
        Assert.Equal(("proxy.test", 3128, "http"), (info.Host, info.Port, info.Scheme));
        var handler = new HttpClientHandler();
        info.ApplyTo(handler);
        Assert.True(handler.UseProxy);
        // ApplyTo copies the proxy and its credentials into the handler, so the credential for
        // Basic on the proxy address holds the configured user and password.
        var cred = handler.Proxy.Credentials.GetCredential(info.Address, "Basic");
        Assert.Equal(("anna", "geheim"), (cred.UserName, cred.Password));

        provider.PublishNoProxySnapshot();
        Assert.False(OaxProxy.Current.IsConfigured);
        Assert.Null(OaxProxy.Current.Address);

        // an address entered with a trailing slash keeps its port
        new ProxyProvider { ManualProxyAddress = "http://proxy.test:3128/" }.InitDefaultWebProxy(Target, "");
        Assert.Equal(new Uri("http://proxy.test:3128/"), HttpClient.DefaultProxy.GetProxy(Target));
    }

    /// <summary>
    /// Each address is rejected: the scheme is not http, the port is missing, or the scheme is
    /// missing.
    /// </summary>
    [Theory]
    [InlineData("ftp://proxy.test:21")]
    [InlineData("http://proxy.test")]
    [InlineData("proxy.test:3128")]
    public void ManualProxy_MalformedAddressIsRejected(string address)
    {
        var provider = new ProxyProvider { ManualProxyAddress = address };
        Assert.Throws<ArgumentException>(() => provider.InitDefaultWebProxy(Target, ""));
    }

    [Fact]
    public void BypassedTarget_IsReportedAsDirectWithoutProbe()
    {
        var provider = new ProxyProvider { ManualProxyAddress = "http://proxy.test:3128", ManualProxyBypassOnLocal = true };
        var local = new Uri("http://localhost:1/");

        // With bypass-on-local set, localhost is reported as direct and no probe is made.
        Assert.False(provider.ProxyExists(local, out string message));
        Assert.StartsWith("Proxy bypassed", message);
        provider.PublishProxySnapshot(local);
        // Publishing for a bypassed target leaves exactly the shared Empty instance as the
        // snapshot.
        Assert.Same(OaxProxyInfo.Empty, OaxProxy.Current);
    }

    [Theory]
    [InlineData("https://update.test/proxytest.txt")]
    [InlineData("http://update.test/proxytest.txt")]     // the 407 comes as a response, not as a failed tunnel
    public void ProxyDemandingLogin_IsDetectedAndCleared(string target)
    {
        // A proxy on this machine that answers every request with 407.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the OS choose a free loopback port, which is read back from LocalEndpoint.
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using TcpClient c = await listener.AcceptTcpClientAsync();
                var s = c.GetStream();
                var buf = new byte[4096];
                string req = "";
                // Reads until the blank line that ends the request headers, stopping if the client
                // closes first.
                while (!req.Contains("\r\n\r\n")) { int n = await s.ReadAsync(buf); if (n == 0) break; req += Encoding.ASCII.GetString(buf, 0, n); }
                // Sends a 407 with a Basic challenge, an empty body and Connection: close, so each
                // probe gets one answer on a fresh connection.
                await s.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"t\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            }
        });
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var provider = new ProxyProvider { ManualProxyAddress = "http://localhost:" + port };

        // The probe still reports that a proxy exists, and the message carries the
        // ProxyAuthenticationRequired token.
        Assert.True(provider.ProxyExists(new Uri(target), out string message));
        Assert.Contains("{ProxyAuthenticationRequired}", message);
        Assert.True(ProxyProvider.NeedsAuthentication);
        Assert.False(ProxyProvider.IsAuthenticated);

        // A later test of a direct connection (as the proxy dialog runs it) must not report the old login need.
        provider.ManualProxyBypassOnLocal = true;
        // Resets the provider before probing again, so the static login flags are worked out anew.
        provider.ResetInitialization();
        Assert.False(provider.ProxyExists(new Uri("http://localhost:1/"), out _));
        Assert.False(ProxyProvider.NeedsAuthentication);
    }
}
