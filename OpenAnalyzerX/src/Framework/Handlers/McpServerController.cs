using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic;
using auditAnalyzer;
using dorvitec.Mcp.Server.Hosting;
using dorvitec.Mcp.Server.Instances;
using dorvitec.Mcp.Server.Logging;
using dorvitec.Mcp.Server.Service;
using dorvitec.Mcp.Server.Transport;
using NordaRa.Settings;
using OAXMcpTools;
using OAXMcpTools.Providers;

namespace Framework.Handlers;

/// <summary>
/// Starts, stops and shows the in-process MCP server of the application. OAX.1: the engine
/// is the shared <see cref="McpServerHost"/> of dorvitecMcpServer; this class only owns the
/// project-side parts — the egress policy <see cref="OaxEgressPolicy"/>, the
/// <see cref="IOaxMcpContext"/> adapter and the tool providers à la OAX.MCP.0/OAX.MCP.1.
/// </summary>
internal sealed class McpServerController
{
    /// <summary>The MCP server name announced to clients.</summary>
    private const string ServerName = "openAnalyzerX";

    /// <summary>
    /// Activity messages show for 3 s at Background priority, fault messages for 15 s at Progress
    /// priority. Both use the single StatusInfoOwner.
    /// </summary>
    private static readonly TimeSpan ActivityDisplayDuration = TimeSpan.FromMilliseconds(3000);
    private static readonly object StatusInfoOwner = new();
    private static readonly TimeSpan FaultDisplayDuration = TimeSpan.FromMilliseconds(15000);
    /// <summary>
    /// Computed once. If the process cannot be queried, the fixed name is used instead.
    /// </summary>
    private static readonly string OwnProcessName = GetOwnProcessName();

    private static string GetOwnProcessName()
    {
        try
        {
            using var process = Process.GetCurrentProcess();
            return process.ProcessName;
        }
        catch
        {
            return "OpenAnalyzerX";
        }
    }

    /// <summary>Exact process start time (<see cref="Environment.ProcessId"/> can be reused).</summary>
    private static readonly DateTime _processStartedUtc = GetProcessStartUtc();

    /// <summary>
    /// This is written on the listener's thread and read by GetStatus on other threads.
    /// </summary>
    private volatile bool _listenerFaulted;

    private readonly MainWindow _window;
    private readonly IMcpLog _log = new McpNLogAdapter();
    private McpServerHost _host;
    private OaxMcpHostAdapter _context;
    private McpInstanceRegistry _registry;
    private McpServiceRegistrar _serviceRegistrar;
    private string _pipeName;
    private string _publishedTitle;
    private IOaxEgressPolicy _policy;

    /// <summary>The sequentialization pin: which client session holds the line.</summary>
    public OaxMcpPinGate PinGate { get; } = new();

    /// <summary>The run-through mode agreed by the user in the status bar.</summary>
    public OaxRunThroughMode RunThrough { get; } = new();

    public McpServerController(MainWindow window)
    {
        _window = window ?? throw new ArgumentNullException(nameof(window));
        // Subscribed for the whole lifetime of the controller, so the run-through mode follows the
        // line even while the server is off.
        PinGate.Changed += PinGate_RunThroughChanged;
    }

    /// <summary>Whether the server is currently accepting sessions.</summary>
    public bool IsRunning => _host?.IsRunning ?? false;

    /// <summary>
    /// Raised on the server thread whenever a tool call has finished (handled, denied or
    /// failed), with who did what. Nothing is raised when the server is off.
    /// </summary>
    public event EventHandler<McpToolActivity> ToolCallFinished;

    /// <summary>Session-lifetime traffic: payload bytes framed to tools, and tool calls handled.</summary>
    public (long PayloadBytes, int ToolCalls) GetTraffic() =>
        (Interlocked.Read(ref _payloadBytesTotal), Volatile.Read(ref _toolCallsTotal));

    private long _payloadBytesTotal;
    private int _toolCallsTotal;

    /// <summary>
    /// Raised whenever the access status (<see cref="GetStatus"/>) changed by itself: started,
    /// stopped, the sessions changed or the service registration changed.
    /// </summary>
    public event EventHandler StatusChanged;

