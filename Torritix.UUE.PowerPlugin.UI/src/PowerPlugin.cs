/*
 * Registers the Power feature with the client console: it builds the plugin's dependency
 * container, decides whether the feature is offered, adds a home-page tile, and supplies the page
 * type and header shown when the plugin is opened. The constructor configures the static container
 * first, so IsAvailableAsync, GetBattery and SendUiEvent can later resolve settings and
 * repositories from it. AddTileAsync reads the battery list to build the tile's title and
 * subtitle, and GetTitle stores the chosen title in the field that HeaderText returns. Clicking
 * the tile opens this plugin's own page and then pushes a click event to the monitor repository.
 */
namespace Torritix.UUE.PowerPlugin.UI
{
    using CommunityToolkit.Mvvm.DependencyInjection;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.Client.Framework.UX.WPF;
    using Torritix.UUE.CoreCommon;
    using Torritix.UUE.CoreCommon.Annunciator;
    using Torritix.UUE.CoreCommon.Configurations;
    using Torritix.UUE.CoreCommon.Monitor.Implementations;
    using Torritix.UUE.CoreCommon.Monitor.Interfaces;
    using Torritix.UUE.CoreCommon.Power.Implementations;
    using Torritix.UUE.CoreCommon.Power.Interfaces;
    using Torritix.UUE.CoreCommon.Power.Models;
    using Torritix.UUE.CoreCommon.Repositories;
    using Torritix.UUE.CoreCommon.Repositories.Implementations;
    using Torritix.UUE.CoreCommon.Repositories.Interfaces;
    using Torritix.UUE.CoreCommon.Utilities;
    using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
    using Torritix.UUE.PowerPlugin.Core.Implementations;
    using Torritix.UUE.PowerPlugin.Core.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.ViewModel;
    using Torritix.UUE.PowerPlugin.UI.ChargingMode.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.ChargingMode.ViewModels;
    using Torritix.UUE.PowerPlugin.UI.Configurations;
    using Torritix.UUE.PowerPlugin.UI.IntelligentBatteryExtender.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.IntelligentBatteryExtender.ViewModels;
    using Torritix.UUE.PowerPlugin.UI.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.Languages;
    using Torritix.UUE.PowerPlugin.UI.StickyBanners.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.StickyBanners.ViewModel;
    using Torritix.UUE.PowerPlugin.UI.TakeoverScreen.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.TakeoverScreen.ViewModels;
    using Torritix.UUE.PowerPlugin.UI.ThermalManagement.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.ThermalManagement.ViewModels;
    using Torritix.UUE.PowerPlugin.UI.ViewModels;
    using Torritix.UUE.PowerPlugin.UI.Views;
    using Torritix.UUE.UICommon.Base;
    using Microsoft.Extensions.DependencyInjection;
    using BELVEDOR.ThickClient.Interfaces;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    /// <summary>
    /// main plugin class.
    /// </summary>
    [Plugin(PowerPlugin.PluginId, PowerPlugin.PluginName, Version = PowerPlugin.PluginVersion, Category = Category.HardwareManagement)]
    [Descriptor(Description = PowerPlugin.Description)]
    [Publisher(Name = PowerPlugin.Name, Support = PowerPlugin.Support)]
    [ExcludeFromCodeCoverage]
    public sealed class PowerPlugin : PluginBase, IConsolePagePlugin, IDisposable
    {
        #region Private Fields

        // The Plugin ID.
        private const string PluginId = "{6882607A-630D-4F94-BE88-1251C1CBFD4D}";

        // The plugin name.
        private const string PluginName = "Power plugin";
        // The plugin version.
        private const string PluginVersion = "1.0.0.0";

        // Plugin's description.
        private const string Description = "Thick client power plugin";

        // Name of the Plugin.
        private const string Name = "Power plugin";

        // Support contact of the plugin.
        private const string Support = "Contact Torritix Optimizer Team";

