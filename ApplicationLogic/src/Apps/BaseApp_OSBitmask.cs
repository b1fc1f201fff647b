using System.Runtime.InteropServices;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class BaseApp_OSBitmask
    {

        /// <summary>
        /// Values are single bits so Win and Linux can be combined; None (0) marks an app that runs
        /// nowhere.
        /// </summary>
        [Flags]
        public enum OSBitmask
        {
            None = 0x00,
            Win = 0x01,
            Linux = 0x02
        }

        /// <summary>
        /// Flagged: Win = 1, Linux = 2
        /// </summary>
        public OSBitmask OS_Bitmask { get; set; } = OSBitmask.Win | OSBitmask.Linux;

        /// <summary>
        /// For ui display: Win; Linux or Win, Linux
        /// </summary>
        public string DisplayString => OS_Bitmask.ToString();

        public BaseApp_OSBitmask()
        {
        }

        /// <summary>
        /// The sorted dictionary yields Win before Linux because it orders by the enum's numeric
        /// value.
        /// </summary>
        public SortedDictionary<OSBitmask, bool> GetCurrentBitDict()
        {
            return new()
            {
                { OSBitmask.Win, IsCompatible(OSPlatform.Windows) },
                { OSBitmask.Linux, IsCompatible(OSPlatform.Linux) }
            };
        }

        /// <summary>
        /// True = Compatible
        /// False = Not Compatible
        /// </summary>
        /// <param name="requiredOS"></param>
        /// <returns></returns>
        public bool IsCompatible(OSPlatform requiredOS)
        {
            //If not set at all, app is not compatible anywhere
            if (OS_Bitmask == OSBitmask.None)
            {
                return false;
            }

            // OSPlatform values are compared by name, so any platform other than Windows or Linux
            // falls through to false.
            if (requiredOS == OSPlatform.Windows)
            {
                // Masks out the Win bit, so Win | Linux (3) is compatible here too.
                return (OS_Bitmask & OSBitmask.Win) == OSBitmask.Win;
            }
            else if (requiredOS == OSPlatform.Linux)
            {
                return (OS_Bitmask & OSBitmask.Linux) == OSBitmask.Linux;
            }

            return false;
        }
    }
}
