using System;
using System.Collections.Generic;

namespace OAXMcpTools
{
    /// <summary>
    /// The run-through mode the user switches on for the coupled client: steps of the covered kinds
    /// are approved without a question, in packages of a fixed number of steps. When a package is
    /// used up, the next call is refused and the call after it asks the user for the next package.
    /// Whatever ends the mode leaves a notice for the session, so its next call learns why.
    /// </summary>
    public sealed class OaxRunThroughMode
    {
        private readonly object _gate = new();

        private bool _on;
        private string _sessionId;
        private OaxReleaseLevel _levels;
        private int _packageSize;
        private int _used;
        private int _generation;
        private int _packages;
        private bool _questionDue;
        private bool _closedByClient;
        private int _steps;
        private readonly Dictionary<string, (OaxRunThroughEndReason Reason, bool Repeated)> _notices = new(StringComparer.Ordinal);

        /// <summary>
        /// Switches the mode on for the session: the first package counts as approved by the switch
        /// itself. Refused without a session or with a package size below 1.
        /// </summary>
        public bool SwitchOn(string sessionId, OaxReleaseLevel levels, int packageSize)
        {
            if (string.IsNullOrEmpty(sessionId) || packageSize < 1)
            {
                return false;
            }

            lock (_gate)
            {
                _on = true;
                _sessionId = sessionId;
                _levels = levels;
                _packageSize = packageSize;
                _used = 0;
                _generation++;
                _packages = 1;
                _questionDue = false;
                _closedByClient = false;
                _steps = 0;
                _notices.Remove(sessionId);
                return true;
            }
        }

        /// <summary>Ends the mode; returns whether it was on. The session gets the reason as a notice.</summary>
        public bool End(OaxRunThroughEndReason reason)
        {
            lock (_gate)
            {
                return EndLocked(reason);
            }
        }

        public bool EndIfLevelsDiffer(OaxReleaseLevel levels)
        {
            lock (_gate)
            {
                return _on && _levels != levels && EndLocked(OaxRunThroughEndReason.ReleaseLevelsChanged);
            }
        }

        /// <summary>Ends the mode unless the given session (the holder of the line) is the one it was switched on for.</summary>
        public bool EndUnlessHeldBy(string holderSessionId)
        {
            lock (_gate)
            {
                return _on
                    && !string.Equals(_sessionId, holderSessionId, StringComparison.Ordinal)
                    && EndLocked(OaxRunThroughEndReason.CouplingEnded);
            }
        }

        private bool EndLocked(OaxRunThroughEndReason reason)
        {
            if (!_on)
            {
                return false;
            }

            _on = false;
            _generation++;
            _notices[_sessionId] = (reason, false);
            return true;
        }

        /// <summary>What the mode says about a call of the session that needs an approval of the kind.</summary>
        public OaxRunThroughDecision Decide(string sessionId, OaxApprovalKind kind, OaxReleaseLevel levels)
        {
            lock (_gate)
            {
                if (string.IsNullOrEmpty(sessionId))
                {
                    return new OaxRunThroughDecision(OaxRunThroughVerdict.Ask);
                }

                if (!_on || !string.Equals(_sessionId, sessionId, StringComparison.Ordinal))
                {
                    // An end this session has not heard of yet is reported instead of a question.
                    if (_notices.Remove(sessionId, out var notice))
                    {
                        return new OaxRunThroughDecision(OaxRunThroughVerdict.Stop, Reason: notice.Reason, NoticeRepeated: notice.Repeated);
                    }

                    return new OaxRunThroughDecision(OaxRunThroughVerdict.Ask);
                }

                if (!Covers(kind, _levels))
                {
                    return new OaxRunThroughDecision(OaxRunThroughVerdict.Ask);
                }

                // The mode was agreed for one set of levels.
                if (levels != _levels)
                {
                    EndLocked(OaxRunThroughEndReason.ReleaseLevelsChanged);
                    _notices.Remove(sessionId);
                    return new OaxRunThroughDecision(OaxRunThroughVerdict.Stop, Reason: OaxRunThroughEndReason.ReleaseLevelsChanged);
                }

                if (!_questionDue && _used < _packageSize)
                {
                    _used++;
                    _steps++;
                    return new OaxRunThroughDecision(OaxRunThroughVerdict.AutoApprove, _used, _packageSize, Generation: _generation);
                }

                if (!_questionDue)
                {
                    _questionDue = true;
                    return new OaxRunThroughDecision(OaxRunThroughVerdict.PackageUsedUp, _used, _packageSize, Generation: _generation);
                }

                return new OaxRunThroughDecision(OaxRunThroughVerdict.AskPackage, _used, _packageSize,
                    ClosedByClient: _closedByClient, Generation: _generation);
            }
        }

