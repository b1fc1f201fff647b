// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: what the host reports after each tool call.
#nullable enable

namespace dorvitec.Mcp.Server.Hosting;

/// <summary>How a tool call ended.</summary>
public enum McpToolOutcome
{
    Ok,
    Failed,
    Denied,
}

/// <summary>One finished tool call, reported to <see cref="McpServerHostOptions.ActivityObserver"/>.</summary>
public sealed class McpToolActivity
{
    public string SessionId { get; init; } = string.Empty;

    public string ToolName { get; init; } = string.Empty;

    /// <summary>Data class the call served, from <see cref="McpToolResult.DataClass"/>.</summary>
    public string? DataClass { get; init; }

    public McpToolOutcome Outcome { get; init; }

    /// <summary>UTF-8 bytes of the content sent back to the client.</summary>
    public long PayloadBytes { get; init; }
}
