namespace BELVEDOR.ThickClient.CorePlugins;

using System;
using System.ComponentModel.Design;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using CommunityToolkit.Mvvm.DependencyInjection;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using BELVEDOR.ThickClient.Interfaces;

/// <summary>
/// Plugin that manages the display of suggestions within the BELVEDOR.ThickClient application.
/// This class facilitates the addition, removal, and verification of suggestion models,
/// handling both positioning and content management on a layout coordinator.
/// </summary>
[Plugin(
        PluginId,
        PluginName,
        Version = PluginVersion,
        Category = Category.ManagedBehaviour)]
[Descriptor(Description = PluginDescription)]
[Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
public class SuggestionPlugin
        : BaseCollectorPlugin, IThickClientPlugin, IConsoleStartStopPlugin, ISuggestionPlugin
{
    private const string PluginName = "Suggestion Plugin";
    private const string PluginVersion = "1.0.0";
    private const string PluginId = "{b7d818af-ae65-4720-bb0e-d32ccfb88046}";
    private const string PluginDescription = "Suggestion Plugin";
    private const string PublisherCompany = "Torritix Inc";
    private const string PublisherWebsite = "https://torritix.com";
    private const string PublisherSupport = "Contact DCF Team.";

    /// <summary>
    /// Represents the identifier for logging purposes within the SuggestionPlugin class.
    /// This constant is used to tag log entries, allowing for easier filtering and tracking
    /// of logs related to the suggestion functionality.
    /// </summary>
    private const string LogId = "suggestionPlugin";

    /// <summary>
    /// Shared by every instance in the process. SuggestionPluginView resolves its view model from
    /// this same container, so the view and the plugin both get the one singleton registered below.
    /// </summary>
    internal static readonly Ioc SuggestionPluginIoc = new();

    /// <summary>
    /// Represents a message indicating that the SuggestionPlugin is not currently running.
    /// This can occur when the plugin is inactive or has not been properly initialized.
    /// </summary>
    private const string PluginNotRunningMessage = "SuggestionPlugin is not in Running Condition";

    /// <summary>
    /// Represents the error message indicating that the SuggestionViewModel for the
    /// SuggestionPlugin is null. This message is typically used when an operation
    /// requires a non-null view model but the current instance is invalid or uninitialized.
    /// </summary>
    private const string ViewModelNullMessage = "SuggestionPlugin SuggestionViewModel is null";

    /// <summary>
    /// Represents a message indicating that the SuggestionModel is null.
    /// This constant is used for validation and error handling in the SuggestionPlugin class.
    /// </summary>
    private const string SuggestionModelNullMessage = "SuggestionModel is null";

    
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly Torritix.Client.Framework.Common.ILog _log;
    private readonly Torritix.Client.Framework.Common.IPluginManager _pluginManager;
    private readonly ISuggestionPluginViewModel _suggestionPluginViewModel;
    /// <summary>
    /// Static so the container is configured only once per process. A later instance reuses the
    /// singletons built from the first instance's plugin manager, log and dispatcher wrapper.
    /// </summary>
    private static bool _isConfigured;
    /// <summary>
    /// Initial and maximum count of 1 lets only one add, remove or exists call run at a time. A
    /// SemaphoreSlim is used rather than lock because the guarded section awaits the dispatcher.
    /// </summary>
    private readonly SemaphoreSlim _suggestionPluginLock = new(1, 1);
    private bool _disposed;
    private PluginCondition? _suggestionPluginCondition;

    /// <summary>
    /// Represents a plugin that manages suggestions within the BELVEDOR.ThickClient application.
    /// This class facilitates the addition, removal, and verification of suggestion models,
    /// interacting with a layout coordinator plugin to manage content presentation.
    /// </summary>
    /// <param name="pluginManager">
    /// The plugin manager responsible for managing the life cycle of plugins, 
    /// finding plugins by type, and providing access to the IoC container.
    /// </param>
    /// <param name="logFactory">
    /// The log factory used to create a logger instance for logging within the plugin.
    /// </param>
    /// <param name="dispatcherWrapper">
    /// Wrapper for the dispatcher to ensure thread safety when interacting with UI components.
    /// </param>
    public SuggestionPlugin(
            IPluginManager pluginManager,
            ILogFactory logFactory,
            IDispatcherWrapper dispatcherWrapper)
            : this(pluginManager, logFactory.CreateLogger(LogId, typeof(SuggestionPlugin)),
                dispatcherWrapper)
    {
        // Must run before the view model lookup below, which would otherwise find an unconfigured
        // container.
        ConfigureServices();
        // The task is discarded, so the condition may still be null when the layout step below
        // runs. In that case that step returns early, and the condition-change handler tries again
        // once the condition is refreshed.
        _ = GetPluginCondition();
        PluginConditionChangeHandler += this.SuggestionPlugin_PluginConditionChangeHandler;
        // This resolves the same singleton instance that SuggestionPluginView binds to, so changes
        // made through the plugin show in the view.
        _suggestionPluginViewModel =
                SuggestionPluginIoc?.GetService<ISuggestionPluginViewModel>();

        // Add plugin to layoutCoordinator
        AddSuggestionPluginToLayoutCoordinatorPlugin();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SuggestionPlugin" /> class.
    /// </summary>
    /// <param name="pluginManager">Instance of the framework's plugin manager.</param>
    /// <param name="log">Framework Log object to easily utilize logging.</param>
    /// <param name="dispatcherWrapper">Wrapper class instance for working with a dispatcher object.</param>
    internal SuggestionPlugin(
            IPluginManager pluginManager,
            Torritix.Client.Framework.Common.ILog log,
            IDispatcherWrapper dispatcherWrapper)
            : base(pluginManager, log)
    {
        _pluginManager = pluginManager;
        _log = log;
        _dispatcherWrapper = dispatcherWrapper;
    }

    /// <summary>
    /// Asynchronously adds a suggestion to the BELVEDOR.ThickClient content.
    /// This method locks the suggestion plugin to ensure thread safety,
    /// validates prerequisites, and then attempts to add the suggestion
    /// via the suggestion plugin view model.
    /// </summary>
    /// <param name="suggestionModel">The suggestion model to be added.</param>
    /// <param name="position">The position at which the suggestion should be added.</param>
    /// <returns>A task representing the asynchronous operation, with a value of true if the suggestion was successfully added, otherwise false.</returns>
    /// <exception cref="InvalidOperationException">Thrown if prerequisites for adding a suggestion are not met.</exception>
    /// <exception cref="System.ArgumentNullException">Thrown if the provided suggestion model is null.</exception>
    public async Task<bool> AddSuggestionAsync(
            SuggestionModel suggestionModel,
            int position)
    {
        // The wait sits outside the try, so the finally releases only a slot that was actually
        // acquired.
        await this._suggestionPluginLock.WaitAsync();
        try
        {
            this._log.Info("Invoked AddSuggestionAsync");

            // Validation runs inside the try so a failed check is logged before it propagates to
            // the caller.
            this.ValidatePluginPrerequisites(suggestionModel);

            // The position only orders the entry; the view model inserts it after every entry with
            // an equal or lower position.
            PositionableModel<SuggestionModel> positionalSuggestionModel =
                    new(position, suggestionModel);
            bool suggestionAdded = false;
            // The view model changes an ObservableCollection bound to the UI, so the change runs
            // on the dispatcher thread. The result is captured in the closure and read only after
            // the await completes.
            await this._dispatcherWrapper.InvokeAsync(() =>
            {
                suggestionAdded = this._suggestionPluginViewModel.AddSuggestion(
                        positionalSuggestionModel);
            });
            return suggestionAdded;
        }
        catch (Exception ex)
        {
            this._log.Error(ex, "AddSuggestionAsync failed");
            // A bare throw rethrows with the original stack trace intact.
            throw;
        }
        finally
        {
            // Releasing in finally keeps the semaphore usable after a validation or dispatcher
            // exception.
            this._suggestionPluginLock.Release();
        }
    }


    /// <summary>
    /// Asynchronously removes a suggestion from the BELVEDOR.ThickClient content.
    /// This method locks the suggestion plugin to ensure thread safety,
    /// validates prerequisites, and then attempts to remove the suggestion
    /// via the suggestion plugin view model.
    /// </summary>
    /// <param name="suggestionModel">The suggestion model to be removed.</param>
    /// <returns>A task representing the asynchronous operation, with a value of true if the suggestion was successfully removed, otherwise false.</returns>
    /// <exception cref="InvalidOperationException">Thrown if prerequisites for removing a suggestion are not met.</exception>
    /// <exception cref="System.ArgumentNullException">Thrown if the provided suggestion model is null.</exception>
    public async Task<bool> RemoveSuggestionAsync(
            SuggestionModel suggestionModel)
    {
        // The wait sits outside the try for the same reason as in AddSuggestionAsync.
        await this._suggestionPluginLock.WaitAsync();
        try
        {
            this._log.Info("Invoked RemoveSuggestionAsync");

            this.ValidatePluginPrerequisites(suggestionModel);

            bool suggestionRemoved = false;
            // Removal runs on the dispatcher thread because the collection is bound to the UI.
            await this._dispatcherWrapper.InvokeAsync(() =>
            {
                suggestionRemoved = this._suggestionPluginViewModel.RemoveSuggestion(
                        suggestionModel);
            });
            return suggestionRemoved;
        }
        catch (Exception ex)
        {
            this._log.Error(ex, "RemoveSuggestionAsync failed");
            throw;
        }
        finally
        {
            this._suggestionPluginLock.Release();
        }
    }


    /// <summary>
    /// Asynchronously checks if a suggestion exists in the BELVEDOR.ThickClient content.
    /// This method locks the suggestion plugin to ensure thread safety,
    /// validates prerequisites, and then attempts to check for the existence
    /// of the suggestion via the suggestion plugin view model.
    /// </summary>
    /// <param name="suggestionModel">The suggestion model to be checked for existence.</param>
    /// <returns>A task representing the asynchronous operation, with a value of true if the suggestion exists, otherwise false.</returns>
    /// <exception cref="InvalidOperationException">Thrown if prerequisites for checking a suggestion's existence are not met.</exception>
    /// <exception cref="System.ArgumentNullException">Thrown if the provided suggestion model is null.</exception>
    public async Task<bool> SuggestionExistsAsync(
            SuggestionModel suggestionModel)
    {
        await this._suggestionPluginLock.WaitAsync();
        try
        {
            this._log.Info("Invoked SuggestionExistsAsync");

            this.ValidatePluginPrerequisites(suggestionModel);

            bool suggestionExists = false;
            // Even a read goes through the dispatcher, so it never runs while the UI thread is
            // changing the collection.
            await this._dispatcherWrapper.InvokeAsync(() =>
            {
                suggestionExists = this._suggestionPluginViewModel.SuggestionExists(
                        suggestionModel);
            });
            return suggestionExists;
        }
        catch (Exception ex)
        {
            this._log.Error(ex, "SuggestionExistsAsync failed");
            throw;
        }
        finally
        {
            this._suggestionPluginLock.Release();
        }
    }

    /// <summary>
    /// Configures services for the suggestion plugin, including registration of necessary
    /// components and dependencies required for the plugin's functionality.
    /// </summary>
    /// <remarks>
    /// This method ensures that the services are only configured once by checking the
    /// <see cref="_isConfigured"/> flag. It initializes a new service collection and
    /// adds singleton instances of required services, such as <see cref="IPluginManager"/>,
    /// <see cref="ILog"/>, <see cref="IDispatcherWrapper"/>, and <see cref="ISuggestionPluginViewModel"/>.
    /// </remarks>
    private void ConfigureServices()
    {
        // Skips configuration when another instance has already configured the shared static
        // container.
        if (_isConfigured)
        {
            return;
        }

        // The view model is registered as a singleton, and its ILog constructor parameter is
        // filled from the log registered here.
        SuggestionPluginIoc.ConfigureServices(
                new ServiceCollection().AddSingleton(
                                _pluginManager)
                        .AddSingleton(_log)
                        .AddSingleton(_dispatcherWrapper)
                        .AddSingleton<ISuggestionPluginViewModel, SuggestionPluginViewModel>()
                        .BuildServiceProvider());
        _isConfigured = true;
    }

    /// <summary>
    /// Adds the suggestion plugin view to the layout coordinator plugin if the suggestion plugin condition is met.
    /// </summary>
    /// <remarks>
    /// This method checks the current condition of the suggestion plugin and attempts to retrieve layout coordinator
    /// plugins. It logs messages for different outcomes, including success, failure, and any errors that occur during
    /// the process. If the conditions are satisfied, the suggestion plugin view is added to the appropriate layout
    /// coordinator.
    /// </remarks>
    private async void AddSuggestionPluginToLayoutCoordinatorPlugin()
    {
        // This method is async void, so nothing can observe its exceptions. Every failure is
        // caught and logged here instead.
        try
        {
            // Without the Running condition no view is added. Each later condition change calls
            // this method again.
            if (_suggestionPluginCondition is not PluginRunningCondition)
            {
                _log.Trace("AddSuggestionPluginToLayoutCoordinatorPlugin: _suggestionPluginCondition is not in PluginRunningCondition, returning");
                return;
            }
            var layoutCoordinatorPlugins =
                    _pluginManager.FindPluginsByType<
                            ILayoutCoordinator<ILayoutCoordinatorContent>>(PluginResolution.
                                    OnlyStarted);

            // With no started layout coordinator there is nowhere to place the view, so the call
            // ends without error.
            if (layoutCoordinatorPlugins == null)
            {
                _log.Info(
                        "AddSuggestionPluginToLayoutCoordinatorPlugin: no layoutCoordinator plugin found, returning");
                return;
            }

            foreach (var lcPlugin in layoutCoordinatorPlugins)
            {
                // A coordinator that declines the content is skipped, and the next one is tried.
                if (!await lcPlugin.WillAcceptContentAsync(
                        ContentId))
                {
                    _log.Info(
                            "AddSuggestionPluginToLayoutCoordinatorPlugin: layoutCoordinatorPlugin does not to accept SuggestionPlugin, returning");
                    continue;
                }

                // The WPF view is built inside the dispatcher call because WPF elements must be
                // created on the UI thread.
                await this._dispatcherWrapper.InvokeAsync(() =>
                {
                    LayoutCoordinatorContent content =
                            new(new SuggestionPluginView(), ContentId);
                    lcPlugin.AddContentAsync(content);
                });
                _log.Info(
                        "AddSuggestionPluginToLayoutCoordinatorPlugin: Added SuggestionPluginView to lcPlugin plugin");
                // The view goes only to the first coordinator that accepts it.
                return;
            }
        }
        catch (Exception e)
        {
            var logMessage = $"AddSuggestionPluginToLayoutCoordinatorPlugin failed: {e.Message}";
            _log.Error(e, logMessage);
        }
    }

    /// <summary>
    /// Handles changes to the suggestion plugin condition and updates the plugin
    /// condition or performs actions accordingly.
    /// </summary>
    /// <param name="sender">The source of the event, typically the plugin invoking the change.</param>
    /// <param name="e">Event data for the plugin condition change.</param>
    private async void SuggestionPlugin_PluginConditionChangeHandler(object? sender, EventArgs e)
    {
        // The condition is refreshed first, because the add step below reads it to decide whether
        // to run.
        _suggestionPluginCondition = await this.CurrentConditionAsync();
        
        AddSuggestionPluginToLayoutCoordinatorPlugin();
    }

    /// <summary>
    /// Asynchronously retrieves the current condition of the suggestion plugin
    /// and assigns it to the relevant property.
    /// </summary>
    /// <remarks>
    /// This method ensures that the current condition is fetched and stored,
    /// allowing the plugin to make decisions based on its operational status.
    /// </remarks>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task GetPluginCondition()
    {
        _suggestionPluginCondition = await CurrentConditionAsync();
    }

    /// <summary>
    /// Validates the prerequisites for the suggestion plugin's operation.
    /// </summary>
    /// <remarks>
    /// This method checks three main conditions:
    /// - The plugin must be in a running state (PluginRunningCondition).
    /// - The suggestion plugin view model must not be null.
    /// - The provided suggestion model must not be null.
    /// If any of these conditions fail, appropriate exceptions are thrown.
    /// </remarks>
    /// <param name="suggestionModel">The suggestion model that will be validated. It must not be null.</param>
    /// <exception cref="InvalidOperationException">Thrown when the plugin is not in a running state or the view model is null.</exception>
    /// <exception cref="System.ArgumentNullException">Thrown when the suggestion model is null.</exception>
    private void ValidatePluginPrerequisites(
            SuggestionModel suggestionModel)
    {
        // The checks run in a fixed order: running state, then view model, then argument. This
        // decides which exception a caller sees when more than one check fails.
        if (_suggestionPluginCondition is not PluginRunningCondition)
        {
            throw new InvalidOperationException(
                    PluginNotRunningMessage);
        }

        if (this._suggestionPluginViewModel == null)
        {
            throw new InvalidOperationException(ViewModelNullMessage);
        }

        if (suggestionModel == null)
        {
            throw new ArgumentNullException(nameof(suggestionModel), SuggestionModelNullMessage);
        }
    }

    /// <inheritdoc />
    /// <summary>
    ///     Standard start method as specified by the IConsoleStartStopPlugin interface
    /// </summary>
    public void OnStartPlugin()
    {
        this._log.Info($"OnStartPlugin - Invoked");
    }

    /// <inheritdoc />
    /// <summary>
    ///     Standard stop method as specified by the IConsoleStartStopPlugin interface
    /// </summary>
    public void OnStopPlugin()
    {
        this._log.Info($"OnStopPlugin - Invoked");
        // Stopping the plugin also disposes it, which removes the condition-change subscription.
        this.Dispose();
    }

    /// <inheritdoc />
    /// <summary>
    /// Disposes the plugin by removing event handlers associated with the suggestion plugin
    /// condition change event if the plugin is disposing and not already disposed.
    /// It also calls the base Dispose method for additional cleanup.
    /// </summary>
    /// <param name="disposing">
    /// Indicates whether the method is called from explicit disposal or finalization.
    /// If true, suppress finalization; if false and not already disposed,
    /// manage the removal of event handlers.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        // Makes Dispose idempotent, so stopping the plugin and then disposing it does not
        // unsubscribe or call the base class twice.
        if (_disposed)
        {
            return;
        }
        
        if (disposing)
        {
            // Unsubscribing stops condition changes from calling back into a disposed plugin.
            PluginConditionChangeHandler -= this.SuggestionPlugin_PluginConditionChangeHandler;
        }

        base.Dispose(disposing);

        // The flag is set only after the base cleanup has returned.
        _disposed = true;
    }
}
