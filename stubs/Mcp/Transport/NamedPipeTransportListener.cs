// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: the named-pipe listener (on Linux and macOS
// .NET serves a named pipe as a Unix domain socket).
#nullable enable
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace dorvitec.Mcp.Server.Transport;

/// <summary>Accepts clients on the local named pipe <see cref="PipeName"/>; each connection is one session.</summary>
public sealed class NamedPipeTransportListener : IMcpTransportListener
{
    private readonly int _maxInstances;

    public NamedPipeTransportListener(string pipeName, int maxInstances)
    {
        if (string.IsNullOrWhiteSpace(pipeName)) throw new ArgumentException("A pipe name is required.", nameof(pipeName));
        PipeName = pipeName;
        _maxInstances = Math.Clamp(maxInstances, 1, 254);
    }

    public string PipeName { get; }

    /// <summary>The pipe path (Windows) or the socket file .NET creates for the pipe (elsewhere).</summary>
    public string Endpoint => OperatingSystem.IsWindows()
        ? @"\\.\pipe\" + PipeName
        : Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeName);

    public async Task<Stream> AcceptAsync(CancellationToken ct)
    {
        var pipe = new NamedPipeServerStream(
            PipeName, PipeDirection.InOut, _maxInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        try
        {
            await pipe.WaitForConnectionAsync(ct).ConfigureAwait(false);
            return pipe;
        }
        catch
        {
            await pipe.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>Nothing is held between accepts: each waiting pipe instance is disposed with its accept.</summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
