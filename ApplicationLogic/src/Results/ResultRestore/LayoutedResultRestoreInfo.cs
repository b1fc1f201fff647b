namespace ApplicationLogic.Results.ResultRestore
{
    /// <summary>
    /// This is the first-level abstraction for ResultRestoreInfos that are tied to a Layout.
    /// They do not have time slots! Everything is related (child of) a layout. In this case, a layout is an
    /// EffectiveLayout with no measurement id.
    /// PersistenceHelper will create or find a clustering (Layout) that matches these parameters
    /// Variants or other clusterings (e.g., for input voltages) will not be separatable, because no variant or cluster info 
    /// is contained here, so nothing can be put in a variant cluster.
    /// This Info is a candidate for removal, because you can use from the other params in its constructor where 
    /// to find the layout that would be created when preloading this restore. So its basically obsolete.
    /// </summary>
    public abstract class LayoutedResultRestoreInfo : BaseResultRestoreInfo
    {
        /// <summary>
        /// Identifies the layout these results are restored under; this type carries no time slot,
        /// so the layout is the only grouping. Defaults to Guid.Empty until set, and neither
        /// constructor assigns it.
        /// </summary>
        public System.Guid LayoutGlobalID { get; set; }

        public LayoutedResultRestoreInfo() : base()
        {
        }

        /// <summary>
        /// Passes node and result name to the base unchanged; the layout must be assigned
        /// separately.
        /// </summary>
        public LayoutedResultRestoreInfo(string nodeID, string resultName)
            : base(nodeID, resultName)
        {
        } 
    }
}
