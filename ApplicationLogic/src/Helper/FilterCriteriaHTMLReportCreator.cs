/*
 * Builds an HTML report listing the filter criteria of each node in a data container and then
 * opens it. CreateReport only wraps the work in a NonCancelableTask, so nothing happens until that
 * task runs. When it runs, Do_ExportFilterCriteriaList_HTML writes a project header and asks
 * CreateFilterReport for one tile per node. It then writes the file and tries to open it, or its
 * folder if that fails. Both methods read the same container dictionaries, all keyed by node id,
 * so they must agree on the ids they hold.
 */
using ApplicationLogic;
using ApplicationLogic.Tasks;
using System;
using System.Linq;

namespace ApplicationLogic.Helper
{
    public class FilterCriteriaHTMLReportCreator
    {
        /// <summary>
        /// The returned task has not run yet, so the caller must execute it to produce the file.
        /// The lambda captures the task itself so the export can raise progress updates through it.
        /// </summary>
        public static NonCancelableTask CreateReport(Project project, string saveTarget, FilterCriteriaReportDataContainer dataCont)
        {
            // The task is created before its Action is set, so the closure refers to this same
            // instance when it later calls RaiseUpdateEvent.
            var task = new NonCancelableTask();
            task.Action = () =>
            {
                Do_ExportFilterCriteriaList_HTML(project, saveTarget, dataCont, task);
            };

            return task;
        }





        /// <summary>
        /// A blank target or an empty criteria dictionary makes this return without writing
        /// anything and without raising any progress update.
        /// </summary>
        private static void Do_ExportFilterCriteriaList_HTML(Project project, string saveTarget, FilterCriteriaReportDataContainer dataCont, NonCancelableTask task)
        {
            if (string.IsNullOrWhiteSpace(saveTarget))
            {
                return;
            }

            // Nodes are taken from the criteria dictionary only, so nothing is written without
            // criteria.
            if (dataCont == null || dataCont.NodeCritDisplayStringDict == null || dataCont.NodeCritDisplayStringDict.Count == 0)
            {
                return;
            }

            // create html report
            var htm = new HTMLReport_Core.Html();

            // The stylesheet is only linked from the head, not embedded, so the report's look
            // depends on that path being reachable when it is viewed.
            htm.Head.AddElement(new HTMLReport_Core.Stylesheet("./repository/templates/reports/OAstylesCritReport.css"));
            htm.Body.AddTitle("Northwind openAnalyzerX - " + Application.LanguageHandler.AllText.Properties.DisplayName.T_FiltercriteriaExportHtmlBodyTitle, 1).AddAttribute(new HTMLReport_Core.StyleAttribute("padding: 100px"));

            // add core info
            var projTile = new HTMLReport_Core.Tile(Application.LanguageHandler.AllText.Labels.T_Project);
            var projTable = new HTMLReport_Core.Table("Project");
            projTable.AdjustColWidth("20%", "80%");
            projTile.AddElement(projTable);
            htm.Body.AddElement(projTile);

            // The version comes from the static Project.ProjectVersion, not from the given
            // project. The timestamp is local time written day first with a 24-hour clock.
            projTable.AddRow(Application.LanguageHandler.AllText.Properties.DisplayName.T_Name, project.ProjectName)
                            .AddRow(Application.LanguageHandler.AllText.Properties.DisplayName.T_VersionNr, Project.ProjectVersion)
                            .AddRow(Application.LanguageHandler.AllText.Properties.DisplayName.T_Path, project.ProjectSaveFilePath)
                            .AddRow(Application.LanguageHandler.AllText.Properties.DisplayName.T_FiltercriteriaExportTimeStamp, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));

            // Numbering starts at 1 and follows the dictionary's enumeration order. For example,
            // the second node named Sales is titled "[2] Sales".
            int fCounter = 1;
            // Every node listed here also needs entries in NodePathDict and NodeAppInfoDict, or
            // CreateFilterReport throws KeyNotFoundException.
            foreach (var nodeId in dataCont.NodeCritDisplayStringDict.Keys)
            {
                if (dataCont.NodeCritDisplayStringDict == null || dataCont.NodeCritDisplayStringDict.Count == 0)
                {
                    continue;
                }

                string nodeTitle = nodeId;
                // Falls back to the raw node id when there is no display name.
                if (dataCont.NodeNameDict.ContainsKey(nodeTitle))
                {
                    nodeTitle = dataCont.NodeNameDict[nodeId];
                }

                // The progress message is the same numbered title that heads the node's tile, so
                // the progress updates and the report sections match.
                task.RaiseUpdateEvent(string.Format("[{0}] {1}", fCounter, nodeTitle), true);

                htm.Body.AddElement(CreateFilterReport(string.Format("[{0}] {1}", fCounter, nodeTitle), nodeId, dataCont));

                fCounter++;
            }

            //Open Html report after generation
            htm.CreateHTMLFile(System.IO.Path.GetDirectoryName(saveTarget), System.IO.Path.GetFileNameWithoutExtension(saveTarget));
            // Opening is tried only if the file exists at saveTarget, so CreateHTMLFile must
            // produce exactly that name.
            if (System.IO.File.Exists(saveTarget))
            {
                // try do open the filter report
                bool success = false;
                try
                {
                    // UseShellExecute is set so the operating system opens the HTML file with its
                    // associated program. Without it, the path would be started as an executable.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = saveTarget,
                        UseShellExecute = true
                    });
                }
                catch (Exception)
                {
                    // Despite its name, success set true here means opening the file failed, which
                    // triggers the folder fallback below.
                    success = true;
                }

