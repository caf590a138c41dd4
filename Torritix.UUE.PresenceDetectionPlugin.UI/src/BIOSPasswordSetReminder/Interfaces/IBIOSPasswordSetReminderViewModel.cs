using CommunityToolkit.Mvvm.Input;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.Interfaces
{
    /// <summary>
    /// Exposes only the OK command; the reminder text comes from localized resources, not from the
    /// view model.
    /// </summary>
    public interface IBIOSPasswordSetReminderViewModel
    {
        /// <summary>
        /// This command is used to handle clicking on the ok button
        /// </summary>
        IRelayCommand OkButtonCommand { get; set; }
    }
}
