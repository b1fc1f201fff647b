using System.Collections.Concurrent;
using System.Text;

using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.ResourcePools;
using ApplicationLogic.ResourcePools.Entries;
using ApplicationLogic.Tree;

using auditAnalyzer;
using auditAnalyzer.Data;

using Framework.GUI;

using dorvitec.Mcp.Server.Hosting;
using dorvitec.Mcp.Server.Logging;

using OAXMcpTools;

using LanguageTexts = NordaRa.Handlers.LanguageHandler.C_AllText;

namespace Framework.Handlers
{
    /// <summary>
    /// Bridges the MCP server to the running openAnalyzerX instance.
    ///
    /// The <see cref="auditAnalyzer.MainWindow"/> object graph is owned by the WPF dispatcher and is
    /// not thread-safe. Every method on this class therefore marshals onto that dispatcher before it
    /// reads window state, and waits so the MCP tool handler sees a complete snapshot.
    ///
    /// The waiting is bounded: a call from a tool must not hang because the UI thread is busy or
    /// because an unrelated modal dialog is open. When the deadline passes the dispatched work is left
    /// to finish on its own and the call fails cleanly instead.
    /// </summary>
    internal sealed partial class OaxMcpHostAdapter : IOaxMcpContext
    {
        /// <summary>
        /// Bounds the waits of OnUiAsync and of the highlight clearing. Runs through
        /// OnUiWithoutDeadlineAsync are not bounded by it.
        /// </summary>
        private static readonly TimeSpan UiTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// How long the user has to answer an approval prompt. The call waits for this while the
        /// answer is pending, so it is the maximum duration a single approved call takes.
        /// </summary>
        private static readonly TimeSpan ApprovalDeadline = TimeSpan.FromMinutes(10);

        /// <summary>
        /// How long a recorded app source read of a session stays valid.
        /// </summary>
        private static readonly TimeSpan AppSourceReadLifetime = TimeSpan.FromMinutes(10);

        /// <summary>
        /// The largest column page, whatever limit a caller asks for.
        /// </summary>
        private const int MaxTableColumns = 1000;
        /// <summary>
        /// The most column names looked at for statistics, both when counting what is missing and
        /// when delivering.
        /// </summary>
        private const int MaxStatisticsColumns = 20;

        /// <summary>
        /// Abort is the linked source of the question's own call, so cancelling it ends that one
        /// question only.
        /// </summary>
        private sealed record PendingApproval(string SessionId, CancellationTokenSource Abort);

        private readonly auditAnalyzer.MainWindow _window;
        private readonly IMcpLog? _log;
        private readonly IOaxEgressPolicy? _policy;
        private readonly OaxMcpPinGate? _pinGate;

        // The ids the outside world knows a node by, one register per process. This is the only
        // place that may turn a raw internal id into the external form or back – see OaxIdHashHandler
        // for why external ids are generated and kept rather than computed from the raw id.
        private readonly OaxIdHashHandler _idHashes = new(8);

        /// <summary>
        /// Counts the app register was last derived from. The register is rebuilt whenever a count
        /// changes.
        /// </summary>
        private int _registeredAppCount = -1;
        private int _registeredProfileCount = -1;

        /// <summary>
        /// The app source reads recorded per session.
        /// </summary>
        private readonly ConcurrentDictionary<string, AppSourceRead> _appSourceReads = new(StringComparer.Ordinal);

        /// <summary>
        /// The project whose nodes the current register is for. Kept apart from the register itself so
        /// a stale register is never mistaken for one of a different project.
        /// </summary>
        private WeakReference<Project>? _registeredProject;
        /// <summary>
        /// Both are invoked on every use rather than once, so a value that becomes available after
        /// construction is still seen.
        /// </summary>
        private readonly Func<string?>? _instanceId;
        private readonly Func<IMcpUserPrompt?>? _userPrompt;

        /// <summary>
        /// The queue of the server session this program runs inside, held shut while the approval
        /// question is open.
        /// </summary>
        private readonly Func<IMcpCallQueue?>? _callQueue;

        /// <summary>
        /// The watch that lets the client run a whole fixed package of approved steps unasked. Null when
        /// the watch is not wired, which leaves every call on the question path.
        /// </summary>
        private readonly OaxRunThroughMode? _runThrough;

        /// <summary>
        /// At most one approval question is open at a time: a second one would ask the user about something
        /// else, and it is the pending question that is highlighted in the tree. A request that would open
        /// the next question while this one stands is turned away, not queued.
        /// </summary>
        private PendingApproval? _openInsertPrompt;

        /// <summary>
        /// Which session's highlight is on screen right now, or null.
        /// </summary>
        private string? _highlightOwner;

        /// <summary>
        /// At most one pin prompt is open at a time, so a second request that arrives meanwhile must
        /// not open a second one. Set and cleared through Interlocked.
        /// </summary>
        private string? _openPinPrompt;

        /// <summary>
        /// The node the client asked to be shown and that got selected. Null means the selection came
        /// from the user.
        /// </summary>
        private WeakReference<BaseNodeHandler>? _toolSelection;

        public OaxMcpHostAdapter(
            auditAnalyzer.MainWindow window,
            IMcpLog? log,
            IOaxEgressPolicy? policy = null,
            OaxMcpPinGate? pinGate = null,
            Func<string?>? instanceId = null,
            Func<IMcpUserPrompt?>? userPrompt = null,
            Func<IMcpCallQueue?>? callQueue = null,
            OaxRunThroughMode? runThrough = null)
        {
            // Only the window is required. Every other dependency may be null, and each use below
            // checks for that.
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _log = log;
            _policy = policy;
            _pinGate = pinGate;
            _instanceId = instanceId;
            _userPrompt = userPrompt;
            _callQueue = callQueue;
            _runThrough = runThrough;
        }

        // -------------------------------------------------------------------------------------
        // Identity
        // -------------------------------------------------------------------------------------

        public OaxIdHashHandler IdHashes => _idHashes;

        /// <summary>
        /// The installed app store. A snapshot, not the live collection: a tool call enumerates
        /// synchronously while the dispatcher is free, so it sees an internally consistent list.
        /// </summary>
        public async Task<IReadOnlyList<BaseApp>> GetAppStoreSnapshotAsync(CancellationToken ct)
        {
            // The spread copies the collection on the dispatcher thread. After the await the
            // caller enumerates the copy, without touching the dispatcher again.
            var apps = await OnUiAsync(() => _window.ProjectController?.Apps is { } collection
                ? [.. collection]
                : Array.Empty<BaseApp>(), ct).ConfigureAwait(false);

            // The app register is derived from the copy, so it covers exactly the apps the caller
            // gets.
            EnsureAppRegister(apps);
            return apps;
        }

        /// <summary>
        /// Builds the app register again when the set of apps or their effect profiles changed.
        /// Called on the UI thread from the app store snapshot and the project snapshot, so the store
        /// and the nodes that refer to it always use the same register.
        /// </summary>
        private void EnsureAppRegister(IReadOnlyList<BaseApp>? apps)
        {
            // A null list leaves the current register as it is.
            if (apps is null)
            {
                return;
            }

            // The profiles feed their ids into the register as well, so a profile-only update has to
            // rebuild it. Only when the caller may see the documentation data class.
            var profiles = _policy?.IsAllowed(OaxDataClass.AppDocumentation) == true
                ? GetAppDocLibrary()?.Profiles
                : null;

            // Profiles count only when the documentation class is served. A missing policy counts
            // as not served; then the register holds app ids only and the profile count is 0.
            var profileCount = profiles?.Count ?? 0;

            // Only the two counts are compared with those of the last build. They start at -1,
            // which forces the first call to build.
            if (_idHashes.HasAppRegister && _registeredAppCount == apps.Count
                && _registeredProfileCount == profileCount)
            {
                return;
            }

            // This is a lazy query that SetApps enumerates. Null entries are skipped, but
            // apps.Count below still includes them, so the stored count matches the next
            // comparison.
            IEnumerable<string> serials = apps
                .Where(app => app is not null)
                .Select(app => app.GlobalID);

            if (profiles is not null)
            {
                serials = serials.Concat(profiles
                    .Where(profile => profile is not null)
                    .Select(profile => profile.GlobalId));
            }

            _idHashes.SetApps(serials);

            _registeredAppCount = apps.Count;
            _registeredProfileCount = profileCount;
        }

        /// <summary>
        /// Dropping the project mark as well forces the next EnsureNodeRegister to rebuild, even
        /// for the same project at an unchanged version.
        /// </summary>
        public void InvalidateNodeRegister()
        {
            _idHashes.InvalidateNodes();
            _registeredProject = null;
        }

        /// <summary>
        /// Returns the node register to use, rebuilding it first when the project changed or its node
        /// set changed since it was last built, null for no project.
        /// </summary>
        private OaxNodeRegister? EnsureNodeRegister(Project? project)
        {
            if (project is null)
            {
                // Without a project the register and its project mark are dropped, so the next
                // project starts from a fresh build.
                InvalidateNodeRegister();
                return null;
            }

            // Both marks have to say "unchanged" before the node ids of the last walk are reused.
            // The reference catches a window that opened another project, the counter catches a
            // change of the project's node set.
            var current = _idHashes.Nodes;

            // The project is held weakly so a closed project can be collected. A collected target
            // counts as a different project.
            bool sameProject;
            sameProject = _registeredProject is not null
                && _registeredProject.TryGetTarget(out var registered)
                && ReferenceEquals(registered, project);

            var version = project.NodeSetVersion;

            // For example, with the same project and a register built at version 7, the register
            // is reused while the project is still at 7 and rebuilt once it is at 8.
            if (current is not null && sameProject && current.Version == version)
            {
                return current;
            }

            // The version read above is stored with the register, so the next comparison is
            // against the node set this walk actually saw.
            var register = _idHashes.BuildNodeRegister(project, version);
            _idHashes.SetNodes(register);
            _registeredProject = new WeakReference<Project>(project);
            return register;
        }

        // -------------------------------------------------------------------------------------
        // Instance status
        // -------------------------------------------------------------------------------------

        public async Task<OaxInstanceInfo> GetInstanceInfoAsync(CancellationToken ct)
        {
            var structure = GetConsentState(OaxDataClass.Structure);
            var instanceId = _instanceId?.Invoke();

            return await OnUiAsync(() => new OaxInstanceInfo
            {
                Application = "Examplesoft openAnalyzerX",
                InstanceId = instanceId,
                Version = Application.ApplicationVersion,
                Mode = _window.Application?.Mode.ToString(),
                Language = Application.LanguageHandler?.LoadedLanguage,
                ProjectTitle = _window.ProjectController?.Project?.ProjectName,
                AppCount = _window.ProjectController?.Apps?.Count ?? 0,
                StructureAccess = structure.State,
                StructureHint = structure.Hint
            }, ct).ConfigureAwait(false);
        }

        // -------------------------------------------------------------------------------------
        // Resource pool
        // -------------------------------------------------------------------------------------
        //
        // Snapshot, not adapter. Walking the pool roots needs no project, and no id register is
        // involved: a resource is not a node, its display path is already the stable identity. Which
        // scope the image covers is recorded with every snapshot.

        public Task<OaxResourcePoolSnapshot> GetResourcePoolAsync(CancellationToken ct)
        {
            return OnUiAsync(BuildResourcePoolSnapshot, ct);
        }

        private OaxResourcePoolSnapshot BuildResourcePoolSnapshot()
        {
            var controller = _window.ProjectController;

            var structureReleased = controller?.McpProjectStructureReleased == true;

            // The resource-pool level must be fully set among the release levels. Without a
            // controller, nothing counts as released.
            var poolReleased = controller is not null
                && (controller.McpReleaseLevels & OaxReleaseLevel.ResourcePool) == OaxReleaseLevel.ResourcePool;

            // The scope records what the snapshot covers, so a reader can tell a withheld base
            // folder from one that does not exist.
            var scope = poolReleased
                ? OaxResourcePoolScope.ReleasedRoots
                : OaxResourcePoolScope.OwnRootsOnly;

            var repositorySubDir = _window.Application?.SystemSettings?.RepositorySubDir;

            var bases = new List<OaxResourceBaseFolder>();
            var rows = new List<OaxResourcePoolRow>();

            var withheldSharedBases = false;

            foreach (var root in _window.Application?.PoolHandler?.Pools ?? [])
            {
                // Decided again for every call: the repository can be set and cleared while the window
                // is open. A base folder that cannot be classified is the user's own.
                var shippedWithInstallation = IsShippedTestData(root, repositorySubDir);

                // A base folder that does not ship with the installation is left out entirely
                // while the pool is not released. The flag only says that at least one was left
                // out, not how many.
                if (!shippedWithInstallation && !poolReleased)
                {
                    withheldSharedBases = true;

                    continue;
                }

                // Taken before the Add, so it is the index the base is about to get; withheld
                // folders take no index. For example, with roots A (withheld), B and C, B gets 0
                // and C gets 1, and their rows carry those numbers.
                var baseIndex = bases.Count;

                bases.Add(new OaxResourceBaseFolder(
                    DisplayName: root.Name,
                    Shared: shippedWithInstallation,
                    Network: root is NetworkRootFolder,
                    ReadOnly: root is ReadonlyRootFolder,
                    Available: root.Available));

                // Rows come in the display order of their root and carry the index of their base
                // folder instead of repeating its data.
                foreach (var (path, entry) in ResourcePoolHandler.EnumerateInDisplayOrder(root))
                {
                    // A file carries its metadata, a folder entry only its name.
                    rows.Add(entry is BaseResourceFile file
                        ? new OaxResourcePoolRow(baseIndex, path, false, file.Name, file.ExtensionDisplay, file.SizeBytes, file.InsertKind)
                        : new OaxResourcePoolRow(baseIndex, path, true, entry.Name, null, null, null));
                }
            }

            // CanReadResources follows the structure class of the deployment grant; with no policy
            // it is false.
            return new OaxResourcePoolSnapshot(
                Scope: scope,
                WithheldSharedBases: withheldSharedBases,
                CanReadResources: _policy?.IsAllowed(OaxDataClass.Structure) == true,
                ProjectStructureReleased: structureReleased,
                ReleaseSwitchLabel: ReleaseSwitchLabel(),
                ReleaseLevelsMenuLabel: ReleaseLevelsMenuLabel(),
                ResourcePoolLevelLabel: ResourcePoolLevelLabel(),
                BaseFolders: bases,
                Rows: rows);
        }

        /// <summary>
        /// Whether a read-only base folder lies in the application's repository and thus travels with the
        /// installation the way it ships.
        ///
        /// Read-only is the pool's own flag for a fixed base folder, so only those are tested; a user
        /// folder is read-write by definition and never ships. Failure to classify answers "an own one".
        /// </summary>
        private bool IsShippedTestData(BaseRootFolder root, string? repositorySubDir)
        {
            if (root is not ReadonlyRootFolder)
            {
                return false;
            }

            try
            {
                // The repository setting is passed in on every call, so a cleared setting takes
                // effect with the next snapshot.
                return ResourcePoolHandler.IsInApplicationRepository(root.ResourcePath, repositorySubDir);
            }
            catch (Exception ex)
            {
                _log?.Warn(
                    "MCP resource pool: could not tell whether a read-only base folder lies in the repository; it is treated as the user's own.",
                    ex);

                return false;
            }
        }

