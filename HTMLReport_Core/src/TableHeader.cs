/*
 * Renders one header cell as a th element wrapping the given text's HTML, without emitting its own
 * attributes or children.
 */
using System.Xml.Linq;

namespace HTMLReport_Core
{
    public class TableHeader : FilledElement
    {
        private BaseText Value;
        protected override string Name => "th";

        internal TableHeader(BaseText poValue)
            => Value = poValue;

        internal override XNode BuildHTML(string psPath)
        {
            return new XElement((XName)Name, Value.BuildHTML(psPath));
        }
    }
}
