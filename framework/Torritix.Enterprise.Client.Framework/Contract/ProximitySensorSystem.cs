using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.ProximitySensor
{
    /// <summary>
    /// What the onlooker-detection screen does when someone looks over the user's shoulder.
    /// </summary>
    public enum ODScreenEffect { NoEffect = 0, Blur, Textured, Dim_Screen, Corrupt_Screen, ClosedShutter, No_Effect, None, BlurScreen, Privacy, SafeScreen, ScreenSafe, SetSafe, SetSafeScreen }

    /// <summary>
    /// A presence sensor of the system.
    /// </summary>
    public class SensorInfo
    {
        public string Manufacturer { get; set; }
        public bool IsExternal { get; set; }
        public SensorType SensorType { get; set; }
    }

    public partial class SystemInfo
    {
        public List<SensorInfo> Sensors { get; set; }
        public System.Version IPFVersion { get; set; }
        public System.Version ICSTVersion { get; set; }
    }
}
