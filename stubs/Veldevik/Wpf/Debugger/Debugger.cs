// Stand-in for the Veldevik script debugger engine (Veldevik.Scripter.Debugger; not in this commit): plain
// compile-only declarations of the members the WPF debugger UI calls. There is no debugger behind them: a host
// program would supply a real IScriptDebuggerBase.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// Most result, frame and event-args classes have get-only properties that nothing sets, so
    /// they read as null, zero or false; BreakpointCollection starts with an empty list, throws
    /// NotSupportedException from each method that adds, removes or clears, and never raises its
    /// events, while BeginUpdate and EndUpdate do nothing. BaseDefaultDebuggerUICommands answers
    /// false to every command, and the two DebuggerEvaluationUtilities conversions return their
    /// input string unchanged.
    /// </summary>
    public enum DebuggerState
    {
        Off,
        NotStarted,
        Starting,
        Running,
        Paused,
        Stopping,
    }

    [Flags]
    public enum DebuggerCapabilities
    {
        None = 0,
        StepInto = 1,
        Threads = 2,
        CanSetValues = 4,
        SupportsUIChanges = 8,
    }

    public static class ScriptDebuggerCapabilities
    {
        public const DebuggerCapabilities SetValue = DebuggerCapabilities.CanSetValues;

        public const DebuggerCapabilities CanSetValue = DebuggerCapabilities.CanSetValues;
    }

    public enum ExecutionStopReason
    {
        Breakpoint,
        Step,
        Pause,
        UncaughtException,
        UserException,
    }

    [Flags]
    public enum AllowedDebuggerCommands
    {
        None = 0,
        Start = 1,
        StartWithoutDebug = 2,
        Stop = 4,
        Compile = 8,
        Break = 16,
        StepInto = 32,
        StepOver = 64,
        StepOut = 128,
        Evaluate = 256,
        RunToCursor = 512,
        All = 1023,
    }

    public static class DebuggerConsts
    {
        public const AllowedDebuggerCommands DefaultAllowedDebuggerCommands = AllowedDebuggerCommands.All;
    }

    public class Breakpoint
    {
        public string FilePath { get; set; }

        public int LineNumber { get; set; }

        public bool Enabled { get; set; }
    }

    public class BreakpointCollection
    {
        public IEnumerable<Breakpoint> Breakpoints { get; } = new List<Breakpoint>();

        public int UpdateCount { get; }

        public event EventHandler Changed;

        public event EventHandler<BreakpointEventArgs> BreakpointRemoved;

        public Breakpoint AddBreakpoint(string filePath, int lineNumber) => throw new NotSupportedException();

        public bool RemoveBreakpoint(Breakpoint breakpoint) => throw new NotSupportedException();

        public void RemoveBreakpoints(IEnumerable<Breakpoint> breakpoints) => throw new NotSupportedException();

        public void Clear() => throw new NotSupportedException();

        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public event EventHandler<BreakpointEventArgs> BreakpointStateChanged;
    }

    public class StackFrame
    {
        public string Name { get; }

        public string File { get; }

        public int? Line { get; }

        public bool IsMyCode { get; }

        public bool IsManaged { get; }

        public int Index { get; }
    }

    public class ThreadInfo
    {
        public int ThreadId { get; }

        public string Title { get; }

        public string File { get; }

        public int? Line { get; }

        public bool IsActive { get; }

        public bool HasNoManagedFrames { get; }
    }

    public class ExecutionPosition
    {
        public string File { get; }

        public int Line { get; }

        public int StartLine { get; }

        public int StartColumn { get; }

        public int EndLine { get; }

        public int EndColumn { get; }
    }

    public enum ScriptCompilationDiagnosticKind
    {
        Error,
        Warning,
    }

    public struct ScriptCompilationDiagnostic
    {
        public static readonly ScriptCompilationDiagnostic Zero = default;

        public bool IsEmpty => Code == null && Message == null;

        public string Code { get; set; }

        public string Message { get; set; }

        public string FileName { get; set; }

        public int Line { get; set; }

        public int Column { get; set; }

        public ScriptCompilationDiagnosticKind Kind { get; set; }
    }

    public class DebuggerOptions
    {
        public bool BreakOnExceptions { get; set; }

        public bool BreakOnUnhandledExceptions { get; set; }
    }

    public interface IScriptRun
    {
        event EventHandler<ScriptErrorEventArgs> ScriptError;

        event EventHandler ScriptCompiled { add { } remove { } }
    }

    public interface IScopeResolutionService
    {
        string GetRelativeFilePath(string filePath);

        string GetMethodName(string file, System.Drawing.Point position, IList<string> parameters, bool parameterNames, bool parameterTypes);
    }

    public class BreakpointEventArgs : EventArgs
    {
        public Breakpoint Breakpoint { get; }
    }

    public class DebuggingStartedEventArgs : EventArgs
    {
    }

    public class DebuggingStoppedEventArgs : EventArgs
    {
    }

    public class DebuggerStateChangedEventArgs : EventArgs
    {
    }

    public class ExecutionStoppedEventArgs : EventArgs
    {
        public ExecutionStopReason StopReason { get; }

        public ExecutionPosition Position { get; }

        public ExceptionInfo Exception { get; }
    }

    public class ExceptionInfo
    {
        public string ExceptionType { get; }

        public string Message { get; }

        public string ExceptionEvaluationExpression { get; }
    }

    public class ExecutionResumedEventArgs : EventArgs
    {
    }

    public class StackFrameSwitchedEventArgs : EventArgs
    {
        public StackFrame Frame { get; }

        public string ErrorMessage { get; }
    }

    public class DebuggerErrorOccurredEventArgs : EventArgs
    {
        public Exception Exception { get; }
    }

    public class LogMessageReceivedEventArgs : EventArgs
    {
        public string Message { get; }
    }

    public class ScriptErrorEventArgs : EventArgs
    {
        public ScriptCompilationDiagnostic[] Errors { get; }
    }

    public interface IScriptDebuggerBase
    {
        bool IsStarted { get; }

        DebuggerState State { get; }

        DebuggerCapabilities Capabilities { get; }

        DebuggerOptions Options { get; }

        BreakpointCollection Breakpoints { get; }

        IScriptRun ScriptRun { get; }

        IScopeResolutionService ScopeResolutionService { get; }

        IExpressionEvaluator ExpressionEvaluator { get; }

        event EventHandler<DebuggingStartedEventArgs> DebuggingStarted;

        event EventHandler<DebuggingStoppedEventArgs> DebuggingStopped;

        event EventHandler<DebuggerStateChangedEventArgs> StateChanged;

        event EventHandler<ExecutionStoppedEventArgs> ExecutionStopped;

        event EventHandler<ExecutionResumedEventArgs> ExecutionResumed;

        event EventHandler<StackFrameSwitchedEventArgs> StackFrameSwitched;

        event EventHandler<DebuggerErrorOccurredEventArgs> DebuggerErrorOccurred;

        event EventHandler<LogMessageReceivedEventArgs> LogMessageReceived;

        event EventHandler BeforeContinue { add { } remove { } }

        event EventHandler BeforeStep { add { } remove { } }

        event EventHandler BeforeStop { add { } remove { } }

        void ActivateThread(int threadId);

        void SwitchToStackFrame(StackFrame frame);

        Task StopDebuggingAsync();

        Task<ExpressionEvaluationResult> EvaluateExpressionAsync(ExpressionEvaluationRequest request, CancellationToken cancellationToken = default);

        Task<GetStackFramesResult> GetStackFramesAsync(CancellationToken cancellationToken);

        Task<GetThreadsResult> GetThreadsAsync(CancellationToken cancellationToken);

        Task<GetVariablesInScopeResult> GetVariablesInScopeAsync(CancellationToken cancellationToken);
    }

    public class GetStackFramesResult
    {
        public StackFrame[] Frames { get; }
    }

    public class GetThreadsResult
    {
        public ThreadInfo[] Threads { get; }
    }

    public class GetVariablesInScopeResult
    {
        public string[] VariableNames { get; }
    }

    public interface IDebuggerUICommands
    {
        IScriptDebuggerBase Debugger { get; }

        bool PreStartup();

        bool Compile();

        bool Start();

        bool StartWithoutDebug();

        bool Continue();

        bool Stop();

        bool Break();

        bool StepInto();

        bool StepOver();

        bool StepOut();

        bool RunToCursor();

        bool EvaluateExpression();

        bool EvaluateCurrentException();
    }

    public class BaseDefaultDebuggerUICommands : IDebuggerUICommands
    {
        public BaseDefaultDebuggerUICommands(IScriptDebuggerBase debugger)
        {
            Debugger = debugger;
        }

        public IScriptDebuggerBase Debugger { get; }

        public virtual bool PreStartup() => false;

        public virtual bool Compile() => false;

        public virtual bool Start() => false;

        public virtual bool StartWithoutDebug() => false;

        public virtual bool Continue() => false;

        public virtual bool Stop() => false;

        public virtual bool Break() => false;

        public virtual bool StepInto() => false;

        public virtual bool StepOver() => false;

        public virtual bool StepOut() => false;

        public virtual bool RunToCursor() => false;

        public virtual bool EvaluateExpression() => false;

        public virtual bool EvaluateCurrentException() => false;
    }
}

