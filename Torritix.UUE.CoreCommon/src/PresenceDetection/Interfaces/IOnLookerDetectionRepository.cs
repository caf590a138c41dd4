/*
 * Declares onlooker snooze control, a screen-effect setting and support checks; StartOdSnooze
 * reports success, while StopOdSnooze does not.
 */
namespace Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;

public interface IOnLookerDetectionRepository
{
    bool StartOdSnooze();

    void StopOdSnooze();

    bool IsOdSnoozeEnabled { get; }

    bool IsSetSafeScreenSupported { get; }

    string ScreenEffect { get; set; }

    void ReInitialize();
}
