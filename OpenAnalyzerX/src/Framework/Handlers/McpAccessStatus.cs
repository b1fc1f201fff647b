using dorvitec.Mcp.Server.Hosting;

namespace Framework.Handlers;

/// <summary>
/// Snapshot of the MCP server lifecycle state.
/// </summary>
/// <param name="IsRunning">Whether the server is currently running.</param>
/// <param name="ServiceConfigured">Whether MCP is configured as a service.</param>
/// <param name="RegisteredAtService">Whether the server is registered at the service.</param>
/// <param name="ServerName">Server name.</param>
/// <param name="InstanceId">Name of this running instance.</param>
/// <param name="Sessions">Active connection and session counts.</param>
/// <param name="Faulted">Whether MCP failed to start.</param>
internal readonly record struct McpAccessStatus(
    bool IsRunning,
    bool ServiceConfigured,
    bool RegisteredAtService,
    string ServerName,
    string InstanceId,
    McpSessionSummary Sessions,
    bool Faulted = false)
{
    /// <summary>Empty, switched-off status (MCP unavailable or not started).</summary>
    public static readonly McpAccessStatus Off =
        new(false, false, false, null, null, default);

    /// <summary>Status reported when the MCP server failed to start.</summary>
    public static readonly McpAccessStatus Fault =
        new(false, false, false, null, null, default, Faulted: true);

    /// <summary>True when any MCP sessions or active connections exist.</summary>
    public bool HasOpenSessions => Sessions.Total > 0;
}
