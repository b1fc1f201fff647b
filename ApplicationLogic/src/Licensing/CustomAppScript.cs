namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// A script of a custom app as its signature source lists it: name, language and the stored (encrypted) source.
    /// </summary>
    public sealed record CustomAppScript(string Name, string Language, string EncryptedSourceCode);
}
