/*
 * Hosts the onboarding page in the console, builds a private service container for its view models
 * and, at construction, queues the page on the home page when the stored configuration says
 * onboarding is not yet done. The constructor must create the logger and navigation helper before
 * ConfigureServices, because both are registered as singletons there, and must build the container
 * before reading the configuration from it. The host then calls ShouldCancelOperation on
 * operations: it shows or hides masthead controls when navigating into or out of this page. It
 * cancels only one case, where a new window is opened for the plugin in _purchasedAppPluginId
 * while onboarding is unfinished.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Console.LaunchTypes;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Configurations;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.ViewModels;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Views;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.PresenceDetection.Implementation;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins
{
    /// <summary>
    ///     ThickClient Onboarding Plugin.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.TorritixApplications)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    [PluginRequires(Id = "{ACAEB845-705C-45B4-9572-CA9659CE9BFE}", Version = "1.0.0.0")]
    public class OnboardingPlugin : IThickClientPlugin, IConsolePagePlugin
    {
        /// <summary>
        /// Used both as the plugin's identity and as the key under which the private container is
        /// registered, so changing it affects both.
        /// </summary>
        private const string PluginId = "{228F2B6E-628B-4708-A261-C0F180AAF8DC}";
        private const string PluginName = "Onboarding Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "ThickClient Onboarding Plugin";
        private const string Name = "Onboarding Plugin";
        private const string Support = "Contact Optimizer Team";
        private const string OnboardingLogName = "OnboardingLog";
        /// <summary>
        /// Private container for this plugin; the view models resolved through it share the
        /// singletons registered in ConfigureServices.
        /// </summary>
        private readonly Ioc _ioc = new Ioc();
        private readonly IConsole _console;
        private readonly IShowPluginManager _showPluginManager;
        private readonly ILog _log;
        private readonly IWindowLayout _windowLayout;
        private readonly IOnboardingNavigationHelper _navigationHelper;
        private readonly IConsoleLaunchInfo _consoleLaunchInfo;
        /// <summary>
        /// Compared with the plugin id of a new-window launch to decide whether the onboarding page
        /// is skipped.
        /// </summary>
        private readonly Guid _purchasedAppPluginId = new("{354A5BAC-7074-4F57-8AD4-6179385A8428}");

        public OnboardingPlugin(
            IConsole console,
            IWindowLayout windowLayout,
            IShowPluginManager showPluginManager,
            IHomePagePluginPrioritization homePagePlugin,
            ILogFactory logFactory,
            IConsoleLaunchInfo consoleLaunchInfo)
        {
            _console = console;
            _windowLayout = windowLayout;
            _showPluginManager = showPluginManager;
            _consoleLaunchInfo = consoleLaunchInfo;
            _log = logFactory.CreateLogger(OnboardingLogName, typeof(OnboardingPlugin));
            _navigationHelper = new OnboardingNavigationHelper(_log);

            // Must run before the check below, since the configuration is resolved from the
            // container this call builds.
            ConfigureServices();

            // Null-safe: with no configuration the comparison yields null, not false, so the page
            // is not queued and the else branch logs that onboarding is done.
            if (_ioc.GetService<IOnboardingConfiguration>()?.OnboardingCompleted == false)
            {
                homePagePlugin.Enqueue(new PrioritizedShowPlugin(this, "priority"), 90);
            }
            else
            {
                _log.Info("Onboarding already completed.");
            }
        }

        public string HeaderText => Name;

        public Type PageType => typeof(OnboardingView);

        private void ConfigureServices()
        {
            // Covers every dependency of OnboardingViewModel: the passed-in instances are
            // singletons registered under their field types, such as IOnboardingNavigationHelper,
            // and the view model and repositories are scoped.
            _ioc.ConfigureServices(new ServiceCollection()
                .AddSingleton(_showPluginManager)
                .AddSingleton(_log)
                .AddSingleton(_console.PluginManager)
                .AddSingleton(_navigationHelper)
                .AddSingleton<IPluginAvailableFinder, PluginAvailableFinder>()
                .AddSingleton<IDeviceInfoProvider, DeviceInfoProvider>()
                .AddSingleton<IOnboardingConfiguration, OnboardingConfiguration>()
                .AddScoped<IOnboardingViewModel, OnboardingViewModel>()
                .AddScoped<IPresenceDetectionRepository, PresenceDetectionRepository>()
                .AddScoped<IRepository, Repository>()
                .AddScoped<IMonitorRepository, MonitorRepository>()
                .BuildServiceProvider());

            // Registers the finished container under PluginId.
            IocContainer.AddIoC(_ioc, PluginId);
            new ApplicationDataSetup().Initialize();
            new ConfigurationFile<OnboardingConfiguration>(_log)
                .Configure("Onboarding.cfg");
        }

        [ExcludeFromCodeCoverage]
        public bool ShouldCancelOperation(CancelOperationBase cancelOperation)
        {
            // Only navigation operations are inspected; any other operation goes ahead.
            if (cancelOperation is not CancelOperationNavigation navigationOperation)
            {
                return false;
            }

            // Without a masthead there is nothing to adjust, and navigation proceeds even before
            // the purchased-app check below.
            if (_windowLayout?.Masthead == null)
            {
                return false;
            }

            // Leaving the onboarding page restores the controls hidden by the block near the end.
            if (navigationOperation.ActivePlugin is OnboardingPlugin)
            {
                _windowLayout.Masthead.CustomContentAreaRightVisible = true;
                _windowLayout.Masthead.CloseButtonVisible = true;
                _windowLayout.Masthead.MinimizeButtonVisible = true;
            }

            // Here a missing configuration counts as not completed, unlike the constructor check.
            if (_ioc.GetService<IOnboardingConfiguration>()?.OnboardingCompleted ?? false)
            {
                return false;
            }

            // Cancels only when all three hold: a new-window launch, navigation into this page,
            // and a launch for the purchased-app plugin id.
            if (_consoleLaunchInfo.ConsoleLaunchType is NewWindowLaunchType openWindowLaunchType &&
                navigationOperation.TargetPlugin is OnboardingPlugin &&
                openWindowLaunchType.PluginId == _purchasedAppPluginId)
            {
                _log.Info("Skipped onboarding page because purchased app is getting launched from notification.");
                return true;
            }

            // Entering onboarding hides the right content area; close and minimize stay visible
            // only for a new install.
            if (navigationOperation.TargetPlugin is OnboardingPlugin)
            {
                _windowLayout.Masthead.CustomContentAreaRightVisible = false;
                if (_navigationHelper.NavigationType != OnboardingNavigationType.NewInstall)
                {
                    _windowLayout.Masthead.CloseButtonVisible = false;
                    _windowLayout.Masthead.MinimizeButtonVisible = false;
                }
            }

            // All remaining navigations proceed.
            return false;
        }
    }
}
