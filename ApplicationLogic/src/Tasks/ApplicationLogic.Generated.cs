/*
 * Tests every app node in a tree branch, records a pass or fail result for each, and defines
 * result and restore-info data types. TestBranchTask.DoAction calls TestBranch on the current
 * NodeHandler. TestBranch tests each app node, files an AppTestResult under the app's global ID in
 * TestResultDict, and then recurses depth first into the executable children. Cancellation is
 * checked between nodes. Each failed AppTestResult walks up the parent chain and builds a
 * root-first path of name and image pairs, using the image dictionary filled in the task's
 * constructor. The remaining classes mostly carry data for function, filter, search, sort and
 * restore results.
 */
namespace ApplicationLogic.Tasks {
    public class TestBranchTask : ExecuteAppTask {
        /// <summary>
        /// Scans every list on each read and counts entries whose TestPassed is false. For example,
        /// lists [pass, fail] and [fail] give 2, and an empty dictionary gives 0.
        /// </summary>
        public int TestCountNOK {
            get {
                if (TestResultDict.Count > 0) {
                    int count = 0;
                    foreach (System.Collections.Generic.List<AppTestResult> results in TestResultDict.Values) {
                        foreach (AppTestResult result in results) {
                            if (!result.TestPassed) {
                                count++;
                            }
                        }
                    }
                    return count;
                }
                return 0;
            }
        }
        /// <summary>
        /// Uses the same scan as TestCountNOK but returns a new list. The failures come in the
        /// dictionary's key order, then in insertion order within each key's list. The list is
        /// empty when nothing failed.
        /// </summary>
        public System.Collections.Generic.List<AppTestResult> GetNOKTestResults() {
            System.Collections.Generic.List<AppTestResult> nokResults = new System.Collections.Generic.List<AppTestResult>();
            if (TestResultDict.Count > 0) {
                foreach (System.Collections.Generic.List<AppTestResult> results in TestResultDict.Values) {
                    foreach (AppTestResult result in results) {
                        if (!result.TestPassed) {
                            nokResults.Add(result);
                        }
                    }
                }
            }
            return nokResults;
        }
        /// <summary>
        /// Holds only the keys "method" and "folder". It is handed to every AppTestResult, and
        /// CreateNewStep indexes it by a root or group node's ImageKey, so any other ImageKey
        /// throws KeyNotFoundException there.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Tuple<string, int>> imageKeyAndSizeDict = new System.Collections.Generic.Dictionary<string, System.Tuple<string, int>>();
        /// <summary>
        /// Keyed by App.GlobalID, and a SortedDictionary, so enumeration follows key order. Testing
        /// two nodes with the same GlobalID appends both results to one list.
        /// </summary>
        public System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.List<AppTestResult>> TestResultDict { get; set; } = new System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.List<AppTestResult>>();
        /// <summary>
        /// Set when the task object is created, not when DoAction starts, and passed unchanged with
        /// every progress event.
        /// </summary>
        private System.DateTime _start = System.DateTime.Now;
        public TestBranchTask(ApplicationLogic.Tree.ExecutableNodeHandler nodeHandler, System.Tuple<string, int> imageKeyAndSizeTool, System.Tuple<string, int> imageKeyAndSizeRootFolder) : base(nodeHandler) {
            // On this freshly created dictionary both TryAdd calls always succeed.
            imageKeyAndSizeDict.TryAdd("method", imageKeyAndSizeTool);
            imageKeyAndSizeDict.TryAdd("folder", imageKeyAndSizeRootFolder);
        }
        public override void CancelTask() {
            NordaRa.Logging.TraceEnterMethods();
            // The token is only checked by TestBranch between nodes, so the database operation is
            // cancelled by its own call.
            CancellationTokenSource.Cancel();
            NodeHandler.Project.Database.CancelOperation();
            NordaRa.Logging.TraceLeaveMethods();
        }
        /// <summary>
        /// Failures of individual app tests are caught inside TestBranch. Only other exceptions
        /// reach this catch, which raises the failed event instead of the finished event and skips
        /// TraceLeaveMethods.
        /// </summary>
        protected override void DoAction(System.Threading.CancellationToken token) {
            try {
                NordaRa.Logging.TraceEnterMethods();
                TestBranch(NodeHandler, token);
                RaiseFinishedEvent(new TaskEventArgs.TaskFinishedEventArgs(this));
                NordaRa.Logging.TraceLeaveMethods();
            } catch (System.Exception ex) {
                RaiseFailedEvent(new TaskEventArgs.TaskFailedEventArgs(this, ex));
            }
        }
        private void TestBranch(ApplicationLogic.Tree.ExecutableNodeHandler nodeHandler, System.Threading.CancellationToken token) {
            RaiseUpdateEvent(new TaskEventArgs.TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Testing, nodeHandler.DisplayName), true));
            // Only AppNodeHandler nodes are tested. Other executable nodes just pass the walk on
            // to their children.
            ApplicationLogic.Tree.AppNodeHandler appHandler = nodeHandler as ApplicationLogic.Tree.AppNodeHandler;
            if (appHandler != null) {
                try {
                    // A test counts as passed when Test returns without throwing. Any exception
                    // makes it a failure, and the exception is kept in the result.
                    appHandler.Test(this);
                    AppTestResult passedResult = new AppTestResult(true, appHandler, imageKeyAndSizeDict, null);
                    if (!TestResultDict.ContainsKey(appHandler.App.GlobalID)) {
                        TestResultDict.Add(appHandler.App.GlobalID, new System.Collections.Generic.List<AppTestResult>());
                    }
                    TestResultDict[appHandler.App.GlobalID].Add(passedResult);
                } catch (System.Exception ex) {
                    AppTestResult failedResult = new AppTestResult(false, appHandler, imageKeyAndSizeDict, ex);
                    if (!TestResultDict.ContainsKey(appHandler.App.GlobalID)) {
                        TestResultDict.Add(appHandler.App.GlobalID, new System.Collections.Generic.List<AppTestResult>());
                    }
                    TestResultDict[appHandler.App.GlobalID].Add(failedResult);
                }
                // Progress reports the running failure count. TestCountNOK rescans all results, so
                // this cost grows with the number of nodes tested.
                int nokCount = TestCountNOK;
                RaiseProgressEvent(nokCount, nokCount, 0, _start);
                // Checking here stops the walk after this node's test and before any of its
                // children are visited.
                if (token.IsCancellationRequested) {
                    RaiseCanceledEvent(new TaskEventArgs.TaskCanceledEventArgs(this));
                    return;
                }
            }
            // This gives a pre-order walk: a node is tested before its children. A child that is
            // not an ExecutableNodeHandler is skipped together with its whole subtree.
            foreach (ApplicationLogic.Tree.BaseNodeHandler child in nodeHandler.Children) {
                if (token.IsCancellationRequested) {
                    RaiseCanceledEvent(new TaskEventArgs.TaskCanceledEventArgs(this));
                    return;
                }
                ApplicationLogic.Tree.ExecutableNodeHandler childHandler = child as ApplicationLogic.Tree.ExecutableNodeHandler;
                if (childHandler != null) {
                    // NodeHandler is reassigned before each recursion, so when the walk ends it
                    // points at the last executable node visited rather than at the branch root.
                    NodeHandler = childHandler;
                    TestBranch(childHandler, token);
                }
            }
        }
    }
    /// <summary>
    /// Copies the handler's IDs, names, version and image bytes when it is constructed. TreePath is
    /// only built for failed tests and stays null for passed ones.
    /// </summary>
    public class AppTestResult {
        public byte[] ImageRawdata { get; set; }
        public System.Exception TestException { get; set; }
        public bool TestPassed { get; set; }
        public System.Collections.Generic.List<object[]> TreePath { get; set; }
        public string AppNameGlobal { get; set; } = string.Empty;
        public string AppNameLocal { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string VersionString { get; set; } = string.Empty;
        public AppTestResult(bool passed, ApplicationLogic.Tree.AppNodeHandler appHandler, System.Collections.Generic.Dictionary<string, System.Tuple<string, int>> imageKeyAndSizeDict, System.Exception ex = null) {
            TestPassed = passed;
            AppNameGlobal = appHandler.App.GlobalID;
            AppNameLocal = appHandler.LocalID;
            DisplayName = appHandler.DisplayName;
            VersionString = appHandler.App.VersionString;
            TestException = ex;
            ImageRawdata = appHandler.DisplayImageBytes;
            if (!passed) {
                TreePath = ResolveTreePath(appHandler, imageKeyAndSizeDict);
            }
        }
        /// <summary>
        /// Slot 0 holds the trimmed display name, or "???" when the name is null or whitespace.
        /// Slot 1 holds a byte array for app nodes, a Tuple&lt;string,int&gt; from the dictionary
        /// for root and group nodes, and null for any other node type, so readers must check its
        /// type.
        /// </summary>
        private object[] CreateNewStep(ApplicationLogic.Tree.ExecutableNodeHandler thisNodeHandler, System.Collections.Generic.Dictionary<string, System.Tuple<string, int>> imageKeyAndSizeDict) {
            object[] step = new object[2];
            if (!string.IsNullOrWhiteSpace(thisNodeHandler.DisplayName)) {
                step[0] = string.Format("{0}", thisNodeHandler.DisplayName.Trim());
            } else {
                step[0] = "???";
            }
            if (thisNodeHandler is ApplicationLogic.Tree.AppNodeHandler) {
                step[1] = thisNodeHandler.DisplayImageBytes;
            } else if (thisNodeHandler is ApplicationLogic.Tree.RootNodeHandler rootHandler) {
                step[1] = imageKeyAndSizeDict[rootHandler.ImageKey];
            } else if (thisNodeHandler is ApplicationLogic.Tree.GroupNodeHandler groupHandler) {
                step[1] = imageKeyAndSizeDict[groupHandler.ImageKey];
            }
            return step;
        }
        /// <summary>
        /// Example: a tree root &gt; group &gt; app is collected upward as [app, group, root] and
        /// returned reversed as [root, group, app].
        /// </summary>
        private System.Collections.Generic.List<object[]> ResolveTreePath(ApplicationLogic.Tree.AppNodeHandler appHandler, System.Collections.Generic.Dictionary<string, System.Tuple<string, int>> imageKeyAndSizeDict) {
            System.Collections.Generic.List<object[]> path = new System.Collections.Generic.List<object[]>();
            path.Add(CreateNewStep(appHandler, imageKeyAndSizeDict));
            ApplicationLogic.Tree.ExecutableNodeHandler current = appHandler;
            // The walk ends at a node without a parent, or at the first parent that is not an
            // ExecutableNodeHandler.
            while (current.ParentHandler != null) {
                ApplicationLogic.Tree.ExecutableNodeHandler parent = current.ParentHandler as ApplicationLogic.Tree.ExecutableNodeHandler;
                if (parent == null) {
                    break;
                }
                path.Add(CreateNewStep(parent, imageKeyAndSizeDict));
                current = parent;
            }
            if (path.Count > 0) {
                // Reversing puts the path root first and the tested app last.
                path.Reverse();
            }
            return path;
        }
    }
}
namespace ApplicationLogic.Results {
    /// <summary>
    /// Name is not set by any constructor shown and stays null until assigned.
    /// </summary>
    public abstract class BaseFunctionResult {
        public ApplicationLogic.DataObjects.Results.BaseResult Result { get; set; }
        public string NodeID { get; set; }
        public string Name { get; set; }
        public BaseFunctionResult(ApplicationLogic.DataObjects.Results.BaseResult result, string nodeID) {
            Result = result;
            NodeID = nodeID;
        }
    }
    public class FilterResult : BaseFunctionResult {
        public ApplicationLogic.DataObjects.ColumnMappingDataObject Settings { get; set; }
        /// <summary>
        /// The appID argument is stored in the base NodeID property.
        /// </summary>
        public FilterResult(ApplicationLogic.DataObjects.Results.BaseResult result, string appID, ApplicationLogic.DataObjects.ColumnMappingDataObject filterSettings) : base(result, appID) {
            Settings = filterSettings;
        }
    }
    public class FunctionCallResult : BaseFunctionResult {
        public string CalledFunctionName { get; set; }
        public System.Collections.Generic.List<object> FunctionParameters { get; set; }
        public FunctionCallResult(ApplicationLogic.DataObjects.Results.BaseResult result, string nodeID, string functionName, System.Collections.Generic.List<object> parameters) : base(result, nodeID) {
            Result = result;
            CalledFunctionName = functionName;
            NodeID = nodeID;
            FunctionParameters = parameters;
        }
        /// <summary>
        /// Copies the params array into a new list; a call with no extra arguments yields an empty
        /// list. A single List&lt;object&gt; argument binds to the other constructor instead.
        /// </summary>
        public FunctionCallResult(ApplicationLogic.DataObjects.Results.BaseResult result, string nodeID, string functionName, params object[] parameters) : this(result, nodeID, functionName, System.Linq.Enumerable.ToList(parameters)) {
        }
    }
    public class SearchResult : BaseFunctionResult {
        public ApplicationLogic.DataTypes.DataObjects.FreeTextFilterSettings Settings { get; private set; }
        /// <summary>
        /// The dictionary is stored as passed in and can only be replaced inside the class.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, int[]> MatchCoords { get; private set; }
        public SearchResult(ApplicationLogic.DataObjects.Results.BaseResult result, string appID, ApplicationLogic.DataTypes.DataObjects.FreeTextFilterSettings searchSettings, System.Collections.Generic.Dictionary<int, int[]> matchCoords) : base(result, appID) {
            Settings = searchSettings;
            MatchCoords = matchCoords;
        }
    }
    public class SortResult : BaseFunctionResult {
        public ApplicationLogic.DataObjects.ColumnMappingDataObject Settings { get; set; }
        public bool Ascending { get; set; }
        public SortResult(ApplicationLogic.DataObjects.Results.BaseResult result, string nodeID, ApplicationLogic.DataObjects.ColumnMappingDataObject sortSettings, bool ascending) : base(result, nodeID) {
            Settings = sortSettings;
            Ascending = ascending;
        }
    }
}
namespace ApplicationLogic.Results.ResultRestore {
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the five listed subtypes where
    /// the declared type is this base. The parameterless constructors serve XmlSerializer, which
    /// needs them to create objects.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(TextResultRestoreInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(LayoutedResultRestoreInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(TableResultRestoreInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(ChartResultRestoreInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(ShadowTableRestoreInfo))]
    public abstract class BaseResultRestoreInfo : System.IEquatable<BaseResultRestoreInfo> {
        public string NodeID { get; set; }
        public string ResultName { get; set; }
        /// <summary>
        /// Index is not part of equality, so two infos that differ only in Index compare equal.
        /// </summary>
        public int Index { get; set; }
        public BaseResultRestoreInfo() {
        }
        public BaseResultRestoreInfo(string nodeID, string resultName) {
            NodeID = nodeID;
            ResultName = resultName;
        }
        /// <summary>
        /// Compares NodeID and ResultName ordinally; two null values count as equal.
        /// </summary>
        public virtual bool Equals(BaseResultRestoreInfo other) {
            return other != null && string.Equals(other.NodeID, NodeID) && string.Equals(other.ResultName, ResultName);
        }
    }
    /// <summary>
    /// SeriesLayoutGlobalIDs and RequiredReferences are left null by both constructors and must be
    /// assigned before use.
    /// </summary>
    [System.Serializable]
    public class ChartResultRestoreInfo : LayoutedResultRestoreInfo {
        public string BackupFile { get; set; }
        public string FunctionName { get; set; }
        public System.Collections.Generic.HashSet<System.Guid> SeriesLayoutGlobalIDs { get; set; }
        public System.Collections.Generic.HashSet<PropertyReference> RequiredReferences { get; set; }
        public ChartResultRestoreInfo() {
        }
        /// <summary>
        /// Sets BackupFile in addition to the base IDs; FunctionName and both sets stay unset.
        /// </summary>
        public ChartResultRestoreInfo(string backupFile, string nodeId, string resultName) : base(nodeId, resultName) {
            BackupFile = backupFile;
        }
    }
}
