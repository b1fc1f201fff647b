/*
 * Shared base for numeric column handlers. It holds the thousands separator and currency symbol,
 * with defaults "," and "€" that a subclass may overwrite, plus one compiled regex matching
 * whitespace runs for stripping input text.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Database.Columns
{
    public abstract class NumberColumnHandler : BaseColumnHandler
    {
        public string ThousandsSeparator = ",";
        public string CurrencySymbol = "€";
        protected static Regex WhiteSpace = new Regex("\\s+", RegexOptions.Compiled);
        protected NumberColumnHandler(string name, Sets.DataSet data, Sets.BaseIndexSet index = null) : base(name, data, index)
        {

        }
        protected NumberColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
        {

        }
    }
}
