/*
 * Holds one evaluated variable: its name, evaluation result, an error message and its child
 * results.
 */
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    internal class VariableEvalInfo
    {
        public string? Name { get; set; }

        public ExpressionEvaluationResult? Value { get; set; }

        public string? ErrorMessage { get; set; }

        public ExpressionEvaluationResult[]? Children { get; set; }
    }
}
