// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: the listener contract of the host.
#nullable enable
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace dorvitec.Mcp.Server.Transport;

/// <summary>Accepts connections; each accepted stream is served as one MCP session.</summary>
public interface IMcpTransportListener : IAsyncDisposable
{
    /// <summary>Address clients connect to.</summary>
    string Endpoint { get; }

    /// <summary>Waits for the next client and returns its duplex stream.</summary>
    Task<Stream> AcceptAsync(CancellationToken ct);
}