        /// <summary>
        /// The checks run in this order: data class, deployment grant, open project, user release,
        /// empty tree. The empty-tree states appear only while the release is off; a released empty
        /// project reports "released".
        /// </summary>
        public OaxConsentState GetConsentState(OaxDataClass dataClass)
        {
            // The switch belongs to the structure and to the data classes that sit on individual
            // nodes. Everything else is served regardless.
            if (dataClass is not (OaxDataClass.Structure
                or OaxDataClass.ColumnStatistics
                or OaxDataClass.EffectReferences
                or OaxDataClass.ParameterValues))
            {
                return new OaxConsentState { State = "released" };
            }

            // The instance serves no project content at all – there is nothing for any AI release to
            // enable here, so the state says so and names no switch.
            if (_policy is not null && !_policy.IsAllowed(OaxDataClass.Structure))
            {
                // Only a policy that is present and refuses Structure gives "notConfigured".
                // Without a policy this step is passed and the later checks decide.
                return new OaxConsentState
                {
                    State = "notConfigured",
                    Hint = "This installation does not serve project information at all. Do not ask the user for a switch - there is none to find; it is not licensed here."
                };
            }

            var controller = _window.ProjectController;

            if (controller?.Project is null)
            {
                return new OaxConsentState { State = "noProject", Hint = "No project is open in this instance. Ask the user to open one, then call again." };
            }

            if (!controller.McpProjectStructureReleased)
            {
                // A project without a node is told apart: an empty tree has nothing in it to release.
                var rootNode = controller.Project.RootNode;

                // A missing root node counts as an empty tree, since HasChildren != true also
                // covers null.
                if (rootNode?.HasChildren != true)
                {
                    // The project name tells a new, unnamed project apart from a named one that is
                    // empty.
                    return new OaxConsentState
                    {
                        State = string.IsNullOrEmpty(controller.Project.ProjectName)
                            ? "emptyUnnamedProject"
                            : "emptyNamedProject",

                        Hint = string.IsNullOrEmpty(controller.Project.ProjectName)
                            ? "No project with content is open in openAnalyzerX: the open one is new and empty. Ask the user to open their project, then to switch on the release there."
                            : "The project open in openAnalyzerX is empty - there is nothing in it to release. Ask the user whether it is the project they mean; if not, to open the right one and switch on the release there."
                    };
                }

                return new OaxConsentState
                {
                    State = "notReleased",

                    Hint = "Ask the user to switch on \"" + ReleaseSwitchLabel()
                           + "\" on the \"" + EditPageLabel()
                           + "\" ribbon page of openAnalyzerX, and tell them what you need it for. It applies to the project that is open now and is withdrawn automatically when they open another one."
                };
            }

            return new OaxConsentState { State = "released" };
        }

        /// <summary>
        /// Whether the instance serves the given data class at all – the deployment grant, which a user
        /// release cannot enable.
        /// </summary>
        public bool IsServed(OaxDataClass dataClass) => _policy?.IsAllowed(dataClass) ?? false;

        /// <summary>
        /// Whether the instance serves app source at all, and why not: the developer mode gate comes
        /// before the key gate.
        /// </summary>
        public OaxAppSourceState GetAppSourceState()
        {
            var application = _window.Application;

            // A missing application is reported as the mode not being offered.
            if (application is null || !application.IsInDeveloperMode)
            {
                return OaxAppSourceState.ModeNotOffered;
            }

            if (!application.IsDeveloperWithKey())
            {
                return OaxAppSourceState.MfaRequired;
            }

            return OaxAppSourceState.Served;
        }

        /// <summary>
        /// Records a session for later source reads, valid until the named number of stretches is
        /// delivered or the expiry passes.
        /// </summary>
        public void BeginAppSourceRead(string sessionId, string contentHash, int stretches)
        {
            // Without a session or a hash nothing is recorded, so every later take for that
            // session fails.
            if (string.IsNullOrEmpty(sessionId) || string.IsNullOrEmpty(contentHash))
            {
                return;
            }

            // This replaces any earlier record of the session with one that has an empty Taken
            // set, so a new read counts its stretches from zero.
            _appSourceReads[sessionId] = new AppSourceRead
            {
                ContentHash = contentHash,
                ExpiresUtc = DateTime.UtcNow + AppSourceReadLifetime,
                Stretches = stretches
            };
        }

        /// <summary>
        /// Whether this name and position belong to the recorded read of the session and have not been
        /// read yet. A mismatch, an expiry or a repeat drops the record; it is also consumed once the
        /// last stretch has gone out.
        /// </summary>
        public bool TryTakeAppSourceStretch(string sessionId, string contentHash, string file, int offset)
        {
            if (string.IsNullOrEmpty(sessionId) || !_appSourceReads.TryGetValue(sessionId, out var read))
            {
                return false;
            }

            // The dictionary guards only the map. The Taken set and the three checks need the lock
            // on the record itself, so two identical stretches of one session cannot both pass as
            // new.
            lock (read)
            {
                // The order of the checks matters. The (file, offset) pair is added to Taken only
                // when the hash matches and the record has not expired, and Add returning false is
                // what catches a repeat.
                if (!string.Equals(read.ContentHash, contentHash, StringComparison.Ordinal)
                    || DateTime.UtcNow > read.ExpiresUtc
                    || !read.Taken.Add((file, offset)))
                {
                    // The key-and-value overload of TryRemove removes the entry only while it
                    // still maps to this very record, so a fresh record that BeginAppSourceRead
                    // put in meanwhile for the same session survives. AppSourceRead does not
                    // override Equals, so the match is by reference.
                    _appSourceReads.TryRemove(new KeyValuePair<string, AppSourceRead>(sessionId, read));

                    return false;
                }

                // With Stretches = 3, the third distinct take still returns true and drops the
                // record; a fourth call then finds nothing. A Stretches of 0 or less is used up by
                // the first successful take.
                if (read.Taken.Count >= read.Stretches)
                {
                    _appSourceReads.TryRemove(new KeyValuePair<string, AppSourceRead>(sessionId, read));
                }

                return true;
            }
        }

        /// <summary>
        /// Whether the current user works as a developer with a key.
        /// </summary>
        public bool IsAppSourceOffered()
        {
            return _window.Application?.IsDeveloperWithKey() == true;
        }

        public IReadOnlyList<OaxCustomAppFinding> FindCustomApps()
        {
            return (_window.ProjectController?.FindCustomApps() ?? [])
                .Select(found => new OaxCustomAppFinding(found.App, found.Nodes, found.ErrorCode, found.Exportable))
                .ToList();
        }

        public bool IsReviewableCustomApp(AppNodeHandler node)
        {
            return _window.ProjectController?.IsReviewableCustomApp(node) == true;
        }

        public void MarkCustomAppReviewed(AppNodeHandler node, string via)
        {
            var signatureHash = node?.SignatureHash;

            // A node without a signature hash records nothing. The null-forgiving use of node
            // below relies on this, since a null node gives a null hash.
            if (string.IsNullOrEmpty(signatureHash))
            {
                return;
            }

            ApplicationLogic.Licensing.CustomAppReviews.Mark(new ApplicationLogic.Licensing.CustomAppReview(
                signatureHash, node!.App.GlobalID, node.App.VersionString,
                Environment.UserName, DateTime.UtcNow, via));

            _window.ProjectController?.TreeView?.UpdateAllNodesAllProperties();
        }

        public bool MayReadAppSource(BaseApp? app)
        {
            // Only in developer mode, and only with the edit or take-over rights on the app.
            var application = _window.Application;

            if (app is null || application is not { IsInDeveloperMode: true })
            {
                return false;
            }

            // Either right is enough: edit rights or take-over rights, judged with the current
            // developer flag.
            var developer = application.ApplicationLicense.IsCurrentUserDeveloper;

            return application.TemplateLicenses.HasEditRights(app, developer)
                || application.TemplateLicenses.HasTakeOverRights(app, developer);
        }

        /// <summary>
        /// With no pin gate, every session counts as unlocked.
        /// </summary>
        public bool IsSessionUnlocked(string sessionId) => _pinGate?.IsSessionUnlocked(sessionId) ?? true;

        public OaxUnlockResult TryUnlockSession(string sessionId, string pin)
        {
            // No pin gate means the line is not pin-protected, so every session is already unlocked.
            if (_pinGate is null)
            {
                return new OaxUnlockResult { Status = OaxUnlockStatus.Unlocked, AttemptsLeft = 5 };
            }

            return Unlock(sessionId, pin, "tool");
        }

        private bool IsLineHeldByAnotherSession(string sessionId)
        {
            var holder = _pinGate?.HolderSessionId;

            return !string.IsNullOrEmpty(holder) && !string.Equals(holder, sessionId, StringComparison.Ordinal);
        }

        private OaxUnlockResult Unlock(string sessionId, string pin, string origin)
        {
            // Only reached after the caller has checked that a pin gate exists.
            var result = _pinGate!.TryUnlock(sessionId, pin);

            // Wrong answers and a line held elsewhere are warnings; everything else is information.
            var describe = $"MCP pairing: session {sessionId} -> {result.Status} (via {origin})";

            if (result.Status is OaxUnlockStatus.WrongPin or OaxUnlockStatus.LockedNow)
            {
                _log?.Warn($"{describe} ({result.AttemptsLeft} attempt(s) left).");
            }
            else if (result.Status == OaxUnlockStatus.LineHeldElsewhere)
            {
                _log?.Warn($"{describe} - the line is held by session " + (_pinGate?.HolderSessionId ?? "<unknown>") + ".");
            }
            else
            {
                _log?.Info(describe);
            }

            return result;
        }

        public async Task<OaxPinPromptResult> TryPairSessionByPromptAsync(string sessionId, CancellationToken ct)
        {
            // With no gate, every session counts as paired, and a session that is already unlocked
            // is not asked again.
            if (_pinGate is null || _pinGate.IsSessionUnlocked(sessionId))
            {
                return (OaxPinPromptResult)OaxPinPromptState.Unlocked;
            }

            var prompt = _userPrompt?.Invoke();

            // This is checked before the lockout, so a session facing a line held by another
            // session is told so even when the gate is also locked.
            if (IsLineHeldByAnotherSession(sessionId))
            {
                return (OaxPinPromptResult)OaxPinPromptState.HeldElsewhere;
            }

            // A lockout is terminal no matter who asks; saying so right away is more honest than
            // putting a useless form in front of the user.
            if (_pinGate.IsLocked)
            {
                return (OaxPinPromptResult)OaxPinPromptState.LockedOut;
            }

            // Without a prompt channel or the language texts there is no form to show. Withdrawn
            // hands the decision back to the caller.
            if (prompt is null)
            {
                return (OaxPinPromptResult)OaxPinPromptState.Withdrawn;
            }

            var texts = Application.LanguageHandler?.AllText;

            if (texts is null)
            {
                return (OaxPinPromptResult)OaxPinPromptState.Withdrawn;
            }

            // At most one pin form is open at a time: a second one would put the same question twice
            // in front of the user.
            if (Interlocked.CompareExchange(ref _openPinPrompt, sessionId, null) is not null)
            {
                return (OaxPinPromptResult)OaxPinPromptState.Busy;
            }

            // The queue hold is a using declaration inside the try, so it is released when the try
            // block is left, before the catch or finally block runs.
            try
            {
                // The queue is held shut while the form is open, so no other call runs behind the
                // user's back.
                using var queueHold = _callQueue?.Invoke()?.HoldForUserChoice();

                var answer = await prompt.AskForTextAsync(sessionId, new McpTextPrompt
                {
                    Message = texts.Messages.Informations.T_McpPinPrompt,
                    FieldName = "pin",
                    FieldTitle = texts.Labels.T_McpPin,
                    FieldDescription = texts.ToolTips.T_McpPinPromptField,
                    MinLength = 5,
                    MaxLength = 5
                }, ct).ConfigureAwait(false);

                if (!answer.HasValue)
                {
                    return (OaxPinPromptResult)OaxPinPromptState.Withdrawn;
                }

                // Whitespace around the typed answer is dropped before the check. The form itself
                // asks for exactly 5 characters.
                var result = Unlock(sessionId, answer.Value.Trim(), "prompt");

                return result.Status switch
                {
                    OaxUnlockStatus.Unlocked => (OaxPinPromptResult)OaxPinPromptState.Unlocked,
                    OaxUnlockStatus.WrongPin => new OaxPinPromptResult(OaxPinPromptState.Failed, result.AttemptsLeft),
                    OaxUnlockStatus.LockedNow => (OaxPinPromptResult)OaxPinPromptState.LockedOut,

                    // The line changed hands in the middle of the prompt.
                    OaxUnlockStatus.LineHeldElsewhere => (OaxPinPromptResult)OaxPinPromptState.HeldElsewhere,

                    _ => (OaxPinPromptResult)OaxPinPromptState.Withdrawn
                };
            }
            catch (OperationCanceledException)
            {
                // The server loop is shutting down mid-prompt.
                return (OaxPinPromptResult)OaxPinPromptState.Withdrawn;
            }
            catch (Exception ex)
            {
                // The user never got an input field; the caller stays in charge.
                _log?.Warn($"MCP pairing: asking session {sessionId} for the pin failed.", ex);

                return (OaxPinPromptResult)OaxPinPromptState.Withdrawn;
            }
            finally
            {
                // The slot is cleared only if it still holds this session's id. After
                // AbortPendingPinPrompt has freed it and another session has taken it, that
                // session's slot is left alone.
                Interlocked.CompareExchange(ref _openPinPrompt, null, sessionId);
            }
        }

        public string DescribePairingState(string sessionId)
        {
            if (_pinGate is null)
            {
                return "notRequired";
            }

            if (_policy is not null && !OaxDataClasses.ServesUserContent(_policy))
            {
                return "notRequired";
            }

            if (IsSessionUnlocked(sessionId))
            {
                return "paired";
            }

            if (_pinGate.IsLocked)
            {
                return "locked";
            }

            // Another session holding the line makes the instance busy for this one.
            return IsLineHeldByAnotherSession(sessionId)
                ? "instanceBusy"
                : "required";
        }

        public string DescribePinLocation()
        {
            return "The pin is shown inside openAnalyzerX: the user opens the dropdown of the \""
                   + ReleaseSwitchLabel()
                   + "\" button on the \""
                   + EditPageLabel()
                   + "\" ribbon page and reads the 5 digits next to \""
                   + PinLabel()
                   + "\". It changes with every program start.";
        }

        public OaxRunThroughStoppedException? TakeRunThroughEndNotice(string sessionId)
        {
            if (_runThrough is null || string.IsNullOrEmpty(sessionId))
            {
                return null;
            }

            if (!_runThrough.TryTakeNotice(sessionId, null, out var reason, out var repeated))
            {
                return null;
            }

            return repeated ? RunThroughEndedRepeated(reason) : RunThroughEnded(reason);
        }

        public string? TakeRunThroughRunEndNotice(string sessionId)
        {
            if (_runThrough is null || string.IsNullOrEmpty(sessionId))
            {
                return null;
            }

            // Only an end caused by the run itself is told here.
            if (!_runThrough.TryTakeNotice(sessionId,
                    ended => ended is OaxRunThroughEndReason.UserStoppedRun or OaxRunThroughEndReason.RunFailed,
                    out var reason, out _))
            {
                return null;
            }

            return "Nothing is running now. The auto-approve mode has ended with this run - "
                   + DescribeEnd(reason)
                   + ". Stop here and report to the user what the run did and what is still open; "
                   + "do not ask them to switch the mode on again. From now on every step that needs "
                   + "an approval is put to them as a question of its own.";
        }

