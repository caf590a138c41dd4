/*
 * Holds one approved device-ID fragment as a four-character string.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper.SensorSpec
{
    static class DeviceID
    {
        
        public const string TorritixApprovedString = "413C";
    }
}
