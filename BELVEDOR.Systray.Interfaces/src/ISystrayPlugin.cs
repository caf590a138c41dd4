using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using System;
using System.Globalization;

namespace BELVEDOR.Systray.Interfaces;

/// <summary>
/// Plugin that could be used to show custom notification to user
/// </summary>
public interface ICustomNotificationPlugin : ISystrayPlugin, IConsolePlugin, IFrameworkPlugin
{
    /// <summary>
    /// Plugin will be asked to create toast xml in response of this method
    /// </summary>
    /// <param name="notificationId">notificationId will be unque each time</param>
    /// <param name="customNotification">JSON payload can be in format sent by Torritix Notify(same as sent to Actions) or custom format</param>
    /// <param name="locale">Locale to use</param>
    /// <returns>xmlPayload and if there is any PH tag in toast xml it will be bind in bindValues.
    /// If xml is null or tag can not be replaced in ui then it will call fallback</returns>
    NewCustomNotificationResult NewCustomNotification(Guid notificationId, string customNotification, CultureInfo locale);

    /// <summary>
    /// Plugin will be asked to update toast xml in response of this method
    /// </summary>
    /// <param name="notificationId">notificationId will be same as new message and show</param>
    /// <param name="customNotification">JSON payload can be in format sent by Torritix Notify(same as sent to Actions) or custom format</param>
    /// <returns>xmlPayload and if there is any PH tag in toast xml it will be bind in bindValues.
    /// If xml is null or tag can not be replaced in ui then it will call fallback</returns>
    UpdateCustomNotificationResult UpdateCustomNotification(Guid notificationId, string customNotification);
}

/// <summary>
/// Plugin that could be used to show custom popup window to user 
/// </summary>
public interface ICustomPopupPlugin : ISystrayPlugin, IConsolePlugin, IFrameworkPlugin
{
    /// <summary>
    /// Host will ask plugin to create new popup window
    /// </summary>
    /// <param name="notificationId">Unique Id</param>
    /// <param name="customNotification">Json data</param>
    /// <returns><see cref="CustomPopupMetaData"/></returns>
    CustomPopupMetaData NewPopup(Guid notificationId, string customNotification);

    /// <summary>
    /// Host will ask plugin to update popup window
    /// </summary>
    /// <param name="notificationId">Unique Id</param>
    /// <param name="customNotification">Json data</param>
    /// <returns>Success (true) / Failed (false) result</returns>
    bool UpdatePopup(Guid notificationId, string customNotification);

    /// <summary>
    /// Host will raise this event only if custom popup window is opened and user clicks/closes the window
    /// </summary>
    event EventHandler<PopupInteractionData> PopupInteraction;

    /// <summary>
    /// If popup window is closed and user clicks on popup (pop-open) then Host will
    /// call this function on plugin and ask for set of activation data , this activation
    /// data will be used to pass to PntService then in BnPService IndexController
    /// inorder to complete baraction , mouse click action with system tray icon and
    /// ToastNotification action with Custom popup action
    /// </summary>
    /// <param name="notificationId">Unique Id</param>
    PopupInteractionData UserClosed(Guid notificationId);
}
