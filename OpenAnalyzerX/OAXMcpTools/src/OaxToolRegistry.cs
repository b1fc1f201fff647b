/*
 * Exposes the tools of all providers as one MCP tool provider. The constructor fixes the served
 * set once from the policy, and ListTools shows only that set. CallToolAsync looks a name up among
 * all tools, so a known but unserved tool gets a denial naming its data class rather than "no
 * tool". A served call then passes the pairing check and runs. Its answer is turned into text,
 * prefixed once per session with the primer briefing when enabled, and any exception is mapped to
 * a failed result. ForgetSession clears the briefing mark, so a returning session id is briefed
 * again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using dorvitec.Mcp.Server.Hosting;
using dorvitec.Mcp.Server.Logging;

namespace OAXMcpTools
{
    /// <summary>
    /// The tools of all providers behind one MCP tool provider. Only the tools of the data classes
    /// the egress policy allows are listed and run; a tool that touches the user's project runs only
    /// for the paired session. Failures of a tool reach the client as its error text.
    /// </summary>
    public sealed class OaxToolRegistry : IMcpToolProvider
    {
        /// <summary>
        /// Used for answers that are not strings: null properties are left out, and enum values are
        /// written as camelCase strings.
        /// </summary>
        internal static readonly JsonSerializerOptions Json = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
        };

        private readonly IOaxMcpContext _context;
        private readonly IOaxEgressPolicy _policy;
        private readonly IMcpLog _log;
        private readonly bool _firstCallBriefing;
        private readonly IReadOnlyList<OaxTool> _active;
        private readonly IReadOnlyList<OaxTool> _all;
        /// <summary>
        /// Session ids that already received the briefing. TryAdd on this concurrent map succeeds
        /// for only one caller per id.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _briefed = new(StringComparer.Ordinal);

        public OaxToolRegistry(IOaxMcpContext context, IOaxEgressPolicy policy, IMcpLog log,
            IEnumerable<IOaxSubToolProvider> providers, bool firstCallBriefing)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
            _log = log;
            _firstCallBriefing = firstCallBriefing;

            _all = (providers ?? Enumerable.Empty<IOaxSubToolProvider>())
                .Where(provider => provider is not null)
                .SelectMany(provider => provider.Tools)
                .ToList();

            // Tools of no data class (instance, pairing) serve only beside at least one served class:
            // with nothing licensed there is nothing to pair for.
            var served = _all.Where(tool => tool.DataClass is { } dataClass && _policy.IsAllowed(dataClass)).ToList();
            // Example: if the policy allows only Structure, and the tools are A (Structure), B
            // (ConceptDocs) and C (no class), the served set is A and C. If no class is allowed, C
            // is dropped as well.
            _active = served.Count == 0
                ? Array.Empty<OaxTool>()
                : _all.Where(tool => tool.DataClass is null || _policy.IsAllowed(tool.DataClass.Value)).ToList();
        }

        /// <summary>The names of the tools served under the policy.</summary>
        public IReadOnlyList<string> DescribeActiveTools() => _active.Select(tool => tool.Name).ToList();

        public IReadOnlyList<McpToolDefinition> ListTools(McpToolCallContext context)
        {
            return _active.Select(tool => new McpToolDefinition
            {
                Name = tool.Name,
                Description = tool.Description,
                InputSchema = tool.InputSchema,
                ReadOnly = tool.ReadOnly
            }).ToList();
        }

        public async Task<McpToolResult> CallToolAsync(string toolName, JsonElement arguments, McpToolCallContext context, CancellationToken ct)
        {
            var sessionId = context?.SessionId;
            // The search runs over all tools, not just served ones. Where names repeat, the first
            // tool wins.
            var tool = _all.FirstOrDefault(candidate => string.Equals(candidate.Name, toolName, StringComparison.Ordinal));

            if (tool is null)
            {
                return McpToolResult.Failed($"There is no tool '{toolName}'. List the tools again.");
            }

            // Null for class-less tools, shown as "-" in the texts below.
            var dataClass = tool.DataClass is { } served ? OaxDataClasses.NameOf(served) : null;

            // The deployment grant: a class outside the policy never leaves the instance.
            if (!_active.Contains(tool))
            {
                _log?.Audit($"MCP {toolName}: refused, data class {dataClass ?? "-"} is not served, session={sessionId}.");
                return McpToolResult.Denied(
                    $"This installation does not serve '{toolName}' (data class {dataClass ?? "-"} is not licensed here). Do not ask the user for a switch - there is none.",
                    dataClass);
            }

            // The pairing: content of the user's project goes only to the session that gave the pin.
            if (tool.RequiresPairing && OaxDataClasses.ServesUserContent(_policy) && !_context.IsSessionUnlocked(sessionId))
            {
                // The pairing state is read once for the log and again for the client's message.
                _log?.Audit($"MCP {toolName}: refused, session {sessionId} is not paired ({_context.DescribePairingState(sessionId)}).");
                return McpToolResult.Denied(
                    $"This session is not paired with openAnalyzerX (state: {_context.DescribePairingState(sessionId)}). "
                    + "Call oax_pair_session: without a pin it asks the user for it, or pass the pin the user tells you. "
                    + _context.DescribePinLocation(),
                    dataClass);
            }

            try
            {
                // The caller's token is handed to the tool.
                var answer = await tool.Run(new OaxToolCall(sessionId, arguments), ct).ConfigureAwait(false);
                // A null answer is not a string, so it is serialized as the JSON text "null".
                var text = answer as string ?? JsonSerializer.Serialize(answer, Json);

                // The briefing is added only to successful answers, so failed calls leave it for a
                // later call. A session without an id is never briefed.
                if (_firstCallBriefing && !string.IsNullOrEmpty(sessionId) && _briefed.TryAdd(sessionId, true))
                {
                    // Passing null leaves the instance id out of the briefing.
                    text = "Briefing (first call of this session):\n" + OaxMcpPrimer.BuildInstructions(_policy, null) + "\n\n" + text;
                }

                return McpToolResult.Ok(text, dataClass);
            }
            catch (OaxArgumentException ex)
            {
                return McpToolResult.Failed(ex.Message, dataClass);
            }
            catch (OaxUnavailableException ex)
            {
                // The exception's hint is appended to its message, separated by one space.
                return McpToolResult.Failed(ex.Message + " " + ex.Hint, dataClass);
            }
            catch (OaxRunThroughStoppedException ex)
            {
                return McpToolResult.Failed(ex.Message + " " + ex.Hint, dataClass);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only a cancellation of this call's own token propagates. Any other
                // OperationCanceledException ends in the general catch as a failed result.
                throw;
            }
            catch (TimeoutException)
            {
                // A timeout is not logged; the client is told to retry.
                return McpToolResult.Failed("openAnalyzerX did not answer in time - its window is busy. Wait a moment and call again.", dataClass);
            }
            catch (Exception ex)
            {
                // Only unexpected failures are logged as warnings; argument and availability
                // errors go back to the client without a log entry.
                _log?.Warn($"MCP {toolName}: the call failed.", ex);
                return McpToolResult.Failed($"The call failed inside openAnalyzerX: {ex.Message}", dataClass);
            }
        }

        /// <summary>A session ended: what was kept for it is dropped.</summary>
        public void ForgetSession(string sessionId)
        {
            if (!string.IsNullOrEmpty(sessionId))
            {
                // After removal, the next successful call with this id gets the briefing again.
                _briefed.TryRemove(sessionId, out _);
            }
        }
    }
}
