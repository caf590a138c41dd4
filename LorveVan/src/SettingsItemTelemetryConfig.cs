/*
 * A fixed allow-list of setting names that may be reported in telemetry; IsAllowedSetting checks a
 * name against it.
 */
using System;
using System.Collections.Generic;

namespace LorveVan
{
    public static class SettingsItemTelemetryConfig
    {
        public static bool IsAllowedSetting(string settingName)
        {
            // Matching is exact and case-sensitive under the default HashSet comparer, and a null
            // name returns false.
            return _AllowedSettings.Contains(settingName);
        }

        // List of settings allowed for telemetry
        private static readonly HashSet<string> _AllowedSettings = new HashSet<string>
        {
            "IHapticTouchpad.State",
            "IHapticTouchpad.IntensityLevel",
            "IProximitySensor.ExternalSensorConnected"
        };
    }

}
