/*
 * Builds the alert preferences plugin, which supplies a preferences panel to its host. The
 * constructor creates a private Ioc container, registers the logger, the console, repositories,
 * configuration and both view models, and registers that container under the plugin id. It then
 * prepares the shared application data and the Preferences.cfg file. The panel view is created on
 * the first read of PreferencesCustomContentUI and reused until the host reports it unloaded; the
 * next read after that builds a new one.
 */
namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using CommunityToolkit.Mvvm.DependencyInjection;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.Client.Framework.UX.WPF;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.Configurations;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.CriticalAlerts.Interfaces;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.CriticalAlerts.ViewModels;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.Views;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.PrivacyShortcuts.Interfaces;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.PrivacyShortcuts.ViewModels;
    using Torritix.UUE.CoreCommon.Configurations;
    using Torritix.UUE.CoreCommon.Monitor.Implementations;
    using Torritix.UUE.CoreCommon.Monitor.Interfaces;
    using Torritix.UUE.CoreCommon.Power.Implementations;
    using Torritix.UUE.CoreCommon.Power.Interfaces;
    using Torritix.UUE.CoreCommon.Privacy.Implementations;
    using Torritix.UUE.CoreCommon.Privacy.Interfaces;
    using Torritix.UUE.CoreCommon.Repositories;
    using Torritix.UUE.CoreCommon.Utilities;
    using Torritix.UUE.UICommon.Base;
    using Microsoft.Extensions.DependencyInjection;
    using BELVEDOR.ThickClient.Interfaces;

    /// <summary>
    /// The plugin class, which starts and stops the plugin.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.ApplicationHelper)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    [ExcludeFromCodeCoverage]
    public class AlertPreferencePlugin : IThickClientPlugin, IConsolePlugin, IPreferencePluginCustomContent
    {
        /// <summary>
        /// The same GUID string is repeated in the ViewModelLocator attribute on
        /// IAlertPreferenceViewModel and IPrivacyShortcutsViewModel, and the container is
        /// registered under it, so these values need to stay identical.
        /// </summary>
        private const string PluginId = "{45522E5D-8129-43A0-BFD5-162444B42B1C}";
        private const string PluginName = nameof(AlertPreferencePlugin);
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "Alert Preference Plugin";
        private const string Name = "Alert Preference Plugin";
        private const string Support = "Contact Torritix Optimizer Team";
        /// <summary>
        /// Resolves to "AlertPreferencePluginLog", since PluginName is the class name.
        /// </summary>
        private const string LogName = PluginName + "Log";

        /// <summary>
        /// Each plugin instance owns its own container rather than the default shared one, so its
        /// services are kept apart from other plugins.
        /// </summary>
        private readonly Ioc _ioc;
        private readonly ILog _log;
        private readonly IConsole _console;

        /// <summary>
        /// Null until the first read of PreferencesCustomContentUI and again after
        /// OnPreferencesCustomContentUnloaded.
        /// </summary>
        private FrameworkElement _preferencesMainView;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlertPreferencePlugin"/> class.
        /// </summary>
        /// <param name="console"> An instance of the Console. </param>
        /// <param name="logFactory"> Log factory. </param>
        public AlertPreferencePlugin(IConsole console, ILogFactory logFactory)
        {
            // The console and logger must be assigned before ConfigureServices runs, because it
            // registers both instances, and also the console's PluginManager, as singletons.
            _console = console;
            _ioc = new Ioc();
            _log = logFactory.CreateLogger(LogName, typeof(AlertPreferencePlugin));

            ConfigureServices();
        }

        /// <summary>
        /// Gets the FrameworkElement of the preferences custom content UI.
        /// </summary>
        public FrameworkElement PreferencesCustomContentUI
        {
            get
            {
                // Creates the view only on demand, so a plugin that is loaded but never shown
                // builds no WPF content.
                if (_preferencesMainView == null)
                {
                    _preferencesMainView = new PreferencesMainView();
                }

                return _preferencesMainView;
            }
        }

        /// <summary>
        /// Called when the preferences custom content is unloaded and dereferences the PreferecesMainView object.
        /// </summary>
        public void OnPreferencesCustomContentUnloaded()
        {
            // Dropping the reference means a later read of PreferencesCustomContentUI builds a
            // fresh view instead of reusing the unloaded one.
            _preferencesMainView = null;
        }

        /// <summary>
        /// Method for configuring required Object's of service/repository class.
        /// </summary>
        private void ConfigureServices()
        {
            // Configure Plugin specific services.
            _ioc.ConfigureServices(
                new ServiceCollection()
                    .AddSingleton(_log)
                    .AddSingleton<IConsole>(_console)
                    .AddSingleton(_console.PluginManager)
                    .AddSingleton<IRepository, Repository>()
                    .AddSingleton<IBatteryRepository, BatteryRepository>()
                    .AddSingleton<ILauncherWrapper, LauncherWrapper>()
                    .AddSingleton<IPluginAvailableFinder, PluginAvailableFinder>()
                    .AddSingleton<IPreferencesConfiguration, PreferencesConfiguration>()
                    .AddSingleton<IPrivacyRepository, PrivacyRepository>()
                    .AddSingleton<IMonitorRepository, MonitorRepository>()
                    .AddScoped<IAlertPreferenceViewModel, AlertPreferenceViewModel>()
                    .AddScoped<IPrivacyShortcutsViewModel, PrivacyShortcutsViewModel>()
                    .BuildServiceProvider());

            // Called only after ConfigureServices has received the built provider, so the
            // container is complete by the time it is registered under PluginId.
            _ioc.AddIoC(PluginId);

            // Configure common resources for the plugin.
            new ApplicationDataSetup().Initialize();

            // Configure the plugin's configuration files.
            new ConfigurationFile<PreferencesConfiguration>(_log).Configure(PreferencesConfiguration.FileName);
        }
    }
}
