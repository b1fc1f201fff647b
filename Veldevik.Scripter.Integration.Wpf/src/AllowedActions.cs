using System;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Specifies which debugging actions may be permitted.
    /// </summary>
    [Flags]
    public enum AllowedActions
    {
        /// <summary>
        /// Specifies no debugging actions.
        /// </summary>
        None = 0,

        /// <summary>
        /// Specifies whether a breakpoint may be set or deleted.
        /// </summary>
        BreakpointToggle = 1,

        /// <summary>
        /// Specifies whether a user is able to set next statement to the current caret position.
        /// </summary>
        SetNextStatement = 2,

        /// <summary>
        /// Specifies whether the "goto definition" operation may be performed.
        /// </summary>
        GotoDefinition = 4,

        /// <summary>
        /// Specifies whether the "find all references" operation may be performed.
        /// </summary>
        FindAllReferences = 8,

        /// <summary>
        /// Specifies whether the "find all implementations" operation may be performed.
        /// </summary>
        FindAllImplementations = 16,
    }
}