    private void RaiseStatusChanged()
    {
        try
        {
            // A throwing handler stops the remaining handlers in the invocation list; the
            // exception is only logged.
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception exception)
        {
            _log.Warn("A handler of the MCP status failed.", exception);
        }
    }

    /// <summary>
    /// The client holding the line, as the engine describes it, or <c>null</c> when free.
    /// Shown by the status bar.
    /// </summary>
    public string CoupledClient
    {
        get
        {
            string sessionId = PinGate.HolderSessionId;
            if (string.IsNullOrEmpty(sessionId)) return null;
            // When the host is off, or cannot describe the session, the raw session id is shown
            // instead.
            return _host?.DescribeClient(sessionId) ?? sessionId;
        }
    }

    /// <summary>The session holding the line, or <c>null</c> when free.</summary>
    public string CoupledSessionId => PinGate.HolderSessionId;

    /// <summary>When the line was taken, or <c>null</c> when free.</summary>
    public DateTime? CoupledSince => PinGate.HolderSince;

    /// <summary>
    /// The "stand by as target application" gesture of the status bar, delegated to the
    /// service registrar. Without a registrar the task completes as failed.
    /// </summary>
    public Task<McpSelectionOutcome> ActivateAsTargetAsync(string requestId) =>
        _serviceRegistrar?.ActivateAsTargetAsync(requestId)
        ?? Task.FromResult(McpSelectionOutcome.Failed);

    /// <summary>
    /// Whether the coupled client is attached through the service. Returns <c>null</c> when
    /// nobody is coupled at the moment.
    /// </summary>
    public bool? CoupledViaService
    {
        get
        {
            string sessionId = PinGate.HolderSessionId;
            // Without a host this is null even though a session holds the line.
            return string.IsNullOrEmpty(sessionId) ? (bool?)null : _host?.IsSessionViaService(sessionId);
        }
    }

    /// <summary>Raised when the coupled client asks to be switched into, with who asks for what.</summary>
    public event EventHandler<McpSelectionRequestedEventArgs> SelectionRequested;

    /// <summary>
    /// Raised when such a request ended without anyone answering (the client withdrew it), so
    /// the status bar can take its answer prompt off the screen again.
    /// </summary>
    public event EventHandler<McpSelectionEndedEventArgs> SelectionEnded;

    /// <summary>The current access status of the MCP server (<see cref="McpAccessStatus"/>).</summary>
    public McpAccessStatus GetStatus()
    {
        McpServerHost host = _host;
        if (host == null || !host.IsRunning)
        {
            // Fault is reported only after the listener stopped on its own; a plain stop reports
            // Off.
            return _listenerFaulted ? McpAccessStatus.Fault : McpAccessStatus.Off;
        }
        McpSessionSummary sessions = host.DescribeSessions();
        McpServiceRegistrar registrar = _serviceRegistrar;
        return new McpAccessStatus(
            true, registrar != null, registrar?.IsRegistered ?? false,
            registrar?.ServerName, registrar?.DisplayInstanceId, sessions, false);
    }

    /// <summary>
    /// Switches the status bar's run-through mode on: from the NEXT request the level range
    /// <paramref name="levels"/> is applied automatically (no user confirmation), in batches
    /// of <paramref name="packageSize"/> nodes, until the user switches the mode off.
    /// </summary>
    public bool SwitchOnRunThrough(string sessionId, OaxReleaseLevel levels, int packageSize)
    {
        // A refused switch-on returns false without an audit entry.
        if (!RunThrough.SwitchOn(sessionId, levels, packageSize))
        {
            return false;
        }
        _log.Audit(
            $"MCP run-through mode switched on by the user: session={sessionId}, levels='{levels}', " +
            $"package={packageSize}.");
        return true;
    }

    /// <summary>Switches the run-through mode off; returns whether it was on.</summary>
    public bool SwitchOffRunThrough() => EndRunThrough(OaxRunThroughEndReason.SwitchedOff);

    /// <summary>
    /// Called when the levels to solve change: the mode was agreed for a range, so a
    /// different range ends it. Returns whether it was on.
    /// </summary>
    public bool EndRunThroughIfLevelsDiffer(OaxReleaseLevel levels)
    {
        if (!RunThrough.EndIfLevelsDiffer(levels))
        {
            return false;
        }
        _log.Audit($"MCP run-through mode ended: the release levels changed (now '{levels}').");
        return true;
    }

