using ApplicationLogic.DataObjects.Results;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Writes chart export files for the chart export types that are not rendered by the UI
    /// (PNG and container files come from delegates the UI hands to ExportResultWriter_BatchMode).
    /// </summary>
    public static class ExportResultWriter_Chart
    {
        /// <summary>
        /// Returns the written file, or null when nothing was written; no chart type other than PNG
        /// and ContainerFile exists, so nothing is written here.
        /// </summary>
        public static string WriteExportFile(ChartResult chartResult, ProjectResultExportSetupChart chartSetup, string targetFile)
        {
            return null;
        }
    }
}
