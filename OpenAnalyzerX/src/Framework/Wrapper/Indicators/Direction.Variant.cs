/*
 * Four directions in clockwise order, numbered 0 to 3 by default.
 */
using Framework.Utility;

namespace Framework.Wrapper.Indicators {
    public enum Direction { Up, Right, Down, Left }
}
