/*
 * Hosts the takeover page that asks for telemetry consent on first launch;
 * BelvedorPreferencesPlugin finds it by id and queues it when the registry shows no confirmed
 * consent. On the first OnShown it fills its own static container with the privacy storage,
 * consent service and dispatcher taken from the preferences plugin, so both plugins work on the
 * same service instances. When the page is left, the consent view model saves the user's telemetry
 * preferences.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Linq;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Its id is the GUID BelvedorPreferencesPlugin looks up to queue this page on first launch.
    /// </summary>
    [Plugin(id: TelemetryConsentFirstLaunchPlugin.PluginId,
            name: TelemetryConsentFirstLaunchPlugin.PluginName,
            Version = TelemetryConsentFirstLaunchPlugin.PluginVersion,
            Category = Category.thin_client_component)]
    [Publisher(Name = "SytaNix",
               Support = "Contact BELVEDOR Team")]
    [PluginRequires(Id = "{858910c4-72ca-4dec-8d73-bee7bd2b3346}")]
    class TelemetryConsentFirstLaunchPlugin : IConsoleTakeoverPagePlugin, IConsolePluginSupportsActivations, IThickClientPlugin
    {
        /// <summary>
        /// BelvedorPreferencesPlugin looks up this exact GUID before queueing the page, so the two
        /// values must stay equal.
        /// </summary>
        private const string PluginId = "{9C0454AA-6B66-49A8-9AEE-33E8869923A2}";
        private const string PluginName = "Privacy notice first launch plugin";
        private const string PluginVersion = "1.0";

        /// <summary>
        /// Static, so every instance shares one container, and it is configured on the first
        /// OnShown.
        /// </summary>
        internal static readonly Ioc TelemetryConsentFirstLaunchPluginIoc = new Ioc();
        /// <summary>
        /// Set after the container is built, so later OnShown calls do not configure the static Ioc
        /// again.
        /// </summary>
        private bool _isConfigured = false;
        private readonly ILog _log;
        private readonly IConsole _console;

        public TelemetryConsentFirstLaunchPlugin(IConsole console)
        {
            _console = console;
            _log = console.CreateLog("TCFLP");
            _log.Info("TelemetryConsentFirstLaunchPlugin - Constructed");
        }

        public string HeaderText => BELVEDOR.Resources.Resources.PrivacyNoticeText;

        public Type PageType => typeof(TelemetryConsentFirstLaunch);

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
            // Returns the singleton TelemetryConsentFirstLaunchViewModel built by this plugin's
            // container.
            ITelemetryConsentViewModel telemetryConsentViewModel = TelemetryConsentFirstLaunchPluginIoc.GetService<ITelemetryConsentViewModel>();

            // Save settings to file, If the user navigates away from the page
            telemetryConsentViewModel?.SaveTelemetryPreferences();
        }

        public void OnShown()
        {
            _log.Info("OnShown - Called");
            this.ConfigureServices();
        }

        private void ConfigureServices()
        {
            if (this._isConfigured)
            {
                return;
            }

            // The preferences plugin's properties hand back the instances it created, so consent
            // state is shared with it.
            var belvedorPreferencesPlugin = this._console.PluginManager.FindPluginByType<IBelvedorPreferencesPlugin>();

            TelemetryConsentFirstLaunchPluginIoc.ConfigureServices(
                new ServiceCollection()
                .AddSingleton<IConsole>(this._console)
                .AddSingleton<ILog>(this._log)
                .AddSingleton<IPrivacyHtmlStorage>(belvedorPreferencesPlugin.PrivacyHtmlStorage)
                .AddSingleton<ITelemetryConsentService>(belvedorPreferencesPlugin.TelemetryConsentService)
                .AddSingleton<IDispatcherWrapper>(belvedorPreferencesPlugin.DispatcherWrapper)
                .AddSingleton<ITelemetryConsentViewModel, TelemetryConsentFirstLaunchViewModel>()
                .BuildServiceProvider());

            // Set only after ConfigureServices returns, so a failed build is retried on the next
            // OnShown.
            this._isConfigured = true;
            _log.Info("ConfigureServices - Called");
        }
    }
}
