/*
 * Error screen plugin that displays ErrorScreenView and passes a text message to that screen's
 * view model. The constructor builds a private DI container holding the console, the logger, the
 * show-plugin manager and one shared IErrorScreenViewModel, then registers that container under
 * PluginId. When the page is shown, OnShown resolves the view model from the same container and
 * sets its message, but only if the caller supplied a non-blank parameter. Activation and
 * deactivation do nothing.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ErrorScreen.Interfaces;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ErrorScreen.ViewModels;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ErrorScreen.Views;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Helpers;
using Torritix.UUE.UICommon.Base;
using Torritix.UUE.UICommon.ErrorWindowPlugin;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.CommonPlugins
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Advanced)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    [ExcludeFromCodeCoverage]
    public class ErrorStatePlugin : IThickClientPlugin, IConsolePluginSupportsActivations
    {
        /// <summary>
        /// Public so other code can refer to this plugin, and used as the key when this plugin's
        /// container is registered with IocContainer.
        /// </summary>
        public const string PluginId = "{7B41FD5A-352C-4232-8D0F-2933E6FFE267}";
        private const string PluginName = "ErrorState Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "Error Screen";
        private const string Name = "ErrorState Plugin";
        private const string Support = "Contact Torritix Optimizer Team";

        private readonly CommunityToolkit.Mvvm.DependencyInjection.Ioc _ioc;
        private readonly IConsole _console;
        private readonly IShowPluginManager _showPluginManager;
        private readonly ILog _log;
        private readonly ISystemLanguageHelper _systemLanguageHelper;
        private readonly IFileSystemHelper _fileSystemHelper;

        public ErrorStatePlugin(IConsole console,
            IShowPluginManager showPluginManager,
            ILogFactory logFactory)
        {
            _console = console;
            _showPluginManager = showPluginManager;
            // Each plugin instance gets its own container, separate from Ioc.Default, so services
            // resolved from _ioc come only from ConfigureServices below.
            _ioc = new CommunityToolkit.Mvvm.DependencyInjection.Ioc();
            _log = logFactory.CreateLogger("ErrorStatePlugin", typeof(ErrorStatePlugin));

            // Must run after the fields are assigned, because ConfigureServices registers the
            // current values of _console, _log and _showPluginManager as singleton instances.
            ConfigureServices();

        }

        public string HeaderText => string.Empty;

        public Type PageType => typeof(ErrorScreenView);

        /// <summary>
        /// Forwards null, which OnShown(string) treats like a blank parameter: it logs the call and
        /// leaves the message alone.
        /// </summary>
        public void OnShown() => OnShown(null);

        public void OnShown(string param)
        {
            _log.Info("********Invoked OnShown*********** " + param);
            // Null, empty or whitespace parameters skip the update. Because the view model is a
            // singleton, a message set on an earlier showing stays in place; for example,
            // OnShown("X") followed by OnShown() still leaves "X".
            if (!string.IsNullOrWhiteSpace(param))
            {
                var viewModel = _ioc.GetService<IErrorScreenViewModel>();
                // GetService returns null when nothing is registered for the type, and the
                // null-conditional call then skips SetMessage.
                viewModel?.SetMessage(param);
            }
        }
        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {

        }
        private void ConfigureServices()
        {
            // The singleton registration means every request for IErrorScreenViewModel from this
            // container returns the instance that OnShown updates.
            _ioc.ConfigureServices(new ServiceCollection()
               .AddSingleton(_console)
               .AddSingleton(_log)
               .AddSingleton(_showPluginManager)
               .AddSingleton<IErrorScreenViewModel, ErrorScreenViewModel>()
               .BuildServiceProvider());
            IocContainer.AddIoC(_ioc, PluginId);
        }

    }

}
