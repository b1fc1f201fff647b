using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;

namespace OAXMcpTools
{
    /// <summary>
    /// What the tools may ask of the running instance. The program implements it on its main window
    /// (OaxMcpHostAdapter); every member is safe to call from the server's threads.
    /// </summary>
    public interface IOaxMcpContext
    {
        OaxIdHashHandler IdHashes { get; }

        // Instance
        Task<OaxInstanceInfo> GetInstanceInfoAsync(CancellationToken ct);
        OaxActivity GetActivity(out string reason);
        bool IsBusy(out string reason);
        OaxRunSigns GetRunSigns();
        OaxConsentState GetConsentState(OaxDataClass dataClass);
        bool IsServed(OaxDataClass dataClass);
        void InvalidateNodeRegister();

        // Pairing and run-through
        bool IsSessionUnlocked(string sessionId);
        OaxUnlockResult TryUnlockSession(string sessionId, string pin);
        Task<OaxPinPromptResult> TryPairSessionByPromptAsync(string sessionId, CancellationToken ct);
        string DescribePairingState(string sessionId);
        string DescribePinLocation();
        OaxRunThroughStoppedException TakeRunThroughEndNotice(string sessionId);
        string TakeRunThroughRunEndNotice(string sessionId);
        OaxRunThroughCloseResult CloseRunThroughPackage(string sessionId, out string endNotice);
        void ForgetSession(string sessionId);

        // Documentation
        OaxConceptLibrary GetConceptLibrary();
        OaxAppDocLibrary GetAppDocLibrary();
        OaxAppDocumentation TryGetCuratedDocumentation(string globalId, string version);

        // App store, resource pool
        Task<IReadOnlyList<BaseApp>> GetAppStoreSnapshotAsync(CancellationToken ct);
        Task<OaxResourcePoolSnapshot> GetResourcePoolAsync(CancellationToken ct);

        // Project
        Task<T> BuildFromProjectAsync<T>(Func<OaxProjectAccess, T> build, CancellationToken ct);
        Task<T> MutateProjectAsync<T>(Func<OaxProjectMutation, T> mutate, CancellationToken ct);

        /// <summary>
        /// Puts the approval question for a change, a run or a data read to the user of the session
        /// and waits for the answer.
        /// </summary>
        Task<OaxApprovalState> AskForApprovalAsync(
            string sessionId, OaxApprovalSubject subject,
            Func<OaxProjectAccess, BaseNodeHandler> resolveTarget, CancellationToken ct,
            Func<OaxProjectAccess, BaseNodeHandler> resolveDestination = null);

        Task<OaxRunState> RunNodeAsync(OaxRunRequest request, CancellationToken ct);
        Task<OaxStatisticsReadOutcome> AskAndComputeColumnStatisticsAsync(OaxStatisticsReadRequest request, CancellationToken ct);

        // App source and custom apps
        OaxAppSourceState GetAppSourceState();
        bool MayReadAppSource(BaseApp app);
        void BeginAppSourceRead(string sessionId, string contentHash, int stretches);
        bool TryTakeAppSourceStretch(string sessionId, string contentHash, string file, int offset);
        IReadOnlyList<OaxCustomAppFinding> FindCustomApps();
        bool IsReviewableCustomApp(AppNodeHandler node);
        void MarkCustomAppReviewed(AppNodeHandler node, string via);
    }
}
