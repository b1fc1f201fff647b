using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
#if WINDOWS
using System.Windows.Media;
#endif



namespace AccountingTree3
{

    [Serializable()]
    public class Accounting
    {

        /// <summary>
        /// Builds a dotted namespace with one segment per character of the account number, prefixed
        /// by the namespace part. Example: ("4711", "KP") gives ".KP.4.7.1.1". An empty account
        /// number yields just "." plus the namespace part.
        /// </summary>
        public static string BuildNSFromAccountNumber(string psAccountNumber, string psNamespacePart)
        {
            string lsResult = "." + psNamespacePart;

            foreach (var lsDigit in psAccountNumber)
            {
                lsResult += "." + lsDigit;
            }

            return lsResult;
        }



        /// <summary>
        /// Uses the target root as its own calculation source, so calculations read values from the
        /// same tree they are added to.
        /// </summary>
        public static void LoadCalculationPlan(Item poRootItem, Node poAggregationPlanRootNode, string psFilename, string[] psBilanzkten, BilanzSumMode poBilanzMode = BilanzSumMode.VortragUndAbschluss)
        {
            LoadCalculationPlanWithEvents(poRootItem, poRootItem, poAggregationPlanRootNode, psFilename, psBilanzkten, poBilanzMode);
        }

        public static void LoadCalculationPlanWithEvents(Item poRootItem, Node poAggregationPlanRootNode, string psFilename, string[] psBilanzkten, BilanzSumMode poBilanzMode = BilanzSumMode.VortragUndAbschluss)
        {
            LoadCalculationPlanWithEvents(poRootItem, poRootItem, poAggregationPlanRootNode, psFilename, psBilanzkten, poBilanzMode);
        }

        /// <summary>
        /// Reads one calculation item per non-empty line that does not start with an apostrophe.
        /// Field order: namespace, short name, long name, definition, font style, text size, text
        /// color, background color, calculation format, tooltip. Missing or blank trailing fields
        /// keep their defaults. Calculate runs once after the whole file is read, so definitions
        /// may refer to items that appear later in the file.
        /// </summary>
        public static void LoadCalculationPlanWithEvents(Item poRootItem, Item poRootItemSource, Node poAggregationPlanRootNode, string psFilename, string[] psBilanzkten, BilanzSumMode poBilanzMode = BilanzSumMode.VortragUndAbschluss)
        {
            string lsFileLine;
            string lsNamespace = "";
            string lsShort = "";
            string lsLong = "";
            Item lnItem;
            string lsDefinition = "";
            string lsType = "";
            string lsFont = "";
            string lsTextSize = "";
#if WINDOWS
            Color laColorText = System.Windows.Media.Colors.Black;
            Color laColorBack = System.Windows.Media.Colors.White;
#endif
            string lwTooltip = "";
            Item lcSource = poRootItemSource;

            using (var loFileReader = new System.IO.StreamReader(psFilename, System.Text.Encoding.UTF8, true))
            {

                while (loFileReader.EndOfStream == false)
                {
                    // ReadLine returns null only at end of stream, which the EndOfStream check
                    // rules out before this call.
                    lsFileLine = loFileReader.ReadLine().Trim();
                    if (lsFileLine != "" && lsFileLine.StartsWith("'") == false)
                    {
                        lsNamespace = "";
                        var lsParts = lsFileLine.Split(";");

                        lsNamespace = "";
                        // Unlike the aggregation plan, the first field is used as one namespace
                        // segment and is not split per digit.
                        if (lsParts.Length > 0) { lsNamespace += "." + lsParts[0].Trim(); }
                        // account number (string)


                        lsShort = "";
                        if (lsParts.Length > 1) { lsShort = lsParts[1].Trim(); }
                        // short name (string)


                        lsLong = "";
                        if (lsParts.Length > 2) { lsLong = lsParts[2].Trim(); }
                        // long name (string)


                        lsDefinition = "";
                        if (lsParts.Length > 3) { lsDefinition = lsParts[3].Trim(); }
                        // definition (string)


                        lsFont = "";
                        if (lsParts.Length > 4)
                        {
                            if (lsParts[4].Trim().Length > 0)
                            {
                                lsFont = lsParts[4].Trim();
                            }
                        }
                        // font style (string)



                        lsTextSize = "9";
                        if (lsParts.Length > 5)
                        {
                            if (lsParts[5].Trim().Length > 0)
                            {
                                lsTextSize = lsParts[5].Trim();
                            }
                        }
                        // text size (integer)



#if WINDOWS
                        laColorText = System.Windows.Media.Colors.Black;
                        if (lsParts.Length > 6)
                        {
                            if (lsParts[6].Trim().Length > 0)
                            {
                                // ColorConverter accepts named colors and "#AARRGGBB"-style hex
                                // strings. An unparsable value throws a FormatException and aborts
                                // the load for the rest of the file.
                                laColorText = (Color)ColorConverter.ConvertFromString(lsParts[6].Trim());
                            }
                        }
                        // text color (Color)



                        laColorBack = System.Windows.Media.Colors.Transparent;
                        if (lsParts.Length > 7)
                        {
                            if (lsParts[7].Trim().Length > 0)
                            {
                                laColorBack = (Color)ColorConverter.ConvertFromString(lsParts[7].Trim());
                            }
                        }
#endif
                        // background color (Color)



                        lsType = "C";
                        if (lsParts.Length > 8)
                        {
                            if (lsParts[8].Trim().Length > 0)
                            {
                                lsType = lsParts[8].Trim();
                            }
                        }
                        // calculation format



                        if (lsParts.Length > 9)
                        {
                            // lwTooltip is not reset per line, so a line with no tooltip field
                            // inherits the tooltip of the previous line that had one.
                            if (lsParts[9].Trim().Length > 0)
                            {
                                lwTooltip = lsParts[9].Trim();
                            }
                        }
                        // Tooltip



                        lnItem = poRootItem.AddItemFN(poRootItem.NamespacePart + lsNamespace, lsShort, lsLong, lsDefinition, null, lwTooltip);

                        if (lsFont != "") { lnItem.NodeTextStyle = lsFont; }

                        // A non-numeric text size throws an InvalidCastException from the VB
                        // conversion and stops the load.
                        if (lsTextSize != "") { lnItem.NodeTextSize = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(lsTextSize); }

#if WINDOWS
                        lnItem.NodeForeColor = laColorText;
                        lnItem.NodeBackColor = laColorBack;
#endif
                        // The calculation is added before the format is set, and both happen
                        // before the final Calculate.
                        lnItem.AddCalculation(poRootItem, lcSource, poAggregationPlanRootNode, psBilanzkten, poBilanzMode);
                        lnItem.SetCalculationFormat(lsType);
                    }
                }

            }

            poRootItem.Calculate(poAggregationPlanRootNode, poRootItemSource);
        }






