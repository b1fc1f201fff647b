// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: what the host is built from.
#nullable enable
using System;
using dorvitec.Mcp.Server.Logging;
using dorvitec.Mcp.Server.Transport;

namespace dorvitec.Mcp.Server.Hosting;

/// <summary>Settings of one <see cref="McpServerHost"/>.</summary>
public sealed class McpServerHostOptions
{
    /// <summary>Server name announced to clients.</summary>
    public string ServerName { get; init; } = "mcp-server";

    public string? ServerVersion { get; init; }

    /// <summary>Instructions for the client, read anew for every session.</summary>
    public Func<string>? Instructions { get; init; }

    /// <summary>Serves tools/list and tools/call (see IMcpToolProvider.cs).</summary>
    public required IMcpToolProvider ToolProvider { get; init; }

    /// <summary>Accepts the connections; each one is a session.</summary>
    public required IMcpTransportListener Listener { get; init; }

    public IMcpLog? Log { get; init; }

    public McpLimits Limits { get; init; } = McpLimits.Strict;

    /// <summary>Told after every tool call (on the session's thread).</summary>
    public Action<McpToolActivity>? ActivityObserver { get; init; }

    /// <summary>Told once when a session has ended, with its id.</summary>
    public Action<string>? SessionClosed { get; init; }

    /// <summary>Tells which sessions came through the MCP service; <c>null</c>: none do.</summary>
    public IMcpAttachSource? AttachSource { get; init; }

    /// <summary>Told when a session opened or closed.</summary>
    public Action? SessionsChanged { get; init; }

    /// <summary>Told when the listener stopped by itself (not by StopAsync), with the cause.</summary>
    public Action<Exception>? ListenerStopped { get; init; }
}

/// <summary>
/// Where sessions through the MCP service come from (the service registrar): a client whose name is
/// the service's name, while registered, counts as attached through the service.
/// </summary>
public interface IMcpAttachSource
{
    bool IsServiceClient(string? clientName);
}
