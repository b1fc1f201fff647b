using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using NLog;
using NordaRa.Common;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// Base of every node of the project tree. The tree is saved with XmlSerializer, so every node
    /// type is listed here; Project, ParentHandler and the app register are rebuilt after loading
    /// by RebuildNodesAfterLoad.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ExecutableNodeHandler))]
    [XmlInclude(typeof(AppNodeHandler))]
    [XmlInclude(typeof(SwitchNodeHandler))]
    [XmlInclude(typeof(GroupNodeHandler))]
    [XmlInclude(typeof(RootNodeHandler))]
    [XmlInclude(typeof(ParameterNodeHandler))]
    [XmlInclude(typeof(PropertyNodeHandler))]
    [XmlInclude(typeof(ResultNodeHandler))]
    [XmlInclude(typeof(DummyNodeHandler))]
    public abstract class BaseNodeHandler : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected static readonly Logger NodeLogger = LogManager.GetLogger("OA");

        [XmlIgnore]
        public Project Project { get; set; }

        [XmlIgnore]
        public BaseNodeHandler ParentHandler { get; set; }

        public ObservableCollection<BaseNodeHandler> Children { get; set; } = new ObservableCollection<BaseNodeHandler>();

        /// <summary>
        /// Expansion state of the node in the tree view; saved with the project.
        /// </summary>
        public bool Expanded { get; set; }

        /// <summary>
        /// Optional user note; null when the node has none.
        /// </summary>
        public Note Note { get; set; }

        [XmlIgnore]
        public bool HasChildren
        {
            get { return Children != null && Children.Count > 0; }
        }

        public abstract string DisplayName { get; set; }

        [XmlIgnore]
        public abstract string DisplayValue { get; }

        [XmlIgnore]
        public abstract byte[] DisplayImageBytes { get; }

        [XmlIgnore]
        public abstract byte[] LargeDisplayImageBytes { get; }

        [XmlIgnore]
        public abstract object Item { get; }

        [XmlIgnore]
        public virtual Tuple<string, int> NoteImageKeyAndSize
        {
            get { return new Tuple<string, int>(string.Empty, 0); }
        }

        [XmlIgnore]
        public virtual string ResultTooltip
        {
            get { return null; }
        }

        #region Highlight

        /// <summary>
        /// The markings of the project (Highlight, HighlightTarget, FocusHighlight) that lie on this node.
        /// </summary>
        private IEnumerable<NodeHighlight> OwnHighlights()
        {
            return new[] { Project?.Highlight, Project?.HighlightTarget, Project?.FocusHighlight }
                .Where(h => h != null && ReferenceEquals(h.Node, this));
        }

        /// <summary>
        /// Marked by the tree view's MarkHighlight (source or target), e.g. for an approval.
        /// </summary>
        [XmlIgnore]
        public bool IsApprovalHighlighted => OwnHighlights().Any(h => h.Kind == NodeHighlightKind.Highlight);

        /// <summary>
        /// The node (or the collapsed branch it carries) is running.
        /// </summary>
        [XmlIgnore]
        public bool IsRunHighlighted => OwnHighlights().Any(h => h.Kind == NodeHighlightKind.HighlightRunning);

        [XmlIgnore]
        public bool IsFocusHighlighted => OwnHighlights().Any(h => h.Kind == NodeHighlightKind.HighlightFocus);

        /// <summary>
        /// Icon of the highlight column: running before approval before focus; none without a marking.
        /// </summary>
        [XmlIgnore]
        public Tuple<string, int> HighlightImageKeyAndSize
        {
            get
            {
                if (IsRunHighlighted) return new Tuple<string, int>("refresh", 16);
                if (IsApprovalHighlighted) return new Tuple<string, int>("info", 16);
                if (IsFocusHighlighted) return new Tuple<string, int>("field", 16);
                return new Tuple<string, int>(string.Empty, 0);
            }
        }

        /// <summary>
        /// The reasons of the node's markings, one a line; null without one.
        /// </summary>
        [XmlIgnore]
        public string HighlightTooltip
        {
            get
            {
                var reasons = OwnHighlights().Select(h => h.Reason).Where(r => !string.IsNullOrWhiteSpace(r)).Distinct().ToList();
                return reasons.Count == 0 ? null : string.Join(Environment.NewLine, reasons);
            }
        }

        #endregion

        protected BaseNodeHandler()
        {
        }

        protected BaseNodeHandler(Project project)
        {
            Project = project;
        }

        public void UpdateProperty(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the views that every displayed value of this node may have changed.
        /// </summary>
        public virtual void UpdateAll()
        {
            UpdateProperty("DisplayName");
            UpdateProperty("DisplayValue");
            UpdateProperty("DisplayImageBytes");
            UpdateProperty("LargeDisplayImageBytes");
            UpdateProperty("NoteImageKeyAndSize");
            UpdateProperty("ResultTooltip");
            UpdateProperty("HasChildren");
        }

        public void AddChild(BaseNodeHandler child)
        {
            child.ParentHandler = this;
            Children.Add(child);
            UpdateProperty("HasChildren");
        }

        public void AddChildAt(BaseNodeHandler child, int index)
        {
            child.ParentHandler = this;
            Children.Insert(Math.Max(0, Math.Min(index, Children.Count)), child);
            UpdateProperty("HasChildren");
        }

        /// <summary>
        /// Sets Project and the parent links again after loading (they are not saved) and, with
        /// registerApps, registers the app nodes in the project.
        /// </summary>
        public abstract void RebuildNodesAfterLoad(Project project, bool registerApps, bool assignNewLocalIDs = false);

        /// <summary>
        /// Deep copy through XML. The copy gets the project and parent links of a loaded tree; with
        /// replaceLocalNodeIDs its app nodes get new LocalIDs, with registerNode the app nodes below
        /// the copy are registered (an app node registers itself in its own override).
        /// </summary>
        public virtual BaseNodeHandler Clone(bool withChildren, bool replaceLocalNodeIDs, bool registerNode)
        {
            string xml = XMLFunctions.ObjectToString(this, typeof(BaseNodeHandler), Application.EXTRA_TYPES);
            BaseNodeHandler clone = XMLFunctions.StringToObject(xml, typeof(BaseNodeHandler), Application.EXTRA_TYPES) as BaseNodeHandler;

            if (!withChildren)
            {
                clone.Children.Clear();
            }

            clone.RebuildNodesAfterLoad(Project, false, replaceLocalNodeIDs);

            if (registerNode)
            {
                foreach (BaseNodeHandler child in clone.Children)
                {
                    child.RegisterSubtree();
                }
            }

            return clone;
        }

        private void RegisterSubtree()
        {
            foreach (BaseNodeHandler child in Children)
            {
                child.RegisterSubtree();
            }

            if (this is AppNodeHandler appNode)
            {
                appNode.RegisterNode();
            }
        }

        /// <summary>
        /// Removes this node with its subtree from the tree.
        /// </summary>
        public virtual void RemoveSelf()
        {
            foreach (BaseNodeHandler child in Children.ToList())
            {
                child.RemoveSelf();
            }

            if (ParentHandler != null)
            {
                ParentHandler.Children.Remove(this);
                ParentHandler.UpdateProperty("HasChildren");
            }
        }

        /// <summary>
        /// Releases what the subtree holds in the project before the node is deleted by the view.
        /// </summary>
        public virtual void CleanUp()
        {
            foreach (BaseNodeHandler child in Children.ToList())
            {
                child.CleanUp();
            }
        }

        /// <summary>
        /// Called on a pasted copy; hands on to the subtree.
        /// </summary>
        public virtual void CleanAfterCopy()
        {
            foreach (BaseNodeHandler child in Children)
            {
                child.CleanAfterCopy();
            }
        }

        /// <summary>
        /// Number of nodes of this subtree, this node included.
        /// </summary>
        public int CountNodes()
        {
            int count = 1;
            foreach (BaseNodeHandler child in Children)
            {
                count += child.CountNodes();
            }
            return count;
        }

        /// <summary>
        /// Number of ancestors of this node (0 for the root).
        /// </summary>
        public int CountParents()
        {
            int count = 0;
            BaseNodeHandler parent = ParentHandler;
            while (parent != null)
            {
                count++;
                parent = parent.ParentHandler;
            }
            return count;
        }

        /// <summary>
        /// True if node is an ancestor of this node.
        /// </summary>
        public bool IsChildOf(BaseNodeHandler node)
        {
            BaseNodeHandler parent = ParentHandler;
            while (parent != null)
            {
                if (ReferenceEquals(parent, node))
                {
                    return true;
                }
                parent = parent.ParentHandler;
            }
            return false;
        }
    }
}
