using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
#if WINDOWS
using System.Windows.Media;
#endif

namespace AccountingTree3
{
    /// <summary>
    /// Tree node of a chart of accounts; the full account number is the dotted chain of
    /// NamespacePart values from the root down, each segment prefixed with a dot.
    /// </summary>
    [Serializable]
    public class Node
    {
        public Node Parent = null;

        private string _NamespacePart;
        private string _Name;
        private string _Description;
        private string _CalculationFormat;
        private string _NodeTextStyle;
        private int _NodeTextSize;
#if WINDOWS
        public Color NodeForeColor;
        public Color NodeBackColor;
#endif
        private string _NodeMouseHoverText;

        private object _Tag;
        private bool _CreatedOnImport;
        private bool _Expanded;
        private ObservableCollection<Node> _Nodes;
        private Dictionary<string, Aggregation> _Aggregations;
        private List<object> _ReferenceObjects;

        /// <summary>
        /// Shared marker object used as Tag on the ten digit children that createFittingChild
        /// generates; checkNamespaceAllowsImport compares against this exact instance.
        /// </summary>
        private static NewNodeMarker moNewNodeMarker = new NewNodeMarker();

        private class NewNodeMarker{}

        #region Public properties

        public string NamespacePart
        {
            get
            {
                return _NamespacePart;
            }
            set
            {
                _NamespacePart = value;
            }
        }
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }
        public string CalculationFormat
        {
            get
            {
                return _CalculationFormat;
            }
            set
            {
                _CalculationFormat = value;
            }
        }
        public string NodeTextStyle
        {
            get
            {
                return _NodeTextStyle;
            }
            set
            {
                _NodeTextStyle = value;
            }
        }
        public int NodeTextSize
        {
            get
            {
                return _NodeTextSize;
            }
            set
            {
                _NodeTextSize = value;
            }
        }
#if WINDOWS
        public SolidColorBrush NodeForeground
        {
            get
            {
                return new SolidColorBrush(NodeForeColor);
            }
        }
        public SolidColorBrush NodeBackground
        {
            get
            {
                return new SolidColorBrush(NodeBackColor);
            }
        }
#endif
        public string NodeMouseHoverText
        {
            get
            {
                return _NodeMouseHoverText;
            }
            set
            {
                _NodeMouseHoverText = value;
            }
        }
        public object Tag
        {
            get
            {
                return _Tag;
            }
            set
            {
                _Tag = value;
            }
        }
        public bool CreatedOnImport
        {
            get
            {
                return _CreatedOnImport;
            }
            set
            {
                _CreatedOnImport = value;
            }
        }
        public bool Expanded
        {
            get
            {
                return _Expanded;
            }
            set
            {
                _Expanded = value;
            }
        }
        public ObservableCollection<Node> Nodes
        {
            get
            {
                return _Nodes;
            }
            set
            {
                _Nodes = value;
            }
        }
        public Dictionary<string, Aggregation> Aggregations
        {
            get
            {
                return _Aggregations;
            }
            set
            {
                _Aggregations = value;
            }
        }
        public List<object> ReferenceObjects
        {
            get
            {
                return _ReferenceObjects;
            }
            set
            {
                _ReferenceObjects = value;
            }
        }
        public string NamespaceDisplay
        {
            get
            {
                // Dots are removed and leading asterisks trimmed, so ".*.4.7.1" displays as "471".
                return GetNamespace().Replace(".", "").TrimStart('*');
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Collects aggregation names over the whole subtree without duplicates, in first-seen
        /// order, parents before children.
        /// </summary>
        private void recFillAggregationNames(List<string> poList)
        {
            foreach (string ksAggregation in Aggregations.Keys)
            {
                if (!poList.Contains(ksAggregation))
                {
                    poList.Add(ksAggregation);
                }
            }
            foreach (Node moSubNode in Nodes)
            {
                moSubNode.recFillAggregationNames(poList);
            }
        }

        public List<string> GetAggrgationNames()
        {
            var loResult = new List<string>();
            recFillAggregationNames(loResult);
            return loResult;
        }
        public Aggregation GetAggregation(string psName)
        {
            if (Aggregations.ContainsKey(psName))
            {
                return Aggregations[psName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// finds the namespace in the tree
        /// </summary>
        /// <param name="psNamespace">the namespace to find</param>
        /// <returns>the found node; otherwise, nothing</returns>
        private Node FindNode(string psNamespace)
        {
            // Searches depth-first and descends only into subtrees whose namespace is a prefix of
            // the target, so a miss costs one path rather than the whole tree.
            Node foFoundNode = null;
            string lsOwnNamespace = GetNamespace();

            // Namespaces compare with a leading dot, for example ".*.4.7"; a caller must pass the
            // same form.
            if (lsOwnNamespace.Equals(psNamespace))
            {
                foFoundNode = this;
            }
            // hier darf auch nur gesucht werden wenn der gesamte Namespace gefunden wurde
            else if (psNamespace.StartsWith(lsOwnNamespace))
            {
                foreach (Node moNode in Nodes)
                {
                    foFoundNode = moNode.FindNode(psNamespace);
                    if (foFoundNode != null)
                    {
                        break;
                    }
                }
            }

            return foFoundNode;
        }

        // Funktion zum Vergleichen zweier Zeichenketten mit Wildcards
        // Unterstützte Zeichen: "?", "#", "*"
        private bool WEquals(string psKonto, string psPattern)
        {
            // The length check makes every wildcard stand for exactly one character, so "*"
            // matches one character here instead of any run.
            if (psKonto.Length != psPattern.Length)
            {
                return false;
            }
            else
            {
                // Binary comparison makes the match case-sensitive; "?" matches any character and
                // "#" a digit.
                return LikeOperator.LikeString(psKonto, psPattern, CompareMethod.Binary);
            }
        }

        /// <summary>
        /// Returns every node in this subtree whose full namespace matches the pattern, in
        /// pre-order.
        /// </summary>
        public List<Node> FindNodes(string psNamespacePattern)
        {
            List<Node> folResult = new List<Node>();
            if (WEquals(GetNamespace(), psNamespacePattern))
            {
                folResult.Add(this);
            }
            foreach (Node moNode in Nodes)
            {
                folResult.AddRange(moNode.FindNodes(psNamespacePattern));
            }

            return folResult;
        }

        public double SumRegExRec(Node poCurrentNode, string psPattern, string psFlag, string psAggregation)
        {
            double lfResult = 0;

            // The pattern is unanchored, so it matches anywhere in the account number unless it
            // carries ^ or $.
            Regex loRegEx = new Regex(psPattern);

            // Strips the ".*" root segment and all dots, so ".*.4.7.1" is tested as "471".
            string lsKontenklasse = poCurrentNode.GetNamespace().Replace(".*", "").Replace(".", "");

            // Each matching node adds its own totals and the recursion still visits the children,
            // so a pattern that hits both a parent and its child counts the same booking twice,
            // since ImportValue books on every level.
            if (loRegEx.Match(lsKontenklasse).Success)
            {
                // An empty or blank aggregation name sums across all aggregations of the node.
                if (psAggregation.Trim() == "")
                {
                    // Sum between the balance dates
                    foreach (Aggregation moAggregation in poCurrentNode.Aggregations.Values)
                    {
                        if (psFlag.Trim() == "")
                        {
                            lfResult += moAggregation.Sum;
                        }
                        else
                        {
                            // A missing flag adds nothing instead of throwing.
                            if (moAggregation.FlagValues.ContainsKey(psFlag))
                            {
                                lfResult += moAggregation.FlagValues[psFlag].getSaldo(AccountValues.TYPES.TOTAL);
                            }
                        }
                    }

                }
                else
                {
                    // get the sum of the specified aggregation only
                    Aggregation oAggregation = poCurrentNode.GetAggregation(psAggregation);
                    if (oAggregation != null)
                    {
                        if (psFlag.Trim() == "")
                        {
                            lfResult += oAggregation.Sum;
                        }
                        else
                        {
                            if (oAggregation.FlagValues.ContainsKey(psFlag))
                            {
                                lfResult += oAggregation.FlagValues[psFlag].getSaldo(AccountValues.TYPES.TOTAL);
                            }
                        }
                    }
                }
            }
            // Children are always visited, whether or not this node matched.
            foreach (Node moNode in poCurrentNode.Nodes)
            {
                lfResult += SumRegExRec(moNode, psPattern, psFlag, psAggregation);
            }

            return lfResult;
        }

        /// <summary>
        /// Books the value on this node and on every node down the path to psNamespace, so each
        /// level holds the running total of its subtree.
        /// </summary>
        public void ImportValue(string psNamespace, string psAggregationName, decimal pdValue, string[] psFlags, object poRefObject)
        {
            string namespaceOwn = this.GetNamespace();

            Aggregation oAggregation = this.GetAggregation(psAggregationName);
            if (oAggregation == null)
            {
                oAggregation = new Aggregation(psAggregationName);
                this.Aggregations.Add(psAggregationName, oAggregation);
            }
            // Booking happens before the namespace check, so the value reaches the target and all
            // of its ancestors.
            oAggregation.AddValue(pdValue, psFlags);

            if (namespaceOwn.Equals(psNamespace))
            {
                // Only the target node stores the reference object; ancestors get the amount
                // alone.
                if (poRefObject != null)
                {
                    ReferenceObjects.Add(poRefObject);
                }
            }
            else
            {
                // Prefix test on whole dotted segments, so ".*.1" does not match ".*.12"; the
                // first such child in list order wins.
                Node oNode = getFittingChild(psNamespace);
                if (oNode == null)
                {
                    // no fitting chield node found -> create it
                    string[] psNamespaceParts = psNamespace.Split(".");
                    // The index equals the depth of this node plus one, so this picks the target's
                    // segment one level below this node; psNamespace must start with this node's
                    // namespace and include the leading empty segment.
                    string[] peNamespaceParts = namespaceOwn.Split(".");
                    // Generated branches get "?" as name and description so they stand out from
                    // the defined chart.
                    oNode = new Node(psNamespaceParts[peNamespaceParts.Length], "?", "?", null);
                    oNode.CreatedOnImport = true;
                    this.AddNode(oNode);
                }
                oNode.ImportValue(psNamespace, psAggregationName, pdValue, psFlags, poRefObject);
            }
        }

        /// <summary>
        /// True once the path reaches a generated digit child or a leaf; a leaf gets the ten digit
        /// children added as a side effect.
        /// </summary>
        public bool checkNamespaceAllowsImport(string psNamespace)
        {
            if (this.Tag != null && this.Tag.Equals(moNewNodeMarker))
            {
                return true;
            }
            else
            {
                if (createFittingChild(psNamespace))
                {
                    return true;
                }
                else
                {
                    Node poNode = getFittingChild(psNamespace);
                    if (poNode == null)
                    {
                        return false;
                    }
                    else
                    {
                        return poNode.checkNamespaceAllowsImport(psNamespace);
                    }
                }
            }
        }
        private Node getFittingChild(string psNamespace)
        {
            foreach (Node node in this.Nodes)
            {
                if (psNamespace.Equals(node.GetNamespace()) || psNamespace.StartsWith(node.GetNamespace() + "."))
                {
                    return node;
                }
            }
            return null;
        }
        private bool createFittingChild(string psNamespace)
        {
            // A leaf is given children "0" to "9" tagged with the marker, so any next digit of an
            // account number finds a branch.
            if(this.Nodes == null || this.Nodes.Count == 0)
            {
                var k = new int[]{ 0,1,2,3,4,5,6,7,8,9};
                for (int i = 0; i < k.Length; i++)
                {
                    int j = k[i];
                    this.AddNode(new Node("" + j, "", "", moNewNodeMarker));
                }
                return true;
            }
            
            foreach (Node node in this.Nodes)
            {
                if (psNamespace.StartsWith(node.GetNamespace()))
                {

                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the whole subtree; the built indent and aggregation text are not output by the
        /// shown code.
        /// </summary>
        public void DumpTree(long plLevel)
        {
            string spaces = "";
            for (long l = plLevel; l >= 0; l += -1)
            {
                spaces += " ";
            }
            string p = "";
            foreach (Aggregation moAggregation in this.Aggregations.Values)
            {
                p = p + "(" + moAggregation.Name + "=" + moAggregation.Sum + ")";
            }
            foreach (Node node in this.Nodes)
            {
                node.DumpTree(plLevel + 1);
            }
        }

        public Node AddNodeFN(string psFullNamespace, string psName, string psDescription, object poTag)
        {
            return this.AddNodeFN(psFullNamespace, psName, psDescription, poTag, null);
        }
        public Node AddNodeFN(string psFullNamespace, string psName, string psDescription, object poTag, string poNodeMouseOverText)
        {
            Node returnVal = null;
            // Outer dots are trimmed, then the parent path is rebuilt with a leading dot, so
            // ".*.4.7.1" looks for parent ".*.4.7".
            string[] namespaceParts = psFullNamespace.Trim('.').Split(".");
            string namespaceForFind = "";
            for (int i = 0; i <= namespaceParts.Length - 2; i++)
            {
                namespaceForFind = namespaceForFind + "." + namespaceParts[i];
            }
            var parentNode = this.FindNode(namespaceForFind);
            if (parentNode != null)
            {
                returnVal = parentNode.AddNode(new Node(namespaceParts[namespaceParts.Length - 1], psName, psDescription, poTag, poNodeMouseOverText));
            }
            else
            {
                // Builds the missing ancestors before adding the node, then searches again;
                // FindNode must find them afterwards.
                this.CreateMissingPath(namespaceForFind);
                parentNode = this.FindNode(namespaceForFind);
                returnVal = parentNode.AddNode(new Node(namespaceParts[namespaceParts.Length - 1], psName, psDescription, poTag, poNodeMouseOverText));
            }
            return returnVal;
        }

        public Node AddNode(Node poNode)
        {
            // Parent is set before the duplicate check because GetNamespace depends on it; when
            // the check throws, the node keeps Parent set but stays out of Nodes.
            poNode.Parent = this;
            var lsNamespace = poNode.GetNamespace();
            foreach (Node node in Nodes)
            {
                if (node.GetNamespace().Equals(lsNamespace))
                {
                    throw new Exception("Node '" + lsNamespace + "' already exists");
                }
            }
            this.Nodes.Add(poNode);
            return poNode;
        }

        /// <summary>
        /// gives the namespace of the current node
        /// </summary>
        /// <returns>The namespace of the current node</returns>
        public string GetNamespace()
        {
            // Built on every call by walking to the root, so the cost grows with depth.
            string lsResult = "." + this.NamespacePart;
            if (Parent != null)
            {
                lsResult = Parent.GetNamespace() + lsResult;
            }
            return lsResult;
        }

        public void CreateMissingPath(string psFullNamespace)
        {
            string[] amoNamespaceParts = psFullNamespace.Trim('.').Split(".");
            string lsNamespaceForFind = "";
            for (int i = 0; i <= amoNamespaceParts.Length - 2; i++)
            {
                lsNamespaceForFind = lsNamespaceForFind + "." + amoNamespaceParts[i];
            }
            Node moParentNode = this.FindNode(lsNamespaceForFind);
            // Recurses upward until an ancestor exists; this stops only when some prefix is found,
            // normally this node's own namespace.
            while (moParentNode == null)
            {
                CreateMissingPath(lsNamespaceForFind);
                moParentNode = FindNode(lsNamespaceForFind);
            }
            // Adds the last segment with empty name and description and no tag.
            moParentNode.AddNodeFN(psFullNamespace, "", "", null);
        }

        /// <summary>
        /// Checks if the namespace is one of the Bilanzkonten
        /// </summary>
        /// <param name="psNamespace">the namespace to check</param>
        /// <param name="psBilanzkten">the Bilanzkonten to check against</param>
        /// <returns>true if the namespace is a Bilanzkonto; otherwise, false</returns>
        public bool isBilanzkonto(string psNamespace, string[] psBilanzkten)
        {
            bool oRetVal = false;
            foreach (string lsBilanzkonto in psBilanzkten)
            {
                // Each character of an entry becomes a dotted segment under the ".*" root, so "08"
                // becomes ".*.0.8"; this is a literal prefix test, not a regex.
                string lsPattern = ".*";
                foreach (char cBilanzkonto in lsBilanzkonto)
                {
                    lsPattern = lsPattern + "." + cBilanzkonto.ToString();
                }
                // A match does not end the loop; every entry is still checked, with the same
                // result.
                if (psNamespace.StartsWith(lsPattern))
                {
                    oRetVal = true;
                }
            }
            return oRetVal;
        }

        #endregion //Public functions

        #region Constructors

        protected Node()
        {

            this.NamespacePart = "";
            this.Name = "";
            this.Description = "";
            // Default display format for amounts, with dot grouping and comma decimals.
            this.CalculationFormat = "#.##0,00";
            this.NodeTextStyle = "";
            this.NodeTextSize = 9;
#if WINDOWS
            this.NodeForeColor = Colors.Black;
            this.NodeBackColor = Colors.Transparent;
#endif
            this.NodeMouseHoverText = "";
            this.Tag = null;
            this.CreatedOnImport = false;
            this.Expanded = false;
            this.Nodes = new ObservableCollection<Node>();
            this.Aggregations = new Dictionary<string, Aggregation>();
            this.ReferenceObjects = new List<Object>();
        }

        public Node(string psNamespacePart, string psName, string psDescription, object poTag) : this(psNamespacePart, psName, psDescription, poTag, null)
        {
        }
        public Node(string psNamespacePart, string psName, string psDescription, object poTag, string poNodeMouseOverText)
        {

            this.NamespacePart = "";
            this.Name = "";
            this.Description = "";
            this.CalculationFormat = "#.##0,00";
            this.NodeTextStyle = "";
            this.NodeTextSize = 9;
#if WINDOWS
            this.NodeForeColor = Colors.Black;
            this.NodeBackColor = Colors.Transparent;
#endif
            this.NodeMouseHoverText = "";
            this.Tag = null;
            this.CreatedOnImport = false;
            this.Expanded = false;
            this.Nodes = new ObservableCollection<Node>();
            this.Aggregations = new Dictionary<string, Aggregation>();
            this.ReferenceObjects = new List<Object>();

            // A dot would break the path, since the namespace is split and joined on dots.
            if (psNamespacePart.Contains("."))
            {
                throw new Exception("Character '.' is the namespace delimiter and is not allowed in a part of a namespace.");
            }
            this.NamespacePart = psNamespacePart;
            this.Name = psName;
            this.Description = psDescription;
            this.Tag = poTag;
            this.NodeMouseHoverText = poNodeMouseOverText;
        }

        #endregion //Constructors

    }
}
