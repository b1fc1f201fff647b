// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: the tool provider contract.
//
// THE TOOL PROVIDER CONTRACT
// --------------------------
// McpServerHostOptions.ToolProvider is one IMcpToolProvider (the program's OaxToolRegistry). The host
// serves every pipe connection as one MCP session and sends that session's requests to it:
//
//   tools/list -> IReadOnlyList<McpToolDefinition> ListTools(McpToolCallContext context)
//   tools/call -> Task<McpToolResult> CallToolAsync(string toolName, JsonElement arguments,
//                                                   McpToolCallContext context, CancellationToken ct)
//
// * context.SessionId names the calling session. It is the id the host gives to IMcpUserPrompt
//   (prompts reach the client of that session), to SessionClosed and to DescribeClient /
//   IsSessionViaService.
// * arguments is always a JSON object (an empty one when the client sent none).
// * ct is cancelled when the client cancels the request, the session ends or the host stops.
// * The result carries one text content block (Text; JSON as text is fine), IsError, and for the
//   activity display DataClass and Outcome (Ok, Failed, Denied). McpToolResult.Ok / Failed / Denied
//   build them.
// * Unknown tool names: return McpToolResult.Failed(...) (IsError) — the host does not check names.
// * An exception thrown by CallToolAsync becomes an error result (Outcome Failed) with the exception
//   message; OperationCanceledException while ct is cancelled ends the request as cancelled.
// * After every call the host reports an McpToolActivity (tool name, DataClass, Outcome, UTF-8 bytes
//   of the content sent) to McpServerHostOptions.ActivityObserver.
// * Calls may run concurrently (several sessions, or one client sending several requests). While some
//   caller holds IMcpCallQueue.HoldForUserChoice(), calls that start wait before reaching the provider.
// * When a session ends, the host calls McpServerHostOptions.SessionClosed(sessionId) once.
#nullable enable
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace dorvitec.Mcp.Server.Hosting;

/// <summary>What the host serves as tools: tools/list and tools/call of every session.</summary>
public interface IMcpToolProvider
{
    /// <summary>The tools offered to the session in <paramref name="context"/>.</summary>
    IReadOnlyList<McpToolDefinition> ListTools(McpToolCallContext context);

    /// <summary>Runs one tool call of the session in <paramref name="context"/>.</summary>
    Task<McpToolResult> CallToolAsync(
        string toolName, JsonElement arguments, McpToolCallContext context, CancellationToken ct);
}

/// <summary>One tool as listed to clients.</summary>
public sealed class McpToolDefinition
{
    public required string Name { get; init; }

    public string? Description { get; init; }

    /// <summary>JSON schema of the arguments (an object schema). Default: no arguments.</summary>
    public JsonElement? InputSchema { get; init; }

    /// <summary>Hint to the client that the tool changes nothing; <c>null</c> leaves it open.</summary>
    public bool? ReadOnly { get; init; }
}

/// <summary>Who calls: the session of the request.</summary>
public sealed class McpToolCallContext
{
    public required string SessionId { get; init; }
}

/// <summary>The answer of one tool call.</summary>
public sealed class McpToolResult
{
    /// <summary>Text content sent to the client (JSON as text is fine).</summary>
    public string Text { get; init; } = string.Empty;

    /// <summary>Marks the result as a tool error for the client.</summary>
    public bool IsError { get; init; }

    /// <summary>Data class the call served (for the activity display), or <c>null</c>.</summary>
    public string? DataClass { get; init; }

    public McpToolOutcome Outcome { get; init; } = McpToolOutcome.Ok;

    public static McpToolResult Ok(string text, string? dataClass = null) =>
        new() { Text = text, DataClass = dataClass, Outcome = McpToolOutcome.Ok };

    public static McpToolResult Failed(string text, string? dataClass = null) =>
        new() { Text = text, DataClass = dataClass, IsError = true, Outcome = McpToolOutcome.Failed };

    public static McpToolResult Denied(string text, string? dataClass = null) =>
        new() { Text = text, DataClass = dataClass, IsError = true, Outcome = McpToolOutcome.Denied };
}
