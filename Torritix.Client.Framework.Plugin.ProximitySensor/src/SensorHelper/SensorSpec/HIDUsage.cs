/*
 * HID usage codes, kept as strings, for camera-based and ToF-based detection.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper.SensorSpec
{
    static class HIDUsage
    {
        public const string CameraBasedDetection  = "551";
        public const string ToFBasedDetection = "17";
    }
}
