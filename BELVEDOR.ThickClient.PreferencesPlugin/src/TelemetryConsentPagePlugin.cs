/*
 * Provides the telemetry consent page that opens from the preferences area and loads and saves the
 * user's telemetry choices. On the first OnShown it builds a static container from the preferences
 * plugin's shared storage, consent service and dispatcher, plus the show plugin manager it was
 * given, with TelemetryConsentPageViewModel as the consent view model. OnActivated reloads the
 * stored preferences and OnDeactivated saves them; both do nothing until the container exists. The
 * header inserts the localized application name into a title format, and the PluginsLoadedEvent
 * subscription made in the constructor is removed in Dispose.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;
using BELVEDOR.Resources;
using System;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Telemetry Consent Preferences Plugin.
    /// </summary>
    [Plugin(id: PluginId,
            name: PluginName,
            Version = PluginVersion,
            Category = Category.thin_client_component)]
    [Publisher(Name = "SytaNix",
               Support = "Contact BELVEDOR Team")]
    [PluginRequires(Id = "{858910c4-72ca-4dec-8d73-bee7bd2b3346}")]

    public class TelemetryConsentPagePlugin : IConsolePagePlugin, IConsolePluginSupportsActivations, IThickClientPlugin, IDisposable
    {
        /// <summary>
        /// Id under which this page plugin registers; it is separate from the first-launch plugin's
        /// id.
        /// </summary>
        private const string PluginId = "{80B32010-684C-46AF-98B4-2AC5C1FED3C1}";
        private const string PluginName = "Privacy notice page plugin";
        private const string PluginVersion = "1.0";

        /// <summary>
        /// Instance of the TelemetryConsentPagePluginIoc.
        /// </summary>
        internal static readonly Ioc TelemetryConsentPagePluginIoc = new Ioc();

        /// <summary>
        /// Telemetry consent preference guid.
        /// </summary>
        internal static readonly Guid TelemetryPreferenceGuid = new Guid("{E458696A-82E3-4904-9391-784483F0B17E}");

        /// <summary>
        /// Gates OnActivated and OnDeactivated and keeps the static container from being configured
        /// twice.
        /// </summary>
        private bool _isConfigured = false;
        private bool _disposedValue;
        private readonly ILog _log;
        private readonly IConsole _console;
        private readonly IFormApplication _formApplication;
        private readonly IShowPluginManager _showPluginManager;
        private readonly string _applicationName;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="console">
        /// The console.
        /// </param>
        /// <param name="formApplication">
        /// The form application.
        /// </param>
        /// <param name="showPluginManager">
        /// The show plugin manager.
        /// </param>
        public TelemetryConsentPagePlugin(IConsole console, IFormApplication formApplication, IShowPluginManager showPluginManager)
        {
            _console = console;
            _log = console.CreateLog("TCPP");
            _formApplication = formApplication;
            _showPluginManager = showPluginManager;
            // Null when the localization manager, its resource manager or the key is missing;
            // string.Format then writes an empty string in place of the name.
            _applicationName = LocalizationManager.Instance?.ResourceManager?.GetString("ApplicationName", null);

            // Paired with the removal in Dispose.
            _formApplication.PluginsLoadedEvent += this._formApplication_PluginsLoadedEvent;

            _log.Info("TelemetryConsentPagePlugin - Constructed");
        }

        private void _formApplication_PluginsLoadedEvent(object sender, EventArgs e)
        {
        }

        /// <inheritdoc/>
        public string HeaderText => string.Format(BELVEDOR.Resources.Resources.Preferences_Title, this._applicationName);

        /// <inheritdoc/>
        public Type PageType => typeof(TelemetryConsentPage);

        /// <inheritdoc/>
        public void OnActivated()
        {
            // Checking _isConfigured first keeps GetService off the static Ioc before
            // configuration, because CommunityToolkit's Ioc throws in that case.
            ITelemetryConsentViewModel telemetryConsentViewModel = this._isConfigured ? TelemetryConsentPagePluginIoc.GetService<ITelemetryConsentViewModel>() : null;
            if (telemetryConsentViewModel == null)
            {
                return;
            }

            // Reloads on each activation so the page shows the stored preferences.
            telemetryConsentViewModel.GetTelemetryPreferences();
            _log.Trace($"Invoked {nameof(OnActivated)}, {nameof(telemetryConsentViewModel.GetTelemetryPreferences)} has been called");
        }

        /// <inheritdoc/>
        public void OnDeactivated()
        {
            // The same guard as in OnActivated, so leaving the page before it was ever shown saves
            // nothing.
            ITelemetryConsentViewModel telemetryConsentViewModel = this._isConfigured ? TelemetryConsentPagePluginIoc.GetService<ITelemetryConsentViewModel>() : null;
            if (telemetryConsentViewModel == null)
            {
                return;
            }

            // Save settings to file, If the user navigates away from the page
            telemetryConsentViewModel.SaveTelemetryPreferences();
            _log.Trace($"Invoked {nameof(OnDeactivated)}, {nameof(telemetryConsentViewModel.SaveTelemetryPreferences)} has been called");
        }

        /// <inheritdoc/>
        public void OnShown()
        {
            _log.Info("OnShown - Called");
            this.ConfigureServices();
        }

        /// <summary>
        /// Same pattern as the first-launch plugin, with the show plugin manager also registered
        /// and TelemetryConsentPageViewModel as the view model.
        /// </summary>
        private void ConfigureServices()
        {
            if (this._isConfigured)
            {
                return;
            }

            // The shared storage, consent service and dispatcher come from the preferences plugin
            // so this page works on its instances.
            var belvedorPreferencesPlugin = this._console.PluginManager.FindPluginByType<IBelvedorPreferencesPlugin>();

            TelemetryConsentPagePluginIoc.ConfigureServices(
                new ServiceCollection()
                .AddSingleton<IConsole>(this._console)
                .AddSingleton<ILog>(this._log)
                .AddSingleton<IShowPluginManager>(this._showPluginManager)
                .AddSingleton<IPrivacyHtmlStorage>(belvedorPreferencesPlugin.PrivacyHtmlStorage)
                .AddSingleton<ITelemetryConsentService>(belvedorPreferencesPlugin.TelemetryConsentService)
                .AddSingleton<IDispatcherWrapper>(belvedorPreferencesPlugin.DispatcherWrapper)
                .AddSingleton<ITelemetryConsentViewModel, TelemetryConsentPageViewModel>()
                .BuildServiceProvider());

            // Set only after the build succeeds, so a failed build is retried on the next OnShown.
            this._isConfigured = true;

            _log.Info("ConfigureServices - Called");
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call removes the event handler; later calls find _disposedValue set
            // and do nothing.
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    this._formApplication.PluginsLoadedEvent -= this._formApplication_PluginsLoadedEvent;
                }

                this._disposedValue = true;
            }
        }
    }
}
