/*
 * Base class for thick-client plugins that add a tile only once the sub-agent stack is ready. When
 * a basic tile plugin loads, the shared SubAgentStatusCheckHelper is fetched from the Ioc
 * container and its Ready event is hooked. On Ready, the subclass's IsAvailableAsync decides
 * whether AddTileAsync runs. IsReadyAsync answers the same question for callers such as
 * PluginAvailableFinder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreCommon.Utilities;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.CoreCommon
{
    [ExcludeFromCodeCoverage]
    public abstract class PluginBase : IThickClientPlugin
    {
        protected readonly IConsole _console;
        protected ILog _log;
        private SubAgentStatusCheckHelper _subAgentStatusCheckSvc = null;
        private IBasicTilePlugin _tilePlugin = null;
        /// <summary>
        /// Null until the first IsReadyAsync call made after the helper is ready; from then on it
        /// holds that IsAvailableAsync result for every later call.
        /// </summary>
        private bool? _pluginAvailable = null;

        protected abstract Task AddTileAsync(IBasicTilePlugin tilePlugin);
        protected abstract Task<bool> IsAvailableAsync();

        protected PluginBase(IConsole console)
        {
            _console = console;
            _console.PluginManager.PluginsLoaded += PluginManager_PluginsLoaded;
        }

        private void PluginManager_PluginsLoaded(object sender, PluginsLoadedEventArgs args)
        {
            if (args?.ChangedPlugins == null || !args.ChangedPlugins.Any())
            {
                return;
            }

            HandleBasicTilePluginInitialization(args);
        }

        private void HandleBasicTilePluginInitialization(PluginsLoadedEventArgs args)
        {
            if (!args.ChangedPlugins.OfType<IBasicTilePlugin>().Any())
            {
                //Notification for other plugins loading
                return;
            }
            _tilePlugin = _console.PluginManager.FindPluginByType<IBasicTilePlugin>(PluginResolution.Safe);

            if (_tilePlugin is null)
            {
                return;
            }

            _log.Info($"PluginManager_PluginsLoaded Found IBasicTilePlugin Plugin: {Thread.CurrentThread.ManagedThreadId}");

            _subAgentStatusCheckSvc = Ioc.Default.GetService<SubAgentStatusCheckHelper>();
            if (_subAgentStatusCheckSvc is not null)
            {
                // Removing before adding keeps one subscription if tile plugins are reported
                // loaded more than once. Ready's add accessor invokes the handler at once when the
                // helper is already ready, so a late subscription still adds the tile.
                _subAgentStatusCheckSvc.Ready -= SubAgentStatusCheckSvc_Ready;
                _subAgentStatusCheckSvc.Ready += SubAgentStatusCheckSvc_Ready;
            }
        }

        private void SubAgentStatusCheckSvc_Ready(object sender, EventArgs e)
        {
            // Unsubscribing first means the tile is added at most once per subscription.
            _subAgentStatusCheckSvc.Ready -= SubAgentStatusCheckSvc_Ready;

            // Runs on the thread pool, off the helper's lock held while Ready is raised; the task
            // is discarded, so nothing observes a failure in it.
            _ = Task.Run(async () =>
            {
                if (_tilePlugin is not null && await IsAvailableAsync())
                {
                    await AddTileAsync(_tilePlugin);
                }
            });
        }

        public async Task<bool> IsReadyAsync()
        {
            if (_subAgentStatusCheckSvc is not null && _subAgentStatusCheckSvc.IsReady)
            {
                if (_pluginAvailable is null)
                {
                    _pluginAvailable = await IsAvailableAsync();
                }

                return _pluginAvailable.GetValueOrDefault();
            }

            return false;
        }
    }
}
