/*
 * Registers an error page plugin with the thick-client framework. The attributes supply its id,
 * name, version, category and publisher, and PageType points the host at ErrorWindowView. The
 * constructor stores the host's page manager and creates a logger under the ErrorPlugIn module. It
 * then builds a private Ioc container holding those two objects plus a scoped
 * ErrorWindowViewModel, and adds that container to the shared IocContainer. The view model
 * therefore receives the same IShowPluginManager and ILog instances that were given to the plugin.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.UICommon.Base;
using Torritix.UUE.UICommon.ErrorWindowPlugin.Interfaces;
using Torritix.UUE.UICommon.ErrorWindowPlugin.ViewModels;
using Torritix.UUE.UICommon.ErrorWindowPlugin.Views;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;
using System;
using Category = Torritix.Client.Framework.Common.Category;

namespace Torritix.UUE.UICommon.ErrorWindowPlugin
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Util)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    public class ErrorWindowPlugin : IThickClientPlugin, IConsolePlugin, IFrameworkPlugin, IConsoleTakeoverPagePlugin, IConsolePagePlugin
    {
        private readonly IShowPluginManager _showPluginManager;
        public const string PluginId = "{56956F6E-A430-4D1F-A6A5-55A3F52CF119}";
        public string HeaderText => string.Empty;

        public Type PageType => typeof(ErrorWindowView);

        private const string PluginName = "Error Window Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "Error Plugin Window";
        private const string Name = "Error Window Plugin";
        private const string Support = "Contact Application Development Team";

        private const string LogModule = "ErrorPlugIn";

        private ILog _log;
        /// <summary>
        /// ConfigureServices replaces this initial container before anything is registered in it.
        /// </summary>
        private Ioc _ioc = new();

        /// <summary>
        /// Constructor for error window plugin
        /// </summary>
        public ErrorWindowPlugin(IShowPluginManager showPluginManager, ILogFactory logFactory)
        {
            _showPluginManager = showPluginManager;
            _log = logFactory.CreateLogger(LogModule, typeof(ErrorWindowPlugin));
            // This call has to come after _log and _showPluginManager are assigned, because
            // ConfigureServices registers both of them as singletons.
            ConfigureServices();
        }

        /// <summary>
        /// Configure dependency injections
        /// </summary>
        private void ConfigureServices()
        {
            _ioc = new Ioc();
            _ioc.ConfigureServices(
                new ServiceCollection()
                    .AddSingleton(_log)
                    .AddSingleton(_showPluginManager)
                    .AddScoped<IErrorWindowViewModel, ErrorWindowViewModel>()
                    .BuildServiceProvider());

            IocContainer.AddIoC(_ioc);
        }
    }
}
