using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
#if WINDOWS
using System.Windows.Media;
#endif
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace AccountingTree3
{
    [Serializable()]
    public class Item
    {
        // Interne Variablen und Eigenschaften

        private Item _Parent;
		public Item Parent
		{
			get { return _Parent; }
			set { _Parent = value; }
		}
        
        private string _NamespacePart;
        public string NamespacePart
        {
            get { return _NamespacePart; }
            set { _NamespacePart = value; }
        }

        private string _Name;        
		public string Name 
		{
			get { return _Name; }
			set { _Name = value; }
		}

        private string _Description;
		public string Description
		{
			get { return _Description; }
			set { _Description = value; }
		}

        private string _LongDescription;
        public string LongDescription
        {
            get { return _LongDescription; }
            set { _LongDescription = value; }
        }

        private object _Tag;
		public object Tag
		{
			get { return _Tag; }
			set { _Tag = RuntimeHelpers.GetObjectValue(value); }
		}

        private string _NodeTextStyle;
        public string NodeTextStyle
        {
            get { return _NodeTextStyle; }
            set { _NodeTextStyle = value; }
        }

        private int _NodeTextSize;
        public int NodeTextSize
        {
            get { return _NodeTextSize; }
            set { _NodeTextSize = value; }
        }

        private Dictionary<string, ComplexExpressionEvaluator> loComplexExpressionEvaluator;
        
#if WINDOWS
        public Color NodeForeColor;
        public Color NodeBackColor;
        public Color NodeSelectedForeColor;
        public SolidColorBrush NodeForeground
        {
            get { return new SolidColorBrush(NodeForeColor); }
        }
        public SolidColorBrush NodeBackground
        {
            get { return new SolidColorBrush(NodeBackColor); }
        }
        public SolidColorBrush NodeSelectedForeground
        {
            get { return new SolidColorBrush(NodeSelectedForeColor); }
        }
#endif

        public string NamespaceDisplay
        {
            // The displayed namespace has leading '.' and '*' characters removed.
            get { return GetNamespace().TrimStart(new char[] { '.', '*' }); }
        }
        private bool _Expanded;
        public bool Expanded
        {
            get { return _Expanded; }
            set { _Expanded = value; }
        }

        private string _Expression;
        public string Expression
        {
            get { return _Expression; }
            set { _Expression = value; }
        }

        private List<Node> _CalculatedNodes;
        public List<Node> CalculatedNodes
        {
            get { return _CalculatedNodes; }
            set { _CalculatedNodes = value; }
        }
        
        private Dictionary<string, Calculation> _Calculations;
        public Dictionary<string, Calculation> Calculations
        {
            get { return _Calculations; }
            set { _Calculations = value; }
        }

        private List<string> _VBExpressions;
        public List<string> VBExpressions
        {
            get { return _VBExpressions; }
            set { _VBExpressions = value; }
        }

        private List<Item> _Items;
        public List<Item> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }

        private bool _CreatedOnImport;
        public bool CreatedOnImport
        {
            get { return _CreatedOnImport; }
            set { _CreatedOnImport = value; }
        }

#region Constructors
        protected Item()
        {
            NamespacePart = "";
            Name = "";
            Description = "";
            LongDescription = "";
            Tag = null;
            NodeTextStyle = "";
            NodeTextSize = 9;
            loComplexExpressionEvaluator = new Dictionary<string, ComplexExpressionEvaluator>();
#if WINDOWS
            NodeForeColor = Colors.Black;
            NodeBackColor = Colors.Transparent;
            NodeSelectedForeColor = Colors.White;
#endif
            Expanded = false;
            Expression = "";
            CalculatedNodes = new List<Node>();
            Calculations = new Dictionary<string, Calculation>();
            VBExpressions = new List<string>();
            Items = new List<Item>();
            CreatedOnImport = false;
        }

        public Item(string psNamespacePart, string psName, string psDescription, string psExpression, object poTag)
            : this(psNamespacePart, psName, psDescription, psExpression, RuntimeHelpers.GetObjectValue(poTag), null)
        {
        }
        public Item(string psNamespacePart, string psName, string psDescription, string psExpression, object poTag, string poLongDescription)
            : this()
        {
            // Parts must not contain '.', because GetNamespace joins parts with it and lookups
            // split on it.
            if (psNamespacePart.Contains(".")) { throw new Exception("Character '.' is the namespace delimiter and is not allowed in a part of a namespace."); }

            // Create Item
            NamespacePart = psNamespacePart;
            Name = psName;
            Description = psDescription;
            LongDescription = poLongDescription;
            Expression = psExpression;
            Tag =RuntimeHelpers.GetObjectValue(poTag);
        }

        public void SetCalculationFormat(string format)
        {
            foreach (var calc in Calculations.Values)
            {
                calc.CalculationFormat = format;
            }
        }

#endregion

#region Functions

        /// <summary>
        /// Collects distinct calculation identifiers from this item and all descendants, in
        /// depth-first order.
        /// </summary>
        private void recFillCalculationsnNames(List<string> poList)
        {
            foreach (var calculation in Calculations.Values)
            {
                if (!poList.Contains(calculation.Identifier))
                {
                    poList.Add(calculation.Identifier);
                }
            }
            foreach (var item in Items)
            {
                item.recFillCalculationsnNames(poList);
            }
        }
        public List<string> GetCalculationNames()
        {
            List<string> loList = new List<string>();
            recFillCalculationsnNames(loList);
            return loList;
        }

        public void FindNodeItems(string psItemNamespace, List<Item> roMappings)
        {
            //Conditionally add this item (if it maps to a node)
            bool lbMapped = false;
            // Records this item when any of its calculated nodes has exactly the given namespace,
            // then continues into all children.
            foreach (Node node in this.CalculatedNodes)
            {
                if (node.GetNamespace().Equals(psItemNamespace))
                {
                    lbMapped = true;
                    break;
                }
            }
            if (lbMapped)
            {
                roMappings.Add(this);
            }
            foreach (Item item in this.Items)
            {
                item.FindNodeItems(psItemNamespace,roMappings);
            }
        }

        public Item FindItem(string psNamespace)
        {
            Item item = null;
            string item_namespace = this.GetNamespace();
            
            // Matching uses full namespaces, and the descent only follows items whose namespace is
            // a string prefix of the searched one; the first match in child order is returned,
            // null when none.
            if (item_namespace.Equals(psNamespace))
            {
                item = this;
            }
            else if (psNamespace.StartsWith(item_namespace))
            {
                foreach (Item subitem in this.Items)
                {
                    item = subitem.FindItem(psNamespace);
                    if (item != null)
                    {
                        break;
                    }
                }            
            }

            return item;
        }
        
        public Item AddItemFN(string psFullNamespace, string psName, string psDescription, string psExpression, object poTag)
        {
            return AddItemFN(psFullNamespace, psName, psDescription, psExpression, RuntimeHelpers.GetObjectValue(poTag), null);
        }
        public Item AddItemFN(string psFullNamespace, string psName, string psDescription, string psExpression, object poTag, string poLongdescription)
        {
            Item item = null;
            // Leading and trailing dots are ignored. All parts but the last form the parent
            // namespace, e.g. ".A.B.C" looks up ".A.B" and adds part "C". A parent that is not
            // found throws.
            string[] ns_parts = psFullNamespace.Trim(new char[] { '.' }).Split(".");
            string parent_ns = "";
            for (int i = 0; i <= (ns_parts.Length - 2); i++)
            {
                parent_ns = (parent_ns + ".") + ns_parts[i];
            }
            Item parent = this.FindItem(parent_ns);
            if (parent != null)
            {
                item = parent.AddItem(new Item(ns_parts[ns_parts.Length - 1], psName, psDescription, psExpression, RuntimeHelpers.GetObjectValue(poTag), poLongdescription));
            }
            else
            {
                throw new Exception("Item '" + parent_ns + "' nicht gefunden!");
            }
            return item;
        }

        /// <summary>
        /// The padding is built but not used.
        /// </summary>
        public void DumpTree(long plLevel)
        {
            String padding = "";
            for (long i = 0L; i <= plLevel; i = i + 1)
            {
                padding = padding + " ";
            }
            foreach (Item subitem in this.Items)
            {
                subitem.DumpTree(checked(plLevel + 1L));
            }
        }

        /// <summary>
        /// The parent is set before the duplicate check because the child's full namespace depends
        /// on it; when the check throws, the child's Parent already points here.
        /// </summary>
        public Item AddItem(Item poItem)
        {
            poItem.Parent = this;
            string full_child_ns = poItem.GetNamespace();
            foreach (Item item in this.Items)
            {
                if (item.GetNamespace().Equals(full_child_ns))
                {
                    throw new Exception("Item '" + full_child_ns + "' already exists");
                }
            }
            this.Items.Add(poItem);
            return poItem;
        }

        /// <summary>
        /// The namespace is built by walking up to the root, e.g. root "GuV" with child "Umsatz"
        /// gives ".GuV.Umsatz".
        /// </summary>
        public string GetNamespace()
        {
			string ns_str = "." + NamespacePart;
			if (Parent != null)
			{
				ns_str = Parent.GetNamespace() + ns_str;
			}
			return ns_str;
        }
        public Calculation GetCalculation(string psIdentifier)
        {
            Calculation calc;
            if (Calculations.ContainsKey(psIdentifier))
            {
                calc = Calculations[psIdentifier];
            }
            else
            {
                calc = null; 
            }
            return calc;
        }
        public void AddCalculation(Item poRootItem,Item poRootSourceItem, Node poAggregationPlanRootNode, String[] psBilanzkten,BilanzSumMode poBilanzMode = BilanzSumMode.VortragUndAbschluss)
        { 
            if (Expression.Trim() != "")
            {
                // Extract individual item expressions
                MatchCollection lo_KontoMatches = new Regex(@"\[[0-9a-zA-Z._&#%$\+\- \?\!]+\]").Matches(Expression);
                MatchCollection lo_PositionMatches = new Regex(@"\{[0-9a-zA-Z._&#%$ ]+\}").Matches(Expression);

                // Get all nodes and all calculations from the source which fit to the epxression (refer to positions in other trees)
                foreach (Match lo_KontoMatch in lo_KontoMatches)
                {
                    KontoExpressionParser lo_FullKonto = new KontoExpressionParser(this, lo_KontoMatch.Value,poAggregationPlanRootNode.NamespacePart);
                    List<Node> lo_FoundNodes = poAggregationPlanRootNode.FindNodes(lo_FullKonto.FullNamespace);
                    if (lo_FoundNodes.Count > 0)
                    {
                        this.CalculatedNodes.AddRange(lo_FoundNodes);

                        // For each found node that has calculations create the same calculations for this item
                        foreach (Node node in lo_FoundNodes)
                        {
                            foreach (string lsIdentifier in node.Aggregations.Keys)
                            {
                                Calculation lo_Calculation = GetCalculation(lsIdentifier);
                                if (lo_Calculation == null)
                                {
                                    lo_Calculation = new Calculation(lsIdentifier, "");
                                    this.Calculations.Add(lsIdentifier, lo_Calculation);
                                }
                            }
                        }
                    }
                    else if (!lo_FullKonto.IgnoreMissingAccount)
                    {
                        throw new Exception("Konto '" + lo_KontoMatch.Value + "' bei Position '" + this.Name + "' konnte nicht gefunden werden.");
                    }
                }
                foreach (Match lo_PositionMatch in lo_PositionMatches) 
                {
                    PositionExpressionParser lo_FullPosition = new PositionExpressionParser(this, lo_PositionMatch.Value,poRootItem.NamespacePart);
                   
                    // Search the source root first then search the other trees
                    Item lo_SourceItem = poRootItem.FindItem(lo_FullPosition.FullNamespace);
                    // Positions are looked up under the root namespace of this tree; the second
                    // tree is searched with the same namespace when no match is found here.
                    if (lo_SourceItem == null) // in this case the referenced epxression not in the this pane, but in the other pane
                    {
                        lo_SourceItem = poRootSourceItem.FindItem(lo_FullPosition.FullNamespace);
                    }
                    if (lo_SourceItem == null)
                    {
                        throw new Exception("Position '" + lo_PositionMatch.Value + "' konnte nicht gefunden werden.");
                    }
                    foreach (Node lo_node in lo_SourceItem.CalculatedNodes)
                    {
                        this.CalculatedNodes.Add(lo_node);
                    }
                    // A referenced position contributes its calculation identifiers, so it must
                    // have been processed by AddCalculation before this item, otherwise its
                    // calculations are not known yet.
                    foreach (Calculation lo_SourceCalc in lo_SourceItem.Calculations.Values)
                    {
                        Calculation lo_Calculation = GetCalculation(lo_SourceCalc.Identifier);
                        if (lo_Calculation == null)
                        {
                            lo_Calculation = new Calculation(lo_SourceCalc.Identifier, "");
                            this.Calculations.Add(lo_SourceCalc.Identifier, lo_Calculation);
                        }
                    }
                }
                
                // For each calculation create the vb expression of this item by replacing the konto and position expression with there corresponding saldo variables
                foreach (Calculation lo_Calculation in this.Calculations.Values)
                {
                    // Every calculation gets the same formula text; only the substituted balances
                    // differ per calculation identifier. "{@}" stands for the target of the
                    // assignment.
                    lo_Calculation.VBExpression = "{@}" + " = " + this.Expression;
                    foreach (Match lo_KontoMatch in lo_KontoMatches)
                    {
                        KontoExpressionParser lo_FullKonto = new KontoExpressionParser(this, lo_KontoMatch.Value,poAggregationPlanRootNode.NamespacePart);
                        
                        List<Node> nodes = poAggregationPlanRootNode.FindNodes(lo_FullKonto.FullNamespace);
                        decimal lnSaldo = 0m;
                        AccountValues lo_TempSaldo = null;

                        // Sum up the values of all aggregations related to the existing konto nodes associated with this item
                        foreach (Node lo_Node in nodes)
                        {
                            Aggregation lo_Aggregation = lo_Node.GetAggregation(lo_Calculation.Identifier);
                            if (lo_Aggregation != null)
                            {
                                // Without flags, balance-sheet accounts (those whose number starts
                                // with an entry of psBilanzkten) add the plain sum plus the
                                // VORTRAG amount, and the ABSCHLUSS amount only in mode
                                // VortragUndAbschluss. Other accounts add the plain sum only.
                                if (lo_FullKonto.Flags.Count == 0) // If no flags were set translate according to bilanzkonten rule
                                {
                                    if (this.BeginningOfIsContainedIn(lo_FullKonto.Konto, psBilanzkten)) 
                                    {
                                        // Include beginning and/or ending balances for bilanz accounts 
                                        lnSaldo = (decimal)((double)lnSaldo + lo_Aggregation.Sum);
                                        if (lo_Aggregation.FlagValues.TryGetValue("VORTRAG", out lo_TempSaldo)) 
                                        {
                                            lnSaldo = (decimal)((double)lnSaldo + lo_TempSaldo.getSaldo(AccountValues.TYPES.TOTAL)); 
                                        }
                                        if (poBilanzMode == BilanzSumMode.VortragUndAbschluss && lo_Aggregation.FlagValues.TryGetValue("ABSCHLUSS", out lo_TempSaldo)) 
                                        {
                                            lnSaldo = (decimal)((double)lnSaldo + lo_TempSaldo.getSaldo(AccountValues.TYPES.TOTAL)); 

                                        }
                                    }
                                    else
                                    {
                                        // Otherwise just sum without special flags (o/g/s, v)
                                        lnSaldo = (decimal)((double)lnSaldo + lo_Aggregation.Sum); 
                                    }
                                }
                                else // specific flags were set -> include only the flagged balances (in the given priority)
                                {
                                    // Status flag handles specified
                                    AccountValues.TYPES lo_Status;
                                    // '+' alone selects positive balances, '-' alone negative
                                    // ones, both together or neither the total; e.g. "[4000.+N]"
                                    // adds only the positive part of the plain balance.
                                    if (lo_FullKonto.Flags.Contains('+'))
                                    {
                                        if (lo_FullKonto.Flags.Contains('-')) { lo_Status = AccountValues.TYPES.TOTAL; }
                                        else { lo_Status = AccountValues.TYPES.POS; }
                                    }
                                    else if (lo_FullKonto.Flags.Contains('-'))
                                    {
                                        lo_Status = AccountValues.TYPES.NEG;
                                    }
                                    else
                                    {
                                        lo_Status = AccountValues.TYPES.TOTAL;
                                    }

                                    // Handle saldo flags
                                    bool lbChangedValue = false;
                                    // N, V and A each add their own part and may be combined, e.g.
                                    // flags "VA" add opening plus closing. V and A mark the value
                                    // as set even when the aggregation has no such entry, so
                                    // nothing falls back to the default rule.
                                    foreach (var flag in lo_FullKonto.Flags)
                                    {
                                        if (Operators.CompareString(Conversions.ToString(flag), "N", false) == 0)
                                        {
                                            lnSaldo = (decimal)((double)lnSaldo + lo_Aggregation.values.getSaldo(lo_Status));
                                            lbChangedValue = true;
                                        }
                                        if (Operators.CompareString(Conversions.ToString(flag), "V", false) == 0)
                                        {
                                            if (lo_Aggregation.FlagValues.TryGetValue("VORTRAG", out lo_TempSaldo))
                                            {
                                                lnSaldo = (decimal)((double)lnSaldo + lo_TempSaldo.getSaldo(lo_Status));
                                            }
                                            lbChangedValue = true; 
                                        }
                                        if (Operators.CompareString(Conversions.ToString(flag), "A", false) == 0)
                                        {
                                            if (lo_Aggregation.FlagValues.TryGetValue("ABSCHLUSS", out lo_TempSaldo))
                                            {
                                                lnSaldo = (decimal)((double)lnSaldo + lo_TempSaldo.getSaldo(lo_Status));
                                            }
                                            lbChangedValue = true; 
                                        }
                                    }
                                    
                                    // include beginning and/or ending balances for bilanz accounts 
                                    if (!lbChangedValue)
                                    {
                                        if (this.BeginningOfIsContainedIn(lo_FullKonto.Konto,psBilanzkten)) 
                                        {
                                            lnSaldo = (decimal)((double)lnSaldo + lo_Aggregation.values.getSaldo(lo_Status));
                                            if (lo_Aggregation.FlagValues.TryGetValue("VORTRAG", out lo_TempSaldo)) 
                                            {
                                                lnSaldo = (decimal)((double)lnSaldo + lo_TempSaldo.getSaldo(lo_Status)); 
                                            }
                                            if (poBilanzMode == BilanzSumMode.VortragUndAbschluss && lo_Aggregation.FlagValues.TryGetValue("ABSCHLUSS", out lo_TempSaldo)) 
                                            {
                                                lnSaldo = (decimal)((double)lnSaldo + lo_TempSaldo.getSaldo(lo_Status)); 
                                            }
                                        }
                                        else 
                                        {
                                            lnSaldo = (decimal)((double)lnSaldo + lo_Aggregation.values.getSaldo(lo_Status));
                                        }
                                    }
                                }
                            }
                        }
                        // The konto reference text is replaced by its summed balance, formatted
                        // with two decimals and invariant culture so the VB expression always uses
                        // '.' as decimal separator; e.g. a sum of 1234.5 becomes "1234.50". Every
                        // occurrence of the same reference text is replaced at once.
                        lo_Calculation.VBExpression = lo_Calculation.VBExpression.Replace(lo_KontoMatch.Value, lnSaldo.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        public bool BeginningOfIsContainedIn(string lsTest,String[] lsListe)
        {
            bool lbRes = false;
            foreach (string lsItem in lsListe)
            {
                // This is a prefix test, so an entry "1" matches every account starting with 1; an
                // empty list always yields false.
                if (lsTest.StartsWith(lsItem))
                {
                    lbRes = true;
                }
            }
            return lbRes;
        }

        class PositionExpressionParser
        {
            public string FullNamespace;
            public PositionExpressionParser(Item poPositionItem, string psExpression,string psNamespacePart)
            {
                FullNamespace = "." + psNamespacePart + "." + psExpression.TrimStart('{').TrimEnd('}');
            }
        }

        class KontoExpressionParser
        {
            public string Expression;
            public bool IgnoreMissingAccount;
            public string Konto;
            public List<char> Flags;
            public string FullNamespace;
            public KontoExpressionParser(Item poPositionItem, string psExpression, string psNamespacePart)
            {
                this.IgnoreMissingAccount = false;
                this.Expression = psExpression;
                // A reference splits at '.' into account and optional suffix; empty parts are
                // dropped, so "[4000.]" counts as a single part. More than two parts throw.
                string[] lsParts = psExpression.TrimStart('[').TrimEnd(']').Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                string lsKonto = "";
                if (lsParts.Count() == 2)
                {
                    lsKonto = lsParts[0];
                    // The words VORTRAG and ABSCHLUSS, case-insensitive, map to the flags V and A;
                    // any other suffix is taken character by character as flags.
                    if (Operators.CompareString(lsParts[1].ToUpper(), "VORTRAG", false) == 0)
                    {
                        this.Flags = "V".ToList();
                    }
                    else if (Operators.CompareString(lsParts[1].ToUpper(), "ABSCHLUSS", false) == 0)
                    {
                        this.Flags = "A".ToList();
                    }
                    else
                    {
                        this.Flags = lsParts[1].ToList();
                    }
                }
                else if (lsParts.Count() == 1)
                {
                    lsKonto = lsParts[0];
                    this.Flags = "".ToList();
                }
                else
                {
                    throw new Exception("Ungültige Kontoangabe '" + psExpression + "' in Position '" + poPositionItem.Name + "'.");
                }
                // The leading '!' is removed before the namespace is built, so the lookup uses the
                // bare account number.
                if (lsKonto.StartsWith("!"))
                {
                    this.IgnoreMissingAccount = true;
                    lsKonto = lsKonto.Substring(1);
                }
                this.FullNamespace = Accounting.BuildNSFromAccountNumber(lsKonto,psNamespacePart);
                this.Konto = lsKonto;
            }

            
        }


        private void recAddExpressions(ComplexExpressionEvaluator poCEE, string Identifier, string psNSPart)
        {
            // The root item itself is skipped; only its descendants become functions.
            if (Parent != null)
            {
                Calculation lo_Calc = GetCalculation(Identifier);
                if (lo_Calc != null)
                {
                    // The key is the namespace with the leading ".", the root part and the
                    // following "." removed; e.g. ".GuV.Umsatz" with root "GuV" gives "{Umsatz}".
                    // recCallFunctions must build the same key to find the compiled function.
                    string internalNamespace = "{" + GetNamespace().Substring(psNSPart.Length + 2) + "}";
                    poCEE.AddExpression(internalNamespace, lo_Calc.VBExpression);
                }
                else
                {
                    string internalNamespace = "{" + GetNamespace().Substring(psNSPart.Length + 2) + "}";
                    // Items without this calculation still get an expression returning 0.0, so
                    // formulas referring to them can be compiled.
                    poCEE.AddExpression(internalNamespace, "{@}" + " = " + "0.0");
                }
            }
            foreach (Item lo_Item in Items)
            {
                lo_Item.recAddExpressions(poCEE, Identifier, psNSPart);
            }
        }

        private void recCallFunctions(ComplexExpressionEvaluator poCEE, string Identifier, string psNSPart)
        {
            if (Parent != null)
            {
                Calculation lo_Calc = GetCalculation(Identifier);
                if (lo_Calc != null)
                {
                    string internaNamespace = "{" + GetNamespace().Substring(psNSPart.Length + 2) + "}";
                    lo_Calc.Value = Conversions.ToDecimal(poCEE.Invoke(internaNamespace));
                }
            }
            foreach (Item lo_Item in Items)
            {
                lo_Item.recCallFunctions(poCEE, Identifier, psNSPart);
            }
        }
        /// <summary>
        /// For each calculation, all expressions must be added before CompileClass, and functions
        /// can be invoked only after compiling. An evaluator from the source root for the same
        /// identifier is reused, so its expressions are compiled together with this tree's.
        /// </summary>
        public void Calculate(Node poRootNode, Item poSourceRootItem) 
        {
            foreach (string lsCalculationId in GetCalculationNames())
            {
                ComplexExpressionEvaluator lo_ComplexExpressionEvaluator = null;
                if (poSourceRootItem != null)
                {
                    lo_ComplexExpressionEvaluator = poSourceRootItem.getComplexExpressionEvaluator(lsCalculationId);
                }
                if (lo_ComplexExpressionEvaluator == null)
                {
                    lo_ComplexExpressionEvaluator = new ComplexExpressionEvaluator(poRootNode, lsCalculationId);
                }
                // Add throws if the identifier is already present, so calling Calculate twice on
                // the same item fails.
                loComplexExpressionEvaluator.Add(lsCalculationId, lo_ComplexExpressionEvaluator);
                this.recAddExpressions(lo_ComplexExpressionEvaluator, lsCalculationId, this.NamespacePart);
                lo_ComplexExpressionEvaluator.CompileClass();
                this.recCallFunctions(lo_ComplexExpressionEvaluator, lsCalculationId, this.NamespacePart);
            }
        }

        public ComplexExpressionEvaluator getComplexExpressionEvaluator(object lsTemp)
        {
            ComplexExpressionEvaluator lo_ComplexExpressionEvaluator = null;
            loComplexExpressionEvaluator.TryGetValue(Conversions.ToString(lsTemp), out lo_ComplexExpressionEvaluator);
            return lo_ComplexExpressionEvaluator;
        }
    }
}
#endregion
