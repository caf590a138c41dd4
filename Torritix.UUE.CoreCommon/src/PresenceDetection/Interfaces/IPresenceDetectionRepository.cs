/*
 * Declares read-only presence detection capability flags and the sensor type. Only the two calls,
 * one to reinitialize and one to record onboarding status, change anything.
 */
namespace Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;

public interface IPresenceDetectionRepository
{
    string UpdSensorType { get; }
    bool IsExternalWebCamConnectedOnAdl { get; }
    bool IsShownCameraBasedOption { get; }
    bool IsSupportCameraBased { get; }
    bool IsShownExternalMonitorOption { get; }
    bool IsSupportCameraVision { get; }
    bool IsSupportOnlookerDetect { get; }
    bool IsWindowsHelloFaceEnrolled { get; }
    bool IsExternalSensorConnected { get; }

    void ReInitialize();
    void SetOnboardingCompleted(bool status);
}