    public bool EndRunThrough(OaxRunThroughEndReason reason)
    {
        if (!RunThrough.End(reason))
        {
            return false;
        }
        _log.Audit($"MCP run-through mode ended: {reason}.");
        return true;
    }

    /// <summary>
    /// Follows the line: whatever ends the coupling (another session taking it over, the line
    /// being cleared, the session going away) ends the run-through mode too, with a note in
    /// the audit log. Losing the line is losing oversight.
    /// </summary>
    private void PinGate_RunThroughChanged(object sender, EventArgs e)
    {
        try
        {
            // Passing the current holder ends the mode only when it was agreed for a different
            // session, or when nobody holds the line.
            if (RunThrough.EndUnlessHeldBy(PinGate.HolderSessionId))
            {
                _log.Audit("MCP run-through mode ended: the coupling it was agreed for has ended.");
            }
        }
        catch (Exception exception)
        {
            _log.Warn("MCP: the run-through mode could not follow a change of the coupling.", exception);
        }
    }

    /// <summary>
    /// Releases the line at the user's request from the status bar and reissues the pin.
    /// Returns whether a line was released.
    /// </summary>
    public bool DisconnectCoupledClient()
    {
        // The holder is read before the release, because the release clears it.
        string sessionId = PinGate.HolderSessionId;
        bool releasedLine = PinGate.ReleaseLineAndReissuePin();
        // The context only forgets when a line was actually released and its session id is known.
        if (releasedLine && !string.IsNullOrEmpty(sessionId))
        {
            // The released session is gone for good: clear what was held for it.
            try
            {
                _context?.ForgetSession(sessionId);
            }
            catch (Exception exception)
            {
                _log.Warn(
                    "MCP: could not clear what was held for session " + sessionId + " after the user " +
                    "disconnected it.",
                    exception);
            }
        }
        return releasedLine;
    }

    /// <summary>Whether structure tools are currently served under the running host.</summary>
    public bool ServesProjectStructure => Serves(OaxDataClass.ProjectStructure);

    /// <summary>Whether data of one data class is served under the running host.</summary>
    public bool Serves(OaxDataClass dataClass) =>
        IsRunning && (_policy?.IsAllowed(dataClass) ?? false);

    /// <summary>
    /// OAX.MCP.1/2: drops both document libraries' load caches and parses them again, so
    /// changed documents become effective without restarting the server.
    /// Returns the number of profiles and topics, and the documentation directory.
    /// </summary>
    public (int Profiles, int Topics, string Directory) ReloadDocumentation()
    {
        // The caches are invalidated first, so the Get calls below parse the libraries again.
        // Missing libraries count as 0, and missing settings give an empty directory.
        AppDocsLoader.Invalidate();
        ConceptDocsLoader.Invalidate();
        SystemSettings settings = _window.Application?.SystemSettings;
        OaxAppDocLibrary appDocs = AppDocsLoader.Get(settings, _log);
        OaxConceptLibrary conceptDocs = ConceptDocsLoader.Get(settings, _log);
        return (appDocs?.Profiles?.Count ?? 0, conceptDocs?.Topics?.Count ?? 0,
            settings?.ResolvedAppDocsDir ?? "");
    }