        public OaxRunThroughCloseResult CloseRunThroughPackage(string sessionId, out string? endNotice)
        {
            endNotice = null;

            if (_runThrough is null || string.IsNullOrEmpty(sessionId))
            {
                return OaxRunThroughCloseResult.NoPackage;
            }

            var outcome = _runThrough.ClosePackage(sessionId);

            if (outcome == OaxRunThroughCloseResult.Closed)
            {
                var status = _runThrough.Describe();

                _log?.Audit(
                    $"MCP run-through package closed by the client after {status.Used} of {status.PackageSize} steps, session={sessionId}.");
            }
            // With no package left, a pending end notice of the session is handed over instead.
            else if (outcome == OaxRunThroughCloseResult.NoPackage && _runThrough.TryTakeNotice(sessionId, out var reason))
            {
                endNotice = DescribeEnd(reason);
            }

            return outcome;
        }

        /// <summary>
        /// The human name of the project release switch, as the user sees it on the ribbon button.
        /// Read through the language handler like every other caption, with a fixed fallback for the
        /// rare case that the handler is not set up yet.
        /// </summary>
        private static string ReleaseSwitchLabel()
        {
            // Any exception, a missing language handler included, gives the fixed caption below
            // instead of failing the message that embeds it. The other label readers below follow
            // the same rule.
            try
            {
                return Application.LanguageHandler.AllText.Labels.T_McpReleaseProjectStructure;
            }
            catch (Exception)
            {
                return "KI-Freigabe";
            }
        }

        private static string ReleaseLevelsMenuLabel()
        {
            try
            {
                return Application.LanguageHandler.AllText.Labels.T_McpReleaseLevelsAdjust;
            }
            catch (Exception)
            {
                return "Freigabestufen anpassen";
            }
        }

        private static string ResourcePoolLevelLabel()
        {
            try
            {
                return Application.LanguageHandler.AllText.Labels.T_McpReleaseLevelResourcePool;
            }
            catch (Exception)
            {
                return "Ressourcenpool";
            }
        }

        /// <summary>
        /// The name of the ribbon page the project release switch lives on – the same caption the
        /// ribbon itself is built from, so the instruction the AI client relays matches what the user
        /// sees, also after a language change.
        /// </summary>
        private static string EditPageLabel()
        {
            try
            {
                return Application.LanguageHandler.AllText.Labels.T_Edit;
            }
            catch (Exception)
            {
                return "Bearbeiten";
            }
        }

        private static string PinLabel()
        {
            try
            {
                return Application.LanguageHandler.AllText.Labels.T_McpPin;
            }
            catch (Exception)
            {
                return "PIN";
            }
        }

        // -------------------------------------------------------------------------------------
        // Project snapshot
        // -------------------------------------------------------------------------------------

        public async Task<T> BuildFromProjectAsync<T>(Func<OaxProjectAccess, T> build, CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(build);

            // The snapshot is taken and the tool finished on the dispatcher thread itself, in one
            // call, so no other access to the project interleaves with it.
            return await OnUiAsync(() => BuildOnUi(build), ct).ConfigureAwait(false);
        }

        private T BuildOnUi<T>(Func<OaxProjectAccess, T> build)
        {
            // A modal dialog on the UI thread means the project state may be in the middle of a change.
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
            {
                // Thrown before anything is read, so no register is rebuilt and no tool sees a
                // half-changed state.
                throw new OaxUnavailableException(
                    "The openAnalyzerX window is showing a dialog, so the project state cannot be read reliably right now.",
                    "Ask the user to close the dialog, then call again.");
            }

            var project = _window.ProjectController?.Project;

            if (project?.RootNode is null)
            {
                throw new OaxUnavailableException(
                    "No project is open in this openAnalyzerX instance.",
                    "Ask the user to open a project, then call again.");
            }

            // The apps are copied to an array so the register comes from one fixed list. It is
            // built here, in the same dispatcher call as the node register, so store ids and node
            // ids come from the same pass.
            EnsureAppRegister(_window.ProjectController?.Apps?.ToArray());
            // This is not null past the project check above, which the null-forgiving use further
            // down relies on.
            var registers = EnsureNodeRegister(project);

            // The levels are read once and captured by the value, column and statistics delegates,
            // so one snapshot applies one set of levels throughout.
            var levels = _window.ProjectController?.McpReleaseLevels ?? OaxReleaseLevel.None;

            // Filled from the installed stores. Each id is looked up once per snapshot.
            var installedNames = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            // The keys compare ignoring case, the same way the installed-app lookups match their
            // ids.
            var installedVersions = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            var documentedVersions = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            var appProfiles = new Dictionary<string, OaxAppProfileInfo?>(StringComparer.OrdinalIgnoreCase);

            // The expansion state of a node is read once per snapshot.
            var expandedStates = new Dictionary<BaseNodeHandler, bool?>();

            // The expansion memo is keyed by node instance. A row whose expansion cannot be read
            // is memoised as null too.
            var access = new OaxProjectAccess
            {
                Project = project,
                Levels = levels,
                StatisticsServed = IsServed(OaxDataClass.ColumnStatistics),
                DescribeParameterValue = signature => OaxMcpValuePolicy.Describe(signature, levels)
            };

            access.SelectedNode = _window.ProjectController?.SelectedNodeHandler;

            // The selection came from the tool when the node the tool selected is still the selected one.
            var toolSelection = Volatile.Read(ref _toolSelection);

            // Only a node the tool selected that is still alive and still the current selection
            // counts. Once the user selects something else, this is false.
            access.SelectionCameFromTool = toolSelection is not null
                && toolSelection.TryGetTarget(out var toolSelected)
                && ReferenceEquals(toolSelected, _window.ProjectController?.SelectedNodeHandler);

            access.TryGetExpanded = node => MemoizedExpanded(expandedStates, node);
            access.Ids = _idHashes.CreateScope(registers!);
            access.TryGetTableShape = result => TryGetTableShape(project, result);
            access.TryGetTableColumns = (app, result, offset, limit) => TryGetTableColumns(project, app, result, offset, limit, levels);
            access.TryGetColumnStatistics = (result, columns) => TryGetColumnStatistics(project, result, columns, levels);
            access.TryGetInstalledAppVersion = id => Memoized(installedVersions, id, TryGetInstalledAppVersion);
            access.TryGetInstalledAppName = id => Memoized(installedNames, id, TryGetInstalledAppName);
            access.TryGetDocumentedAppVersion = id => Memoized(documentedVersions, id, TryGetDocumentedAppVersion);
            access.TryGetAppProfile = id => Memoized(appProfiles, id, TryGetAppProfile);
            access.TryGetAppProfileDocVersion = TryGetAppProfileDocVersion;
            access.TryGetInstalledAppDocumentation = TryGetInstalledAppDocumentation;

            // The delegates capture this snapshot's memo dictionaries and levels. build runs on
            // the dispatcher thread within this one call.
            return build(access);
        }

        // -------------------------------------------------------------------------------------
        // Approval
        // -------------------------------------------------------------------------------------

