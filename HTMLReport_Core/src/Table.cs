using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// Represents a Table
    /// </summary>
    public class Table : FilledElement
    {
        /// <summary>
        /// Set only by AddRow; decides whether a table or a placeholder is built.
        /// </summary>
        protected bool HasData;
        protected TableHead Head;
        protected TableBody Body;

        protected override string Name => "table";

        /// <param name="psName">name of the table</param>
        public Table(string psName)
        {
            HasData = false;
            AddAttribute(new IdAttribute(psName));
            // Head and body are added first, so later colgroups render after them.
            Head = (TableHead)AddElement(new TableHead(), false);
            Body = (TableBody)AddElement(new TableBody(), false);
        }

        /// <summary>
        /// Adds the header to the table, can be any datatype
        /// </summary>
        public Table AddHeader(params object[] poHeader)
        {
            TableRow tableRow = new TableRow();
            foreach (object objectValue in poHeader)
            {
                // Element headers go into td cells, not th, unlike the text branch.
                if (objectValue is BaseHtmlElement)
                    tableRow.AddElement(new TableData((BaseText)new Div().AddElement(((BaseHtmlElement)objectValue).AddAttribute(new ClassAttribute("break")))));
                else
                {
                    // Non-element values use ToString, so a null header throws here.
                    tableRow.AddElement(new TableHeader((BaseText)new Div(objectValue.ToString()).AddAttribute(new ClassAttribute("break"))));
                }
            }
            Head.AddElement(tableRow);
            return this;
        }

        /// <summary>
        /// Same as above, but must be BaseText objects!
        /// </summary>
        public Table AddHeader(params BaseText[] poHeader)
        {
            TableRow tableRow = new TableRow();
            // Every value becomes a th cell without a break class.
            foreach (object objectValue in poHeader) 
                tableRow.AddElement(new TableHeader((BaseText)objectValue));
            Head.AddElement(tableRow);
            return this;
        }

        /// <summary>
        /// Adds the values to a row, note: because this is a row, each object in poRow-array is one Cell
        /// </summary>
        public Table AddRow(params object[] poRow)
        {
            TableRow tableRow = new TableRow();
            foreach (object poValue in poRow)
            {
                // Checks go in order; element first, then date, number, null, and finally anything
                // else.
                if (poValue is BaseHtmlElement)
                    tableRow.AddElement(new TableData((BaseText)new Div().AddElement(((BaseHtmlElement)poValue).AddAttribute(new ClassAttribute("break")))));
                else if (poValue is DateTime)
                    tableRow.AddElement(new TableData((BaseText)new PlainText(Conversions.ToDate(poValue).ToString("d")).AddAttribute(new ClassAttribute("break numbers"))));
                else if (poValue is long | poValue is int | poValue is double | poValue is decimal)
                    tableRow.AddElement(new TableData((BaseText)new PlainText(poValue.ToString()).AddAttribute(new ClassAttribute("break numbers"))));
                else if (poValue is null)
                    tableRow.AddElement(new TableData((BaseText)new PlainText("").AddAttribute(new ClassAttribute("break"))));
                else
                {
                    tableRow.AddElement(new TableData((BaseText)new PlainText(poValue.ToString()).AddAttribute(new ClassAttribute("break"))));
                }
            }
            // A call with no values still sets HasData and adds an empty row.
            HasData = true;
            Body.AddElement(tableRow);
            return this;
        }

        /// <summary>
        /// Same as above, but must be BaseText objects! (not that this is a row)
        /// </summary>
        public Table AddRow(params BaseText[] poRow)
        {
            TableRow tableRow = new TableRow();
            foreach (BaseText poValue in poRow) 
                tableRow.AddElement(new TableData(poValue));
            // Any call marks the table as having data, even with no cells.
            HasData = true;
            Body.AddElement(tableRow);
            return this;
        }

        /// <summary>
        /// Adjusts the widths of the columns to the parameters (restricitons of tables (it has to be a table effect))
        /// </summary>
        public Table AdjustColWidthFixed(params int[] widths)
        {
            ColGroup colGroup = new ColGroup();
            foreach (int num in widths) 
                colGroup.AddElement(new Col().AddAttribute(new StyleAttribute($"width: {num}px")));
            // The colgroup is appended after thead and tbody.
            AddElement(colGroup);
            return this;
        }

        /// <summary>
        /// Adjusts the widths of the columns to the parameters, formated as decimals given by css (so same restrictions apply as above)
        /// </summary>
        public Table AdjustColWidthRelative(params decimal[] widths)
        {
            ColGroup colGroup = new ColGroup();
            foreach (decimal num in widths) 
                colGroup.AddElement(new Col().AddAttribute(new StyleAttribute($"width: {num}%")));
            AddElement(colGroup);
            return this;
        }

        /// <summary>
        /// Adjusts the widths of the columns to the parameters, based on css unit
        /// </summary>
        public Table AdjustColWidth(params string[] widths)
        {
            ColGroup colGroup = new ColGroup();
            foreach (string width in widths) 
                colGroup.AddElement(new Col().AddAttribute(new StyleAttribute($"width: {width}")));
            AddElement(colGroup);
            return this;
        }

        /// <inheritdoc cref="T:HTMLReport_Core.BaseHtmlElement" />
        internal override XNode BuildHTML(string psPath)
        {
            // A table without rows renders as a bordered div with a fixed message instead.
            if (HasData) return base.BuildHTML(psPath);
            return new Div("Keine Werte verfügbar")
                    .AddAttribute(new StyleAttribute("background-color: white"))
                    .AddAttribute(new ClassAttribute("border f12")).
                    BuildHTML(psPath);   // if no values from a query, no table can be displayed logically, so the user is informed, that no values where queried
        }
    }
}
