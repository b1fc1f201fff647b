using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// Is used, when a header is added, and the table functions must be used to maintain this object
    /// </summary>
    public class TableData : FilledElement
    {
        private BaseText Value;
        protected override string Name => "td";

        internal TableData(BaseText poValue)
            => Value = poValue;

        internal override XNode BuildHTML(string psPath)
        {
            // Only the wrapped value is rendered; attributes and children of the cell are ignored.
            return new XElement((XName)Name, Value.BuildHTML(psPath));
        }
    }
}
