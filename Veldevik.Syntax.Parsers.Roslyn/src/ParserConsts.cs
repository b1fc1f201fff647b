using System.Drawing;
using Microsoft.CodeAnalysis.CSharp;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Contains the global parser constants.
    /// </summary>
    public class ParserConsts
    {
        /// <summary>
        /// Item index of the enum members icon in code completion list.
        /// </summary>
        public const int EnumMemberIndex = 1;
        /// <summary>
        /// Item index of the namespaces icon in code completion list.
        /// </summary>
        public const int NamespaceIndex = 2;
        /// <summary>
        /// Item index of the class icon in code completion list.
        /// </summary>
        public const int ClassIndex = 3;
        /// <summary>
        /// Item index of the constant icon in code completion list.
        /// </summary>
        public const int ConstIndex = 4;
        /// <summary>
        /// Item index of the delegate icon in code completion list.
        /// </summary>
        public const int DelegateIndex = 5;
        /// <summary>
        /// Item index of the enum icon in code completion list.
        /// </summary>
        public const int EnumIndex = 6;
        /// <summary>
        /// Item index of the event icon in code completion list.
        /// </summary>
        public const int EventIndex = 7;
        /// <summary>
        /// Item index of the field icon in code completion list.
        /// </summary>
        public const int FieldIndex = 8;
        /// <summary>
        /// Item index of the interface icon in code completion list.
        /// </summary>
        public const int InterfaceIndex = 9;
        /// <summary>
        /// Item index of the method icon in code completion list.
        /// </summary>
        public const int MethodIndex = 10;
        /// <summary>
        /// Item index of the property icon in code completion list.
        /// </summary>
        public const int PropertyIndex = 11;
        /// <summary>
        /// Item index of the struct icon in code completion list.
        /// </summary>
        public const int StructIndex = 12;
        /// <summary>
        /// Item index of the local icon in code completion list.
        /// </summary>
        public const int LocalIndex = 13;
        /// <summary>
        /// Item index of the keyword icon in code completion list.
        /// </summary>
        public const int KeywordIndex = 14;
        /// <summary>
        /// Item index of the snippet icon in code completion list.
        /// </summary>
        public const int SnippetIndex = 15;

        /// <summary>
        /// Item index of the types in code completion list.
        /// </summary>
        public const int TypeIndex = 3;
        /// <summary>
        /// Internal name of the type tag used for types.
        /// </summary>
        public const string TypeInternalName = "Types";
        /// <summary>
        /// Internal name of the type tag used for methods.
        /// </summary>
        public const string MethodInternalName = "Methods";
        /// <summary>
        /// Internal name of the type tag used for warnings.
        /// </summary>
        public const string WarningsInternalName = "Warnings";
        /// <summary>
        /// Internal name of the type tag used for XML params.
        /// </summary>
        public const string XmlParamsInternalName = "XmlParams";
        /// <summary>
        /// Internal name of the type tag used for resword controls.
        /// </summary>
        public const string ReswordsControlInternalName = "ReswordsControl";
        /// <summary>
        /// Internal name of the type tag used for code excluded
        /// by the #if - #endif constructs.
        /// </summary>
        public const string ExcludedCodeInternalName = "ExcludedCode";
        /// <summary>
        /// Internal name of the type tag used for local variables.
        /// </summary>
        public const string LocalsNameInternalName = "LocalsName";

        /// <summary>
        /// Starting text of a comment line used in the C#-style XML comments.
        /// </summary>
        public const string XmlCommentStart = "///";

        /// <summary>
        /// Starting text of a comment line used in the Visual Basic-style XML comments.
        /// </summary>
        public const string XmlVbCommentStart = "'''";

        /// <summary>
        /// Value modifier keyword.
        /// </summary>
        public const string ValueModifier = "value";

        /// <summary>
        /// "keyword - control" constant.
        /// </summary>
        public const string ControlKeyword = "keyword - control";

        /// <summary>
        /// "local name" constant.
        /// </summary>
        public const string LocalName = "local name";

        /// <summary>
        /// "method name" constant.
        /// </summary>
        public const string MethodName = "method name";

        /// <summary>
        /// "extension method name" constant.
        /// </summary>
        public const string ExtensionMethodName = "extension method name";

        /// <summary>
        /// "static symbol" constant.
        /// </summary>
        public const string StaticSymbol = "static symbol";

        /// <summary>
        /// The value of the number of lines around a cursor to start a more complete
        /// analysis of the syntax (the "look-ahead" lines). 
        /// </summary>
        public static int LookAheadLines = 16;

        /// <summary>
        /// The value of the number of lines around a cursor to start a more complete
        /// analysis of the syntax (the "look-ahead" lines) in the asynchronous mode. 
        /// </summary>
        public static int LookAheadLinesAsync = 16;

        /// <summary>
        /// The default Syntax options for the Roslyn parsing in C#.
        /// </summary>
        public static SyntaxOptions DefaultSyntaxOptions =
            SyntaxOptions.AllowLocks |
            SyntaxOptions.CodeCompletion |
            SyntaxOptions.Comments |
            SyntaxOptions.DoWhile |
            SyntaxOptions.Foreach |
            SyntaxOptions.KeywordHighlight |
            SyntaxOptions.LineNumbers |
            SyntaxOptions.QuoteEscape |
            SyntaxOptions.Regions |
            SyntaxOptions.RoslynSyntaxTree |
            SyntaxOptions.Semantics |
            SyntaxOptions.SignatureHelp |
            SyntaxOptions.SmartFormat;

        /// <summary>
        /// The default Syntax options for the Roslyn parsing in VB.NET.
        /// </summary>
        public static SyntaxOptions DefaultVbSyntaxOptions = DefaultSyntaxOptions
            | SyntaxOptions.Debug | SyntaxOptions.DebugSemanticMap;

        /// <summary>
        /// The indicator of whether the completion drop-down should appear
        /// immediately after the user enters the special character to invoke
        /// code completion.
        /// </summary>
        public static bool ImmediateCodeCompletionWhileTyping = true;

        /// <summary>
        /// The number of milliseconds to delay before the code completion drop-down
        /// appears while the user is typing. The delay is reset with each keystroke.
        /// </summary>
        public static int DefaultCodeCompletionDelay = 200;

        /// <summary>
        /// The default "type" foreground color.
        /// </summary>
        public static Color DefaultTypeForeColor = Color.FromArgb(49, 145, 179);

        /// <summary>
        /// The default "warnings" foreground color.
        /// </summary>
        public static Color DefaultWarningsForeColor = Color.Navy;

        /// <summary>
        /// The default "XML params" foreground color.
        /// </summary>
        public static Color DefaultXmlParamsForeColor = Color.Black;

        /// <summary>
        /// The default "methods" foreground color.
        /// </summary>
        public static Color DefaultMethodForeColor = Color.SaddleBrown;

        /// <summary>
        /// The default resword controls foreground color.
        /// </summary>
        public static Color DefaultReswordsControlForeColor = Color.Purple;

        /// <summary>
        /// The default disabled code foreground color.
        /// </summary>
        public static Color DefaultExcludedCodeForeColor = Color.Gray;

        /// <summary>
        /// The default local names foreground color.
        /// </summary>
        public static Color DefaultLocalsNameForeColor = Color.FromArgb(31, 55, 127);

        /// <summary>
        /// The default characters to trigger a smart formatting in C#.
        /// </summary>
        public static string DefaultCsSmartFormatChars = "};";

        /// <summary>
        /// The default characters to trigger a smart formatting in Visual Basic .NET.
        /// </summary>
        public static string DefaultVbSmartFormatChars = string.Empty;

        /// <summary>
        /// The default characters to trigger a code completion in C#.
        /// </summary>
        public static string DefaultCsCodeCompletionChars =
            ".(<>,/abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ= ";

        /// <summary>
        /// The default characters to trigger a code completion in C# (in extended scenarios).
        /// </summary>
        public static string DefaultCsExtendedCodeCompletionChars =
            ".(<>,{[\"'/abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ= ";

        /// <summary>
        /// The default characters to trigger a code completion in Visual Basic .NET
        /// (in normal scenarios).
        /// </summary>
        public static string DefaultVbCodeCompletionChars =
            ".(=,<>\'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ ";

        /// <summary>
        /// The default characters to trigger a code completion in Visual Basic .NET
        /// (in extended scenarios).
        /// </summary>
        public static string DefaultVbExtendedCodeCompletionChars =
            ".(=,<>\"\'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ ";

        /// <summary>
        /// The default characters to trigger an automatic indentations (C#).
        /// </summary>
        public static string DefaultCsAutoIndentChars = "{";

        /// <summary>
        /// The default characters to trigger an automatic indentations (VB.NET).
        /// </summary>
        public static string DefaultVbAutoIndentChars = string.Empty;

        /// <summary>
        /// The default delimiter characters for variables.
        /// </summary>
        public static string DefaultDelimiters = ";.,:\'\"{}[]()?!@$%^&*-+=|\\/<>";

        /// <summary>
        /// XML tag template.
        /// </summary>
        public static string XmlTag = "<{0}>";

        /// <summary>
        /// XML end tag template.
        /// </summary>
        public static string XmlEndTag = "</{0}>";

        /// <summary>
        /// XML complex tag template.
        /// </summary>
        public static string XmlComplexTag = "<{0} {1}=\"{2}\"></{0}>";

        /// <summary>
        /// The timer value to call syntax updates.
        /// </summary>
        public static int DefaultSyntaxInterval = 200;

        /// <summary>
        /// The timer value to call updates.
        /// </summary>
        public static int DefaultParseInterval = 200;

        /// <summary>
        /// Number of Roslyn diagnostics listed in the parser status event;
        /// -1 is unlimited.
        /// </summary>
        public static int MaxDiagnosticCount = -1;

        /// <summary>
        /// Whether C# in HTML content should be syntax analyzed, As usual it works only
        /// in a tokenizing mode and not at the Roslyn semantic level.
        /// </summary>
        public static bool ProcessEmbeddedScriptDocuments = true;

        /// <summary>
        /// Whether to show vertical code guidelines for code statements.
        /// </summary>
        public static bool StatementsGuideLines = true;

        /// <summary>
        /// Whether to show vertical code guidelines for code declarations.
        /// </summary>
        public static bool DeclarationGuideLines = true;

        /// <summary>
        /// Winforms default namespaces.
        /// </summary>
        public static string DefaultWinFormsNamespaces =
            "Microsoft.VisualBasic, System, System.Collections, System.Collections.Generic, System.Data, " +
            "System.Diagnostics, System.Drawing, System.Linq, System.Threading.Tasks, " +
            "System.Windows.Forms, System.Xml.Linq";

        /// <summary>
        /// WPF default namespaces.
        /// </summary>
        public static string DefaultWPFNamespaces =
            "Microsoft.VisualBasic, System, System.Collections, System.Collections.Generic, System.Data, " +
            "System.Diagnostics, System.Linq, System.Threading.Tasks, System.Windows, " +
            "System.Windows.Controls, System.Windows.Data, System.Windows.Documents, " +
            "System.Windows.Input, System.Windows.Media, System.Windows.Media.Imaging, " +
            "System.Windows.Navigation, System.Windows.Shapes, System.Xml.Linq";
    }

}
