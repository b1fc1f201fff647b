/*
 * Resource-file entry that chooses its image key from its file extension and hands construction
 * straight to the base class.
 */
using System;
namespace ApplicationLogic.ResourcePools.Entries
{
    public class DocumentResourceFile : BaseResourceFile
    {

        public DocumentResourceFile(string file, BaseResourceFolder parent) : base(file, parent)
        {
        }

        public override string GetImageKey()
        {
            // Lower-casing first means ".XLSX" and ".xlsx" both map to "excel"; any extension not
            // listed below falls through to "table".
            switch (Extension.ToLower())
            {
                case ".xlsx":
                    return "excel";

                case ".txt":                    
                    return "document_text";

                case ".csv":
                    return "document_csv";

                case ".hfpf":
                    return "hfp_file";

                case ".oars":
                    return "application";

                default:
                    return "table";
            }
        }


    }
}
