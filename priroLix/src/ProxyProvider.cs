using NLog;
using System;
using System.Runtime.Versioning;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace priroLix
{
    /// <summary>
    /// Interface that yields the browsers proxy settings
    /// </summary>
    public class ProxyProvider
    {
        /// <summary>Global timeout (seconds) for proxy connectivity probes.</summary>
        public const int ProxyProbeTimeoutSeconds = 10;

        /// <summary>
        /// One shared timeout for every probe request, built from the public constant.
        /// </summary>
        private static readonly TimeSpan ProxyProbeTimeout = TimeSpan.FromSeconds(ProxyProbeTimeoutSeconds);
        private NLog.Logger _Logger = NLog.LogManager.GetLogger("Proxy");

        #region ProxyProvider

        public ProxyProvider()
        {
        }

        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// manual proxy address eg. http://w-proxy:8080
        /// if a manual proxy address is provided always use this one instead the browsers settings
        /// </summary>
        public string ManualProxyAddress { get; set; }
        /// <summary>
        /// flag that indicates how to handle manual proxy address (bypass on local)
        /// </summary>
        public bool ManualProxyBypassOnLocal { get; set; }


        /// <summary>
        /// Proxy property
        /// </summary>
        public WebProxy Proxy { get; private set; }


        /// <summary>
        /// Whether the default proxy has been initialized
        /// </summary>
        private bool IsInitialized { get; set; }

        /// <summary>
        /// Check if proxy requires authentication
        /// </summary>
        public static bool NeedsAuthentication { get; private set; }

        /// <summary>
        /// Check if proxy is already authenticated
        /// </summary>
        public static bool IsAuthenticated { get; private set; }

        /// <summary>
        /// Check if selected proxy was detected by the hfpproxy (indicates that the selected school is using a proxy)
        /// </summary>
        public static bool IsSystemProxy { get; private set; }


        /// <summary>
        /// Check if proxy supports SSO (kerberos, negotiate)
        /// </summary>
        private bool SupportsSSO { get; set; }

        /// <summary>
        /// The name of the selected authentication-schema
        /// </summary>
        private string AuthSchema { get; set; }

        /// <summary>
        /// Array of all authentication-schemata
        /// </summary>
        private string[] AuthSchemata { get; set; }

        #endregion ProxyProvider

        /// <summary>
        /// Resets the initialization state so that the next <see cref="ProxyExists(Uri, out string, string, bool)"/>
        /// call initializes the default proxy again, and drops the detected proxy.
        /// </summary>
        public void ResetInitialization()
        {
            // Only the flag and the detected proxy are cleared; HttpClient.DefaultProxy keeps
            // whatever the last run assigned.
            IsInitialized = false;
            Proxy = null;
        }

        /// <summary>
        /// Gets the DefaultProxy and applies username and password to restore proxy authentication.
        /// </summary>
        /// <param name="testUri">An Uri that is messaged to detect a possible configured or default proxy - this parameter is mandatory</param>
        /// <param name="resultMessage">the result message from the last ProxyExists-Call</param>
        /// <param name="targetName">Optional name for tracing and monitoring [default: null]</param>
        /// <param name="detectTLS">valid ressource addressed over TLS are needed for many restricted ressources in school environment</param>
        /// <returns>true - no proxy or proxy authentication was successfull, false - proxy authentication was not successful</returns>
        /// <remarks>The result message is directly passed to logging and monitoring.Thus it requires contextualized accuracy, for both purposes.</remarks>
        [ResourceExposure(ResourceScope.Machine)]
        [ResourceConsumption(ResourceScope.Machine)]
        public bool ProxyExists(Uri testUri, out string resultMessage, string targetName = "", bool detectTLS = true)
        {
            // Per-call state is cleared first, so nothing is left over from a previous detection.
            AuthSchema = "";
            AuthSchemata = null;
            SupportsSSO = false;
            IsAuthenticated = false;
            NeedsAuthentication = false;
            resultMessage = "";
            if (!string.IsNullOrWhiteSpace(targetName))
            {
                // The name is used only as a log suffix, e.g. "ProxyExists.Address.Main" for
                // target "Main".
                targetName = "." + targetName;
            }

            //This sets the default credentials for authentication for the app
            IWebProxy previousProxy = System.Net.Http.HttpClient.DefaultProxy;
            // The default proxy is chosen only once per initialization; use ResetInitialization to
            // pick up a changed manual address or system setting.
            if (!IsInitialized)
            {
                InitDefaultWebProxy(testUri, targetName);
                previousProxy = System.Net.Http.HttpClient.DefaultProxy;
                IsInitialized = true;
            }

            try
            {
                // Read after the init step, so this is the manual or system proxy that has just
                // been chosen.
                IWebProxy ieProxy = System.Net.Http.HttpClient.DefaultProxy;
                // client might be configured to bypass the system proxy, which then locks out the DLL for detecting any proxy. For some environments we MUST test that the HTTPClient can connect, when using a proxy. Set a valid proxy as manual proxy and retry starting the app
                if (ieProxy.IsBypassed(testUri) || ieProxy.GetProxy(testUri) == default || ieProxy.GetProxy(testUri) == testUri)
                {
                    // well, there is no proxy, DefaultNetworkCredentials will do!
                    resultMessage = "Proxy bypassed: target is addressed directly - no proxy connection was tested.";
                    // Returns false because no proxy applies, not because a probe failed.
                    _Logger.Debug("ProxyExists.ProxyIsBypassed{0}: True", targetName);
                    return false;
                }

                // Pins the proxy URI resolved for testUri into a fixed WebProxy, so later requests
                // no longer re-evaluate the system setting.
                Proxy = new WebProxy(ieProxy.GetProxy(testUri));

                if (Proxy.Address != null)
                {
                    // The DNS lookup runs in the background and only feeds the log line, so slow
                    // name resolution cannot delay detection.
                    _ = Task.Run(() => //testUri is only used for Destination - may substantially exceed the default timeout - asynchronous try-catch might hang the start of the dll so fire and forget
                        {
                        // logging merely for diagnostic report
                        try
                            {
                                // The reverse lookup can fail; the catch then logs the raw address
                                // instead.
                                string proxyHostName = System.Net.Dns.GetHostEntry(Proxy.Address.DnsSafeHost).HostName;
                                _Logger.Debug($"ProxyExists.Address{targetName}: {proxyHostName} [{Proxy.Address.OriginalString}]");
                            }
                            catch
                            {
                                _Logger.Debug($"ProxyExists.Address{targetName}: {Proxy.Address.OriginalString}");
                            }
                        });
                }

                // Installed globally before probing, so ProxyAuthenticate and its plain HttpClient
                // go through this same proxy.
                System.Net.Http.HttpClient.DefaultProxy = Proxy;

                // When credentials were supplied they are tried first; if they fail, the anonymous
                // and default-credential probes still run.
                if (Username != null && Password != null)
                {
                    // restore proxy credentials that were lost by explicit handler
                    if (ProxyAuthenticate(testUri, ref resultMessage))
                    {
                        // proxy credentials in place - workable proxy access is achieved for "this" DLL component - trust in global application environment authentication - return true
                        return true;
                    }
                }

                using HttpClientHandler clientHandler = new HttpClientHandler()
                {
                    Proxy = Proxy,
                    UseProxy = true,
                    UseDefaultCredentials = false
                };
                using HttpClient defaultCredentialsClient = new HttpClient(clientHandler, false)
                {
                    Timeout = ProxyProbeTimeout
                };

                // First probe: proxy without any credentials. Success means no authentication is
                // needed, so the previous default proxy is restored.
                HttpRequestMessage testReq = new HttpRequestMessage(HttpMethod.Get, testUri);
                try
                {
                    using HttpResponseMessage resultingResponse = defaultCredentialsClient.Send(testReq);
                    ThrowOnProxyAuthenticationRequired(resultingResponse);
                    // no proxy and no proxy authentication necessary!
                    System.Net.Http.HttpClient.DefaultProxy = previousProxy;
                    _Logger.Debug("ProxyExists.ProxyNeedsAuthentification" + targetName + ": False or Authentification was cached");
                    return false;
                }
                catch (WebException webEx)
                {
                    // no proxy / authentication issue
                    _Logger.Debug("ProxyExists.Authentification" + targetName + ": Failed without Creditials - " + webEx.Message);
                    resultMessage = GetWebErrorResponse(webEx, testUri);
                    // A 407 status falls through to the Windows sign-in probe; any other failure
                    // restores the previous proxy and reports it as present.
                    if (resultMessage.Contains("{407}") || resultMessage.Contains("'407'"))
                    {
                        NeedsAuthentication = true;
                        // do not retry with default credentials - we have none - go for user and password 
                    }
                    else
                    {
                        // any other 'real' WebException -> stop using the proxy - bpefore stopping the app
                        System.Net.Http.HttpClient.DefaultProxy = previousProxy;
                        return true;
                    }
                }
                catch (HttpRequestException ex)
                {
                    // no proxy / authentication issue
                    _Logger.Debug("ProxyExists.Authentification" + targetName + ": Failed without Creditials - " + ex.Message);
                    // validate proxy authentication requirement on .Net 8 - additional status cause override behavior
                    if (ex.StatusCode == HttpStatusCode.ProxyAuthenticationRequired || ex.Message.Contains("'407'"))
                    {
                        // The exception is caught and the code carries on, so the
                        // default-credential probe below runs whether or not the status was 407.
                        NeedsAuthentication = true;
                        // do not retry with default credentials - we have none - go for user and password 
                    }
                    else
                    {
                        System.Net.Http.HttpClient.DefaultProxy = previousProxy;
                    }
                    // Example: a 407 gives "[{ProxyAuthenticationRequired} ...]", with the enum
                    // name between the braces rather than the number.
                    resultMessage = $"[{{{ex.StatusCode}}} {ex.Message}]";
                }
                using HttpClientHandler clientHandlerWithCreds = new HttpClientHandler()
                {
                    // set the credentials for accessing the proxy explicitly
                    Proxy = Proxy,
                    UseProxy = true,
                    UseDefaultCredentials = true,
                    DefaultProxyCredentials = CredentialCache.DefaultCredentials
                };
                using HttpClient testClient = new HttpClient(clientHandlerWithCreds, false)
                {
                    Timeout = ProxyProbeTimeout
                };

                // Second probe: Windows sign-in through DefaultCredentials (Negotiate, Kerberos or
                // NTLM).
                HttpRequestMessage test2Req = new HttpRequestMessage(HttpMethod.Get, testUri);
                try
                {
                    using HttpResponseMessage result = testClient.Send(test2Req);
                    ThrowOnProxyAuthenticationRequired(result);
                    // proxy that needs authentication is now authenticated by the default credentials
                    _Logger.Debug("ProxyExists.Authentification" + targetName + ": Successful with DefaultNetworkCredentials");
                    // Success here shows the proxy accepts sign-in without a user name and
                    // password.
                    SupportsSSO = true;
                    IsAuthenticated = true;
                    // Example: a 200 reply gives "{200} OK".
                    resultMessage = $"{{{(int)result.StatusCode}}} {result.StatusCode}";
                    // restore proxy credentials that were lost by explicit handler
                    Proxy.Credentials = clientHandlerWithCreds.DefaultProxyCredentials;
                    return true;
                }
                catch (WebException webEx)
                {
                    _Logger.Debug("ProxyExists.Authentification" + targetName + ": Failed with Defaultcredentials - " + webEx.Message);
                    // Any failure other than a 407 still counts as working proxy access; only a
                    // 407 moves on to user name and password.
                    resultMessage = GetWebErrorResponse(webEx, testUri);
                    // check if default credentials are suitable
                    if (!resultMessage.Contains("{407}") && !resultMessage.Contains("'407'"))
                    {
                        // no need for auth in this case -> report working proxy access [default is true]
                        return true;
                    }
                    // any authentication required 407 -> validate with username & password
                    if (ProxyAuthenticate(testUri, ref resultMessage))
                    {
                        _Logger.Debug("ProxyExists.Authentification" + targetName + ": Successful with username/password");
                    }
                    else
                    {
                        _Logger.Debug("ProxyExists.Authentification" + targetName + ": Failed with username/password");
                    }
                    _Logger.Debug("ProxyAuthenticate.Result: " + resultMessage);
                }
                catch (HttpRequestException ex)
                {
                    _Logger.Debug("ProxyExists.Authentification" + targetName + ": Failed with Defaultcredentials - " + ex.Message);
                    // more 'correct' handling of the actual exceptions...
                    if (ex.StatusCode == HttpStatusCode.ProxyAuthenticationRequired || ex.Message.Contains("'407'"))
                    {
                        // Only a 407 moves on to user name and password; other failures restore
                        // the previous default proxy.
                        if (ProxyAuthenticate(testUri, ref resultMessage))
                        {
                            _Logger.Debug("ProxyExists.Authentification" + targetName + ": Successful with username/password");
                        }
                        else
                        {
                            _Logger.Debug("ProxyExists.Authentification" + targetName + ": Failed with username/password");
                        }
                        _Logger.Debug("ProxyAuthenticate.Result: " + resultMessage);
                    }
                    else
                    {
                        System.Net.Http.HttpClient.DefaultProxy = previousProxy;
                    }
                    // This overwrites any message ProxyAuthenticate set above, so the report shows
                    // the default-credential failure.
                    resultMessage = $"[{{{ex.StatusCode}}} {ex.Message}]";
                }
            }
            catch (TaskCanceledException tcEx)
            {
                System.Net.Http.HttpClient.DefaultProxy = previousProxy;
                resultMessage = $"[{{Timeout}} {tcEx.Message}]";
            }
            catch (System.Net.Sockets.SocketException sockEx)
            {
                // Socket errors skip all the probes and still return true, the same as a detected
                // proxy.
                resultMessage = $"[{{{sockEx.ErrorCode}}} {sockEx.Message}]";
            }
            // Reached after a failed probe too; true means a proxy is in use, not that it is
            // reachable.
            return true; // this is the default behavior -> proxy exists and works
        }

        /// <summary>
        /// Applies username and password to the system default proxy and tests whether the proxy accepts them.
        /// </summary>
        /// <param name="testUri">Uri that triggers the need for proxy authentication and also sets the appropriate(!) authentication-schema for the proxy</param>
        /// <param name="resultMessage">the result message from the last ProxyAuthenticate-Call</param>
        ///  <remarks>The result message is directly passed to logging and monitoring.<para/>
        /// Thus it requires contextualized accuracy, for both purposes</remarks>
        [ResourceExposure(ResourceScope.Machine)]
        [ResourceConsumption(ResourceScope.Machine)]
        public bool ProxyAuthenticate(Uri testUri, ref string resultMessage)
        {
            try
            {
                // Null Username or Password values are passed on to NetworkCredential as they are;
                // this method does not check them.
                NetworkCredential credentials = new NetworkCredential(Username, Password);
                CredentialCache credentialCache = null;

                // use the explicit proxy address instead at the time it came through
                Uri proxyUri = System.Net.Http.HttpClient.DefaultProxy.GetProxy(testUri);
                // Without a proxy URI for testUri there is nothing to authenticate against.
                if (proxyUri == default)
                {
                    resultMessage = "Proxy URI could not be determined";
                    return false; // there is no Proxy address to be requested from the client
                }

                // AuthSchema is cleared at the start of ProxyExists and is not set anywhere here,
                // so the plain credential branch is the one normally taken.
                if (!string.IsNullOrEmpty(AuthSchema))
                {
                    credentialCache = new CredentialCache();
                    // The cache is new, so nothing is removed here; Add alone stores the
                    // credential for that proxy and scheme.
                    credentialCache.Remove(proxyUri, AuthSchema);
                    credentialCache.Add(proxyUri, AuthSchema, credentials);
                    // init default proxy
                    System.Net.Http.HttpClient.DefaultProxy.Credentials = credentialCache;
                }
                else
                {
                    // init default proxy
                    System.Net.Http.HttpClient.DefaultProxy.Credentials = credentials;
                }

                // send request to test uri and see if we are authenticated now
                using HttpClient client = new HttpClient
                {
                    Timeout = ProxyProbeTimeout
                };
                // A plain HttpClient uses HttpClient.DefaultProxy together with the credentials
                // just placed on it.
                HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, testUri);
                using HttpResponseMessage resultingResponse = client.Send(req);
                ThrowOnProxyAuthenticationRequired(resultingResponse);
                // Any completed response counts as authenticated, including error statuses other
                // than a proxy refusal.
                if (resultingResponse != null)
                {
                    NeedsAuthentication = false; // if we authenticated successfully 
                    IsAuthenticated = true;
                    resultMessage = $"{{{(int)resultingResponse.StatusCode}}} {resultingResponse.StatusCode}";
                    return true;
                }
            }
            catch (WebException webEx)
            {
                resultMessage = GetWebErrorResponse(webEx, testUri);
            }
            catch (HttpRequestException httpEx)
            {
                // include the wrapped (TLS) inner exception so it reaches the
                // proxy report even though WebException is no longer thrown.
                resultMessage = httpEx.StatusCode.HasValue
                    ? "{" + ((int)httpEx.StatusCode.Value).ToString() + "} " + httpEx.Message
                    : httpEx.Message;
                // Walks the whole inner-exception chain so TLS and socket causes show up in the
                // report, e.g. "... | AuthenticationException: ...".
                Exception inner = httpEx.InnerException;
                while (inner != null)
                {
                    resultMessage += " | " + inner.GetType().Name + ": " + inner.Message;
                    inner = inner.InnerException;
                }
                _Logger.Debug("ProxyAuthenticate: Failed - " + resultMessage);
            }

            return false;
        }

        /// <summary>
        /// Simple helper method that finally initializes the system default proxy to be used for proxy authentication.
        /// </summary>
        /// <param name="testUri">Uri that triggers the need for proxy authentication and also sets the appropriate(!) authentication-schema for the proxy</param>
        /// <param name="targetName">Name for tracing and monitoring - keep it same as used in <see cref="ProxyExists(Uri, out string, string, bool)"/></param>
        public void InitDefaultWebProxy(Uri testUri, string targetName)
        {
            // override a manual proxy: if set, local callers always prefer this instead
            if (!string.IsNullOrWhiteSpace(ManualProxyAddress))
            {
                // manual proxy detection: testbed .Net 6 implementation accepts Uri strings http[s]://<ip|domain>:8080
                if (!ManualProxyAddress.StartsWith("http") && !ManualProxyAddress.StartsWith("https"))
                {
                    throw new ArgumentException("Proxy address must start with 'http://' or 'https://'.");
                }
                string[] addressElements = ManualProxyAddress.Split(':');
                if (addressElements.Length != 3)
                {
                    throw new ArgumentException("Proxy address must match pattern 'http[s]://[ip/domain]:Port'");
                }

                // The leading "//" is cut from the host part and a trailing "/" from the port; a port
                // that does not parse becomes 0.
                UriBuilder proxyUriBuilder = new UriBuilder
                {
                    Scheme = addressElements[0],
                    Host = addressElements[1].Substring(2), // skip slashes from http[s]://
                    Port = int.TryParse(addressElements[2].TrimEnd('/'), out int proxyPort) ? proxyPort : 0 // Invalid Conversion => no Port
                };

                // The manual proxy replaces the process-wide default, and every HttpClient without
                // its own proxy uses it.
                System.Net.Http.HttpClient.DefaultProxy = new WebProxy(proxyUriBuilder.Uri, ManualProxyBypassOnLocal);
                _Logger.Debug("InitDefaultWebProxy" + targetName + ".ManualProxy: " + ManualProxyAddress);
            }
            else
            {
                // to get the currently configured system proxy
                System.Net.Http.HttpClient.DefaultProxy = System.Net.WebRequest.GetSystemWebProxy();
            }
        }

        /// <summary>
        /// Resolves the proxy for the given test URI and publishes it as
        /// <see cref="OaxProxy.Current"/>, so every consumer reads one runtime,
        /// version-agnostic source.
        /// </summary>
        /// <param name="testUri">URI that the proxy detection resolved</param>
        public void PublishProxySnapshot(Uri testUri)
        {
            try
            {
                IWebProxy effective = System.Net.Http.HttpClient.DefaultProxy;
                Uri proxyAddress = effective != null ? effective.GetProxy(testUri) : null;

                // Bypassed, missing or identical-to-target addresses all mean a direct connection.
                if (effective == null || proxyAddress == null || proxyAddress == testUri || effective.IsBypassed(testUri))
                {
                    OaxProxy.Publish(OaxProxyInfo.Empty);
                    return;
                }

                // Manual means a manual address was set, even if this run resolved the proxy some
                // other way.
                bool manual = !string.IsNullOrWhiteSpace(ManualProxyAddress);
                // Username and Password are passed as they are; the snapshot treats an empty user
                // name as no explicit credentials.
                OaxProxy.Publish(new OaxProxyInfo(proxyAddress, manual, ManualProxyBypassOnLocal, Username, Password));
            }
            catch (Exception ex)
            {
                _Logger.Debug("PublishProxySnapshot: failed to resolve proxy - " + ex.Message);
                // Any failure publishes a direct connection, so consumers never see an older
                // snapshot after a failed detection.
                OaxProxy.Publish(OaxProxyInfo.Empty);
            }
        }

        /// <summary>Publishes a direct connection (no proxy) as the current snapshot.</summary>
        public void PublishNoProxySnapshot()
        {
            OaxProxy.Publish(OaxProxyInfo.Empty);
        }

        /// <summary>
        /// A 407 that comes as a response (a plain http target) is raised like the refusal of a tunnel.
        /// </summary>
        private static void ThrowOnProxyAuthenticationRequired(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                throw new HttpRequestException(response.ReasonPhrase, null, response.StatusCode);
            }
        }

        /// <summary>Extracts status, proxy-auth schemes and message from a WebException into the result message.</summary>
        private string GetWebErrorResponse(WebException webEx, Uri testUri)
        {
            // Without an HTTP response, as with DNS or connect failures, only the status enum is
            // reported, e.g. "{2} ConnectFailure [...]".
            if (webEx.Response is not HttpWebResponse responseMessage)
            {
                return $"{{{(int)webEx.Status}}} {webEx.Status} [{webEx.Message}]";
            }

            if (responseMessage.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // Only a 407 reply is searched for proxy-auth schemes; the header name is compared
                // without regard to case.
                List<string> headerAuthenticationSchemata = new List<string>();
                foreach (string keyName in responseMessage.Headers.AllKeys)
                {
                    if (keyName.ToLower() == "proxy-authenticate")
                    {
                        string headerContent = responseMessage.Headers[keyName];
                        // Matching is by substring, so one header such as "Negotiate, NTLM" can
                        // add several schemes.
                        if (!string.IsNullOrWhiteSpace(headerContent) && headerContent.Contains("BASIC", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            headerAuthenticationSchemata.Add("BASIC");
                        }
                        if (!string.IsNullOrWhiteSpace(headerContent) && headerContent.Contains("NTLM", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            headerAuthenticationSchemata.Add("NTLM");
                        }
                        if (!string.IsNullOrWhiteSpace(headerContent) && headerContent.Contains("DIGEST", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            headerAuthenticationSchemata.Add("DIGEST");
                        }
                        if (!string.IsNullOrWhiteSpace(headerContent) && headerContent.Contains("KERBEROS", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            headerAuthenticationSchemata.Add("KERBEROS");
                        }
                        if (!string.IsNullOrWhiteSpace(headerContent) && headerContent.Contains("NEGOTIATE", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            headerAuthenticationSchemata.Add("NEGOTIATE");
                        }
                        _Logger.Debug("GetWebErrorResponse.Authentification.Schema(ta): '" + string.Join(",", headerAuthenticationSchemata) + "'");
                        // Records the offered schemes; AuthSchema, which ProxyAuthenticate uses,
                        // is not set from this list.
                        AuthSchemata = headerAuthenticationSchemata.ToArray();
                    }
                }
            }
            // Example: a 407 gives "{407} Proxy Authentication Required"; the "{407}" text is what
            // the callers look for.
            return $"{{{(int)responseMessage.StatusCode}}} {responseMessage.StatusDescription}";
        }
    }

    /// <summary>Consumer contract for the detected proxy state.</summary>
    public interface IOaxProxyInfo
    {
        /// <summary>Whether a proxy is in effect (false = direct connection).</summary>
        bool IsConfigured { get; }
        /// <summary>Whether the proxy came from manual configuration.</summary>
        bool IsManual { get; }
        /// <summary>Proxy host, empty for a direct connection.</summary>
        string Host { get; }
        /// <summary>Proxy port, 0 for a direct connection.</summary>
        int Port { get; }
        /// <summary>Proxy scheme ("http"/"https"), empty for a direct connection.</summary>
        string Scheme { get; }
        /// <summary>Proxy URI, null for a direct connection.</summary>
        Uri Address { get; }
        /// <summary>Whether local targets bypass the proxy.</summary>
        bool BypassOnLocal { get; }
        /// <summary>Whether explicit credentials are required.</summary>
        bool RequiresAuth { get; }
        /// <summary>Whether the system/default credentials apply (no explicit credentials).</summary>
        bool UseDefaultCredentials { get; }
        /// <summary>Proxy user name.</summary>
        string UserName { get; }
        /// <summary>Proxy password.</summary>
        string Password { get; }

        /// <summary>Builds a <see cref="IWebProxy"/> from the snapshot.</summary>
        IWebProxy ToWebProxy();
        /// <summary>Applies the snapshot to an HTTP client handler (.NET Core/.NET 5+).</summary>
        void ApplyTo(HttpClientHandler handler);
        /// <summary>Applies the snapshot to a WebClient (.NET Framework callers).</summary>
        void ApplyTo(WebClient client);
    }
}
