/*
 * Builds a private dependency-injection container in the constructor and registers it under the
 * plug-in id, holding the console, the console's plug-in manager, the show-plugin manager, a named
 * logger, the helper and repository singletons and the download view model. The About page reads
 * PageType and AboutPluginLogCollectorUI to host the log-download view, then calls
 * OnAboutPluginLogCollectorUnloaded when it removes it. The view instance is cached between those
 * two calls, and the view model is taken from this container.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Helpers;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Interfaces;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ViewModels;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Views;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin
{
    /// <summary>
    /// Plug-in that adds the log-download panel to the About page and provides the services its
    /// view model needs.
    /// </summary>
    [Plugin(PluginId, "DownloadAppLogsPlugin", Version = PluginVersion, Category = Category.Plugin)]
    [Descriptor(Description = "ThickClient DownloadAppLogs Plugin")]
    [Publisher(Name = Name, Support = Support)]
    [ExcludeFromCodeCoverage]
    public class DownloadAppLogsPlugin : IThickClientPlugin, IConsolePlugin, IAboutPluginLogCollector
    {
        #region Constants
        private const string PluginId = "{C61B9E66-8432-4E62-B021-5FFDE8AEF47F}";
        private const string PluginName = "DownloadAppLogsPlugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "ThickClient DownloadAppLogs Plugin";
        private const string Name = "Download App Logs Plugin";
        private const string ProductCompany = "Torritix Inc";
        private const string Support = "Contact Torritix Optimizer Team";

        /// <summary>
        /// Logger name passed to the factory together with this type.
        /// </summary>
        private const string LogName = "DownloadAppLogsPluginLog";
        #endregion

        #region Constructor
        /// <summary>
        /// ConfigureServices reads _console, _showPluginManager and _log, so these three must be
        /// assigned before it runs.
        /// </summary>
        public DownloadAppLogsPlugin(IConsole console, IShowPluginManager showPluginManager, ILogFactory logFactory)
        {
            _console = console;
            _showPluginManager = showPluginManager;
            _ioc = new Ioc();
            _log = logFactory.CreateLogger(LogName, typeof(DownloadAppLogsPlugin));
            ConfigureServices();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// The view model is registered as scoped; resolved straight from this root provider
        /// without creating a scope, it is built once and then shared.
        /// </summary>
        private void ConfigureServices()
        {
            // The cast throws if the console does not implement IPluginManagerExposer, and that
            // exception escapes from the constructor.
            _ioc.ConfigureServices(new ServiceCollection()
                .AddSingleton(_console)
                .AddSingleton<IPluginManager>(((IPluginManagerExposer)_console).PluginManager)
                .AddSingleton(_showPluginManager)
                .AddSingleton(_log)
                .AddSingleton<ISystemLanguageHelper, SystemLanguageHelper>()
                .AddSingleton<IFileSystemHelper, FileSystemHelper>()
                .AddSingleton<IRepository, Repository>()
                .AddSingleton<IMonitorRepository, MonitorRepository>()
                .AddScoped<IDownloadAppLogsViewModel, DownloadAppLogsViewModel>()
                .BuildServiceProvider());

            // Registered under this plug-in's id so the view model can be resolved from the
            // container for this plug-in.
            IocContainer.AddIoC(_ioc, PluginId);
        }
        #endregion Methods

        #region IAbountPluginLogCollector
        /// <summary>
        /// An empty header is returned.
        /// </summary>
        public string HeaderText => string.Empty;

        /// <summary>
        /// The page type is the same view type that AboutPluginLogCollectorUI creates.
        /// </summary>
        public Type PageType => typeof(DownloadAppLogsView);

        /// <summary>
        /// The view is created on first access and reused until the About page unloads it; after
        /// that a fresh view is built.
        /// </summary>
        public FrameworkElement AboutPluginLogCollectorUI
        {
            get
            {
                if (_downloadAppLogsView == null)
                    _downloadAppLogsView = new DownloadAppLogsView();
                
                return _downloadAppLogsView;
            }
        }

        public void OnAboutPluginLogCollectorUnloaded() => _downloadAppLogsView = null;
        #endregion IAbountPluginLogCollector

        #region Members
        /// <summary>
        /// Null until the UI is first read and again after each unload.
        /// </summary>
        private FrameworkElement _downloadAppLogsView;
        /// <summary>
        /// Holds the provider built in ConfigureServices; the same instance is registered under
        /// PluginId.
        /// </summary>
        private Ioc _ioc;
        private readonly IConsole _console;
        private readonly IShowPluginManager _showPluginManager;
        private readonly ILog _log;
        #endregion Members
    }
}
