/*
 * Provides a console plugin that, when the "PresenceDetection" feature is installed, adds a home
 * tile and opens its MainView page when the tile is clicked. The constructor assigns the
 * collaborators and then calls ConfigureServices. That method builds a dependency container of
 * repositories, settings and view models, registers it with the shared IocContainer, and starts
 * background setup of configuration files. The constructor also wires a timer whose Elapsed
 * handler runs Timer_Elapsed on the UI thread, and subscribes to the host's PluginsStarted event.
 * Dispose releases both of these.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon;
using Torritix.UUE.CoreCommon.Annunciator;
using Torritix.UUE.CoreCommon.Common.Configuration;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.PresenceDetection.Implementation;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.PresenceDetection.Models;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using Torritix.UUE.PresenceDetectionPlugin.Core.Implementations;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.ViewModels;
using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
using Torritix.UUE.PresenceDetectionPlugin.UI.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.Languages;
using Torritix.UUE.PresenceDetectionPlugin.UI.LookAwayDetect.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.LookAwayDetect.ViewModels;
using Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.ViewModels;
using Torritix.UUE.PresenceDetectionPlugin.UI.Preferences.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.Preferences.ViewModels;
using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.ViewModels;
using Torritix.UUE.PresenceDetectionPlugin.UI.ViewModels;
using Torritix.UUE.PresenceDetectionPlugin.UI.Views;
using Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.ViewModels;
using Torritix.UUE.PresenceDetectionPlugin.UI.WalkAwayLock.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.WalkAwayLock.ViewModels;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.PresenceDetectionPlugin.UI
{
    /// <summary>
    /// The attributes register the plugin with the host under PluginId in the console category. The
    /// class supplies the tile through PluginBase overrides and the page through HeaderText and
    /// PageType.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Console)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    public sealed class PresenceDetectionPlugin : PluginBase, IConsolePagePlugin, IDisposable
    {
        #region Constants

        /// <summary>
        /// Also passed to ShowPluginById when the tile is clicked, so the host opens this same
        /// plugin's page.
        /// </summary>
        private const string PluginId = "{BF12973D-1DE0-47DE-B98A-ECA168E766DF}";
        private const string PluginName = "Presence Detection";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "Thick client Presence Detection Plugin";
        private const string Name = "Presence Detection Plugin";
        private const string Support = "Contact Torritix Optimizer Team";
        /// <summary>
        /// Logger name the constructor uses when it creates _log.
        /// </summary>
        private const string PresenceDetectionModuleLog = "PresenceDetectionModuleLog";
        /// <summary>
        /// In milliseconds, so each timer interval is 10 seconds.
        /// </summary>
        private const int Timer_Interval = 10000;
        #endregion

        #region Fields

        /// <summary>
        /// ConfigureServices replaces this with a fresh container. Because the field is static, all
        /// instances resolve from the container built by the most recently constructed instance.
        /// </summary>
        private static Ioc _ioc = new Ioc();
        private readonly IShowPluginManager _showPluginManager;
        private IPresenceDetectionSettings _presenceDetectionSettings;
        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the constructor's handler reposts the work
        /// to the UI thread.
        /// </summary>
        private System.Timers.Timer _timer = null;
        /// <summary>
        /// Holds Geometry.Empty when the resource is missing, so the tile always gets a non-null
        /// trailing icon.
        /// </summary>
        private readonly Geometry _rightSingleArrowIcon = null;
        private IPluginManager _pluginManager;

        #endregion

        #region Properties

        /// <summary>
        /// Title of the console page; the tile uses the same resource as its title.
        /// </summary>
        public string HeaderText => Resources.TITLE;

        public Type PageType => typeof(MainView);

        #endregion

        #region Constructor

        public PresenceDetectionPlugin(
            IConsole console,
            IShowPluginManager showPluginManager,
            IPluginManager pluginManager,
            ILogFactory logFactory)
            : base(console)
        {
            // These fields must be set before ConfigureServices runs, because that method
            // registers _showPluginManager and _log as singletons.
            _showPluginManager = showPluginManager;
            _pluginManager = pluginManager;
            _log = logFactory.CreateLogger(PresenceDetectionModuleLog, typeof(PresenceDetectionPlugin));
            ConfigureServices();
            _rightSingleArrowIcon = Application.Current.TryFindResource("GeometryRightSingleArrow") as Geometry ?? Geometry.Empty;
            // Captures the scheduler of the constructing thread. The constructor must therefore
            // run on a thread with a SynchronizationContext, such as the UI thread; otherwise
            // FromCurrentSynchronizationContext throws.
            var uiThreadTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            var cancelationTokenSource = new CancellationTokenSource();

            _timer = new System.Timers.Timer();
            _timer.Interval = Timer_Interval;
            // Starting Timer_Elapsed on the captured UI scheduler lets it send the messenger
            // payload from the UI thread. The token is checked before the task begins.
            _timer.Elapsed += (o, s) =>
            {
                Task.Factory.StartNew(() => Timer_Elapsed(o, s), cancelationTokenSource.Token, TaskCreationOptions.None, uiThreadTaskScheduler);
            };
            // Unsubscribed in Dispose; while subscribed, the plugin manager holds a reference to
            // this instance through the handler.
            _console.PluginManager.PluginsStarted += OnPluginStarted;
        }

        /// <summary>
        /// Handles the host's PluginsStarted event; null args or a null ChangedPlugins list is
        /// ignored.
        /// </summary>
        private void OnPluginStarted(object sender, PluginsStartedEventArgs args)
        {
            if (args?.ChangedPlugins != null)
            {
                args.ChangedPlugins.Any();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called by PluginBase with the host's tile area. A null tilePlugin returns without adding
        /// anything.
        /// </summary>
        protected override async Task AddTileAsync(IBasicTilePlugin tilePlugin)
        {
            _log.Info("Calling Presence Detection AddTileAsync Method");

            try
            {
                if (tilePlugin == null)
                { return; }

                // Builds the tile from the title and subtitle resources, an icon parsed from path
                // markup, the arrow icon, and a command that runs OnTileClicked. The AutomationId
                // lets UI automation find the tile.
                var tile = new BasicTileModel(
                    Resources.TITLE,
                    Resources.SUBTITLE,
                    Geometry.Parse("M22.3872 22.395H18.3972V24H23.9922V18.405H22.3872V22.395Z M1.59719 18.405H-0.0078125V24H5.58719V22.395H1.59719V18.405Z M1.59719 1.605H5.58719V0H-0.0078125V5.595H1.59719V1.605Z M18.3972 0V1.605H22.3872V5.595H23.9922V0H18.3972Z M15.5958 16.0531H8.27877C8.53263 15.3711 8.96052 14.7623 9.52268 14.2832C8.93016 13.9874 8.3924 13.5986 7.93121 13.1327C6.93128 14.2028 6.29304 15.5428 6.10194 16.9735L5.99219 18H17.9922L17.8824 16.9735C17.6846 15.5447 17.0473 14.2065 16.0532 13.1327C15.5884 13.5947 15.0513 13.9829 14.4617 14.2832C14.9822 14.7757 15.3713 15.383 15.5958 16.0531Z M11.9007 12.9027C12.6062 12.9027 13.2959 12.7002 13.8825 12.321C14.4691 11.9418 14.9263 11.4027 15.1963 10.7721C15.4663 10.1414 15.5369 9.4475 15.3993 8.77801C15.2616 8.10852 14.9219 7.49355 14.423 7.01087C13.9242 6.52819 13.2886 6.19949 12.5966 6.06632C11.9047 5.93315 11.1875 6.0015 10.5357 6.26272C9.88387 6.52394 9.32677 6.96631 8.93481 7.53387C8.54286 8.10144 8.33365 8.76872 8.33365 9.45133C8.35684 10.3596 8.7401 11.2245 9.4041 11.8669C10.0681 12.5094 10.962 12.8802 11.9007 12.9027ZM11.9007 7.89381C12.2191 7.89381 12.5303 7.98515 12.7951 8.1563C13.0598 8.32744 13.2661 8.57069 13.3879 8.85529C13.5098 9.13989 13.5417 9.45306 13.4795 9.75519C13.4174 10.0573 13.2641 10.3348 13.039 10.5527C12.8139 10.7705 12.527 10.9188 12.2148 10.9789C11.9025 11.039 11.5788 11.0082 11.2847 10.8903C10.9906 10.7724 10.7391 10.5728 10.5623 10.3166C10.3854 10.0605 10.291 9.75938 10.291 9.45133C10.291 9.03825 10.4606 8.64209 10.7625 8.35C11.0643 8.0579 11.4738 7.89381 11.9007 7.89381Z"),
                    _rightSingleArrowIcon,
                    new RelayCommand(OnTileClicked))
                { AutomationId = "TilePresenceDetectionBasic" };

                // Resolved from the container that ConfigureServices built, and kept in the field.
                _presenceDetectionSettings = _ioc.GetService<IPresenceDetectionSettings>();
                // The tile is added only when a sensor type is configured. An UpdSensorType of
                // "None", an empty or whitespace value, or unresolved settings all skip the tile
                // without logging.
                if (_presenceDetectionSettings != null && !string.IsNullOrWhiteSpace(_presenceDetectionSettings.UpdSensorType) && _presenceDetectionSettings.UpdSensorType != "None")
                {
                    // 310 is passed straight to the host's AddTileAsync. The returned flag only
                    // decides which message is logged.
                    bool isTileAdded = await tilePlugin.AddTileAsync(tile, 310);
                    _log.Info(isTileAdded ? "Successfully added Tile" : "Failed to add Tile");
                }

            }
            catch (SettingsNotFoundException sysEx)
            {
                _log.Error($"Proximity: UpdSensorType Setting raised an exception - {sysEx}");
            }
        }

        /// <summary>
        /// Reports the plugin as available only when RegistrySettingsHelper says the
        /// "PresenceDetection" feature is installed. The check runs synchronously, and its result
        /// is wrapped in a completed task.
        /// </summary>
        protected override Task<bool> IsAvailableAsync()
        {
            if (!RegistrySettingsHelper.IsFeatureInstalled("PresenceDetection"))
            {
                _log.Info("IsAvailableAsync: PresenceDetection feature is not installed.");
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Runs on the UI thread through the constructor's handler. It stops the timer first, so
        /// each Start yields one notification, then broadcasts an ExceptionHandlingPayload to
        /// recipients of the default weak-reference messenger.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer?.Stop();
            
            WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload("Unable to load UPD"));
        }

        /// <summary>
        /// Shows a wait cursor while the host opens this plugin's page, then records the click. If
        /// ShowPluginById throws, the exception is logged and no UI event is sent.
        /// </summary>
        private void OnTileClicked()
        {
            try
            {
                _log?.Info("PresenceDetectionPlugin - TileClicked - Loading Presence Detection plugin");
                // Mouse.OverrideCursor applies across the whole application until it is set back
                // to null.
                Mouse.OverrideCursor = Cursors.Wait;
                _showPluginManager.ShowPluginById(PluginId);
                Mouse.OverrideCursor = null;
                SendUiEvent("home.presenceDetectionTile");
            }
            catch (Exception ex)
            {
                _log?.Error($"Proximity: Tile Click raised an exception" + ex.ToString());
            }
        }


        /// <summary>
        /// Records one click as a UiEventData with Count 1, and FirstTime equal to LastTime because
        /// both come from the same UtcNow reading.
        /// </summary>
        private void SendUiEvent(string clickOn)
        {
            // Resolved outside the try block. If no IMonitorRepository is available, the
            // null-conditional call leaves success null, and the log message shows an empty
            // result.
            IMonitorRepository monitorRepository = _ioc.GetService<IMonitorRepository>();
            try
            {
                DateTime now = DateTime.UtcNow;
                bool? success = monitorRepository?.PushUiEventData(new UiEventData()
                {
                    ClickOn = clickOn,
                    Event = UiEventAction.BLOCK,
                    Count = 1,
                    FirstTime = now,
                    LastTime = now,
                });

                this._log.Info($"SendUiEvent [{UiEventAction.BLOCK} {clickOn}]: {success}");
            }
            catch (Exception ex)
            {
                // Exceptions from pushing the event are logged here instead of reaching
                // OnTileClicked.
                this._log.Error(ex, $"SendUiEvent [{UiEventAction.BLOCK} {clickOn}]: failed");
            }
        }

        /// <summary>
        /// Builds this plugin's container and registers it with the shared IocContainer. It then
        /// creates a shared annunciator container if none exists, and prepares the data files in
        /// the background.
        /// </summary>
        private void ConfigureServices()
        {
            // Replaces the container created at field initialization; every later GetService call
            // in this class uses this one.
            _ioc = new Ioc();
            // The console, log and plugin-manager singletons are the instances this plugin already
            // holds. The provider creates the other services when they are first resolved.
            _ioc.ConfigureServices(new ServiceCollection()
                .AddSingleton<IConsole>(_console)
                .AddSingleton<ILog>(_log)
                .AddSingleton<IShowPluginManager>(_showPluginManager)
                .AddSingleton<IRepository, Repository>()
                .AddSingleton<IPresenceDetectionRepository, PresenceDetectionRepository>()
                .AddSingleton<IOnLookerDetectionRepository, OnLookerDetectionRepository>()
                .AddSingleton<ICommonConfiguration, CommonConfiguration>()
                .AddSingleton<IPresenceDetectionConfiguration, PresenceDetectionConfiguration>()
                .AddSingleton<IMonitorRepository, MonitorRepository>()
                .AddSingleton<IDeviceInfoProvider, DeviceInfoProvider>()
                .AddSingleton<IPresenceDetectionSettings, PresenceDetectionSettings>()
                .AddSingleton<IOnLookerDetectionSettings, OnLookerDetectionSettings>()
                .AddSingleton<ILookAwayDetectSettings, LookAwayDetectSettings>()
                .AddSingleton<IWalkAwayLockSettings, WalkAwayLockSettings>()
                .AddSingleton<IWakeOnApproachSettings, WakeOnApproachSettings>()
                .AddSingleton<IPreferencesSettings, PreferencesSettings>()
                .AddScoped<IWalkAwayLockViewModel, WalkAwayLockViewModel>()
                .AddScoped<ILookAwayDetectViewModel, LookAwayDetectViewModel>()
                .AddScoped<IOnLookerDetectionViewModel, OnLookerDetectionViewModel>()
                .AddScoped<IPreferencesViewModel, PreferencesViewModel>()
                .AddScoped<IWakeOnApproachViewModel, WakeOnApproachViewModel>()
                .AddScoped<IUserConsentViewModel, UserConsentViewModel>()
                .AddScoped<IBIOSPasswordSetReminderViewModel, BIOSPasswordSetReminderViewModel>()
                .AddScoped<IMainViewModel, MainViewModel>()
                .BuildServiceProvider());
            IocContainer.AddIoC(_ioc);

            var annunciatorIocContainer = IocContainer.GetAnnunciatorDependencies();
            // Only a caller that finds no annunciator container creates and initializes one. Later
            // callers reuse the existing container and skip Initialize.
            if (annunciatorIocContainer == null)
            {
                var annunciatorContainerIoc = new Ioc();
                annunciatorContainerIoc.ConfigureServices(new ServiceCollection()
                    .AddSingleton<IClientAnnunciatorService, ClientAnnunciatorService>()
                    .BuildServiceProvider());
                IocContainer.AddAnnunciatorDependencies(annunciatorContainerIoc);

                // Read back from IocContainer rather than taken from the local variable, so
                // Initialize runs on whatever IocContainer stores. The null checks skip
                // initialization if the container or the service is missing.
                annunciatorIocContainer = IocContainer.GetAnnunciatorDependencies();
                annunciatorIocContainer?.GetService<IClientAnnunciatorService>()?.Initialize(_console, _log);
            }

            // Runs on a pool thread and is not awaited. The constructor can therefore return
            // before the files are ready, and exceptions from this work are not observed here.
            Task.Run(() =>
            {
                // Initialize the application data directory and configuration files on plugin load
                ApplicationDataSetup dataSetupInstance = new ApplicationDataSetup();
                dataSetupInstance.Initialize();

                ConfigurationFile<PresenceDetectionConfiguration> configFilePresence = new ConfigurationFile<PresenceDetectionConfiguration>(_log);
                // Within the same task, the presence detection file is configured after the data
                // directory is initialized, and before the common file.
                configFilePresence.Configure("PresenceDetection.cfg");

                ConfigurationFile<CommonConfiguration> configFileCommon = new ConfigurationFile<CommonConfiguration>(_log);
                configFileCommon.Configure("Common.cfg");
            });
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Detaches from PluginsStarted so the plugin manager no longer references this instance,
        /// then disposes the timer the constructor created.
        /// </summary>
        public void Dispose()
        {
            this._console.PluginManager.PluginsStarted -= OnPluginStarted;
            _timer.Dispose();
        }

        #endregion

    }
}
