/*
 * Holds fixed plugin identifiers, a lookup from toast friendly names to the plugin id each one
 * belongs to, and an XML notification template. Static initializers run in textual order, so the
 * dictionary reads the Guid fields after they are set and keeps their values as they were at type
 * initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Notification;

[ExcludeFromCodeCoverage]
public class NotificationConstants
{
    public static Guid SystrayPopupPluginId = new Guid("{E0982478-D657-45C5-9E8B-20FAFB2D9BDB}");
    public static Guid SystrayNotificationPluginId = new Guid("{4B49FF29-219B-4453-90AA-6C285EA83A30}");
    public static Guid PresenceDetectionPluginId = new Guid("{BF12973D-1DE0-47DE-B98A-ECA168E766DF}");
    public static Guid AudioPluginId = new Guid("{71332FD3-B409-4758-904A-5946CF2EE0E0}");
    public static Guid PowerPluginId = new Guid("{6882607A-630D-4F94-BE88-1251C1CBFD4D}");
    public static Guid NetworkPluginId = new Guid("{9DCB48F8-F63D-44DF-A316-8912DD1BC835}");
    public static Guid CollaborationPluginId = new Guid("{16C92F76-04E8-453F-B9F8-407DBC026F4D}");
    public static Guid HomePagePluginId = new Guid("{5FAB01BA-6169-4967-ABFE-92D8AD9B65F0}");
    /// <summary>
    /// Keys match by exact, case-sensitive string because the default comparer is used. One entry
    /// maps to Guid.Empty instead of a plugin field. The collection initializer calls Add, so a
    /// duplicate key here would throw during type initialization.
    /// </summary>
    public static readonly Dictionary<string, Guid> ToastFriendlyNameUiPluginIdDictionary = new()
    {
        // Add any new UUEAgent notifications here
        { "CTPDiscoverabilityToast", CollaborationPluginId },
        { "CollaborationTouchPadF4UnmuteMicrophoneWacNotification", CollaborationPluginId },
        { "CollaborationTouchPadF9UnlockCameraWacNotification", CollaborationPluginId },
        { "CollaborationTouchPadMultipleVoipCallsNotSupportWacNotification", CollaborationPluginId },
        { "BatteryExtenderChangeNotice", PowerPluginId },
        { "DynamicChargeModeChangeRequest", PowerPluginId },
        { "ProximityWOAEvent", PresenceDetectionPluginId },

        { "InAppFeedbackToast", Guid.Empty }
    }; 
    /// <summary>
    /// XML form of an ActionCenterNotificationModel in the framework toast namespace that sets only
    /// Contract, FriendlyName and AttributionText. The string is a const, not an interpolated
    /// string, so {SnoozeTime} stays as literal text until someone replaces it.
    /// </summary>
    public const string PresenceDetectionOverlayNotificationSnooze = "<?xml version=\"1.0\" encoding=\"utf-8\"?><ActionCenterNotificationModel xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://schemas.datacontract.org/2004/07/Torritix.Enterprise.Client.Framework.Contract.Toast\"><Contract>IProximitySensor</Contract><FriendlyName>PresenceDetectionOverlayNotificationSnooze</FriendlyName><AttributionText>{SnoozeTime}</AttributionText></ActionCenterNotificationModel>";
}
