#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

#endregion

namespace HTMLReport_Core
{
    /// <summary>
    ///     Base-Class for Text-Elements
    /// </summary>
    public abstract class BaseText : FilledElement
    {
        /// <summary>
        ///     Contains the Text of the Title
        /// </summary>
        protected string Value;

        /// <summary>
        ///     Contains additional Html-Elements to insert in the Text
        /// </summary>
        protected List<BaseHtmlElement> Inserts;

        /// <summary>
        ///     Regular expression to replace the Inserts-Placeholder
        /// </summary>
        private Regex rxInsert;

        /// <summary>
        ///     Regular expression to replace the Inserts-Placeholder
        /// </summary>
        private Regex rxInsert2;

        /// <summary>
        ///     Regular expression to replace the Inserts-Placeholder
        /// </summary>
        private Regex rxInsert2split;

        /// <summary>
        ///     Regular expression to replace the Inserts-Placeholder
        /// </summary>
        private Regex rxInsert3;

        /// <summary>
        ///     True once Value has been turned into child elements
        /// </summary>
        private bool bStringBuilt;

        /// <summary>
        ///     Create Base-Element
        /// </summary>
        /// <param name="psValue">
        ///     Initial content text
        /// </param>
        public BaseText(string psValue)
        {
            Inserts = new List<BaseHtmlElement>();
            // Matches the user-facing placeholder form, e.g. "<0>", whose digits index into
            // Inserts.
            rxInsert = new("<([0-9]+)>");
            // Internal marker that replaces a valid "<n>" so the text can be split at insert
            // positions, e.g. "<2>" becomes "_InsIDX#2#_".
            rxInsert2 = new("_InsIDX#([0-9]+)#_");
            rxInsert2split = new("_InsIDX#");
            // Anchored at the start: after splitting on "_InsIDX#", a fragment that begins with
            // "n#_" carries the insert index n.
            rxInsert3 = new("^([0-9]+)#_");
            Value = psValue;
        }

        /// <summary>
        ///     Insert additional Html-Elements at the position of the <---indice----Index-Place-Holders-->
        /// </summary>
        /// <param name="poElement"> Markup to include in <---indice----Index-Place-Holders-->-Place-Holder </param>
        /// <returns>
        ///     HTML-Element
        /// </returns>
        /// <remarks>
        ///     e.g. Paragraph("What's That?&lt;0&gt;&lt;1&gt;&lt;2&gt;").Insert(br, new Bol("Whoops"),
        ///     new PlainText("Another Line!"))
        /// </remarks>
        public BaseText Insert(params BaseHtmlElement[] poElement)
        {
            // Elements are appended in call order, so the first element passed in the first call
            // becomes index 0 and later calls continue the numbering.
            foreach (var element in poElement) Inserts.Add(element);
            return this;
        }

        /// <summary>
        ///     Builds the HTML part of this Object and its sub-elements
        /// </summary>
        /// <returns>
        ///     HTML-Element
        /// </returns>
        internal override System.Xml.Linq.XNode BuildHTML(string psPath)
        {
            // Turns Value into child elements before serialising, so Children holds the text
            // fragments and inserts; this happens only on the first build.
            if (!bStringBuilt)
            {
                BuildString();
                bStringBuilt = true;
            }
            System.Xml.Linq.XElement oXML;
            oXML = new(Name);
            foreach (var oAttrib in Attributes) oXML.Add(oAttrib.BuildAttribute(psPath));
            foreach (var oEl in Children) oXML.Add(oEl.BuildHTML(psPath));
            return oXML;
        }

        private void ReplaceInsertPlaceholders()
        {
            if (rxInsert.IsMatch(Value))
                if (Inserts != null && Inserts.Count > 0)
                {
                    // A set, so a placeholder repeated in the text is checked and rewritten once;
                    // string.Replace already covers every occurrence.
                    var indices = new HashSet<int>();
                    foreach (Match m in rxInsert.Matches(Value))
                        try
                        {
                            var n = int.MinValue;
                            if (int.TryParse(m.Groups[1].Value, out n)) indices.Add(n);
                        }
                        catch (Exception e)
                        {
                        }

                    // Rewriting to the internal marker happens only after the index is checked, so
                    // BuildString never looks up an insert that does not exist.
                    foreach (var index in indices)
                    {
                        // Indices are zero-based: with two inserts, "<0>" and "<1>" are valid and
                        // "<2>" throws.
                        if (index < Inserts.Count)
                            Value = Value.Replace(string.Format("<{0}>", index), string.Format("_InsIDX#{0}#_", index));
                        else
                        {
                            var e = new Exception(string.Format("Inserts.Count={0}, insertIdx={1}", Inserts.Count, index));
                            throw new ArgumentOutOfRangeException("Too few Arguments were given in 'Insert' method", e);
                        }
                    }
                }
        }

        /// <summary>
        ///     Build the String elements (items before and in between the inserts)
        /// </summary>
        private void BuildString()
        {
            if (string.IsNullOrEmpty(Value))
            {
                // Empty or null text still yields one empty text node, so the tag always has
                // content.
                AddElement(new PlainText(""));
            }
            else
            {
                // Runs only with at least one insert; otherwise "<n>" stays as literal text and
                // the marker check below fails.
                ReplaceInsertPlaceholders();
                if (rxInsert2.IsMatch(Value))
                {
                    // Example: "A_InsIDX#0#_B" splits into "A" and "0#_B", giving text "A", insert
                    // 0, then text "B".
                    var splits = rxInsert2split.Split(Value);
                    foreach (var s in splits)
                        if (s != "")
                        {
                            var V = s;
                            //If starts with insertIdx...
                            if (rxInsert3.IsMatch(V))
                            {
                                var m = rxInsert3.Match(V);
                                var insertIdx = int.Parse(m.Groups[1].Value);
                                // Drops the "n#_" prefix so only the text after the insert
                                // remains.
                                V = V.Substring(m.Length);
                                AddElement(Inserts[insertIdx]);
                            }

                            // Added even when V is empty after removing the prefix, e.g. for a
                            // placeholder at the end of the text.
                            AddElement(new PlainText(V));
                        }
                }
                else
                {
                    AddElement(new PlainText(Value));
                }
            }
        }
    }
}
