// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: the host. Every connection the listener
// accepts is one session, served by a ModelContextProtocol McpServer over a StreamServerTransport;
// tools/list and tools/call go to the options' IMcpToolProvider (contract in IMcpToolProvider.cs),
// user prompts go out as elicitation requests to the client of the asking session.
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using dorvitec.Mcp.Server.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace dorvitec.Mcp.Server.Hosting;

/// <summary>The MCP server: accepts sessions on the listener and serves the tool provider to them.</summary>
public sealed class McpServerHost : IMcpUserPrompt, IMcpCallQueue, IAsyncDisposable
{
    private static readonly JsonElement EmptyObject = JsonDocument.Parse("{}").RootElement.Clone();

    /// <summary>The session and request-bound server of the tool call running in this async flow.</summary>
    private static readonly AsyncLocal<CallScope?> CurrentCall = new();

    private sealed record CallScope(string SessionId, McpServer Server);

    private readonly McpServerHostOptions _options;
    private readonly IMcpLog? _log;
    private readonly ConcurrentDictionary<string, Session> _sessions = new(StringComparer.Ordinal);
    private readonly object _gate = new();
    private CancellationTokenSource? _stopping;
    private Task? _acceptLoop;
    private volatile bool _running;

    // The call queue: while _holds > 0, _open is an unfinished task that tool calls wait for.
    private readonly object _queueLock = new();
    private int _holds;
    private TaskCompletionSource _open = NewOpenGate();

    public McpServerHost(McpServerHostOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        if (options.ToolProvider == null) throw new ArgumentException("A tool provider is required.", nameof(options));
        if (options.Listener == null) throw new ArgumentException("A listener is required.", nameof(options));
        _log = options.Log;
    }

    /// <summary>Whether the host accepts sessions.</summary>
    public bool IsRunning => _running;

    /// <summary>The address clients connect to (the listener's).</summary>
    public string Endpoint => _options.Listener.Endpoint;

    /// <summary>Starts accepting sessions in the background. A second call while running does nothing.</summary>
    public void Start()
    {
        lock (_gate)
        {
            if (_running) return;
            _stopping = new CancellationTokenSource();
            _running = true;
            CancellationToken token = _stopping.Token;
            _acceptLoop = Task.Run(() => AcceptLoopAsync(token));
        }
    }

    /// <summary>Stops accepting, ends every session and waits until they are gone.</summary>
    public async Task StopAsync()
    {
        Task? acceptLoop;
        lock (_gate)
        {
            _running = false;
            _stopping?.Cancel();
            acceptLoop = _acceptLoop;
            _acceptLoop = null;
        }
        if (acceptLoop != null)
        {
            try { await acceptLoop.ConfigureAwait(false); } catch { /* logged in the loop */ }
        }
        try
        {
            await _options.Listener.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _log?.Warn("MCP: the listener could not be closed.", ex);
        }
        await EndSessionsAsync(_sessions.Values.ToList()).ConfigureAwait(false);
    }

    public ValueTask DisposeAsync() => new(StopAsync());

    /// <summary>The client of the session ("name version"), or <c>null</c> when unknown.</summary>
    public string? DescribeClient(string sessionId)
    {
        if (sessionId == null || !_sessions.TryGetValue(sessionId, out Session? session)) return null;
        return session.DescribeClient();
    }

    /// <summary>Whether the session came through the MCP service.</summary>
    public bool IsSessionViaService(string sessionId) =>
        sessionId != null && _sessions.TryGetValue(sessionId, out Session? session) && session.ViaService;

    /// <summary>How many sessions are open, of how many allowed, and how many came through the service.</summary>
    public McpSessionSummary DescribeSessions()
    {
        List<Session> sessions = _sessions.Values.ToList();
        return new McpSessionSummary(sessions.Count, _options.Limits.MaxSessions, sessions.Count(s => s.ViaService));
    }

    /// <summary>Ends every session that came through the service (the registration was lost).</summary>
    public Task EndServiceSessionsAsync() =>
        EndSessionsAsync(_sessions.Values.Where(s => s.ViaService).ToList());