        /// <summary>
        /// Puts the approval question for an action that changes the tree, runs a node or reads data,
        /// and waits for the answer. With the run-through mode on, the mode decides first: a step of an
        /// approved package passes unasked, a used-up package is refused and an ended mode is reported.
        /// </summary>
        public async Task<OaxApprovalState> AskForApprovalAsync(
            string sessionId, OaxApprovalSubject subject,
            Func<OaxProjectAccess, BaseNodeHandler?> resolveTarget, CancellationToken ct,
            Func<OaxProjectAccess, BaseNodeHandler?>? resolveDestination = null)
        {
            ArgumentNullException.ThrowIfNull(subject);
            ArgumentNullException.ThrowIfNull(resolveTarget);

            // The run-through mode is consulted only when there is a session id. Otherwise every
            // call goes straight to the question.
            if (_runThrough is not null && !string.IsNullOrEmpty(sessionId))
            {
                OaxReleaseLevel levels;

                try
                {
                    // Read on the dispatcher thread, because the release levels live on the
                    // window's controller.
                    levels = await OnUiAsync(() => _window.ProjectController?.McpReleaseLevels ?? OaxReleaseLevel.None, ct)
                        .ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // The run-through mode cannot be judged then, so the question is put to the user
                    // as always.
                    _log?.Warn(
                        $"MCP {subject.Kind}: the release levels could not be read for the run-through mode; "
                        + "the question is put to the user.", ex);

                    return await AskUserAsync(sessionId, subject, resolveTarget, ct, resolveDestination).ConfigureAwait(false);
                }

                var decision = _runThrough.Decide(sessionId, subject.Kind, levels);

                switch (decision.Verdict)
                {
                    case OaxRunThroughVerdict.AutoApprove:

                        // The question never reaches the user, so the audit record is the place where
                        // the package step that answered it stays traceable.
                        await AuditAutomaticApprovalAsync(
                                sessionId, subject, resolveTarget, resolveDestination, decision.Step, decision.PackageSize, ct)
                            .ConfigureAwait(false);

                        // AuditAutomaticApprovalAsync swallows presentation failures. A target
                        // that left the tree, an unavailable window or a cancellation still
                        // propagates from it, and then no approval is returned.
                        return OaxApprovalState.Approved;

                    case OaxRunThroughVerdict.PackageUsedUp:

                        throw RunThroughPackageUsedUp();

                    // A stop throws instead of returning a state, so the tool reports the end and
                    // its reason to the client rather than a refusal.
                    case OaxRunThroughVerdict.Stop:

                        // The mode has ended; the reason is delivered.
                        throw decision.NoticeRepeated
                            ? RunThroughEndedRepeated(decision.Reason)
                            : RunThroughEnded(decision.Reason);

                    case OaxRunThroughVerdict.AskPackage:

                        // This call is the first step of the next package, and the question is the
                        // package question.
                        return await AskPackageQuestionAsync(
                                sessionId, subject, resolveTarget, resolveDestination, decision, ct)
                            .ConfigureAwait(false);

                    // Any other verdict falls through to the ordinary question.
                    default:

                        break;
                }
            }

            return await AskUserAsync(sessionId, subject, resolveTarget, ct, resolveDestination).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks for the next package of automatic approvals. "Yes" opens the package and lets this
        /// call – its first step – straight through; "no" keeps the mode on but refuses this step.
        /// A question that could not be answered ends the mode.
        /// </summary>
        private async Task<OaxApprovalState> AskPackageQuestionAsync(
            string sessionId, OaxApprovalSubject subject,
            Func<OaxProjectAccess, BaseNodeHandler?> resolveTarget,
            Func<OaxProjectAccess, BaseNodeHandler?>? resolveDestination,
            OaxRunThroughDecision decision, CancellationToken ct)
        {
            // Without language texts the message stays null. AskUserAsync then returns Unanswered,
            // and the mode ends below with QuestionUnanswered.
            var texts = Application.LanguageHandler?.AllText;

            // What happened decides the question's own framing: a package the client closed, or one
            // whose step count was reached.
            var occasion = texts is null
                ? null
                : decision.ClosedByClient
                    ? string.Format(texts.Messages.Informations.T2_McpRunThroughPackageClosed, decision.Step, decision.PackageSize)
                    : texts.Messages.Informations.T_McpRunThroughPackageUsedUp;

            var message = texts is null
                ? null
                : PackageQuestionFor(_runThrough!.PackageCounts(), decision.PackageSize, occasion, texts);

            // The ordinary question path is reused with a package subject. It holds the queue,
            // respects the one-question gate and marks no node.
            var asked = await AskUserAsync(
                sessionId,
                new OaxApprovalSubject(OaxApprovalKind.RunThroughPackage),
                resolveTarget, ct, null, message).ConfigureAwait(false);

            if (asked == OaxApprovalState.Withdrawn)
            {
                // The coupling ended while the question stood: the mode switches off with the coupling
                // as its reason.
                var wantedOff = _runThrough!.End(OaxRunThroughEndReason.CouplingEnded);

                // End reports whether the mode was still on, so the end of the coupling is audited
                // only once, even when another path ended the mode first.
                if (wantedOff)
                {
                    _log?.Audit("MCP run-through mode ended: the coupling was released while the package question stood.");
                }

                // The pending notice is taken here, so this session's next call does not report
                // the same end again.
                _runThrough!.TryTakeNotice(sessionId, out var withdrawnReason);

                return asked;
            }

            if (asked == OaxApprovalState.Declined)
            {
                // The generation ties the answer to the package that was asked about. A false
                // result means the mode changed while the question stood, and the end is reported
                // instead.
                if (_runThrough!.DeclinePackage(decision.Generation))
                {
                    _log?.Audit($"MCP run-through package declined by the user, session={sessionId}; the mode stays on.");

                    throw RunThroughPackageDeclined();
                }

                throw RunThroughEndedMeanwhile(sessionId);
            }

            // Any state other than Approved, Declined or Withdrawn arrives here.
            if (asked != OaxApprovalState.Approved)
            {
                // The user could not be asked. Ending the mode here is safe (the switch is still there
                // to switch the mode on again), and without the end every further call would run into
                // the same dead end.
                if (!_runThrough!.End(OaxRunThroughEndReason.QuestionUnanswered))
                {
                    throw RunThroughEndedMeanwhile(sessionId);
                }

                _log?.Audit($"MCP run-through mode ended: the package question was not answered, session={sessionId}.");

                // The notice is kept for the session, so a later call is told about this end once
                // more.
                _runThrough.KeepNoticeForRepeat(sessionId);

                throw RunThroughEnded(OaxRunThroughEndReason.QuestionUnanswered);
            }

            // Accepting counts this call as the first step of the package. step and packageSize
            // are what the audit line records.
            if (!_runThrough!.AcceptPackage(decision.Generation, subject.Kind, out var step, out var packageSize))
            {
                throw RunThroughEndedMeanwhile(sessionId);
            }

            _log?.Audit($"MCP run-through package accepted by the user, session={sessionId}.");

            await AuditAutomaticApprovalAsync(sessionId, subject, resolveTarget, resolveDestination, step, packageSize, ct)
                .ConfigureAwait(false);

            return OaxApprovalState.Approved;
        }

        /// <summary>
        /// Records an automatic approval in the audit log and marks the node it is about in the tree,
        /// since the question the user would have answered stayed closed.
        /// </summary>
        private async Task AuditAutomaticApprovalAsync(
            string sessionId, OaxApprovalSubject subject,
            Func<OaxProjectAccess, BaseNodeHandler?> resolveTarget,
            Func<OaxProjectAccess, BaseNodeHandler?>? resolveDestination,
            int step, int packageSize, CancellationToken ct)
        {
            var texts = Application.LanguageHandler?.AllText;

            string message;

            try
            {
                var targetName = await BuildFromProjectAsync(access =>
                {
                    // For a copy or move, the destination is the node that is marked and named;
                    // otherwise it is the target.
                    var node = (resolveDestination is not null ? resolveDestination(access) : resolveTarget(access));

                    MarkRunThroughFocus(node, subject, texts);

                    return node?.DisplayName ?? string.Empty;
                }, ct).ConfigureAwait(false);

                message = texts is null ? string.Empty : MessageFor(subject, targetName, texts);
            }
            catch (Exception ex) when (ex is not OaxArgumentException and not OaxUnavailableException and not OperationCanceledException)
            {
                // The marking and the writing of the question text are presentation, not the consent,
                // so a failure here never blocks the call.
                _log?.Warn(
                    $"MCP {subject.Kind}: the question for the automatic approval could not be composed.",
                    ex);

                message = "(question not available)";
            }

            // Written in every case that gets this far, with the placeholder text when composing
            // failed.
            _log?.Audit($"MCP {subject.Kind}: approved automatically in run-through mode, step {step} of {packageSize}, session={sessionId}: {message}");
        }

        /// <summary>
        /// The focus mark in the tree for the node an automatic approval is about. Display only – a
        /// failure here never blocks the call.
        /// </summary>
        private void MarkRunThroughFocus(BaseNodeHandler? node, OaxApprovalSubject subject, LanguageTexts? texts)
        {
            if (node is null || texts is null)
            {
                return;
            }

            try
            {
                _window.ProjectController?.TreeView?.MarkFocusNode(node, texts.ToolTips.T_McpHighlightRunThrough);
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP {subject.Kind}: the run-through focus could not be marked.", ex);
            }
        }

        private static OaxRunThroughStoppedException RunThroughPackageUsedUp()
        {
            return new OaxRunThroughStoppedException(
                "The auto-approve package the user approved is used up, so this step was not taken. Nothing was changed.",
                "Stop here: summarise for the user what you did, name the next steps you plan, and ask whether to go on. Your next call will put a package question to them - and if they agree, that call is the first step of the next package.");
        }

        private static OaxRunThroughStoppedException RunThroughPackageDeclined()
        {
            return new OaxRunThroughStoppedException(
                "The user declined the next auto-approve package, so this step was not taken. Nothing was changed.",
                "Do not repeat the call - ask them what they need, for instance which steps they want to see first. The mode stays on: your next call that needs an approval will put the package question to them again.");
        }

        private static OaxRunThroughStoppedException RunThroughEnded(OaxRunThroughEndReason reason)
        {
            return new OaxRunThroughStoppedException(
                "The auto-approve mode has ended - " + DescribeEnd(reason) + " - so this step was not taken. Nothing was changed.",
                "Stop here and report to the user what you did in the package so far and what is still open. "
                + "Do not ask them to switch the mode on again, and do not repeat the call on your own: "
                + "from now on every step that needs an approval is put to them as a question of its own."
                + AfterEndNote(reason));
        }

        private static OaxRunThroughStoppedException RunThroughEndedRepeated(OaxRunThroughEndReason reason)
        {
            return new OaxRunThroughStoppedException(
                "Your previous call may not have reached you: the auto-approve mode ended earlier - "
                + DescribeEnd(reason) + ". This step was not taken, and nothing was changed.",
                "If you already reported this to the user, repeat this call - it will be put to them as a question of its own. "
                + "If this is news to you, stop and report first."
                + AfterEndNote(reason));
        }

        /// <summary>
        /// What comes after the end of the mode, per reason, on top of the shared instruction to stop
        /// and report.
        /// </summary>
        private static string AfterEndNote(OaxRunThroughEndReason reason)
        {
            if (reason == OaxRunThroughEndReason.ReleaseWithdrawn)
            {
                return " The user withdrew the AI release on purpose: do not ask them to release the project again.";
            }

            if (reason is OaxRunThroughEndReason.ProjectReplaced or OaxRunThroughEndReason.ResultsReloaded)
            {
                return " The project you worked on is no longer the open one: fetch the tree again before you name anything in it.";
            }

            return "";
        }

        /// <summary>
        /// The end of a mode that was switched off while this call was under way, with the pending end
        /// notice of the session as its reason.
        /// </summary>
        private OaxRunThroughStoppedException RunThroughEndedMeanwhile(string sessionId)
        {
            // Without a pending notice, the reason falls back to UserSwitchedOff.
            var reason = _runThrough!.TryTakeNotice(sessionId, out var taken) ? taken : OaxRunThroughEndReason.UserSwitchedOff;

            return RunThroughEnded(reason);
        }

        private static string DescribeEnd(OaxRunThroughEndReason reason)
        {
            return reason switch
            {
                OaxRunThroughEndReason.UserSwitchedOff => "the user switched it off",
                OaxRunThroughEndReason.ReleaseLevelsChanged => "the release levels it was switched on with were changed",
                OaxRunThroughEndReason.QuestionUnanswered => "the package question was not answered",
                OaxRunThroughEndReason.CouplingEnded => "the coupling it was agreed for has ended",
                OaxRunThroughEndReason.ReleaseWithdrawn => "the user withdrew the AI release",
                OaxRunThroughEndReason.ProjectReplaced => "another project was opened",
                OaxRunThroughEndReason.ResultsReloaded => "the user restored the captured state of the project",
                OaxRunThroughEndReason.UserStoppedRun => "the user stopped your run",
                OaxRunThroughEndReason.RunFailed => "a step of your run failed",
                _ => "it was ended in openAnalyzerX"
            };
        }

        /// <inheritdoc cref="IOaxMcpContext.AskForApprovalAsync"/>
        /// <param name="sessionId">
        /// Which client owns the call whose question is about to be asked. An unknown owner gets no
        /// question at all.
        /// </param>
        private async Task<OaxApprovalState> AskUserAsync(
            string sessionId, OaxApprovalSubject subject,
            Func<OaxProjectAccess, BaseNodeHandler?> resolveTarget, CancellationToken ct,
            Func<OaxProjectAccess, BaseNodeHandler?>? resolveDestination = null,
            string? message = null)
        {
            var prompt = _userPrompt?.Invoke();

            var texts = Application.LanguageHandler?.AllText;

            // Without a session, a prompt channel or the language texts, no question can be shown.
            // The call reports Unanswered, and nothing is held or marked.
            if (string.IsNullOrEmpty(sessionId) || prompt is null || texts is null)
            {
                return OaxApprovalState.Unanswered;
            }

            // Reached from concurrent tasks (one per session): only Interlocked hands the question out,
            // and only Interlocked sets it back.
            using var abort = CancellationTokenSource.CreateLinkedTokenSource(ct);

            // The linked source lets AbortPendingApproval cancel just this question without
            // cancelling the caller's token. It is a using declaration of the method body, so it
            // is disposed only after the finally block below has run, and the gate is reopened
            // while the source is still alive.
            var pending = new PendingApproval(sessionId, abort);

            // A second question while one stands gets Unanswered at once. Nothing is shown, held
            // or marked for it.
            if (Interlocked.CompareExchange(ref _openInsertPrompt, pending, null) is not null)
            {
                return OaxApprovalState.Unanswered;
            }

            // The queue is held BEFORE the question is shown and kept shut until the answer is in, so
            // no waiting call slips through while the user decides. The node the question is about is
            // read and marked in the tree in one dispatcher trip.
            IDisposable? queueHold = null;

            // The hold is taken inside the try, so the finally block releases the queue even when
            // taking the hold or resolving the target throws.
            try
            {
                queueHold = _callQueue?.Invoke()?.HoldForUserChoice();

                // The package question is about the package, not a node, so it makes no tree trip
                // and sets no highlight.
                var targetName = subject.Kind == OaxApprovalKind.RunThroughPackage
                    ? string.Empty
                    : await BuildFromProjectAsync(access =>
                    {
                        var node = resolveTarget(access);

                        // Showing a node marks nothing; the show itself points the user at it.
                        if (subject.Kind == OaxApprovalKind.ShowNode)
                        {
                            return node?.DisplayName ?? string.Empty;
                        }

                        // The owner is written on the dispatcher thread before the mark is drawn.
                        // A ClearHighlightOnUi queued by an earlier question of another session
                        // then finds a different owner and leaves the new mark alone.
                        Volatile.Write(ref _highlightOwner, sessionId);

                        // A copy or move marks both the source and the destination.
                        if (resolveDestination is not null)
                        {
                            var destination = resolveDestination(access);

                            var copying = subject.Kind == OaxApprovalKind.CopyNode;

                            _window.ProjectController?.TreeView?.MarkHighlight(
                                node,
                                copying ? texts.ToolTips.T_McpHighlightCopyNodeFrom : texts.ToolTips.T_McpHighlightMoveNodeFrom,
                                destination,
                                copying ? texts.ToolTips.T_McpHighlightCopyNodeTo : texts.ToolTips.T_McpHighlightMoveNodeTo);

                            return destination?.DisplayName ?? string.Empty;
                        }

                        _window.ProjectController?.TreeView?.MarkHighlight(
                            node,
                            subject.Kind switch
                            {
                                OaxApprovalKind.SetParameters => texts.ToolTips.T_McpHighlightSetParameters,
                                OaxApprovalKind.SetFilter => texts.ToolTips.T_McpHighlightSetFilter,
                                OaxApprovalKind.SetImportMapping => texts.ToolTips.T_McpHighlightSetImportMapping,
                                OaxApprovalKind.SetColumnMapping => string.Format(
                                    texts.ToolTips.T_McpHighlightSetColumnMapping,
                                    ColumnMappingModeWord(subject.MappingMode, texts)),
                                OaxApprovalKind.ReadStatistics => texts.ToolTips.T_McpHighlightReadStatistics,
                                OaxApprovalKind.ReadAppSource => texts.ToolTips.T_McpHighlightReadAppSource,
                                OaxApprovalKind.MarkCustomAppReviewed => texts.ToolTips.T_McpHighlightMarkCustomApp,
                                OaxApprovalKind.InsertBranch => texts.ToolTips.T_McpHighlightInsertBranch,
                                OaxApprovalKind.RenameNode => texts.ToolTips.T_McpHighlightRenameNode,
                                OaxApprovalKind.ExecuteNode => texts.ToolTips.T_McpHighlightExecute,
                                OaxApprovalKind.ExecuteBranch => texts.ToolTips.T_McpHighlightExecuteBranch,
                                _ => texts.ToolTips.T_McpHighlightInsert
                            });

                        return node?.DisplayName ?? string.Empty;
                    }, abort.Token).ConfigureAwait(false);

                var answer = await prompt.AskForConfirmationAsync(
                    sessionId,
                    new McpConfirmationPrompt
                    {
                        Message = message ?? MessageFor(subject, targetName, texts),
                        Deadline = ApprovalDeadline
                    },
                    abort.Token).ConfigureAwait(false);

                // A session that lost its pairing while the question was open gets no answer.
                if (!IsSessionUnlocked(sessionId))
                {
                    return OaxApprovalState.Withdrawn;
                }

                if (answer.Outcome != McpPromptOutcome.Confirmed)
                {
                    return answer.Outcome == McpPromptOutcome.Declined
                        ? OaxApprovalState.Declined
                        : OaxApprovalState.Unanswered;
                }

                return OaxApprovalState.Approved;
            }
            catch (OaxArgumentException)
            {
                // The target left the tree – surface the real reason instead of a generic answer.
                throw;
            }
            catch (OaxUnavailableException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                // The connection was cut, the session ended or this process is stopping.
                return IsSessionUnlocked(sessionId) ? OaxApprovalState.Unanswered : OaxApprovalState.Withdrawn;
            }
            catch (Exception ex)
            {
                // Any other failure of the prompt or of the tree trip is reported as Unanswered,
                // never as Approved.
                _log?.Warn($"MCP {subject.Kind}: asking session {sessionId} for approval failed.", ex);

                return OaxApprovalState.Unanswered;
            }
            finally
            {
                // Things are released in this order: the queue opens first, then the mark is
                // cleared (waiting at most UiTimeout), and the gate is reopened last. So the next
                // question cannot open before this one's mark is gone.
                queueHold?.Dispose();

                await ClearHighlightAsync(sessionId).ConfigureAwait(false);

                // The gate is cleared only while it still holds this call's own record. After
                // AbortPendingApproval has cleared it, or another question has taken it, this does
                // nothing.
                Interlocked.CompareExchange(ref _openInsertPrompt, null, pending);
            }
        }

        // Bounds the question window: the text of the approval statement is wrapped at the window
        // width, so a long text could push the answer buttons outside the window.
        private const int MaxAssignmentTextLength = 120;
        /// <summary>
        /// MaxAssignmentTextLength bounds only the assignment list inside the parameter prompt.
        /// MaxApprovalMessageLength bounds the whole statement and is the limit that the filter,
        /// import mapping, column mapping and statistics texts are checked against.
        /// </summary>
        private const int MaxApprovalMessageLength = 190;

        // The same idea, for one authored value.
        private const int MaxAssignmentValueLength = 50;

        /// <summary>
        /// The new name of a rename, cut to what the question holds.
        /// </summary>
        private const int RenameNameInPrompt = 70;

        private static string? Shortened(string? text, int maxLength)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            {
                return text;
            }

            // The text is cut at maxLength, trailing spaces are dropped, then the ellipsis is
            // added. For example, "Quarterly totals" with maxLength 10 gives "Quarterly…" (10
            // characters). A null or empty text comes back as it is.
            return text.Substring(0, maxLength).TrimEnd() + "…";
        }

        private static string MessageFor(OaxApprovalSubject subject, string targetName, LanguageTexts texts)
        {
            var infos = texts.Messages.Informations;

            if (subject.Kind == OaxApprovalKind.ShowNode)
            {
                return string.Format(
                    subject.ShowSubtree ? infos.T_McpShowNodeSubtreePrompt : infos.T_McpShowNodePrompt,
                    targetName);
            }

            if (subject.Kind == OaxApprovalKind.RenameNode)
            {
                return string.Format(infos.T_McpRenameNodePrompt, Shortened(subject.NewName, RenameNameInPrompt));
            }

            if (subject.Kind == OaxApprovalKind.MoveNode)
            {
                return string.Format(
                    subject.MoveDiscardsResults ? infos.T_McpMoveNodePrompt : infos.T_McpMoveNodePromptNoResults,
                    SubnodeWord(subject.SubnodesIncluded, texts),
                    MovePositionWord(subject.NodePosition, texts),
                    targetName);
            }

            if (subject.Kind == OaxApprovalKind.CopyNode)
            {
                return string.Format(
                    infos.T_McpCopyNodePrompt,
                    SubnodeWord(subject.SubnodesIncluded, texts),
                    MovePositionWord(subject.NodePosition, texts),
                    targetName);
            }

            if (subject.Kind == OaxApprovalKind.ReadAppSource)
            {
                return string.Format(infos.T_McpReadAppSourcePrompt, targetName, subject.SourceScriptCount, subject.SourceLength);
            }

            if (subject.Kind == OaxApprovalKind.MarkCustomAppReviewed)
            {
                return string.Format(infos.T_McpMarkCustomAppPrompt, targetName, subject.MarkNodeCount);
            }

            if (subject.Kind == OaxApprovalKind.SetFilter)
            {
                return FilterMessage(subject, targetName, texts);
            }

            if (subject.Kind == OaxApprovalKind.SetImportMapping)
            {
                return ImportMappingMessage(subject, targetName, texts);
            }

            if (subject.Kind == OaxApprovalKind.SetColumnMapping)
            {
                return ColumnMappingMessage(subject, targetName, texts);
            }

            if (subject.Kind == OaxApprovalKind.ReadStatistics)
            {
                return StatisticsMessage(subject, targetName, texts);
            }

            if (subject.Kind is OaxApprovalKind.ExecuteNode or OaxApprovalKind.ExecuteBranch)
            {
                return ExecutionMessage(subject, targetName, texts);
            }

            if (subject.Kind == OaxApprovalKind.InsertBranch)
            {
                return string.Format(infos.T_McpInsertBranchPrompt, subject.BranchNodeCount, targetName);
            }

            // Every kind not handled above, other than SetParameters, gets the insert-node
            // wording.
            if (subject.Kind != OaxApprovalKind.SetParameters)
            {
                return string.Format(infos.T_McpInsertNodePrompt, subject.AppName, targetName);
            }

            // A zero count of affected nodes picks the wording without discarded results. The
            // placeholders are target, parameter count, affected count and assignment list, in
            // that order.
            var template = subject.AffectedNodeCount > 0
                ? infos.T_McpSetParametersPrompt
                : infos.T_McpSetParametersPromptNoResults;

            return string.Format(
                template,
                targetName,
                subject.ParameterCount,
                subject.AffectedNodeCount,
                AssignmentsText(subject.Assignments, texts));
        }