        // Power module logger.
        private const string PowerModuleLog = "PowerModuleLog";
        private readonly IShowPluginManager _showPluginManager;
        private bool _toggleButtonChecked;
        private const string PreferencePageTitle = "Preferences";
        /// <summary>
        /// Set once a tile add completes without an exception; while it is true AddTileAsync
        /// returns early, so each instance adds the tile at most once.
        /// </summary>
        private bool _powerTileDisplayed;
        private readonly IPluginManager _pluginManager;
        /// <summary>
        /// Vector path for the tile icon, parsed once in the constructor.
        /// </summary>
        private readonly Geometry _powerIcon;
        private readonly Geometry _rightSingleArrowIcon;
        /// <summary>
        /// Built on the first AddTileAsync and reused afterwards, so its title and subtitle reflect
        /// the battery data read at that time.
        /// </summary>
        private BasicTileModel _powerTileModel;
        /// <summary>
        /// Starts as the first title resource and is overwritten by GetTitle; HeaderText returns
        /// this field.
        /// </summary>
        private string _powerTitle;
        /// <summary>
        /// Static, so every instance of this class shares one container; the constructor fills it
        /// through ConfigureServices, and the availability, battery and telemetry lookups resolve
        /// services from it.
        /// </summary>
        private static Ioc _ioc = new Ioc();
        private object _powerTileModelLock = new object();
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerPlugin"/> class.
        /// </summary>
        /// <param name="layout">Console layout object.</param>
        /// <param name="console">Console object.</param>
        /// <param name="showPluginManager">Show plugin manager object.</param>
        /// <param name="pluginManager">Plugin Manager object.</param>
        /// <param name="logFactory">The Power log.</param>
        public PowerPlugin(IWindowLayout layout, IConsole console, IShowPluginManager showPluginManager, IPluginManager pluginManager, ILogFactory logFactory) : base(console)
        {
            _toggleButtonChecked = false;
            _powerTitle = Resources.POWER_PLUGIN_TITLE1;
            // The logger and the show plugin manager must be assigned before ConfigureServices,
            // because that method registers _log and _showPluginManager as singleton instances.
            _log = logFactory.CreateLogger(PowerModuleLog, typeof(PowerPlugin));
            _showPluginManager = showPluginManager;
            _pluginManager = pluginManager;
            // Also runs Initialize, which sets up the annunciator service and passes Power.cfg to
            // a configuration reader, so all of this happens during construction.
            ConfigureServices();
            _powerIcon = Geometry.Parse(
                "M16.4871 3.30687V0.171875H10.1121V2.73688H11.6121V1.67188H14.8671V3.17188H13.9971L13.2471 4.67188H18.2121V22.0719H8.3271V17.1669L6.8271 18.9669V23.6319H19.8921V3.30687H16.4871Z " +
                "M6.7671 16.5819L12.7671 9.78687H9.3321L11.8521 4.29688H5.4921L0.7971 14.1069H4.1871L0.1521 24.1719L6.7671 16.5819ZM3.2721 12.5469L6.4521 5.85687H9.4521L6.7971 11.2719H9.2871L5.0271 16.1919L6.5271 12.5469H3.2721Z");
            // TryFindResource yields null when the key is missing, and the fallback gives the tile
            // an empty geometry instead of a null icon.
            _rightSingleArrowIcon = (Geometry)(Application.Current.TryFindResource("GeometryRightSingleArrow") ?? Geometry.Empty);
            (_console as IPluginManagerExposer).PluginManager.PluginsStarted += OnPluginsStarted;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Handles the plugins started event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event args.</param>
        private void OnPluginsStarted(object sender, PluginsStartedEventArgs args)
        {
            if (args?.ChangedPlugins != null)
            {
                var _ = args.ChangedPlugins.Any();
            }
        }

        /// <summary>
        /// Method to add the power tile to the home page.
        /// </summary>
        /// <param name="tilePlugin">the ITile plugin to create and register Tile in home page.</param>
        protected override async Task AddTileAsync(IBasicTilePlugin tilePlugin)
        {
            _log.Info("Calling Power Plugin AddTileAsync Method");
            if (tilePlugin == null || _powerTileDisplayed)
            {
                // A null host or an already added tile ends the call with nothing changed.
                return;
            }

            try
            {
                // Battery data is read on every call that gets this far, but it is only used when
                // the model is first built.
                var battery = GetBattery();
                if (_powerTileModel == null)
                    _powerTileModel = new BasicTileModel(GetTitle(battery), GetSubTitle(battery), _powerIcon, _rightSingleArrowIcon, new CommunityToolkit.Mvvm.Input.RelayCommand(OnTileClicked))
                    { AutomationId = "TilePowerBasic" };
                // A false result is only logged; the next line still marks the tile as displayed,
                // so later calls do not try again.
                var success = await tilePlugin.AddTileAsync(_powerTileModel, 305);
                _log.Info(success ? "Successfully added Tile" : "Failed to add Tile");
                _powerTileDisplayed = true;
            }
            catch (Exception ex)
            {
                // Any exception here, including one from building the model, leaves
                // _powerTileDisplayed false, so a later call tries again.
                _log.Error(ex, "Power option is not displayed in RalveZa homepage and threw exception.");
            }
        }

        /// <summary>
        /// Method to get sub title based on battery capacity.
        /// </summary>
        /// <param name="batteries">List of battery type</param>
        /// <returns>Sub title for power tile.</returns>
        private string GetSubTitle(IBatteryInfoModel[] batteries)
        {
            // Null gives the second subtitle. An empty array also gives the second one, because
            // All is true for no elements. The first subtitle is used only when at least one
            // battery is of a known type.
            if (batteries != null && !batteries.All(b => b.Type == Torritix.UUE.CoreCommon.Power.Models.BatteryTypeModel.UnknownTypeBattery))
            {
                return Resources.POWER_PLUGIN_SUBTITLE1;
            }
            return Resources.POWER_PLUGIN_SUBTITLE2;
        }

        /// <summary>
        /// Method to get title of the plugin based on battery availability.
        /// </summary>
        /// <param name="batteries">List of battery type</param>
        /// <returns>Title for power tile.</returns>
        private string GetTitle(IBatteryInfoModel[] batteries)
        {
            // Only a null or empty list selects the second title; any non-empty list, even one
            // holding only unknown-type batteries, keeps the first title, while GetSubTitle then
            // picks its second subtitle. The result is stored so HeaderText returns it.
            _powerTitle = (batteries == null || batteries.Length == 0) ?
                    Resources.POWER_PLUGIN_TITLE2 : Resources.POWER_PLUGIN_TITLE1;

            return _powerTitle;
        }

        /// <summary>
        /// Method to set state of the plugin.
        /// Plugin state can be Enabled or Disabled and Available or Not Available.
        /// </summary>
        /// <returns>True or False.</returns>
        protected override Task<bool> IsAvailableAsync()
        {
            // The installed-feature check comes first; when it fails, no service is resolved and
            // the hardware checks are skipped.
            if (!RegistrySettingsHelper.IsFeatureInstalled("Power"))
            {
                _log.Info($"{nameof(IsAvailableAsync)}: Power feature is not installed.");
                return Task.FromResult(false);
            }

            // Both branches complete synchronously through Task.FromResult.
            return Task.FromResult(IsPowerAvailable());
        }

        /// <summary>
        /// Checks if Power plugin is available based on hardware support.
        /// </summary>
        /// <returns>True if supported.</returns>
        private bool IsPowerAvailable()
        {
            // A missing settings service counts as not supported through the ?? false fallback.
            var thermalManagementSettings = _ioc.GetService<IThermalManagementSettings>()?.IsUSTTSupported() ?? false;
            if (thermalManagementSettings == true)
            {
                _log.Info($"{nameof(IsPowerAvailable)}: Power available --> Thermal-Supported: {thermalManagementSettings}");
                return true;
            }

            // Resolved once and used for both battery checks below; if it is null, both statuses
            // become null and neither check matches.
            var batterySettings = _ioc.GetService<IBatterySettings>();
            var dynamicCharge = batterySettings?.DynamicChargePluginStatus;
            // Any one of these three dynamic-charge states is enough; any other state, or null,
            // falls through to the battery extender check.
            if (dynamicCharge is Torritix.UUE.PowerPlugin.Core.Models.DynamicChargeStatus.Normal or Torritix.UUE.PowerPlugin.Core.Models.DynamicChargeStatus.CustomChargeMode or Torritix.UUE.PowerPlugin.Core.Models.DynamicChargeStatus.AdvancedChargeMode)
            {
                _log.Info($"{nameof(IsPowerAvailable)}: Power available --> DynamicChargeStatus: {dynamicCharge}");
                return true;
            }

            var intelligentBattery = batterySettings?.IntelligentBatteryExtenderStatus;
            if (intelligentBattery == Torritix.UUE.PowerPlugin.Core.Models.IntelligentBatteryExtenderStatus.Normal)
            {
                _log.Info($"{nameof(IsPowerAvailable)}: Power available --> IntelligentBatteryStatus: {intelligentBattery}");
                return true;
            }

            // Reached only when all three checks fail; the log carries each value so the reason
            // can be read from it.
            _log.Warning($"{nameof(IsPowerAvailable)}: Power is not available  -- Thermal-Supported: {thermalManagementSettings}, " +
                $"DynamicCharge: {dynamicCharge}, IntelligentBattery: {intelligentBattery}");
            return false;
        }

        /// <summary>
        /// Method to get battery details.
        /// </summary>
        /// <returns>Returns battery information as IBatteryInfoModel array.</returns>
        private IBatteryInfoModel[] GetBattery()
        {
            // Returns null both when the repository cannot be resolved and when reading throws;
            // GetTitle and GetSubTitle treat null as no battery.
            var batteryRepository = _ioc.GetService<IBatteryRepository>();
            try
            {
                return batteryRepository?.GetAllBatteryInfo();
            }
            catch (Exception ex)
            {
                _log.Error(ex, "GetBatteryinfo throws an error");
                return null;
            }
        }
        #endregion

        #region Tile click handling

        /// <summary>
        /// Method that handles Mouse Click.
        /// </summary>
        private void OnTileClicked()
        {
            try
            {
                // Opens this plugin's own page through its ID; if that throws, the click event is
                // not sent.
                _console.ShowPluginById(PluginId);
                SendUiEvent("home.powerTile");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Power: Tile Click raised an exception.");
            }
        }
        /// <summary>
        /// Method to send UI events for logging.
        /// </summary>
        /// <param name="clickOn">clicked on target page or action.</param>
        private void SendUiEvent(string clickOn)
        {
            // A null repository means no event is pushed and the logged response is empty.
            var _monitorRepository = _ioc.GetService<IMonitorRepository>();
            try
            {
                var time = DateTime.UtcNow;
                // One click is recorded, with first and last time set to the same instant.
                var response = _monitorRepository?.PushUiEventData(new Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventData
                {
                    ClickOn = clickOn,
                    Event = Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventAction.Click,
                    Count = 1,
                    FirstTime = time,
                    LastTime = time
                });
                _log.Info($"SendUiEvent [{Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventAction.Click} {clickOn}]: {response}");
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a telemetry failure does not undo or
                // interrupt the navigation already done.
                _log.Error(ex, $"SendUiEvent [{Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventAction.Click} {clickOn}]: failed");
            }
        }
        #endregion

        #region[Landing Page]

        /// <summary>
        /// Method gets the plugin title.
        /// </summary>
        public string HeaderText
        {
            get
            {
                // Holds the last GetTitle result, or the first title resource if no tile has been
                // built yet.
                return _powerTitle;
            }
        }

        /// <summary>
        /// Method that returns the Power page type.
        /// </summary>
        public Type PageType
        {
            get
            {
                return typeof(PowerView);
            }
        }
        #endregion

        /// <summary>
        /// Configures services for the Battery stickybanner, thermal management, battery charging, Takeover screen. 
        /// </summary>
        private void ConfigureServices()
        {
            // Shared settings and repositories are singletons, the sticky banner view model is
            // created anew on each request, and the page view models are scoped; the console, show
            // plugin manager and log are registered as the existing instances.
            _ioc.ConfigureServices(new ServiceCollection()
                .AddSingleton<IConsole>(_console)
                .AddSingleton<IShowPluginManager>(_showPluginManager)
                .AddSingleton<ILog>(_log)
                .AddSingleton<IRepository, Repository>()
                .AddSingleton<IMonitorRepository, MonitorRepository>()
                .AddSingleton<IPowerConfiguration, PowerConfiguration>()
                .AddSingleton<IBatterySettings, BatterySettings>()
                .AddSingleton<IBatteryRepository, BatteryRepository>()
                .AddSingleton<IBatteryStickBannerSettings, BatteryStickBannerSettings>()
                .AddSingleton<IStickyBannerRepository, StickyBannerRepository>()
                .AddSingleton<IThermalManagementRepository, ThermalManagementRepository>()
                .AddSingleton<IThermalManagementSettings, ThermalManagementSettings>()
                .AddSingleton<IDeviceInfoProvider, DeviceInfoProvider>()
                .AddTransient<IStickyBannerViewModel,StickyBannerViewModel>()
                .AddScoped<IIntelligentBatteryExtenderViewModel, IntelligentBatteryExtenderViewModel>()
                .AddScoped<IChargingModeViewModel, ChargingModeViewModel>()
                .AddScoped<IBatteryInfoViewModel, BatteryInfoViewModel>()
                .AddScoped<IThermalManagementViewModel, ThermalManagementViewModel>()
                .AddScoped<IPowerTakeoverScreenViewModel, PowerTakeoverScreenViewModel>()
                .AddScoped<IPowerViewModel, PowerViewModel>()
                .BuildServiceProvider());
            // The container is built and published through IocContainer before Initialize runs.
            IocContainer.AddIoC(_ioc);
            Initialize();
        }

        /// <summary>
        /// Registers services
        /// </summary>
        private void Initialize()
        {
            // The annunciator container is held by IocContainer, so it is created here only if no
            // earlier caller registered one.
            var annunciatorService = IocContainer.GetAnnunciatorDependencies();
            if (annunciatorService == null)
            {
                Ioc annunciatorIoc = new Ioc();
                annunciatorIoc.ConfigureServices(new ServiceCollection()
                    .AddSingleton<IClientAnnunciatorService, ClientAnnunciatorService>()
                    .BuildServiceProvider());
                IocContainer.AddAnnunciatorDependencies(annunciatorIoc);
                annunciatorService = IocContainer.GetAnnunciatorDependencies();
                // The service is initialized with this plugin's console and log only in this
                // branch; when a container already existed, its service is left as it is.
                annunciatorService?.GetService<IClientAnnunciatorService>()?.Initialize(_console, _log);
            }

            // Application data setup runs before the Power.cfg configuration is read.
            new ApplicationDataSetup().Initialize();
            var configFileReader = new ConfigurationFile<PowerConfiguration>(_log);
            configFileReader.Configure("Power.cfg");
        }

        /// <summary>
        /// Disposes event handler
        /// </summary>
        public void Dispose()
        {
            (_console as IPluginManagerExposer).PluginManager.PluginsStarted -= OnPluginsStarted;
        }
    }
}
