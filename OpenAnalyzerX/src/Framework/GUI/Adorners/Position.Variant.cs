/*
 * Nine placements: four sides outside a box, the same four inside, and the center.
 */
using System.Dynamic;
using System.Windows;
using System.Windows.Markup;

namespace Framework.GUI.Adorners {
    public enum Position {
        LeftOutside,
        RightOutside,
        UpOutside,
        DownOutside,
        LeftInside,
        RightInside,
        UpInside,
        DownInside,
        Center
    }
}
