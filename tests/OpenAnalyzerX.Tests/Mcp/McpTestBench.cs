/*
 * Runs the MCP server host in-process on a uniquely named pipe and connects clients to it, so
 * tests can call tools end to end. McpTestBench builds a project, parses the egress policy from
 * the data-class string, and wires a TestContext, a fixed list of tool providers and the tool
 * registry into the host, which it starts in the constructor. Clients answer the server's
 * questions with the Answer value and record each question. TestContext serves the real project,
 * policy and pin gate, puts approvals to the client through the host, and returns fixed, empty or
 * unsupported results for everything else.
 */
using System.IO.Pipes;
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;
using dorvitec.Mcp.Server.Hosting;
using dorvitec.Mcp.Server.Logging;
using dorvitec.Mcp.Server.Transport;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using OAXMcpTools;
using OAXMcpTools.Providers;
using OpenAnalyzerX.Tests.ApplicationLogic;

namespace OpenAnalyzerX.Tests.Mcp;

/// <summary>
/// The MCP engine on a loopback named pipe with the real registry, providers, pin gate and policy,
/// over a test context that holds a real project; a client from the MCP package talks to it.
/// </summary>
public sealed class McpTestBench : IAsyncDisposable
{
    /// <summary>
    /// Creates the project and the files the tests write; disposed last in DisposeAsync.
    /// </summary>
    private readonly TestProjectBuilder _builder = new();
    /// <summary>
    /// Pipes and clients opened by ConnectAsync are kept here so DisposeAsync can close them.
    /// </summary>
    private readonly List<NamedPipeClientStream> _pipes = new();
    private readonly List<McpClient> _clients = new();

    public Project Project { get; }
    public OaxMcpPinGate PinGate { get; } = new();
    public TestContext Context { get; }
    public McpServerHost Host { get; }
    /// <summary>
    /// The GUID in N form makes the pipe name unique per bench, so benches running at the same time
    /// do not share a pipe.
    /// </summary>
    public string PipeName { get; } = "oax-test-" + Guid.NewGuid().ToString("N");

    /// <summary>What the client's user answers to a question: "accept", "decline" or "cancel".</summary>
    public string Answer { get; set; } = "accept";

    /// <summary>The questions the client's user was asked.</summary>
    public List<string> Questions { get; } = new();

    public McpTestBench(string allowedDataClasses, OaxReleaseLevel levels = OaxReleaseLevel.All)
    {
        Project = _builder.NewProject();
        var policy = OaxEgressPolicy.Parse(allowedDataClasses, out _);
        // Host is passed as a lambda because it is assigned only below; the context reads it when
        // it asks for approval, after the constructor has finished, and the host serves as the
        // prompt.
        Context = new TestContext(Project, policy, PinGate, levels, () => Host);

        var providers = new List<IOaxSubToolProvider>
        {
            new InstanceInfoToolProvider(Context), new SessionToolProvider(Context), new ConceptDocsToolProvider(Context),
            new AppDocsToolProvider(Context), new AppStoreToolProvider(Context), new ProjectStructureToolProvider(Context),
            new ProjectEditToolProvider(Context), new ProjectViewToolProvider(Context), new ColumnStatisticsToolProvider(Context),
            new ProjectExecutionToolProvider(Context), new ResourcePoolToolProvider(Context), new AppSourceToolProvider(Context),
        };
        // firstCallBriefing is off, so tool results are not preceded by a briefing on the first
        // call.
        var registry = new OaxToolRegistry(Context, policy, null, providers, firstCallBriefing: false);

        // The listener uses the same pipe name that ConnectAsync opens.
        Host = new McpServerHost(new McpServerHostOptions
        {
            ServerName = "openAnalyzerX",
            ToolProvider = registry,
            Listener = new NamedPipeTransportListener(PipeName, 4),
            Instructions = () => OaxMcpPrimer.BuildInstructions(policy, null),
            SessionClosed = sessionId =>
            {
                // When a session closes, both the pin gate and the registry drop what they hold
                // for that session id.
                PinGate.ForgetSession(sessionId);
                registry.ForgetSession(sessionId);
            },
        });
        // Started in the constructor, so the pipe server is listening before any client connects.
        Host.Start();
    }

    public string WriteFile(string name, string content) => _builder.WriteFile(name, content);

    public async Task<McpClient> ConnectAsync()
    {
        // '.' is the local machine; the asynchronous option lets connect, read and write be
        // awaited.
        var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Waits up to 5000 ms for the server end and throws TimeoutException if it does not
        // appear.
        await pipe.ConnectAsync(5000);
        _pipes.Add(pipe);

        // Declaring the elicitation capability lets the server put questions to this client.
        var options = new McpClientOptions
        {
            ClientInfo = new Implementation { Name = "test-client", Version = "1.0" },
            Capabilities = new ClientCapabilities { Elicitation = new ElicitationCapability() },
            Handlers = new McpClientHandlers
            {
                ElicitationHandler = (request, ct) =>
                {
                    // Questions can arrive from several clients or concurrent calls, so adding to
                    // the shared list is locked.
                    lock (Questions)
                    {
                        // A null request or message is recorded as an empty string.
                        Questions.Add(request?.Message ?? string.Empty);
                    }
                    // Answer is read at each question, so a test can change it between calls.
                    return ValueTask.FromResult(new ElicitResult { Action = Answer });
                },
            },
        };

        // The one duplex pipe serves as both the input and the output stream.
        var client = await McpClient.CreateAsync(new StreamClientTransport(pipe, pipe, null), options, null);
        _clients.Add(client);
        return client;
    }

