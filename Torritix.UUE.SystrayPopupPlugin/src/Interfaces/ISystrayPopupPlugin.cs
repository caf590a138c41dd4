using Torritix.Client.Framework.Common;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.Systray.Interfaces;
using System;
using Torritix.UUE.CoreCommon.Common.Configuration;
using Torritix.UUE.CoreCommon.Notification.Models;
using static Torritix.UUE.CoreCommon.Notification.NotificationEnums;
using Torritix.UUE.SystrayPlugin.Core.Interfaces;

namespace Torritix.UUE.SystrayPopupPlugin.Interfaces
{/// <summary>
 /// ISystrayPopupPlugin class to Show Noise Form
 /// </summary>
    public interface ISystrayPopupPlugin
    {
        /// <summary>
        /// The Noise OSD Form Interface to display the Noise OSD Form.
        /// </summary>
        /// <param name="notificationId"></param>
        /// <param name="customNotification"></param>
        /// <param name="onScreenDisplayType"></param>
        /// <param name="IsClicked"></param>
        void ShowNoiseForm(Guid notificationId, string customNotification, OnScreenDisplayType? onScreenDisplayType, bool IsClicked);

        /// <summary>
        /// Closes the noise form
        /// </summary>
        /// <param name="IsClosePopup"></param>
        void CloseNoiseForm(bool IsClosePopup);

        /// <summary>
        /// Gets the Custom Popup Meta Data for updosd
        /// </summary>
        /// <param name="notificationId"></param>
        /// <param name="actionCenterNotificationModel"></param>
        /// <param name="onLookerDetectionSettings"></param>
        /// <param name="commonConfiguration"></param>
        /// <param name="customNotification"></param>
        /// <returns></returns>
        CustomPopupMetaData GetUPDCustomPopupMetaData(Guid notificationId, ActionCenterNotificationModel actionCenterNotificationModel, IOnLookerDetectionSettings onLookerDetectionSettings, ICommonConfiguration commonConfiguration, string customNotification);

        /// <summary>
        /// Gets the upd osdandscreeneffect visibility.
        /// </summary>
        /// <param name="onLookerDetectionSettings"></param>
        /// <param name="onlookerEvent"></param>
        /// <returns></returns>
        Torritix.UUE.CoreCommon.Notification.Models.UPDOSDModel UPDOSDandScreenEffectVisibility(IOnLookerDetectionSettings onLookerDetectionSettings, OnlookerEventType onlookerEvent);

        /// <summary>
        /// Gets the  Custom Popup Meta Data for privacy popup
        /// </summary>
        /// <param name="notificationId"></param>
        /// <param name="actionCenterNotificationModel"></param>
        /// <param name="customNotification"></param>
        /// <param name="onLookerDetectionSettings"></param>
        /// <param name="commonConfiguration"></param>
        /// <returns></returns>
        public CustomPopupMetaData GetPrivacyCustomPopupMetaData(Guid notificationId, ActionCenterNotificationModel actionCenterNotificationModel, string customNotification, IOnLookerDetectionSettings onLookerDetectionSettings, ICommonConfiguration commonConfiguration);

        /// <summary>
        /// Build ProtocolString
        /// </summary>
        /// <param name="parameters"></param>
        string BuildProtocolString(ProtocolParameters parameters);
    }
}
