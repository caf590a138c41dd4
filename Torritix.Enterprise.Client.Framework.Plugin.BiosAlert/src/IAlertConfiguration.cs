using Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message;
using System.Globalization;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert {
    /// <summary>
    /// Per-alert policy consulted by the host: enablement, broadcast, string override and
    /// notification style.
    /// </summary>
    public interface IAlertConfiguration {
        bool IsAlertEnabled(MessageBase alert);
        bool ShouldBroadcastAlert(MessageBase alert);
        /// <summary>
        /// Culture defaults to null; what null selects is decided by the implementation.
        /// </summary>
        string GetStringOverride(MessageBase alert, CultureInfo culture=null);
        NotificationType GetNotificationType(MessageBase alert);
    }















    /// <summary>
    /// Describes the notifications
    /// </summary>
    public enum NotificationType 
    { 
        /// <summary>
        /// Default notification type (ex when the notification is not supported by OSD)
        /// </summary>
        Default=0, 
        /// <summary>
        /// OSD names the alternative to Default, used when the alert is shown that way.
        /// </summary>
        OSD=1 }
}