    /// <summary>
    /// Joins the text of all text blocks and ignores other content; an IsError of null counts as no
    /// error.
    /// </summary>
    public static async Task<(bool IsError, string Text)> CallAsync(McpClient client, string tool, Dictionary<string, object> arguments = null)
    {
        CallToolResult result = await client.CallToolAsync(tool, arguments ?? new Dictionary<string, object>());
        string text = string.Concat(result.Content.OfType<TextContentBlock>().Select(block => block.Text));
        return (result.IsError == true, text);
    }

    /// <summary>
    /// Clients close before their pipes, and the host stops only after every client is gone; the
    /// builder is disposed last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        foreach (McpClient client in _clients)
        {
            await client.DisposeAsync();
        }
        foreach (NamedPipeClientStream pipe in _pipes)
        {
            await pipe.DisposeAsync();
        }
        await Host.StopAsync();
        _builder.Dispose();
    }
}

/// <summary>
/// The host side of the tools for a test: a real project read and changed on the calling thread,
/// approvals put to the client through the engine's prompt. Stands where the main window's adapter
/// stands in the program.
/// </summary>
public sealed class TestContext : IOaxMcpContext
{
    private readonly Project _project;
    private readonly IOaxEgressPolicy _policy;
    private readonly OaxMcpPinGate _gate;
    private readonly OaxReleaseLevel _levels;
    private readonly Func<IMcpUserPrompt> _prompt;
    /// <summary>
    /// Serializes every project read and change made through BuildFromProjectAsync and
    /// MutateProjectAsync.
    /// </summary>
    private readonly object _projectGate = new();

    public TestContext(Project project, IOaxEgressPolicy policy, OaxMcpPinGate gate, OaxReleaseLevel levels, Func<IMcpUserPrompt> prompt)
    {
        _project = project;
        _policy = policy;
        _gate = gate;
        _levels = levels;
        _prompt = prompt;
    }

    public OaxIdHashHandler IdHashes { get; } = new(8);

    /// <summary>
    /// StructureAccess takes the consent state for structure data, which follows the policy.
    /// </summary>
    public Task<OaxInstanceInfo> GetInstanceInfoAsync(CancellationToken ct) =>
        Task.FromResult(new OaxInstanceInfo { Application = "openAnalyzerX (test)", Version = Application.ApplicationVersion, StructureAccess = GetConsentState(OaxDataClass.Structure).State });

    /// <summary>
    /// Always idle with no reason, so IsBusy is always false.
    /// </summary>
    public OaxActivity GetActivity(out string reason)
    {
        reason = null;
        return OaxActivity.Idle;
    }

    public bool IsBusy(out string reason) => GetActivity(out reason) != OaxActivity.Idle;

    public OaxRunSigns GetRunSigns() => new() { IsExecuting = global::ApplicationLogic.Tasks.ExecutionHeartbeat.IsExecuting };

    public OaxConsentState GetConsentState(OaxDataClass dataClass) =>
        _policy.IsAllowed(OaxDataClass.Structure) ? new OaxConsentState { State = "released" } : new OaxConsentState { State = "notConfigured" };

    /// <summary>
    /// Each data class is served exactly as far as the parsed policy allows it.
    /// </summary>
    public bool IsServed(OaxDataClass dataClass) => _policy.IsAllowed(dataClass);

    public void InvalidateNodeRegister() => IdHashes.InvalidateNodes();

    public bool IsSessionUnlocked(string sessionId) => _gate.IsSessionUnlocked(sessionId);

    public OaxUnlockResult TryUnlockSession(string sessionId, string pin) => _gate.TryUnlock(sessionId, pin);

    /// <summary>
    /// Always reports Withdrawn, so a session cannot pair by prompt here; it can only unlock with
    /// the pin through TryUnlockSession.
    /// </summary>
    public Task<OaxPinPromptResult> TryPairSessionByPromptAsync(string sessionId, CancellationToken ct) =>
        Task.FromResult((OaxPinPromptResult)OaxPinPromptState.Withdrawn);

    /// <summary>
    /// An unlocked session reads 'paired' even while the gate is locked, because that check comes
    /// first.
    /// </summary>
    public string DescribePairingState(string sessionId) =>
        _gate.IsSessionUnlocked(sessionId) ? "paired" : _gate.IsLocked ? "locked" : "required";

    public string DescribePinLocation() => "The pin is shown in the test.";

    public OaxRunThroughStoppedException TakeRunThroughEndNotice(string sessionId) => null;

