using System.Windows;
using Microsoft;

namespace BELVEDOR.Systray.Interfaces;

/// <summary>
/// Location for the popup, if any option is passed other than Default and Center it will consider as default
/// </summary>
public enum PopupLocation
{
    Default,
    Center
}

/// <summary>
/// Metadata for the custom popup
/// </summary>
public sealed class CustomPopupMetaData
{
    public CustomPopupMetaData(string title, UIElement customContent)
    {
        // Title must be non-null and non-empty, and content non-null; the constructor throws
        // before any property is set, so a built instance always has both.
        Requires.NotNullOrEmpty(title, nameof(title));
        Requires.NotNull(customContent, nameof(customContent));

        Title = title;
        CustomContent = customContent;
    }

    /// <summary>
    /// Title for the custom popup
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// WPF element that is populated in the custom popup
    /// </summary>
    public UIElement CustomContent { get; }

    /// <summary>
    /// Determines whether a close button should be displayed in the notification. When user clicks on this button, no interaction is provided to plugin
    /// </summary>
    public bool ShowCloseButton { get; set; } = true;

    /// <summary>
    /// The Timeout value for notification before it is closed if StayOpen is false
    /// </summary>
    public int TimeoutValue { get; set; } = 15;

    /// <summary>
    /// True to stay open the notification, false to hide the notification after timeout value
    /// </summary>
    public bool StayOpen { get; set; } = true;

    /// <summary>
    /// Any value other than Center is treated as Default when placing the popup.
    /// </summary>
    public PopupLocation PopupLocation { get; set; } = PopupLocation.Default;
}
