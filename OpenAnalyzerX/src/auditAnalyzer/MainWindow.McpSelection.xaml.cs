/*
 * Holds the main window's MCP user-interface state: WPF dependency properties for the texts, icon
 * paths, visibility flags and brushes of the MCP status badge, activity indicator, instance id,
 * PIN and selection controls, and the static brush palette that some of their defaults use.
 * ActivateMcpSelectionAsync asks the MCP server controller to make this instance the target of a
 * request id and shows the outcome in the status-info strip. Static field initializers run in
 * textual order, so each brush or placeholder used as a default or alias is declared above the
 * field that reads it. A custom ribbon pages panel stacks all pages at one origin and shows only
 * the selected one.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Ribbon;
using GUIToolbox;
using dorvitec.Mcp.Server.Service;
using NLog;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace auditAnalyzer
{
    public partial class MainWindow : ThemedWindow
    {
        /// <summary>
        /// Carries one selection request: its id, its expiry in UTC, and the client and
        /// model-hosting strings. The init-only setters mean the values can be set only in an
        /// object initializer and stay fixed afterwards.
        /// </summary>
        private sealed class McpPendingSelection
        {
            public string RequestId { get; init; }
            public DateTime ExpiresUtc { get; init; }
            public string Client { get; init; }
            public string ModelHosting { get; init; }
        }

        /// <summary>
        /// The default of each of these four mode properties is a GUID string. It is created once,
        /// when the static registration runs, so every MainWindow instance shares the same default
        /// until a value is set.
        /// </summary>
        public static readonly DependencyProperty ApplicationModeNameUserProperty = DependencyProperty.Register(
            nameof(ApplicationModeNameUser), typeof(string), typeof(MainWindow), new PropertyMetadata(Guid.NewGuid().ToString()));
        public static readonly DependencyProperty ApplicationModeImageSourceUserProperty = DependencyProperty.Register(
            nameof(ApplicationModeImageSourceUser), typeof(string), typeof(MainWindow), new PropertyMetadata(Guid.NewGuid().ToString()));
        public static readonly DependencyProperty ApplicationModeNameDeveloperProperty = DependencyProperty.Register(
            nameof(ApplicationModeNameDeveloper), typeof(string), typeof(MainWindow), new PropertyMetadata(Guid.NewGuid().ToString()));
        public static readonly DependencyProperty ApplicationModeImageSourceDeveloperProperty = DependencyProperty.Register(
            nameof(ApplicationModeImageSourceDeveloper), typeof(string), typeof(MainWindow), new PropertyMetadata(Guid.NewGuid().ToString()));
        /// <summary>
        /// The run-through icon path and the badge flag and tooltip start as a gears icon, hidden
        /// and empty. nameof ties each registration to its wrapper property name, so renaming the
        /// wrapper also renames the registered property.
        /// </summary>
        public static readonly DependencyProperty McpRunThroughImageSourceProperty = DependencyProperty.Register(
            nameof(McpRunThroughImageSource), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/manufacturing_process_2_gears-remove.png"));
        public static readonly DependencyProperty McpRunThroughBadgeVisibleProperty = DependencyProperty.Register(
            nameof(McpRunThroughBadgeVisible), typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty McpRunThroughBadgeToolTipProperty = DependencyProperty.Register(
            nameof(McpRunThroughBadgeToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The release icon and the eight release-level icons below it all start with the same icon
        /// path, so the levels look alike until each one is given its own value.
        /// </summary>
        public static readonly DependencyProperty McpReleaseImageSourceProperty = DependencyProperty.Register(
            nameof(McpReleaseImageSource), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        public static readonly DependencyProperty McpReleaseLevelImageSourceParameterValuesProperty = DependencyProperty.Register(
            nameof(McpReleaseLevelImageSourceParameterValues), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        public static readonly DependencyProperty McpReleaseLevelImageSourceColumnNamesProperty = DependencyProperty.Register(
            nameof(McpReleaseLevelImageSourceColumnNames), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        public static readonly DependencyProperty McpReleaseLevelImageSourceNodeNamesProperty = DependencyProperty.Register(
            nameof(McpReleaseLevelImageSourceNodeNames), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        public static readonly DependencyProperty McpReleaseLevelImageSourceAppTextsProperty = DependencyProperty.Register(
            nameof(McpReleaseLevelImageSourceAppTexts), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        public static readonly DependencyProperty McpReleaseLevelImageSourceNodeCommentsProperty = DependencyProperty.Register(
            nameof(McpReleaseLevelImageSourceNodeComments), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        public static readonly DependencyProperty McpReleaseLevelImageSourceResourcePoolProperty = DependencyProperty.Register(
            nameof(McpReleaseLevelImageSourceResourcePool), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        public static readonly DependencyProperty McpReleaseLevelImageSourceStatisticValuesProperty = DependencyProperty.Register(
            nameof(McpReleaseLevelImageSourceStatisticValues), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        public static readonly DependencyProperty McpReleaseLevelImageSourceExecutionProperty = DependencyProperty.Register(
            nameof(McpReleaseLevelImageSourceExecution), typeof(string), typeof(MainWindow), new PropertyMetadata("pack://siteoforigin:,,,/repository/icons/16x16/delete.png"));
        /// <summary>
        /// The instance-id label, display text and tooltips start empty and the block starts
        /// hidden, so nothing shows until values are assigned.
        /// </summary>
        public static readonly DependencyProperty McpInstanceIdLabelProperty = DependencyProperty.Register(
            nameof(McpInstanceIdLabel), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpInstanceIdDisplayProperty = DependencyProperty.Register(
            nameof(McpInstanceIdDisplay), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpInstanceIdToolTipProperty = DependencyProperty.Register(
            nameof(McpInstanceIdToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpInstanceIdCopyToolTipProperty = DependencyProperty.Register(
            nameof(McpInstanceIdCopyToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpInstanceIdVisibleProperty = DependencyProperty.Register(
            nameof(McpInstanceIdVisible), typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        /// <summary>
        /// Five hyphens shown as the PIN before a real one is set. It must stay above
        /// McpPinDisplayProperty: static initializers run top to bottom, and if this were declared
        /// below, the PIN default would be read while still null.
        /// </summary>
        private static readonly string McpPinPlaceholder = new string('-', 5);
        /// <summary>
        /// The PIN label and tooltips start empty, and copying starts disabled, which matches the
        /// placeholder display.
        /// </summary>
        public static readonly DependencyProperty McpPinLabelProperty = DependencyProperty.Register(
            nameof(McpPinLabel), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpPinDisplayProperty = DependencyProperty.Register(
            nameof(McpPinDisplay), typeof(string), typeof(MainWindow), new PropertyMetadata(McpPinPlaceholder));
        public static readonly DependencyProperty McpPinToolTipProperty = DependencyProperty.Register(
            nameof(McpPinToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpPinRegenerateToolTipProperty = DependencyProperty.Register(
            nameof(McpPinRegenerateToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpPinCopyToolTipProperty = DependencyProperty.Register(
            nameof(McpPinCopyToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpPinCopyEnabledProperty = DependencyProperty.Register(
            nameof(McpPinCopyEnabled), typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// The busy fill and outline are reused below as the busy badge fill and text and as the
        /// successful activity fill. Changing one of these changes each of those roles, because the
        /// fields share the same brush instances.
        /// </summary>
        private static readonly Brush McpBusyFill = Brushes.LawnGreen;
        private static readonly Brush McpBusyOutline = CreateFrozenBrush("#FF005000");
        /// <summary>
        /// The badge palette has a border and text colour for each of the idle, ready, busy and
        /// faulted states; only the busy and faulted states have a fill.
        /// </summary>
        private static readonly Brush McpBadgeIdleBorder = CreateFrozenBrush("#FF7FA6C4");
        private static readonly Brush McpBadgeIdleText = CreateFrozenBrush("#FFCEE0EE");
        private static readonly Brush McpBadgeReadyBorder = CreateFrozenBrush("#FF6FD79A");
        private static readonly Brush McpBadgeReadyText = CreateFrozenBrush("#FFB8EFCE");
        private static readonly Brush McpBadgeBusyBorder = CreateFrozenBrush("#FF00B300");
        private static readonly Brush McpBadgeBusyFill = McpBusyFill;
        private static readonly Brush McpBadgeBusyText = McpBusyOutline;
        private static readonly Brush McpBadgeFaultedBorder = CreateFrozenBrush("#FFE98C8C");
        private static readonly Brush McpBadgeFaultedFill = CreateFrozenBrush("#FF9B2C2C");
        private static readonly Brush McpBadgeFaultedText = Brushes.White;

        /// <summary>
        /// Fill and border pairs for the two coupling kinds, service and direct.
        /// </summary>
        private static readonly Brush McpCoupledServiceFill = CreateFrozenBrush("#FFE0FFFF");
        private static readonly Brush McpCoupledServiceBorder = CreateFrozenBrush("#FF6495ED");
        private static readonly Brush McpCoupledDirectFill = Brushes.Gold;
        private static readonly Brush McpCoupledDirectBorder = Brushes.DarkOrange;

        /// <summary>
        /// The activity indicator's ring and fill pairs. The idle ring reuses the idle badge
        /// border, and the dark state is transparent; success, refusal and failure each have their
        /// own fill and ring.
        /// </summary>
        private static readonly Brush McpActivityRing = McpBadgeIdleBorder;
        private static readonly Brush McpActivityDark = Brushes.Transparent;
        private static readonly Brush McpActivityOk = McpBusyFill;
        private static readonly Brush McpActivityOkRing = McpBadgeBusyBorder;
        private static readonly Brush McpActivityRefused = CreateFrozenBrush("#FFFFC91F");
        private static readonly Brush McpActivityRefusedRing = CreateFrozenBrush("#FFA8790A");
        private static readonly Brush McpActivityFailed = CreateFrozenBrush("#FFE8836A");
        private static readonly Brush McpActivityFailedRing = CreateFrozenBrush("#FFA84C34");
        /// <summary>
        /// The status badge and the activity indicator both start hidden and with empty tooltips.
        /// </summary>
        public static readonly DependencyProperty McpStatusVisibleProperty = DependencyProperty.Register(
            nameof(McpStatusVisible), typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty McpActivityVisibleProperty = DependencyProperty.Register(
            nameof(McpActivityVisible), typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty McpStatusToolTipProperty = DependencyProperty.Register(
            nameof(McpStatusToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        /// <summary>
        /// These brush defaults take the idle badge and dark activity brushes, so the badge and
        /// indicator first draw in the idle state. That works only because those brushes are
        /// initialized above this point.
        /// </summary>
        public static readonly DependencyProperty McpStatusBorderBrushProperty = DependencyProperty.Register(
            nameof(McpStatusBorderBrush), typeof(Brush), typeof(MainWindow), new PropertyMetadata(McpBadgeIdleBorder));
        public static readonly DependencyProperty McpStatusBackgroundProperty = DependencyProperty.Register(
            nameof(McpStatusBackground), typeof(Brush), typeof(MainWindow), new PropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty McpStatusForegroundProperty = DependencyProperty.Register(
            nameof(McpStatusForeground), typeof(Brush), typeof(MainWindow), new PropertyMetadata(McpBadgeIdleText));
        public static readonly DependencyProperty McpActivityStrokeProperty = DependencyProperty.Register(
            nameof(McpActivityStroke), typeof(Brush), typeof(MainWindow), new PropertyMetadata(McpActivityRing));
        public static readonly DependencyProperty McpActivityFillProperty = DependencyProperty.Register(
            nameof(McpActivityFill), typeof(Brush), typeof(MainWindow), new PropertyMetadata(McpActivityDark));
        public static readonly DependencyProperty McpActivityToolTipProperty = DependencyProperty.Register(
            nameof(McpActivityToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpCoupledToolTipProperty = DependencyProperty.Register(
            nameof(McpCoupledToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// A fixed span of 400 milliseconds.
        /// </summary>
        private static readonly TimeSpan McpActivityGlow = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// The selection control starts hidden with empty text and tooltip.
        /// </summary>
        public static readonly DependencyProperty McpSelectVisibleProperty = DependencyProperty.Register(
            nameof(McpSelectVisible), typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty McpSelectTextProperty = DependencyProperty.Register(
            nameof(McpSelectText), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty McpSelectToolTipProperty = DependencyProperty.Register(
            nameof(McpSelectToolTip), typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The owner object passed with every status message from ActivateMcpSelectionAsync. Only
        /// its identity matters, so all selection outcomes are reported under the same owner.
        /// </summary>
        private static readonly object McpSelectStatusOwner = new object();


        /// <summary>
        /// These colours are public and mutable, so any code can change them for all windows.
        /// </summary>
        public static Color ApplicationColor = Color.FromRgb(11, 83, 131);
        public static Color TextColumnColor = Colors.LightYellow;
        /// <summary>
        /// Gets the NLog logger registered under the name "Framework".
        /// </summary>
        private static readonly Logger _Logger = LogManager.GetLogger("Framework");

        /// <summary>
        /// Captures Dispatcher.CurrentDispatcher during static initialization. This is the
        /// dispatcher of whichever thread first touches MainWindow, and WPF creates one for that
        /// thread if it has none yet.
        /// </summary>
        public static readonly Dispatcher UIDispatcher = Dispatcher.CurrentDispatcher;

        // Single owners for the central status-info strip.
        private static readonly object _StatusInfoOwnerVideoTutorials = new object();
        private static readonly object _StatusInfoOwnerAppInformation = new object();

        /// <summary>
        /// The whole body is wrapped in try/catch, so a failure in the controller call or in the
        /// status display is logged through LogException and never faults the returned task.
        /// </summary>
        private async Task ActivateMcpSelectionAsync(string requestId)
        {
            try
            {
                // Without a controller the method returns silently, and no status message is
                // shown.
                if (_McpServerController == null)
                {
                    return;
                }

                // ConfigureAwait(true) resumes on the captured context, normally the UI thread, so
                // the language lookup and ShowStatusInfo below run there.
                McpSelectionOutcome outcome = await _McpServerController.ActivateAsTargetAsync(requestId).ConfigureAwait(true);

                // If no language texts are loaded, the outcome is dropped without any message,
                // even after a successful activation.
                var allText = ApplicationLogic.Application.LanguageHandler?.AllText;
                if (allText == null)
                {
                    return;
                }

                (string message, string icon) = outcome switch
                {
                    McpSelectionOutcome.Activated => (allText.Messages.Informations.T_StatusInfoMcpSelectActivated, "ok"),
                    McpSelectionOutcome.TooLate => (allText.Messages.Informations.T_StatusInfoMcpSelectTooLate, "info"),
                    _ => (allText.Messages.Informations.T_StatusInfoMcpSelectFailed, "warning_danger"),
                };

                // Activated maps to the "ok" icon, TooLate to "info", and any other outcome to the
                // failed text with "warning_danger". The message is shown at Progress priority for
                // six seconds under the shared selection owner.
                ShowStatusInfo(message, icon, StatusInfoPriority.Progress, McpSelectStatusOwner, TimeSpan.FromSeconds(6));
            }
            catch (Exception exc)
            {
                LogException(exc);
            }
        }
    }

    /// <summary>
    /// A ribbon pages panel that places every page's group control in the same spot and lets only
    /// the selected page show and take input.
    /// </summary>
    public class MyRibbonPagesItemsPanel : RibbonPagesItemsPanel
    {
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Unselected pages are still arranged, not collapsed. They are only made transparent
            // and hidden from hit testing, so each page keeps its layout while another page is
            // shown.
            foreach (UIElement child in Children)
            {
                if ((child as RibbonPageGroupsControl).Page.IsSelected)
                {
                    child.Opacity = 1;
                    child.IsHitTestVisible = true;
                }
                else
                {
                    child.Opacity = 0;
                    child.IsHitTestVisible = false;
                }

                // Each child starts at (0,0) and gets the larger of its desired width and the
                // panel width. For example, a desired width of 900 in a 600-wide panel is arranged
                // at 900, so wide content is not squeezed, while a desired width of 400 is
                // stretched to 600.
                child.Arrange(new Rect(0, 0, Math.Max(child.DesiredSize.Width, finalSize.Width), finalSize.Height));
            }

            // The panel always reports the full size it was offered, whatever the sizes of its
            // children.
            return finalSize;
        }
    }
}
