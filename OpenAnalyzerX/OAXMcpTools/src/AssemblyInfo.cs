using System.Runtime.CompilerServices;

// The handler files linked into this library are internal classes of the main program.
[assembly: InternalsVisibleTo("OpenAnalyzerX")]
[assembly: InternalsVisibleTo("OpenAnalyzerX.Tests")]