namespace Veldevik.Scripter
{
    public class ExpressionEvaluationRequest
    {
        public ExpressionEvaluationRequest(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; }
    }

    public class ExpressionEvaluationResult
    {
        public string Expression { get; }

        public ExpressionEvaluationValue Result { get; }
    }

    public class ExpressionEvaluationValue
    {
        public string Value { get; }
    }
}

namespace Veldevik.Scripter.Debugger.ExpressionEvaluation
{
    public abstract class EvaluationResult
    {
        public string Expression { get; }

        public string Name { get; }
    }

    public enum EvaluatedMemberKind
    {
        Unspecified,
        Property,
        Field,
    }

    public enum EvaluatedMemberVisibility
    {
        Unspecified,
        Public,
        Internal,
        Private,
        Protected,
    }

    public class EvaluatedMemberMetadata
    {
        public EvaluatedMemberKind MemberKind { get; }

        public EvaluatedMemberVisibility Visibility { get; }

        public string TypeFullName { get; }
    }

    public class ValueEvaluationResult : EvaluationResult
    {
        public string ValueString { get; }

        public bool HasChildren { get; }

        public EvaluatedMemberMetadata Metadata { get; }
    }

    public class ErrorEvaluationResult : EvaluationResult
    {
        public string ErrorMessage { get; }
    }

