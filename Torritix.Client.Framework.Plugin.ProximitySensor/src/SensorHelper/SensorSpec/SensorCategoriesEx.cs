/*
 * Holds the two fixed sensor IDs that InternalSensors looks up directly and excludes from its ToF
 * candidate search.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper.SensorSpec
{
    internal static class SensorCategoriesEx
    {
        public static readonly Guid ToFBasedBiometricSensorGuid = new Guid("D3557FC2C9FF403FBC155D1A6A06CE32");
        public static readonly Guid CameraBasedBiometricSensorGuid = new Guid("EB019CD6822749158D2460C414B79815");
    }
}
