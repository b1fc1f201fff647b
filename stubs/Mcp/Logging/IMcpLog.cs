// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: the engine's log sink.
#nullable enable
using System;

namespace dorvitec.Mcp.Server.Logging;

/// <summary>
/// Where the engine (and the tools built on it) write their log. The program forwards it to NLog
/// (McpNLogAdapter). <see cref="Audit"/> records who did what through MCP.
/// </summary>
public interface IMcpLog
{
    void Info(string message);

    void Warn(string message, Exception? ex = null);

    void Error(string message, Exception? ex = null);

    void Audit(string message);
}
