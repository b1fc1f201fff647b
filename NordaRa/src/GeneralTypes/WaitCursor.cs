namespace NordaRa.GeneralTypes
{
    /// <summary>
    /// The program's wait cursor: the animated cursor file (Wait.ani) the UI shows while busy.
    /// </summary>
    public class WaitCursor
    {
        public string CursorFile { get; }

        public WaitCursor(string psCursorFile)
        {
            CursorFile = psCursorFile;
        }
    }
}
