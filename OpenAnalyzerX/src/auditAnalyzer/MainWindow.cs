/*
 * Drives the MCP server's presence in the main window: a status badge, an activity dot that
 * flashes once per finished tool call, a coupled-client badge, a countdown badge for pending
 * selection requests, instance-id and PIN fields with clipboard copy, and the ribbon's
 * release-level toggles. InitialiseMcpStatusBadge has to run once the server controller exists,
 * because it wires the controller's events to the handlers here and paints the first state.
 * Controller events may arrive off the UI thread, so each handler passes its work through the
 * Dispatcher before it touches any dependency property. UpdateMcpStatusBadge is the central
 * refresh: it also updates the instance-id field and the coupled badge, and it clears pending
 * selections when the service registration is lost. Pending selections live in one shared list
 * that a one-second timer keeps pruning, while a second timer returns the activity dot to dark
 * after each flash.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ApplicationLogic;
using ApplicationLogic.Helper;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Framework;
using Framework.GUI;
using Framework.GUI.Dialogs;
using Framework.Handlers;
using GUIToolbox.Handlers;
using NordaRa;
using NordaRa.Handlers;
using OAXMcpTools;
namespace auditAnalyzer
{
    public partial class MainWindow : ThemedWindow
    {
        #region DependencyProperty: McpActivityFill

        /// <summary>
        /// Fill of the activity dot: FlashMcpActivity sets it to the colour of the call's outcome,
        /// and McpActivityTimer_Tick sets it back to McpActivityDark.
        /// </summary>
        public Brush McpActivityFill
        {
            get => (Brush)GetValue(McpActivityFillProperty);
            set => SetValue(McpActivityFillProperty, value);
        }

        #endregion

        #region DependencyProperty: McpActivityToolTip

        /// <summary>
        /// Tooltip of the activity dot, rebuilt by UpdateMcpActivityToolTip from the controller's
        /// traffic figures each time the dot flashes or the badge is initialised.
        /// </summary>
        public string McpActivityToolTip
        {
            get => (string)GetValue(McpActivityToolTipProperty);
            set => SetValue(McpActivityToolTipProperty, value);
        }

        #endregion

        #region DependencyProperty: McpCoupledToolTip

        /// <summary>
        /// Tooltip of the coupled badge; it holds the coupled client's name, or an empty string
        /// while no client holds the line.
        /// </summary>
        public string McpCoupledToolTip
        {
            get => (string)GetValue(McpCoupledToolTipProperty);
            set => SetValue(McpCoupledToolTipProperty, value);
        }

        #endregion

        #region McpInstanceIdField

        /// <summary>
        /// Does nothing while MCP is disabled or no controller exists yet, so it has to be called
        /// again once the controller is in place. Every event is unsubscribed before it is
        /// subscribed, so repeated calls leave exactly one subscription per handler instead of
        /// stacking duplicates.
        /// </summary>
        private void InitialiseMcpStatusBadge()
        {
            if (!IsMcpEnabled) { return; }
            if (_McpServerController == null) { return; }

            _McpServerController.StatusChanged -= McpStatus_Changed;
            _McpServerController.StatusChanged += McpStatus_Changed;

            _McpServerController.ToolCallFinished -= McpToolCall_Finished;
            _McpServerController.ToolCallFinished += McpToolCall_Finished;

            _McpServerController.SelectionRequested -= McpSelection_Requested;
            _McpServerController.SelectionRequested += McpSelection_Requested;
            _McpServerController.SelectionEnded -= McpSelection_Ended;
            _McpServerController.SelectionEnded += McpSelection_Ended;

            // Pairing and releasing the line change the coupled badge without a status change.
            if (_McpServerController.PinGate != null)
            {
                _McpServerController.PinGate.Changed -= McpStatus_Changed;
                _McpServerController.PinGate.Changed += McpStatus_Changed;
            }

            // The first paint happens here; without it the badge would show nothing until the
            // controller raises its first event.
            UpdateMcpStatusBadge();
            UpdateMcpActivityToolTip();
        }

        /// <summary>
        /// A null activity, or any outcome other than Ok and Failed, falls to the refused colours
        /// in the switch below.
        /// </summary>
        private void McpToolCall_Finished(object sender, dorvitec.Mcp.Server.Hosting.McpToolActivity activity)
        {
            if (!IsMcpEnabled) { return; }
            try
            {
                (Brush fill, Brush ring) =
                    activity?.Outcome switch
                    {
                        dorvitec.Mcp.Server.Hosting.McpToolOutcome.Ok => (McpActivityOk, McpActivityOkRing),
                        dorvitec.Mcp.Server.Hosting.McpToolOutcome.Failed => (McpActivityFailed, McpActivityFailedRing),
                        _ => (McpActivityRefused, McpActivityRefusedRing),
                    };

                // Brushes are dependency properties owned by the UI thread, so a call from a
                // server thread is queued on the Dispatcher instead of run inline.
                if (Dispatcher.CheckAccess())
                {
                    FlashMcpActivity(fill, ring);
                }
                else
                {
                    Dispatcher.BeginInvoke(
                        new System.Action(() => FlashMcpActivity(fill, ring)),
                        Array.Empty<object>());
                }
            }
            catch (System.Exception e)
            {
                // The handler runs inside the controller's event, so failures are only logged and
                // never shown in a dialog.
                LogException(e);
            }
        }

        /*
         * Setzt die Aktivitaetsfarben; der Timer startet bei jedem Aufruf neu und setzt den Dot danach
         * wieder dunkel.
         */
        private void FlashMcpActivity(Brush fill, Brush ring)
        {
            // The activity tooltip is refreshed on every flash, so its traffic figures are current
            // while the dot is lit.
            McpActivityFill = fill;
            McpActivityStroke = ring;
            UpdateMcpActivityToolTip();

            // The timer is created on the first flash. Stop followed by Start restarts the full
            // interval, so a burst of calls keeps the dot lit until McpActivityGlow has passed
            // after the last call.
            if (_mcpActivityTimer is null) { _mcpActivityTimer = CreateMcpActivityTimer(); }
            _mcpActivityTimer.Stop();
            _mcpActivityTimer.Start();
        }

        private System.Windows.Threading.DispatcherTimer CreateMcpActivityTimer()
        {
            // Background priority lets the reset wait behind pending input and rendering work.
            var timer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = McpActivityGlow
            };
            timer.Tick += McpActivityTimer_Tick;
            return timer;
        }

        private void McpActivityTimer_Tick(object sender, System.EventArgs e)
        {
            // Stopping on the first tick makes the timer one-shot; the next flash starts it again.
            _mcpActivityTimer?.Stop();
            McpActivityFill = McpActivityDark;
            McpActivityStroke = McpActivityRing;
        }

        private void McpBadge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsMcpEnabled) { return; }
            try
            {
                // Only a double click opens the MCP log. Single clicks return without setting
                // Handled, so they still reach other handlers.
                if (e.ClickCount < 2) { return; }
                e.Handled = true;
                new LogViewerDialog(this, LogViewerLogType.Mcp).ShowDialog();
            }
            catch (System.Exception ex)
            {
                DisplayException(ex);
            }
        }

        private void UpdateMcpActivityToolTip()
        {
            LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;
            // Without language texts or a controller the method returns and the previous tooltip
            // stays in place.
            if (allText is null || _McpServerController is null) { return; }

            (long bytesPerSec, int rate) = _McpServerController.GetTraffic();
            // A rate of zero shows the no-activity text. Any other rate is inserted into the
            // traffic text together with bytesPerSec, formatted by GetFileSizeString.
            string summary = rate == 0
                ? allText.ToolTips.T_McpActivityNone
                : string.Format(allText.ToolTips.T_McpActivityTraffic,
                    rate,
                    StringHelper.GetFileSizeString(bytesPerSec));

            McpActivityToolTip = summary
                + Environment.NewLine
                + allText.ToolTips.T_McpOpenLogHint;
        }

        private void McpStatus_Changed(object sender, System.EventArgs e)
        {
            if (!IsMcpEnabled) { return; }
            try
            {
                // Same marshalling rule as for tool calls: the badge is only updated on the UI
                // thread.
                if (Dispatcher.CheckAccess())
                {
                    UpdateMcpStatusBadge();
                }
                else
                {
                    Dispatcher.BeginInvoke(new System.Action(UpdateMcpStatusBadge), Array.Empty<object>());
                }
            }
            catch (System.Exception e1)
            {
                LogException(e1);
            }
        }

        private void UpdateMcpStatusBadge()
        {
            if (!IsMcpEnabled) { return; }

            // Without a controller the status is McpAccessStatus.Off, so the badge and the dot are
            // hidden.
            McpAccessStatus status = _McpServerController?.GetStatus() ?? McpAccessStatus.Off;
            // A faulted server keeps the badge visible so the fault can be seen, but the activity
            // dot shows only while the server runs.
            McpStatusVisible = status.IsRunning || status.Faulted;
            McpActivityVisible = status.IsRunning;
            UpdateMcpInstanceIdDisplay(status);
            UpdateMcpCoupledBadge(status);

            // Pending selections arrive through the service, so they are cleared as soon as the
            // window is no longer registered there.
            if (!status.RegisteredAtService) { DropMcpSelections(); }

            // A fault takes precedence over every other state and returns before the running
            // checks. The fault tooltip replaces the status tooltip.
            if (status.Faulted)
            {
                McpStatusBorderBrush = McpBadgeFaultedBorder;
                McpStatusBackground = McpBadgeFaultedFill;
                McpStatusForeground = McpBadgeFaultedText;
                McpStatusToolTip = BuildMcpFaultedToolTip();
                return;
            }
            // A stopped server that is not faulted keeps its last brushes; the badge is hidden by
            // McpStatusVisible anyway.
            if (!status.IsRunning) { return; }

            // Sets the resting colours only while the dot has never been painted or has never
            // flashed, so a flash that is still running is not cut short.
            if (McpActivityFill is null || _mcpActivityTimer is null)
            {
                McpActivityFill = McpActivityDark;
                McpActivityStroke = McpActivityRing;
            }

            // Open sessions take precedence over the registration state. Example: registered at
            // the service with two open sessions gives the busy colours, not the ready colours.
            if (status.HasOpenSessions)
            {
                McpStatusBorderBrush = McpBadgeBusyBorder;
                McpStatusBackground = McpBadgeBusyFill;
                McpStatusForeground = McpBadgeBusyText;
            }
            else
            {
                if (status.RegisteredAtService)
                {
                    McpStatusBorderBrush = McpBadgeReadyBorder;
                    McpStatusBackground = Brushes.Transparent;
                    McpStatusForeground = McpBadgeReadyText;
                }
                else
                {
                    McpStatusBorderBrush = McpBadgeIdleBorder;
                    McpStatusBackground = Brushes.Transparent;
                    McpStatusForeground = McpBadgeIdleText;
                }
            }
            McpStatusToolTip = BuildMcpStatusToolTip(status);
        }

        /// <summary>
        /// The coupled badge shows only while a client holds the line: in the service colours when
        /// it came through the service, otherwise in the direct colours, with the client's name as
        /// tooltip.
        /// </summary>
        private void UpdateMcpCoupledBadge(McpAccessStatus status)
        {
            // A stopped server hides the badge even if the controller still reports a coupled
            // client.
            string client = status.IsRunning ? _McpServerController?.CoupledClient : null;
            statusMcpCoupled.Visibility = client is null ? Visibility.Collapsed : Visibility.Visible;
            // The colours are chosen even while the badge is collapsed, so they are already right
            // when it appears.
            bool viaService = _McpServerController?.CoupledViaService == true;
            statusMcpCoupled.Background = viaService ? McpCoupledServiceFill : McpCoupledDirectFill;
            statusMcpCoupled.BorderBrush = viaService ? McpCoupledServiceBorder : McpCoupledDirectBorder;
            McpCoupledToolTip = client ?? string.Empty;
        }

        /// <summary>
        /// Returns an empty string until language texts are loaded.
        /// </summary>
        private static string BuildMcpFaultedToolTip()
        {
            LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;
            if (allText is null) { return string.Empty; }
            return allText.ToolTips.T_McpStatusFaulted
                + Environment.NewLine
                + allText.ToolTips.T_McpOpenLogHint;
        }

        /// <summary>
        /// Builds three lines: the registration state, the session state and the log hint. It
        /// returns an empty string when no language texts are loaded.
        /// </summary>
        private static string BuildMcpStatusToolTip(McpAccessStatus status)
        {
            LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;
            if (allText is null) { return string.Empty; }

            LanguageHandler.C_AllText.C_ToolTips tooltips = allText.ToolTips;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // Registered shows the server name and instance id, each replaced by "-" when null. A
            // configured but unregistered service shows the waiting text, and anything else means
            // direct access only.
            if (status.RegisteredAtService)
            {
                builder.Append(string.Format(
                    tooltips.T_McpStatusRegistered,
                    status.ServerName ?? "-",
                    status.InstanceId ?? "-"));
            }
            else if (status.ServiceConfigured)
            {
                builder.Append(tooltips.T_McpStatusServiceWaiting);
            }
            else
            {
                builder.Append(tooltips.T_McpStatusDirectOnly);
            }

            builder.AppendLine();
            if (status.HasOpenSessions)
            {
                // Example: Total 2 and Max 5 are inserted into T_McpStatusSessions in that order.
                builder.Append(string.Format(
                    tooltips.T_McpStatusSessions,
                    status.Sessions.Total,
                    status.Sessions.Max));

                // The via-service line appears only when at least one open session came through
                // the service.
                if (status.Sessions.ViaService > 0)
                {
                    builder.AppendLine();
                    builder.Append(string.Format(
                        tooltips.T_McpStatusSessionsViaService,
                        status.Sessions.ViaService));
                }
            }
            else
            {
                builder.Append(tooltips.T_McpStatusNoSessions);
            }

            builder.AppendLine();
            builder.Append(tooltips.T_McpOpenLogHint);

            return builder.ToString();
        }
        #endregion

        #region McpSelectField

        /// <summary>
        /// Visibility of the selection countdown badge, set by UpdateMcpSelectBadge.
        /// </summary>
        public bool McpSelectVisible
        {
            get => (bool)GetValue(McpSelectVisibleProperty);
            set => SetValue(McpSelectVisibleProperty, value);
        }

        /// <summary>
        /// Countdown text of the selection badge: whole seconds until the earliest pending request
        /// expires, never below 1.
        /// </summary>
        public string McpSelectText
        {
            get => (string)GetValue(McpSelectTextProperty);
            set => SetValue(McpSelectTextProperty, value);
        }

        /// <summary>
        /// Tooltip of the selection badge, naming the requesting client and how its model is
        /// hosted.
        /// </summary>
        public string McpSelectToolTip
        {
            get => (string)GetValue(McpSelectToolTipProperty);
            set => SetValue(McpSelectToolTipProperty, value);
        }

        private void McpSelection_Requested(
            object sender,
            dorvitec.Mcp.Server.Service.McpSelectionRequestedEventArgs e)
        {
            // Selection requests depend on the service, so this handler checks IsMcpServiceEnabled
            // rather than IsMcpEnabled.
            if (!IsMcpServiceEnabled) { return; }
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    AddMcpSelection(e);
                }
                else
                {
                    // The whole event-args object is captured and read later on the UI thread.
                    Dispatcher.BeginInvoke(new System.Action(() => AddMcpSelection(e)));
                }
            }
            catch (System.Exception ex)
            {
                LogException(ex);
            }
        }

        private void McpSelection_Ended(
            object sender,
            dorvitec.Mcp.Server.Service.McpSelectionEndedEventArgs e)
        {
            if (!IsMcpServiceEnabled) { return; }
            try
            {
                // The id is read before marshalling, so the queued action captures only the string
                // and not the event args.
                string requestId = e?.RequestId;

                if (Dispatcher.CheckAccess())
                {
                    RemoveMcpSelection(requestId);
                }
                else
                {
                    Dispatcher.BeginInvoke(new System.Action(() => RemoveMcpSelection(requestId)));
                }
            }
            catch (System.Exception ex)
            {
                LogException(ex);
            }
        }

        private void AddMcpSelection(dorvitec.Mcp.Server.Service.McpSelectionRequestedEventArgs request)
        {
            try
            {
                // Errors are logged here because this also runs as a Dispatcher callback, where
                // nothing else would catch them.
                AddMcpSelectionCore(request);
            }
            catch (System.Exception e)
            {
                LogException(e);
            }
        }

        private void AddMcpSelectionCore(dorvitec.Mcp.Server.Service.McpSelectionRequestedEventArgs request)
        {
            // Requests with a null or blank id are ignored because the id is the only key used to
            // remove them later.
            if (request is null || string.IsNullOrWhiteSpace(request.RequestId)) { return; }

            // Removing an entry with the same id first keeps one entry per id, so a repeated
            // request replaces the old entry and its expiry.
            _mcpPendingSelections.RemoveAll(pending =>
                string.Equals(pending.RequestId, request.RequestId, StringComparison.Ordinal));

            McpPendingSelection entry = new McpPendingSelection
            {
                RequestId = request.RequestId,
                ExpiresUtc = DateTime.UtcNow.AddSeconds(Math.Max(0, request.ExpiresInSeconds)),
                Client = request.Origin?.Client,
                ModelHosting = request.Origin?.ModelHosting,
            };
            _mcpPendingSelections.Add(entry);

            UpdateMcpSelectBadge();
        }

        private void RemoveMcpSelection(string requestId)
        {
            try
            {
                // Logged for the same reason as AddMcpSelection: this runs from Dispatcher
                // callbacks and the double-click handler.
                RemoveMcpSelectionCore(requestId);
            }
            catch (System.Exception e)
            {
                LogException(e);
            }
        }

        private void RemoveMcpSelectionCore(string requestId)
        {
            if (string.IsNullOrWhiteSpace(requestId)) { return; }
            // RemoveAll returns how many entries matched; zero means the id was unknown, so no
            // refresh is needed.
            if (_mcpPendingSelections.RemoveAll(pending =>
                string.Equals(pending.RequestId, requestId, StringComparison.Ordinal)) == 0) { return; }

            UpdateMcpSelectBadge();
        }

        private void DropMcpSelections()
        {
            // Skips the refresh when there is nothing to drop, which keeps repeated status changes
            // cheap.
            if (_mcpPendingSelections.Count == 0) { return; }
            _mcpPendingSelections.Clear();
            UpdateMcpSelectBadge();
        }

        /* Das sichtbare Badge ist immer die am fruehesten faellige noch wartende Anfrage. */
        private void UpdateMcpSelectBadge()
        {
            // Expired entries are pruned first, so the earliest-due search below sees only live
            // requests.
            if (!IsMcpServiceEnabled) { return; }
            LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;

            DateTime nowUtc = DateTime.UtcNow;
            _mcpPendingSelections.RemoveAll(pending => pending.ExpiresUtc <= nowUtc);

            McpPendingSelection entry = null;
            foreach (McpPendingSelection pending in _mcpPendingSelections)
            {
                if (entry is null || pending.ExpiresUtc < entry.ExpiresUtc) { entry = pending; }
            }

            // With nothing pending, or no language texts, the badge is hidden and the countdown
            // timer stops; a later AddMcpSelection starts it again.
            if (entry is null || allText is null)
            {
                McpSelectVisible = false;
                _mcpSelectTimer?.Stop();
                return;
            }

            // Ceiling rounds partial seconds up. Example: 12.3 s left gives 13, and 0.2 s left
            // gives 1.
            int remaining = (int)Math.Ceiling((entry.ExpiresUtc - nowUtc).TotalSeconds);
            McpSelectText = string.Format(allText.Labels.T_McpSelectBadge, Math.Max(1, remaining));
            McpSelectToolTip = string.Format(
                allText.ToolTips.T_McpSelectBadge,
                string.IsNullOrWhiteSpace(entry.Client) ? "?" : entry.Client,
                DescribeMcpModelHosting(entry.ModelHosting));
            McpSelectVisible = true;

            if (_mcpSelectTimer is null) { _mcpSelectTimer = CreateMcpSelectTimer(); }
            // The timer is started only when it is idle. Restarting it on every refresh would push
            // its tick back each time, and the countdown would stall while requests kept arriving.
            if (!_mcpSelectTimer.IsEnabled) { _mcpSelectTimer.Start(); }
        }

        private System.Windows.Threading.DispatcherTimer CreateMcpSelectTimer()
        {
            // Ticks once per second so the countdown text falls by one each tick and expired
            // requests disappear on time.
            var timer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(1),
            };
            timer.Tick += McpSelectTimer_Tick;
            return timer;
        }

        private void McpSelectTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Each tick repeats the prune and redraw; the tick after the last request ends
                // stops the timer.
                UpdateMcpSelectBadge();
            }
            catch (System.Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// The match is ordinal and case-sensitive: only "local" and "cloud" get their own texts,
        /// and null or any other value gets the unknown text. Without language texts the result is
        /// an empty string.
        /// </summary>
        private static string DescribeMcpModelHosting(string modelHosting)
        {
            LanguageHandler.C_AllText.C_ToolTips tooltips = ApplicationLogic.Application.LanguageHandler?.AllText?.ToolTips;
            if (tooltips is null) { return string.Empty; }
            if (string.Equals(modelHosting, "local", StringComparison.Ordinal)) { return tooltips.T_McpModelHostingLocal; }
            if (string.Equals(modelHosting, "cloud", StringComparison.Ordinal)) { return tooltips.T_McpModelHostingCloud; }
            return tooltips.T_McpModelHostingUnknown;
        }

        private void McpSelectBadge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsMcpServiceEnabled) { return; }
            try
            {
                // As on the status badge, only a double click acts, and it marks the event
                // handled.
                if (e.ClickCount < 2) { return; }
                e.Handled = true;

                // Picks the entry with the earliest expiry, using the same rule as the badge.
                McpPendingSelection entry = null;
                foreach (McpPendingSelection pending in _mcpPendingSelections)
                {
                    if (entry is null || pending.ExpiresUtc < entry.ExpiresUtc) { entry = pending; }
                }

                if (entry is null)
                {
                    LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;
                    if (allText is not null)
                    {
                        // Nothing is pending anymore, so an info message is shown for six seconds
                        // under McpSelectStatusOwner, and the refresh below hides the stale badge.
                        ShowStatusInfo(allText.Messages.Informations.T_StatusInfoMcpSelectExpired,
                            "info",
                            StatusInfoPriority.Progress,
                            McpSelectStatusOwner,
                            TimeSpan.FromSeconds(6));
                    }
                    UpdateMcpSelectBadge();
                    return;
                }

                // The request is removed before activation starts, so the badge updates at once
                // and a second double click cannot activate the same request.
                RemoveMcpSelection(entry.RequestId);
                ActivateMcpSelectionAsync(entry.RequestId);
            }
            catch (System.Exception ex)
            {
                DisplayException(ex);
            }
        }
        #endregion

        #region McpInstanceIdField

        private void UpdateMcpInstanceIdDisplay(McpAccessStatus status)
        {
            // The instance-id field belongs to the service, so it stays untouched while the
            // service is disabled.
            if (!IsMcpServiceEnabled) { return; }

            // The field shows only while the server runs and reports a non-empty instance id; when
            // hidden, the old display text is kept.
            McpInstanceIdVisible = status.IsRunning && !string.IsNullOrEmpty(status.InstanceId);

            if (!McpInstanceIdVisible) { return; }

            McpInstanceIdDisplay = status.InstanceId;
            LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;
            // The id itself is shown even without language texts; only the labels and tooltips
            // wait for them.
            if (allText is null) { return; }
            McpInstanceIdLabel = allText.Labels.T_McpInstanceId;
            McpInstanceIdToolTip = allText.ToolTips.T_McpInstanceId;
            McpInstanceIdCopyToolTip = allText.ToolTips.T_McpInstanceIdCopy;
        }

        #endregion

        #region McpPinField

        // Liest den aktuellen PIN aus dem Gate
        private void UpdateMcpPinDisplay()
        {
            // Without a gate the field shows the placeholder and copying is disabled.
            OaxMcpPinGate gate = _McpServerController?.PinGate;
            if (gate is null)
            {
                McpPinDisplay = McpPinPlaceholder;
                McpPinCopyEnabled = false;
                return;
            }

            LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;
            // A locked gate hides the PIN behind the locked label, or the placeholder when no
            // language texts are loaded, and disables copying.
            bool locked = gate.IsLocked;
            McpPinCopyEnabled = !locked;
            McpPinDisplay = locked
                ? allText?.Labels.T_McpPinLocked ?? McpPinPlaceholder
                : gate.Pin;
            // Without language texts the tooltip becomes empty rather than null.
            McpPinToolTip = locked
                ? allText?.ToolTips.T_McpPinLocked ?? string.Empty
                : allText?.ToolTips.T_McpPin ?? string.Empty;
        }
        #endregion

        #region ClickHandler

        private void btnMcpInstanceIdCopy_Click(object sender, RoutedEventArgs e)
        {
            if (!IsMcpServiceEnabled) { return; }
            try
            {
                Logging.TraceEnterMethods();
                // Reads a fresh status instead of the displayed field, so the copy matches the
                // controller even if the field has not refreshed yet. An empty id copies nothing.
                McpAccessStatus status = _McpServerController?.GetStatus() ?? McpAccessStatus.Off;
                if (!string.IsNullOrEmpty(status.InstanceId))
                {
                    System.Windows.DataObject data = new System.Windows.DataObject();
                    data.SetText(status.InstanceId);
                    // copy: true asks the clipboard to keep the id after the application exits.
                    SetClipboardWithRetry(data, copy: true);
                }
                Logging.TraceLeaveMethods();
            }
            catch (System.Exception ex)
            {
                DisplayException(ex);
            }
        }

        private void btnMcpPinCopy_Click(object sender, RoutedEventArgs e)
        {
            if (!IsMcpEnabled) { return; }
            try
            {
                Logging.TraceEnterMethods();

                OaxMcpPinGate gate = _McpServerController?.PinGate;
                // The PIN is copied only while the gate is unlocked, matching McpPinCopyEnabled in
                // UpdateMcpPinDisplay.
                if (gate is not null && !gate.IsLocked)
                {
                    System.Windows.DataObject data = new System.Windows.DataObject();
                    data.SetText(gate.Pin);

                    // These three named formats are the ones Windows clipboard history, cloud
                    // clipboard and clipboard monitors consult; each is added beside the text with
                    // a four-byte stream.
                    data.SetData("ExcludeClipboardContentFromMonitorProcessing", new MemoryStream(new byte[4]));
                    data.SetData("CanIncludeInClipboardHistory", new MemoryStream(new byte[4]));
                    data.SetData("CanUploadToCloudClipboard", new MemoryStream(new byte[4]));
                    // copy: false leaves the data with this process instead of asking the
                    // clipboard to keep it after exit, unlike the instance-id copy.
                    SetClipboardWithRetry(data, copy: false);
                }

                Logging.TraceLeaveMethods();
            }
            catch (System.Exception ex)
            {
                DisplayException(ex);
            }
        }

        private static void SetClipboardWithRetry(System.Windows.DataObject data, bool copy)
        {
            // The clipboard can be briefly held open by another process, which shows up as an
            // ExternalException. Attempts 1 to 9 sleep 50 ms and retry; the exception filter is
            // false on attempt 10, so that failure goes to the caller's DisplayException.
            const int maximumAttempts = 10;
            for (int attempt = 1; ; attempt++)
            {
                try { System.Windows.Clipboard.SetDataObject(data, copy); break; }
                catch (ExternalException) when (attempt < maximumAttempts) { System.Threading.Thread.Sleep(50); }
            }
        }

        private void btnMcpPinRegenerate_Click(object sender, RoutedEventArgs e)
        {
            if (!IsMcpEnabled) { return; }
            try
            {
                Logging.TraceEnterMethods();
                // Does nothing when there is no controller or no gate.
                _McpServerController?.PinGate?.Regenerate();
                Logging.TraceLeaveMethods();
            }
            catch (System.Exception ex)
            {
                DisplayException(ex);
            }
        }

        #endregion

        #region McpReleaseLevels

        private void ApplyMcpReleaseLevel(BarButtonItem item, OaxReleaseLevel level, bool enabled)
        {
            // The icon shows whether the level is set in the project, while the button is usable
            // only when the release is enabled and the server serves that level's data class.
            bool set = ProjectController?.IsMcpReleaseLevelSet(level) ?? false;
            bool served = IsMcpReleaseLevelServed(level);
            bool reachable = enabled && served;
            ((BarItem)item).IsEnabled = reachable;
            ApplyMcpReleaseLevelIcon(level, set);
            LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;
            if (allText is null) { return; }
            // A level that is not listed gets an empty label.
            string label = level switch
            {
                OaxReleaseLevel.AttributeValues => allText.ToolTips.T_McpReleaseLevelParameterValues,
                OaxReleaseLevel.ElementValues => allText.ToolTips.T_McpReleaseLevelColumnNames,
                OaxReleaseLevel.ElementNames => allText.ToolTips.T_McpReleaseLevelNodeNames,
                OaxReleaseLevel.AttributeNames => allText.ToolTips.T_McpReleaseLevelAppTexts,
                OaxReleaseLevel.ElementComments => allText.ToolTips.T_McpReleaseLevelNodeComments,
                OaxReleaseLevel.ResourceValue => allText.ToolTips.T_McpReleaseLevelResourcePool,
                OaxReleaseLevel.StatisticValues => allText.ToolTips.T_McpReleaseLevelStatisticValues,
                OaxReleaseLevel.ExecutionModel => allText.ToolTips.T_McpReleaseLevelExecution,
                _ => string.Empty
            };
            // Not served takes precedence over a missing release. Example: enabled true but not
            // served gives a disabled button whose tooltip is the label plus
            // T_McpFeatureNotEnabled.
            if (!served)
            {
                ((FrameworkContentElement)item).ToolTip
                    = label + Environment.NewLine + allText.ToolTips.T_McpFeatureNotEnabled;
                return;
            }
            ((FrameworkContentElement)item).ToolTip
                = enabled
                    ? label
                    : label + Environment.NewLine + allText.ToolTips.T_McpReleaseLevelsNeedRelease;
        }

        private bool IsMcpReleaseLevelServed(OaxReleaseLevel level)
        {
            // StatisticValues maps to Measurements, ExecutionModel to Execution and ResourceValue
            // to Resources; the other five levels map to AttributesAndParameters.
            OaxDataClass dataClass = level switch
            {
                OaxReleaseLevel.StatisticValues => OaxDataClass.Measurements,
                OaxReleaseLevel.ExecutionModel => OaxDataClass.Execution,
                _ => level == OaxReleaseLevel.ResourceValue ? OaxDataClass.Resources : OaxDataClass.AttributesAndParameters
            };
            // Without a controller no level counts as served.
            return _McpServerController?.Serves(dataClass) ?? false;
        }

        private void ApplyMcpReleaseLevelIcon(OaxReleaseLevel level, bool set)
        {
            // A level that is not listed in the switch leaves every image source unchanged.
            string name = set ? McpReleaseLevelIconOn : McpReleaseLevelIconOff;
            switch (level)
            {
                case OaxReleaseLevel.AttributeValues: McpReleaseLevelImageSourceParameterValues = name; break;
                case OaxReleaseLevel.ElementValues: McpReleaseLevelImageSourceColumnNames = name; break;
                case OaxReleaseLevel.ElementNames: McpReleaseLevelImageSourceNodeNames = name; break;
                case OaxReleaseLevel.AttributeNames: McpReleaseLevelImageSourceAppTexts = name; break;
                case OaxReleaseLevel.ElementComments: McpReleaseLevelImageSourceNodeComments = name; break;
                case OaxReleaseLevel.ResourceValue: McpReleaseLevelImageSourceResourcePool = name; break;
                case OaxReleaseLevel.StatisticValues: McpReleaseLevelImageSourceStatisticValues = name; break;
                case OaxReleaseLevel.ExecutionModel: McpReleaseLevelImageSourceExecution = name; break;
            }
        }

        private void ApplyMcpReleaseGlyph(bool released)
        {
            string icon = released ? "glasses-ok" : "glasses-delete";
            btnMcpReleaseProject.Glyph = GUIToolbox.Handlers.IconHandler.ImageSource(icon);
            // The same icon is set at normal size for Glyph and at one and a half times for
            // LargeGlyph.
            btnMcpReleaseProject.LargeGlyph = GUIToolbox.Handlers.IconHandler.ImageSource(icon, GUIToolbox.Handlers.IconHandler.ImageSizes.oneAndHalfTimes);
        }

        private void ApplyMcpReleaseToolTip(bool released)
        {
            LanguageHandler.C_AllText allText = ApplicationLogic.Application.LanguageHandler?.AllText;
            if (allText is null) { return; }
            string state = released ? allText.ToolTips.T_McpReleaseIsOn : allText.ToolTips.T_McpReleaseIsOff;
            // The tooltip starts with the heading and the on/off state, then adds one line for
            // each of the eight levels in a fixed order.
            System.Text.StringBuilder tip = new System.Text.StringBuilder(allText.ToolTips.T_McpReleaseProjectStructure);
            tip.Append(Environment.NewLine).Append(state);
            string yes = allText.Labels.T_Yes;
            string no = allText.Labels.T_No;
            AppendMcpReleaseLevelState(tip, OaxReleaseLevel.AttributeValues, allText.Labels.T_McpReleaseLevelParameterValues, yes, no);
            AppendMcpReleaseLevelState(tip, OaxReleaseLevel.ElementValues, allText.Labels.T_McpReleaseLevelColumnNames, yes, no);
            AppendMcpReleaseLevelState(tip, OaxReleaseLevel.ElementNames, allText.Labels.T_McpReleaseLevelNodeNames, yes, no);
            AppendMcpReleaseLevelState(tip, OaxReleaseLevel.AttributeNames, allText.Labels.T_McpReleaseLevelAppTexts, yes, no);
            AppendMcpReleaseLevelState(tip, OaxReleaseLevel.ElementComments, allText.Labels.T_McpReleaseLevelNodeComments, yes, no);
            AppendMcpReleaseLevelState(tip, OaxReleaseLevel.ResourceValue, allText.Labels.T_McpReleaseLevelResourcePool, yes, no);
            AppendMcpReleaseLevelState(tip, OaxReleaseLevel.StatisticValues, allText.Labels.T_McpReleaseLevelStatisticValues, yes, no);
            AppendMcpReleaseLevelState(tip, OaxReleaseLevel.ExecutionModel, allText.Labels.T_McpReleaseLevelExecution, yes, no);
            ((FrameworkContentElement)btnMcpReleaseProject).ToolTip = tip.ToString();
        }

        private void AppendMcpReleaseLevelState(System.Text.StringBuilder tip, OaxReleaseLevel level, string label, string yes, string no)
        {
            // The language texts are used without a null check, so callers have to confirm they
            // are loaded first, as ApplyMcpReleaseToolTip does.
            bool set = ProjectController?.IsMcpReleaseLevelSet(level) ?? false;
            string state = !IsMcpReleaseLevelServed(level)
                ? ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_McpReleaseLevelNotEnabled
                : (set ? yes : no);
            // Example: a served level that is set produces a new line with the label followed by
            // "[ " plus the yes text plus " ]".
            tip.Append(Environment.NewLine).Append(label).Append(" [ ").Append(state).Append(" ]");
        }
        #endregion

        #region Ribbon-Dialoge

        private void btnLogViewer_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                // Opened without a log type, unlike the double-click on the MCP badge, which opens
                // the MCP log.
                LogViewerDialog dialog = new LogViewerDialog(this);
                dialog.ShowDialog();
                Logging.TraceLeaveMethods();
            }
            catch (System.Exception ex)
            {
                DisplayException(ex);
            }
        }

        private void btnRefresh_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();
                // The reload is started with the user's task limit; exceptions raised while
                // starting it are shown by DisplayException.
                if (!ProjectController.TemplatesReloading)
                {
                    ProjectController.ReloadTemplatesAsync(
                        Application.UserSettings.MaxTemplateLoadingTasks,
                        true,
                        false);
                }   // Wenn laufend wird ein weiterer Auftrag verweigert
                Logging.TraceLeaveMethods();
            }
            catch (System.Exception exception)
            {
                DisplayException(exception);
            }
        }

        #endregion

    }
}
