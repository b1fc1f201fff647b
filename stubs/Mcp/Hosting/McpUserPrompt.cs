// Stand-in for the MCP server engine (dorvitec.Mcp.Server.*): a small working replacement that hands
// the protocol to ModelContextProtocol.Core. This file: asking the user through the client (MCP
// elicitation) and holding the call queue while the user decides.
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;

namespace dorvitec.Mcp.Server.Hosting;

/// <summary>
/// Asks the user of the client of session <c>sessionId</c> (an MCP elicitation request to that client).
/// Implemented by <see cref="McpServerHost"/>. Never throws for a refused or unanswered question: the
/// answer's Outcome tells; cancelling <c>ct</c> throws OperationCanceledException.
/// </summary>
public interface IMcpUserPrompt
{
    /// <summary>Asks for one text field. <see cref="McpPromptAnswer.HasValue"/> when the user entered it.</summary>
    Task<McpPromptAnswer> AskForTextAsync(string sessionId, McpTextPrompt prompt, CancellationToken ct);

    /// <summary>Asks for a yes/no confirmation (Confirmed, Declined, or no answer).</summary>
    Task<McpPromptAnswer> AskForConfirmationAsync(string sessionId, McpConfirmationPrompt prompt, CancellationToken ct);
}

/// <summary>The call queue of the host.</summary>
public interface IMcpCallQueue
{
    /// <summary>
    /// Holds the queue shut until the returned handle is disposed: tool calls that start meanwhile (any
    /// session) wait before they reach the tool provider. Calls already running go on. Holds nest.
    /// </summary>
    IDisposable HoldForUserChoice();
}

/// <summary>A question for one text value.</summary>
public sealed class McpTextPrompt
{
    public string Message { get; init; } = string.Empty;

    /// <summary>Name of the field in the answer.</summary>
    public string FieldName { get; init; } = "value";

    public string? FieldTitle { get; init; }

    public string? FieldDescription { get; init; }

    public int? MinLength { get; init; }

    public int? MaxLength { get; init; }
}

/// <summary>A yes/no question.</summary>
public sealed class McpConfirmationPrompt
{
    public string Message { get; init; } = string.Empty;

    /// <summary>How long the user has; after it the answer is <see cref="McpPromptOutcome.TimedOut"/>.</summary>
    public TimeSpan? Deadline { get; init; }
}

/// <summary>How a question ended.</summary>
public enum McpPromptOutcome
{
    /// <summary>The user accepted (for a text prompt: entered the value).</summary>
    Confirmed,

    /// <summary>The user said no.</summary>
    Declined,

    /// <summary>The user dismissed the question without deciding.</summary>
    Cancelled,

    /// <summary>The deadline passed.</summary>
    TimedOut,

    /// <summary>The client cannot ask (no elicitation support) or the session is gone.</summary>
    Unavailable,

    /// <summary>The request to the client failed.</summary>
    Failed,
}

/// <summary>The answer to a question.</summary>
public sealed class McpPromptAnswer
{
    public McpPromptOutcome Outcome { get; init; }

    /// <summary>Whether a text value was entered (text prompts only).</summary>
    public bool HasValue => Value != null;

    /// <summary>The text entered, or <c>null</c>.</summary>
    public string? Value { get; init; }
}
