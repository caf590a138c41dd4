/*
 * Runs the console page plugin for the Applications view and puts an Applications suggestion tile
 * on the home page. The constructor adds a gear-menu entry once the masthead loads and builds the
 * help-icon model. If the guidance view plugin is present, it also registers this plugin's
 * services and view models in the shared DiContainer. When the plugin manager reports a suggestion
 * plugin, the class subscribes to that plugin's condition changes. Once the suggestion plugin is
 * running, it adds the tile based on entitlement status, and contentAlreadyAdded stops further
 * adds from that path. Clicking the tile or menu entry opens this page and removes the tile, and
 * navigating from a Views page back to the home page adds it again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.Resource;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using Torritix.Digital.Delivery.ThickClient.Plugin.Services;
using Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels;
using Torritix.Digital.Delivery.ThickClient.Plugin.Views;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewPlugins;

[DescriptorAttribute(Description = "BELVEDOR Applications Plugin")]
[PluginAttribute("{354A5BAC-7074-4F57-8AD4-6179385A8428}", "BELVEDOR Applications Plugin", Version = "1.0",
    Category = Category.Post)]
[PublisherAttribute(Name = "Torritix Inc", Support = "Contact D3 Team")]
[DependencyKnownTypes(new[] { typeof(ID3GuidanceViewPlugin) })]
[ExcludeFromCodeCoverage]
public class ApplicationsPlugin : ObservableRecipient, IConsolePagePlugin, IConsoleIconProviderPlugin, IThickClientPlugin, IDisposable, IConsolePluginCanCancel,
    IConsoleStartStopPlugin
{
    #region Private Fields

    private const int BelvedorCarouselPriorityPosition = 100;

    private readonly IShowPluginManager _showPluginManager;
    private readonly IPluginManager _pluginManager;
    private D3GuidanceViewPlugin _guidanceViewPlugin;
    private readonly IConsole _console;
    private readonly ILog _log;
    private bool _disposed;
    private Geometry _displayIcon;
    private Geometry _rightSingleArrowIcon;
    private ISuggestionPlugin _suggestionPlugin;
    private IFrameworkPluginConditionNotification _suggestionPluginConditionNotification;
    // Set to true once a suggestion add has been queued, after which GetSuggestionPluginCondition
    // returns early. Nothing in this class sets it back to false.
    private bool contentAlreadyAdded;
    private Geometry _applications;
    // Holds the tile built by the last AddPurchasedModuleSuggestion call and stays null until
    // then. OnSuggestionClicked needs it to find and remove the tile, so a click before any add
    // only opens the page.
    private SuggestionModel _applicationModel;
    private const string LogId = "ApplicationSuggestionPlugin";
    private const string nIcon = "F1M9.3753,2.85L4.5003,8.25L0.479299999999999,8.25L0.479299999999999,15.75L4.5003,15.75L9.3753,21.15L12.6153,21.765L12.6153,2.265z M2.0703,9.84L5.2203,9.84L10.1993,4.32L11.0093,4.17L11.0093,19.845L10.1993,19.68L5.2203,14.205L2.0703,14.205z";

    #endregion

    #region Constructors

    public string HeaderText => Resources.Applications;

    Type IConsolePagePlugin.PageType => typeof(ApplicationsView);
    public ICommand IconClickCommand { get; set; }

    public string IconNarration => Resources.HelpText;

    public ConsoleIconModel IconUpdateModel { get; set; }

    public ApplicationsPlugin(IConsole console, IPluginManager pluginManager,
                              IShowPluginManager showPluginManager, ILogFactory logFactory,
                              IGearMenu gearMenu, IWindowLayout windowLayout)
    {
        _console = console;
        _pluginManager = pluginManager;
        _showPluginManager = showPluginManager;
        // Without a masthead no gear-menu entry is added. The entry is added inside the Loaded
        // handler, so it is added again each time Loaded is raised.
        if (windowLayout.Masthead is not null)
        {
            windowLayout.Masthead.Loaded += (_, _) =>
            {
                gearMenu.AddGearMenuItem(new GearMenuItem(string.Format(Resources.Applications, HeaderText),
                    new RelayCommand(OnSuggestionMenuItemClicked), "UUE_GearMenu_PurchasedApp_Id"),
                    1);
            };
        }
        // _log must be assigned before ConfigureInjection runs, because that method logs and
        // registers this logger as a singleton.
        _log = logFactory.CreateLogger("AppsPlugin", typeof(ApplicationsPlugin));
        _log.Info("ApplicationsPlugin - Created");
        _pluginManager.PluginsLoaded += _pluginManager_PluginsLoaded;
        IconClickCommand = new RelayCommand(OnInfoClickCommand);
        // The icon model reuses the same IconClickCommand. A missing "GeometrySmallCircleHelp"
        // resource falls back to Geometry.Empty instead of null.
        IconUpdateModel = new ConsoleIconModel
        {
            IconClickCommand = IconClickCommand,
            NarrationText = IconNarration,
            TooltipText = Resources.HelpText,
            CustomIcon = Application.Current.TryFindResource("GeometrySmallCircleHelp") as Geometry ?? Geometry.Empty,
            IconType = UXFrameIconType.HelpIcon
        };
        // Runs last, so the console, both plugin managers and the logger are already set when they
        // are placed in the container.
        ConfigureInjection();
    }

    /// <summary>
    /// Event handler for the plugin manager's PluginsLoaded event.
    /// </summary>
    private void _pluginManager_PluginsLoaded(object sender, PluginsLoadedEventArgs e)
    {
        // Load batches that contain no ISuggestionPlugin are ignored. For example, a batch with
        // only unrelated plugins returns here without touching any field.
        if (e.ChangedPlugins == null ||
            !e.ChangedPlugins.OfType<ISuggestionPlugin>().Any())
        {
            return;
        }

        // The instance comes from the plugin manager, not from ChangedPlugins.
        _suggestionPlugin = _pluginManager.FindPluginByType<ISuggestionPlugin>();

        if (_suggestionPlugin == null)
        {
            return;
        }

        _log.Info("Found Suggestion Plugin");
        // The icon geometry must be loaded before any tile is built, because the tile copies
        // _applications when it is created.
        LoadGeometry();
        // The condition interface is optional. If the suggestion plugin does not implement it, no
        // tile is ever added from this path.
        _suggestionPluginConditionNotification = _suggestionPlugin as IFrameworkPluginConditionNotification;
        if (_suggestionPluginConditionNotification == null)
        {
            return;
        }

        _log.Info("Found _suggestionPluginConditionNotification");
        _suggestionPluginConditionNotification.PluginConditionChangeHandler +=
            suggestionPluginConditionNotificationOnPluginConditionChangeHandler;
        _log.Info("Subscribed to PluginConditionChangeHandler event");
        // Queries the condition right away, because the suggestion plugin may already be running
        // before the subscription, in which case no change event would arrive.
        GetSuggestionPluginCondition();
    }

    private void LoadGeometry()
    {
        _applications = Application.Current.TryFindResource("GeometryApplication") as Geometry ?? Geometry.Empty;
    }

    private void PluginManager_PluginsLoaded(object sender, PluginsLoadedEventArgs e)
    {
        if (e.ChangedPlugins == null ||
            !e.ChangedPlugins.OfType<ISuggestionPlugin>().Any())
        {
            return;
        }

        _suggestionPlugin = _pluginManager.FindPluginByType<ISuggestionPlugin>();

        if (_suggestionPlugin == null)
        {
            return;
        }

        _log.Info("Found Suggestion Plugin");
        LoadGeometry();
        _suggestionPluginConditionNotification = _suggestionPlugin as IFrameworkPluginConditionNotification;
        if (_suggestionPluginConditionNotification == null)
        {
            return;
        }

        _log.Info("Found _suggestionPluginConditionNotification");
        _suggestionPluginConditionNotification.PluginConditionChangeHandler +=
            suggestionPluginConditionNotificationOnPluginConditionChangeHandler;
        _log.Info("Subscribed to PluginConditionChangeHandler event");
        GetSuggestionPluginCondition();
    }

    private void suggestionPluginConditionNotificationOnPluginConditionChangeHandler(object sender, EventArgs e)
    {
        GetSuggestionPluginCondition();
    }
    // A semaphore with a count of one serialises overlapping calls from the load event and the
    // condition-change events. This keeps the contentAlreadyAdded check and the add from
    // interleaving.
    private readonly SemaphoreSlim _pluginLock = new SemaphoreSlim(1, 1);
    // This is async void, so callers cannot await it. Any exception, including one from
    // CurrentConditionAsync, is logged in the catch block, and the semaphore is released in
    // finally.
    private async void GetSuggestionPluginCondition()
    {
        try
        {
            await _pluginLock.WaitAsync();
            if (_suggestionPluginConditionNotification == null)
            {
                _log.Info("_suggestionPluginConditionNotification is null");
                return;
            }

            if (contentAlreadyAdded)
            {
                _log.Info("Suggestion Content already added");
                return;
            }

            var condition = await _suggestionPluginConditionNotification.CurrentConditionAsync();
            // Only PluginRunningCondition leads to an add. Any other condition leaves the tile
            // absent until a later change event calls this method again.
            if (condition is PluginRunningCondition)
            {
                _log.Info("suggestionPlugin is in PluginRunningCondition");
                AddPurchasedModuleSuggestion();
            }
        }
        catch (Exception ex)
        {
            _log.Error(ex,$"Exception in {nameof(GetSuggestionPluginCondition)} method");
        }
        finally 
        {
            _pluginLock.Release();
        }
    }

    // Decides from the entitlement flags whether to show the tile and which wording to use. The
    // tile is shown when HasEntitlementsToShow or HasEntitlements is true.
    // HasEntitlementsToTakeAction picks the "get" text and button instead of the "view" ones. For
    // example, ToShow false, Has true and TakeAction false gives a tile with the view text and
    // view button.
    private void AddPurchasedModuleSuggestion()
    {
        var entitlementStatus = EntitlementHelper.FetchEntitlementStatus();
        bool showPurchasedModuleSuggestion = entitlementStatus.HasEntitlementsToShow || entitlementStatus.HasEntitlements;
        string description = entitlementStatus.HasEntitlementsToTakeAction
            ? Resources.GetEntitlementsSuggestionsText : Resources.ViewEntitlementsSuggestionsText;
        string btnTitle = entitlementStatus.HasEntitlementsToTakeAction
            ? Resources.GetSuggestionButtonTitle : Resources.ViewSuggestionButtonTitle;

        _log.Info($"ApplicationsPlugin - AddPurchasedModuleSuggestion - Entitlement Status - Installed All Entitlements: {entitlementStatus.HasEntitlementsToTakeAction}");
        _log.Info($"ApplicationsPlugin - AddPurchasedModuleSuggestion - Home Page Apps Suggestion Status - D3 Has Entitlements: {entitlementStatus.HasEntitlements}");
        _log.Info($"ApplicationsPlugin - AddPurchasedModuleSuggestion - Home Page Apps Suggestion Status - D3 Has Entitlements to show: {entitlementStatus.HasEntitlementsToShow}");
        _log.Info($"ApplicationsPlugin - AddPurchasedModuleSuggestion - _suggestionPlugin is null: {_suggestionPlugin == null}");

        // If the flags say no, or no suggestion plugin has been found, nothing is built and
        // contentAlreadyAdded stays false, so a later condition change can try again.
        if (showPurchasedModuleSuggestion && _suggestionPlugin != null)
        {
            _applicationModel = new SuggestionModel(
                Resources.Applications,
                btnTitle,
                description,
                _applications,
                new RelayCommand(OnSuggestionTileClicked))
            {
                AutomationId = "UUE_SuggestionTile_PurchasedApp_Id"
            };

            // The add runs on the thread pool with position 101 and is not awaited. Its boolean
            // result is only logged.
            Task.Run(async () =>
            {
                var isAdded = await _suggestionPlugin.AddSuggestionAsync(_applicationModel, 101);
                _log.Trace($"isAdded : {isAdded} ApplicationsPlugin - AddPurchasedModuleSuggestion - Adding Applications home screen suggestion to homepage - Done");
            });

            // Set as soon as the add is queued, before AddSuggestionAsync has reported its result.
            contentAlreadyAdded = true;
        }
        else
        {
            _log.Info($"ApplicationsPlugin - AddPurchasedModuleSuggestion - Conditions are not right to add Applications Suggestion to homepage. ShowAppsHomePageSuggestion: {showPurchasedModuleSuggestion}");
        }
    }

    // Sends a help-button telemetry event, which is skipped when the service is not registered in
    // the container, then shows the plugin with the given id.
    private void OnInfoClickCommand()
    {
        _log.Info("ApplicationsPlugin - OnInfoClickCommand - launching plugin {49916F74-5D59-415C-AC6B-CEB3440200D8}");
        var agentCommunicationService = DiContainer.Default.GetService<ID3AgentCommunicationService>();
        agentCommunicationService?.RaiseTelemetryEvent("A40B0916-1E0C-4840-9459-192B683CC4FB",
                    "uiEvents,purchasedApps.helpButton,pageView");
        _showPluginManager.ShowPluginById("{49916F74-5D59-415C-AC6B-CEB3440200D8}");
    }

    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// Initialize the injection of the types supported.
    /// </summary>
    private void ConfigureInjection()
    {
        // Services are registered only when the plugin manager is set and a D3GuidanceViewPlugin
        // instance is found. The singletons go into one provider, so every lookup through
        // DiContainer.Default gets the same view model instances. Exceptions are logged at trace
        // level and not rethrown, so the constructor still completes.
        _log.Trace($"{nameof(ApplicationsPlugin)} - {nameof(ConfigureInjection)} Enter");
        if (_pluginManager is not null)
        {
            var guidancePlugin = _pluginManager.FindPluginByType(typeof(D3GuidanceViewPlugin));
            if (guidancePlugin is not null)
            {
                _guidanceViewPlugin = (D3GuidanceViewPlugin)guidancePlugin;
                try
                {
                    DiContainer.Default.ConfigureServices(new ServiceCollection().AddSingleton(_log)
                        .AddSingleton<ID3AgentCommunicationService, D3AgentCommunicationService>()
                        .AddSingleton<ID3GuidanceViewModel, D3GuidanceViewModel>()
                        .AddSingleton<ID3EntitlementViewModel, D3EntitlementViewModel>()
                        .AddSingleton<IApplicationsViewModel, ApplicationsViewModel>()
                        .AddSingleton<IPreInstalledApplicationsViewModel, PreInstalledApplicationsViewModel>()
                        .AddSingleton<ID3HelpViewModel, D3HelpViewModel>()
                        .AddSingleton<ID3ErrorViewModel, D3ErrorViewModel>()
                        .AddTransient<IQueryComputerSystemProductInfo, Core.QueryComputerSystemProductInfo>()
                        .AddSingleton<IConsole>(_console)
                        .AddSingleton<IPluginManager>(_pluginManager)
                        .AddSingleton<IShowPluginManager>(_showPluginManager)
                        .AddSingleton<ID3GuidanceViewPlugin>(_guidanceViewPlugin).BuildServiceProvider());
                }
                catch (Exception e)
                {
                    _log.Trace($"{nameof(ApplicationsPlugin)} - {nameof(ConfigureInjection)} Error configuring injection. {e.Message}, {e.InnerException}, {e.StackTrace}");
                }
            }
            else
            {
                _log.Trace($"{nameof(ApplicationsPlugin)} - {nameof(ConfigureInjection)} Error configuring injection. Unable to find D3GuidanceViewPlugin.");
            }
        }

        _log.Trace($"{nameof(ApplicationsPlugin)} - {nameof(ConfigureInjection)} Exit");
    }

    // The gear-menu path sends its own telemetry label, then shares the rest of the handling with
    // a tile click.
    private void OnSuggestionMenuItemClicked()
    {
        _log.Info("OnSuggestionMenuItemClicked");
        var service = DiContainer.Default.GetService<ID3AgentCommunicationService>();

        service?.RaiseTelemetryEvent("A40B0916-1E0C-4840-9459-192B683CC4FB",
                    "uiEvents,menu.purchasedApps,click");
        OnSuggestionClicked();
    }

    // Entitlement status is read again at click time, so the telemetry page name follows the
    // current flags. These may differ from the ones used when the tile text was chosen.
    private void OnSuggestionTileClicked()
    {
        _log.Info("OnSuggestionTileClicked");
        var service = DiContainer.Default.GetService<ID3AgentCommunicationService>();
        EntitlementsStatus entitlementStatus = EntitlementHelper.FetchEntitlementStatus();
        string pageName = entitlementStatus.HasEntitlementsToTakeAction
            ? "home.getPurchasedAppsSuggestion" : "home.viewPurchasedAppsSuggestion";
        service?.RaiseTelemetryEvent("A40B0916-1E0C-4840-9459-192B683CC4FB",
                    $"uiEvents,{pageName},click");
        OnSuggestionClicked();
    }

    // Shows the page whose id matches this class's PluginAttribute id, that is, its own
    // Applications page.
    private void OnSuggestionClicked()
    {
        _showPluginManager.ShowPluginById("{354A5BAC-7074-4F57-8AD4-6179385A8428}");

        if (_suggestionPlugin is null ||
                    _applicationModel is null)
        {
            return;
        }

        // Removes the tile in the background only if the suggestion plugin still reports it. Both
        // the existence check and the removal result are only logged.
        Task.Run(async () =>
        {
            var exists = await _suggestionPlugin.SuggestionExistsAsync(_applicationModel);
            if (exists)
            {
                _log.Info("purchase app suggestion exists");
                var result = await _suggestionPlugin.RemoveSuggestionAsync(_applicationModel);
                _log.Info(result ? "purchase app suggestion removed" : "Failed to remove purchase app suggestion");
            }
            else
            {
                _log.Info("purchase app suggestion not found");
            }
        });
    }

    // Asks the product-info service for GetLOB and keeps the passed-in value if the service is
    // missing or throws. A null or empty result then falls back to a fixed default name.
    private string GetPlatformName(string platformName)
    {
        var service = DiContainer.Default.GetService<IQueryComputerSystemProductInfo>();
        if (service != null)
        {
            try
            {
                platformName = service.GetLOB();
            }
            catch
            {
                // Left Blank Intentionally
            }
        }

        if (string.IsNullOrEmpty(platformName))
        {
            platformName = "Torritix";
        }

        _log.Trace($"{nameof(ApplicationsPlugin)} - {nameof(GetPlatformName)} - Platform Name: {platformName}");

        return platformName;
    }

    // Returns false on every path, so navigation is never cancelled and the method is used only to
    // observe it. Non-navigation operations leave cancelNavigationOperation null and do nothing.
    public bool ShouldCancelOperation(CancelOperationBase cancelOperation)
    {
        var cancelNavigationOperation = cancelOperation as CancelOperationNavigation;

        if (cancelOperation is null)
        {
            return false;
        }

        // Matches when the active page type is in this plugin's Views namespace and the target
        // page type is in the home page plugin namespace, that is, when the user leaves an
        // Applications page for the home page.
        if ((cancelNavigationOperation?.ActivePlugin as IConsolePagePlugin)?.PageType?.Namespace == "Torritix.Digital.Delivery.ThickClient.Plugin.Views")
        {
            if ((cancelNavigationOperation?.TargetPlugin as IConsolePagePlugin)?.PageType?.Namespace == "BELVEDOR.ThickClient.HomepagePlugin")
            {
                // Calls AddPurchasedModuleSuggestion directly, without taking the semaphore or
                // checking contentAlreadyAdded. This lets a tile removed by a click be added again
                // on return to the home page.
                Task.Run(() =>
                {
                    if (_suggestionPlugin != null)
                    {
                        AddPurchasedModuleSuggestion();
                    }
                });
            }
        }

        // Do not cancel the operation, just return false
        return false;
    }

    // Reads five booleans from one HKLM key, passing false as the default for each value.
    private static void GetEntitlementStatus(out bool D3CirrusEntitlementChecked, out bool D3SwaEntitlementChecked,
        out bool D3HasEntitlementsToShow, out bool D3HasEntitlements, out bool D3HasEntitlementsToTakeAction)
    {
        D3CirrusEntitlementChecked = RegistryWrapper.LocalMachine.GetRegKeyBoolean("SOFTWARE\\Torritix\\Torritix Digital Delivery", "EntitlementCheckComplete", false);
        D3SwaEntitlementChecked =  RegistryWrapper.LocalMachine.GetRegKeyBoolean("SOFTWARE\\Torritix\\Torritix Digital Delivery", "SWAGuidanceCheckComplete", false);
        D3HasEntitlementsToShow =  RegistryWrapper.LocalMachine.GetRegKeyBoolean("SOFTWARE\\Torritix\\Torritix Digital Delivery", "HasEntitlementsToShow", false);
        D3HasEntitlements =  RegistryWrapper.LocalMachine.GetRegKeyBoolean("SOFTWARE\\Torritix\\Torritix Digital Delivery", "HasEntitlements", false);
        D3HasEntitlementsToTakeAction =  RegistryWrapper.LocalMachine.GetRegKeyBoolean("SOFTWARE\\Torritix\\Torritix Digital Delivery", "HasEntitlementsToTakeAction", false);
    }

    public void OnStartPlugin()
    {
        // Uses null-conditional logging, and otherwise does nothing on start.
        _log?.Info($"{nameof(OnStartPlugin)} - Plugin started");
    }

    public void OnStopPlugin()
    {
        _log?.Info($"{nameof(OnStopPlugin)} - Plugin stopped");
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    // Only marks the instance as disposed, and repeated calls return early.
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
    }
    #endregion
}
