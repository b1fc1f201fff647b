namespace NordaRa
{
    /// <summary>
    /// Held by the start classes; no member of it is read.
    /// </summary>
    public class SystemInfo
    {
    }
}