        /// <summary>
        /// True when a path from this node down to a leaf meets no calculation item mapped to its
        /// namespace. A node with a mapping returns false at once and its children are not
        /// inspected. A leaf without a mapping returns true.
        /// </summary>
        private static bool recHasOpenPaths(Node poCurrentNode, Item poCalculationRoot)
        {
            bool lsResult = true;
            var lsNodes = new List<Item>();
            poCalculationRoot.FindNodeItems(poCurrentNode.GetNamespace(), lsNodes);
            if (lsNodes.Count > 0)
            {
                lsResult = false;
            }
            else
            {
                // An unmapped inner node is open only when one of its children is open.
                lsResult = poCurrentNode.Nodes.Count == 0;
                foreach (Node loAggr in poCurrentNode.Nodes)
                {
                    if (recHasOpenPaths(loAggr, poCalculationRoot))
                    {
                        lsResult = true;
                        break;
                    }
                }
            }
            return lsResult;
        }

        /// <summary>
        /// Counts the direct children that have an open path below them. It returns 0 when the
        /// node itself is mapped or every path below it is mapped, because recHasOpenPaths is then
        /// false for this node.
        /// </summary>
        private static long CountOpenPaths(Node poCurrentNode, Item poCalculationRoot)
        {
            long lnResult = 0;

            if (recHasOpenPaths(poCurrentNode, poCalculationRoot))
            {
                foreach (Node lcNode in poCurrentNode.Nodes)
                {
                    if (recHasOpenPaths(lcNode, poCalculationRoot))
                    {
                        lnResult = lnResult + 1;
                    }
                }
            }

            return lnResult;
        }

