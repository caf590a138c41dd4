/*
 * Gathers string constants for the presence detection plugin: its plugin name, setting names under
 * the IProximitySensor prefix, and one message text. All members are compile-time constants, so
 * their values are copied into every assembly that references them, and changing a value needs
 * those assemblies rebuilt. Most names share the prefix, and the two exceptions are marked below.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.PresenceDetection;

/// <summary>
/// Class that contains plugin constants for PresenceDetection.
/// </summary>
[ExcludeFromCodeCoverage]
public class SettingsNameConstants
{
    /// <summary>
    /// Plugin PresenceDetection
    /// </summary>
    public const string PRESENCE_DETECTION_PLUGIN_NAME = "PresenceDetection";

    public const string SENSOR_CATEGORY = "IProximitySensor.SensorCategory";

    public const string WALK_AWAY_LOCK_SETTINGS = "IProximitySensor.WalkAwayLock";

    public const string WALK_AWAY_LOCK_TIMER = "IProximitySensor.WalkAwayLockTimer";

    public const string WALK_AWAY_LOCK_SNOOZE_TIMER = "IProximitySensor.SnoozeTimer";

    public const string LOOK_AWAY_DETECT_SETTINGS = "IProximitySensor.LookAwayDetect";

    public const string WAKE_ON_APPROACH = "IProximitySensor.WakeOnApproach";

    public const string ONLOOKER_DETECT = "IProximitySensor.OnlookerDetection";

    public const string OD_PROMPT = "IProximitySensor.ODPrompt";

    public const string OD_NOTIFICATION = "IProximitySensor.ODNotification";

    public const string OD_NOTIFICATION_FREQUENT = "IProximitySensor.ODNotificationFrequent";

    public const string OD_SNOOZE_TIMER = "IProximitySensor.ODSnoozeTimer";

    public const string SCREEN_EFFECT = "IProximitySensor.ODScreenEffect";

    /// <summary>
    /// Unlike the other setting names, this one uses the PresenceDetection prefix instead of
    /// IProximitySensor.
    /// </summary>
    public const string ODScreenEffectSettingName = "PresenceDetection.ODScreenEffect";

    /// <summary>
    /// A message text, not a setting name.
    /// </summary>
    public const string ResultSuccessMessage = "results of change request, success";

    public const string ENABLE_WITH_EXTERNAL_MONITOR = "IProximitySensor.EnableWithExternalMonitor";

    public const string CAMERA_BASED_DETECTION = "IProximitySensor.CameraBasedDetection";
}
