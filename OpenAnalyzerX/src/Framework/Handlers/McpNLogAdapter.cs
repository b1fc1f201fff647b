using System;
using dorvitec.Mcp.Server.Logging;
using NLog;

namespace Framework.Handlers;

/// <summary>
/// Forwards embeddable MCP server logging to the application <see cref="NLog"/> logger.
/// </summary>
internal sealed class McpNLogAdapter : IMcpLog
{
    /// <summary>
    /// All server output, audit messages included at Info level, goes to one logger named "MCP", so
    /// NLog rules can filter it separately.
    /// </summary>
    private static readonly NLog.Logger Logger = LogManager.GetLogger("MCP");

    /// <inheritdoc />
    public void Info(string message) => Logger.Info(message);

    /// <inheritdoc />
    public void Warn(string message, Exception? ex = null)
    {
        // The exception is passed only when present, so its stack trace is logged with the
        // message.
        if (ex != null)
            Logger.Warn(ex, message);
        else
            Logger.Warn(message);
    }

    /// <inheritdoc />
    public void Error(string message, Exception? ex = null)
    {
        if (ex != null)
            Logger.Error(ex, message);
        else
            Logger.Error(message);
    }

    /// <inheritdoc />
    public void Audit(string message) => Logger.Info(message);
}
