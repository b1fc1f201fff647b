/*
 * Holds one namespace name that the import snippets turn into a using or Imports line.
 */
using System;

namespace ApplicationLogic.Scripting.Compiling
{
    [Serializable]
    public class ImportReference
    {
        public String Import { get; set; }

        public ImportReference()
        {
        }

        public ImportReference(String import)
        {
            this.Import = import;
        }
    }
}
