/*
 * Gives each test a fresh temporary folder prefixed 'lanvarix_', builds paths inside it and writes
 * text files there; Dispose deletes the folder with everything in it.
 */
namespace OpenAnalyzerX.Tests.LanvaRixEngine;

/// <summary>Small temp folder per test, removed afterwards.</summary>
internal sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("lanvarix_").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public string Write(string name, string text)
    {
        var file = File(name);
        System.IO.File.WriteAllText(file, text);
        return file;
    }

    public void Dispose() => Directory.Delete(Path, true);
}