    /// <summary>
    /// Builds the egress policy from the system settings and starts the server if at least
    /// one data class is enabled. Failures do not propagate: the feature stays off for this
    /// session.
    /// </summary>
    public void Start()
    {
        try
        {
            // This is reset on each start attempt, so an earlier listener fault no longer shows
            // once Start runs again.
            _listenerFaulted = false;

            SystemSettings systemSettings = _window.Application?.SystemSettings;
            if (systemSettings == null)
            {
                return;
            }
            if (!systemSettings.Mcp.EnableMcpServer)
            {
                _log.Info(
                    "MCP server is disabled (no MCP base license in force, or McpConfig.xml could not be read).");
                return;
            }

            // A second Start is a no-op while a host exists, even one that is no longer running.
            if (_host != null)
            {
                return;
            }

            List<string> unknown;
            OaxEgressPolicy policy = OaxEgressPolicy.Parse(systemSettings.Mcp.McpAllowedDataClasses, out unknown);
            // The policy is kept even if the start stops below. Serves also requires IsRunning, so
            // a leftover policy never reports a served data class.
            _policy = policy;
            foreach (string name in unknown)
            {
                _log.Warn($"MCP licenses: unknown data class '{name}' was ignored.");
            }

            OaxMcpHostAdapter context = new(
                _window,
                _log,
                policy,
                PinGate,
                () => _serviceRegistrar?.DisplayInstanceId,
                () => _host,
                () => _host,
                RunThrough);
            _context = context;

            var providers = new List<IOaxSubToolProvider>
            {
                new InstanceInfoToolProvider(context),
                new SessionToolProvider(context),
                new ConceptDocsToolProvider(context),
                new AppDocsToolProvider(context),
                new AppStoreToolProvider(context),
                new ProjectStructureToolProvider(context),
                new ProjectEditToolProvider(context),
                new ProjectViewToolProvider(context),
                new ColumnStatisticsToolProvider(context),
                new ProjectExecutionToolProvider(context),
                new ResourcePoolToolProvider(context),
                new AppSourceToolProvider(context),
            };

            var registry = new OaxToolRegistry(
                context,
                policy,
                _log,
                providers,
                systemSettings.Mcp.EnableMcpFirstCallBriefing);

            // OAX.MCP.0: eager preload only for the data classes that are allowed.
            if (policy.IsAllowed(OaxDataClass.ConceptDocs))
            {
                context.GetConceptLibrary();
            }
            if (policy.IsAllowed(OaxDataClass.AppDocs))
            {
                context.GetAppDocLibrary();
            }

            IReadOnlyList<string> activeTools = registry.DescribeActiveTools();
            // Returning here leaves no host; IsRunning and Serves stay false.
            if (activeTools.Count == 0)
            {
                _log.Warn(
                    $"MCP server not started: no data class is enabled (licensed data classes: " +
                    $"'{systemSettings.Mcp.McpAllowedDataClasses}').");
                return;
            }

            // A fresh name is made on every start, "oax-mcp-" followed by 32 hex digits without
            // hyphens. The descriptor and the registrar both carry this exact name.
            _pipeName = $"oax-mcp-{Guid.NewGuid():N}";
            McpLimits limits = BuildLimits(systemSettings);
            // The listener takes one more pipe instance than the session limit. With MaxSessions =
            // 4 it is created with 5.
            var listener = new NamedPipeTransportListener(_pipeName, limits.MaxSessions + 1);

            // OAX.MCP.4/5: the optional operating mode through the service.
            _serviceRegistrar = CreateServiceRegistrar(systemSettings, limits);

            _host = new McpServerHost(new McpServerHostOptions
            {
                ServerName = ServerName,
                ServerVersion = Application.ApplicationVersion,
                Instructions = () => OaxMcpPrimer.BuildInstructions(policy, _serviceRegistrar?.DisplayInstanceId),
                ToolProvider = registry,
                Listener = listener,
                Log = _log,
                Limits = limits,
                ActivityObserver = ShowActivityInStatusBar,
                SessionClosed = sessionId =>
                {
                    // The nested try/finally makes all three forgets run even if an earlier one
                    // throws. The pin gate goes first, so the line and the run-through mode end
                    // before the session's resources are dropped. A first exception still reaches
                    // the host after the cleanup.
                    try
                    {
                        // Sequentialization pin (ILineController): a client gone away gives up
                        // its line — whoever has no session left, holds nothing.
                        PinGate.ForgetSession(sessionId);
                    }
                    finally
                    {
                        try
                        {
                            // The host raises this on the session's own thread, exactly when
                            // the dispatcher forgot it — drop its resource bridges as well
                            // (OAX.MCP.12).
                            registry.ForgetSession(sessionId);
                        }
                        finally
                        {
                            // And its held enumerations (OAX.MCP.13).
                            context.ForgetSession(sessionId);
                        }
                    }
                },
                AttachSource = _serviceRegistrar,
                SessionsChanged = RaiseStatusChanged,
                ListenerStopped = HandleListenerStopped,
            });

            // Registrar events only after the host exists: the coupled check inside needs it.
            if (_serviceRegistrar != null)
            {
                _serviceRegistrar.Changed += ServiceRegistrar_Changed;
                _serviceRegistrar.SelectionRequested += ServiceRegistrar_SelectionRequested;
                _serviceRegistrar.SelectionEnded += ServiceRegistrar_SelectionEnded;
                // The handler is removed before it is added, so a second Start after Stop never
                // attaches it twice. Stop detaches it again only when a registrar existed.
                PinGate.Changed -= PinGate_CoupledChanged;
                PinGate.Changed += PinGate_CoupledChanged;
            }

            _host.Start();
            _serviceRegistrar?.Start();
            RaiseStatusChanged();

            // PublishDescriptor reads _host.Endpoint, so the registry is created and published
            // only after the host exists and has started.
            _registry = new McpInstanceRegistry(
                systemSettings.ResolvedMcpInstanceDir,
                _log);
            PublishDescriptor();

            _log.Info($"MCP server ready. Allowed data classes: {policy.Describe()}. " +
                $"Active tools: {string.Join(", ", activeTools)}.");
            _log.Info($"MCP bridge for clients: \"{GetBridgePath()}\" " +
                $"(descriptor directory: {systemSettings.ResolvedMcpInstanceDir}).");
        }
        catch (Exception exception)
        {
            _log.Error("MCP server could not be started; the feature stays off for this session.", exception);
            // This undoes a partial start. Stop tolerates every field still being null.
            Stop();
        }
    }

