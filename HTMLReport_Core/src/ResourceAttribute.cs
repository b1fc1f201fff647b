using System.IO;
using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// External Resources, like Images, should be represented by this type of attribute.
    /// </summary>
    public class ResourceAttribute : BaseHtmlAttribute
    {
        /// <summary>
        /// Original path of the resource; the attribute value holds only "./" plus its file name.
        /// </summary>
        protected string File;

        /// <param name="psName">The Name of the Attribute</param>
        /// <param name="psFile">The Path to the Resource</param>
        public ResourceAttribute(string psName, string psFile) 
            : base(psName, $"./{Path.GetFileName(psFile)}") => File = psFile; // call the base class, with the value representing the relative path from website to file
                                                                              
        /// <summary>
        /// For internal use, as this copies the Resource into the website to use. !Is overriden from BaseHTMLAttribute
        /// </summary>
        internal override XAttribute BuildAttribute(string psPath)
        {
            // The output folder may not exist yet when the first resource is built, so it is
            // created before copying.
            if (!Directory.Exists(psPath))
                Directory.CreateDirectory(psPath);
            // A missing source file is skipped silently. An existing copy is overwritten, so a
            // rebuilt report shows the current file; a resource already in the folder stays as it
            // is. Two resources sharing a file name still share one copy, the last one built.
            string target = Path.Combine(psPath, Path.GetFileName(File));
            if (System.IO.File.Exists(File))
                if (Path.GetFullPath(File) != Path.GetFullPath(target))
                    System.IO.File.Copy(File, target, true);
            return base.BuildAttribute(psPath);
        }
    }
}
