using System.Globalization;
using System.Text;

namespace lanvaRix.Engine;

/// <summary>
/// Options for reading an individual CSV import file.
/// </summary>
public class CsvImportOptions
{
    /// <summary>Column separator; a semicolon by default.</summary>
    public char Delimiter { get; set; } = ';';

    /// <summary>Text qualifier for quoting; a double quote by default.</summary>
    public char TextQualifier { get; set; } = '"';

    /// <summary>Culture used for number and date parsing; <see cref="CultureInfo.CurrentCulture"/> by default.</summary>
    public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

    /// <summary>Text encoding of the file; UTF-8 by default.</summary>
    public Encoding Encoding { get; set; } = Encoding.UTF8;

    /// <summary>Whether the file contains a header row that must not be imported as data.</summary>
    public bool HasHeaderRow { get; set; } = true;
}
