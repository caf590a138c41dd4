/*
 * Console plug-in that, when constructed, builds a dependency container holding the show-plugin
 * manager, the log and the take-over view model. It publishes that container through IocContainer
 * and runs application data setup. It then reads the HeadlessMode value from a machine-wide
 * registry policy key, and if the value is "true" it asks home-page prioritization to queue this
 * plugin. As a console page it supplies a header and the take-over view type, and that view pulls
 * its view model from the published container. During navigation it hides the masthead's right
 * custom area when this plugin is the target and shows it again when this plugin is left, without
 * ever cancelling.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.HeadlessModePlugin.UI.Interfaces;
using Torritix.UUE.HeadlessModePlugin.UI.ViewModel;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using BELVEDOR.ThickClient.Interfaces;
using System;

namespace Torritix.UUE.HeadlessModePlugin.UI
{
    /// <summary>
    /// core framework loads plug-in based on the plug-in guid, name and version.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Consumer)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    public class HeadlessModePlugin : IThickClientPlugin, IConsolePlugin, IConsoleTakeoverPagePlugin, IConsolePagePlugin, IConsolePluginCanCancel
    {
        #region Constants
        private const string PluginId = "{E3EB459C-569D-4F7D-99B4-338D6242865C}";
        private const string PluginName = "HeadlessMode plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "Thick client HeadlessMode plugin";
        private const string Name = "HeadlessMode Plugin";
        private const string Support = "Contact Torritix Optimizer Team";
        private const string HeadlessModePluginLog = "HeadlessModePluginLog";
        #endregion Constants

        #region Fields
        /// <summary>
        /// This field is static, so one container is reachable across instances. Each constructor
        /// replaces it with a fresh Ioc before registering services, so the most recently
        /// constructed plugin's services are the ones registered.
        /// </summary>
        internal static Ioc _ioc = new();
        private bool disposedValue;
        #endregion Fields

        #region Private variables
        private readonly IHomePagePluginPrioritization homePagePluginPrioritization;
        private readonly IShowPluginManager _showPluginManager;
        private readonly IConsole _console;
        private readonly IWindowLayout _windowLayout;
        private readonly ILog _log;
        #endregion Private variables

        #region IConsolePagePlugin Interface Implementation
        /// <summary>
        /// This is shown as the page header, and PageType tells the console which view to build for
        /// this page.
        /// </summary>
        string IConsolePagePlugin.HeaderText => "HeadlessMode";
        Type IConsolePagePlugin.PageType => typeof(Views.HeadlessModeTakeOverView);
        #endregion IConsolePagePlugin Interface Implementation

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public HeadlessModePlugin(IWindowLayout windowLayout, IConsole console, IShowPluginManager showPluginManager, ILogFactory logFactory, IHomePagePluginPrioritization homePagePlugin)
        {
            _ioc = new Ioc();
            _windowLayout = windowLayout;
            _console = console;
            homePagePluginPrioritization = homePagePlugin;
            _showPluginManager = showPluginManager;
            _log = logFactory.CreateLogger(HeadlessModePluginLog, typeof(HeadlessModePlugin));
            // This call must stay after _showPluginManager and _log are assigned, because
            // ConfigureServices registers those exact instances as singletons and would otherwise
            // store nulls.
            ConfigureServices();
            Initialize();
            // The registry read is guarded, so a missing key permission or an unexpected value
            // only produces a log entry and construction still succeeds.
            try
            {
                if (_ioc != null)
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TORRITIX\RalveZa\ConfigPolicy");
                    if (key != null)
                    {
                        var value = key.GetValue("HeadlessMode");
                        if (value != null)
                        {
                            // The match is case-insensitive, so "True" and "TRUE" both enqueue the
                            // plugin, while any other string leaves it out.
                            if ("true" == (value as String).ToLower())
                            {
                                // This hands this instance, wrapped with the "priority" tag and
                                // the value 3, to the home-page prioritization queue.
                                homePagePluginPrioritization.Enqueue(new PrioritizedShowPlugin(this, "priority"), 3);
                            }
                        }
                    }
                    else
                    {
                        _log?.Info("HeadlessModePlugin: RegistryKey is null.");
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Info("HeadlessModePlugin - '" + ex.ToString());
            }
        }
        #endregion Constructor

        #region Private methods
        /// <summary>
        /// ConfigureServices
        /// </summary>
        private void ConfigureServices()
        {
            // The view model is registered by type, so the container creates it once on first
            // request and injects the IShowPluginManager registered just above. Publishing the
            // container afterwards lets HeadlessModeTakeOverView resolve it through
            // IocContainer.GetService.
            _ioc.ConfigureServices(new ServiceCollection().AddSingleton<IShowPluginManager>(_showPluginManager)
                                                         .AddSingleton<ILog>(_log)
                                                         .AddSingleton<IHeadlessModeTakeOverViewModel, HeadlessModeTakeOverViewModel>()
                                                         .BuildServiceProvider());
            IocContainer.AddIoC(_ioc);
        }
        /// <summary>
        /// Initialize
        /// </summary>
        private void Initialize()
        {
            var applicationDataSetup = new ApplicationDataSetup();
            applicationDataSetup.Initialize();            
        }
        #endregion Private methods
        #region IDisposable Implementation
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Implementation

        #region IConsolePluginCanCancel Implementation
        /// <summary>
        /// ShouldCancelOperation
        /// </summary>
        /// <param name="cancelOperation"></param>
        /// <returns></returns>
        public bool ShouldCancelOperation(CancelOperationBase cancelOperation)
        {
            // Only navigation operations matter here, and every other cancel request is let
            // through.
            if (cancelOperation is not CancelOperationNavigation operation)
            {
                return false;
            }
            if (_windowLayout is null || _windowLayout.Masthead is null)
            {
                return false;
            }
            // Leaving this plugin shows the area again. The target check runs second, so if both
            // the active and target plugin are this type, the area ends up hidden.
            if ((operation.ActivePlugin as HeadlessModePlugin) is HeadlessModePlugin)
            {
                _windowLayout.Masthead.CustomContentAreaRightVisible = true;
            }
            if ((operation.TargetPlugin as HeadlessModePlugin) is HeadlessModePlugin)
            {
                _windowLayout.Masthead.CustomContentAreaRightVisible = false;
            }
            // This method never cancels, because the navigation hook is used only to toggle
            // masthead visibility.
            return false;
        }
        #endregion IConsolePluginCanCancel Implementation
    }
}
