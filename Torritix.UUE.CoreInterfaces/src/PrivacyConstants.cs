/*
 * Defines the string keys for enabling camera, microphone and safe-screen privacy notifications,
 * and a key for the privacy state.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreInterfaces;

[ExcludeFromCodeCoverage]
public static class PrivacyConstants
{
    public const string PrivacyEnableCameraPrivacyNotifications = "IPrivacy.CameraPrivacyNotifications";

    public const string PrivacyEnableMicPrivacyNotifications = "IPrivacy.MicPrivacyNotifications";

    public const string PrivacyEnableSafeScreenPrivacyNotifications = "IPrivacy.SafeScreenPrivacyNotifications";

    public const string PrivacyState = "IPrivacy.State";
}
