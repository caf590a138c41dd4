/*
 * Sensor connection codes: Native aliases Internal at 0, External is 2.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper.SensorSpec
{
    static class ConnectionType
    {
        public const int Internal = 0;
        public const int Native = Internal;
        public const int External = 2;

    }
}
