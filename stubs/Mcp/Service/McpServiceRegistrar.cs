// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: the registration at the external MCP service.
//
// The MCP service itself is not part of this program. The registrar tries the service's local pipe
// (McpServiceRegistrarOptions.ServicePipeName; no fixed host, no default) once and briefly; when nothing
// answers, this instance stays unregistered and the direct pipe path alone serves clients.
// When a service answers, the two talk in JSON lines (one object per line, "type" says what it is):
//   to the service:   {"type":"register","server","display","title","pipe","maxSessions","processId"}
//                     {"type":"title","title"}   {"type":"coupled","coupled":true|false}
//                     {"type":"activate","requestId"}
//   from the service: {"type":"registered","instanceId"}   (answer to register, within 3 seconds)
//                     {"type":"selectionRequested","requestId","expiresInSeconds","client","modelHosting"}
//                     {"type":"selectionEnded","requestId"}
//                     {"type":"activated","requestId","outcome":"activated"|"tooLate"|"failed"}
// The registration lasts as long as the connection. Sessions the service relays connect to this
// instance's pipe like any client and introduce themselves with the service's name (ServerName).
#nullable enable
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using dorvitec.Mcp.Server.Hosting;
using dorvitec.Mcp.Server.Logging;

namespace dorvitec.Mcp.Server.Service;

/// <summary>How a "stand by as target application" answer ended.</summary>
public enum McpSelectionOutcome
{
    Activated,
    TooLate,
    Failed,
}

/// <summary>Who asks to be switched into this instance.</summary>
public sealed class McpSelectionOrigin
{
    /// <summary>The client program.</summary>
    public string? Client { get; init; }

    /// <summary>Where its model runs.</summary>
    public string? ModelHosting { get; init; }
}

/// <summary>The service asks whether this instance takes over as the client's target.</summary>
public sealed class McpSelectionRequestedEventArgs : EventArgs
{
    public string RequestId { get; init; } = string.Empty;

    /// <summary>How long the request stands.</summary>
    public int ExpiresInSeconds { get; init; }

    public McpSelectionOrigin? Origin { get; init; }
}

/// <summary>A selection request ended without an answer from this instance.</summary>
public sealed class McpSelectionEndedEventArgs : EventArgs
{
    public string RequestId { get; init; } = string.Empty;
}

/// <summary>What the registrar announces to the service.</summary>
public sealed class McpServiceRegistrarOptions
{
    /// <summary>Name of the service (its sessions introduce themselves with it).</summary>
    public string? ServerName { get; init; }

    /// <summary>How this instance is shown at the service.</summary>
    public string? Display { get; init; }

    /// <summary>What this instance shows (the open project).</summary>
    public string? Title { get; init; }

    /// <summary>This instance's own pipe, which the service relays its sessions to.</summary>
    public string? ChannelPipeName { get; init; }

    public int MaxSessions { get; init; }

    /// <summary>The service's pipe. Empty: no registration.</summary>
    public string? ServicePipeName { get; init; }
}

/// <summary>Registers this instance at the MCP service, when one answers on its pipe.</summary>
public sealed class McpServiceRegistrar : IMcpAttachSource, IAsyncDisposable
{
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan ActivateTimeout = TimeSpan.FromSeconds(10);

    private readonly McpServiceRegistrarOptions _options;
    private readonly IMcpLog? _log;
    private readonly CancellationTokenSource _stopping = new();
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly ConcurrentDictionary<string, TaskCompletionSource<McpSelectionOutcome>> _activations =
        new(StringComparer.Ordinal);
    private NamedPipeClientStream? _pipe;
    private StreamWriter? _writer;
    private Task? _run;
    private string? _title;
    private volatile bool _registered;
    private volatile bool _serviceReached;
    private volatile string? _displayInstanceId;

