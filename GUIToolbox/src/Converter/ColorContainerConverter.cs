/*
 * Converts between the application's ColorContainer objects and WPF Color values, singly or per
 * list, and picks black or white as a contrast color. Containers flagged transparent become
 * Colors.Transparent, and the contrast methods handle transparency before any luminance is
 * computed.
 */
using ApplicationLogic.DataTypes.DataObjects;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace GUIToolbox.Converter
{
    public class ColorContainerConverter
    {


        public Color ColorFromContainer(ColorContainer colCont)
        {
            if (colCont.IsTransparentColor)
                return Colors.Transparent;
            return Color.FromArgb(colCont.Alpha, colCont.Red, colCont.Green, colCont.Blue);
        }

        public List<Color> ColorListFromContainerList(List<ColorContainer> colContList)
        {
            List<Color> ResultList = new List<Color>();

            foreach (ColorContainer colCont in colContList)
            {
                ResultList.Add(ColorFromContainer(colCont));
            }

            return ResultList;
        }

        public List<ColorContainer> ContainerListFromColorList(List<Color> colList)
        {
            List<ColorContainer> ResultList = new List<ColorContainer>();

            foreach (Color col in colList)
            {
                ResultList.Add(ContainerFromColor(col));
            }

            return ResultList;
        }

        /// <summary>
        /// Builds the color straight from the channels, so IsTransparentColor is not consulted
        /// here, unlike ContrastContainer.
        /// </summary>
        public Color ContrastColorFromContainer(ColorContainer colCont)
        {
            return ContrastColor(Color.FromArgb(colCont.Alpha, colCont.Red, colCont.Green, colCont.Blue));
        }

        public ColorContainer ContainerFromColor(Color col)
        {
            return new ColorContainer(col.A, col.R, col.G, col.B);
        }

        public ColorContainer ContrastContainerFromColor(Color col)
        {
            return ContrastContainer(new ColorContainer(col.A, col.R, col.G, col.B));
        }

        public ColorContainer ContrastContainer(ColorContainer iColor)
        {
            // A transparent container returns a container built from three zeros without reaching
            // ContrastColor.
            if (iColor.IsTransparentColor)
                return new ColorContainer(0, 0, 0);
            return ContainerFromColor(ContrastColor(ColorFromContainer(iColor)));
        }

        public Color ContrastColor(Color iColor)
        {
            // Equality compares all four channels, so other fully transparent colors still go
            // through the luminance test.
            if (iColor == Colors.Transparent)
                return Colors.Black;

            // Weighted brightness in 0..1: pure red (255,0,0) gives 0.299 and gets white, while
            // yellow (255,255,0) gives 0.886 and gets black.
            double luminance = (0.299 * iColor.R + 0.587 * iColor.G + 0.114 * iColor.B) / 255;

            // The input alpha is kept, so only the RGB channels change.
            if (luminance > 0.5)
                return Color.FromArgb(iColor.A, 0, 0, 0);
            else
                return Color.FromArgb(iColor.A, 255, 255, 255);
        }

      }
}
