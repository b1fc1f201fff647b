using System;
using System.Net;
using System.Net.Http;

namespace priroLix
{
    /// <summary>
    /// Runtime, version-agnostic access to the currently detected web proxy.
    /// Publish a snapshot once after proxy detection (<see cref="Publish"/>);
    /// any HTTP mechanism can then read it via <see cref="Current"/> and apply
    /// it in a single consistent way.
    /// </summary>
    public static class OaxProxy
    {
        /// <summary>
        /// Starts as the empty snapshot so Current is never null, even before any detection has
        /// run.
        /// </summary>
        private static OaxProxyInfo _current = OaxProxyInfo.Empty;

        /// <summary>The proxy snapshot from the most recent detection (never null).</summary>
        public static OaxProxyInfo Current { get { return _current; } }

        /// <summary>Publishes a detection result as the current snapshot.</summary>
        internal static void Publish(OaxProxyInfo snapshot)
        {
            // A null snapshot is stored as Empty, which keeps the never-null rule of Current.
            _current = snapshot ?? OaxProxyInfo.Empty;
        }
    }

    /// <summary>
    /// A concrete proxy target plus the credentials that go with it.
    /// Represents the information needed to configure/authenticate for proxy based communication.
    /// </summary>
    public sealed class OaxProxyInfo : IOaxProxyInfo
    {
        /// <summary>Empty proxy (direct connection).</summary>
        public static OaxProxyInfo Empty { get; } = new OaxProxyInfo();

        /// <summary>
        /// Only used for Empty: IsConfigured stays false, Address stays null and Port stays 0,
        /// which is what a direct connection reports.
        /// </summary>
        private OaxProxyInfo()
        {
            IsConfigured = false;
            Host = string.Empty;
            Scheme = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
        }

        /// <summary>Creates a detected proxy.</summary>
        public OaxProxyInfo(Uri address, bool isManual, bool bypassOnLocal, string userName, string password)
        {
            // A detected proxy always has an address; ToWebProxy and ApplyTo build on it.
            if (address == null) throw new ArgumentNullException("address");
            Address = address;

            IsConfigured = true;
            IsManual = isManual;
            Host = address.Host;
            Port = address.Port;
            Scheme = address.Scheme;
            BypassOnLocal = bypassOnLocal;

            // A null user name or password becomes empty, so a proxy without a user name counts as
            // not needing explicit credentials.
            UserName = userName ?? string.Empty;
            Password = password ?? string.Empty;
            // Explicit credentials are assumed only when a user name is given; a password without
            // a user name is ignored.
            RequiresAuth = UserName.Length > 0;
            // IsConfigured is always true in this constructor, so this amounts to using default
            // credentials whenever there is no user name.
            UseDefaultCredentials = IsConfigured && !RequiresAuth;
        }

        /// <summary>Whether a proxy is in effect (false = direct connection).</summary>
        public bool IsConfigured { get; private set; }

        /// <summary>Whether the proxy was configured manually (true) or system-detected (false).</summary>
        public bool IsManual { get; private set; }

        /// <summary>Proxy host.</summary>
        public string Host { get; private set; }

        /// <summary>Proxy port.</summary>
        public int Port { get; private set; }

        /// <summary>Full proxy URI (scheme://host:port).</summary>
        public Uri Address { get; private set; }

        /// <summary>Proxy URI scheme (e.g. "http", "https").</summary>
        public string Scheme { get; private set; }

        /// <summary>Whether local targets bypass the proxy.</summary>
        public bool BypassOnLocal { get; private set; }

        /// <summary>Whether explicit credentials are required.</summary>
        public bool RequiresAuth { get; private set; }

        /// <summary>Whether Windows default credentials apply (negotiate/integrated auth proxies).</summary>
        public bool UseDefaultCredentials { get; private set; }

        /// <summary>Proxy username.</summary>
        public string UserName { get; private set; }

        /// <summary>Proxy password.</summary>
        public string Password { get; private set; }

        /// <summary>Builds an <see cref="IWebProxy"/> from this snapshot.</summary>
        public IWebProxy ToWebProxy()
        {
            WebProxy proxy = new WebProxy(Address);
            proxy.BypassProxyOnLocal = BypassOnLocal;

            // Explicit credentials take priority; RequiresAuth and UseDefaultCredentials are never
            // both true.
            if (RequiresAuth)
            {
                proxy.Credentials = new NetworkCredential(UserName, Password);
            }
            else if (UseDefaultCredentials)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            return proxy;
        }

        /// <summary>Applies this snapshot to an HTTP client handler (.NET Core/.NET 5+).</summary>
        public void ApplyTo(HttpClientHandler handler)
        {
            if (handler == null) throw new ArgumentNullException("handler");
            // The handler is left untouched for a direct connection, so settings the caller made
            // there stay in force.
            if (!IsConfigured) return; // direct connection - leave handler untouched

            handler.Proxy = ToWebProxy();
            handler.UseProxy = true;
            // Both the proxy credentials and the handler's DefaultProxyCredentials are set, so
            // sign-in also applies when the handler consults only the latter.
            if (!RequiresAuth && UseDefaultCredentials)
            {
                handler.DefaultProxyCredentials = CredentialCache.DefaultCredentials;
            }
        }

        /// <summary>Applies this snapshot to a WebClient (.NET Framework callers).</summary>
        public void ApplyTo(WebClient client)
        {
            if (client == null) throw new ArgumentNullException("client");
            if (!IsConfigured) return; // direct connection - leave client untouched

            client.Proxy = ToWebProxy();
        }
    }
}
