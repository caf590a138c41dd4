/*
 * Host plugin for the video feature, active only when the installer reports the Display feature.
 * The constructor builds a private service container, loads tile icons, hooks plugin start-up and
 * asks for the video service lazily. When that service later starts, its color-applied event is
 * rebroadcast to the UI through the weak-reference messenger. IsAvailableAsync decides once, under
 * a semaphore, whether color profiles or Dolby Vision are supported and caches the answer. A tile
 * click opens the plugin page and records a UI click event, and Dispose unhooks the start-up event
 * and disposes two of the container's services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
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
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using Torritix.UUE.CoreInterfaces.Video;
using Torritix.UUE.UICommon.Base;
using Torritix.UUE.VideoPlugin.Core;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Services;
using Torritix.UUE.VideoPlugin.UI.ApplicationColor.Interfaces;
using Torritix.UUE.VideoPlugin.UI.ApplicationColor.ViewModels;
using Torritix.UUE.VideoPlugin.UI.ColorProfiles.Interfaces;
using Torritix.UUE.VideoPlugin.UI.ColorProfiles.ViewModels;
using Torritix.UUE.VideoPlugin.UI.Configurations;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.Interfaces;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.ViewModels;
using Torritix.UUE.VideoPlugin.UI.Interfaces;
using Torritix.UUE.VideoPlugin.UI.Languages;
using Torritix.UUE.VideoPlugin.UI.ViewModel;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.VideoPlugin.UI;

/// <summary>
/// PluginId identifies the plugin to the framework and is also the id passed to ShowPluginById when
/// the tile is clicked.
/// </summary>
[ExcludeFromCodeCoverage]
[Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Home)]
[Descriptor(Description = Description)]
[Publisher(Name = Name, Support = Support)]
public sealed class VideoPlugin : PluginBase, IFrameworkPlugin, IConsolePagePlugin
{
    private const string PluginId = "976FDE39-03A3-47BA-A488-9D2DB0EA470B";   
    private const string PluginName = "Video Mode Plugin";
    private const string PluginVersion = "1.0.0.0";
    private const string Description = "Thick Client Video Plugin";
    private const string Name = "Video";
    private const string Support = "Contact Torritix Optimizer Team";
    private const string VideoPluginLog = "VideoPluginLog";

    public static Dictionary<string, Dictionary<string, string>> ColorProfileTelemetrySettings { get; set; }

    private readonly IShowPluginManager _showPluginManager;
    private readonly IPluginManager _pluginManager;
    private readonly Geometry _displayIcon;
    private readonly Geometry _rightSingleArrowIcon;
    private readonly bool _isVideoSupportedByInstaller;
    private bool _showDolbyMode;
    /// <summary>
    /// Null until IsAvailableAsync first runs its feature probe; after that the stored result is
    /// returned without probing again.
    /// </summary>
    private bool? _isVideoPluginAvailable;
    private bool _isColorProfileSupported;
    private IVideoService _videoService;
    /// <summary>
    /// Single-slot gate that serializes IsAvailableAsync, so concurrent callers cannot run the
    /// color profile and Dolby Vision probes at the same time.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new(1, 1);

    public string HeaderText => Resources.VIDEO_PLUGIN_TITLE;

    public Type PageType => typeof(Views.VideoMainView);


    /// <summary>
    /// Static container shared by every instance; ConfigureServices overwrites it, so the most
    /// recent plugin built with Display installed decides what GetService returns.
    /// </summary>
    public static Ioc Ioc
    {
        get => _ioc;
        set => _ioc = value;
    }

    private static Ioc _ioc = new();

    /// <summary>
    /// Work beyond creating the logger runs only when Display is installed, so the services, icons
    /// and event hook exist only in that case; IsAvailableAsync and Dispose test the same flag.
    /// </summary>
    public VideoPlugin(IConsole console, IPluginManager pluginManager, IShowPluginManager showPluginManager,
        ILogFactory logFactory) :
        base(console)
    {
        _showPluginManager = showPluginManager;
        _pluginManager = pluginManager;
        _log = logFactory.CreateLogger(VideoPluginLog, typeof(VideoPlugin));
        _isVideoSupportedByInstaller = RegistrySettingsHelper.IsFeatureInstalled("Display", false);

        if (_isVideoSupportedByInstaller)
        {
            ConfigureServices();
            // A missing icon resource falls back to Geometry.Empty, so the tile can still be
            // built.
            _displayIcon = Application.Current.TryFindResource("GeometryDisplay") as Geometry ?? Geometry.Empty;
            _rightSingleArrowIcon =
                Application.Current.TryFindResource("GeometryRightSingleArrow") as Geometry ?? Geometry.Empty;
            _console.PluginManager.PluginsStarted += PluginManagerOnPluginsStarted;
            // The result is discarded here; the service reference is stored later in
            // HandleVideoServicePlugin, once the plugin reports that it has started.
            _ = _console.PluginManager.FindPluginByType(typeof(IVideoService), PluginResolution.Lazy);
        }
        else
        {
            _log.Info("Video plugin constructor -- Display tile is not installed");
        }
    }

    /// <summary>
    /// Builds the home tile, merges the plugin's style dictionary into the application resources so
    /// its views can find their styles, then asks the tile host to add the tile and logs whether it
    /// did.
    /// </summary>
    protected override async Task AddTileAsync(IBasicTilePlugin tilePlugin)
    {
        if (tilePlugin is null)
        {
            return;
        }

        var tileModel = new BasicTileModel(
            Resources.VIDEO_PLUGIN_TITLE,
            Resources.VIDEO_PLUGIN_SUBTITLE,
            _displayIcon,
            _rightSingleArrowIcon,
            new RelayCommand(OnTileClicked))
        {
            AutomationId = "TileVideoBasic"
        };

        _log.Info("Video Plugin is available");
        var applicationResourceDictionary = new ResourceDictionary()
        {
            Source = new Uri(@"pack://application:,,,/Torritix.UUE.VideoPlugin.UI;component/Styles/all.xaml",
                UriKind.Absolute)
        };
        Application.Current.Resources.MergedDictionaries.Add(applicationResourceDictionary);
        var added = await tilePlugin.AddTileAsync(tileModel, 65);
        _log.Info(added ? "Successfully added Tile" : "Failed to add Tile");
    }

    private void PluginManagerOnPluginsStarted(object sender, PluginsStartedEventArgs args)
    {
        // A null argument or an empty change list is ignored.
        if (args?.ChangedPlugins == null || !args.ChangedPlugins.Any())
        {
            return;
        }

        // Exceptions are logged and swallowed, so a failure here does not leave the PluginsStarted
        // event handler.
        try
        {
            HandleVideoServicePlugin(args);
        }
        catch (Exception ex)
        {
            _log.Error(ex, $"Exception in PluginManagerOnPluginsStarted Method.");
        }
    }

    /// <summary>
    /// Acts only when an IVideoService is among the plugins that just started; it then resolves the
    /// service through the plugin manager, stores it for ReEnumerateCallBack and subscribes to its
    /// color-applied event.
    /// </summary>
    private void HandleVideoServicePlugin(PluginsStartedEventArgs args)
    {
        if (!args.ChangedPlugins.OfType<IVideoService>().Any())
        {
            return;
        }

        if (_console.PluginManager.FindPluginByType(typeof(IVideoService), PluginResolution.Lazy) is IVideoService
            plugin)
        {
            _videoService = plugin;
            _videoService.ApplicationColorApplied += ApplicationColorApplied;
        }
    }

    /// <summary>
    /// Turns the service's notification into a VideoPayload(true) message on the default
    /// weak-reference messenger, so UI listeners are told without this class holding references to
    /// them.
    /// </summary>
    private void ApplicationColorApplied(object sender, EventArgs e)
    {
        var time = DateTime.Now.ToString();
        _log.Info(
            $"VideoPlugin ApplicationColorApplied:  Callback called at {time} from Subagent plugin to update the colormode");
        WeakReferenceMessenger.Default.Send(new VideoPayload(true));
    }

    /// <summary>
    /// Opens this plugin's page through its id, then records the click under the key
    /// home.displayTile.
    /// </summary>
    private void OnTileClicked()
    {
        _showPluginManager.ShowPluginById(PluginId);
        SendUiEvent("home.displayTile");
    }
    /// <summary>
    /// Records a single click whose first and last times are the same UTC instant; the logged
    /// result is null when no IMonitorRepository is registered, and a failure inside the try is
    /// logged rather than thrown.
    /// </summary>
    private void SendUiEvent(string clickOn)
    {
        IMonitorRepository monitorRepository = _ioc.GetService<IMonitorRepository>();

        try
        {
            DateTime utcNow = DateTime.UtcNow;
            bool? result = monitorRepository?.PushUiEventData(new UiEventData()
            {
                ClickOn = clickOn,
                Event = UiEventAction.Click,
                Count = 1,
                FirstTime = utcNow,
                LastTime = utcNow
            });
            _log.Info($"SendUiEvent [{UiEventAction.Click} {clickOn}]: {result}");
        }
        catch (Exception e)
        {
            _log.Error(e, $"SendUiEvent [{UiEventAction.Click} {clickOn}]: failed");
        }
    }


    /// <summary>
    /// Builds a fresh container in which the services and the repository are singletons shared by
    /// every view model, while each view model is transient and created anew on every request. The
    /// container is then registered with IocContainer, application data is set up and Video.cfg is
    /// applied to VideoConfiguration.
    /// </summary>
    private void ConfigureServices()
    {
        _ioc = new Ioc();
        _ioc.ConfigureServices(
            new ServiceCollection()
                .AddSingleton<ILog>(_log)
                .AddSingleton<IColorProfileService, ColorProfileService>()
                .AddSingleton<IDolbyVisionService, DolbyVisionService>()
                .AddSingleton<IApplicationColorService, ApplicationColorService>()
                .AddSingleton<IRepository, Repository>()
                .AddSingleton<IVideoConfiguration, VideoConfiguration>()
                .AddSingleton<IDeviceInfoProvider, DeviceInfoProvider>()
                .AddSingleton<IMonitorRepository, MonitorRepository>()
                .AddTransient<IVideoMainViewModel, VideoMainViewModel>()
                .AddTransient<IColorProfilesViewModel, ColorProfilesViewModel>()
                .AddTransient<IDolbyVisionViewModel, DolbyVisionViewModel>()
                .AddTransient<IApplicationColorViewModel, ApplicationColorViewModel>()
                .BuildServiceProvider());
        IocContainer.AddIoC(_ioc);
        new ApplicationDataSetup().Initialize();
        new ConfigurationFile<VideoConfiguration>(_log).Configure(@"Video.cfg");
    }

    /// <summary>
    /// The container is used only when Display is installed, matching the constructor, which
    /// configures it only in that case.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void Dispose()
    {
        _console.PluginManager.PluginsStarted -= PluginManagerOnPluginsStarted;
        if (_isVideoSupportedByInstaller)
        {
            _log.Info("Dispose Video plugin services");
            _ioc.GetService<IColorProfileService>()?.Dispose();
            _ioc.GetService<IApplicationColorService>()?.Dispose();
        }
    }

    /// <summary>
    /// Returns false without touching _isColorProfileSupported when no color profile service is
    /// registered; otherwise it gives the service the re-enumerate callback before asking whether
    /// color profiles are supported.
    /// </summary>
    public async Task<bool> InitializeColorProfiles()
    {
        _log.Info("VideoPlugin InitializeColorProfiles");
        IColorProfileService colorProfileService = _ioc.GetService<IColorProfileService>();
        if (colorProfileService is null)
        {
            return false;
        }

        colorProfileService.ReEnumerateCallBack = ReEnumerateCallBack;
        _isColorProfileSupported = await colorProfileService.IsColorProfileSupported();
        return _isColorProfileSupported;
    }

    /// <summary>
    /// Relays the color profile service's re-enumerate request to the video service, and does
    /// nothing until HandleVideoServicePlugin has stored that service.
    /// </summary>
    private void ReEnumerateCallBack()
    {
        if (_videoService is not null)
        {
            _videoService.RaiseReEnumerateEvent();
        }
    }

    /// <summary>
    /// Returns false when no Dolby Vision service is registered; otherwise it reports whether that
    /// service is running.
    /// </summary>
    private async Task<bool> CheckDolbyVision()
    {
        IDolbyVisionService dolbyVisionService = _ioc.GetService<IDolbyVisionService>();
        if (dolbyVisionService is null)
        {
            return false;
        }

        return await dolbyVisionService.IsRunningAsync();
    }

    /// <summary>
    /// The installer and Precision-device checks run before the lock and are never cached, while
    /// the feature probe runs at most once. Example: color profiles are unsupported but Dolby
    /// Vision is running, so the result is true, and later calls return true at once.
    /// </summary>
    protected override async Task<bool> IsAvailableAsync()
    {
        _log.Info("***** Video Plugin  ---- IsAvailableAsync");
        if (!_isVideoSupportedByInstaller)
        {
            _log.Info("Video Plugin is not available due to installation feature unavailability.");
            return false;
        }

        if (SystemModelHelper.IsPrecisionDevice)
        {
            _log.Info("Video Plugin is not available due to Precision device");
            return false;
        }

        // A caller that arrives during the first probe waits here and then reads the cached value
        // instead of probing again.
        await _semaphoreSlim.WaitAsync();
        try
        {
            // Check if the plugin availability has already been determined.
            if (_isVideoPluginAvailable is null)
            {
                // Update the color profile support and check if Dolby Vision is supported
                bool supported = await InitializeColorProfiles();
                
                if (!supported)
                {
                    // Dolby Vision is probed only when color profiles are unsupported.
                    supported = await CheckDolbyVision();
                }
                
                _isVideoPluginAvailable = supported;
            }


            // If the plugin is available, return true
            if (_isVideoPluginAvailable == true)
            {
                _log.Info("***** Video Plugin is available!");
                return true;
            }
            else
            {
                _log.Info("Video Plugin is not available, because no video features are supported in this platform");
                return false;
            }
        }
        finally
        {
            // Release the semaphore
            _semaphoreSlim.Release();
        }
    }
}
