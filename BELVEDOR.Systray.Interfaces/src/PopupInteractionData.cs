using Microsoft;
using System;
using System.Collections.Generic;

namespace BELVEDOR.Systray.Interfaces;

/// <summary>
/// A data object providing information about a click interaction with custom toast widget
/// </summary>
public sealed class PopupInteractionData
{
    /// <summary>
    /// Notification unique ID
    /// </summary>
    public Guid NotificationId { get; }

    /// <summary>
    /// Activation data is the name value pair provided as argument in clicked button of custom popup
    /// If any data is passed from popup window in key value pair format, host will convert it into Activation data
    /// </summary>
    public Dictionary<string, string> ActivationData { get; set; } = new();

    /// <summary>
    /// A constructor for creating a <see cref="PopupInteractionData"/> object 
    /// </summary>
    /// <param name="notificationId">notificationId is a unique string provided in
    /// <see cref="ICustomPopupPlugin.NewPopup"/> call</param>
    public PopupInteractionData(Guid notificationId)
    {
        // Guid.Empty is rejected because the id must match the unique id handed to the plugin in
        // NewPopup.
        if (notificationId == System.Guid.Empty)
        {
            throw new ArgumentException("notificationId cannot be empty", nameof(notificationId));
        }
        // NotificationId has no setter, while ActivationData is settable and starts as an empty
        // dictionary, never null unless reassigned.
        NotificationId = notificationId;
    }
}
