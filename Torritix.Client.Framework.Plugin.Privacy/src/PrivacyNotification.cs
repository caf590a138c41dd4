/*
 * Declares a public enum of privacy categories and two internal enums naming toast texts and
 * status alerts for camera, microphone and safe-screen states.
 */
namespace RalveZa.Plugin.Privacy
{
  public enum PrivacyType
  {
    Microphone = 0,
    Camera = 1,
    PrivacyScreen = 2,
    SetPrivacyScreen = 3
  }
  
  
  /// <summary>
  /// Members take implicit values from 0 in declaration order, so inserting or reordering members
  /// renumbers them.
  /// </summary>
  internal enum ToastDescriptionIds
  {
    MicUnlocked,
    MicLocked,
    CameraUnlocked,
    CameraLocked,
    CameraLocked_Hint_Press_Again_For_UPD,
    SafeScreenOn,
    SafeScreenOff
  }

  internal enum PrivacyStatusAlertType
  {
    Privacy_CameraUnlocked,
    Privacy_CameraLocked,
    Privacy_MicUnlocked,
    Privacy_MicLocked,
    Privacy_SafeScreenOn,
    Privacy_SafeScreenOff
  }
}