        private static string FilterMessage(OaxApprovalSubject subject, string targetName, LanguageTexts texts)
        {
            var infos = texts.Messages.Informations;

            var template = subject.MappingSourceReplaced
                ? subject.AffectedNodeCount > 0 ? infos.T_McpSetFilterReplacePrompt : infos.T_McpSetFilterReplacePromptNoResults
                : subject.AffectedNodeCount > 0 ? infos.T_McpSetFilterPrompt : infos.T_McpSetFilterPromptNoResults;

            // Formatted once with an empty tail to measure the bare sentence; TrimEnd drops any
            // blanks the empty tail leaves behind.
            var sentence = string.Format(
                template, targetName, subject.ConditionCount, subject.LaneCount, subject.AffectedNodeCount, string.Empty).TrimEnd();

            // The rows-dropped detail always goes along when rows are dropped. Only the formula is
            // subject to the length check.
            var details = subject.RowsDropped > 0
                ? string.Format(infos.T1_McpSetFilterRowsDropped, subject.RowsDropped)
                : string.Empty;

            // The formula goes along only when it still fits into the window.
            var formula = subject.Formula?.Replace('\r', ' ').Replace('\n', ' ').Trim();

            // Line breaks are flattened before measuring. For example, sentence 140, details 20
            // and formula 25 give 140 + 20 + 25 + 2 = 187 ≤ 190, so the formula goes along; a
            // 30-character formula (192) is left out.
            if (!string.IsNullOrEmpty(formula)
                && sentence.Length + details.Length + formula.Length + 2 <= MaxApprovalMessageLength)
            {
                details = details.Length > 0 ? details + " " + formula : formula;
            }

            if (details.Length == 0)
            {
                return sentence;
            }

            return string.Format(
                template, targetName, subject.ConditionCount, subject.LaneCount, subject.AffectedNodeCount, details).TrimEnd();
        }

        private static string ImportMappingMessage(OaxApprovalSubject subject, string targetName, LanguageTexts texts)
        {
            var infos = texts.Messages.Informations;

            var template = subject.AffectedNodeCount > 0
                ? infos.T_McpSetImportMappingPrompt
                : infos.T_McpSetImportMappingPromptNoResults;

            var sentence = string.Format(
                template, targetName, subject.ImportColumnsChanged, subject.ImportColumnCount,
                subject.ImportColumnsRemoved, subject.AffectedNodeCount, string.Empty).TrimEnd();

            // Without a schema change, the sentence with its empty tail is the whole message.
            if (!subject.ImportSchemaChanged)
            {
                return sentence;
            }

            var schema = infos.T_McpSetImportMappingSchema;

            // The +1 is the separating space. For example, a sentence of 150 and a schema note of
            // 30 give 181 ≤ 190, so the note is added; a 170-character sentence gives 201 and the
            // note is left out.
            if (sentence.Length + schema.Length + 1 > MaxApprovalMessageLength)
            {
                return sentence;
            }

            return string.Format(
                template, targetName, subject.ImportColumnsChanged, subject.ImportColumnCount,
                subject.ImportColumnsRemoved, subject.AffectedNodeCount, schema).TrimEnd();
        }

        private static string SubnodeWord(bool? included, LanguageTexts texts)
        {
            // Null means the subject does not say, and the word is left out entirely.
            if (!included.HasValue)
            {
                return string.Empty;
            }

            return included.Value
                ? texts.Messages.Informations.T_McpSubnodesIncluded
                : texts.Messages.Informations.T_McpSubnodesExcluded;
        }

        private static string MovePositionWord(string? position, LanguageTexts texts)
        {
            // Anything other than "before" or "after", null included, reads as inside.
            return position switch
            {
                "before" => texts.Messages.Informations.T_McpMovePositionBefore,
                "after" => texts.Messages.Informations.T_McpMovePositionAfter,
                _ => texts.Messages.Informations.T_McpMovePositionInside
            };
        }

        private static string ColumnMappingModeWord(string? mode, LanguageTexts texts)
        {
            // Anything other than "sort" or "aggregation" reads as a selection.
            return mode switch
            {
                "sort" => texts.Messages.Informations.T_McpColumnMappingModeSort,
                "aggregation" => texts.Messages.Informations.T_McpColumnMappingModeAggregation,
                _ => texts.Messages.Informations.T_McpColumnMappingModeSelection
            };
        }

        private static string ColumnMappingMessage(OaxApprovalSubject subject, string targetName, LanguageTexts texts)
        {
            var infos = texts.Messages.Informations;

            var template = subject.MappingSourceReplaced
                ? subject.AffectedNodeCount > 0 ? infos.T_McpSetColumnMappingReplacePrompt : infos.T_McpSetColumnMappingReplacePromptNoResults
                : subject.AffectedNodeCount > 0 ? infos.T_McpSetColumnMappingModePrompt : infos.T_McpSetColumnMappingModePromptNoResults;

            var modeWord = ColumnMappingModeWord(subject.MappingMode, texts);

            // A named mapping parameter takes the place of the node name in the statement.
            var subjectName = string.IsNullOrWhiteSpace(subject.MappingParameterName)
                ? targetName
                : subject.MappingParameterName;

            // Each detail goes along only when the message still fits into the window with it.
            var suffix = string.Empty;

            // Details are added greedily in the listed order. One that would push the full message
            // over the limit is skipped, but a later, shorter one is still tried. For example,
            // with 20 characters of room, a 15-character detail goes in, a following 12-character
            // one is skipped (13 more with its space), and a 4-character one after it still fits
            // (5).
            foreach (var detail in Details())
            {
                if (detail.Length == 0)
                {
                    continue;
                }

                var candidate = suffix.Length == 0 ? detail : suffix + " " + detail;

                // Measured on the fully composed message, so the template's own text and the other
                // placeholders count as well.
                if (Compose(candidate).Length <= MaxApprovalMessageLength)
                {
                    suffix = candidate;
                }
            }

            return Compose(suffix);

            string Compose(string tail)
            {
                return string.Format(
                    template, modeWord, subjectName, subject.MappingColumnsAdded, subject.MappingColumnsRemoved,
                    subject.AffectedNodeCount, tail).TrimEnd();
            }

            IEnumerable<string> Details()
            {
                yield return subject.MappingValuesChanged > 0
                    ? string.Format(infos.T1_McpSetColumnMappingValuesChanged, subject.MappingValuesChanged)
                    : string.Empty;

                yield return subject.MappingReordered
                    ? infos.T1_McpSetColumnMappingReordered
                    : string.Empty;

                yield return string.IsNullOrWhiteSpace(subject.AppName)
                    ? string.Empty
                    : string.Format(infos.T1_McpSetColumnMappingStep, subject.AppName);
            }
        }

        private static string StatisticsMessage(OaxApprovalSubject subject, string targetName, LanguageTexts texts)
        {
            // The result name is cut to 50 characters plus an ellipsis before it goes into either
            // template.
            var resultName = Shorten(subject.ResultName, MaxAssignmentValueLength);
            var computes = subject.StatisticsColumnsToCompute > 0;

            // The bare sentence is built first, because its length decides how many column names
            // fit after it.
            var sentence = Compose(string.Empty);
            var columns = ColumnNamesText(subject, sentence.Length, texts);

            if (columns.Length == 0)
            {
                return sentence;
            }

            return Compose(columns);

            string Compose(string tail)
            {
                // With nothing to compute, the plain read wording is used, without the count of
                // columns to compute or the row count.
                if (!computes)
                {
                    return string.Format(
                        texts.Messages.Informations.T_McpReadStatisticsPrompt,
                        targetName, resultName, subject.ColumnCount, tail).TrimEnd();
                }

                return string.Format(
                    texts.Messages.Informations.T_McpReadStatisticsPromptCompute,
                    targetName, resultName, subject.ColumnCount, subject.StatisticsColumnsToCompute,
                    subject.StatisticsRowCountText, tail).TrimEnd();
            }
        }

        private static string ExecutionMessage(OaxApprovalSubject subject, string targetName, LanguageTexts texts)
        {
            var infos = texts.Messages.Informations;

            var dependencies = subject.ExecuteRunsDependencies ? infos.T_McpExecuteWithDependencies : string.Empty;

            // A single node names how many nodes lose results. A branch either names how many
            // nodes are kept, when some are skipped, or uses the discarding or plain wording.
            if (subject.Kind == OaxApprovalKind.ExecuteNode)
            {
                return string.Format(
                    subject.ExecuteNodesLosingResults > 0 ? infos.T_McpExecuteNodePrompt : infos.T_McpExecuteNodePromptNoResults,
                    targetName, subject.ExecuteNodesLosingResults, dependencies);
            }

            if (subject.ExecuteNodesSkipped > 0)
            {
                return string.Format(
                    infos.T_McpExecuteBranchPromptKeep,
                    targetName, subject.ExecuteNodesToRun, subject.ExecuteNodesSkipped, dependencies);
            }

            return string.Format(
                subject.ExecuteDiscardsResults ? infos.T_McpExecuteBranchPrompt : infos.T_McpExecuteBranchPromptPlain,
                targetName, subject.ExecuteNodesToRun, dependencies);
        }

        private static string ColumnNamesText(OaxApprovalSubject subject, int sentenceLength, LanguageTexts texts)
        {
            if (subject.ColumnNames is null || subject.ColumnNames.Count == 0)
            {
                return string.Empty;
            }

            // The frame is the column-list template with no names in it, so its length is the
            // fixed text every list carries.
            var frameLength = string.Format(texts.Messages.Informations.T1_McpReadStatisticsColumns, string.Empty).Length;
            // The -1 leaves room for the space before the list. For example, a sentence of 110 and
            // a frame of 12 leave 190 − 110 − 12 − 1 = 67 characters for names.
            var budget = MaxApprovalMessageLength - sentenceLength - frameLength - 1;

            var (names, fitted) = FitColumnNames(subject.ColumnNames, budget);

            // When not all names fit, the list is fitted again with room for the "n more" note and
            // its separator. The note is measured with the total count, whose digits are at least
            // as many as those of the count finally shown.
            if (fitted < subject.ColumnNames.Count)
            {
                // Room is kept for the "and n more" note.
                var more = string.Format(texts.Labels.T_McpAssignmentMore, subject.ColumnNames.Count);

                (names, fitted) = FitColumnNames(subject.ColumnNames, budget - more.Length - 2);

                // If not a single name fits beside the note, no list is given at all rather than a
                // bare note.
                if (fitted == 0)
                {
                    return string.Empty;
                }

                names = fitted < subject.ColumnNames.Count
                    ? names + ", " + string.Format(texts.Labels.T_McpAssignmentMore, subject.ColumnNames.Count - fitted)
                    : names;
            }

            if (fitted == 0)
            {
                return string.Empty;
            }

            return string.Format(texts.Messages.Informations.T1_McpReadStatisticsColumns, names);
        }

        private static (string Names, int Count) FitColumnNames(IReadOnlyList<string> columns, int budget)
        {
            var builder = new StringBuilder();
            var count = 0;

            foreach (var column in columns)
            {
                // Blank names are dropped and do not count as placed.
                var name = (column ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ').Trim();

                if (name.Length == 0)
                {
                    continue;
                }

                // A name that does not fit is skipped; it does not end the list, so a later,
                // shorter name can still go in. For example, with budget 12, "Amount" (6) fits,
                // "Description" (6 + 2 + 11) does not, and "Date" (6 + 2 + 4 = 12) does. The count
                // covers placed names only, so the "more" note counts every skipped one.
                if (builder.Length + name.Length + (builder.Length > 0 ? 2 : 0) > budget)
                {
                    continue;
                }

                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }

                builder.Append(name);
                count++;
            }

            return (builder.ToString(), count);
        }

        private static string AssignmentsText(IReadOnlyList<OaxAssignmentSummary>? assignments, LanguageTexts texts)
        {
            if (assignments is null || assignments.Count == 0)
            {
                return string.Empty;
            }

            var builder = new StringBuilder();
            var shown = 0;

            foreach (var assignment in assignments)
            {
                // The parameter name and a plain value are each cut to 50 characters plus an
                // ellipsis.
                var text = Shorten(assignment.Parameter, MaxAssignmentValueLength) + " = " + DescribeAssignment(assignment, texts);

                // The first assignment is always placed, however long it is. After it, the list
                // stops (it does not skip) at the first entry that would pass 120 characters with
                // its separator. For example, with 100 placed and a next entry of 25, 100 + 25 + 2
                // = 127 > 120, so that entry and all later ones go into the "n more" note.
                if (builder.Length > 0 && builder.Length + text.Length + 2 > MaxAssignmentTextLength)
                {
                    break;
                }

                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }

                builder.Append(text);
                shown++;
            }

            if (shown < assignments.Count)
            {
                builder.Append(", ").Append(string.Format(texts.Labels.T_McpAssignmentMore, assignments.Count - shown));
            }

            return builder.ToString();
        }

        private static string DescribeAssignment(OaxAssignmentSummary assignment, LanguageTexts texts)
        {
            return assignment.Kind switch
            {
                OaxAssignmentDisplay.Reference => texts.Labels.T_McpAssignmentReference,
                OaxAssignmentDisplay.Removed => texts.Labels.T_McpAssignmentRemoved,
                OaxAssignmentDisplay.Multiple => string.Format(texts.Labels.T_McpAssignmentMultiple, assignment.Count),
                OaxAssignmentDisplay.Edited => string.Format(texts.Labels.T2_McpAssignmentEdited, assignment.AddedCount, assignment.RemovedCount),
                _ => Shorten(assignment.Value, MaxAssignmentValueLength)
            };
        }

        /// <summary>
        /// A single-line, shortened display form of user-authored text for the confirmation statement.
        /// </summary>
        private static string Shorten(string? text, int maxLength)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var line = text.Replace('\r', ' ').Replace('\n', ' ').Trim();

            if (line.Length > maxLength)
            {
                // The ellipsis comes on top of maxLength: a 60-character line with maxLength 50
                // becomes 51 characters. Line breaks are flattened first, and null gives an empty
                // string.
                return line.Substring(0, maxLength) + "…";
            }

