using System;

namespace NordaRa.Settings
{
    /// <summary>
    /// Feature file (features/&lt;name&gt;.xml); no feature switch is read by the program.
    /// </summary>
    [Serializable()]
    public class FeatureSettings
    {
    }
}
