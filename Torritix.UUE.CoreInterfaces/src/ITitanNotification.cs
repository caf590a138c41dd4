using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using BELVEDOR.Manager.Interfaces;

namespace Torritix.UUE.CoreInterfaces;

/// <summary>
/// Notification and popup contract for plugins. Each operation has an all-SIDs form and a
/// single-SID form. The Guid returned by a New call identifies that notification in later Update
/// and Remove calls.
/// </summary>
public interface ITitanNotification : IFrameworkPlugin
{
    /// <summary>
    /// Create a new notification using the notificationBodyContent with the NotificationDuration in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The Plugin Id creating this notification.</param>
    /// <param name="localeBodyParameters">The LocaleBodyParameters for this notification</param>
    /// <param name="notificationDuration">The duration time for this notification</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>The unique id of the notification.</returns>
    Task<Guid> NewNotificationForAllSids(Guid pluginId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new notification using the notificationBodyContent with the NotificationDuration in the current SID.
    /// </summary>
    /// <param name="pluginId">The Plugin Id creating this notification.</param>
    /// <param name="localeBodyParameters">The LocaleBodyParameters for this notification</param>
    /// <param name="notificationDuration">The duration time for this notification</param>
    /// <param name="sid">The sid whose UI should display the notification. If null, the notification will display in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>The unique id of the notification.</returns>
    Task<Guid> NewNotification(Guid pluginId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new notification with buttons using the LocaleNewNotificationWithButtonsParameters with 
    ///  the NotificationDuration in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The Plugin Id creating this notification.</param>
    /// <param name="localeNewNotificationWithButtonsParameters">The LocaleNewNotificationWithButtonsParameters for this notification</param>
    /// <param name="notificationDuration">The duration time for this notification</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>The unique id of the notification.</returns>
    Task<Guid> NewNotificationWithButtonsForAllSids(Guid pluginId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken);

    /// <summary>
    ///  Create a new notification with buttons using the LocaleNewNotificationWithButtonsParameters 
    ///  the NotificationDuration in the current SID.
    /// </summary>
    /// <param name="pluginId">The Plugin Id creating this notification.</param>
    /// <param name="localeNewNotificationWithButtonsParameters">The LocaleNewNotificationWithButtonsParameters for this notification</param>
    /// <param name="notificationDuration">The duration time for this notification</param>
    /// <param name="sid">The sid whose UI should display the notification. If null, the notification will display in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>The unique id of the notification.</returns>
    Task<Guid> NewNotificationWithButtons(Guid pluginId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new notification with progress bar using the 
    /// LocaleNewProgressBarParameters with the NotificationDuration in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The Plugin Id creating this notification.</param>
    /// <param name="localeNewProgressBarParameters">The LocaleNewProgressBarParameters for this notification</param>
    /// <param name="notificationDuration">The duration time for this notification</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>The unique id of the notification.</returns>
    Task<Guid> NewProgressBarNotificationForAllSids(Guid pluginId, LocaleNewProgressBarParameters localeNewProgressBarParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new notification with progress bar using the LocaleNewProgressBarParameters 
    /// with the NotificationDuration in the current SID.
    /// </summary>
    /// <param name="pluginId">The Plugin Id creating this notification.</param>
    /// <param name="localeNewProgressBarParameters">The LocaleNewProgressBarParameters for this notification</param>
    /// <param name="notificationDuration">The duration time for this notification</param>
    /// <param name="sid">The sid whose UI should display the notification. If null, the notification will display in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>The unique id of the notification.</returns>
    Task<Guid> NewProgressBarNotification(Guid pluginId, LocaleNewProgressBarParameters localeNewProgressBarParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new notification with progress bar and buttons using the 
    /// LocaleNewProgressBarWithButtonsParameters with the NotificationDuration in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The Plugin Id creating this notification.</param>
    /// <param name="localeNewProgressBarWithButtonsParameters">
    /// The LocaleNewProgressBarWithButtonsParameters for this notification</param>
    /// <param name="notificationDuration">The duration time for this notification</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>The unique id of the notification.</returns>
    Task<Guid> NewProgressBarNotificationWithButtonsForAllSids(Guid pluginId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new notification with progress bar and buttons using the 
    /// LocaleNewProgressBarWithButtonsParameters with the NotificationDuration in the current SID.
    /// </summary>
    /// <param name="pluginId">The Plugin Id creating this notification.</param>
    /// <param name="localeNewProgressBarWithButtonsParameters">The 
    /// LocaleNewProgressBarWithButtonsParameters for this notification</param>
    /// <param name="notificationDuration">The duration time for this notification</param>
    /// <param name="sid">The sid whose UI should display the notification. If null, the notification will display in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>The unique id of the notification.</returns>
    Task<Guid> NewProgressBarNotificationWithButtons(Guid pluginId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Updates an notification with progress bar using the LocaleUpdateProgressBarParameters 
    /// with the NotificationDuration in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The plugin Id of the Utility making the request.</param>
    /// <param name="notificationId">The Id of the notification to be updated.</param>
    /// <param name="localeUpdateProgressBarParameters">The LocaleUpdateProgressBarParameters for this notification</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    Task UpdateProgressBarNotificationForAllSids(Guid pluginId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters, CancellationToken cancellationToken);

    /// <summary>
    /// Updates an notification with progress bar using the LocaleUpdateProgressBarParameters with 
    /// the NotificationDuration in the current SID.
    /// </summary>
    /// <param name="pluginId">The plugin Id of the Utility making the request.</param>
    /// <param name="notificationId">The Id of the notification to be updated.</param>
    /// <param name="localeUpdateProgressBarParameters">The LocaleUpdateProgressBarParameters for this notification</param>
    /// <param name="sid">The sid whose UI should display the notification. 
    /// If null, the notification will display in all active UIs</param>    
    /// <param name="cancellationToken">Cancellation Token</param>
    Task UpdateProgressBarNotification(Guid pluginId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Remove notification in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The plugin Id of the Utility making the request.</param>
    /// <param name="notificationId">The Id of the notification to be removed.</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    Task RemoveNotificationForAllSids(Guid pluginId, Guid notificationId, CancellationToken cancellationToken);

    /// <summary>
    /// Remove notification from the SID.
    /// </summary>
    /// <param name="pluginId">The plugin Id of the Utility making the request.</param>
    /// <param name="notificationId">The Id of the notification to be removed.</param>
    /// <param name="sid">The sid whose UI should display the notification. If null, the notification will display in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    Task RemoveNotification(Guid pluginId, Guid notificationId, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new Notification on Meta Data for Setting, Navigation and Automatic with the NotificationDuration 
    /// in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which requesting UtilityNotification.NewNotification action.</param>
    /// <param name="localeNewNotificationFromMetaData">The Notification Body Content for the Notification from Meta Data.</param>
    /// <param name="notificationDuration">Duration for the notification to show.</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>Returns the NotificationId</returns>
    Task<Guid> NewNotificationFromMetaDataForAllSids(Guid pluginId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData, NotificationDuration notificationDuration, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new Notification on Meta Data for Setting, Navigation and Automatic with the NotificationDuration 
    /// in the current SID.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which requesting UtilityNotification.NewNotification action.</param>
    /// <param name="localeNewNotificationFromMetaData">The Notification Body Content for the Notification from Meta Data.</param>
    /// <param name="notificationDuration">Duration for the notification to show.</param>
    /// <param name="sid">The sid whose UI should display the notification. 
    /// If null, the notification will display in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>Returns the NotificationId</returns>
    Task<Guid> NewNotificationFromMetaData(Guid pluginId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Update an Notification on Meta Data for Setting with the NotificationDuration in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which requesting UtilityNotification.NewNotification action.</param>
    /// <param name="notificationId">Notification to be updated.</param>
    /// <param name="localeUpdateNotificationFromMetaData">The Notification Body Content for the Notification from Meta Data.</param>
    /// <param name="cancellationToken">Cancellation Token</param>    
    Task UpdateNotificationFromMetaDataForAllSids(Guid pluginId, Guid notificationId, LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, CancellationToken cancellationToken);

    /// <summary>
    /// Update an Notification on Meta Data for Setting with the NotificationDuration in the current SID.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which requesting UtilityNotification.NewNotification action.</param>
    /// <param name="notificationId">Notification to be updated.</param>
    /// <param name="localeUpdateNotificationFromMetaData">The Notification Body Content for the Notification from Meta Data.</param>
    /// <param name="sid">The sid whose UI should display the notification. 
    /// If null, the notification will display in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>    
    Task UpdateNotificationFromMetaData(Guid pluginId, Guid notificationId, LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new Notification on Plugin with the Duration in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which requesting UtilityNotification.NewNotification action.</param>
    /// <param name="sysTrayPluginId">SystrayPlugin Id.</param>
    /// <param name="customNotification">The Plugin Notification Body Content for the Plugin notification.</param>
    /// <param name="notificationDuration">Duration for the notification to show.</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>Returns the NotificationId</returns>
    Task<Guid> NewCustomNotificationForAllSids(Guid pluginId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, CancellationToken cancellationToken);

    /// <summary>
    /// Create a new Notification on Plugin with the Duration in the current SID.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which UtilityNotification.NewNotification action.</param>
    /// <param name="sysTrayPluginId">SystrayPlugin Id.</param>
    /// <param name="customNotification">The Plugin Notification Body Content for the Plugin notification.</param>
    /// <param name="notificationDuration">Duration for the notification to show.</param>
    /// <param name="sid">The sid whose UI should display the notification. 
    /// If null, the notification will display in all active UIs</param>    
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>Returns the NotificationId</returns>
    Task<Guid> NewCustomNotification(Guid pluginId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// Update an Notification on Plugin with the Duration in all the SIDs.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which requesting UtilityNotification.NewNotification action.</param>
    /// <param name="notificationId">Notification to be updated.</param>
    /// <param name="sysTrayPluginId">SystrayPlugin Id.</param>
    /// <param name="customNotification">The Plugin Notification Body Content for the Plugin notification.</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    Task UpdateCustomNotificationForAllSids(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification, CancellationToken cancellationToken);

    /// <summary>
    /// Update an Notification on Plugin with the Duration in the current SID.
    /// </summary>
    /// <remarks>The plugins are completely responsible for updating their UX and any associated
    /// Systray UX whenever an update is requested on a notification that the plugin owns.  When getting requests to update
    /// system tray notifications from Utilities on behalf of DM, this mechanism informs the Systray Notification handler that it
    /// should update its UI.</remarks>
    /// <param name="pluginId">The Plugin Id which UtilityNotification.NewNotification action.</param>
    /// <param name="notificationId">Notification to be updated.</param>
    /// <param name="sysTrayPluginId">SystrayPlugin Id.</param>
    /// <param name="customNotification">The Plugin Notification Body Content for the Plugin notification.</param>
    /// <param name="sid">The sid whose UI should display the notification. 
    /// If null, the notification will display in all active UIs</param>  
    /// <param name="cancellationToken">Cancellation Token</param>
    Task UpdateCustomNotification(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification, string sid, CancellationToken cancellationToken);

    /// <summary>
    /// This method is called by Plugins to cause a popup to be displayed in systray.  This should only happen
    /// when the user has not clicked on a notification to cause the popup to show.  This happens under certain
    /// circumstances when the system needs to display a notification to the user for some high-priority reason,
    /// e.g. outage.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which need to display the popup.</param>
    /// <param name="sysTrayPluginId">SystrayPlugin Id.</param>
    /// <param name="customNotification">The Plugin Notification Body Content for the Plugin notification.</param>
    /// <param name="notificationDuration">The time this notification should be on the screen.</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns></returns>
    Task<Guid> NewCustomPopupForAllSids(Guid pluginId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, CancellationToken cancellationToken);
    /// <summary>
    /// This method is called by Plugins to cause a popup to be displayed in systray.  This should only happen
    /// when the user has not clicked on a notification to cause the popup to show.  This happens under certain
    /// circumstances when the system needs to display a notification to the user for some high-priority reason,
    /// e.g. outage.
    /// </summary>
    /// <param name="pluginId">The Plugin Id which need to display the popup.</param>
    /// <param name="sysTrayPluginId">SystrayPlugin Id.</param>
    /// <param name="customNotification">The Plugin Notification Body Content for the Plugin notification.</param>
    /// <param name="notificationDuration">The time this notification should be on the screen.</param>
    /// <param name="sid">The sid whose UI should display the notification. 
    /// If null, the notification will display in all active UIs</param>    
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns></returns>
    Task<Guid> NewCustomPopup(Guid pluginId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);
    /// <summary>
    /// Update a popup notification.
    /// </summary>
    /// <param name="pluginId">The pluginId of the Utility making the request.</param>
    /// <param name="notificationId">The notification Id for the notification to be updated.</param>
    /// <param name="sysTrayPluginId">SystrayPlugin Id.</param>
    /// <param name="customNotification">The LocaleNotificationParameters for this notification popup</param>    
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns></returns>
    Task UpdateCustomPopupForAllSids(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification, CancellationToken cancellationToken);
    /// <summary>
    /// Update a popup notification.
    /// </summary>
    /// <param name="pluginId">The pluginId of the Utility making the request.</param>
    /// <param name="notificationId">The notification Id for the notification to be updated.</param>
    /// <param name="sysTrayPluginId">SystrayPlugin Id.</param>
    /// <param name="customNotification">The LocaleNotificationParameters for this notification popup</param>
    /// <param name="sid">The sid whose UI should update the notification popup. 
    /// If null, the popup notification will update in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns></returns>
    Task UpdateCustomPopup(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification, string sid, CancellationToken cancellationToken);
    /// <summary>
    /// Removes the popup notification.
    /// </summary>
    /// <param name="pluginId">The pluginId of the Utility making the request.</param>
    /// <param name="notificationId">The notification Id for the notification to be Removed.</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    Task RemoveCustomPopupForAllSids(Guid pluginId, Guid notificationId, CancellationToken cancellationToken);
    /// <summary>
    /// Removes the popup notification.
    /// </summary>
    /// <param name="pluginId">The pluginId of the Utility making the request.</param>
    /// <param name="notificationId">The notification Id for the notification to be Removed.</param>
    /// <param name="sid">The sid whose UI should remove the notification popup. If null, the popup notification will remove in all active UIs</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    Task RemoveCustomPopup(Guid pluginId, Guid notificationId, string sid, CancellationToken cancellationToken);
}
