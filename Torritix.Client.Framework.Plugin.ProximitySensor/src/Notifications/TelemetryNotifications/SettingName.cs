/*
 * Telemetry setting names, with OD as 0 and LAD as 1.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications
{
    public enum SettingName
    {
        OD, LAD
    }
}
