/*
 * Adds up to three suggestion tiles (battery, display and thermal) to another plugin that
 * implements ISuggestionPlugin, and logs a UI click event when a tile is used. The constructor
 * builds a private service container and subscribes to the plugin manager's PluginsLoaded event.
 * When a suggestion plugin appears, the handler resolves SubAgentStatusCheckHelper from that
 * container and waits for its Ready event. Ready then starts a background task that checks which
 * target plugins are available and, for each one that qualifies, builds the tile on the WPF
 * dispatcher. Clicking a tile opens a plugin by id and pushes a click record through the monitor
 * repository.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Power.Implementations;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.SuggestionPlugin.UI.Languages;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ILog = Torritix.Client.Framework.Common.ILog;
using Torritix.UUE.UICommon.Base;

namespace Torritix.UUE.SuggestionPlugin.UI
{
    [Plugin("{93015C56-A7CE-45C9-B3A2-2DEF1DEA38A7}", Name, Version = PluginVersion, Category = Category.OPERATIONS)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    public class SuggestionPlugin : IThickClientPlugin
    {
        private const string PluginId = "{93015C56-A7CE-45C9-B3A2-2DEF1DEA38A7}";
        private const string PluginName = "Suggestion Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "Thick client Suggestion plugin";
        private const string Name = "Suggestion Plugin";
        private const string Support = "Contact Torritix Optimizer Team";
        private const string SuggestionPluginLog = "SuggestionPluginLog";
        /// <summary>
        /// Upper bound on the tiles AddSuggestions adds; the counter only grows when
        /// AddSuggestionAsync reports success.
        /// </summary>
        private const int MaxSuggestionCount = 3;
        private readonly IConsole _console;
        private readonly IPluginManager _pluginManager;
        private readonly ILog _log;
        /// <summary>
        /// Container private to this plugin, filled by ConfigureServices; the event handlers,
        /// HasBattery and SendUiEvent resolve their services from it.
        /// </summary>
        private Ioc _ioc;
        /// <summary>
        /// Set only when a PluginsLoaded event includes an ISuggestionPlugin; until then the
        /// Add*Suggestion methods return false.
        /// </summary>
        private ISuggestionPlugin _suggestionPlugin;
        private SubAgentStatusCheckHelper _subAgentStatusCheckSvc;

        /// <summary>
        /// Battery Pack geometry
        /// </summary>
        private const string nGeometryBattery =
            @"M16.4949 3.135V0H10.1199V2.565H11.6199V1.5H14.8749V3H14.0049L13.2549 4.5H18.2199V21.9H8.33491V16.995L6.83491 18.795V23.46H19.8999V3.135H16.4949Z M6.77491 16.41L12.7749 9.615H9.33991L11.8599 4.125H5.49991L0.804912 13.935H4.19491L0.159912 24L6.77491 16.41ZM3.27991 12.375L6.45991 5.685H9.45991L6.80491 11.1H9.29491L5.03491 16.02L6.53491 12.375H3.27991Z";

        public SuggestionPlugin(IConsole console, IPluginManager pluginManager, ILogFactory logFactory)
        {
            _console = console;
            _pluginManager = pluginManager;
            // The logger is created before ConfigureServices so that the same instance can be
            // registered in the container.
            _log = logFactory.CreateLogger(SuggestionPluginLog, typeof(SuggestionPlugin));
            _ioc = new Ioc();
            // The container must be filled before the PluginsLoaded subscription, because the
            // handler resolves SubAgentStatusCheckHelper from it.
            ConfigureServices();

            _pluginManager.PluginsLoaded += PluginManager_PluginsLoaded;
        }

        private void PluginManager_PluginsLoaded(object sender, PluginsLoadedEventArgs e)
        {
            // A null change list, or one with no ISuggestionPlugin in it, leaves the existing
            // state untouched.
            if ((e.ChangedPlugins is null) || !e.ChangedPlugins.OfType<ISuggestionPlugin>().Any())
            {
                return;
            }

            _suggestionPlugin = _pluginManager.FindPluginByType<ISuggestionPlugin>();
            if (_suggestionPlugin == null)
            {
                return;
            }

            _log.Info($"Found Suggestion Plugin");
            // The helper is resolved from this plugin's container. If it is null, no Ready
            // subscription is made and no suggestions are ever added.
            _subAgentStatusCheckSvc = _ioc.GetService<SubAgentStatusCheckHelper>();
            if (_subAgentStatusCheckSvc != null)
            {
                // The container registers the helper as a singleton, so a later PluginsLoaded
                // event yields the same instance; removing the handler before adding it keeps
                // exactly one subscription.
                _subAgentStatusCheckSvc.Ready -= SubAgentStatusCheckSvc_Ready;
                _subAgentStatusCheckSvc.Ready += SubAgentStatusCheckSvc_Ready;
            }
        }

        private void SubAgentStatusCheckSvc_Ready(object? sender, EventArgs e)
        {
            // The handler removes itself first, so a later Ready does not add the tiles a second
            // time.
            _subAgentStatusCheckSvc.Ready -= SubAgentStatusCheckSvc_Ready;
            AddSuggestions();
        }

        /// <summary>
        /// Returns true if any reported battery has a known type (not UnknownTypeBattery), and false
        /// for an empty list. Returns null when the repository or its list is null, or when the
        /// lookup throws.
        /// </summary>
        private bool? HasBattery()
        {
            var batteryResource = _ioc.GetService<IBatteryRepository>();
            try
            {
                // For example, a list holding one UnknownTypeBattery entry gives false, while a
                // list holding that entry plus one battery of any other type gives true.
                return batteryResource?.GetAllBatteryInfo()?.Any(b => b.Type != BatteryTypeModel.UnknownTypeBattery);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "GetBatteryinfo throws an error");
                // For bool? the default is null, which AddSuggestions treats the same as false.
                return default;
            }
        }

        /// <summary>
        /// Configure all the required services for the creation of plugins.
        /// This allows the console and plugin manager to be resolved.
        /// </summary>
        private void ConfigureServices()
        {

            // The console, plugin manager and logger are registered as the existing instances; the
            // repositories and the helper are created by the container as singletons when first
            // resolved.
            _ioc.ConfigureServices(new ServiceCollection()
                .AddSingleton(_console)
                .AddSingleton(_pluginManager)
                .AddSingleton(_log)
                .AddSingleton<IRepository, Repository>()
                .AddSingleton<IBatteryRepository, BatteryRepository>()
                .AddSingleton<IMonitorRepository, MonitorRepository>()
                .AddSingleton<SubAgentStatusCheckHelper>()
                .BuildServiceProvider());
            // The container is also published under this plugin's id, so code using
            // UICommon.Base.IocContainer can reach the same services.
            UICommon.Base.IocContainer.AddIoC(_ioc, PluginId);

        }

        private void AddSuggestions()
        {
            var pluginFinder = new PluginAvailableFinder(_pluginManager, _log);
            // The availability checks and tile additions run on a thread-pool task, so
            // AddSuggestions returns to the Ready handler without waiting.
            Task.Run(async () =>
            {
                // Tiles are tried in a fixed order: battery, display, thermal. Each one is only
                // attempted while fewer than MaxSuggestionCount (3) have been added.
                int suggestionAdded = 0;

                // add power battery suggestion
                bool powerAvailable = await pluginFinder.IsPowerPluginAvailableAsync();
                if ((suggestionAdded < MaxSuggestionCount) &
                    powerAvailable &
                    (HasBattery() ?? false))
                {
                    // InvokeAsync with an async delegate yields a dispatcher operation whose
                    // result is itself a Task<bool>, so the first await waits for the delegate to
                    // start on the UI thread and the second waits for the bool it produces.
                    bool isAdded = await await Application.Current.Dispatcher.InvokeAsync(AddPowerBatterySuggestion);
                    if (isAdded)
                    {
                        suggestionAdded++;
                    }

                    _log.Info($"AddPowerBatterySuggestion: {isAdded}, SuggestionAdded: {suggestionAdded}");
                }

                // add display manage suggestion
                bool displayAvailable = await pluginFinder.IsDisplayPluginAvailableAsync();
                if ((suggestionAdded < MaxSuggestionCount) && (displayAvailable))
                {
                    bool isAdded = await await Application.Current.Dispatcher.InvokeAsync(AddDisplaySuggestion);
                    if (isAdded)
                    {
                        suggestionAdded++;
                    }

                    _log.Info($"AddDisplaySuggestion: {isAdded}, SuggestionAdded: {suggestionAdded}");
                }

                // add power thermal suggestion
                if ((suggestionAdded < MaxSuggestionCount) && powerAvailable)
                {
                    bool isAdded = await await Application.Current.Dispatcher.InvokeAsync(AddPowerThermalSuggestion);
                    if (isAdded)
                    {
                        suggestionAdded++;
                    }

                    _log.Info($"AddPowerThermalSuggestion: {isAdded}, SuggestionAdded: {suggestionAdded}");
                }
            });
        }

        private async Task<bool> AddPowerThermalSuggestion()
        {
            var suggestionModel = new SuggestionModel(
               Resources.Power_Thermal_Title,
               Resources.Button_Title,
               Resources.Power_Thermal_Description,
               Geometry.Parse(nGeometryBattery),
               new RelayCommand(OnThermalSuggestionClicked));
            // A missing resource, or one that is not a Geometry, falls back to Geometry.Empty
            // instead of null.
            suggestionModel.ButtonIcon = Application.Current.TryFindResource("GeometryRightSingleArrow") as Geometry ?? Geometry.Empty;
            suggestionModel.AutomationId = "UUE_SuggestionTile_ThermalManagement_Id";
            // With no suggestion plugin found, the method completes with false, so the caller's
            // counter is not increased.
            return await (_suggestionPlugin?.AddSuggestionAsync(suggestionModel, 161) ?? Task.FromResult(false));
        }

        private async Task<bool> AddPowerBatterySuggestion()
        {
            var suggestionModel = new SuggestionModel(
                Resources.Power_Battery_Title,
                Resources.Button_Title,
                Resources.Power_Battery_Description,
                Geometry.Parse(nGeometryBattery),
                new RelayCommand(OnBatterySuggestionClicked));
            suggestionModel.ButtonIcon = Application.Current.TryFindResource("GeometryRightSingleArrow") as Geometry ?? Geometry.Empty;
            suggestionModel.AutomationId = "UUE_SuggestionTile_Battery_Id";
            // The second argument to AddSuggestionAsync is a different fixed value for each of the
            // three tiles.
            return await (_suggestionPlugin?.AddSuggestionAsync(suggestionModel, 121) ?? Task.FromResult(false));
        }

        private async Task<bool> AddDisplaySuggestion()
        {
            var suggestionModel = new SuggestionModel(
                Resources.Display_Title,
                Resources.Button_Title,
                Resources.Display_Description,
                Application.Current.TryFindResource("GeometryDisplay") as Geometry ?? Geometry.Empty,
                new RelayCommand(OnDisplaySuggestionClicked));
            suggestionModel.ButtonIcon = Application.Current.TryFindResource("GeometryRightSingleArrow") as Geometry ?? Geometry.Empty;
            suggestionModel.AutomationId = "UUE_SuggestionTile_Display_Id";
            return await (_suggestionPlugin?.AddSuggestionAsync(suggestionModel, 141) ?? Task.FromResult(false));
        }

        private void OnDisplaySuggestionClicked()
        {
            _console.ShowPluginById("{976FDE39-03A3-47BA-A488-9D2DB0EA470B}");
            SendUiEvent("home.displaySuggestion");
        }

        private void OnBatterySuggestionClicked()
        {
            // The battery and thermal tiles open the same plugin id and differ only in the event
            // name they record.
            _console.ShowPluginById("{6882607A-630D-4F94-BE88-1251C1CBFD4D}");
            SendUiEvent("home.batterySuggestion");
        }

        private void OnThermalSuggestionClicked()
        {
            _console.ShowPluginById("{6882607A-630D-4F94-BE88-1251C1CBFD4D}");
            SendUiEvent("home.thermalSuggestion");
        }

        private void SendUiEvent(string clickOn)
        {
            var repository = _ioc.GetService<IMonitorRepository>();
            try
            {
                var now = DateTime.UtcNow;
                // Each click is recorded as a single event with a count of 1, and its first and
                // last times are set to the same UTC instant; a missing repository leaves the
                // result null, and that null is logged.
                var result = repository?.PushUiEventData(new UiEventData() { ClickOn = clickOn, Event = UiEventAction.Click, Count = 1, FirstTime = now, LastTime = now });
                _log.Info($"SendUiEvent [{UiEventAction.Click} {clickOn}]: {result}");
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so a failed event push does not escape the
                // tile's click command.
                _log.Error(ex, $"SendUiEvent [{UiEventAction.Click} {clickOn}]: failed");
            }
        }
    }
}
