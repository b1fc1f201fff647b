/*
 * Abstract base for tree nodes that can be run, searched and tested, and that report their size
 * and runtime. It builds branch-level tasks rooted at the node and picks the note icon. It also
 * walks Children recursively to count progress steps and sum runtime. Subclasses supply the file
 * size, their own execute task and execution, and the clearing of results and properties. Only
 * children that are themselves ExecutableNodeHandler take part in these walks, so other node kinds
 * in Children are skipped.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using NordaRa.Common;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read the three listed subclasses wherever this base
    /// type is declared.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AppNodeHandler))]
    [XmlInclude(typeof(RootNodeHandler))]
    [XmlInclude(typeof(GroupNodeHandler))]
    public abstract class ExecutableNodeHandler : BaseNodeHandler
    {
        public abstract string SizeOnHardDrive { get; }
        public abstract string Runtime { get; }
        public int SelectedResultIndex { get; set; }

        /// <summary>
        /// This is a run-time flag only, and XmlIgnore keeps it out of saved XML.
        /// </summary>
        [XmlIgnore]
        public bool FreshExecute { get; set; }

        /// <summary>
        /// Height of the node-result column within the grid view.
        /// </summary>
        public virtual int ImageHeightWidth => 16;

        /// <summary>
        /// Height of the node's main image.
        /// </summary>
        public virtual int LargeImageHeightWidth => 32;

        #region reference badges
        /// <summary>
        /// Gets the ReferenceBadges queued for this node.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ReferenceBadgeData> ReferenceBadgeList { get; } = new ObservableCollection<ReferenceBadgeData>();
        #endregion references badges

        protected ExecutableNodeHandler() : base() { }

        protected ExecutableNodeHandler(Project project)
            : base(project)
        {
        }

        /// <summary>
        /// The expanded path (as the scripts get it) of the node's file parameter, which the tree shows when it
        /// marks the node as running; null for nodes without one.
        /// </summary>
        [XmlIgnore]
        public virtual string ExpParameterPath { get { return null; } }

        public virtual bool IsReleaseCandidateDisplay { get { return false; } }
        public virtual bool IsReleaseCandidate { get { return false; } }
        public virtual bool IsTemplateNewer { get { return false; } }
        public virtual string NumData { get { return string.Empty; } }
        public virtual Tuple<string, int> StatusImageKeyAndSize { get { return new Tuple<string, int>(string.Empty, 0); } }

        public virtual Tuple<string, int> LayoutIndicatorKeyAndSize { get { return new Tuple<string, int>(string.Empty, 0); } }

        /// <summary>
        /// Provides the image key and images size of the note within the tree-view 'Note' column, which always must
        /// be implemented for nodes supporting the attachment of notes.
        /// </summary>
        public override Tuple<string, int> NoteImageKeyAndSize
        {
            get
            {
                // Without a note the column gets an empty key and size 0, and Info shares the
                // plain key with every category other than Warning.
                if (Note != null)
                {
                    switch (Note.Category)
                    {
                        case NoteCategory.Info:
                            return new Tuple<string, int>("note_text", 16);
                        case NoteCategory.Warning:
                            return new Tuple<string, int>("note_text-warning", 16);
                        default:
                            return new Tuple<string, int>("note_text", 16);
                    }
                }
                else return new Tuple<string, int>("", 0);
            }
        }

        public ExecuteBranchTask GetBranchExecuteTask() =>
            new ExecuteBranchTask(this);

        /// <summary>
        /// Picks one of three task shapes. A plain text pattern is passed on with the case flag
        /// handed to the task. A regex pattern becomes a culture-invariant Regex that gets
        /// IgnoreCase only when isCaseSensitive is false. An invalid regex pattern makes the Regex
        /// constructor throw ArgumentException here, before any task exists.
        /// </summary>
        public SearchBranchTask GetBranchSearchTask(string pattern, bool isRegex, bool isCaseSensitive)
        {
            SearchBranchTask searchBranchTask = null;

            if (isRegex == false)
            {
                searchBranchTask = new SearchBranchTask(this,
                    imageKeyAndSizeTool: new Tuple<string, int>("method", 16),
                    imageKeyAndSizeRootFolder: new Tuple<string, int>("folder", 16),
                    pattern: pattern,
                    applyCaseSensitivity: isCaseSensitive
                );
            }
            else
            {
                searchBranchTask = (isCaseSensitive) ?
                new SearchBranchTask(this,
                    imageKeyAndSizeTool: new Tuple<string, int>("method", 16),
                    imageKeyAndSizeRootFolder: new Tuple<string, int>("folder", 16),
                    regex: new Regex(pattern, RegexOptions.CultureInvariant)
                ) :
                new SearchBranchTask(this,
                    imageKeyAndSizeTool: new Tuple<string, int>("method", 16),
                    imageKeyAndSizeRootFolder: new Tuple<string, int>("folder", 16),
                    regex: new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
                );
            }

            return searchBranchTask;
        }

        public TestBranchTask GetBranchTestTask() =>
            new TestBranchTask(this,
                imageKeyAndSizeTool: new Tuple<string, int>("method", 16),
                imageKeyAndSizeRootFolder: new Tuple<string, int>("folder", 16)
            );

        /// <summary>
        /// Besides the base notifications, it announces the two aggregated values so bound views
        /// read them again.
        /// </summary>
        public override void UpdateAll()
        {
            base.UpdateAll();
            UpdateProperty("SizeOnHardDrive");
            UpdateProperty("Runtime");
        }

        /// <summary>
        /// Counts one step for this node plus the steps of every executable descendant. For
        /// example, a node with two executable children, one of which has a single executable
        /// child, counts 1 + 1 + (1 + 1) = 4.
        /// </summary>
        public virtual int CountProgressSteps()
        {
            int num = 1;
            foreach (var node in Children)
            {
                var execNode = node as ExecutableNodeHandler;
                if (execNode != null)
                    num += execNode.CountProgressSteps();
            }

            return num;
        }

        /// <summary>
        /// Formats the summed runtime with the pattern ##0.00 through the shared duration helper.
        /// </summary>
        protected string GetTotalRuntime() =>
            StringFunctions.DurationNotation(CalcTotalRuntime(), "##0.00");


        /// <summary>
        /// Only AppNodeHandler nodes add their own App.Runtime. A group contributes nothing itself
        /// and just sums its executable children recursively, so a group holding apps of 1.5 and
        /// 2.0 returns 3.5.
        /// </summary>
        protected double CalcTotalRuntime()
        {
            var totalRuntime = 0.0;
            var appNode = this as AppNodeHandler;
            if (appNode != null)
                totalRuntime += appNode.App.Runtime;

            foreach (var node in Children)
            {
                var execNode = node as ExecutableNodeHandler;
                if (execNode != null)
                    totalRuntime += execNode.CalcTotalRuntime();
            }

            return totalRuntime;
        }

        protected string GetTotalFileSize() =>
            StringFunctions.FileSizeNotation(CalcTotalFileSize());

        /// <summary>
        /// Subclasses compute the byte total that GetTotalFileSize formats.
        /// </summary>
        internal abstract long CalcTotalFileSize();
        public abstract ExecuteAppTask GetExecuteTask();
        internal abstract void Execute(ExecuteAppTask task);
        public abstract void ClearResults();
        public abstract void ClearProperties();
    }
}
