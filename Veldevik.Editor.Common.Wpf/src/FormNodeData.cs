/*
 * Bundles a form id, a file name and a form open mode into one object; the constructor sets all
 * three and they are read through properties.
 */
using Veldevik.Common;
using W = System.Windows.Controls;

namespace Veldevik.Editor.Common.Wpf
{
    // Class used to associate node data with node
    public class FormNodeData
    {
        // Constructor
        public FormNodeData(string formId, string fileName,
            FormOpenMode openMode)
        {
            FormId = formId;
            FileName = fileName;
            OpenMode = openMode;
        }

        /// <summary>
        /// The setters are private, and only the constructor assigns them, so the values stay fixed
        /// after creation.
        /// </summary>
        public string FileName { get; private set; }
        public string FormId { get; private set; }
        public FormOpenMode OpenMode { get; private set; }
    }
}