        /// <summary>
        /// Adds one row per node in depth-first pre-order, parent before children.
        /// </summary>
        private static void recAggregationMapping(DataTable poDT, Node poCurrentNode, Item poCalculationRoot, Node poKontenplanRoot)
        {

            var nrNewRow = poDT.NewRow();

            // Strips the root's namespace part plus its leading dot and removes all dots,
            // restoring the account number. Example: ".KP.4.7.1.1" with root part "KP" gives
            // "4711". For the root node itself the result is an empty string.
            nrNewRow[0] = poCurrentNode.GetNamespace().Substring(poKontenplanRoot.NamespacePart.Length + 1).Replace(".", "");
            // Columns 1 to 4 hold the first 1 to 4 digits as group prefixes, or DBNull when the
            // number is shorter. Example: "47" gives "4", "47", DBNull, DBNull.
            nrNewRow[1] = (nrNewRow[0].ToString().Length < 1 ? DBNull.Value : nrNewRow[0].ToString().Substring(0, 1));
            nrNewRow[2] = (nrNewRow[0].ToString().Length < 2 ? DBNull.Value : nrNewRow[0].ToString().Substring(0, 2));
            nrNewRow[3] = (nrNewRow[0].ToString().Length < 3 ? DBNull.Value : nrNewRow[0].ToString().Substring(0, 3));
            nrNewRow[4] = (nrNewRow[0].ToString().Length < 4 ? DBNull.Value : nrNewRow[0].ToString().Substring(0, 4));
            nrNewRow[5] = poCurrentNode.Name;
            nrNewRow[6] = DBNull.Value;
            nrNewRow[7] = nrNewRow[0].ToString().Length;

            var lsItems = new List<Item>();
            poCalculationRoot.FindNodeItems(poCurrentNode.GetNamespace(), lsItems);

            if (lsItems.Count > 0)
            {
                // Zuordnungen gefunden, Daten einfuegen...
                string lsKalkulationspositionen = "";
                foreach (var itm in lsItems)
                {
                    // Skips the calculation root's part plus two characters, so that the item's
                    // namespace is shown relative to that root. Each position is wrapped in braces
                    // and separated by a space.
                    lsKalkulationspositionen += " {" + itm.GetNamespace().Substring(poCalculationRoot.NamespacePart.Length + 2) + "}";
                }

                // Drops the leading space added before the first position.
                nrNewRow[6] = lsKalkulationspositionen.Substring(1);

            }


            // Both this count and the length are stored in string columns and converted when
            // assigned.
            nrNewRow[8] = CountOpenPaths(poCurrentNode, poCalculationRoot);
            poDT.Rows.Add(nrNewRow);

            foreach (var ag in poCurrentNode.Nodes)
            {
                recAggregationMapping(poDT, ag, poCalculationRoot, poKontenplanRoot);
            }
        }




        /// <summary>
        /// Returns a flat table of every account node with its group prefixes, name, mapped
        /// calculation positions and number of open child paths. Positions stays DBNull for nodes
        /// that have no mapping.
        /// </summary>
        public static System.Data.DataTable GetAggregationMappings(Node poAggregationRoot, Item poCalculationRoot)
        {
            var lrResult = new DataTable()
            {
                Columns = {
            {"Konto", typeof(string) },
            {"Gruppe1", typeof(string) },
            {"Gruppe2", typeof(string) },
            {"Gruppe3", typeof(string) },
            {"Gruppe4", typeof(string) },
            {"Bezeichnung", typeof(string) },
            {"Positionen", typeof(string) },
            {"Laenge", typeof(string) },
            {"Offene_Pfade", typeof(string) }

            }
            };

            // iterate...
            recAggregationMapping(lrResult, poAggregationRoot, poCalculationRoot, poAggregationRoot);

            return lrResult;
        }


        public static void LoadAggregationPlan(Node poCalculationPlanRootNode, string psFilename)
        {
            LoadAggregationPlanWithEvents(poCalculationPlanRootNode, psFilename, null);
        }


