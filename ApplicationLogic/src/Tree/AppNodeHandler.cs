/*
 * A tree node that wraps one app in a project tree. It exposes the app's name, images, runtime,
 * disk size and status icons to the view, and passes execution, tests and code search on to the
 * app. Each node is keyed in Project.AppNodes by LocalID: RegisterNode adds the entry, and
 * UnRegisterNode, RemoveSelf and CleanUp remove it. Execution clears results and properties
 * (including descendants unless the static DisableClear is set), runs the app, pulls table layouts
 * from the parent chain and raises property updates via UpdateAll. Freezing queues backups of
 * table, chart and freezable text results through Project.ResultRestore and waits for them;
 * ImportResultBackups restores them later.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Database;
using NordaRa;
using NordaRa.Common;
using ApplicationLogic.Apps;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ApplicationLogic.DataObjects;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read SwitchNodeHandler instances wherever an
    /// AppNodeHandler is declared.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SwitchNodeHandler))]
    public class AppNodeHandler : ExecutableNodeHandler
    {
        // -----------------  Events  -------------------
        public event EventHandler<ScriptFunctionEventArgs> ScriptFunctionEvent;

        // -----------------  Attributes  -------------------

        #region App

        public BaseApp App { get; set; }

        #endregion

        #region DisplayName

        /// <summary>
        /// Setting writes App.Name, but reading returns App.LocalizedDisplayName, so the value read
        /// back may differ from the one set. The setter does nothing while App is null.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return App.LocalizedDisplayName;
            }
            set
            {
                if (App != null)
                {
                    App.Name = value;
                }
            }
        }

        #endregion DisplayName

        #region ImageHeightWidth

        public override int ImageHeightWidth
        {
            get
            {
                return App.ImageHeightWidth;
            }
        }

        #endregion ImageHeightWidth

        #region LargeImageHeightWidth

        public override int LargeImageHeightWidth
        {
            get
            {
                return App.LargeImageHeightWidth;
            }
        }

        #endregion LargeImageHeightWidth

        #region DisplayImageBytes

        /// <summary>
        /// These are the same arrays that SetAppIcon replaces, which is why it raises
        /// DisplayImageBytes or LargeDisplayImageBytes afterwards.
        /// </summary>
        public override byte[] DisplayImageBytes
        {
            get
            {
                return App.EncodedSmallImage;
            }
        }

        #endregion DisplayImageBytes

        #region LargeDisplayImageBytes

        public override byte[] LargeDisplayImageBytes
        {
            get
            {
                return App.EncodedLargeImage;
            }
        }

        #endregion LargeDisplayImageBytes

        #region Item

        public override object Item
        {
            get
            {
                return App;
            }
        }

        #endregion

        #region Description

        public string Description
        {
            get
            {
                return App.Description;
            }
        }

        #endregion Description

        #region Runtime

        /// <summary>
        /// Expanded nodes show only this app's runtime, formatted by DurationNotation. Collapsed
        /// nodes show GetTotalRuntime's total for the subtree.
        /// </summary>
        public override string Runtime
        {
            get
            {
                if (Expanded)
                {
                    // show individual app runtime when node is expanded
                    return StringFunctions.DurationNotation(App.Runtime, string.Empty);
                }

                // show subtree total runtime when node is collapsed
                return GetTotalRuntime();
            }
        }


        /// <summary>
        /// Returns the culture named by the trimmed AppRuntimeCultureInfoName. It returns null when
        /// App is null, when the name is blank, or when GetCultureInfo throws (the exception is
        /// swallowed), so callers get null rather than an error.
        /// </summary>
        public CultureInfo GetCultureInfoForRuntime()
        {
            if (App != null && !string.IsNullOrWhiteSpace(App.AppRuntimeCultureInfoName))
            {
                try
                {
                    return CultureInfo.GetCultureInfo(App.AppRuntimeCultureInfoName.Trim());
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// After this call ReferenceBadgeList holds at most one entry, because the list is cleared
        /// first. A null argument just leaves it empty.
        /// </summary>
        public void AddBadgeData(ReferenceBadgeData newBadgeData)
        {
            ReferenceBadgeList.Clear();
            if (newBadgeData != null)
            {
                ReferenceBadgeList.Add(newBadgeData);
            }
        }

        #endregion Runtime

        #region NumData

        public override string NumData
        {
            get
            {
                return App.NumData;
            }
        }

        #endregion NumData

        #region DisplayValue - from BaseNodeHandler !!!!!!!!!!

        /// <summary>
        /// App nodes always show an empty display value, replacing whatever the base class would
        /// show.
        /// </summary>
        public override string DisplayValue
        {
            get
            {
                // OVERRIDE DISPLAY VALUE
                return string.Empty;
            }
        }

        #endregion DisplayValue

        #region LocalID

        /// <summary>
        /// The key of this node in Project.AppNodes. It is also used to bind result property
        /// references, restore info and backup jobs to this node. It is built as DisplayName, an
        /// underscore and a new GUID.
        /// </summary>
        public string LocalID { get; set; }

        #endregion LocalID

        #region ResultTooltip

        public override string ResultTooltip
        {
            get
            {
                return GetResultTooltip();
            }
        }

        /// <summary>
        /// Counts project results and export results; one result may count toward both. The two
        /// localized texts are concatenated, and the result is null when there are no results or
        /// neither kind occurs. As a side effect, any result without a PropRef gets a reference
        /// built from this node's LocalID and the result's name.
        /// </summary>
        string GetResultTooltip()
        {
            if (App.Results == null || App.Results.Count == 0)
            {
                return null;
            }

            // use count project and export results for detailed tooltip
            int projectResults = 0;
            int exportResults = 0;
            foreach (BaseResult baseResult in App.Results)
            {
                if (baseResult.PropRef == null)
                {
                    baseResult.SetPropertyReference(new PropertyReference(this.LocalID, baseResult.Name));
                }

                if (baseResult != null && baseResult.IsProjectResult)
                {
                    projectResults++;
                }

                if (baseResult != null && baseResult.IsExportResult)
                {
                    exportResults++;
                }
            }

            if(projectResults + exportResults > 0)
            {
                string tooltip = string.Empty;

                if (projectResults > 0)
                {
                    // Each part is formatted with its own count. For example, 2 project and 1
                    // export result give both texts, joined without a separator and trimmed at the
                    // end.
                    tooltip += string.Format(Application.LanguageHandler.AllText.ToolTips.T1_NodeProjectResults, projectResults);
                }
                
                if (exportResults > 0)
                {
                    tooltip += string.Format(Application.LanguageHandler.AllText.ToolTips.T1_NodeProjectExportResults, exportResults);
                }

                if (!string.IsNullOrWhiteSpace(tooltip))
                {
                    return tooltip.Trim();
                }
            }

            return null;
        }


        #endregion ResultTooltip

        #region ResultStatusImageKeyAndSize

        /// <summary>
        /// Picks the result icon: both kinds give manually_scheduled_mixed, project results only
        /// give manually_scheduled, and export results only give manually_scheduled_green, each at
        /// size 16. No results, or neither kind, gives an empty key and size 0. Like the tooltip,
        /// it fills in missing property references while scanning.
        /// </summary>
        public Tuple<string, int> ResultStatusImageKeyAndSize
        {
            get
            {
                if (App.Results == null || App.Results.Count == 0)
                {
                    return new Tuple<string, int>(string.Empty, 0);
                }

                bool projectResults = false;
                bool exportResults = false;
                foreach (BaseResult baseResult in App.Results)
                {
                    if (baseResult.PropRef == null)
                    {
                        baseResult.SetPropertyReference(new PropertyReference(this.LocalID, baseResult.Name));
                    }

                    if (baseResult != null && baseResult.IsProjectResult)
                    {
                        projectResults = true;
                    }

                    if (baseResult != null && baseResult.IsExportResult)
                    {
                        exportResults = true;
                    }
                }

                if (!projectResults && !exportResults)
                { 
                    return new Tuple<string, int>(string.Empty, 0);
                }

                if (projectResults && exportResults)
                {
                    return new Tuple<string, int>("manually_scheduled_mixed", 16);
                }
                else if (projectResults)
                {
                    return new Tuple<string, int>("manually_scheduled", 16);
                }
                else if (exportResults)
                {
                    return new Tuple<string, int>("manually_scheduled_green", 16);
                }

                return new Tuple<string, int>(string.Empty, 0);
            }
        }

        #endregion ResultStatusImageKeyAndSize

        #region StatusImageKeyAndSize

        public override Tuple<string, int> StatusImageKeyAndSize
        {
            get
            {
                // Frozen state wins over everything else: a snowflake, or snowflake_update while a
                // restore job for this node is running.
                if (App.IsFrozen)
                {
					if (Project.ResultRestore.IsRestoreJobRunningForNode(LocalID))
					{
						return new Tuple<string, int>("snowflake_update", 16);
					}

					return new Tuple<string, int>("snowflake", 16);
				}

                // show failed
                if (!Expanded)
                {
                    //when failed and failed child nodes appear on collapse only
                    if (ChildFailed())
                    {
                        return new Tuple<string, int>("delete", 16);
                    }
                }

                // Reached when the node is expanded, or when it is collapsed with no failure in
                // its app subtree. Executed maps to ok, Aborted to ok_partial and Failed to
                // delete; any other status shows no icon.
                switch (App.ExecutionStatus)
                {
                    case BaseApp.Status.Executed:
                        return new Tuple<string, int>("ok", 16);

                    case BaseApp.Status.Aborted:
                        return new Tuple<string, int>("ok_partial", 16);

                    case BaseApp.Status.Failed:
                        return new Tuple<string, int>("delete", 16);

                    default:
                        return new Tuple<string, int>(string.Empty, 0);
                }
            }
        }

        #endregion StatusImageKeyAndSize

        #region LayoutIndicatorKeyAndSize

        /// <summary>
        /// Switches every table reference result that has a layout back to its own layout. It stops
        /// pulling from the parent, sets the replace-local flag to true and forgets the chosen
        /// parent tab reference name. Results without a layout are skipped.
        /// </summary>
        public void DisablePullParentTableLayout_AllResults()
        {
            foreach (BaseResult baseResult in App.Results)
            {
                TableReferenceResult tableRefResult = baseResult as TableReferenceResult;
                if (tableRefResult != null && tableRefResult.Layout != null)
                {
                    tableRefResult.Layout.PullParentTableLayout = false;
                    tableRefResult.Layout.PullParentTableLayoutReplaceLocal = true;
                    tableRefResult.Layout.PullParentTableLayoutTabRefName = null;
                }
            }
        }

        /// <summary>
        /// True as soon as any table reference result of the app has PullParentTableLayout set;
        /// false when none has it or the app has no table reference results.
        /// </summary>
        public bool IsPullParentTableLayout()
        {
            // check for any child with inheritanceSetting = true
            foreach (BaseResult baseResult in App.Results)
            {
                TableReferenceResult tableRefResult = baseResult as TableReferenceResult;
                if (tableRefResult != null && tableRefResult.Layout.PullParentTableLayout)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True as soon as any table reference result of the app has InheritTableLayout set.
        /// LayoutIndicatorKeyAndSize asks a node's parent this question.
        /// </summary>
        public bool IsInheritTableLayout()
        {
            // check for any child with inheritanceSetting = true
            foreach (BaseResult baseResult in App.Results)
            {
                TableReferenceResult tableRefResult = baseResult as TableReferenceResult;
                if (tableRefResult != null && tableRefResult.Layout.InheritTableLayout)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasTableReferenceResult()
        {
            foreach (BaseResult baseResult in App.Results)
            {
                TableReferenceResult tableRefResult = baseResult as TableReferenceResult;
                if (tableRefResult != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null, meaning no indicator slot, when the app has no table reference result.
        /// Otherwise the brush is hidden only when this node pulls a parent layout and its parent
        /// is not an app node that lacks inheriting results. For example, a node that pulls under a
        /// group node shows no icon, while a node that pulls under an app with no
        /// InheritTableLayout result shows tool_brush.
        /// </summary>
        public override Tuple<string, int> LayoutIndicatorKeyAndSize
        {
            get
            {
                if (!HasTableReferenceResult())
                {
                    return null;
                }

                bool isThisPullingLayout = IsPullParentTableLayout();
                // Stays true for a group parent or for no parent, so only an app parent can turn
                // the indicator back on.
                bool isParentInheriting = true;

                AppNodeHandler parentAppNodeHandler = ParentHandler as AppNodeHandler;
                if (parentAppNodeHandler != null)
                {
                    isParentInheriting = parentAppNodeHandler.IsInheritTableLayout();
                }

                // if this is pulling layout (but not overwriting)
                if (isThisPullingLayout && isParentInheriting)
                {
                    return new Tuple<string, int>(string.Empty, 0);
                }
                else
                {
                    return new Tuple<string, int>("tool_brush", 16);
                }
            }
        }

        #endregion LayoutIndicatorKeyAndSize


        #region SizeOnHardDrive

        public override string SizeOnHardDrive
        {
            get
            {
                if (Expanded)
                {
                    // show individual app size when node is expanded
                    return StringFunctions.FileSizeNotation(GetSizeOnHardDrive());
                }

                // show sum of subtree app sizes when node is collapsed
                return GetTotalFileSize();
            }
        }

        #endregion SizeOnHardDrive

        #region IsTemplateNewer

        /// <summary>
        /// Not persisted; UpdateAll raises a change for it so bound views pick up new values.
        /// </summary>
        [XmlIgnore]
        public bool IsTemplateNewer { get; set; }

        #endregion IsTemplateNewer

        #region ExpParameterPath

        /// <summary>
        /// The first assigned value of the app's file reference parameters, expanded like the scripts get it
        /// (environment variables, repository placeholder, project folder); unexpanded when it cannot be resolved.
        /// </summary>
        [XmlIgnore]
        public override string ExpParameterPath
        {
            get
            {
                // Goes through the assignments of all file reference parameters in order. It skips
                // null assignments and values that are not strings, and takes the first non-blank
                // one. When App is null, the null-conditional short-circuits the whole chain to
                // null.
                string path = App?.ParameterSignatures.OfType<ParameterSignatures.FileReferenceParameterSignature>()
                    .SelectMany(p => p.Assignments ?? new List<Assignments.BaseAssignment>())
                    .Select(a => (a?.AssignedValue as FileReferenceDataObject)?.Value as string)
                    .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
                if (path == null)
                {
                    return null;
                }
                try
                {
                    // The expansion is done by a FileReferenceExpandedDataObject bound to this
                    // project. Only an OAException falls back to the raw path; other exceptions
                    // propagate.
                    return new FileReferenceExpandedDataObject(Project) { Value = path }.Value as string;
                }
                catch (OAException)
                {
                    return path;
                }
            }
        }

        #endregion ExpParameterPath

        #region SignatureHash

        /// <summary>
        /// SHA-256 (hex) of the app's signature: names the signed state of the app (e.g. for custom app reviews);
        /// null for an app without signature.
        /// </summary>
        [XmlIgnore]
        public string SignatureHash
        {
            get
            {
                return string.IsNullOrWhiteSpace(App?.Signature) ? null : StringHelper.GetSHA256String(App.Signature);
            }
        }

        #endregion SignatureHash

        #region IsReleaseCandidate

        /// <summary>
        /// The stored flag, serialized with the node. The display variant below adds the
        /// developer-mode condition.
        /// </summary>
        public bool IsReleaseCandidate { get; set; }

        [XmlIgnore]
        public override bool IsReleaseCandidateDisplay
        {
            // Outside developer mode the indicator is always hidden, whatever IsReleaseCandidate
            // holds.
            get
            {
                // show release candidate indicator if app dev is checked
                if (!Project.Application.IsInDeveloperMode)
                {
                    return false;
                }

                return IsReleaseCandidate;
            }
        }

        #endregion IsRelease


        /// <summary>
        /// Sums the physical size in bytes of each table referenced by the app's property values. A
        /// table whose lookup or size query throws counts as 0, so the total never fails but may be
        /// less than the real size.
        /// </summary>
        long GetSizeOnHardDrive()
        {
            long sizeOnHardDrive = 0;

            foreach (BaseDataObject baseDataObject in App.Properties.Values)
            {
                TableReferenceDataObject tableReferenceDataObject = baseDataObject as TableReferenceDataObject;
                if (tableReferenceDataObject != null)
                {
                    try
                    {
                        sizeOnHardDrive += Project.Database.GetTable(tableReferenceDataObject.TableName).GetPhysicalSizeInByte();
                    }
                    catch
                    {
                        // ignoring faulty tables
                    }
                }
            }

            return sizeOnHardDrive;
        }

		/// <summary>
		/// Returns true if this node or any child node failed to run
		/// </summary>
		/// <returns></returns>
		bool ChildFailed()
        {
            // The node's own failure counts first. Recursion then follows only AppNodeHandler
            // children, so a failure below a non-app child is not seen here.
            if (App.ExecutionStatus == BaseApp.Status.Failed)
            {
                return true;
            }

            foreach (BaseNodeHandler child in Children)
            {
                AppNodeHandler childAnh = child as AppNodeHandler;
                if (childAnh != null && childAnh.ChildFailed())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Call after
        /// RebuildAfterLoad()
        /// RebuildPropertyReferences()
        /// ResultStoreProvider.ReplaceIDs()
        /// </summary>
        public override void UpdateAll()
        {
            // The base properties are refreshed first. The names raised afterwards match this
            // class's computed properties, so bound views re-read icons, tooltip, badges, template
            // and release flags.
            base.UpdateAll();
            UpdateProperty("StatusImageKeyAndSize");
            UpdateProperty("ResultStatusImageKeyAndSize");
            UpdateProperty("ResultTooltip");
            UpdateProperty("LayoutIndicatorKeyAndSize");
            UpdateProperty("NumData");
            UpdateProperty("IsTemplateNewer");
            UpdateProperty("IsReleaseCandidate");
            UpdateProperty("IsReleaseCandidateDisplay");
            UpdateProperty("ReferenceBadgeList");
        }

        #region Constructing

        /// <summary>
        /// Only to be used during loading of projec Only!!
        /// </summary>
        protected AppNodeHandler()
            : base()
        {

        }

        /// <summary>
        /// Stores the result of app.Clone(false, project), not the app passed in. LocalID is built
        /// after App is set because DisplayName reads App. The node is not registered here;
        /// RegisterNode adds it to Project.AppNodes.
        /// </summary>
        public AppNodeHandler(BaseApp app, Project project)
            : base(project)
        {
            this.App = app.Clone(false, project);
            this.LocalID = DisplayName + "_" + Guid.NewGuid();
        }

        public AppNodeHandler(AppNodeHandler other)
            : base(other.Project)
        {
            // Shares the other node's App instance and LocalID instead of making new ones, so both
            // handlers point at the same app and the same AppNodes key.
            this.App = other.App;
            this.LocalID = other.LocalID;
        }

        /// <summary>
        /// Registers LocalID of app node in project
        /// </summary>
        public void RegisterNode()
        {
            // Logs before checking, so a failed attempt is logged too. An OAException is thrown
            // for a LocalID that is already taken, which keeps one node per key.
            NodeLogger.Info($"Register Node '{DisplayName} (LocalID: {LocalID})'");
            if (Project.AppNodes.ContainsKey(LocalID))
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_AppAlreadyRegistered, LocalID));
            }
            else
            {
                Project.AppNodes.Add(LocalID, this);
            }
        }

        /// <summary>
        /// Deregisters LocalID of app node in project
        /// </summary>
        public void UnRegisterNode()
        {
			NodeLogger.Info($"Deregister Node '{DisplayName} (LocalID: {LocalID})'");
            Project.AppNodes.Remove(LocalID);
        }

        #endregion Constructing

        public override ExecuteAppTask GetExecuteTask()
        {
            return new ExecuteAppTask(this);
        }

        #region Testing

        public void Test(ExecuteAppTask task)
        {
            App.RunTest(this, task);
        }

        #endregion Testing

        #region SearchCode

        /// <summary>
        /// Both overloads pass this node, its project and the task to App.PerformCodeSearch. One
        /// takes a pattern with a case flag and the other a prepared Regex, and the app's nested
        /// sorted maps are returned as they are.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<int, string>> SearchCode(ExecuteAppTask task, string pattern, bool isCaseSensitive)
        {
            return App.PerformCodeSearch(Project, this, task, pattern, isCaseSensitive);
        }

        public SortedDictionary<string, SortedDictionary<int, string>> SearchCode(ExecuteAppTask task, Regex rxSearch)
        {
            return App.PerformCodeSearch(Project, this, task, rxSearch);
        }

        #endregion SearchCode

        // -----------------  Behaviour  -------------------

        #region Execute Single App

        internal override void Execute(ExecuteAppTask task)
        {
            // A frozen app keeps its results and properties. Only unfrozen apps clear them, and
            // this also clears descendants unless DisableClear is set.
            if (!App.IsFrozen)
            {
                ClearResults();
                ClearProperties();
            }

            App.Run(this, task);

            // These steps follow the run because layout inheritance reads the results the run
            // left. UpdateAll then refreshes every bound indicator.
            FreshExecute = true;
            ProcessLayoutInheritance();
            UpdateAll();
        }

        #endregion Execute Single App

        #region ProcessLayoutInheritance

        /// <summary>
        /// True when any direct child app has a table reference result pulling its parent layout,
        /// or when any direct child is a group node. Deeper levels are handled by the recursion in
        /// ProcessLayoutInheritanceChainDownwards.
        /// </summary>
        private bool DropLayoutDownwardsRequired()
        {
            foreach (BaseNodeHandler child in Children)
            {
                AppNodeHandler childAppNodeHandler = child as AppNodeHandler;
                if (childAppNodeHandler != null)
                {
                    foreach (BaseResult baseResult in childAppNodeHandler.App.Results)
                    {
                        TableReferenceResult tableRefResult = baseResult as TableReferenceResult;
                        if (tableRefResult != null && tableRefResult.Layout != null)
                        {
                            if (tableRefResult.Layout.PullParentTableLayout)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (child as GroupNodeHandler != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the subtree only when needed. Each app child gets ProcessLayoutInheritance(true),
        /// which marks pulling results for refresh instead of rebuilding them. The walk recurses
        /// into app and group children that have children of their own.
        /// </summary>
        public void ProcessLayoutInheritanceChainDownwards()
        {
            if (!DropLayoutDownwardsRequired())
            {
                return;
            }

            foreach (BaseNodeHandler child in Children)
            {
                AppNodeHandler childAnh = child as AppNodeHandler;
                if (childAnh != null)
                {
                    childAnh.ProcessLayoutInheritance(true);
                    if (childAnh.Children.Count > 0)
                    {
                        childAnh.ProcessLayoutInheritanceChainDownwards();
                    }
                }
                else
                {
                    GroupNodeHandler childGnh = child as GroupNodeHandler;
                    if (childGnh != null && childGnh.Children.Count > 0)
                    {
                        childGnh.ProcessLayoutInheritanceChainDownwards();
                    }
                }
            }
        }

        // pull from here
        public void ProcessLayoutInheritance(bool isUpdateChainFromAbove = false)
        {
            // process inheritance for all trs
            foreach (BaseResult baseResult in App.Results)
            {
                TableReferenceResult tableRefResult = baseResult as TableReferenceResult;
                if (tableRefResult != null)
                {
                    // Reset for each table reference result. Only a pulling result under a parent,
                    // during a chain update, sets it back to true.
                    tableRefResult.LayoutRefreshRequired = false;

                    if (tableRefResult.Layout.PullParentTableLayout && ParentHandler != null)
                    {
                        if (isUpdateChainFromAbove)
                        {
                            tableRefResult.LayoutRefreshRequired = true;
                            // In chain mode the layout is only marked for refresh, and the method
                            // returns here, before LayoutIndicatorKeyAndSize is raised.
                            return;
                        }

                        // The columns of this result's own table are used to find a compatible
                        // parent layout, and later to drop layout columns this table does not
                        // have.
                        List<BaseColumn> tableColumnsList = tableRefResult.Project.Database.GetTable(tableRefResult.TableName).GetAllColumns();

                        // Cleared before the lookup, so a failed lookup leaves no parent
                        // references from an earlier run.
                        tableRefResult.Layout.ParentTableRefInfoList.Clear();

                        TableLayoutInheritanceWrapper tableLayoutInheritanceData = null;

                        AppNodeHandler parentAppNodeHandler = ParentHandler as AppNodeHandler;
                        if (parentAppNodeHandler != null)
                        {
                            tableLayoutInheritanceData = parentAppNodeHandler.GetCompatibleTableLayout(tableColumnsList, tableRefResult.Layout.PullParentTableLayoutTabRefName);
                        }
                        else
                        {
                            GroupNodeHandler parentGroupNodeHandler = ParentHandler as GroupNodeHandler;
                            if (parentGroupNodeHandler != null)
                            {
                                tableLayoutInheritanceData = parentGroupNodeHandler.GetCompatibleTableLayout(tableColumnsList, tableRefResult.Layout.PullParentTableLayoutTabRefName);
                            }
                        }

                        // With no compatible parent layout, the local layout stays as it was,
                        // apart from the cleared parent reference list.
                        if (tableLayoutInheritanceData != null)
                        {
                            tableRefResult.Layout.LastLayoutInheritanceFromTableRef = tableLayoutInheritanceData.TableReference;

                            // NEW: remove columns that are not present in base table, otherwise we would
                            // bring over columns that we cannot display anyway
                            TableLayoutDataObject clonedTableLayout = CloneFactory<TableLayoutDataObject>.GetClone(tableLayoutInheritanceData.TableLayout);
                            clonedTableLayout.RemoveAllColumnsNotMatchingBaseColumns(tableColumnsList, tableLayoutInheritanceData.ParentTableColumnsList);

                            // Replace-local empties the layout before the merge, so only the
                            // parent's tabs remain. Otherwise the parent's tabs are merged in next
                            // to the local ones.
                            if (tableRefResult.Layout.PullParentTableLayoutReplaceLocal)
                            {
                                tableRefResult.Layout.Clear();
                            }

                            tableRefResult.Layout.ImportParentTableRefInfos(tableLayoutInheritanceData.ParentTableReferencesSet);

                            // NEW: We want to merge not outright overwrite - we want to see all tabs
                            tableRefResult.Layout.ImportMerge(clonedTableLayout);
                        }
                    }
                }
            }

            this.UpdateProperty("LayoutIndicatorKeyAndSize");
        }

        #endregion ProcessLayoutInheritance

        #region DisplayLink

        public void DisplayLink()
        {
            // update because we may show snowflake/empty
            UpdateProperty("StatusImageKeyAndSize");
        }

        public void HideLink()
        {
            // update because we may show snowflake/empty
            UpdateProperty("StatusImageKeyAndSize");
        }

        #endregion DisplayLink

        #region FreezeApp

        public void FreezeApp(NonCancelableTask task)
        {
            // Only apps with table or chart results back anything up. Earlier backup entries for
            // this node are dropped and their files deleted (errors ignored), and job exceptions
            // are reset.
            if(App.HasTableResults || App.HasChartResults)
            {
				// already freezing/restoring results of this node delete all freeze/restore data
				var backupFilesToDelete = Project.ResultRestore.ClearNodeResults(this.LocalID);
				foreach (var backupFile in backupFilesToDelete)
				{
					try
					{
						System.IO.File.Delete(Path.Combine(Project.Database.GetBackupLocation(), backupFile));
					}
					catch
					{
						// ignore the error
					}
				}
				Project.ResultRestore.ClearJobExceptions();

				int jobCount = 0;
				for (int i = 0; i < App.Results.Count; i++)
                {
                    // Skips results that are neither table nor chart, unless they are text results
                    // holding a FreezableTextDataObject. Each queued result is passed with its
                    // index i, and jobCount counts one job per queued result.
                    if (App.Results[i] as TableReferenceResult == null && App.Results[i] as ChartResult == null)
                    {
                        TextResult tr = App.Results[i] as TextResult;
                        if (tr == null || tr.DataObject as FreezableTextDataObject == null)
                        {
                            continue;
                        }
                    }

                    jobCount++;
                    Project.ResultRestore.CreateResultBackupFile(Project, App.Results[i], this.LocalID, this, i);
                }

                // shadow table references
                var shadowBackupRefs = Project.ResultRestore.GetRequiredShadowBackupRefs();
                if (shadowBackupRefs != null && shadowBackupRefs.Count > 0)
                {
                    // Shadow table references add one job each, so the wait below expects the full
                    // number of queued jobs.
                    jobCount += shadowBackupRefs.Count;
                    Project.ResultRestore.CreateShadowBackupFiles(Project, shadowBackupRefs, this.LocalID, this);
                }

				// .Result blocks the calling thread until the result store reports the jobs done;
				// the returned value is discarded.
				_ = Project.WaitForResultStoreIdle(jobCount, task).Result;
            }

            // The app is frozen and its icon refreshed only when no backup job reported an
            // exception.
            if (Project.ResultRestore.JobExceptions.Count == 0)
            {
                App.FreezeApp();
                UpdateProperty("StatusImageKeyAndSize");
            }
        }

        public void UnFreezeApp()
        {
            // Drops this node's restore entries and deletes each backup file, ignoring errors. The
            // matching project data is discarded for each file, whether or not its deletion
            // failed.
            var backupFilesToDelete = Project.ResultRestore.ClearNodeResults(this.LocalID);
            // delete stored files
            foreach (var backupFile in backupFilesToDelete)
            {
                try
                {
                    System.IO.File.Delete(Path.Combine(Project.Database.GetBackupLocation(), backupFile));
                }
                catch
                {
                    // ignore the error
                }

				Project.DiscardProjectData(this.LocalID, backupFile); //from model in of table references
			}

            // Unfreezing happens regardless of any failed file deletions above.
            App.UnFreezeApp();
            UpdateProperty("StatusImageKeyAndSize");
        }

        #endregion FreezeApp

        #region ResultRestore

        public void ImportResultBackups(bool doAsync = false)
        {
            // Returns early when there is no project, no restore store, or no restore info at all,
            // and again when none belongs to this LocalID.
            if (Project == null ||
                Project.ResultRestore == null ||
                Project.ResultRestore.RestoreInfoDict == null ||
                Project.ResultRestore.RestoreInfoDict.Count == 0)
            {
                return;
            }

            var restoreInfos = Project.ResultRestore.GetRestoreInfos(this.LocalID);
            if (restoreInfos == null || restoreInfos.Count == 0)
            {
                return;
            }

            if (doAsync)
            {
                Project.ResultRestore.RestoreResultsAsync(Project, restoreInfos, this);
            }
            else
            {
                Project.ResultRestore.RestoreResults(Project, restoreInfos, this);
            }

            // Set right after the restore call returns, in both modes. With doAsync the Executed
            // status may therefore be shown before the async restore has finished.
            App.ExecutionStatus = BaseApp.Status.Executed;
        }

		#endregion ResultRestore

		// pull from here
		public TableLayoutInheritanceWrapper GetCompatibleTableLayout(List<BaseColumn> columns, string lookforTabRefName = null)
        {
            // Asks this app first. If the matching layout itself pulls from its parent, the search
            // goes on upward through an app or group parent, so the result is the nearest layout
            // that does not pull. A pulling layout with no such parent is returned as is. No match
            // here returns null without asking ancestors.
            TableLayoutInheritanceWrapper tableLayoutInheritanceData = App.GetCompatibleTableLayout(columns, lookforTabRefName);

            if (tableLayoutInheritanceData != null)
            {
                if (tableLayoutInheritanceData.TableLayout.PullParentTableLayout)
                {
                    if (ParentHandler != null)
                    {
                        AppNodeHandler parentAppNodeHandler = ParentHandler as AppNodeHandler;
                        if (parentAppNodeHandler != null)
                        {
                            return (parentAppNodeHandler).GetCompatibleTableLayout(columns, lookforTabRefName);
                        }
                    }

                    if (ParentHandler != null)
                    {
                        GroupNodeHandler parentGroupNodeHandler = ParentHandler as GroupNodeHandler;
                        if (parentGroupNodeHandler != null)
                        {
                            return (parentGroupNodeHandler).GetCompatibleTableLayout(columns, lookforTabRefName);
                        }
                    }
                }

                return tableLayoutInheritanceData;
            }

            return null;
        }

        #region GetColumnPosition

        public ColumnLayoutDataObject GetColumnLayout(string colName)
        {
            ColumnLayoutDataObject columnLayoutDataObject = App.GetColumnLayout(colName);
            if (columnLayoutDataObject != null)
            {
                return columnLayoutDataObject;
            }

            return null;
        }

        // pull from here
        private int GetColumnPosition(string colName)
        {
            // Shifts the app's column position by tree depth: CountParents() - 1 levels times
            // NodeDepthMuliplier. For example, position 2 with CountParents() of 4 and a
            // multiplier of 10 gives 2 + 3 * 10 = 32. A position of -1 (not found) is returned
            // unchanged.
            int position = App.GetColumnPosition(colName);

            if (position != -1)
            {
                int level = this.CountParents() - 1;
                return position + level * App.Project.Application.UserSettings.NodeDepthMuliplier;
            }

            return -1;
        }

        private double GetColumnWidth(string colName)
        {
            // NaN from the app is returned as NaN; any other width is returned as is.
            double width = App.GetColumnWidth(colName);

            if (!Double.IsNaN(width))
            {
                return width;
            }
            return Double.NaN;
        }

        #endregion GetColumnPosition

        // -----------------  Interfaces  -------------------

        #region BaseNodeHandler

        #region RebuildNodesAfterLoad

        public override void RebuildNodesAfterLoad(Project project, bool registerNodes, bool assignNewLocalIDs = false)
        {
            Logging.TraceEnterMethods();

            // The project is set and the app rebuilt before the children, and each child gets its
            // ParentHandler set before its own rebuild.
            Project = project;
            App.RebuildAfterLoad(project);

            foreach (BaseNodeHandler node in Children)
            {
                node.ParentHandler = this;
                node.RebuildNodesAfterLoad(project, registerNodes, assignNewLocalIDs);
            }

            // A new ID is assigned after the children are processed and before registration, so
            // the node registers under its new ID. Children register before their parent.
            if (assignNewLocalIDs)
            {
                this.LocalID = DisplayName + "_" + Guid.NewGuid();
            }

            if (registerNodes)
            {
                this.RegisterNode();
            }
            Logging.TraceLeaveMethods();
        }

        #endregion RebuildNodesAfterLoad

        #region Clone

        public override BaseNodeHandler Clone(bool withChildren, bool replaceLocalNodeIDs, bool registerNode)
        {
            // The copy's properties and results are cleared, including its descendants unless
            // DisableClear is set. When registerNode is true, the copy is added to AppNodes here
            // under its LocalID.
            AppNodeHandler clone = base.Clone(withChildren, replaceLocalNodeIDs, registerNode) as AppNodeHandler;
            clone.ClearProperties();
            clone.ClearResults();
            if (registerNode)
            {
                Project.AppNodes.Add(clone.LocalID, clone);
            }
            return clone;
        }

        #endregion Clone

        #region RemoveSelf

        public override void RemoveSelf()
        {
            // Unlike the ClearResults and ClearProperties overrides, removal clears only this
            // app's properties and results before unregistering it.
            base.RemoveSelf();
            this.App.ClearProperties();
            this.App.ClearResults();
            this.UnRegisterNode();
        }

        #endregion RemoveSelf

        #region CleanUp

        public override void CleanUp()
        {
            // Same order as RemoveSelf: base cleanup, then this app's properties and results, then
            // removal from AppNodes.
            base.CleanUp();
            this.App.ClearProperties();
            this.App.ClearResults();
            this.UnRegisterNode();
        }

        #endregion CleanUp

        #region CleanAfterCopy

        public override void CleanAfterCopy()
        {
            base.CleanAfterCopy();
        }

        #endregion CleanAfterCopy

        #region Count Progress Steps

        public override int CountProgressSteps()
        {
            // The app's own steps plus the recursive count of every executable child. For example,
            // 3 here with children counting 2 and 4 gives 9.
            int steps = this.App.ProgressSteps;

            foreach (BaseNodeHandler child in Children)
            {
                ExecutableNodeHandler exeNodeHandler = child as ExecutableNodeHandler;
                if (exeNodeHandler != null)
                {
                    steps = steps + exeNodeHandler.CountProgressSteps();
                }
            }

            return steps;
        }

        #endregion Count Progress Steps

        #region IsThisOrChildFrozen

        /// <summary>
        /// Check if this node is frozen, or each the child nodes by recursion
        /// </summary>
        /// <returns></returns>
        public bool IsThisOrChildFrozen()
        {
            // Like ChildFailed, this descends only through app children.
            if (this.App.IsFrozen)
            {
                return true;
            }

            foreach (BaseNodeHandler child in Children)
            {
                AppNodeHandler cANH = child as AppNodeHandler;
                if (cANH != null)
                {
                    if (cANH.IsThisOrChildFrozen())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion IsThisOrChildFrozen

        /// <summary>
        /// Static, so it affects every AppNodeHandler at once. While it is set, ClearResults and
        /// ClearProperties stop at the node they were called on. Nothing else resets it, so
        /// TurnOffChildClearing needs a matching TurnOnChildClearing.
        /// </summary>
        private static bool DisableClear = false;
        public static void TurnOffChildClearing()
        {
            DisableClear = true;
        }
        public static void TurnOnChildClearing()
        {
            DisableClear = false;
        }

        #region Clear (Project)

        public override void ClearResults()
        {
            this.App.ClearResults();
            // UpdateAll runs before the DisableClear check, so the node refreshes even when its
            // children are left untouched.
            UpdateAll();

            if (DisableClear) return;

            foreach (BaseNodeHandler child in Children)
            {
                ExecutableNodeHandler exeNodeHandler = child as ExecutableNodeHandler;
                if (exeNodeHandler != null)
                {
                    exeNodeHandler.ClearResults();
                }
            }
        }

        public override void ClearProperties()
        {
            this.App.ClearProperties();

            if (DisableClear) return;

            foreach (BaseNodeHandler child in Children)
            {
                ExecutableNodeHandler exeNodeHandler = child as ExecutableNodeHandler;
                if (exeNodeHandler != null)
                {
                    exeNodeHandler.ClearProperties();
                }
            }
        }

        #endregion Clear (Project)

        #endregion BaseNodeHandler

        #region IconEditing

        /// <summary>
        /// Sets the new app icon to this instance
        /// </summary>
        /// <param name="iconBytes"></param>
        public int SetAppIcon(Byte[] iconBytes, int pixelHeight, string iconPath)
        {
            // Only 16 and 32 pixel icons are accepted, stored as the small or the large image, and
            // the matching size is returned. Any other height throws an OAException that names
            // iconPath.
            if (pixelHeight == 16)
            {
                this.App.EncodedSmallImage = iconBytes;
                this.UpdateProperty("DisplayImageBytes");
                return 16;
            }
            else if (pixelHeight == 32)
            {
                this.App.EncodedLargeImage = iconBytes;
                this.UpdateProperty("LargeDisplayImageBytes");
                return 32;
            }
            else
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_WrongIconDimensions, iconPath), 100, null);
            }
        }

        #endregion IconEditing


        public override String ToString()
        {
            return this.DisplayName;
        }

        public void RaiseScriptFunctionEvent(ScriptFunctionEventArgs args)
        {
            ScriptFunctionEvent(this, args);
        }

        internal override long CalcTotalFileSize()
        {
            // Total in bytes of this app's tables plus those of every app descendant. Other
            // children, and anything below them, add nothing.
            long result = GetSizeOnHardDrive();

            foreach (BaseNodeHandler child in Children)
            {
                AppNodeHandler appNodeHandler = child as AppNodeHandler;
                if (appNodeHandler != null)
                {
                    result += appNodeHandler.CalcTotalFileSize();
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Carries one ScriptFunctionEvent call: a node id, a function name and a parameter list,
    /// stored as given.
    /// </summary>
    public class ScriptFunctionEventArgs : EventArgs
    {
        public string NodeID;
        public string FunctionName;

        public List<object> Parameters;

        public ScriptFunctionEventArgs(string nodeID,
                                        string functionName,
                                        List<object> parameters)
        {
            this.NodeID = nodeID;
            this.FunctionName = functionName;
            this.Parameters = parameters;
        }
    }
}
