using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Microsoft.Win32.SafeHandles;
using BELVEDOR.ThickClient.PreferencesPlugin.Interfaces;

/// <summary>
/// Plugin interface definition
/// </summary>
namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Interface for BELVEDOR Preferences plugin.
    /// </summary>		
    public interface IBelvedorPreferencesPlugin : IFrameworkPlugin, IConsolePagePlugin, IConsolePluginSupportsActivations, IConsoleStartStopPlugin
    {
        /// <summary>
        /// Gets an instance of the IPrivacyHtmlStorage.
        /// </summary>
        IPrivacyHtmlStorage PrivacyHtmlStorage { get; }

        /// <summary>
        /// Gets an instance of the ITelemetryService.
        /// </summary>
        ITelemetryService TelemetryService { get; }

        /// <summary>
        /// Gets an instance of the ITelemetryConsent.
        /// </summary>
        ITelemetryConsentService TelemetryConsentService { get; }

        /// <summary>
        /// Gets an instance of the <see cref="IDispatcherWrapper"/>.
        /// </summary>
        IDispatcherWrapper DispatcherWrapper { get; }

        /// <summary>
        /// Gets the notification preference service.
        /// </summary>
        INotificationPreferenceService NotificationPreferenceService { get; }
    }
}