    public string TakeRunThroughRunEndNotice(string sessionId) => null;

    public OaxRunThroughCloseResult CloseRunThroughPackage(string sessionId, out string endNotice)
    {
        endNotice = null;
        return OaxRunThroughCloseResult.NoPackage;
    }

    public void ForgetSession(string sessionId) { }

    public OaxConceptLibrary GetConceptLibrary() => null;

    public OaxAppDocLibrary GetAppDocLibrary() => null;

    public OaxAppDocumentation TryGetCuratedDocumentation(string globalId, string version) => null;

    /// <summary>
    /// The store is empty, and the id hashes are reset to an empty app list to match it.
    /// </summary>
    public Task<IReadOnlyList<BaseApp>> GetAppStoreSnapshotAsync(CancellationToken ct)
    {
        IdHashes.SetApps(Array.Empty<string>());
        return Task.FromResult<IReadOnlyList<BaseApp>>(Array.Empty<BaseApp>());
    }

    /// <summary>
    /// Resource pool, node runs and column statistics are unsupported here, so tools that need them
    /// fail.
    /// </summary>
    public Task<OaxResourcePoolSnapshot> GetResourcePoolAsync(CancellationToken ct) => throw new NotSupportedException();

    /// <summary>
    /// Runs build synchronously under the lock and returns a completed task. The node register is
    /// reused while its Version equals the project's NodeSetVersion and rebuilt otherwise; for
    /// example, the first call finds no register and builds one, a second call at the same version
    /// reuses it, and a call after the version changes builds a new one. The chosen register is
    /// stored and scoped for this call's ids.
    /// </summary>
    public Task<T> BuildFromProjectAsync<T>(Func<OaxProjectAccess, T> build, CancellationToken ct)
    {
        lock (_projectGate)
        {
            var register = IdHashes.Nodes is { } current && current.Version == _project.NodeSetVersion
                ? current
                : IdHashes.BuildNodeRegister(_project, _project.NodeSetVersion);
            IdHashes.SetNodes(register);

            return Task.FromResult(build(new OaxProjectAccess
            {
                Project = _project,
                Levels = _levels,
                Ids = IdHashes.CreateScope(register),
            }));
        }
    }

    /// <summary>
    /// Goes through the same locked path; a rename needs no follow-up, while a parameter change
    /// clears the node's results and properties.
    /// </summary>
    public Task<T> MutateProjectAsync<T>(Func<OaxProjectMutation, T> mutate, CancellationToken ct) =>
        BuildFromProjectAsync(access => mutate(new OaxProjectMutation
        {
            Access = access,
            AfterNodeRenamed = _ => true,
            AfterParametersChanged = node =>
            {
                node.ClearResults();
                node.ClearProperties();
                return true;
            },
        }), ct);

    /// <summary>
    /// Reads the target's display name under the project lock, then asks through the host prompt
    /// outside it with a 30 second deadline. The message is the quoted name followed by the
    /// subject, and a null target leaves the quotes empty. Confirmed maps to Approved, Declined to
    /// Declined, and any other outcome to Unanswered.
    /// </summary>
    public async Task<OaxApprovalState> AskForApprovalAsync(string sessionId, OaxApprovalSubject subject,
        Func<OaxProjectAccess, BaseNodeHandler> resolveTarget, CancellationToken ct,
        Func<OaxProjectAccess, BaseNodeHandler> resolveDestination = null)
    {
        var target = await BuildFromProjectAsync(access => resolveTarget(access)?.DisplayName, ct);
        var answer = await _prompt().AskForConfirmationAsync(sessionId,
            new McpConfirmationPrompt { Message = $"'{target}' {subject}", Deadline = TimeSpan.FromSeconds(30) }, ct);

        return answer.Outcome switch
        {
            McpPromptOutcome.Confirmed => OaxApprovalState.Approved,
            McpPromptOutcome.Declined => OaxApprovalState.Declined,
            _ => OaxApprovalState.Unanswered,
        };
    }

    public Task<OaxRunState> RunNodeAsync(OaxRunRequest request, CancellationToken ct) => throw new NotSupportedException();

    public Task<OaxStatisticsReadOutcome> AskAndComputeColumnStatisticsAsync(OaxStatisticsReadRequest request, CancellationToken ct) => throw new NotSupportedException();

    /// <summary>
    /// App source reading is not offered, and there are no custom apps to find or review.
    /// </summary>
    public OaxAppSourceState GetAppSourceState() => OaxAppSourceState.ModeNotOffered;

    public bool MayReadAppSource(BaseApp app) => false;

    public void BeginAppSourceRead(string sessionId, string contentHash, int stretches) { }

    public bool TryTakeAppSourceStretch(string sessionId, string contentHash, string file, int offset) => false;

    public IReadOnlyList<OaxCustomAppFinding> FindCustomApps() => Array.Empty<OaxCustomAppFinding>();

    public bool IsReviewableCustomApp(AppNodeHandler node) => false;

    public void MarkCustomAppReviewed(AppNodeHandler node, string via) { }
}
