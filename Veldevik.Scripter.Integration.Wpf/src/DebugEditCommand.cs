namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Debugger edit control commands.
    /// </summary>
    public enum DebugEditCommand
    {
        /// <summary>
        /// Find references.
        /// </summary>
        FindReferences,

        /// <summary>
        /// Find implementations.
        /// </summary>
        FindImplementations,

        /// <summary>
        /// Goto definition.
        /// </summary>
        GotoDefinition,
    }
}
