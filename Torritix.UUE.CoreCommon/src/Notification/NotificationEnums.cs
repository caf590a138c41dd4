/*
 * Nested enums name the onlooker event kinds, the on-screen display types and whether the display,
 * the screen effect or both are shown; they hold no logic.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Notification;

/// <summary>
/// Enum groups for presence-detection on-screen display.
/// </summary>
[ExcludeFromCodeCoverage]
public class NotificationEnums
{
    public enum OnlookerEventType
    {
        Single,
        Frequent,
        OnlookerDetectedSub,
        OnlookerDetectedFrequentSub
    }

    public enum OnScreenDisplayType
    {
        None,
        OdFrequent,
        OdPrompt,
        OdNotification,
        OdSnooze,
        Unknown,
        PrivacyAlert,
        PopupPrompt,
        Panel,
        TrackSnooze,
        GenericReminderToaster,
        GenericReminderFrequentToaster,
        CriticalReminderFrequentToaster
    }

    /// <summary>
    /// Values work as bit flags: 3 equals ScreenEffectOnly (1) combined with OSDOnly (2).
    /// </summary>
    public enum OSDandScreenEffectVisibility
    {
        NoOSDandScreenEffect = 0,
        ScreenEffectOnly = 1,
        OSDOnly = 2,
        BothOSDandScreenEffect = 3,
        /// <summary>
        /// These three names are aliases that share the values above, so either name compares
        /// equal.
        /// </summary>
        ScreenEffect = ScreenEffectOnly,
        OSD = OSDOnly,
        Both = BothOSDandScreenEffect,
        /// <summary>
        /// -1 has every bit set, so bitwise tests against 1 or 2 also match Unknown.
        /// </summary>
        Unknown = -1,
    }
}
