namespace Veldevik.Editor.Common.Wpf;

/// <summary>
/// Gets form open result.
/// </summary>
public enum FormOpenMode
{
    /// <summary>
    /// Designer was used to open file.
    /// </summary>
    Design,

    /// <summary>
    /// Code view editor was used to open file.
    /// </summary>
    Code,
}
