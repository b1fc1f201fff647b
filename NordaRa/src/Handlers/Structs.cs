using System;

namespace NordaRa.Handlers
{
   /// <summary>
    /// Array of commands associated with a menu item
    /// </summary>
    struct CommandList
    {
        /// <summary>
        /// Captions and Commands are parallel lists; an item's caption and command share the same
        /// index.
        /// </summary>
        public System.Collections.ArrayList Captions;
        public System.Collections.ArrayList Commands;
    }

    /// <summary>
    /// Holds information about a file type
    /// </summary>
    struct FileType
    {
        public CommandList Commands;
        public string Extension;	//extension
        public string ProperName;	//short name
        public string FullName;		//long name
        public string ContentType;
        public string IconPath;
        /// <summary>
        /// Position of the icon inside the file at IconPath.
        /// </summary>
        public short IconIndex;
    }
}
