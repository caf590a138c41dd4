/*
 * Builds the home page view and hands it to the system overview plugin once that plugin reports it
 * is running. The constructor finds the system overview plugin through the plugin manager and
 * subscribes to its condition-change event. It then builds a dependency container, registers it
 * through IocContainer, and creates the view from services resolved from that container. On each
 * condition change the handler asks for the plugin's current condition again. Only a running
 * condition causes the view to be wrapped in a SystemOverviewModel and passed to the plugin.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.UUE.CommonPlugins.HomePagePlugin.Interfaces;
using Torritix.UUE.CommonPlugins.HomePagePlugin.Languages;
using Torritix.UUE.CommonPlugins.HomePagePlugin.ViewModels;
using Torritix.UUE.CommonPlugins.HomePagePlugin.Views;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.CommonPlugins.HomePagePlugin
{
    [ExcludeFromCodeCoverage]
    [Plugin("{5FAB01BA-6169-4967-ABFE-92D8AD9B65F0}", "HomepagePlugin", Version = "1.0", Category = Category.Product)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = ProductCompany, Support = PluginSupport)]
    [PluginRequires(Id = "{EC21749C-7318-4909-A56F-3D50DBEE6F35}")]

    public class HomePagePlugin : IThickClientPlugin
    {
        private const string PluginId = "{5FAB01BA-6169-4967-ABFE-92D8AD9B65F0}";
        private const string PluginName = "HomepagePlugin";
        private const string PluginVersion = "1.0";
        private const string ProductCompany = "Torritix Inc";
        private const string PluginSupport = "Contact Application Development Team";
        private const string PluginDescription = "Home page plugin to be added in SystemOverview Area";

        /// <summary>
        /// Container owned by this plugin. ConfigureServices fills it, and the constructor then
        /// resolves the view's repository and launcher from it.
        /// </summary>
        private Ioc _ioc;
        private readonly IPluginManager _pluginManager;
        private readonly ISystemOverviewPlugin _systemOverviewPlugin;

        /// <summary>
        /// Stays null when no system overview plugin is found or the found plugin lacks the
        /// notification interface; then nothing is subscribed and the view is never handed over.
        /// </summary>
        private IFrameworkPluginConditionNotification _systemOverviewPluginConditionNotification;

        private readonly ILog _log;
        private readonly HomePageView _view;

        public HomePagePlugin(IPluginManager pluginManager, ILogFactory logFactory)
        {
            _ioc = new Ioc();
            _pluginManager = pluginManager;
            // The logger is created before ConfigureServices because the container registers this
            // exact instance as ILog.
            _log = logFactory.CreateLogger(PluginName, typeof(HomePagePlugin));
            
            // The `as` cast yields null both when no plugin is found and when the found object is
            // not an ISystemOverviewPlugin.
            _systemOverviewPlugin = _pluginManager.FindPluginByType(typeof(ISystemOverviewPlugin)) as ISystemOverviewPlugin;
            _systemOverviewPluginConditionNotification = _systemOverviewPlugin as IFrameworkPluginConditionNotification;
            if (_systemOverviewPluginConditionNotification != null)
            {
                _systemOverviewPluginConditionNotification.PluginConditionChangeHandler += SystemOverview_PluginConditionChangeHandler;
            }

            // Must run before the GetService calls below, which resolve from the container built
            // here.
            ConfigureServices();

            // Constructed directly rather than resolved, so the view gets a separate instance from
            // the singleton registered in the container.
            IDeviceInfoProvider deviceInfoProvider = new DeviceInfoProvider();
            IMonitorRepository monitorRepository = _ioc.GetService<IMonitorRepository>();
            ILauncherWrapper launcherWrapper = _ioc.GetService<ILauncherWrapper>();
            _view = new HomePageView(deviceInfoProvider, _log, _pluginManager, monitorRepository, launcherWrapper);

        }




        private void SystemOverview_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            GetSystemOverViewPluginCondition();
        }

        /// <summary>
        /// Async void, so callers cannot await it. Any condition other than PluginRunningCondition
        /// is ignored, and the task returned by SetAsync is not awaited.
        /// </summary>
        private async void GetSystemOverViewPluginCondition()
        {
            if (_systemOverviewPluginConditionNotification != null)
            {
                var pluginCondition = await _systemOverviewPluginConditionNotification.CurrentConditionAsync();
                if (pluginCondition is PluginRunningCondition)
                {
                    _log.Info($"SystemOverViewPlugin is in running condition");
                    _systemOverviewPlugin?.SetAsync(new SystemOverviewModel(_view));
                }
            }
        }

        private void ConfigureServices()
        {
            // Log and plugin manager are registered as existing instances, so anything resolved
            // from this container shares them with the plugin.
            _ioc.ConfigureServices(
                new ServiceCollection()
                    .AddScoped<IHomePageViewModel, HomePageViewModel>()
                    .AddSingleton<IRepository, Repository>()
                    .AddSingleton<IMonitorRepository, MonitorRepository>()
                    .AddSingleton<ILog>(_log)
                    .AddSingleton<IDeviceInfoProvider, DeviceInfoProvider>()
                    .AddSingleton<IPluginManager>(_pluginManager)
                    .AddScoped<ILauncherWrapper, LauncherWrapper>()
                    .BuildServiceProvider());
            IocContainer.AddIoC(_ioc);
        }
    }
}
