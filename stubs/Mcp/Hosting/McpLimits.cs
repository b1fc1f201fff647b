// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: the host's limits and the session count.
#nullable enable
using System;

namespace dorvitec.Mcp.Server.Hosting;

/// <summary>Limits of the host.</summary>
/// <param name="MaxSessions">At most this many sessions at once; further connections are closed.</param>
/// <param name="KeepAlivePingInterval">How often each client is pinged; zero switches pings off.</param>
/// <param name="MaxMissedPings">A session whose client misses this many pings in a row is ended.</param>
public sealed record McpLimits(int MaxSessions, TimeSpan KeepAlivePingInterval, int MaxMissedPings)
{
    /// <summary>The engine's strict defaults.</summary>
    public static McpLimits Strict { get; } = new(4, TimeSpan.FromSeconds(30), 3);
}

/// <summary>How many sessions are open.</summary>
/// <param name="Total">Open sessions.</param>
/// <param name="Max">The session limit.</param>
/// <param name="ViaService">Open sessions that came through the MCP service.</param>
public readonly record struct McpSessionSummary(int Total, int Max, int ViaService);