        /// <summary>
        /// Whether the mode covers the kind under the levels it was switched on with.
        /// </summary>
        public static bool Covers(OaxApprovalKind kind, OaxReleaseLevel levels)
        {
            return kind switch
            {
                OaxApprovalKind.InsertAppNode or OaxApprovalKind.InsertBranch or OaxApprovalKind.SetParameters
                    or OaxApprovalKind.RenameNode or OaxApprovalKind.ShowNode or OaxApprovalKind.CopyNode
                    or OaxApprovalKind.MoveNode => true,
                OaxApprovalKind.SetFilter or OaxApprovalKind.SetColumnMapping or OaxApprovalKind.SetImportMapping =>
                    (levels & (OaxReleaseLevel.ParameterValues | OaxReleaseLevel.ColumnNames)) == (OaxReleaseLevel.ParameterValues | OaxReleaseLevel.ColumnNames),
                OaxApprovalKind.ExecuteNode or OaxApprovalKind.ExecuteBranch =>
                    (levels & OaxReleaseLevel.Execution) == OaxReleaseLevel.Execution,
                _ => false
            };
        }

        /// <summary>The user said yes to the next package: this call is its first step.</summary>
        public bool AcceptPackage(int generation, OaxApprovalKind kind, out int step, out int packageSize)
        {
            lock (_gate)
            {
                step = 0;
                packageSize = _packageSize;

                if (!_on || generation != _generation)
                {
                    return false;
                }

                _packages++;
                _used = 1;
                _questionDue = false;
                _closedByClient = false;
                _steps++;
                step = _used;
                return true;
            }
        }

        /// <summary>The user said no to the next package: the mode stays on, the question stays due.</summary>
        public bool DeclinePackage(int generation)
        {
            lock (_gate)
            {
                return _on && generation == _generation;
            }
        }

        /// <summary>The client ends its package early; its next covered call asks for the next one.</summary>
        public OaxRunThroughCloseResult ClosePackage(string sessionId)
        {
            lock (_gate)
            {
                if (!_on || _questionDue || _used == 0)
                {
                    return OaxRunThroughCloseResult.NoPackage;
                }

                if (!string.Equals(_sessionId, sessionId, StringComparison.Ordinal))
                {
                    return OaxRunThroughCloseResult.NotOwner;
                }

                _questionDue = true;
                _closedByClient = true;
                return OaxRunThroughCloseResult.Closed;
            }
        }

        public OaxRunThroughStatus Describe()
        {
            lock (_gate)
            {
                return new OaxRunThroughStatus(_on, _on ? _sessionId : null, _levels, _packageSize, _used, _packages);
            }
        }

        public OaxRunThroughCounts PackageCounts()
        {
            lock (_gate)
            {
                return new OaxRunThroughCounts(_packages, _steps);
            }
        }

        public bool TryTakeNotice(string sessionId, out OaxRunThroughEndReason reason)
        {
            return TryTakeNotice(sessionId, null, out reason, out _);
        }

        /// <summary>
        /// Hands out the end notice of the session once, optionally only for reasons the filter
        /// accepts.
        /// </summary>
        public bool TryTakeNotice(string sessionId, Func<OaxRunThroughEndReason, bool> filter, out OaxRunThroughEndReason reason, out bool repeated)
        {
            lock (_gate)
            {
                reason = default;
                repeated = false;

                if (string.IsNullOrEmpty(sessionId) || !_notices.TryGetValue(sessionId, out var notice))
                {
                    return false;
                }

                if (filter is not null && !filter(notice.Reason))
                {
                    return false;
                }

                _notices.Remove(sessionId);
                reason = notice.Reason;
                repeated = notice.Repeated;
                return true;
            }
        }

        /// <summary>
        /// The end was reported on a call whose answer may not have reached the client: the notice
        /// stays, marked as a repeat.
        /// </summary>
        public void KeepNoticeForRepeat(string sessionId)
        {
            lock (_gate)
            {
                if (!string.IsNullOrEmpty(sessionId) && _notices.TryGetValue(sessionId, out var notice))
                {
                    _notices[sessionId] = (notice.Reason, true);
                }
            }
        }
    }
}