            return line;
        }

        private async Task ClearHighlightAsync(string owner)
        {
            try
            {
                // Bounded by the UI timeout, so a busy dispatcher cannot hold the approval open.
                using var cleanup = new CancellationTokenSource(UiTimeout);

                // This uses its own token, not the call's. The clearing has to run even when the
                // approval ended because the call's token was cancelled. A timeout or any other
                // failure here is only logged.
                await OnUiAsync<object?>(() =>
                {
                    ClearHighlightOnUi(owner);

                    return null;
                }, cleanup.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log?.Warn("MCP: could not clear the highlight in the project tree.", ex);
            }
        }

        private void ClearHighlightOnUi(string owner)
        {
            // A callback of a question that has already ended must not remove the mark of the question
            // that followed it – only the session that set it may clear it.
            if (!string.Equals(Volatile.Read(ref _highlightOwner), owner, StringComparison.Ordinal))
            {
                return;
            }

            // The owner is reset and the mark removed in the same dispatcher call, so no other
            // question's owner write can fall between the two.
            Volatile.Write(ref _highlightOwner, null);

            _window.ProjectController?.TreeView?.MarkHighlight(null, null);
        }

        /// <summary>
        /// Called when a session ends: releases the pin form of that session, so the next request of a
        /// remaining session finds it free.
        /// </summary>
        private void AbortPendingPinPrompt(string sessionId)
        {
            var open = Volatile.Read(ref _openPinPrompt);

            if (open is null || !string.Equals(open, sessionId, StringComparison.Ordinal))
            {
                return;
            }

            // The open form itself is not closed here; only the slot is freed. The form's own
            // finally block then finds another value or none, and leaves it as it is.
            Interlocked.CompareExchange(ref _openPinPrompt, null, open);
        }

        /// <summary>
        /// Called when the sessions end, from the server worker thread: the question is called off via
        /// its own cancellation, so the approval method takes the normal exit path – the queue hold and
        /// the mark go with it. A different question that opened meanwhile must not be touched, hence
        /// the comparison of the gate and the question.
        /// </summary>
        private void AbortPendingApproval(string sessionId)
        {
            var pending = Volatile.Read(ref _openInsertPrompt);

            if (pending is null || !string.Equals(pending.SessionId, sessionId, StringComparison.Ordinal))
            {
                return;
            }

            // The compare-and-swap clears the gate for the question itself. If the approval call
            // already cleared it, or another session's question now holds it, nothing is
            // cancelled. Once this succeeds, the CompareExchange in the approval call's finally
            // block finds the gate empty and does nothing.
            if (Interlocked.CompareExchange(ref _openInsertPrompt, null, pending) != pending)
            {
                return;
            }

            // Off the worker thread the session ends on.
            System.Threading.Tasks.Task.Run(() =>
            {
                // Cancel runs the registered callbacks synchronously on the thread that calls it,
                // and that includes the continuations of the waiting approval call. Running it on
                // a pool thread keeps that work off the worker thread the session ends on.
                try
                {
                    pending.Abort.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // The call finished and disposed its source in the meantime – there is nothing
                    // left to call off.
                }
                catch (Exception ex)
                {
                    _log?.Warn($"MCP: could not call off the approval question of session {sessionId}.", ex);
                }
            });
        }

        public void ForgetSession(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                return;
            }

            // The pin slot, the source reads and the open question are released first. The
            // highlight comes last because it needs the dispatcher.
            AbortPendingPinPrompt(sessionId);

            _appSourceReads.TryRemove(sessionId, out _);

            AbortPendingApproval(sessionId);

            // Checked on the calling thread, so an ordinary session that never marked anything
            // schedules no dispatcher work at all.
            if (string.Equals(Volatile.Read(ref _highlightOwner), sessionId, StringComparison.Ordinal))
            {
                // Queued without waiting, so ending a session never blocks on a busy dispatcher.
                // ClearHighlightOnUi checks the owner again when it runs.
                try
                {
                    _window.Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            ClearHighlightOnUi(sessionId);
                        }
                        catch (Exception ex)
                        {
                            _log?.Warn($"MCP: could not clear the highlight of ended session {sessionId}.", ex);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                catch (Exception ex)
                {
                    _log?.Warn($"MCP: could not reach the UI to clear the highlight of session {sessionId}.", ex);
                }
            }
        }

        // -------------------------------------------------------------------------------------
        // Project mutation
        // -------------------------------------------------------------------------------------

        public async Task<T> MutateProjectAsync<T>(Func<OaxProjectMutation, T> mutate, CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(mutate);

            // The mutation runs inside the same UI trip as the snapshot construction, for the same
            // reason as BuildFromProjectAsync.
            return await BuildFromProjectAsync(access => mutate(new OaxProjectMutation
            {
                Access = access,
                InsertAppNode = InsertAppNodeOnUi,
                InsertBranch = InsertBranchOnUi,
                FindApp = FindInstalledAppOnUi,
                AfterParametersChanged = AfterParametersChangedOnUi,
                AfterNodeRenamed = AfterNodeRenamedOnUi,
                MoveNode = MoveNodeOnUi,
                CopyNode = CopyNodeOnUi,
                ShowNode = ShowNodeOnUi
            }), ct).ConfigureAwait(false);
        }

        // -------------------------------------------------------------------------------------
        // Running
        // -------------------------------------------------------------------------------------

        /// <summary>
        /// Runs one node or branch and reports how it ended.
        ///
        /// The whole execution runs on the dispatcher thread, because the execution tree is not safe
        /// to share; it has no time limit of its own, because a node can rightly run for many minutes;
        /// and the answers the execution is allowed to pose are the ones the request says.
        ///
        /// The execution still ends when the user asks for it – through the progress dialog.
        /// </summary>
        public async Task<OaxRunState> RunNodeAsync(OaxRunRequest request, CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(request);
            ArgumentNullException.ThrowIfNull(request.ResolveTarget);

            var report = new ExecutionReport();
            var nodeRan = false;

            // nodeRan is written on the dispatcher thread. It is read below only when finished is
            // true, which means the awaited work has completed.
            try
            {
                // A run that finishes inside the request's own wait hands its outcome back. Past the
                // wait the handler yields, the run goes on.
                var finished = await OnUiWithoutDeadlineAsync(
                    () => nodeRan = RunOnUi(request, report),
                    started: request.Started,
                    wait: TimeSpan.FromSeconds(request.WaitSeconds),
                    ct).ConfigureAwait(false);

                // The run goes on past the wait. TimedOut only means this call does not know the
                // outcome.
                if (!finished)
                {
                    return OaxRunState.TimedOut;
                }
            }
            catch (ApplicationLogic.Exceptions.ValidationException ex) when (ex.Code == ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.AppInWrongState)
            {
                // The same code the tree itself shows before running a node that is not ready.
                return OaxRunState.AppNotReady;
            }
            catch (OaxArgumentException)
            {
                throw;
            }
            catch (OaxUnavailableException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                // A cancellation is passed on unchanged, including one of the call's own token
                // during the wait.
                throw;
            }
            catch (Exception ex)
            {
                // Execution reports problems through the report and the UI, not by throwing; a throw
                // here is an unexpected error inside the run itself.
                _log?.Warn("MCP: a run did not start.", ex);

                return OaxRunState.RunFailed;
            }

            // RunApp or RunBranch returned false, so nothing ran. This is kept apart from a failed
            // or stopped run.
            if (!nodeRan)
            {
                return OaxRunState.NotRun;
            }

            return report.Aborted ? OaxRunState.Stopped : OaxRunState.Completed;
        }

        /// <summary>
        /// The consent handling of the column statistics read: counts the chosen columns that still
        /// need statistics, asks the user, and computes only after the user's "yes".
        /// </summary>
        public async Task<OaxStatisticsReadOutcome> AskAndComputeColumnStatisticsAsync(
            OaxStatisticsReadRequest request, CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(request);
            ArgumentNullException.ThrowIfNull(request.ResolveTarget);
            ArgumentNullException.ThrowIfNull(request.ResolveResult);

            var columnNames = request.ColumnNames ?? [];

            // This count is made in its own dispatcher trip before the question, so the prompt can
            // say how many columns need computing and over how many rows.
            var missingCheck = await BuildFromProjectAsync(
                access => CountMissingStatistics(access, request.ResolveResult(access), columnNames), ct)
                .ConfigureAwait(false);

            var approval = await AskForApprovalAsync(
                    request.SessionId,
                    new OaxApprovalSubject(
                        OaxApprovalKind.ReadStatistics,
                        TargetName: null,
                        AffectedNodeCount: 0,

                        ResultName: request.ResultName,

                        ColumnNames: columnNames,
                        ColumnCount: columnNames.Count,
                        StatisticsColumnsToCompute: missingCheck.Missing,
                        StatisticsRowCountText: missingCheck.RowCountText),
                    request.ResolveTarget, ct)
                .ConfigureAwait(false);

            // Any answer other than Approved computes nothing and hands the approval state back.
            if (approval != OaxApprovalState.Approved)
            {
                return new OaxStatisticsReadOutcome(approval, OaxStatisticsComputation.NotDue);
            }

            // computation is written on the dispatcher thread and read only when the wait ended
            // with the work finished. Past the wait the outcome is TakenOver, while the computing
            // continues under its dialog.
            var computation = OaxStatisticsComputation.NotDue;

            // The general bounded wait: a table with millions of rows can run for a while, and past
            // the wait the handler yields while the computing continues.
            var finished = await OnUiWithoutDeadlineAsync(
                () => computation = ComputeStatisticsOnUi(request, columnNames),
                request.Started, TimeSpan.FromSeconds(request.WaitSeconds), ct).ConfigureAwait(false);

            return new OaxStatisticsReadOutcome(approval,
                finished ? computation : OaxStatisticsComputation.TakenOver);
        }

        /// <summary>
        /// Counts the chosen columns that have no statistics yet – exactly the set the computing itself
        /// will compute (<see cref="MissingStatisticsColumns"/> applied to the same names) – and the row
        /// count of the table.
        /// </summary>
        private (int Missing, string? RowCountText) CountMissingStatistics(
            OaxProjectAccess access, ApplicationLogic.DataObjects.Results.BaseResult? result,
            IReadOnlyList<string> columnNames)
        {
            // Without the data level nothing gets computed, so the prompt counts zero and uses the
            // plain read wording.
            if ((access.Levels & OaxReleaseLevel.Data) != OaxReleaseLevel.Data)
            {
                return (0, null);
            }

            if (result is not ApplicationLogic.DataObjects.Results.TableReferenceResult tableResult)
            {
                return (0, null);
            }

            try
            {
                var database = access.Project.Database;
                var table = database?.GetTable(tableResult.TableName);

                if (table is null)
                {
                    return (0, null);
                }

                var missing = MissingStatisticsColumns(database!, table, columnNames);

                if (missing.Count == 0)
                {
                    return (0, null);
                }

                // The row count is formatted for the current culture with group separators; under
                // an English culture 1234567 becomes "1,234,567".
                return (missing.Count, table.GetRowCount().ToString("N0", System.Globalization.CultureInfo.CurrentCulture));
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not count the missing column statistics of a table result: {ex.Message}");

                return (0, null);
            }
        }

        /// <summary>
        /// The columns of a chosen set that have no statistics yet: a column whose statistics exist but
        /// whose typed values are incomplete counts as missing as well, and unknown names are dropped.
        /// </summary>
        private static List<ApplicationLogic.DatabaseWrapper.Columns.BaseColumn> MissingStatisticsColumns(
            ApplicationLogic.DatabaseWrapper.DatabaseWrapper database, ApplicationLogic.DatabaseWrapper.Table table,
            IReadOnlyList<string> columnNames)
        {
            var missing = new List<ApplicationLogic.DatabaseWrapper.Columns.BaseColumn>();

            // Only the first 20 names are looked at. TryGetColumnStatistics uses the same cap, so
            // the count in the prompt and the computing cover the same columns.
            foreach (var name in columnNames.Take(MaxStatisticsColumns))
            {
                ApplicationLogic.DatabaseWrapper.Columns.BaseColumn? column;

                try
                {
                    column = table.GetColumn(name);
                }
                catch (ApplicationLogic.Exceptions.OAException)
                {
                    // A lookup that fails with OAException is treated like an unknown name and the
                    // column is dropped.
                    continue;
                }

                if (column is null)
                {
                    continue;
                }

                // A column whose statistics exist but whose typed values are incomplete counts as
                // missing. DescribeColumnStatistics uses the same rule to report NotComputed.
                if (!database.TryGetColumnStatistics(table, column, out var statistics) || !statistics.TypedValuesComplete)
                {
                    missing.Add(column);
                }
            }

            return missing;
        }

        private OaxStatisticsComputation ComputeStatisticsOnUi(
            OaxStatisticsReadRequest request, IReadOnlyList<string> columnNames)
        {
            // This runs inside BuildOnUi, so an open modal dialog or a closed project fails with
            // the same exceptions as a snapshot does.
            return BuildOnUi(access =>
            {
                // The release may have been withdrawn while the question was open.
                if ((access.Levels & OaxReleaseLevel.Data) != OaxReleaseLevel.Data)
                {
                    return OaxStatisticsComputation.NotDue;
                }

                var result = request.ResolveResult(access) as ApplicationLogic.DataObjects.Results.TableReferenceResult;

                if (result is null)
                {
                    return OaxStatisticsComputation.NotDue;
                }

                var database = access.Project.Database;

                ApplicationLogic.DatabaseWrapper.Table? table;
                List<ApplicationLogic.DatabaseWrapper.Columns.BaseColumn> missingColumns;

                try
                {
                    table = database?.GetTable(result.TableName);

                    if (table is null)
                    {
                        return OaxStatisticsComputation.NotDue;
                    }

                    // The missing set is worked out again here, so columns computed meanwhile are
                    // not done twice. The number can be lower than the one the prompt showed.
                    missingColumns = MissingStatisticsColumns(database!, table, columnNames);
                }
                catch (Exception ex)
                {
                    _log?.Warn($"MCP could not look up the table to compute column statistics for: {ex.Message}");

                    return OaxStatisticsComputation.NotDue;
                }

                if (missingColumns.Count == 0)
                {
                    return OaxStatisticsComputation.NotDue;
                }

                var missingNames = missingColumns.Select(column => column.GetName()).ToList();

                // The computing runs under the GUI's own progress dialog with its own cancel.
                var texts = Application.LanguageHandler.AllText;
                // stopped is written inside the task and read after the dialog closes. It is set
                // only from the token, so a cancel that came after the last column still counts as
                // stopped.
                var stopped = false;

                ApplicationLogic.Tasks.CancelableTask? computing = null;

                // computing is declared null first so the task body can refer to its own instance
                // when it raises progress. The cancel registration is disposed when the body
                // returns, so CancelOperation can only be reached while the body runs.
                computing = new ApplicationLogic.Tasks.CancelableTask(token =>
                {
                    // A cancel of the dialog stops the database operation under way as well.
                    using var abort = token.Register(() => database!.CancelOperation());

                    // Column groups are independent, so they are computed in parallel.
                    System.Threading.Tasks.Parallel.ForEach(
                        table.GroupColumnsByIndexSet(missingNames),
                        group =>
                        {
                            // This runs once per column group, the groups in parallel. After a
                            // cancel each group stops before its next column; a column already
                            // started finishes or is cut short by CancelOperation.
                            foreach (var column in group)
                            {
                                if (token.IsCancellationRequested)
                                {
                                    return;
                                }

                                database!.CalcColumnStats(table, column);

                                computing!.RaiseUpdateEvent(
                                    string.Format(texts.Messages.Informations.T1_CalculatedColumnStatistic, column.GetName()), true);
                            }
                        });

                    stopped = token.IsCancellationRequested;
                });

                var dialog = new Framework.GUI.Dialogs.TaskDialog(
                    computing, texts.Labels.T_LoadColumnStatistics, missingColumns.Count, _window);

                dialog.RegisterCallback(access.Project);
                // The dialog is modal: the dispatcher thread stays in this call until the task
                // ends. That is why the caller waits only for a bounded time.
                dialog.ShowDialog();

                // A stop takes precedence over a task error.
                if (stopped)
                {
                    return OaxStatisticsComputation.Stopped;
                }

                return dialog.TaskException
                    ? OaxStatisticsComputation.NotCalculable
                    : OaxStatisticsComputation.Completed;
            });
        }

        /// <summary>
        /// The serialized part of the run – the dispatcher thread, since the execution tree is not
        /// safe to share. The answers the execution may pose come from the request.
        /// </summary>
        private bool RunOnUi(OaxRunRequest request, ExecutionReport report)
        {
            return BuildOnUi(access =>
            {
                var node = request.ResolveTarget(access) as ExecutableNodeHandler;

                if (node is null)
                {
                    throw new OaxArgumentException(
                        "This node is not something that runs - a parameter or a result cannot be executed. Pick a node whose nodeType is 'app', 'switch', 'group' or 'root'.");
                }

                var tree = _window.ProjectController?.TreeView;

                if (tree is null)
                {
                    throw new OaxUnavailableException(
                        "The project tree is not available, so nothing was run.",
                        "Ask the user whether openAnalyzerX still has their project open, then call again.");
                }

                // The predecessors are offered to run once per run, and only when the request asks so.
                var predecessorsRun = false;

                // RunPredecessors answers yes at most once per run, and only when the request asks
                // for dependencies. Every later offer in the same run is refused.
                var answers = new ExecutionAnswers
                {
                    KeepResults = () => request.KeepResults,
                    RunPredecessors = _ =>
                    {
                        if (predecessorsRun || !request.RunDependencies)
                        {
                            return false;
                        }

                        predecessorsRun = true;
                        return true;
                    }
                };

                var ran = request.Branch
                    ? tree.RunBranch(node, answers, report)
                    : tree.RunApp(node, answers, report);

                // Called even when nothing ran, since ran == false counts as a failed run.
                EndRunThroughAfterRun(request, node, ran, report);

                return ran;
            });
        }

        /// <summary>
        /// Ends the run-through mode when the user stopped the run or a step of it failed.
        /// </summary>
        private void EndRunThroughAfterRun(OaxRunRequest request, BaseNodeHandler node, bool ran, ExecutionReport report)
        {
            // There is nothing to end when the mode is off.
            if (_runThrough is null || !_runThrough.Describe().IsOn)
            {
                return;
            }

            try
            {
                OaxRunThroughEndReason? reason = null;

                // A user stop is checked first, so a stopped run that also left a failed step ends
                // with UserStoppedRun.
                if (report.Aborted)
                {
                    reason = OaxRunThroughEndReason.UserStoppedRun;
                }
                else if (!ran || request.HasFailedStep?.Invoke(node) == true)
                {
                    reason = OaxRunThroughEndReason.RunFailed;
                }

                // End returns true only for the call that actually switched the mode off, so the
                // audit line is written once.
                if (reason is { } ended && _runThrough.End(ended))
                {
                    _log?.Audit($"MCP run-through mode ended: {ended} in a run of the client.");
                }
            }
            catch (Exception ex)
            {
                _log?.Warn("MCP: the run-through mode could not follow the end of a run.", ex);
            }
        }

        private void MoveNodeOnUi(OaxMoveNodeRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            if (request.Node is not ExecutableNodeHandler node)
            {
                throw new ArgumentException("Only an executable node can be moved.", nameof(request));
            }

            if (request.Destination is not ExecutableNodeHandler destination)
            {
                throw new ArgumentException("A move needs an executable node as its destination.", nameof(request));
            }

            // Without a tree view the move does nothing and raises no exception.
            _window.ProjectController?.TreeView?.MoveNodeTo(node, destination, request.Position);
        }

        private BaseNodeHandler CopyNodeOnUi(OaxCopyNodeRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            if (request.Node is not ExecutableNodeHandler node)
            {
                throw new ArgumentException("Only an executable node can be copied.", nameof(request));
            }

            if (request.Destination is not ExecutableNodeHandler destination)
            {
                throw new ArgumentException("A copy needs an executable node as its destination.", nameof(request));
            }

            var copy = _window.ProjectController?.TreeView?.CopyNodeTo(node, destination, request.Position, request.IncludeSubtree);

            // For a copy a missing tree is an error, because the caller needs the new node.
            if (copy is null)
            {
                throw new InvalidOperationException("The project tree is not available, so nothing was copied.");
            }

            return copy;
        }

        private BaseApp? FindInstalledAppOnUi(string? globalId)
        {
            if (string.IsNullOrWhiteSpace(globalId))
            {
                return null;
            }

            return _window.ProjectController?.Apps?
                .FirstOrDefault(app => string.Equals(app?.GlobalID, globalId, StringComparison.OrdinalIgnoreCase));
        }

        private bool AfterParametersChangedOnUi(AppNodeHandler node)
        {
            ArgumentNullException.ThrowIfNull(node);

            try
            {
                // The parameter view is updated first; then the node's results and properties are
                // cleared and the result views refreshed. A failure leaves the written values in
                // place and only returns false.
                _window.ProjectController?.ParamInfo?.UpdateTree();
                node.ClearResults();
                node.ClearProperties();
                _window.ProjectController?.UpdateResults(true);

                return true;
            }
            catch (Exception ex)
            {
                _log?.Warn("MCP: the follow-up after a parameter change failed. The values were written; the views and the discarded results may not match them.", ex);

                return false;
            }
        }

        private bool AfterNodeRenamedOnUi(BaseNodeHandler node)
        {
            ArgumentNullException.ThrowIfNull(node);

            try
            {
                node.UpdateAll();
                _window.ProjectController?.ParamInfo?.UpdateTree();

                return true;
            }
            catch (Exception ex)
            {
                _log?.Warn("MCP: the follow-up after a rename failed. The name was written; the tree row or the parameter view may still show the old one.", ex);

                return false;
            }
        }

        private OaxShowNodeOutcome ShowNodeOnUi(OaxShowNodeRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            if (request.Node is null)
            {
                throw new OaxArgumentException("No node was given to point the user at.");
            }

            var tree = _window.ProjectController?.TreeView;

            if (tree is null)
            {
                throw new OaxUnavailableException(
                    "This instance has no project tree to point at.",
                    "Nothing was moved. Tell the user which node you mean by name instead.");
            }

            var expanded = false;

            if (request.IncludeSubtree)
            {
                try
                {
                    // A failure to open the subtree is only logged. The node is still brought into
                    // view and selected.
                    tree.ExpandBranch(request.Node, 0);
                    expanded = true;
                }
                catch (Exception ex)
                {
                    _log?.Warn("MCP: the subtree of the node the client pointed at could not be opened. The node itself may still have been brought into view.", ex);
                }
            }

            var inView = tree.TryBringIntoView(request.Node);
            var selected = false;

            try
            {
                tree.SelectItem(request.Node);

                // Read back rather than assumed: the show counts as selected only when the
                // controller now reports this node. When it does not, the stored tool selection is
                // reset to null, so an earlier one no longer counts.
                selected = ReferenceEquals(_window.ProjectController?.SelectedNodeHandler, request.Node);

                // Remembered, so the next snapshot knows the selection came from the tool.
                Volatile.Write(ref _toolSelection, selected ? new WeakReference<BaseNodeHandler>(request.Node) : null);
            }
            catch (Exception ex)
            {
                _log?.Warn("MCP: the node the client pointed at could not be selected. It may still have been brought into view.", ex);
            }

            return new OaxShowNodeOutcome(inView, selected, expanded);
        }

        private AppNodeHandler InsertAppNodeOnUi(OaxInsertAppNodeRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            if (request.App is null)
            {
                throw new OaxArgumentException("No app was given to insert.");
            }

            if (request.Parent is null)
            {
                throw new OaxArgumentException("No parent node was given to insert under.");
            }

            var project = _window.ProjectController?.Project;
            var tree = _window.ProjectController?.TreeView;

            if (project is null || tree is null)
            {
                throw new OaxUnavailableException(
                    "The project tree of this openAnalyzerX instance is not available right now.",
                    "Ask the user whether a project is open, then call again.");
            }

            // A switch app gets a SwitchNodeHandler; both are used through the AppNodeHandler
            // type.
            AppNodeHandler handler = request.App is SwitchApp
                ? new SwitchNodeHandler(request.App, project)
                : new AppNodeHandler(request.App, project);

            if (!string.IsNullOrWhiteSpace(request.DisplayName))
            {
                handler.DisplayName = request.DisplayName;
            }

            // The node is registered before it is added to the tree. If the add fails,
            // RollBackInsert takes it out of the tree if it got in, and unregisters it.
            handler.RegisterNode();

            try
            {
                tree.AddNodeAsChild(handler, request.Parent, false, request.Index);
            }
            catch
            {
                RollBackInsert(handler);
                throw;
            }

            // Only a node that the add left selected gets its views refreshed.
            RefreshViewsForInsertedNode(tree, handler);

            return handler;
        }

        private IReadOnlyList<BaseNodeHandler> InsertBranchOnUi(OaxInsertBranchRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            if (request.Parent is null)
            {
                throw new OaxArgumentException("No parent node was given to insert the branch under.");
            }

            if (request.Nodes is null || request.Nodes.Count == 0)
            {
                throw new OaxArgumentException("No branch was given to insert.");
            }

            var project = _window.ProjectController?.Project;
            var tree = _window.ProjectController?.TreeView;

            if (project is null || tree is null)
            {
                throw new OaxUnavailableException(
                    "The project tree of this openAnalyzerX instance is not available right now.",
                    "Ask the user whether a project is open, then call again.");
            }

            var built = new List<BaseNodeHandler>(request.Nodes.Count);

            try
            {
                // The described nodes come in pre-order: every entry names a parent that came before it.
                foreach (var described in request.Nodes)
                {
                    // Worked through, the pre-order rule reads: [root(-1), A(0), B(0), C(1)]
                    // builds root with children A and B, and C under A. A second -1 entry, or a
                    // first entry that names a parent index, throws, and the rollback runs.
                    var node = Build(described, project);

                    if (described.ParentIndex < 0)
                    {
                        if (built.Count > 0)
                        {
                            throw new OaxArgumentException("A branch has exactly one root, and this one names a second.");
                        }
                    }
                    else
                    {
                        if (described.ParentIndex >= built.Count)
                        {
                            throw new OaxArgumentException("The branch is not in pre-order: an entry names a parent that does not come before it.");
                        }

                        built[described.ParentIndex].AddChild(node);
                    }

                    built.Add(node);
                }

                // Apps are registered only once the whole shape is built, so a description that
                // fails to build never registers anything.
                foreach (var node in built)
                {
                    if (node is AppNodeHandler appNode)
                    {
                        appNode.RegisterNode();
                    }
                }

                // The branch is attached to the project tree last, and a negative index appends
                // it. Up to here a failure has only left a detached shape behind.
                if (request.Index >= 0)
                {
                    request.Parent.AddChildAt(built[0], request.Index);
                }
                else
                {
                    request.Parent.AddChild(built[0]);
                }
            }
            catch
            {
                RollBackBranch(built);
                throw;
            }

            // This is presentation after a completed insert. Failures here are only logged, and
            // the built nodes are still returned.
            try
            {
                tree.ExpandRow(request.Parent);
                tree.ExpandBranch(built[0], 0);
                tree.SelectItem(built[0]);
                _window.SelectRibbonPage("Edit");
            }
            catch (Exception ex)
            {
                _log?.Warn("MCP: the branch was inserted, but the tree could not be opened or selected afterwards. The nodes are there; the user may have to expand them by hand.", ex);
            }

            return built;
        }

        private BaseNodeHandler Build(OaxDescribedNode described, Project project)
        {
            if (described.IsGroup)
            {
                var group = new GroupNodeHandler(project);

                if (!string.IsNullOrWhiteSpace(described.DisplayName))
                {
                    group.DisplayName = described.DisplayName;
                }

                return group;
            }

            // An app that is no longer installed throws inside the build loop, so the whole branch
            // is rolled back.
            var app = FindInstalledAppOnUi(described.GlobalId)
                ?? throw new OaxArgumentException(
                    "One of the apps of this branch is not installed on this instance any more, so the branch was not built. Get current ids from oax_get_catalogue or oax_find_apps.");

            AppNodeHandler handler = app is SwitchApp
                ? new SwitchNodeHandler(app, project)
                : new AppNodeHandler(app, project);

            if (!string.IsNullOrWhiteSpace(described.DisplayName))
            {
                handler.DisplayName = described.DisplayName;
            }

            return handler;
        }

        private void RollBackBranch(List<BaseNodeHandler> built)
        {
            if (built is null || built.Count == 0)
            {
                return;
            }

            var root = built[0];

            if (root.ParentHandler is not null)
            {
                try
                {
                    root.RemoveSelf();

                    return;
                }
                catch (Exception ex)
                {
                    _log?.Warn("Could not take a half inserted branch back out of the project tree.", ex);
                }
            }

            var registered = built.Count(node => node is AppNodeHandler);
            var unregistered = 0;

            foreach (var node in built)
            {
                if (node is not AppNodeHandler appNode)
                {
                    continue;
                }

                // Each unregister is tried even after an earlier one failed. The difference
                // between the two counts is what the warning reports.
                try
                {
                    appNode.UnRegisterNode();
                    unregistered++;
                }
                catch (Exception ex)
                {
                    _log?.Warn("Could not unregister a node after a failed branch insert.", ex);
                }
            }

            if (unregistered < registered)
            {
                _log?.Warn(
                    $"Branch insert rolled back incompletely: {unregistered} of {registered} "
                    + "registered node(s) could be unregistered. Local ids may be left behind without a node in the tree.");
            }
        }

        private void RefreshViewsForInsertedNode(TreeView tree, AppNodeHandler handler)
        {
            try
            {
                var controller = _window.ProjectController;

                if (controller is null || !ReferenceEquals(controller.SelectedNodeHandler, handler))
                {
                    return;
                }

                // Selecting the node again refreshes the views that show it.
                controller.SelectedNodeHandler = null;
                // The null step makes the second assignment a change of value rather than a repeat
                // of the same one.
                controller.SelectedNodeHandler = handler;

                tree.UpdateLinkIcons(handler);
                tree.UpdateLayoutIndicators(handler, false);
            }
            catch (Exception ex)
            {
                _log?.Warn("MCP insert: could not refresh the views for the inserted node.", ex);
            }
        }

        private void RollBackInsert(AppNodeHandler handler)
        {
            try
            {
                // Each step is tried on its own, so failing to remove the node does not keep it
                // from being unregistered.
                if (handler.ParentHandler is not null)
                {
                    handler.RemoveSelf();
                }
            }
            catch (Exception ex)
            {
                _log?.Warn("Could not take a half inserted node back out of the project tree.", ex);
            }

            try
            {
                handler.UnRegisterNode();
            }
            catch (Exception ex)
            {
                _log?.Warn("Could not unregister a node after a failed insert.", ex);
            }
        }

        // -------------------------------------------------------------------------------------
        // Installed apps and documentation
        // -------------------------------------------------------------------------------------

        private string? TryGetInstalledAppDocumentation(string globalId, string language)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(globalId))
                {
                    return null;
                }

                var apps = _window.ProjectController?.Apps;

                if (apps is null)
                {
                    return null;
                }

                foreach (var app in apps)
                {
                    if (string.Equals(app?.GlobalID, globalId, StringComparison.OrdinalIgnoreCase))
                    {
                        return app.GetDocumentation(language);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the documentation of an installed app: {ex.Message}");

                return null;
            }
        }

        private string? TryGetInstalledAppVersion(string globalId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(globalId))
                {
                    return null;
                }

                var apps = _window.ProjectController?.Apps;

                if (apps is null)
                {
                    return null;
                }

                foreach (var app in apps)
                {
                    if (string.Equals(app?.GlobalID, globalId, StringComparison.OrdinalIgnoreCase))
                    {
                        return app.VersionString;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the installed version of an app: {ex.Message}");

                return null;
            }
        }

        private static T Memoized<T>(Dictionary<string, T> memo, string globalId, Func<string, T> read)
        {
            // Blank ids are read every time and never stored, so the memo never holds a blank key.
            if (string.IsNullOrWhiteSpace(globalId))
            {
                return read(globalId);
            }

            if (memo.TryGetValue(globalId, out var known))
            {
                return known;
            }

            var value = read(globalId);
            // Null results are stored too, so an id that is not installed is searched for only
            // once per snapshot.
            memo[globalId] = value;

            return value;
        }

        private bool? MemoizedExpanded(Dictionary<BaseNodeHandler, bool?> memo, BaseNodeHandler? node)
        {
            if (node is null)
            {
                return null;
            }

            if (memo.TryGetValue(node, out var known))
            {
                return known;
            }

            var expanded = _window.ProjectController?.TreeView?.TryGetRowExpanded(node);
            memo[node] = expanded;

            return expanded;
        }

        private string? TryGetDocumentedAppVersion(string globalId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(globalId))
                {
                    return null;
                }

                if (_policy?.IsAllowed(OaxDataClass.AppDocumentation) != true)
                {
                    return null;
                }

                var library = GetAppDocLibrary();

                if (library?.Profiles is null)
                {
                    return null;
                }

                foreach (var profile in library.Profiles)
                {
                    if (string.Equals(profile?.GlobalId, globalId, StringComparison.OrdinalIgnoreCase))
                    {
                        return profile.AppVersion;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the documented version of an app: {ex.Message}");

                return null;
            }
        }

        private OaxAppProfileInfo? TryGetAppProfile(string globalId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(globalId))
                {
                    return null;
                }

                if (_policy?.IsAllowed(OaxDataClass.AppDocumentation) != true)
                {
                    return null;
                }

                var library = GetAppDocLibrary();

                if (library?.Profiles is null)
                {
                    return null;
                }

                foreach (var profile in library.Profiles)
                {
                    if (string.Equals(profile?.GlobalId, globalId, StringComparison.OrdinalIgnoreCase))
                    {
                        return profile;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the effect profile of an app: {ex.Message}");

                return null;
            }
        }

        private int? TryGetAppProfileDocVersion()
        {
            try
            {
                if (_policy?.IsAllowed(OaxDataClass.AppDocumentation) != true)
                {
                    return null;
                }

                var docVersion = GetAppDocLibrary()?.DocVersion ?? 0;

                // Zero, a negative version or a missing library all come out as null.
                return docVersion <= 0 ? null : docVersion;
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the documentation version: {ex.Message}");

                return null;
            }
        }

        private string? TryGetInstalledAppName(string globalId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(globalId))
                {
                    return null;
                }

                var apps = _window.ProjectController?.Apps;

                if (apps is null)
                {
                    return null;
                }

                foreach (var app in apps)
                {
                    if (string.Equals(app?.GlobalID, globalId, StringComparison.OrdinalIgnoreCase))
                    {
                        return app.GetLocalizedAppDisplayName(true);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the installed name of an app: {ex.Message}");

                return null;
            }
        }

        // -------------------------------------------------------------------------------------
        // Table results
        // -------------------------------------------------------------------------------------

        private OaxTableShape? TryGetTableShape(Project project, BaseResult result)
        {
            try
            {
                if (result is not TableReferenceResult tableResult)
                {
                    return null;
                }

                var table = project.Database?.GetTable(tableResult.TableName);

                if (table is null)
                {
                    return null;
                }

                // An empty table needs no data files and still reports its column count.
                var rowCount = table.GetRowCount();

                // Rows without data files behind them have no reliable shape.
                if (rowCount > 0 && !table.HasDataFiles())
                {
                    return null;
                }

                return new OaxTableShape(rowCount, table.GetColumnCount());
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the size of a table result: {ex.Message}");

                return null;
            }
        }

        private IReadOnlyList<OaxTableColumn> TryGetTableColumns(
            Project project, BaseApp? app, BaseResult result, int offset, int limit, OaxReleaseLevel levels)
        {
            // Without the table-columns level no column goes out, not even its name.
            if ((levels & OaxReleaseLevel.TableColumns) != OaxReleaseLevel.TableColumns)
            {
                return Array.Empty<OaxTableColumn>();
            }

            // A negative offset or a limit of zero or less gives an empty page, not an error.
            if (offset < 0 || limit <= 0)
            {
                return Array.Empty<OaxTableColumn>();
            }

            // For example, a limit of 5000 gives a page of 1000, and offset 1000 with limit 50
            // gives the columns at positions 1000 to 1049 in table order.
            var pageSize = Math.Min(limit, MaxTableColumns);

            try
            {
                if (result is not TableReferenceResult tableResult)
                {
                    return Array.Empty<OaxTableColumn>();
                }

                var table = project.Database?.GetTable(tableResult.TableName);

                if (table is null)
                {
                    return Array.Empty<OaxTableColumn>();
                }

                var columns = new List<OaxTableColumn>();

                foreach (var column in table.GetAllColumns().Skip(offset))
                {
                    if (columns.Count >= pageSize)
                    {
                        break;
                    }

                    var name = column.GetName();
                    string? displayName = null;

                    try
                    {
                        // Failing to read a layout costs only this column's display name; the
                        // column still goes out.
                        var layout = app?.GetColumnLayout(name);

                        if (layout is not null && layout.HasColumnDisplayNameSet())
                        {
                            displayName = layout.ColumnDisplayName;
                        }
                    }
                    catch (Exception)
                    {
                        // Without a readable layout the column goes out under its own name only.
                    }

                    columns.Add(new OaxTableColumn(name, displayName, OaxColumnTypeName.Of(column)));
                }

                return columns;
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the columns of a table result: {ex.Message}");

                return Array.Empty<OaxTableColumn>();
            }
        }

        private OaxColumnStatisticsResult TryGetColumnStatistics(
            Project? project, BaseResult result, IReadOnlyList<string>? columnNames, OaxReleaseLevel levels)
        {
            if ((levels & OaxReleaseLevel.Data) != OaxReleaseLevel.Data)
            {
                return OaxColumnStatisticsResult.Nothing(OaxColumnStatisticsOutcome.NotReleased);
            }

            if (result is not TableReferenceResult tableResult)
            {
                return OaxColumnStatisticsResult.Nothing(OaxColumnStatisticsOutcome.NotATable);
            }

            // An empty or missing name list is delivered as an empty result, not as a failure.
            if (columnNames is null || columnNames.Count == 0)
            {
                return OaxColumnStatisticsResult.Delivered(Array.Empty<OaxColumnStatistics>());
            }

            try
            {
                var database = project?.Database;
                var table = database?.GetTable(tableResult.TableName);

                if (table is null)
                {
                    return OaxColumnStatisticsResult.Nothing(OaxColumnStatisticsOutcome.Unavailable);
                }

                var statistics = new List<OaxColumnStatistics>();

                foreach (var name in columnNames)
                {
                    // At most 20 entries go out. Every name yields one, unknown names included, so
                    // names past the 20th are not looked at.
                    if (statistics.Count >= MaxStatisticsColumns)
                    {
                        break;
                    }

                    statistics.Add(DescribeColumnStatistics(database!, table, name));
                }

                return OaxColumnStatisticsResult.Delivered(statistics);
            }
            catch (Exception ex)
            {
                _log?.Warn($"MCP could not read the column statistics of a table result: {ex.Message}");

                return OaxColumnStatisticsResult.Nothing(OaxColumnStatisticsOutcome.Unavailable);
            }
        }

        private static OaxColumnStatistics DescribeColumnStatistics(
            ApplicationLogic.DatabaseWrapper.DatabaseWrapper database, ApplicationLogic.DatabaseWrapper.Table table,
            string columnName)
        {
            ApplicationLogic.DatabaseWrapper.Columns.BaseColumn? column;

            try
            {
                column = table.GetColumn(columnName);
            }
            catch (ApplicationLogic.Exceptions.OAException)
            {
                return OaxColumnStatistics.UnknownColumn(columnName);
            }

            if (column is null)
            {
                return OaxColumnStatistics.UnknownColumn(columnName);
            }

            var dataType = OaxColumnTypeName.Of(column);

            if (!database.TryGetColumnStatistics(table, column, out var statistics) || !statistics.TypedValuesComplete)
            {
                return OaxColumnStatistics.NotComputed(columnName, dataType);
            }

            return new OaxColumnStatistics
            {
                Name = columnName,
                DataType = dataType,
                State = OaxColumnStatisticsState.Computed,
                RowCount = statistics.Count,
                CountNull = statistics.CountNullValue,
                CountDistinct = statistics.CountDistinctValue,
                MinNumber = statistics.MinNumber,
                MaxNumber = statistics.MaxNumber,
                SumNumber = statistics.SumNumber,
                AvgNumber = statistics.AvgNumber,
                VariancePopulation = statistics.VariancePopulation,
                StdDevPopulation = statistics.StdDevPopulation,
                VarianceSample = statistics.VarianceSample,
                StdDevSample = statistics.StdDevSample,
                MinDate = statistics.MinDate,
                MaxDate = statistics.MaxDate,
                MinTime = statistics.MinTime,
                MaxTime = statistics.MaxTime,
                MinTextLength = statistics.MinTextLength,
                MaxTextLength = statistics.MaxTextLength,
                CountFalse = statistics.CountFalse,
                CountTrue = statistics.CountTrue
            };
        }

        // -------------------------------------------------------------------------------------
        // Activity
        // -------------------------------------------------------------------------------------

        public bool IsBusy(out string? reason)
        {
            return GetActivity(out reason) != OaxActivity.Idle;
        }

        public OaxActivity GetActivity(out string? reason)
        {
            // A running task dialog is checked first, so it wins over an app reload or a restore
            // in progress.
            if (Framework.GUI.Dialogs.TaskDialog.IsAnyTaskRunning)
            {
                reason = "openAnalyzerX is running a long operation, for example executing nodes, so it cannot answer right now. Wait and try again - do NOT ask the user to close the progress dialog: that aborts the run and leaves a partial result behind.";
                return OaxActivity.Running;
            }

            if (_window.ProjectController?.TemplatesReloading == true)
            {
                reason = "The app store is currently being reloaded. Try again shortly.";
                return OaxActivity.ReloadingApps;
            }

            if (_window.ProjectController?.Project?.ResultRestore?.IsBusy == true)
            {
                reason = "Results of the project are currently being restored. Try again shortly.";
                return OaxActivity.RestoringResults;
            }

            reason = null;
            return OaxActivity.Idle;
        }

        public OaxRunSigns GetRunSigns()
        {
            var currentNodeId = ApplicationLogic.Tasks.ExecutionHeartbeat.CurrentNodeId;

            OAXMcpTools.Contracts.OaxNodeId? currentStepId = null;
            string? currentStepName = null;

            if (!string.IsNullOrEmpty(currentNodeId))
            {
                // Only the register already built is used, and nothing is rebuilt here. A node
                // that is not in it comes out without an id or a name.
                var register = _idHashes.Nodes;

                if (register is not null && register.TryDescribe(currentNodeId, out var id, out var name))
                {
                    currentStepId = id;
                    currentStepName = name;
                }
            }

            return new OaxRunSigns
            {
                UiIdleMs = ApplicationLogic.Tasks.ExecutionHeartbeat.UiIdleMs,
                RunIdleMs = ApplicationLogic.Tasks.ExecutionHeartbeat.RunIdleMs,
                IsExecuting = ApplicationLogic.Tasks.ExecutionHeartbeat.IsExecuting,
                StepsRemaining = ApplicationLogic.Tasks.ExecutionHeartbeat.StepsRemaining,
                CurrentStepId = currentStepId,
                CurrentStepName = currentStepName,
                CurrentStepRunningMs = ApplicationLogic.Tasks.ExecutionHeartbeat.CurrentStepRunningMs
            };
        }

        public OaxAppDocumentation? TryGetCuratedDocumentation(string globalId, string? version)
        {
            if (string.IsNullOrWhiteSpace(globalId))
            {
                return null;
            }

            var profile = GetAppDocLibrary()?.Profiles?
                .FirstOrDefault(entry => string.Equals(entry.GlobalId, globalId, StringComparison.OrdinalIgnoreCase));

            if (profile is null)
            {
                return null;
            }

            // Text is always null here. VersionMatches needs both versions non-blank and equal
            // ignoring case: "2.1" and "2.1" match, and a blank requested version never does.
            return new OaxAppDocumentation
            {
                Text = null,
                Version = profile.AppVersion,
                VersionMatches = !string.IsNullOrWhiteSpace(version)
                    && !string.IsNullOrWhiteSpace(profile.AppVersion)
                    && string.Equals(profile.AppVersion, version, StringComparison.OrdinalIgnoreCase)
            };
        }

        public OaxAppDocLibrary? GetAppDocLibrary()
        {
            return AppDocsLoader.Get(_window.Application?.SystemSettings, _log);
        }

        public OaxConceptLibrary? GetConceptLibrary()
        {
            return ConceptDocsLoader.Get(_window.Application?.SystemSettings, _log);
        }

        // -------------------------------------------------------------------------------------
        // Dispatcher
        // -------------------------------------------------------------------------------------

        /// <summary>
        /// Runs work on the dispatcher without a deadline of its own: the caller waits up to
        /// <paramref name="wait"/> and then yields, while the work goes on and is watched for errors.
        /// </summary>
        internal async Task<bool> OnUiWithoutDeadlineAsync(Action work, Action? started, TimeSpan wait, CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(work);

            // started runs on the dispatcher thread just before the work, inside the same
            // dispatcher operation.
            var running = _window.Dispatcher.InvokeAsync(() =>
            {
                started?.Invoke();
                work();
            }, System.Windows.Threading.DispatcherPriority.Normal).Task;

            using var waiting = CancellationTokenSource.CreateLinkedTokenSource(ct);

            // The delay uses a linked source, so it can be cancelled once the work wins the race
            // without cancelling the caller's token.
            var deadline = Task.Delay(wait, waiting.Token);

            // If ct is cancelled, the delay ends as cancelled and wins the race.
            // ThrowIfCancellationRequested below then throws instead of reporting a time-out.
            if (await Task.WhenAny(running, deadline).ConfigureAwait(false) == running)
            {
                waiting.Cancel();
                // Awaited so that an exception thrown by the work reaches the caller.
                await running.ConfigureAwait(false);

                return true;
            }

            // The work is not cancelled. From here on its only observer is the fault logger.
            WatchAfterDeadline(running);
            ct.ThrowIfCancellationRequested();

            return false;
        }

        private void WatchAfterDeadline(Task running)
        {
            // With OnlyOnFaulted, work that ends normally after its caller gave up leaves no
            // trace.
            running.ContinueWith(
                finished => _log?.Warn("MCP: a long operation that outlived its caller ended with an error.", finished.Exception),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted,
                TaskScheduler.Default);
        }

        private async Task<T> OnUiAsync<T>(Func<T> work, CancellationToken ct)
        {
            var dispatcher = _window.Dispatcher;

            // On the dispatcher thread the work runs inline, because queueing it and then waiting
            // would block the very thread that has to run it. No timeout applies in that case.
            if (dispatcher.CheckAccess())
            {
                return work();
            }

            // After UiTimeout the wait ends with a TimeoutException, while the queued work may
            // still run later. The token can only withdraw the operation before it starts.
            return await dispatcher.InvokeAsync(work, System.Windows.Threading.DispatcherPriority.Normal, ct)
                .Task.WaitAsync(UiTimeout, ct).ConfigureAwait(false);
        }

        private sealed class AppSourceRead
        {
            public required string ContentHash { get; init; }

            public required DateTime ExpiresUtc { get; init; }

            public required int Stretches { get; init; }

            /// <summary>
            /// A (file, offset) pair is one stretch. The set is used only under the lock on its own
            /// record.
            /// </summary>
            public HashSet<(string File, int Offset)> Taken { get; } = new();
        }
    }
}
