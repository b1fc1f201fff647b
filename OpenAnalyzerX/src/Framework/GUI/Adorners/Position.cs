/*
 * Names nine placements: outside or inside each of four sides, or the center.
 */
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