    // -------------------------------------------------------------------------------------------
    // Accepting and serving sessions
    // -------------------------------------------------------------------------------------------

    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                Stream stream = await _options.Listener.AcceptAsync(ct).ConfigureAwait(false);
                if (_sessions.Count >= _options.Limits.MaxSessions)
                {
                    _log?.Warn($"MCP: a connection was refused, the session limit ({_options.Limits.MaxSessions}) is reached.");
                    await stream.DisposeAsync().ConfigureAwait(false);
                    continue;
                }
                var session = new Session(Guid.NewGuid().ToString("N"), stream, _options.AttachSource, ct);
                _sessions[session.Id] = session;
                session.Run = Task.Run(() => ServeSessionAsync(session));
                _log?.Info($"MCP session {session.Id} opened.");
                RaiseSessionsChanged();
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // StopAsync.
        }
        catch (Exception ex)
        {
            _running = false;
            _log?.Error("MCP: the listener stopped.", ex);
            try
            {
                _options.ListenerStopped?.Invoke(ex);
            }
            catch (Exception handlerEx)
            {
                _log?.Warn("MCP: a handler of the listener stop failed.", handlerEx);
            }
        }
    }

    private async Task ServeSessionAsync(Session session)
    {
        CancellationToken ct = session.Ending.Token;
        try
        {
            var transport = new StreamServerTransport(session.Stream, session.Stream, _options.ServerName);
            McpServer server = McpServer.Create(transport, BuildServerOptions(session));
            session.Server = server;
            Task keepAlive = KeepAliveAsync(session);
            try
            {
                await server.RunAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                session.Ending.Cancel();
                try { await keepAlive.ConfigureAwait(false); } catch { /* ends with the session */ }
                await server.DisposeAsync().ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Ended by the host.
        }
        catch (IOException)
        {
            // The client went away.
        }
        catch (Exception ex)
        {
            _log?.Warn($"MCP session {session.Id} ended with a fault.", ex);
        }
        finally
        {
            session.Ending.Cancel();
            try { await session.Stream.DisposeAsync().ConfigureAwait(false); } catch { /* already closed */ }
            _sessions.TryRemove(session.Id, out _);
            _log?.Info($"MCP session {session.Id} closed ({session.DescribeClient() ?? "unknown client"}).");
            try
            {
                _options.SessionClosed?.Invoke(session.Id);
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP: cleaning up after session {session.Id} failed.", ex);
            }
            RaiseSessionsChanged();
        }
    }

    private McpServerOptions BuildServerOptions(Session session)
    {
        string? instructions = null;
        try
        {
            instructions = _options.Instructions?.Invoke();
        }
        catch (Exception ex)
        {
            _log?.Warn("MCP: the server instructions could not be built.", ex);
        }
        return new McpServerOptions
        {
            ServerInfo = new Implementation { Name = _options.ServerName, Version = _options.ServerVersion ?? "1.0" },
            ServerInstructions = instructions,
            Capabilities = new ServerCapabilities { Tools = new ToolsCapability() },
            Handlers = new McpServerHandlers
            {
                ListToolsHandler = (request, ct) =>
                {
                    session.RequestServer = request.Server;
                    return ListToolsAsync(session);
                },
                CallToolHandler = (request, ct) => CallToolAsync(session, request, ct),
            },
        };
    }

    private static McpToolCallContext ContextOf(Session session) => new() { SessionId = session.Id };

    private ValueTask<ListToolsResult> ListToolsAsync(Session session)
    {
        IReadOnlyList<McpToolDefinition> definitions = _options.ToolProvider.ListTools(ContextOf(session));
        var tools = new List<Tool>(definitions.Count);
        foreach (McpToolDefinition definition in definitions)
        {
            var tool = new Tool { Name = definition.Name, Description = definition.Description };
            if (definition.InputSchema is JsonElement schema) tool.InputSchema = schema;
            if (definition.ReadOnly is bool readOnly) tool.Annotations = new ToolAnnotations { ReadOnlyHint = readOnly };
            tools.Add(tool);
        }
        return ValueTask.FromResult(new ListToolsResult { Tools = tools });
    }

    private async ValueTask<CallToolResult> CallToolAsync(
        Session session, RequestContext<CallToolRequestParams> context, CancellationToken requestCt)
    {
        // Prompts asked while this call runs go out bound to this request (AsyncLocal flows with the
        // call's awaits), which newer protocol versions need to reach the calling client.
        session.RequestServer = context.Server;
        CurrentCall.Value = new CallScope(session.Id, context.Server);
        CallToolRequestParams? request = context.Params;
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(requestCt, session.Ending.Token);
        CancellationToken ct = linked.Token;
        string toolName = request?.Name ?? string.Empty;

        // A held queue (a question to the user is open) lets no new call through until it opens.
        await WaitForOpenQueueAsync(ct).ConfigureAwait(false);

        McpToolResult result;
        try
        {
            result = await _options.ToolProvider
                .CallToolAsync(toolName, ArgumentsOf(request), ContextOf(session), ct)
                .ConfigureAwait(false)
                ?? McpToolResult.Failed($"The tool '{toolName}' returned no result.");
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            _log?.Warn($"MCP tool '{toolName}' failed in session {session.Id}.", ex);
            result = McpToolResult.Failed(ex.Message);
        }

        var answer = new CallToolResult
        {
            Content = [new TextContentBlock { Text = result.Text ?? string.Empty }],
            IsError = result.IsError,
        };
        long payloadBytes = Encoding.UTF8.GetByteCount(result.Text ?? string.Empty);
        try
        {
            _options.ActivityObserver?.Invoke(new McpToolActivity
            {
                SessionId = session.Id,
                ToolName = toolName,
                DataClass = result.DataClass,
                Outcome = result.Outcome,
                PayloadBytes = payloadBytes,
            });
        }
        catch (Exception ex)
        {
            _log?.Warn("MCP: the tool activity observer failed.", ex);
        }
        return answer;
    }

    private static JsonElement ArgumentsOf(CallToolRequestParams? request)
    {
        if (request?.Arguments == null || request.Arguments.Count == 0) return EmptyObject;
        return JsonSerializer.SerializeToElement(request.Arguments);
    }

    /// <summary>Pings the client; a client that misses <see cref="McpLimits.MaxMissedPings"/> in a row is ended.</summary>
    private async Task KeepAliveAsync(Session session)
    {
        TimeSpan interval = _options.Limits.KeepAlivePingInterval;
        if (interval <= TimeSpan.Zero) return;
        CancellationToken ct = session.Ending.Token;
        int missed = 0;
        while (!ct.IsCancellationRequested)
        {
            await Task.Delay(interval, ct).ConfigureAwait(false);
            McpServer? server = session.Server;
            if (server == null) continue;
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct);
            wait.CancelAfter(interval);
            try
            {
                await server.SendRequestAsync(new JsonRpcRequest { Method = RequestMethods.Ping }, wait.Token)
                    .ConfigureAwait(false);
                missed = 0;
            }
            catch (McpProtocolException)
            {
                // The client answered, if with an error.
                missed = 0;
            }
            catch (Exception) when (!ct.IsCancellationRequested)
            {
                missed++;
                if (missed >= Math.Max(1, _options.Limits.MaxMissedPings))
                {
                    _log?.Warn($"MCP session {session.Id} ended: its client missed {missed} pings.");
                    session.Ending.Cancel();
                    return;
                }
            }
        }
    }

    private async Task EndSessionsAsync(List<Session> sessions)
    {
        foreach (Session session in sessions)
        {
            session.Ending.Cancel();
        }
        foreach (Session session in sessions)
        {
            try
            {
                if (session.Run != null) await session.Run.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP session {session.Id} did not end cleanly.", ex);
            }
        }
    }

    private void RaiseSessionsChanged()
    {
        try
        {
            _options.SessionsChanged?.Invoke();
        }
        catch (Exception ex)
        {
            _log?.Warn("MCP: a handler of the session change failed.", ex);
        }
    }

    // -------------------------------------------------------------------------------------------
    // IMcpCallQueue
    // -------------------------------------------------------------------------------------------

    private static TaskCompletionSource NewOpenGate()
    {
        var open = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        open.SetResult();
        return open;
    }

    /// <inheritdoc />
    public IDisposable HoldForUserChoice()
    {
        lock (_queueLock)
        {
            if (_holds++ == 0)
            {
                _open = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }
        return new QueueHold(this);
    }

    private void ReleaseHold()
    {
        lock (_queueLock)
        {
            if (--_holds == 0)
            {
                _open.TrySetResult();
            }
        }
    }

    private Task WaitForOpenQueueAsync(CancellationToken ct)
    {
        Task open;
        lock (_queueLock)
        {
            open = _open.Task;
        }
        return open.IsCompleted ? Task.CompletedTask : open.WaitAsync(ct);
    }

    private sealed class QueueHold(McpServerHost host) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _released, 1) == 0) host.ReleaseHold();
        }
    }

    // -------------------------------------------------------------------------------------------
    // IMcpUserPrompt: elicitation requests to the client of the asking session
    // -------------------------------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<McpPromptAnswer> AskForTextAsync(string sessionId, McpTextPrompt prompt, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        var request = new ElicitRequestParams
        {
            Message = prompt.Message,
            RequestedSchema = new ElicitRequestParams.RequestSchema
            {
                Properties = new Dictionary<string, ElicitRequestParams.PrimitiveSchemaDefinition>
                {
                    [prompt.FieldName] = new ElicitRequestParams.StringSchema
                    {
                        Title = prompt.FieldTitle,
                        Description = prompt.FieldDescription,
                        MinLength = prompt.MinLength,
                        MaxLength = prompt.MaxLength,
                    },
                },
                Required = [prompt.FieldName],
            },
        };
        (McpPromptOutcome outcome, ElicitResult? result) = await ElicitAsync(sessionId, request, null, ct)
            .ConfigureAwait(false);
        if (outcome != McpPromptOutcome.Confirmed) return new McpPromptAnswer { Outcome = outcome };

        string? value = null;
        if (result?.Content != null && result.Content.TryGetValue(prompt.FieldName, out JsonElement field))
        {
            value = field.ValueKind == JsonValueKind.String ? field.GetString() : field.GetRawText();
        }
        return value == null
            ? new McpPromptAnswer { Outcome = McpPromptOutcome.Cancelled }
            : new McpPromptAnswer { Outcome = McpPromptOutcome.Confirmed, Value = value };
    }

    /// <inheritdoc />
    public async Task<McpPromptAnswer> AskForConfirmationAsync(
        string sessionId, McpConfirmationPrompt prompt, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        var request = new ElicitRequestParams
        {
            Message = prompt.Message,
            RequestedSchema = new ElicitRequestParams.RequestSchema
            {
                Properties = new Dictionary<string, ElicitRequestParams.PrimitiveSchemaDefinition>(),
            },
        };
        (McpPromptOutcome outcome, _) = await ElicitAsync(sessionId, request, prompt.Deadline, ct).ConfigureAwait(false);
        return new McpPromptAnswer { Outcome = outcome };
    }

    private async Task<(McpPromptOutcome, ElicitResult?)> ElicitAsync(
        string sessionId, ElicitRequestParams request, TimeSpan? deadline, CancellationToken ct)
    {
        if (sessionId == null || !_sessions.TryGetValue(sessionId, out Session? session) || session.Server == null)
        {
            return (McpPromptOutcome.Unavailable, null);
        }
        // Bound to the calling request when asked from inside this session's tool call, else to the
        // session's latest request, else to the session itself.
        CallScope? call = CurrentCall.Value;
        McpServer server = call != null && call.SessionId == sessionId
            ? call.Server
            : session.RequestServer ?? session.Server;
        if (server.ClientCapabilities?.Elicitation == null)
        {
            _log?.Warn($"MCP session {sessionId}: the client cannot ask its user (no elicitation support).");
            return (McpPromptOutcome.Unavailable, null);
        }

        using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct, session.Ending.Token);
        if (deadline is TimeSpan limit && limit > TimeSpan.Zero) wait.CancelAfter(limit);
        try
        {
            ElicitResult result = await server.ElicitAsync(request, wait.Token).ConfigureAwait(false);
            McpPromptOutcome outcome = result.Action switch
            {
                "accept" => McpPromptOutcome.Confirmed,
                "decline" => McpPromptOutcome.Declined,
                _ => McpPromptOutcome.Cancelled,
            };
            return (outcome, result);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return (session.Ending.IsCancellationRequested ? McpPromptOutcome.Unavailable : McpPromptOutcome.TimedOut, null);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log?.Warn($"MCP session {sessionId}: asking the user failed.", ex);
            return (McpPromptOutcome.Failed, null);
        }
    }

    /// <summary>One connection, served as one MCP session.</summary>
    private sealed class Session(string id, Stream stream, IMcpAttachSource? attachSource, CancellationToken hostStopping)
    {
        private int _viaService = -1;

        public string Id { get; } = id;

        public Stream Stream { get; } = stream;

        /// <summary>Cancelled when the session is to end (host stop, missed pings, service lost).</summary>
        public CancellationTokenSource Ending { get; } = CancellationTokenSource.CreateLinkedTokenSource(hostStopping);

        public McpServer? Server { get; set; }

        /// <summary>The server bound to the session's latest request (carries the client's capabilities).</summary>
        public McpServer? RequestServer { get; set; }

        public Task? Run { get; set; }

        /// <summary>
        /// Whether the client came through the service: decided once, as soon as the client has
        /// introduced itself (its name tells the attach source).
        /// </summary>
        public bool ViaService
        {
            get
            {
                if (_viaService < 0)
                {
                    Implementation? client = Server?.ClientInfo;
                    if (client == null) return false;
                    _viaService = attachSource?.IsServiceClient(client.Name) == true ? 1 : 0;
                }
                return _viaService == 1;
            }
        }

        public string? DescribeClient()
        {
            Implementation? client = Server?.ClientInfo;
            if (client == null) return null;
            return string.IsNullOrEmpty(client.Version) ? client.Name : $"{client.Name} {client.Version}";
        }
    }
}
