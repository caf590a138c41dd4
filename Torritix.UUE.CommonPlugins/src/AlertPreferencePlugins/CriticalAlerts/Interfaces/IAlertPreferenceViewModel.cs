namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.CriticalAlerts.Interfaces
{
    using System.Windows;
    using System.Windows.Input;
    using Torritix.UUE.UICommon.Attributes;

    /// <summary>
    /// Interface for the alert preference view model.
    /// </summary>
    [ViewModelLocator(PluginId = "{45522E5D-8129-43A0-BFD5-162444B42B1C}")]
    public interface IAlertPreferenceViewModel
    {
        /// <summary>
        /// Gets a command to launch the Windows settings Notifications page.
        /// </summary>
        ICommand OpenNotificationCommand { get; }

        /// <summary>
        /// Gets a command to restore the missed alerts.
        /// </summary>
        ICommand RestoreCommand { get; }

        /// <summary>
        /// Gets or sets the visibility state of the critical alerts control.
        /// </summary>
        Visibility CriticalAlertsVisibility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Critical Alerts control is expanded.
        /// </summary>
        bool IsCriticalAlertsExpanded { get; set; }
    }
}