        /// <summary>
        /// Reads one account node per non-empty line that does not start with an apostrophe. Each
        /// character of the account number becomes its own namespace segment under the root, so
        /// "4711" becomes a chain of nested nodes 4, 7, 1, 1. Field order: account number, short
        /// name, long name, font style, text size, text color, background color, calculation
        /// format, tooltip.
        /// </summary>
        public static void LoadAggregationPlanWithEvents(Node poCalculationPlanRootNode, string psFilename, object Host)
        {
            string lsFileLine;
            string lsNamespace = "";
            string lsShort = "";
            string lsLong = "";
            string lsType = "";
            string lsFont = "";
            string lsTextSize = "";
#if WINDOWS
            Color laColorText = System.Windows.Media.Colors.Black;
            Color laColorBack = System.Windows.Media.Colors.White;
#endif
            string lwTooltip = "";

            using (var loFileReader = new System.IO.StreamReader(psFilename, System.Text.Encoding.UTF8, true))
            {
                int lnCount = 0;
                while (loFileReader.EndOfStream == false)
                {
                    lsFileLine = loFileReader.ReadLine().Trim();
                    if (lsFileLine != "" && lsFileLine.StartsWith("'") == false)
                    {
                        // Namespace is reset per line, but lsShort, lsLong and lwTooltip carry
                        // over from the previous line when their fields are missing.
                        lsNamespace = "." + poCalculationPlanRootNode.NamespacePart;
                        var lsParts = lsFileLine.Split(";");

                        if (lsParts.Length > 0)
                        {
                            var kontonummer = lsParts[0].Trim();
                            foreach (var lsDigit in kontonummer)
                            {
                                lsNamespace += "." + lsDigit;
                            }
                        }
                        // account number (string)

                        if (lsParts.Length > 1) { lsShort = lsParts[1].Trim(); }
                        // short name (string)

                        if (lsParts.Length > 2) { lsLong = lsParts[2].Trim(); }
                        // long name (string)

                        lsFont = "";
                        if (lsParts.Length > 3)
                        {
                            if (lsParts[3].Trim().Length > 0)
                            {
                                lsFont = lsParts[3].Trim();
                            }
                        }
                        // font style (string)



                        lsTextSize = "9";
                        if (lsParts.Length > 4)
                        {
                            if (lsParts[4].Trim().Length > 0)
                            {
                                lsTextSize = lsParts[4].Trim();
                            }
                        }
                        // text size (integer)



#if WINDOWS
                        laColorText = System.Windows.Media.Colors.Black;
                        if (lsParts.Length > 5)
                        {
                            if (lsParts[5].Trim().Length > 0)
                            {
                                laColorText = (Color)ColorConverter.ConvertFromString(lsParts[5].Trim());
                            }
                        }
                        // text color (Color)



                        laColorBack = System.Windows.Media.Colors.Transparent;
                        if (lsParts.Length > 6)
                        {
                            if (lsParts[6].Trim().Length > 0)
                            {
                                laColorBack = (Color)ColorConverter.ConvertFromString(lsParts[6].Trim());
                            }
                        }
#endif
                        // background color (Color)



                        lsType = "C";
                        if (lsParts.Length > 7)
                        {
                            if (lsParts[7].Trim().Length > 0)
                            {
                                lsType = lsParts[7].Trim();
                            }
                        }
                        // calculation format


                        if (lsParts.Length > 8)
                        {
                            if (lsParts[8].Trim().Length > 0)
                            {
                                lwTooltip = lsParts[8].Trim();
                            }
                        }
                        // Tooltip




                        var lnItem = poCalculationPlanRootNode.AddNodeFN(lsNamespace, lsShort, lsLong, null, lwTooltip);

                        lnItem.CalculationFormat = lsType;

                        if (lsFont != "") { lnItem.NodeTextStyle = lsFont; }

                        if (lsTextSize != "") { lnItem.NodeTextSize = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(lsTextSize); }

#if WINDOWS
                        lnItem.NodeForeColor = laColorText;
                        lnItem.NodeBackColor = laColorBack;
#endif
                        lnItem.NodeMouseHoverText = lwTooltip;
                    }


                    // lnCount is never incremented here. Only the host's write-back through the
                    // by-ref argument can change it, and the callback runs after every line while
                    // lnCount is a multiple of 10, including comment lines.
                    if (Host != null && (lnCount % 10 == 0))
                    {
                        // Late binding calls these methods by name, so the host needs no shared
                        // interface. A host lacking either method throws at run time.
                        Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateCall(Host, null, "RaiseBreakpointEvent", new object[0], null, null, null, true);
                        object[] argArgs = { lnCount };
                        bool[] argscopyback = { true };
                        Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateCall(Host, null, "RaiseRecordCounterEvent", argArgs, null, null, argscopyback, true);
                        // Copies back the counter that the host may have changed in
                        // RaiseRecordCounterEvent.
                        if (argscopyback[0]) lnCount = (int)Microsoft.VisualBasic.CompilerServices.Conversions.ChangeType(argArgs[0], typeof(int));
                    }
                }
            }






        }




    }



    /// <summary>
    /// Keeps positive and negative amounts apart so that debit and credit sides can be reported
    /// separately. A zero value is counted as positive.
    /// </summary>
    public class AccountValues
    {
        public double positive;
        public double negative;

        public enum TYPES
        {
            POS = 0,
            NEG = 1,
            TOTAL = 2
        }

        public void addValue(double value)
        {
            if (value < 0)
            {
                this.negative += value;
            }
            else
            {
                this.positive += value;
            }
        }

        /// <summary>
        /// TOTAL is the net balance. Example: positive 150 and negative -40 give 110. Undefined
        /// enum values return 0.
        /// </summary>
        public double getSaldo(TYPES typ)
        {
            if (typ == TYPES.TOTAL)
            {
                return this.positive + this.negative;
            }
            else if (typ == TYPES.NEG)
            {
                return this.negative;
            }
            else if (typ == TYPES.POS)
            {
                return this.positive;
            }
            else
            {
                return 0d;
            }
        }


        public AccountValues()
        {
            this.positive = 0d;
            this.negative = 0d;
        }

    }

}