                // if open failed, still try to open the containing folder
                if (success)
                {
                    // This fallback is not guarded, so an error here escapes the task.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = System.IO.Path.GetDirectoryName(saveTarget),
                        UseShellExecute = true
                    });
                }
            }
        }


        /// <summary>
        /// Builds the tile for one node. It holds an info table with the path, app id and app
        /// version, then one table per criterion, then an optional result tile. The caller appends
        /// the returned tile to the body.
        /// </summary>
        private static HTMLReport_Core.BaseHtmlElement CreateFilterReport(string nodeName, string nodeID, FilterCriteriaReportDataContainer dataCont)
        {
            var T_NodeTile = new HTMLReport_Core.Tile(nodeName);
            T_NodeTile.AddAttribute(new HTMLReport_Core.StyleAttribute("horizontal-align:left"));

            var T_NodeInfoTable = new HTMLReport_Core.Table("NodeInfoTable");
            // The path parts are joined with arrows, so ["Root", "Filter"] gives "Root -> Filter".
            // The app info tuple supplies the id as Item1 and the version as Item2.
            T_NodeInfoTable.AdjustColWidth("20%", "80%")
                            .AddRow(Application.LanguageHandler.AllText.Properties.DisplayName.T_Path, string.Join(" -> ", dataCont.NodePathDict[nodeID]))
                            .AddRow(Application.LanguageHandler.AllText.Properties.DisplayName.T_FiltercriteriaExportAppId, dataCont.NodeAppInfoDict[nodeID].Item1)
                            .AddRow(Application.LanguageHandler.AllText.Properties.DisplayName.T_FiltercriteriaExportAppVersion, dataCont.NodeAppInfoDict[nodeID].Item2);

            T_NodeTile.AddElement(T_NodeInfoTable);

            // Each criterion is a tuple: Item1 is the display text split into rows below, and
            // Item2 is formatted into the header suffix.
            foreach (var item in dataCont.NodeCritDisplayStringDict[nodeID])
            {
                var T_Table = new HTMLReport_Core.Table(Application.LanguageHandler.AllText.Properties.DisplayName.T_FiltercriteriaExportHtmlCriteria);
                T_Table.AdjustColWidth("100%");
                T_Table.AddHeader(Application.LanguageHandler.AllText.Properties.DisplayName.T_Criteria + string.Format(Application.LanguageHandler.AllText.Properties.DisplayName.T1_CriteriaParameterSuffix, item.Item2));

                // Union criteria go one per row; every part after the first gets a "∪ " prefix,
                // e.g. "A ∪ B" gives rows "A" and "∪ B".
                if (item.Item1.Contains("∪"))
                {
                    // TrimEntries strips the blanks around each part, so the "∪ " prefix added
                    // below is not followed by extra spaces.
                    string[] uiDisplayStringItems = item.Item1.Split("∪", StringSplitOptions.TrimEntries);
                    // The counter only tells the first part apart from the rest. Only the first
                    // part is added without the union prefix.
                    int itemCounter = 1;

                    foreach (var subItem in uiDisplayStringItems)
                    {
                        if (itemCounter == 1)
                        {
                            T_Table.AddRow(subItem);
                            itemCounter++;
                            continue;
                        }

                        T_Table.AddRow("∪ " + subItem);
                        itemCounter++;
                    }
                }
                else
                {
                    // Text with no union sign is added whole as a single row.
                    var distinctItem = item.Item1;
                    T_Table.AddRow(distinctItem);
                }

                T_NodeTile.AddElement(T_Table);
            }

            // The result tile is only added when the node has at least one counted result.
            if (dataCont.NodeResultLineCountDict != null && dataCont.NodeResultLineCountDict.ContainsKey(nodeID) &&
                dataCont.NodeResultLineCountDict[nodeID] != null && dataCont.NodeResultLineCountDict[nodeID].Count > 0)
            {
                var T_ResultTile = new HTMLReport_Core.Tile(Application.LanguageHandler.AllText.Properties.DisplayName.T_FiltercriteriaExportHtmlResultTile);
                T_ResultTile.AddAttribute(new HTMLReport_Core.StyleAttribute("horizontal-align:left"));

                var T_ResultTable = new HTMLReport_Core.Table("ResultTable");
                T_ResultTable.AdjustColWidth("20%", "80%")
                                .AddHeader(Application.LanguageHandler.AllText.Properties.DisplayName.T_FiltercriteriaExportHtmlResultTableName,
                                            Application.LanguageHandler.AllText.Properties.DisplayName.T_FiltercriteriaExportHtmlResultTableRowCount);

                // Each entry gives one row: Item1 fills the name column and Item2 the row count
                // column. The result node id key itself is not shown in the report.
                foreach (var resNodeID in dataCont.NodeResultLineCountDict[nodeID].Keys)
                {
                    T_ResultTable.AddRow(dataCont.NodeResultLineCountDict[nodeID][resNodeID].Item1, dataCont.NodeResultLineCountDict[nodeID][resNodeID].Item2);
                }

                T_ResultTile.AddElement(T_ResultTable);
                T_NodeTile.AddElement(T_ResultTile);
            }
            return T_NodeTile;
        }
    }
}
