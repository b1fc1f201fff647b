using System.IO;
using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// The main element of every side, the WebSite itself
    /// </summary>
    public class Html : FilledElement
    {
        public Head Head;
        public Body Body;

        protected override string Name => "html";

        /// <summary>
        /// Initializes a new Html Object: Always use this, even when creating a new Website, a new object includes head and body
        /// </summary>
        public Html()
        {
            // Head is added before Body so it renders first; the returned child is kept for direct
            // access.
            Head = (Head)AddElement(new Head(), false);
            Body = (Body)AddElement(new Body(), false);
        }

        /// <summary>
        /// Creates the HMTL on the Hard Disk, requires a path and the desired Name for the Site
        /// </summary>
        public string CreateHTMLFile(string psPath, string psFileName)
        {
            XDocument xdocument = new XDocument();
            xdocument.Add(BuildHTML(psPath));
            // psPath is both the output folder and the folder resources are copied into, and
            // ".html" is always appended.
            xdocument.Save(Path.Combine(psPath, psFileName + ".html"));
            return Path.Combine(psPath, psFileName + ".html");
        }
    }
}
