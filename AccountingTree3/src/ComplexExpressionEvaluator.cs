/*
 * Turns user formulas, each keyed by an identifier in braces, into shared functions of a Visual
 * Basic class that is compiled in memory with Roslyn and then called through reflection.
 * AddExpression checks a formula, guards each division on the right of its first '=' with an If
 * that yields 0.0 when the divisor is zero, and rewrites every known identifier into a call to its
 * generated FuncN method. It also patches earlier formulas that referred to the new one.
 * CompileClass must run after the last AddExpression and before Invoke, because it alone binds
 * each function's MethodInfo. Invoke looks up a formula by identifier and runs it, while the
 * generated code tracks a call stack to reject formulas that reach themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace AccountingTree3
{
    /// <summary>
    /// Holds the formulas in the order they were added; their generated names and compiled methods
    /// are kept in step with FunctionList.
    /// </summary>
    public class ComplexExpressionEvaluator
    {

        /// <summary>
        /// Collects raw expressions whose text contains the lowercase 'if('; they are added before
        /// the checks in AddExpression run.
        /// </summary>
        public List<string> ifFunctions = new List<string>();
        /// <summary>
        /// Set by CompileClass to the compiled Evaluator type; null until then.
        /// </summary>
        private Type AssemblyType;
        /// <summary>
        /// Formulas in the order added; a formula's index at insertion gives its generated name,
        /// e.g. the third one becomes Func2.
        /// </summary>
        private List<ExpressionFunction> FunctionList = new List<ExpressionFunction>();
        private Node moRootNode;
        private string msAggregationName;
        /// <summary>
        /// Returns plCount tab characters for indenting generated code; zero or a negative count
        /// gives an empty string.
        /// </summary>
        private static string GTAB(int plCount)
        {
            string result = "";
            for (int I = 0, loopTo = plCount - 1; I <= loopTo; I++)
                result += "\t";
            return result;
        }

        /// <summary>
        /// Builds the complete VB source: each function's code inside class Evaluator in namespace
        /// ExpressionEvaluation, the type name CompileClass later looks up. The imports let the
        /// generated code use Exception and List(Of String).
        /// </summary>
        private string GetClassCode()
        {
            string funcCode = "";
            foreach (ExpressionFunction aFunction in FunctionList)
                funcCode += aFunction.GetFunctionCode();
            string classCode = "Imports System" + Environment.NewLine +
                               "Imports System.Collections.Generic " + Environment.NewLine +
                               "Namespace ExpressionEvaluation " + Environment.NewLine + GTAB(1) +
                               "Public Class Evaluator" + Environment.NewLine + funcCode + GTAB(1) +
                               "End Class" + Environment.NewLine + "End Namespace";
            return classCode;
        }

        /// <summary>
        /// Writes the generated source to psFilename, replacing any existing file, so it can be
        /// inspected; nothing is compiled here.
        /// </summary>
        public void DumpClassCode(string psFilename)
        {
            var outputFile = new StreamWriter(psFilename);
            outputFile.Write(GetClassCode());
            outputFile.Close();
        }

        public void CompileClass()
        {
            // Each call recompiles the source of every formula added so far.
            var newSyntaxTree = VisualBasicSyntaxTree.ParseText(GetClassCode());
            SyntaxTree[] syntaxTrees = { newSyntaxTree };
            string assemblyName = "Calculation";

            // create explicit list of relevant Assemblys
            string[] trustedAssemblyPaths = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator);
            // Only assemblies from the runtime's trusted platform list whose file names match one
            // of these are referenced, so the generated code compiles against the core,
            // collections, reflection and Visual Basic runtime types.
            string[] allowedAssemblies = {
                "mscorlib",
                "System",
                "System.Private.CoreLib",
                "System.Runtime",
                "System.Collections",
                "System.Reflection",
                "Microsoft.VisualBasic",
                "Microsoft.VisualBasic.Core",
                "netstandard",
                "System.ComponentModel.Primitives",
                "System.ComponentModel.TypeConverter"
            };
            var fileList = new List<MetadataReference>();
            foreach (string path in trustedAssemblyPaths.Where(p => allowedAssemblies.Contains(Path.GetFileNameWithoutExtension(p))))
                fileList.Add(MetadataReference.CreateFromFile(path));

            var compilation = VisualBasicCompilation.Create(
                assemblyName,
                syntaxTrees: syntaxTrees,
                references: fileList,
                new VisualBasicCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary,
                    mainTypeName: null,
                    scriptClassName: "Script",
                    globalImports: null,
                    optimizationLevel: OptimizationLevel.Release,
                    xmlReferenceResolver: null,
                    sourceReferenceResolver: null,
                    metadataReferenceResolver: null,
                    strongNameProvider: null
                )
            );
            using (MemoryStream ms = new MemoryStream())
            {
                EmitResult result = compilation.Emit(ms);
                // On failure only errors and warnings treated as errors are reported: the outer
                // message lists each with its location, and the inner one names the first and
                // counts the rest.
                if (!result.Success)
                {
                    List<Diagnostic> failures = result.Diagnostics
                        .Where(diagnostic => diagnostic.IsWarningAsError || diagnostic.Severity == DiagnosticSeverity.Error).ToList();
                    var errDesc = "";
                    foreach (Diagnostic diagnostic in failures)
                        errDesc += $"{diagnostic.GetMessage()} at {diagnostic.Location}{Environment.NewLine}";
                    throw (new Exception(errDesc,
                        new Exception($"{failures[0]} and {failures.Count() - 1} more Errors")));
                }
                else
                {
                    // Emit leaves the stream positioned at its end, so it is rewound before
                    // loading.
                    ms.Seek(0, SeekOrigin.Begin);
                    // A new collectible context is created on each compile, so every call loads a
                    // fresh copy of the assembly and rebinds all functions to it.
                    PrivateLoadContext ctx = new PrivateLoadContext();
                    Assembly assembly = ctx.LoadFromStream(ms);
                    AssemblyType = assembly.GetType("ExpressionEvaluation.Evaluator");
                    // GetMethod looks up the FuncN name; a formula whose method is not found keeps
                    // a null MethodPoint, which its Invoke then reports.
                    foreach (ExpressionFunction aFunction in FunctionList)
                        aFunction.MethodPoint = AssemblyType.GetMethod(aFunction.FunctionName);
                }
            }
        }

        /// <summary>
        /// Any {@} in psExpression becomes the function's own name, and in VB assigning to that
        /// name sets the function's return value, so '{@} = {A} + {B}' returns the sum.
        /// </summary>
        public void AddExpression(string psUserIdentifier, string psExpression)
        {
            // Matches only the lowercase text 'if(' and runs before the checks below.
            if (psExpression.Contains("if("))
            {
                ifFunctions.Add(psExpression);
            }
            // {@} is reserved as the self placeholder, so it cannot name a formula.
            if (psUserIdentifier.Trim().Contains("{@}"))
                throw new Exception("Identifizierer darf nicht {@} sein.");
            // The trimmed identifier must start with '{' and the untrimmed one must end with '}';
            // either failure throws.
            if (!psUserIdentifier.Trim().StartsWith("{") | !psUserIdentifier.EndsWith("}"))
                throw new Exception("Identifizierer muss in {} stehen.");
            // The expression is pasted verbatim between the call-stack push and pop of the
            // generated function, so keywords that would leave or close that function are refused.
            // Matching is done on the lowered text, so case does not matter.
            if (psExpression.ToLower().Contains(" return "))
                throw new Exception("Das Schlüsselwort 'return' darf im Ausdruck nicht verwendet werden.");
            if (psExpression.ToLower().Trim().StartsWith("return "))
                throw new Exception("Das Schlüsselwort 'return' darf im Ausdruck nicht verwendet werden.");
            if (psExpression.ToLower().Contains("end sub"))
                throw new Exception("Das Schlüsselwort 'end sub' darf im Ausdruck nicht verwendet werden.");
            if (psExpression.ToLower().Contains("end function"))
                throw new Exception("Das Schlüsselwort 'end function' darf im Ausdruck nicht verwendet werden.");
            if (psExpression.ToLower().Contains("exit sub"))
                throw new Exception("Das Schlüsselwort 'exit sub' darf im Ausdruck nicht verwendet werden.");
            if (psExpression.ToLower().Contains("exit function"))
                throw new Exception("Das Schlüsselwort 'exit function' darf im Ausdruck nicht verwendet werden.");
            string lsExpressionWithExternalMembers = "";
            string lsExpressionWithInternalMembers;
            string lsTmp;
            string newExpression;
            if (psExpression != null && (object)psExpression != DBNull.Value)
            {
                // Only the right side of the first '=' gets division guards; e.g. '{@} = {A}/{B}'
                // becomes '{@} =If({B}=0,0.0, {A}/{B})'.
                var expSplit = psExpression.Split("=", 2);
                lsTmp = expSplit[0];
                try
                {
                    newExpression = ensureDivisionByNotNull(expSplit[1]);
                }
                catch (Exception ex)
                {
                    // If the divisor scan throws, e.g. on a divisor it cannot delimit, the right
                    // side is kept unguarded.
                    newExpression = expSplit[1];
                }
                lsExpressionWithExternalMembers =lsTmp + "="+ newExpression;
            }
            else
            {
                lsExpressionWithExternalMembers = psExpression;
            }
            // Identifiers of formulas added earlier become calls that pass the call stack along,
            // e.g. {A} becomes Func0(poCallStack).
            foreach (ExpressionFunction aFunction in FunctionList)
                lsExpressionWithExternalMembers = lsExpressionWithExternalMembers.Replace(aFunction.UserIdentifier, aFunction.FunctionName + "(poCallStack)");
            var lNewFunc = new ExpressionFunction(psUserIdentifier, lsExpressionWithExternalMembers, FunctionList.Count);
            // {@} becomes the bare function name, which is the VB return-value target.
            lNewFunc.ExpressionCode = lNewFunc.ExpressionCode.Replace("{@}", lNewFunc.FunctionName);
            // A formula naming its own identifier becomes a call to itself, which the generated
            // call-stack check rejects at run time.
            lNewFunc.ExpressionCode = lNewFunc.ExpressionCode.Replace(psUserIdentifier, lNewFunc.FunctionName + "(poCallStack)");
            // Earlier formulas that referred to the new identifier are patched too, so formulas
            // may be added before the formulas they depend on.
            foreach (ExpressionFunction loFunc in FunctionList)
                loFunc.ExpressionCode = loFunc.ExpressionCode.Replace(psUserIdentifier, lNewFunc.FunctionName + "(poCallStack)");
            FunctionList.Add(lNewFunc);
        }

        /// <summary>
        /// For every division slash outside braces and brackets, it reads the divisor operand that
        /// follows, skipping whitespace, and nests one If guard per divisor around the whole
        /// expression. With divisors d1 and d2 the result is If(d1=0,0.0,If(d2=0,0.0,expr)), so any
        /// zero divisor yields 0.0 before expr's division runs, since VB's three-argument If
        /// evaluates only the chosen branch.
        /// </summary>
        private string ensureDivisionByNotNull(string psExpression)
        {
            string result;
            List<int> divOpPositions = lookupRelevantslash(psExpression);
            if (divOpPositions.Count > 0)
            {
                List<string> divList = new List<string>();
                var curChars = psExpression.ToCharArray();
                int curStart;
                int curEnd = 0;
                int divCnt = divOpPositions.Count - 1;
                for (int i = 0; i <= divCnt; i++)
                {
                    curStart = divOpPositions[i] + 1;
                    while (char.IsWhiteSpace(curChars[curStart]))
                        curStart++;
                    char curStartChar = curChars[curStart];
                    // curEnd is the inclusive index of the operand's last character, hence the +1
                    // in the length.
                    curEnd = getCorrespondingEnd(curStartChar, curStart, psExpression);
                    string divExpression = psExpression.Substring(curStart, curEnd - curStart + 1);
                    divList.Add(divExpression);
                }
                string lsNewExpression = buildIfExpressionRecursive(psExpression, divList);
                result = lsNewExpression;
            }
            else
            {
                result = psExpression;
            }
            return result;
        }

        /// <summary>
        /// Returns the index of each '/' not inside {...} or [...]. A slash counts as inside braces
        /// when the next '}' after it comes before the next '{', and a missing bracket counts as
        /// the string's end. In '{A/B}' the slash sees '}' at 4 and no '{' (5), so it is skipped;
        /// in '{A}/{B}' it sees '{' at 4 before '}' at 6 and is kept.
        /// </summary>
        private List<int> lookupRelevantslash(string psExpression)
        {
            List<int> result;
            List<int> positionList = new List<int>();
            if (psExpression.Contains("/"))
            {
                int loc = 0;
                do
                {
                    // The search starts at loc + 1, so the first lookup begins at index 1.
                    loc = psExpression.IndexOf("/", loc + 1);
                    if (loc >= 0)
                    {
                        int posCloseCurly = getNextPosition(psExpression, "}", loc);
                        int posOpenCurly = getNextPosition(psExpression, "{", loc);
                        if (posCloseCurly >= posOpenCurly)
                        {
                            int posCloseSquare = getNextPosition(psExpression, "]", loc);
                            posOpenCurly = getNextPosition(psExpression, "[", loc);
                            if (posCloseSquare >= posOpenCurly)
                                positionList.Add(loc);
                        }
                    }
                }
                while (loc >= 0);
                result = positionList;
            }
            else
            {
                result = positionList;
            }
            return result;
        }

        /// <summary>
        /// Consumes lsListOfDivisors from the front, emptying the caller's list; the first divisor
        /// becomes the outermost guard.
        /// </summary>
        private string buildIfExpressionRecursive(string psExpression, List<string> lsListOfDivisors)
        {
            string result;
            if (lsListOfDivisors.Count > 0)
            {
                string divisor = lsListOfDivisors[0];
                lsListOfDivisors.RemoveAt(0);
                result = "If(" + divisor + "=0,0.0," + buildIfExpressionRecursive(psExpression, lsListOfDivisors) + ")";
            }
            else
            {
                result = psExpression;
            }
            return result;
        }

        /// <summary>
        /// Returns the inclusive end index of the operand starting at startpos. That is the first
        /// closing bracket for '[' or '{', the matching parenthesis for '(', and the last digit or
        /// dot for a number, e.g. '12.50' at index 10 ends at 14. Any other start character throws.
        /// </summary>
        private int getCorrespondingEnd(char startChar, int startpos, string poString)
        {
            int result;
            if (Conversions.ToString(startChar) == "[")
                result = poString.IndexOf("]", startpos);
            else if (Conversions.ToString(startChar) == "{")
                result = poString.IndexOf("}", startpos);
            else if (Conversions.ToString(startChar) == "(")
                result = getCorrespondingEndComplex(poString, startpos);
            // an account reference is already its balance, e.g. "0.00" or "-12.50"
            else if (char.IsDigit(startChar) || (startChar == '-' && char.IsDigit(poString, startpos + 1)))
                result = startpos + poString.Skip(startpos + 1).TakeWhile(c => char.IsDigit(c) || c == '.').Count();
            else
                throw new Exception("Ende einer Division kann nicht gefunden werden: " + poString);
            return result;
        }

        /// <summary>
        /// Finds the ')' that closes the '(' at curStart by alternating between the next '(' and
        /// the next ')': each '(' reached first raises the level and each ')' lowers it. For
        /// '(a+(b))' with curStart 0: '(' at 3 precedes ')' at 5, giving level 2; no further '('
        /// exists (7); ')' at 5 gives level 1, and ')' at 6 gives 0 and is returned. Throws when no
        /// closing parenthesis is left.
        /// </summary>
        private int getCorrespondingEndComplex(string poString, int curStart)
        {
            int result;
            int curLevel = 1;
            int nextStart = getNextPosition(poString, "(", curStart);
            int nextEnd = getNextPosition(poString, ")", curStart);
            if (nextEnd == poString.Length)
                throw new Exception("endpattern ) is missing");

            do
            {
                while (nextStart < nextEnd)
                {
                    curLevel++;
                    nextStart = getNextPosition(poString, "(", nextStart);
                }
                while (nextEnd < nextStart)
                {
                    curLevel--;
                    if (curLevel == 0)
                    {
                        result = nextEnd;
                        return result;
                    }
                    int var = getNextPosition(poString, ")", nextEnd);
                    if (var == poString.Length)
                        throw new Exception("endpattern ) is missing");
                    nextEnd = var;
                }
            }
            while (curLevel > 0);
            result = nextEnd;
            return result;
        }

        /// <summary>
        /// Returns the next index of pattern after curPosition, skipping the character at
        /// curPosition itself for one-character patterns, or the string length when none follows;
        /// callers rely on that length comparing greater than any real index.
        /// </summary>
        private int getNextPosition(string postring, string pattern, int curPosition)
        {
            int result;
            int var = postring.IndexOf(pattern, curPosition + pattern.Length);
            if (var < 0)
                result = postring.Length;
            else
                result = var;
            return result;
        }

        /// <summary>
        /// Runs the compiled function for psUserIdentifier; CompileClass must have run since that
        /// formula was added.
        /// </summary>
        public object Invoke(string psUserIdentifier)
        {
            ExpressionFunction oFunction = GetFunction(psUserIdentifier);
            if (oFunction == null)
                throw new Exception("Funktion '" + psUserIdentifier + "' nicht gefunden.");
            return oFunction.Invoke();
        }

        /// <summary>
        /// Linear search by exact, case-sensitive identifier; returns the first match or null.
        /// </summary>
        private ExpressionFunction GetFunction(string psUserIdentifier)
        {
            ExpressionFunction result = null;
            foreach (ExpressionFunction aFunction in FunctionList)
            {
                if (aFunction.UserIdentifier.Equals(psUserIdentifier))
                {
                    result = aFunction;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the root node and aggregation name; no formula exists until AddExpression is
        /// called.
        /// </summary>
        public ComplexExpressionEvaluator(Node poRootNode, string psAggregationName)
        {
            moRootNode = poRootNode;
            msAggregationName = psAggregationName;
        }

        /// <summary>
        /// One formula: its user identifier, its VB body text, its generated name and, after
        /// compiling, the reflected method.
        /// </summary>
        private class ExpressionFunction
        {
            public long CounterID;
            public string ExpressionCode;
            public string FunctionName;
            public string UserIdentifier;
            public MethodInfo MethodPoint;
            /// <summary>
            /// Reused across invocations of this formula and cleared before each one, so entries
            /// left by a failed run do not trigger a false recursion error.
            /// </summary>
            public List<string> CallStack = new List<string>();

            public object Invoke()
            {
                if (MethodPoint == null)
                    throw new Exception("Methode nicht gesetzt für " + UserIdentifier + ".");
                CallStack.Clear();
                // The generated method is Shared, so it is invoked without a target object.
                return MethodPoint.Invoke(default, new object[] { CallStack });
            }

            /// <summary>
            /// Wraps ExpressionCode in a Shared function. If its identifier is already on the call
            /// stack, the function throws and lists the chain; otherwise it pushes the identifier,
            /// runs the expression and pops it. It returns whatever the expression assigned to its
            /// name, or Nothing if nothing was assigned.
            /// </summary>
            public string GetFunctionCode()
            {
                string result =
                    GTAB(2) + "Public Shared Function " + FunctionName + "(poCallStack as list(of string)) as object" + Environment.NewLine +
                    GTAB(3) + "If poCallStack.Contains(\"" + UserIdentifier + "\") Then" + Environment.NewLine +
                    GTAB(4) + "Dim lsMessage As String = Nothing" + Environment.NewLine +
                    GTAB(4) + "For Each lsIdentifier As String In poCallStack" + Environment.NewLine +
                    GTAB(5) + "lsMessage &= lsIdentifier & Environment.NewLine" + Environment.NewLine +
                    GTAB(4) + "Next" + Environment.NewLine +
                    GTAB(4) + "lsMessage &= \"" + UserIdentifier + "\"" + Environment.NewLine +
                    GTAB(4) + "Throw New Exception(\"Rekursive call stack:\" & Environment.NewLine & lsMessage)" + Environment.NewLine +
                    GTAB(3) + "Else" + Environment.NewLine +
                    GTAB(4) + "poCallStack.add(\"" + UserIdentifier + "\")" + Environment.NewLine +
                    GTAB(3) + "End If" + Environment.NewLine +
                    GTAB(3) + "'Start expression" + Environment.NewLine +
                    GTAB(3) + ExpressionCode + Environment.NewLine +
                    GTAB(3) + "'End expression" + Environment.NewLine +
                    GTAB(3) + "poCallStack.RemoveAt(poCallStack.Count-1)" + Environment.NewLine +
                    GTAB(2) + "End Function" + Environment.NewLine + Environment.NewLine;
                return result;
            }

            /// <summary>
            /// plID is the formula's index in FunctionList and fixes its name, e.g. 0 gives Func0.
            /// </summary>
            public ExpressionFunction(string psUserIdentifier, string psExpression, long plID)
            {
                CounterID = plID;
                FunctionName = "Func" + Conversions.ToString(plID);
                ExpressionCode = psExpression;
                UserIdentifier = psUserIdentifier;
            }
        }

        /// <summary>
        /// Collectible, so the runtime may unload a compiled assembly once nothing refers to it.
        /// </summary>
        private class PrivateLoadContext : AssemblyLoadContext
        {
            public PrivateLoadContext() : base(isCollectible: true)
            {

            }
        }
    }

}