    public McpServiceRegistrar(McpServiceRegistrarOptions options, IMcpLog? log)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _log = log;
        _title = options.Title;
    }

    /// <summary>Whether this instance is registered at the service right now.</summary>
    public bool IsRegistered => _registered;

    /// <summary>Name of the service.</summary>
    public string? ServerName => _options.ServerName;

    /// <summary>The id the service shows for this instance, or <c>null</c> while unregistered.</summary>
    public string? DisplayInstanceId => _displayInstanceId;

    /// <summary>Raised when the registration came or went (on the registrar's thread).</summary>
    public event EventHandler? Changed;

    public event EventHandler<McpSelectionRequestedEventArgs>? SelectionRequested;

    public event EventHandler<McpSelectionEndedEventArgs>? SelectionEnded;

    /// <summary>Tries the service in the background; a second call does nothing.</summary>
    public void Start()
    {
        if (_run != null) return;
        _run = Task.Run(() => RunAsync(_stopping.Token));
    }

    /// <inheritdoc />
    public bool IsServiceClient(string? clientName) =>
        _serviceReached && !string.IsNullOrEmpty(clientName) &&
        string.Equals(clientName, _options.ServerName, StringComparison.OrdinalIgnoreCase);

    /// <summary>Answers a selection request: this instance stands by as the target.</summary>
    public async Task<McpSelectionOutcome> ActivateAsTargetAsync(string requestId)
    {
        if (!_registered || string.IsNullOrEmpty(requestId)) return McpSelectionOutcome.Failed;
        var answer = new TaskCompletionSource<McpSelectionOutcome>(TaskCreationOptions.RunContinuationsAsynchronously);
        _activations[requestId] = answer;
        try
        {
            if (!await SendAsync(new JsonObject { ["type"] = "activate", ["requestId"] = requestId }).ConfigureAwait(false))
            {
                return McpSelectionOutcome.Failed;
            }
            return await answer.Task.WaitAsync(ActivateTimeout).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            _log?.Warn($"MCP service: no answer to the activation of request {requestId}.");
            return McpSelectionOutcome.Failed;
        }
        finally
        {
            _activations.TryRemove(requestId, out _);
        }
    }

    /// <summary>Tells the service the shown title (the open project).</summary>
    public void UpdateTitle(string? title)
    {
        _title = title;
        _ = SendAsync(new JsonObject { ["type"] = "title", ["title"] = title });
    }

    /// <summary>Tells the service whether a client holds this instance.</summary>
    public void UpdateCoupled(bool coupled) =>
        _ = SendAsync(new JsonObject { ["type"] = "coupled", ["coupled"] = coupled });

    public async ValueTask DisposeAsync()
    {
        _stopping.Cancel();
        _pipe?.Dispose();
        if (_run != null)
        {
            try { await _run.ConfigureAwait(false); } catch { /* logged in RunAsync */ }
        }
    }

    private async Task RunAsync(CancellationToken ct)
    {
        string? pipeName = _options.ServicePipeName;
        if (string.IsNullOrWhiteSpace(pipeName))
        {
            _log?.Info("MCP service: no service pipe is configured; this instance stays unregistered.");
            return;
        }
        var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        try
        {
            using (var connect = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                connect.CancelAfter(ConnectTimeout);
                await pipe.ConnectAsync(connect.Token).ConfigureAwait(false);
            }
            _pipe = pipe;
            _writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(pipe, Encoding.UTF8);

            await SendAsync(new JsonObject
            {
                ["type"] = "register",
                ["server"] = _options.ServerName,
                ["display"] = _options.Display,
                ["title"] = _title,
                ["pipe"] = _options.ChannelPipeName,
                ["maxSessions"] = _options.MaxSessions,
                ["processId"] = Environment.ProcessId,
            }, force: true).ConfigureAwait(false);

            string? first;
            using (var answer = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                answer.CancelAfter(AnswerTimeout);
                first = await reader.ReadLineAsync(answer.Token).ConfigureAwait(false);
            }
            JsonObject? registered = Parse(first);
            if (registered == null || (string?)registered["type"] != "registered")
            {
                _log?.Info($"MCP service at pipe '{pipeName}' did not confirm the registration; this instance stays unregistered.");
                return;
            }
            _displayInstanceId = (string?)registered["instanceId"];
            _serviceReached = true;
            _registered = true;
            _log?.Info($"MCP service: registered at '{pipeName}' as {_displayInstanceId}.");
            RaiseChanged();

            string? line;
            while ((line = await reader.ReadLineAsync(ct).ConfigureAwait(false)) != null)
            {
                Dispatch(Parse(line));
            }
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            _log?.Info($"MCP service: nothing answers at pipe '{pipeName}'; this instance stays unregistered (the direct path is available).");
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            _log?.Info($"MCP service at pipe '{pipeName}' is not reachable ({ex.Message}); this instance stays unregistered.");
        }
        catch (Exception)
        {
            // Disposed.
        }
        finally
        {
            _pipe = null;
            _writer = null;
            await pipe.DisposeAsync().ConfigureAwait(false);
            foreach (var activation in _activations.Values) activation.TrySetResult(McpSelectionOutcome.Failed);
            if (_registered)
            {
                _registered = false;
                _displayInstanceId = null;
                _log?.Warn("MCP service: the registration was lost.");
                RaiseChanged();
            }
        }
    }

    private void Dispatch(JsonObject? message)
    {
        if (message == null) return;
        string requestId = (string?)message["requestId"] ?? string.Empty;
        try
        {
            switch ((string?)message["type"])
            {
                case "selectionRequested":
                    SelectionRequested?.Invoke(this, new McpSelectionRequestedEventArgs
                    {
                        RequestId = requestId,
                        ExpiresInSeconds = (int?)message["expiresInSeconds"] ?? 0,
                        Origin = new McpSelectionOrigin
                        {
                            Client = (string?)message["client"],
                            ModelHosting = (string?)message["modelHosting"],
                        },
                    });
                    break;
                case "selectionEnded":
                    SelectionEnded?.Invoke(this, new McpSelectionEndedEventArgs { RequestId = requestId });
                    break;
                case "activated":
                    if (_activations.TryGetValue(requestId, out var answer))
                    {
                        answer.TrySetResult((string?)message["outcome"] switch
                        {
                            "activated" => McpSelectionOutcome.Activated,
                            "tooLate" => McpSelectionOutcome.TooLate,
                            _ => McpSelectionOutcome.Failed,
                        });
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            _log?.Warn("MCP service: a message of the service could not be handled.", ex);
        }
    }

    private async Task<bool> SendAsync(JsonObject message, bool force = false)
    {
        StreamWriter? writer = _writer;
        if (writer == null || (!force && !_registered)) return false;
        await _writeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            await writer.WriteLineAsync(message.ToJsonString()).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            _log?.Warn("MCP service: a message to the service could not be sent.", ex);
            return false;
        }
        finally
        {
            _writeLock.Release();
        }
    }

    private static JsonObject? Parse(string? line)
    {
        if (string.IsNullOrWhiteSpace(line)) return null;
        try
        {
            return JsonNode.Parse(line) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private void RaiseChanged()
    {
        try
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _log?.Warn("MCP service: a handler of the registration change failed.", ex);
        }
    }
}
