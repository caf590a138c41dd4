/*
 * Actions a presence-detection toast can report; Close is the zero default.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications
{
    public enum PresenceDetectionToastAction
    {
        Close, ApplyScreenEffect, Snooze, KeepDetection, Gear,OnlookerNBCPActiveState,AdaptiveDimmingNBCPActiveState
    }
}