    /// <summary>
    /// Assembles the host limits from the MCP settings (OAX.MCP.17) without trusting their
    /// metadata bounds: out-of-range values fall back to the strict engine limits and are
    /// reported to the log.
    /// </summary>
    private McpLimits BuildLimits(SystemSettings systemSettings)
    {
        McpLimits fallback = McpLimits.Strict;
        // The allowed ranges are 1–16 sessions, 10–3600 seconds or 0 for the keep-alive, and 1–10
        // missed pings.
        int maxSessions = ReadNumber(
            "McpMaxSessions",
            systemSettings.Mcp.McpMaxSessions,
            fallback.MaxSessions,
            1,
            16);
        int keepAliveSeconds = ReadNumber(
            "McpKeepAlivePingSeconds",
            systemSettings.Mcp.McpKeepAlivePingSeconds,
            (int)fallback.KeepAlivePingInterval.TotalSeconds,
            10,
            3600,
            zeroAllowed: true);
        int maxMissedPings = ReadNumber(
            "McpMaxMissedPings",
            systemSettings.Mcp.McpMaxMissedPings,
            fallback.MaxMissedPings,
            1,
            10);

        // Only these three fields replace the strict values; every other limit stays as in
        // McpLimits.Strict. The fallback values themselves are not range-checked.
        return fallback with
        {
            MaxSessions = maxSessions,
            KeepAlivePingInterval = TimeSpan.FromSeconds(keepAliveSeconds),
            MaxMissedPings = maxMissedPings,
        };
    }

    private int ReadNumber(string setting, int value, int fallback, int min, int max, bool zeroAllowed = false)
    {
        // Zero is tested before the range, otherwise min = 10 would turn 0 (off) into the
        // fallback. With zeroAllowed, 5 falls back and logs a warning, while 0 passes.
        if (value == 0 && zeroAllowed)
        {
            return 0;
        }
        if (value < min || value > max)
        {
            _log.Warn(
                $"MCP configuration: {setting} = {value} is outside the allowed range " +
                $"({min} to {max}{(zeroAllowed ? " or 0 to switch it off" : string.Empty)}); " +
                $"{fallback} is used instead.");
            return fallback;
        }
        return value;
    }

