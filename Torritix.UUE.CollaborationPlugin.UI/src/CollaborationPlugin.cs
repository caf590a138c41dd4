/*
 * Adds a Collaboration tile and page to the host console and builds the dependency container that
 * the page's view models and services resolve from. The constructor prepares the tile's icons and
 * its click command, creates the device change handler, fills the static Ioc container and
 * subscribes to plugin start notifications. The base class calls IsAvailableAsync and
 * AddTileAsync, and the tile is added only when the touchpad service reports it is both available
 * and present. A tile click opens the plugin page, marks the first launch in configuration and on
 * the touchpad service, and records a click event through the monitor repository.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CollaborationPlugin.Core.Interfaces;
using Torritix.UUE.CollaborationPlugin.Core.Services;
using Torritix.UUE.CollaborationPlugin.UI.Configurations;
using Torritix.UUE.CollaborationPlugin.UI.Helpers;
using Torritix.UUE.CollaborationPlugin.UI.Interfaces;
using Torritix.UUE.CollaborationPlugin.UI.Languages;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Interfaces;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.ViewModels;
using Torritix.UUE.CollaborationPlugin.UI.ViewModel;
using Torritix.UUE.CoreCommon;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.CoreCommon.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Repositories.Implementations;
using Torritix.UUE.CoreCommon.Repositories.Interfaces;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;
using RelayCommand = CommunityToolkit.Mvvm.Input.RelayCommand;
using Resources = Torritix.UUE.CollaborationPlugin.UI.Languages.Resources;
using UiEventAction = Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventAction;
using UiEventData = Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventData;
using System;
using Torritix.UUE.CoreInterfaces.Collaboration;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Views;

namespace Torritix.UUE.CollaborationPlugin.UI
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.CoreServices)]
    [Descriptor(Description = Description)]
    [Client.Framework.Common.Annotations.Publisher(Name = Name, Support = Support)]
    [ExcludeFromCodeCoverage]
    public sealed class CollaborationPlugin : PluginBase, IConsolePagePlugin
    {
        private const string PluginId = "{16C92F76-04E8-453F-B9F8-407DBC026F4D}";
        private const string PluginName = "Collaboration Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "Thick Client Collaboration Plugin";
        private const string Name = "Collaboration";
        private const string Support = "Contact Torritix Optimizer Team";
        private const string CollaborationPluginLog = "CollaborationPluginLog";

        private readonly IShowPluginManager _showPluginManager;
        private readonly IDeviceChangeHandler _deviceChangeHandler;

        private readonly IPluginManager _pluginManager;

        /// <summary>
        ///     Geometry of the icon displayed on console tile
        /// </summary>
        private Geometry _displayIcon;

        /// <summary>
        ///     Geometry of the arrow icon displayed on console tile
        /// </summary>
        private Geometry _rightSingleArrowIcon;

        /// <summary>
        /// Static so that code outside this instance can read the container through the Ioc
        /// property; ConfigureServices replaces this initial empty container with the populated
        /// one.
        /// </summary>
        private static Ioc _ioc = new Ioc();
        private readonly BasicTileModel _tileModel;
        public string HeaderText => Resources.COLLABORATION_PLUGIN_TITLE;

        public System.Type PageType => typeof(Views.CollaborationMainView);

        public static Ioc Ioc
        {
            get => _ioc;
            set => _ioc = value;
        }

        #region Init
        public CollaborationPlugin(IConsole console, IPluginManager pluginManager, IShowPluginManager showPluginManager,
            ILogFactory logFactory)
            : base(console)
        {
            _showPluginManager = showPluginManager;
            _pluginManager = pluginManager;
            _log = logFactory.CreateLogger(CollaborationPluginLog, typeof(CollaborationPlugin));

            //Configuration to set geometry object to path values        
            var geometry = Geometry
                .Parse("M0 0V18H24V0H0ZM1.605 13.08H11.205V16.5H1.605V13.08ZM22.395 16.5H12.795V13.065H22.395V16.5ZM1.605 11.46V1.575H22.395V11.46H1.605Z");
            _displayIcon = PathGeometry.CreateFromGeometry(geometry);

            // TryFindResource gives null when the application has no such resource, so
            // Geometry.Empty keeps the tile's arrow geometry non-null.
            _rightSingleArrowIcon = (Geometry)Application.Current.TryFindResource("GeometryRightSingleArrow") ?? Geometry.Empty;

            _tileModel = new BasicTileModel(Resources.COLLABORATION_PLUGIN_TITLE, Resources.COLLABORATION_PLUGIN_SUBTITLE,
                _displayIcon, _rightSingleArrowIcon, new RelayCommand(OnTileClicked)) { AutomationId = "TileCollaborationBasic" };

            // Initiate Device Change Handler
            _deviceChangeHandler = new DeviceChangeHandler(_console, _log, _tileModel);

            // Must run after _log and _deviceChangeHandler are set, because both instances are
            // registered as singletons in the container it builds.
            ConfigureServices();

            _console.PluginManager.PluginsStarted += PluginManagerOnPluginsStarted;

            // Asks the plugin manager for the collaboration service plugin, allowing it to be
            // loaded on demand while the plugin is being constructed.
            _console.PluginManager.FindPluginByType(typeof(ICollaborationService), PluginResolution.LoadOnDemand);
        }

        #endregion

        #region TilePlugin
        /// <summary>
        /// Called with the host's tile plugin; a null host or an unavailable touchpad service ends
        /// the method without adding a tile, and only the log records why.
        /// </summary>
        protected override async Task AddTileAsync(IBasicTilePlugin tilePlugin)
        {
            _log.Info($"Calling Collabaration Plugin AddTileAsync Method");

            if (tilePlugin is null)
            {
                return;
            }

            // A missing ICollaborationTouchpadService resolves to null and both flags fall back to
            // false, so the tile is not added.
            bool pluginAvailable = _ioc.GetService<ICollaborationTouchpadService>()?.IsAvailable ?? false;
            bool isCtpPresent = _ioc.GetService<ICollaborationTouchpadService>()?.IsCTPPresent ?? false;
            if (!pluginAvailable || !isCtpPresent)
            {
                _log.Info($"Collaboration Plugin is not available. {nameof(pluginAvailable)}:{pluginAvailable}, isCTPPresent:{isCtpPresent}");
                return;
            }

            _log.Info("Collaboration Plugin is available");
            // Passes the tile model built in the constructor, so the tile shares its click command
            // and icons; the boolean result is only logged.
            var result = await tilePlugin.AddTileAsync(_tileModel, 45);
            _log.Info(result ? "Successfully added Tile" : "Failed to add Tile");
        }

        /// <summary>
        /// Runs on every PluginsStarted event, ignoring null arguments and empty change lists;
        /// exceptions are logged rather than allowed to reach the plugin manager.
        /// </summary>
        private void PluginManagerOnPluginsStarted(object sender, PluginsStartedEventArgs args)
        {
            if (args?.ChangedPlugins == null || !args.ChangedPlugins.Any())
            {
                return;
            }
            try
            {
                HandleCollaborationServicePlugin(args);
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Exception in {nameof(PluginManagerOnPluginsStarted)} Method.");
            }
        }

        private void HandleCollaborationServicePlugin(PluginsStartedEventArgs args)
        {
            // Only reacts when at least one of the started plugins implements
            // ICollaborationService.
            if (!args.ChangedPlugins.OfType<ICollaborationService>().Any())
            {
                return;
            }
            var collaborationServicePlugin = _console.PluginManager.FindPluginByType(typeof(ICollaborationService), PluginResolution.LoadOnDemand) as ICollaborationService;
        }

        /// <summary>
        /// Bound to the tile's RelayCommand, so it runs on each tile click.
        /// </summary>
        private void OnTileClicked()
        {
            // Collaboration tile is clicked. Navigate to this plugin.
            _showPluginManager.ShowPluginById(PluginId);

            var configuration = _ioc.GetService<ICollaborationConfiguration>();
            // Traced: with no configuration, the null-conditional gives null, the negation stays
            // null and ?? turns it into true; a stored false also gives true; a stored true gives
            // false. The block therefore runs on the first launch, or on every click when no
            // configuration resolves.
            if (!configuration?.CollaborationTouchpadPageLaunched ?? true)
            {
                if (configuration != null)
                {
                    configuration.CollaborationTouchpadPageLaunched = true;
                }

                _ioc.GetService<ICollaborationTouchpadService>()?.SetCtpGuiPageLaunched();
                _log.Info($"The first time that CTP Page is launched.");
            }

            // The click is recorded after navigation and the first-launch handling, and a failure
            // there is only logged by SendUiEvent.
            SendUiEvent("home.collaborationTouchpadTile");
        }
        #endregion

        #region Overrides
        private void ConfigureServices()
        {
            // Each construction builds a new container, and since the field is static it replaces
            // whatever container an earlier instance left there.
            _ioc = new Ioc();

            // Log, show-plugin manager and device change handler are registered as the existing
            // instances; the main view model and the two takeover screen view models are scoped,
            // the remaining services singletons created by the container.
            _ioc.ConfigureServices(new ServiceCollection()
                .AddSingleton(_log)
                .AddSingleton(_showPluginManager)
                .AddScoped<ICollaborationMainViewModel, CollaborationMainViewModel>()
                .AddSingleton<ICollaborationTouchpadService, CollaborationTouchpadService>()
                .AddSingleton<ICollaborationConfiguration, CollaborationConfiguration>()
                .AddSingleton<IVoipAppsService, VoipAppsService>()
                .AddSingleton<IDeviceChangeHandler>(_deviceChangeHandler)
                .AddSingleton<IMonitorRepository, MonitorRepository>()
                .AddSingleton<IRepository, Repository>()
                .AddSingleton<IStickyBannerRepository, StickyBannerRepository>()
                .AddScoped<ICollaborationMsTeamsGenericErrorTakeoverScreenViewModel, CollaborationMsTeamsGenericErrorTakeoverScreenViewModel>()
                .AddScoped<ICollaborationMsTeamsRequestBlockTakeoverScreenViewModel, CollaborationMsTeamsRequestBlockTakeoverScreenViewModel>()
                .AddSingleton<Torritix.UUE.CoreInterfaces.Telemetry.Providers.IDeviceInfoProvider, Torritix.UUE.CoreInterfaces.Telemetry.Providers.DeviceInfoProvider>()
                .BuildServiceProvider());

            // Hands the populated container to IocContainer after it is fully built.
            IocContainer.AddIoC(_ioc);
            new ApplicationDataSetup().Initialize();
            // configure the content of the configuration
            new ConfigurationFile<CollaborationConfiguration>(_log).Configure("Collaboration.cfg");
        }

        /// <summary>
        /// Always reports false.
        /// </summary>
        public async Task<bool> ConfigureMonthlyTelemetryDataAsync()
        {
            return false;
        }

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            _log.Info("Dispose Collaboration plugin services");
            // Removes the handler added in the constructor so the plugin manager no longer calls
            // into this instance after disposal.
            _console.PluginManager.PluginsStarted -= PluginManagerOnPluginsStarted;
        }
        protected override Task<bool> IsAvailableAsync()
        {
            // Availability depends only on whether the feature named by Name is installed
            // according to the registry helper.
            if (!RegistrySettingsHelper.IsFeatureInstalled(Name))
            {
                _log.Info($"{nameof(IsAvailableAsync)}: Collaboration feature is not installed.");
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }
        #endregion

        /// <summary>
        /// This method logs telemetry for UI events.
        /// </summary>
        /// <param name="clickOn">Type of UI event</param>
        private void SendUiEvent(string clickOn)
        {
            // Resolved outside the try, so a container failure here is not caught; a missing
            // repository makes ret null and the log shows no result.
            var monitor = _ioc.GetService<IMonitorRepository>();
            try
            {
                var now = DateTime.UtcNow;
                // A single click is recorded with first and last time both set to the same UTC
                // instant.
                var ret = monitor?.PushUiEventData(new UiEventData()
                {
                    ClickOn =clickOn,
                    Event = UiEventAction.OnClick,
                    Count = 1,
                    FirstTime = now,
                    LastTime = now
                });
                _log.Info($"SendUiEvent [{UiEventAction.OnClick} {clickOn}]: {ret}");
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"SendUiEvent [{UiEventAction.OnClick} {clickOn}]: failed");
            }
        }
    }
}
