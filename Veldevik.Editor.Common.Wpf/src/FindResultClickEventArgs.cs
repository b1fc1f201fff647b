using System;

namespace Veldevik.Editor.Common.Wpf;

/// <summary>
/// Event arguments that are passed to the FindResultClick events.
/// </summary>
public class FindResultClickEventArgs : EventArgs
{
    /// <summary>
    /// Gets and sets the selected range.
    /// </summary>
    public Veldevik.Common.IFileRange FileRange
    {
        // The range of the clicked find result.
        get; set;
    }
}
