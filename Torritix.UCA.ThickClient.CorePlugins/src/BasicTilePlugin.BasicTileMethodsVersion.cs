namespace BELVEDOR.ThickClient.CorePlugins;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using CommunityToolkit.Mvvm.DependencyInjection;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

using Microsoft.Extensions.DependencyInjection;

using BELVEDOR.ThickClient.Interfaces;
using Torritix.Client.Framework.UX.WPF.Controls;


/// <summary>
/// Plugin which serves as a base class for BasicTile in the application.
/// </summary>
[Plugin(
        PluginId,
        PluginName,
        Version = PluginVersion,
        Category = Category.ManagedBehaviour)]
[Descriptor(Description = PluginDescription)]
[Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
public partial class BasicTilePlugin
        : BaseCollectorPlugin, IThickClientPlugin, IBasicTilePlugin
{
    private Torritix.Client.Framework.Common.ILog _log;
    private readonly IPluginManager _pluginManager;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    /// <summary>
    /// Serializes the add, remove and exists calls across the thread-pool threads they run on.
    /// </summary>
    private readonly object _lockObject = new ();
    /// <summary>
    /// Shared with BasicTilePluginView, which resolves its view model from this container.
    /// </summary>
    internal static readonly Ioc BasicTilePluginIoc = new();
    /// <summary>
    /// Static so the container is configured once per process, using the first instance's
    /// dependencies.
    /// </summary>
    private static bool _isConfigured;

    /// <summary>
    /// Initializes a new instance of the <see cref="BasicTilePlugin"/> class.
    /// </summary>
    /// <param name="pluginManager">Plugin Manager instance.</param>
    /// <param name="logFactory">Instance of the Framework's ILogFactory to create logger for this plugin.</param>
    /// <param name="dispatcherWrapper">The dispatcher wrapper.</param>
    public BasicTilePlugin(
            IPluginManager pluginManager,
            ILogFactory logFactory,
            IDispatcherWrapper dispatcherWrapper)
            : this(
                    pluginManager,
                    logFactory.CreateLogger(PluginName,
                            typeof(BasicTilePlugin)),
                    dispatcherWrapper)
    {
        // Must run before the view model lookup below, which would otherwise find an unconfigured
        // container.
        ConfigureServices();
        // The task is discarded. The condition may still be null until it completes or the change
        // handler sets it.
        _ = GetPluginCondition();
        PluginConditionChangeHandler += this.BasicTilePlugin_PluginConditionChangeHandler;
        _basicTilePluginViewModel =
                BasicTilePluginIoc.GetService<IBasicTilePluginViewModel>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BasicTilePlugin"/> class.
    /// </summary>
    /// <param name="pluginManager">Plugin Manager instance.</param>
    /// <param name="log">Framework Log object to easily utilize logging.</param>
    /// <param name="dispatcherWrapper">The dispatcher wrapper.</param>
    private BasicTilePlugin(
            IPluginManager pluginManager,
            Torritix.Client.Framework.Common.ILog log,
            IDispatcherWrapper dispatcherWrapper)
            : base(
                    pluginManager,
                    log)
    {
        // DO NOT PERFORM LONG RUNNING OPERATIONS HERE.  This method runs in conjunction with
        // other plugins on the UI thread.

        this._pluginManager = pluginManager;
        this._log = log;
        this._dispatcherWrapper = dispatcherWrapper;
    }

    /// <summary>
    /// Asynchronously adds a BasicTile to the Application.
    /// </summary>
    /// <param name="basicTileModel">The the BasicTile information to be added.</param>
    /// <param name="position">The position for the BasicTile to be added.</param>
    /// <returns>A task containing returning true if the BasicTile is added and false otherwise.</returns>
    /// <exception cref="InvalidOperationException">Thrown to indicate if this call fails.</exception>
    /// <exception cref="ArgumentNullException">Thrown to indicate if the parameter or any of its properties are null .</exception>
    public async Task<bool> AddBasicTileAsync(
            BasicTileModel basicTileModel,
            int position)
    {
        // The locked work runs on a thread-pool thread so the caller is not blocked while waiting
        // for the lock.
        await Task.Run(() =>
        {
            lock (_lockObject)
            {
                try
                {
                    // The argument is checked before the plugin state, so a null model always
                    // raises ArgumentNullException.
                    if (basicTileModel == null)
                    {

                        throw new ArgumentNullException(paramName: nameof(basicTileModel),
                                $"BasicTileModel object argument supplied to the {nameof(this.AddBasicTileAsync)} method is null.");
                    }

                    // Throws InvalidOperationException when the plugin is not running or has no
                    // view model.
                    this.ValidatePluginPrerequisites();

                    PositionableModel<BasicTileModel> positionalBasicTileModel =
                            new (position, basicTileModel);
                    _dispatcherWrapper.InvokeAsync(() =>
                    {
                        _basicTilePluginViewModel!.AddTile(positionalBasicTileModel);
                    });
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "AddBasicTileAsync failed");
                    // Rethrowing from inside Task.Run surfaces the exception to the caller through
                    // the await.
                    throw;
                }
            }
        });
        return true;

    }

    /// <summary>
    /// Asynchronously removes a BasicTile from the Application.
    /// </summary>
    /// <param name="basicTileModel">The the BasicTile with information to be removed.</param>
    /// <returns>A task containing returning true if the BasicTile is removed and false otherwise.</returns>
    /// <exception cref="InvalidOperationException">Thrown to indicate if this call fails.</exception>
    /// <exception cref="ArgumentNullException">Thrown to indicate if the parameter or any of its properties are null .</exception>
    public async Task<bool> RemoveBasicTileAsync(
            BasicTileModel basicTileModel)
    {
        await Task.Run(() =>
        {
            lock (_lockObject)
            {
                try
                {
                    // The argument is checked before the plugin state, as in AddBasicTileAsync.
                    if (basicTileModel == null)
                    {

                        throw new ArgumentNullException(paramName: nameof(basicTileModel),
                                $"basicTileModel object argument supplied to the {nameof(this.RemoveBasicTileAsync)} method is null.");
                    }

                    this.ValidatePluginPrerequisites();
                    _dispatcherWrapper.InvokeAsync(() =>
                    {
                        _basicTilePluginViewModel!.RemoveTile(basicTileModel);
                    });
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "RemoveBasicTileAsync failed");
                    throw;
                }
            }
        });
        return true;

    }

    /// <summary>
    /// Asynchronously checks if a BasicTile exists in the Application.
    /// </summary>
    /// <param name="basicTileModel">The the BasicTile with information to be checked for.</param>
    /// <returns>A task containing returning true if the BasicTile exists and false otherwise.</returns>
    /// <exception cref="InvalidOperationException">Thrown to indicate if this call fails.</exception>
    /// <exception cref="ArgumentNullException">Thrown to indicate if the parameter or any of its properties are null .</exception>
    public async Task<bool> BasicTileExistsAsync(
            BasicTileModel basicTileModel)
    {
        var result = false;
        await Task.Run(() =>
        {
            lock (_lockObject)
            {
                try
                {
                    // The argument is checked before the plugin state, as in AddBasicTileAsync.
                    if (basicTileModel == null)
                    {

                        throw new ArgumentNullException(paramName: nameof(basicTileModel),
                                $"basicTileModel object argument supplied to the {nameof(this.BasicTileExistsAsync)} method is null.");
                    }

                    this.ValidatePluginPrerequisites();
                    _dispatcherWrapper.InvokeAsync(() =>
                    {
                        result = _basicTilePluginViewModel!.TileExists(basicTileModel);
                    }).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "BasicTileExists failed");
                    throw;
                }
            }
        });
        return result;

    }

    /// <summary>
    ///     Configures the services for the BasicTilePlugin by registering necessary dependencies.
    /// </summary>
    private void ConfigureServices()
    {
        // Skips configuration when another instance has already configured the shared static
        // container.
        if (_isConfigured)
        {
            return;
        }

        BasicTilePluginIoc.ConfigureServices(
                new ServiceCollection().AddSingleton(_pluginManager)
                        .AddSingleton(_log)
                        .AddSingleton(_dispatcherWrapper)
                        .AddSingleton<IBasicTilePluginViewModel, BasicTilePluginViewModel>()
                        .BuildServiceProvider());
        _isConfigured = true;
    }

    /// <summary>
    /// This handler is async void. The condition is refreshed before the layout step, which reads
    /// it.
    /// </summary>
    private async void BasicTilePlugin_PluginConditionChangeHandler(object? sender, EventArgs e)
    {
        _basicTilePluginCondition = await this.CurrentConditionAsync();
        GetBasicTileLayoutCoordinatorPlugins();
    }


    /// <summary>
    ///     Asynchronously retrieves the current plugin condition and assigns it to
    ///     _basicTilePluginCondition
    /// </summary>
    private async Task GetPluginCondition()
    {
        _basicTilePluginCondition = await CurrentConditionAsync();
    }

    private void ValidatePluginPrerequisites()
    {
        if (_basicTilePluginCondition is not PluginRunningCondition)
        {
            throw new InvalidOperationException(
                    $"Base class plugin is not in Running Condition thus preventing operation {nameof(BasicTilePlugin)}");
        }


        if (_basicTilePluginViewModel == null)
        {
            throw new InvalidOperationException(
                    $"Base class plugin {nameof(BasicTilePluginViewModel)} is null thus preventing operation");
        }
    }

    private PluginCondition? _basicTilePluginCondition;
    private IBasicTilePluginViewModel? _basicTilePluginViewModel;

    /// <inheritdoc />
    /// <summary>
    /// Disposes the plugin by removing event handlers associated with the basic tile plugin condition
    /// change event if the plugin is disposing and not already disposed.
    /// It also calls the base Dispose method for additional cleanup.
    /// </summary>
    /// <param name="disposing">
    /// Indicates whether the method is called from explicit disposal or finalization.
    /// If true, suppress finalization; if false and not already disposed,
    /// manage the removal of event handlers.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        // Unsubscribing stops condition changes from calling back into a disposed plugin.
        if (disposing)
        {
            PluginConditionChangeHandler -= this.BasicTilePlugin_PluginConditionChangeHandler;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// A minimal content type that carries only the view and its owner id. Subject, message class
    /// and actions stay null.
    /// </summary>
    public class BasicTileLayoutCoordinatorContent: ILayoutCoordinatorContent
    {
        /// <inheritdoc />
        public string? Subject { get; private set; }

        /// <inheritdoc />
        public string? MessageClass { get; private set; }

        /// <inheritdoc />
        public Guid Owner { get; private set; }

        /// <inheritdoc />
        public ObservableCollection<ICorrelatedAction>? Actions { get; private set; }

        /// <inheritdoc />
        public FrameworkElement? Content { get; private set; }

        public BasicTileLayoutCoordinatorContent(FrameworkElement? content, Guid owner)
        {
            Content = content;
            Owner = owner;
        }
    }

    private async void GetBasicTileLayoutCoordinatorPlugins()
    {
        try
        {
            // Without the Running condition no view is added. A later condition change calls this
            // method again.
            if (this._basicTilePluginCondition is not PluginRunningCondition)
            {
                _log.Trace(
                        "basicTilePluginView_PluginConditionChangeHandler: _loginPluginCondition is not in PluginRunningCondition, returning");
                return;
            }

            ICollection<ILayoutCoordinator<ILayoutCoordinatorContent>>? layoutCoordinatorPlugins =
                    _pluginManager.FindPluginsByType<ILayoutCoordinator<ILayoutCoordinatorContent>>(
                            PluginResolution.OnlyStarted);

            if (layoutCoordinatorPlugins == null)
            {
                _log.Info(
                        "No layoutCoordinatorServices plugin found, returning");
                return;
            }

            // The view goes to the first started coordinator without asking whether it will accept
            // the content.
            foreach (var plugin in layoutCoordinatorPlugins)
            {
                var contentStruct = new BasicTileLayoutCoordinatorContent(
                        new BasicTilePluginView(),
                        new Guid(PluginId));

                await this._dispatcherWrapper.InvokeAsync(() =>
                {
                    plugin.AddContentAsync(contentStruct);
                });
                _log.Info(
                        $"basicTilePluginView_PluginConditionChangeHandler: Added BasicTilePluginView to layoutCoordinatorServices plugin");
                return;

            }
        }
        catch (Exception e)
        {
            // This method is async void, so a failure here is only logged and never reaches a
            // caller.
            this._log.Error(e);
        }
    }
}
