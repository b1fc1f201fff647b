namespace ApplicationLogic.IOWrapper.Reader
{
    /// <summary>
    /// Column of a JSON table: name and type name as given in the file header.
    /// </summary>
    public sealed record ColumnDefinition(string Name, string Type);
}
