/*
 * Registers a console takeover page that is offered on the home page when the machine is marked as
 * unsupported. Construction fills a static Ioc with the logger and the view model and publishes it
 * through IocContainer, so the page's view can resolve its DataContext. It also runs the shared
 * application data setup. It then reads the SupportedSystem registry value and queues this plugin
 * for the home page with priority 1 only when that value reads "false" in any letter case.
 * ShouldCancelOperation shows or hides the masthead's right content area as navigation moves from
 * or to this plugin type.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.NonApplicableSystemPlugin.UI.Interfaces;
using Torritix.UUE.NonApplicableSystemPlugin.UI.ViewModel;
using Torritix.UUE.NonApplicableSystemPlugin.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using BELVEDOR.ThickClient.Interfaces;
using System;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.UICommon.Base;

namespace Torritix.UUE.NonApplicableSystemPlugin.UI
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.ContentApp)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    public class NonApplicableSystemPlugin : IThickClientPlugin, IConsolePlugin, IConsoleTakeoverPagePlugin
    {
        #region Private const member variables
        /// <summary>
        /// Const to hold the plugin id
        /// </summary>
        private const string PluginId = "{31FA8A5C-B058-455C-B117-95498500C4F2}";

        /// <summary>
        /// Const to hold the plugin name
        /// </summary>
        private const string PluginName = "NonApplicableSystem plugin";

        /// <summary>
        /// Const to hold the plugin version
        /// </summary>
        private const string PluginVersion = "1.0.0.0";

        /// <summary>
        /// Description of the plugin
        /// </summary>
        private const string Description = "Thick client NonApplicableSystem plugin";

        /// <summary>
        /// Const to hold the publisher name
        /// </summary>
        private const string Name = "NonApplicableSystem Plugin";

        /// <summary>
        /// Const to hold the support contact
        /// </summary>
        private const string Support = "Contact Torritix Optimizer Team";
        #endregion

        #region Plugin Constants
        private const string NonApplicableSystemPluginLog = "NonApplicableSystemPluginLog";
        #endregion
        string IConsolePagePlugin.HeaderText { get => "NonApplicableSystem"; }

        /// <summary>
        /// The host creates this view, and its constructor pulls the view model from IocContainer,
        /// so ConfigureServices must have run first.
        /// </summary>
        Type IConsolePagePlugin.PageType { get => typeof(NonApplicableSystemTakeOverView); }

        private readonly IWindowLayout _windowLayout;
        private readonly ILog _log;
        /// <summary>
        /// Static, so it is shared by every instance of the plugin and by the view that resolves
        /// through IocContainer.
        /// </summary>
        internal static Ioc _ioc = new Ioc();

        public NonApplicableSystemPlugin(IWindowLayout windowLayout, ILogFactory logFactory, IHomePagePluginPrioritization homePagePlugin)
        {
            _windowLayout = windowLayout;
            // The logger is created before ConfigureServices because that method registers _log as
            // a singleton.
            _log = logFactory.CreateLogger(NonApplicableSystemPluginLog, typeof(NonApplicableSystemPlugin));
            ConfigureServices();
            Initialize();
            try
            {
                if (_ioc != null)
                {
                    // Reads from HKLM; if the key is missing, that is logged and the plugin is not
                    // queued.
                    RegistryKey? regUkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\TORRITIX\\RalveZa");
                    if (regUkey != null)
                    {
                        object? supportedReg = regUkey.GetValue("SupportedSystem");
                        // A missing value or any string other than "false" leaves the page off the
                        // home page; a non-string value makes the as-cast null, so ToLower throws
                        // into the catch below.
                        if (supportedReg != null && "false" == (supportedReg as string)!.ToLower())
                        {
                            homePagePlugin.Enqueue(new PrioritizedShowPlugin(this, "priority"), 1);
                        }
                    }
                    else
                    {
                        _log?.Info("NonApplicableSystemPlugin: RegistryKey is null.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry and queueing failures are logged at Info level and swallowed, so
                // construction still completes.
                _log?.Info("NonApplicableSystemPlugin - '" + ex.ToString());
            }
        }

        /// <summary>
        /// Configure dependency injection view models
        /// </summary>
        private void ConfigureServices()
        {
            // Both the logger and the view model are singletons, so every resolve of the interface
            // returns one shared instance.
            _ioc.ConfigureServices(
                                new ServiceCollection()
                                .AddSingleton(_log)
                                .AddSingleton<INonApplicableSystemTakeOverViewModel, NonApplicableSystemTakeOverViewModel>()
                                .BuildServiceProvider()
                                );
            IocContainer.AddIoC(_ioc);
        }

        /// <summary>
        /// Execute the setup for loading data before any operation
        /// </summary>
        private void Initialize()
        {
            ApplicationDataSetup applicationDataSetup = new();
            applicationDataSetup.Initialize();
        }

        /// <inheritdoc />
        public bool ShouldCancelOperation(CancelOperationBase cancelOperation)
        {
            // Only navigation operations are handled; any other kind of cancel operation gets
            // false.
            if (cancelOperation is not CancelOperationNavigation navigateOperation)
            {
                return false;
            }

            if (_windowLayout?.Masthead is null)
            {
                return false;
            }

            // This plugin is becoming active
            if (navigateOperation.ActivePlugin is NonApplicableSystemPlugin)
            {
                // A type check, so any instance of this plugin matches; this is the only path that
                // returns true.
                _windowLayout.Masthead.CustomContentAreaRightVisible = true;
                return true;
            }
            // This plugin is going inactive
            else if (navigateOperation.TargetPlugin is NonApplicableSystemPlugin)
            {
                // Moving to this plugin hides the right area but still returns false.
                _windowLayout.Masthead.CustomContentAreaRightVisible = false;
            }

            return false;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
