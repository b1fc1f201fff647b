using System;
using System.Collections.Generic;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Per-node data for the filter criteria HTML report, with every dictionary keyed by node id.
    /// </summary>
    public class FilterCriteriaReportDataContainer
    {
        /// <summary>
        /// KEY: nodeid, VALUE: Item1 exact ui display string, Item2 parameterization...
        /// </summary>
        public Dictionary<string, List<Tuple<string, string>>> NodeCritDisplayStringDict { get; set; } = new Dictionary<string, List<Tuple<string, string>>>();

        /// <summary>
        /// KEY: nodeid, VALUE: Item1 AppID, Item2: Appversion
        /// </summary>
        public Dictionary<string, Tuple<string, string>> NodeAppInfoDict { get; set; } = new Dictionary<string, Tuple<string, string>>();

        /// <summary>
        /// KEY: nodeID, Item1: path as list
        /// </summary>
        public Dictionary<string, List<string>> NodePathDict { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// KEY: nodeID, VALUE: node displayname
        /// </summary>
        public Dictionary<string, string> NodeNameDict { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// KEY: nodeID, VALUE: export name on disk (inner first key), Item2 rows written
        /// </summary>
        public Dictionary<string, Dictionary<string, Tuple<string, int>>> NodeResultLineCountDict { get; set; } = new Dictionary<string, Dictionary<string, Tuple<string, int>>>();

    }
}
