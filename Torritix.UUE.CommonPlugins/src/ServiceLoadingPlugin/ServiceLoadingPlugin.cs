/*
 * Page plugin for the service loading screen, which displays ServiceLoadingView. Construction runs
 * in a fixed order. The field initializer creates a private container. ConfigureServices fills it
 * with the logger, the show-plugin manager and the loading view model, registers it with
 * IocContainer, and runs ApplicationDataSetup. Only then does the plugin enqueue itself with the
 * home page prioritization service. During navigation, ShouldCancelOperation shows or hides the
 * masthead's right custom content area as the user leaves or enters this page, but it never
 * cancels anything.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CommonPlugins.ServiceLoadingPlugin.Interfaces;
using Torritix.UUE.CommonPlugins.ServiceLoadingPlugin.ViewModels;
using Torritix.UUE.CommonPlugins.ServiceLoadingPlugin.Views;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.CommonPlugins.ServiceLoadingPlugin
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Advanced)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    public class ServiceLoadingPlugin : IThickClientPlugin, IConsolePagePlugin, IConsolePluginCanCancel
    {
        private const string PluginId = "{ACAEB845-705C-45B4-9572-CA9659CE9BFE}";
        private const string PluginName = "ServiceLoading Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "ThickClient ServiceLoading Plugin";
        private const string Name = "ServiceLoading Plugin";
        private const string Support = "Contact Torritix Optimizer Team";
        private const string ServiceLoadingLog = "ServiceLoadingModuleLog";
        private readonly IConsole _console;
        private readonly IShowPluginManager _showPluginManager;
        private readonly ILog _log;
        private readonly IWindowLayout _windowLayout;
        /// <summary>
        /// Created by the field initializer, so the container exists before the constructor body
        /// calls ConfigureServices.
        /// </summary>
        private readonly CommunityToolkit.Mvvm.DependencyInjection.Ioc _ioc = new CommunityToolkit.Mvvm.DependencyInjection.Ioc();

        public ServiceLoadingPlugin(
            IConsole console,
            IWindowLayout windowLayout,
            IShowPluginManager showPluginManager,
            IHomePagePluginPrioritization homePagePlugin,
            ILogFactory logFactory)
        {
            _console = console;
            _windowLayout = windowLayout;
            _showPluginManager = showPluginManager;
            _log = logFactory.CreateLogger(ServiceLoadingLog, typeof(ServiceLoadingPlugin));
            // Runs before the Enqueue call below, so the container is registered and application
            // data is set up before the plugin is queued.
            ConfigureServices();

            // Passes this plugin wrapped in a PrioritizedShowPlugin, with the tag "priority" and
            // the value 10, to the home page prioritization service.
            homePagePlugin.Enqueue(new PrioritizedShowPlugin(this, "priority"), 10);
        }

        public string HeaderText => $"Service Loading";

        public Type PageType => typeof(ServiceLoadingView);

        private void ConfigureServices()
        {
            // No scope is created here, so the scoped view model is resolved from the root
            // provider and lives as long as that provider.
            _ioc.ConfigureServices(new ServiceCollection()
                 .AddSingleton(_log)
                 .AddSingleton(_showPluginManager)
                 .AddScoped<IServiceLoadingViewModel, ServiceLoadingViewModel>()
                 .BuildServiceProvider());
            // Registered without a plugin id, unlike ErrorStatePlugin, which passes its PluginId.
            IocContainer.AddIoC(_ioc);
            // Application data setup is chained here, so it always follows container registration.
            Initialize();
        }

        private void Initialize()
        {
            ApplicationDataSetup appDataSetup = new ApplicationDataSetup();
            appDataSetup.Initialize();
        }

        [ExcludeFromCodeCoverage]
        public bool ShouldCancelOperation(CancelOperationBase cancelOperation)
        {
            // Only navigation operations affect the masthead; any other kind of cancel operation
            // returns false straight away.
            if (cancelOperation is not CancelOperationNavigation cancelOperationNavigation)
                return false;
            if (_windowLayout == null || _windowLayout.Masthead == null)
                return false;
            // Leaving this page makes the masthead's right content area visible again. If both the
            // active and target plugins are this plugin, the next check runs second and the area
            // ends up hidden.
            if (cancelOperationNavigation.ActivePlugin is ServiceLoadingPlugin)
                _windowLayout.Masthead.CustomContentAreaRightVisible = true;

            if (cancelOperationNavigation.TargetPlugin is ServiceLoadingPlugin)
                _windowLayout.Masthead.CustomContentAreaRightVisible = false;
            // Every path returns false, so navigation always proceeds; this method only toggles
            // the masthead as a side effect.
            return false;
        }
    }
}
