using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.ProximitySensor
{
    /// <summary>
    /// What the onlooker-detection screen does when someone looks over the user's shoulder.
    /// </summary>
    public enum ODScreenEffect { NoEffect = 0, Blur, Textured, Dim_Screen, Corrupt_Screen, ClosedShutter }

    /// <summary>
    /// A presence sensor of the system.
    /// </summary>
    public class Sensor
    {
        public string Manufacturer { get; set; }
    }

    public partial class SystemInfo
    {
        public List<Sensor> Sensors { get; set; }
    }
}
