/*
 * Shows a tile panel inside a layout coordinator and lets callers add, remove and query tiles once
 * the plugin is running. The production constructor first builds the base, which sets ContentId
 * from the Plugin attribute and listens for manager events. It then sets up a static DI container
 * once, caches the base condition, subscribes to condition changes and tries to place its view.
 * Whenever the base raises a change, the handler refreshes the cached condition and places a
 * BasicTilePluginView into the first coordinator that agrees to take ContentId. The three tile
 * methods share one semaphore, check prerequisites and run the view-model call on the dispatcher,
 * so tile calls never overlap.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace BELVEDOR.ThickClient.CorePlugins
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.demo)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    public class BasicTilePlugin : BaseCollectorPlugin, IBasicTilePlugin
    {
        #region Constants

        private const string PluginName = "Basic Tile Plugin";
        private const string PluginVersion = "1.0.0";
        /// <summary>
        /// The base class parses this id into ContentId; coordinators match it against their
        /// accepted ids, and it tags the content added to them.
        /// </summary>
        private const string PluginId = "{6438e451-5b3f-489e-ad00-4cf566e85c6a}";
        private const string PluginDescription = "Basic Tile Plugin";
        private const string PublisherCompany = "Sample Vendor Inc";
        private const string PublisherWebsite = "https://vendor.example";
        private const string PublisherSupport = "Contact DCF Team.";
        private const string LogId = "basicTilePgn";
        private const string PluginNotRunningMessage = "BasicTilePlugin is not in Running Condition";
        private const string ViewModelNullMessage = "BasicTilePlugin BasicTileViewModel is null";
        private const string BasicTileModelNullMessage = "BasicTilePlugin BasicTileModel is null";

        #endregion

        #region Static and Instance Variables

        // Provides a global IOC container for the plugin.
        internal static readonly Ioc BasicTilePluginIoc = new Ioc();

        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly ILog _log;
        private readonly IPluginManager _pluginManager;
        /// <summary>
        /// Only the production constructor assigns it; an instance built through the internal
        /// constructor keeps it null, so every tile call fails the prerequisite check with
        /// ViewModelNullMessage.
        /// </summary>
        private readonly IBasicTilePluginViewModel _basicTilePluginViewModel;
        /// <summary>
        /// Static, so configuration happens once per process: later instances reuse the container
        /// built from the first instance's manager, log and dispatcher.
        /// </summary>
        private static bool _isConfigured;
        private bool _disposed;
        /// <summary>
        /// Cached copy of the base condition; the tile methods and the view placement read this
        /// field, so GetPluginCondition and the change handler must refresh it before those run.
        /// </summary>
        private PluginCondition _basicTilePluginCondition; // Specific to BaseCollectorPlugin
        // Thread synchronization for async/await
        private readonly SemaphoreSlim _basicTilePluginLock = new SemaphoreSlim(1, 1);

        #endregion

        #region Constructor(s)

        //This constructor will be called in production
        public BasicTilePlugin(IPluginManager pluginManager, ILogFactory logFactory, IDispatcherWrapper dispatcherWrapper)
            : this(pluginManager, logFactory.CreateLogger(LogId, typeof(BasicTilePlugin)), dispatcherWrapper)
        {
            // Configure service providers and viewmodels
            ConfigureServices();

            // Update the plugin condition
            GetPluginCondition();

            // Register PluginConditionChangeHandler
            PluginConditionChangeHandler += BasicTilePlugin_PluginConditionChangeHandler;

            // Set BasicTilePluginViewModel property
            _basicTilePluginViewModel = BasicTilePluginIoc.GetService<IBasicTilePluginViewModel>();

            // Add BasicTilePluginView to MainLayoutView plugin
            AddBasicTilePluginToLayoutCoordinatorPlugin();
        }

        // This constructor will be used for testing purposes.
        internal BasicTilePlugin(IPluginManager pluginManager, ILog log, IDispatcherWrapper dispatcherWrapper) : base(pluginManager, log)
        {
            // The base class keeps its fields private, so this class holds its own references to
            // the same manager and log.
            _pluginManager = pluginManager;
            _log = log;
            _dispatcherWrapper = dispatcherWrapper;
        }

        #endregion

        #region IBasicTilePlugin API's

        public async Task<bool> AddTileAsync(BasicTileModel basicTileModel, int position)
        {
            // Acquired before the try, so the finally releases only a wait that succeeded; across
            // all three tile methods, one caller at a time gets past this point.
            await _basicTilePluginLock.WaitAsync();
            try
            {
                _log.Info("Invoked AddTileAsync");

                // Validate plugin prerequisites
                ValidatePluginPrerequisites(basicTileModel);

                // Create a PositionableModel object matching input position value
                var posTileModel = new PositionableModel<BasicTileModel>(position, basicTileModel);

                // Delegate the task to Dispatcher thread
                var tileAdded = false;
                // The lambda writes the captured local on the dispatcher thread, and the value is
                // read only after InvokeAsync has completed.
                await _dispatcherWrapper.InvokeAsync(() =>
                {
                    tileAdded = _basicTilePluginViewModel.AddTile(posTileModel);
                });

                return tileAdded;
            }
            catch (Exception e)
            {
                _log.Error(e, "AddTileAsync failed");
                // Errors, prerequisite failures included, are logged and rethrown unchanged, and
                // the finally still releases the semaphore.
                throw;
            }
            finally
            {
                _basicTilePluginLock.Release();
            }
        }

        /// <summary>
        /// Same locking, validation and dispatcher pattern as AddTileAsync; the result is whatever
        /// the view model's RemoveTile reports.
        /// </summary>
        public async Task<bool> RemoveTileAsync(BasicTileModel basicTileModel)
        {
            await _basicTilePluginLock.WaitAsync();
            try
            {
                _log.Info("Invoked RemoveTileAsync");

                // Validate plugin prerequisites
                ValidatePluginPrerequisites(basicTileModel);

                // Delegate the task to Dispatcher thread
                var tileRemoved = false;
                await _dispatcherWrapper.InvokeAsync(() =>
                {
                    tileRemoved = _basicTilePluginViewModel.RemoveTile(basicTileModel);
                });

                return tileRemoved;
            }
            catch (Exception e)
            {
                _log.Error(e, "RemoveTileAsync failed");
                throw;
            }
            finally
            {
                _basicTilePluginLock.Release();
            }
        }

        /// <summary>
        /// Like the other tile methods, it throws when the plugin is not running rather than
        /// returning false.
        /// </summary>
        public async Task<bool> TileExistsAsync(BasicTileModel basicTileModel)
        {
            await _basicTilePluginLock.WaitAsync();
            try
            {
                _log.Info("Invoked TileExistsAsync");

                // Validate plugin prerequisites
                ValidatePluginPrerequisites(basicTileModel);

                // Delegate the task to Dispatcher thread
                var tileExists = false;
                await _dispatcherWrapper.InvokeAsync(() =>
                {
                    tileExists = _basicTilePluginViewModel.TileExists(basicTileModel);
                });

                return tileExists;
            }
            catch (Exception e)
            {
                _log.Error(e, "TileExistsAsync failed");
                throw;
            }
            finally
            {
                _basicTilePluginLock.Release();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Declared async void, so neither the constructor nor the change handler waits for it, and
        /// the catch below handles every exception because no caller can observe one.
        /// </summary>
        private async void AddBasicTilePluginToLayoutCoordinatorPlugin()
        {
            try
            {
                // The base starts in the error condition, so the constructor's call normally
                // returns here, and the view is placed later from the change handler.
                if (!(_basicTilePluginCondition is PluginRunningCondition))
                {
                    _log.Trace("AddBasicTilePluginToLayoutCoordinatorPlugin: _basicTilePluginCondition is not in PluginRunningCondition, returning");
                    return;
                }

                var lcPlugins = _pluginManager.FindPluginsByType<ILayoutCoordinator<ILayoutCoordinatorContent>>();
                // Only a null result stops here; an empty sequence just skips the loop.
                if (lcPlugins == null)
                {
                    _log.Info("AddBasicTilePluginToLayoutCoordinatorPlugin: no layoutCoordinator plugin found, returning");
                    return;
                }

                foreach (var lcPlugin in lcPlugins)
                {
                    // Coordinators are asked one at a time in the order returned, and a refusal
                    // moves on to the next.
                    if (!await lcPlugin.WillAcceptContentAsync(ContentId))
                    {
                        _log.Info("AddBasicTilePluginToLayoutCoordinatorPlugin: layoutCoordinatorPlugin does not to accept BasicTilePlugin, returning");
                        continue;
                    }

                    // The view and its content wrapper are created on the dispatcher thread, since
                    // WPF elements belong to the thread that creates them.
                    await _dispatcherWrapper.InvokeAsync(() =>
                    {
                        var basicTilePluginView = new BasicTilePluginView();
                        var lcContentPlugin = new LayoutCoordinatorContent(basicTilePluginView, ContentId);
                        lcPlugin.AddContentAsync(lcContentPlugin);
                    });

                    _log.Info("AddBasicTilePluginToLayoutCoordinatorPlugin: Added BasicTilePluginView to lcPlugin plugin");
                    break; // Add to only one LayoutCoordinatorPlugin
                }
            }
            catch (Exception e)
            {
                var exceptionCapturedMessage = "AddBasicTilePluginToLayoutCoordinatorPlugin failed: " + e.Message;
                _log.Error(e, exceptionCapturedMessage);
            }
        }

        // Refresh the plugin condition and add the view once the plugin is running
        private async void BasicTilePlugin_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            // Specific to BaseCollectorPlugin
            _basicTilePluginCondition = await CurrentConditionAsync();

            // Runs after the cache is refreshed so the running check inside sees the new value:
            // when the base switches to running, the cache becomes PluginRunningCondition and the
            // view is placed.
            AddBasicTilePluginToLayoutCoordinatorPlugin();
        }

        /// <summary>
        /// CurrentConditionAsync returns a completed task, so the field is assigned synchronously
        /// even though the constructor does not await this method.
        /// </summary>
        private async Task GetPluginCondition()
        {
            // Specific to BaseCollectorPlugin
            _basicTilePluginCondition = await CurrentConditionAsync();
        }

        /// <summary>
        /// Checks run in a fixed order: a null model passed while the plugin is not running raises
        /// InvalidOperationException with PluginNotRunningMessage, not ArgumentNullException.
        /// </summary>
        private void ValidatePluginPrerequisites(BasicTileModel basicTileModel)
        {
            if (!(_basicTilePluginCondition is PluginRunningCondition))
            {
                throw new InvalidOperationException(PluginNotRunningMessage);
            }

            if (_basicTilePluginViewModel == null)
            {
                throw new InvalidOperationException(ViewModelNullMessage);
            }

            if (basicTileModel is null)
            {
                throw new ArgumentNullException(nameof(basicTileModel), BasicTileModelNullMessage);
            }
        }

        // Only required in case plugin uses ViewModels that need to be injected
        private void ConfigureServices()
        {
            if (_isConfigured)
            {
                return;
            }

            // Called after the chained constructor, so all three fields are already assigned when
            // registered; the view model is a singleton, so every resolution from this provider
            // returns the same instance.
            var servicesProvider = new ServiceCollection()
                .AddSingleton(_pluginManager)
                .AddSingleton(_log)
                .AddSingleton(_dispatcherWrapper)
                .AddSingleton<IBasicTilePluginViewModel, BasicTilePluginViewModel>()
                .BuildServiceProvider();

            BasicTilePluginIoc.ConfigureServices(servicesProvider);

            _isConfigured = true;
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Uses its own _disposed flag, separate from the base's private one, and then lets the
        /// base detach from the manager events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Unregister PluginConditionChangeHandler
                PluginConditionChangeHandler -= BasicTilePlugin_PluginConditionChangeHandler;

            }

            // Called after this class's handler is removed, so one Dispose call clears both this
            // class's subscription and the base's manager subscriptions.
            base.Dispose(disposing);
            _disposed = true;
        }

        #endregion
    }
}
