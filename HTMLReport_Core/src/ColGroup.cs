/*
 * Holds the col elements that Table's column-width methods emit as a colgroup.
 */
namespace HTMLReport_Core
{
    /// <summary>
    /// internal use
    /// </summary>
    internal class ColGroup : FilledElement
    {
        public ColGroup() { }

        protected override string Name => "colgroup";
    }
}