    public class GroupEvaluationResult : EvaluationResult
    {
        public string Tag { get; }

        public string Description { get; }
    }

    public interface IExpressionEvaluator
    {
        Task<EvaluationResult> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken);

        Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken);

        Task<EvaluationResult> SetExpressionValueAsync(string leftSideExpression, string rightSideExpression, CancellationToken cancellationToken);
    }

    [Flags]
    public enum EvaluationResultsTreeControllerOptions
    {
        None = 0,
        PreserveExpandedNodes = 1,
    }

    public static class DebuggerEvaluationUtilities
    {
        public class EvalResultUserStringConversionParams
        {
        }

        public static string EvalResultToUserString(string value, EvalResultUserStringConversionParams conversionParams = null) => value;

        public static string UserStringToEvalResult(string value, EvalResultUserStringConversionParams conversionParams = null) => value;
    }
}

namespace Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion
{
    public enum SymbolKind
    {
        None,
    }

    public class Symbol
    {
        public Lazy<SymbolDocumentation> Documentation { get; }

        public SymbolKind Kind { get; }

        public string Name { get; }
    }

    public class SymbolDocumentation
    {
        public string Definition { get; set; }

        public string Summary { get; set; }
    }

    public class ParameterInfoSymbol
    {
        public int CurrentSymbolIndex { get; }

        public string DisplayText { get; }

        public string ParameterDescription { get; }

        public string SymbolDescription { get; }

        public int SymbolsCount { get; }
    }
}
