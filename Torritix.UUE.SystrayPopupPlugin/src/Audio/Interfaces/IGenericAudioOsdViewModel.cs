/*
 * Exposes the description text of an audio on-screen display; GenericAudioOsdViewModel implements
 * it with a plain field whose setter raises no change notification.
 */
namespace Torritix.UUE.SystrayPopupPlugin.Audio.Interfaces
{
    using global::Torritix.UUE.CoreCommon.Notification.Models;
    using static global::Torritix.UUE.CoreCommon.Notification.NotificationEnums;
    using global::Torritix.UUE.SystrayPopupPlugin.Model;
    using BELVEDOR.Systray.Interfaces;

    /// <summary>
    /// IGenericAudioOsdViewModel interface.
    /// </summary>
    public interface IGenericAudioOsdViewModel
    {
        string NotificationDescription { get; set; }
    }
}