    /// <summary>
    /// The registrar — or <c>null</c> when the service operating mode is switched off or
    /// could not be set up. Strictly optional: a failure loses the service path, never the
    /// direct path (OAX.MCP.5).
    /// </summary>
    private McpServiceRegistrar CreateServiceRegistrar(SystemSettings systemSettings, McpLimits limits)
    {
        // Returning null switches the service path off; every later use goes through ?. on the
        // field.
        if (!systemSettings.Mcp.EnableMcpServiceRegistration)
        {
            return null;
        }
        try
        {
            var options = new McpServiceRegistrarOptions
            {
                ServerName = systemSettings.Mcp.McpServiceServerName,
                Display = "openAnalyzerX " + Application.ApplicationVersion,
                Title = _window.ProjectController?.Project?.ProjectName,
                ChannelPipeName = _pipeName,
                MaxSessions = limits.MaxSessions,
                ServicePipeName = systemSettings.Mcp.McpServicePipe,
            };
            return new McpServiceRegistrar(options, _log);
        }
        catch (Exception exception)
        {
            _log.Warn(
                "MCP service registration is configured but could not be set up; the direct path stays available.",
                exception);
            return null;
        }
    }

    /// <summary>
    /// Counts one handled (or refused) tool call and shows it in the status bar
    /// (<see cref="StatusInfoPriority.Background"/>) for a short time.
    /// </summary>
    private void ShowActivityInStatusBar(McpToolActivity activity)
    {
        try
        {
            if (activity == null)
            {
                return;
            }
            // Session-lifetime traffic.
            Interlocked.Add(ref _payloadBytesTotal, Math.Max(0, activity.PayloadBytes));
            Interlocked.Increment(ref _toolCallsTotal);

            // This is raised before any text lookup, so listeners get the activity even when
            // formatting fails.
            RaiseToolCallFinished(activity);

            // An empty data class is shown as "?".
            string dataClass = string.IsNullOrWhiteSpace(activity.DataClass) ? "?" : activity.DataClass;
            (string Format, string ImageKey) variant =
                Application.LanguageHandler.AllText.Messages.Informations switch
                {
                    var messages when activity.Outcome == McpToolOutcome.Denied =>
                        (messages.T2_StatusInfoMcpToolDenied, "security_lock_2"),
                    var messages when activity.Outcome == McpToolOutcome.Failed =>
                        (messages.T2_StatusInfoMcpToolFailed, "warning_danger"),
                    var messages => (messages.T2_StatusInfoMcpToolOk, "ok"),
                };
            string message = string.Format(variant.Format, activity.ToolName, dataClass);
            string imageKey = variant.ImageKey;
            // Called on the server thread, so the status bar is updated on the UI dispatcher. The
            // inner try is needed because the outer one does not cover code run later by the
            // dispatcher.
            MainWindow.UIDispatcher.BeginInvoke(() =>
            {
                try
                {
                    _window.ShowStatusInfo(
                        message,
                        imageKey,
                        StatusInfoPriority.Background,
                        StatusInfoOwner,
                        ActivityDisplayDuration);
                }
                catch (Exception exception)
                {
                    _log.Warn("MCP activity could not be shown in the status bar.", exception);
                }
            });
        }
        catch (Exception exception)
        {
            _log.Warn("MCP activity could not be shown in the status bar.", exception);
        }
    }

    /// <summary>
    /// The listener stopped although the server "is running" (port gone, permission lost).
    /// The server is shut down (including the registration) and the fault is shown in the
    /// status bar. The shutdown goes to the background: Stop takes up to 5 seconds, the
    /// listener's thread must not wait for it.
    /// </summary>
    private void HandleListenerStopped(Exception error)
    {
        try
        {
            // The flag is set before the background Stop clears _host, so GetStatus reports Fault
            // rather than Off. A later Start resets it.
            _listenerFaulted = true;
            // Fire-and-forget: Stop can block for up to 3 + 5 seconds, and its failures are caught
            // inside.
            Task.Run(() =>
            {
                try
                {
                    Stop();
                }
                catch (Exception exception)
                {
                    _log.Warn("The MCP server could not be shut down after its listener stopped.", exception);
                }
            });
            MainWindow.UIDispatcher.BeginInvoke(() =>
            {
                try
                {
                    // Without a language handler no fault message is shown; the shutdown still
                    // runs.
                    var messages = Application.LanguageHandler?.AllText;
                    if (messages != null)
                    {
                        _window.ShowStatusInfo(
                            messages.Messages.Informations.T_StatusInfoMcpListenerStopped,
                            "warning_danger",
                            StatusInfoPriority.Progress,
                            StatusInfoOwner,
                            FaultDisplayDuration);
                    }
                }
                catch (Exception exception)
                {
                    _log.Warn("The MCP fault could not be shown in the status bar.", exception);
                }
            });
        }
        catch (Exception exception)
        {
            _log.Warn("The listener fault could not be handled.", exception);
        }
    }

