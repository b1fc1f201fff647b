/*
 * Four directions listed clockwise from Up, implicitly numbered 0 through 3.
 */
namespace Framework.Wrapper.Indicators
{
    public enum Direction
    {
        Up,
        Right,
        Down,
        Left
    }
}
