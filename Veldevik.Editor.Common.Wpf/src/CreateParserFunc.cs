using System;
using System.ComponentModel;

namespace Veldevik.Editor.Common.Wpf;

/// <summary>
/// Represents a callback function that is used to choose a parser.
/// </summary>
/// <param name="type">Type of the require parser.</param>
/// <returns>Parser.</returns>
public delegate Syntax.Lexer.ILexer CreateParserFunc(Type type);