    /// <summary>
    /// OAX.MCP.2: call after foreign work next to serving (loading another project); drops
    /// the node register of the tool context.
    /// </summary>
    public void InvalidateNodeRegister()
    {
        _context?.InvalidateNodeRegister();
    }

    /// <summary>
    /// Republishes the instance descriptor after a project change (the shown title). Called
    /// from the main window on project open/new/unload and after saving; a no-op while the server
    /// is off.
    /// </summary>
    public void RefreshDescriptor()
    {
        // This is a no-op while the server is off, or when Start returned before publishing.
        if (_registry == null || _host == null)
        {
            return;
        }
        try
        {
            string title = _window.ProjectController?.Project?.ProjectName;
            // Ordinal comparison. An unchanged title, including null equal to null, skips the
            // rewrite.
            if (string.Equals(title, _publishedTitle, StringComparison.Ordinal))
            {
                return;
            }
            PublishDescriptor();
            _serviceRegistrar?.UpdateTitle(title);
        }
        catch (Exception exception)
        {
            _log.Warn("MCP instance descriptor could not be refreshed.", exception);
        }
    }

    /// <summary>Shuts the server down (application closing). Failures do not propagate.</summary>
    public void Stop()
    {
        try
        {
            // The descriptor is withdrawn first, so it stops pointing at this instance before the
            // host goes down.
            _registry?.Withdraw();
        }
        catch (Exception exception)
        {
            _log.Warn("MCP instance descriptor could not be removed.", exception);
        }

        try
        {
            // The field is read into a local and cleared before disposing. The lambdas and
            // handlers that read it then see null from here on.
            McpServiceRegistrar registrar = _serviceRegistrar;
            _serviceRegistrar = null;
            if (registrar != null)
            {
                registrar.Changed -= ServiceRegistrar_Changed;
                registrar.SelectionRequested -= ServiceRegistrar_SelectionRequested;
                registrar.SelectionEnded -= ServiceRegistrar_SelectionEnded;
                PinGate.Changed -= PinGate_CoupledChanged;
                // This blocks the calling thread for at most 3 seconds. A timeout is only logged;
                // the disposal task keeps running.
                if (!registrar.DisposeAsync().AsTask().Wait(TimeSpan.FromSeconds(3)))
                {
                    _log.Warn("MCP service registration did not stop within 3 seconds.");
                }
            }
        }
        catch (Exception exception)
        {
            _log.Warn("MCP service registration could not be stopped cleanly.", exception);
        }

        try
        {
            McpServerHost host = _host;
            _host = null;
            // The field is cleared first, so IsRunning and GetStatus report the host as gone while
            // it is still stopping. This blocks for up to 5 seconds more.
            if (host != null && !host.StopAsync().Wait(TimeSpan.FromSeconds(5)))
            {
                _log.Warn("MCP server did not stop within 5 seconds.");
            }
        }
        catch (Exception exception)
        {
            _log.Warn("MCP server could not be stopped cleanly.", exception);
        }
        finally
        {
            // The line only exists while serving: whoever ends serving leaves no line behind
            // and no held enumeration.
            try
            {
                // This runs in finally so the line is released even when stopping the host threw.
                // It needs _context still set to forget the session's held enumerations, so the
                // fields are cleared only afterwards.
                DisconnectCoupledClient();
            }
            catch (Exception exception)
            {
                _log.Warn("MCP: the coupling could not be released while stopping.", exception);
            }

            _context = null;
            _registry = null;
            _policy = null;
            // This is raised last, after the fields are cleared, so handlers see Off or Fault
            // rather than a half-stopped server.
            RaiseStatusChanged();
        }
    }

