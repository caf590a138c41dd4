using Torritix.UUE.CoreCommon.Notification.Models;

namespace Torritix.UUE.CoreCommon.Notification;

/// <summary>
/// SDK(TH) return specific toast Xml string, need to convert notification xml to single class.
/// </summary>
public interface INotificationConverter
{
    /// <summary>
    /// Takes the raw toast XML from the SDK and maps it to one model object.
    /// </summary>
    ActionCenterNotificationModel Convert(string notificationXml);
}
