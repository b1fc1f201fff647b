/*
 * Holds serializable branding values: application name, vendor and shop URLs, file extensions,
 * splash label layout and colors, plus a set of images loaded at run time. LoadGraphics must run
 * before Image. It searches a folder and all its subfolders for .png files and fills two parallel
 * lists with file names and images. Image then looks up an entry by the name that GetGraphicKey
 * gives for a GraphicKeys value. Until LoadGraphics has run, both lists are null, so Image fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NordaRa.GeneralTypes;

namespace NordaRa.Settings
{
    [Serializable()]
    public class BrandingSettings
    {
        // Texte
        public string ApplicationName = "Noname";
        public string ForumURL = "http://www.vendor.example";
        public string ShopURL = "https://shop.vendor.example";
        /// <summary>
        /// Holds one placeholder, {0}, to be filled with string.Format.
        /// </summary>
        public string ShopURLDownloadFormatString = "http://files.vendor.example/area1/Noname/{0}";
        public string VendorURL = "http://www.vendor.example";

        /// <summary>
        /// Extensions are stored without a leading dot.
        /// </summary>
        public string ApplicationsFileExtension = "aec";
        public string DatasetFileExtension = "aed";
        public string TemplateFileExtension = "aet";

        // Splash
        public bool ShowSplashVersionLabel = true;
        public int SplashVersionLabelX = -432;
        public int SplashVersionLabelY = 210;
        public int SplashVersionLabelFontSize = 7;
        public string SplashVersionLabelFontName = "Arial";
        public int SplashVersionLabelFontStyle;
        public int SplashLicenseLabelX = 10;
        public int SplashLicenseLabelY = -10;
        public int SplashLicenseLabelFontSize = 8;
        public string SplashLicenseLabelFontName = "Arial";
        public int SplashLicenseLabelFontStyle;
        /// <summary>
        /// Assigning a Color here relies on an implicit conversion from Color to SerializableColor.
        /// </summary>
        public SerializableColor SplashLabelColor = Color.FromArgb(255, 171, 197, 171);
        /// <summary>
        /// The three-argument FromArgb gives full alpha (255), so this tint is opaque.
        /// </summary>
        public SerializableColor ApplicationTint = Color.FromArgb(60, 60, 60);

        // Graphics
        public enum GraphicKeys
        {
            splash,
            BarOverlay
        }

        /// <summary>
        /// Index i here pairs with index i in _GraphicList. Keys are file names without extension,
        /// taken from any subfolder depth.
        /// </summary>
        private List<string> _GrpahicListKeys;
        private List<Image> _GraphicList;

        /// <summary>
        /// Linear, case-sensitive search. If two subfolders hold files with the same name, the
        /// first one loaded wins. When no key matches, it throws instead of returning null.
        /// </summary>
        public Image Image(GraphicKeys peGraphicKey)
        {
            for (int i = 0; i <= _GrpahicListKeys.Count - 1; i++)
            {
                if (_GrpahicListKeys[i] == GetGraphicKey(peGraphicKey))
                {
                    return _GraphicList[i];
                }
            }
            throw new Exception("File '" + peGraphicKey.ToString() + "' could not be found!");
        }

        public string GetGraphicKey(GraphicKeys peGraphicKeys)
        {
            switch (peGraphicKeys)
            {
                case GraphicKeys.splash:
                    return "splash";

                case GraphicKeys.BarOverlay:
                    return "BarOverlay";

                // Values outside the enum, such as a cast int, map to an empty key.
                default:
                    return "";
            }
        }

        internal bool LoadGraphics(string psImagePath)
        {
            // Both lists are cleared first, so a failure in Directory.GetFiles leaves them null. A
            // failure later in the loop leaves them partly filled.
            _GraphicList = null;
            _GrpahicListKeys = null;
            long lnCount = 0;
            string[] ExtArr = { ".png" };
            try
            {
                var files = Directory.GetFiles(psImagePath, "*.*", SearchOption.AllDirectories);
                _GraphicList = new List<Image>();
                _GrpahicListKeys = new List<string>();
                foreach (string item in files)
                {
                    foreach (string fileExtPattern in ExtArr)
                    {
                        // The match is exact and case-sensitive: "logo.PNG" has extension ".PNG"
                        // and is skipped.
                        if (fileExtPattern == Path.GetExtension(item))
                        {
                            Image img = System.Drawing.Image.FromFile(item);
                            _GrpahicListKeys.Add(Path.GetFileNameWithoutExtension(item));
                            _GraphicList.Add(System.Drawing.Image.FromFile(item));
                            lnCount++;
                            // The count is checked after adding, so up to 50 images load. The 51st
                            // is added, lnCount becomes 51, and then the throw happens.
                            if (lnCount > 50)
                                throw new Exception("Maximum number of imported images was reached!");
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Callers get a plain Exception with only the inner message. The method never
                // returns false: it either returns true or throws.
                throw new Exception(e.Message);
            }
        }
    }
}