    /// <summary>
    /// The service registration changed: when it is lost, every service session is
    /// orphaned and is ended in the background, with failures contained there.
    /// </summary>
    private void ServiceRegistrar_Changed(object sender, EventArgs e)
    {
        McpServerHost host = _host;
        if (host != null)
        {
            // This compares exactly with false. After Stop the field is null, so the comparison is
            // false and no sessions are ended here.
            if (_serviceRegistrar?.IsRegistered == false)
            {
                // Fire-and-forget; EndServiceSessionsSafelyAsync catches its own failures.
                _ = EndServiceSessionsSafelyAsync(host);
            }
        }

        RaiseStatusChanged();
    }

    private async Task EndServiceSessionsSafelyAsync(McpServerHost host)
    {
        try
        {
            // ConfigureAwait(false) means the continuation does not return to the caller's
            // context.
            await host.EndServiceSessionsAsync().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _log?.Warn("MCP: could not end the service sessions after the registration was lost.", exception);
        }
    }

    /// <summary>
    /// The coupled client changed (taken, unpinned, the pin cut): the service is told whether
    /// this instance is taken. Guarded — a failing update must never break the coupling toggle.
    /// </summary>
    private void PinGate_CoupledChanged(object sender, EventArgs e)
    {
        try
        {
            _serviceRegistrar?.UpdateCoupled(PinGate.HolderSessionId != null);
        }
        catch (Exception exception)
        {
            _log.Warn("MCP service could not be told whether this instance is taken.", exception);
        }
    }

    /// <summary>
    /// Forwards the registrar's request to the status bar — on the engine's connection
    /// thread. Guarded: a failing handler must not break the request round trip.
    /// </summary>
    private void ServiceRegistrar_SelectionRequested(object sender, McpSelectionRequestedEventArgs e)
    {
        try
        {
            SelectionRequested?.Invoke(this, e);
        }
        catch (Exception exception)
        {
            _log.Warn("A handler of an MCP instance selection request failed.", exception);
        }
    }

    /// <summary>
    /// Forwards the withdrawn selection request (<see cref="McpSelectionEndedEventArgs"/>) to
    /// the status bar — on the engine's connection thread, with the same containment as the
    /// request itself.
    /// </summary>
    private void ServiceRegistrar_SelectionEnded(object sender, McpSelectionEndedEventArgs e)
    {
        try
        {
            SelectionEnded?.Invoke(this, e);
        }
        catch (Exception exception)
        {
            _log.Warn("A handler of an MCP instance selection end failed.", exception);
        }
    }

    private void RaiseToolCallFinished(McpToolActivity activity)
    {
        try
        {
            ToolCallFinished?.Invoke(this, activity);
        }
        catch (Exception exception)
        {
            _log.Warn("A handler of the MCP tool activity failed.", exception);
        }
    }

    /// <summary>
    /// Start / later complement / current project title (OAX.MCP.1): project switching does
    /// not restart the host, so the descriptor is rewritten as well.
    /// </summary>
    private void PublishDescriptor()
    {
        // Stored before publishing, so RefreshDescriptor compares against the title actually
        // published. Callers must ensure _registry and _host are set.
        _publishedTitle = _window.ProjectController?.Project?.ProjectName;
        _registry.Publish(new McpInstanceDescriptor
        {
            Endpoint = _host.Endpoint,
            PipeName = _pipeName,
            ProcessId = Environment.ProcessId,
            ProcessName = OwnProcessName,
            MachineName = Environment.MachineName,
            AppName = ServerName,
            AppVersion = Application.ApplicationVersion,
            Title = _publishedTitle,
            StartedUtc = _processStartedUtc,
        });
    }

    /// <summary>Best known start time of THIS process (falls back to "now" on failure).</summary>
    private static DateTime GetProcessStartUtc()
    {
        try
        {
            using var process = Process.GetCurrentProcess();
            return process.StartTime.ToUniversalTime();
        }
        catch (Exception)
        {
            // A fallback from the static initializer, so it is the time of first use of this
            // class, not the process start.
            return DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Path of the MCP bridge helper next to the application's executable, as clients are
    /// told to configure it.
    /// </summary>
    private static string GetBridgePath()
    {
        try
        {
            // If the base directory cannot be combined, the bare file name is reported instead.
            return Path.Combine(AppContext.BaseDirectory, "OpenAnalyzerX_McpBridge.exe");
        }
        catch
        {
            return "OpenAnalyzerX_McpBridge.exe";
        }
    }
}
