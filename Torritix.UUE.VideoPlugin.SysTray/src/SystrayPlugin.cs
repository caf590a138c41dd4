/*
 * Runs only when SystemModelHelper.IsXpsDevice is true, and then builds a private service
 * container holding the color profile, Dolby Vision, application color and repository services. A
 * background task checks platform support and color mode enumeration, and queues first-run default
 * display settings that a second task pushes to backend subagents with retries. After a successful
 * check it starts the application color background service and wires its events, so an applied
 * color updates the current mode, notifies the video service and syncs OS brightness.
 * PluginsStarted events bind the IVideoService plugin, whose re-enumeration is forwarded to the
 * color profile service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Video;
using Torritix.UUE.UICommon.Base;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using BELVEDOR.Systray.Interfaces;
using LorveVan;

namespace Torritix.UUE.VideoPlugin.SysTray
{
    /// <summary>
    ///     The video system tray plugin
    /// </summary>
    [Plugin(PluginId, PluginName, Category = Category.ThirdParty, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = Name, Support = "Contact Torritix Optimizer Team")]
    [ExcludeFromCodeCoverage]
    public class SystrayPlugin : ISystrayPlugin
    {
        private const string PluginId = "{AFC463A3-EC20-4949-A199-9D2DB0EA470B}";
        private const string PluginName = "Video Systray Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Name = "Video Systray Plugin";
        private const string PluginDescription = "Systray video plugin";
        /// <summary>
        /// Static, so every instance shares it, but ConfigureServices replaces it with a fresh
        /// container; all later lookups resolve from the most recently built provider.
        /// </summary>
        private static Ioc _ioc = new Ioc();

        /// <summary>
        /// Set only at the end of ConfigureServices, so Dispose skips teardown when the constructor
        /// returned early on the device check.
        /// </summary>
        private bool _isServiceConfigured;
        private readonly IConsole _console;
        private readonly ILog _log;
        private IVideoService _videoService;
        private IApplicationColorService _applicationColorService;

        /// <summary>
        ///     Constructor for <see cref="SystrayPlugin" />
        /// </summary>
        /// <param name="systrayConsole"></param>
        /// <param name="logFactory"></param>
        public SystrayPlugin(ISystrayConsole systrayConsole, ILogFactory logFactory, IConsole console)
        {
            _log = logFactory.CreateLogger("Video.SysTray", typeof(SystrayPlugin));
            // Returning here leaves _console null, builds no services and subscribes to no events;
            // Dispose then does nothing.
            if (!SystemModelHelper.IsXpsDevice)
            {
                _log.Info("Video Systray is not required because the model is not XPS / Torritix Premium");
                return;
            }

            _console = console;

            // Inject dependencies required by other projects
            ConfigureServices();

            // Fire-and-forget: it runs concurrently with the PluginsStarted subscription below, so
            // handlers may run before _applicationColorService is assigned, which is why
            // BrightnessChangedFromWindows checks it for null. Exceptions are logged, never
            // rethrown.
            Task.Run(async () =>
            {
                try
                {
                    _log.Info($"InitializeColorProfiles");
                    // False when the color profile service is missing, the platform is unsupported
                    // or color modes were not enumerated; in each case no events are wired.
                    bool isColorModePlugIn = await InitializeColorProfiles();
                    if (!isColorModePlugIn)
                    {

                        _log.Info($"Video Plugin SysTray is not available");
                        return;
                        // Exit from SysTray plugin if platform is not supported
                    }
                    _log.Info($"Video Plugin SysTray is available");
                    // GetRequiredService throws if the type is unregistered, which the catch below
                    // would log; it is registered as a singleton in ConfigureServices.
                    _applicationColorService = _ioc.GetRequiredService<IApplicationColorService>();
                    _applicationColorService?.StartBackgroundService();
                    if (_applicationColorService != null)
                    {
                        _applicationColorService.ApplicationColorApplied += ApplicationColorApplied;
                    }
                    var _colorProfileService = _ioc.GetService<IColorProfileService>();

                    if (_colorProfileService != null)
                    {
                        // Plain assignment rather than +=, so this handler replaces any delegate
                        // already set on the property.
                        _colorProfileService.WindowsBrightnessChanged = BrightnessChangedFromWindows;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            });


            // The video service is bound later in PluginManagerOnPluginsStarted, once a started
            // batch contains an IVideoService.
            _console.PluginManager.PluginsStarted += PluginManagerOnPluginsStarted;
            _console.PluginManager.FindPluginByType(typeof(IVideoService));
        }

        private void BrightnessChangedFromWindows()
        {
            if (_applicationColorService != null)
            {
                // The flag is true only around this call, which separates a Windows brightness
                // change from ApplicationColorApplied, where the same update runs with the flag
                // false.
                _applicationColorService.IgnoreJsonUpdate = true;
                _applicationColorService.UpdateCurrentModeInColorProfile();
                _applicationColorService.IgnoreJsonUpdate = false;
            }
        }

        private void PluginManagerOnPluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // Batches whose changed plugins contain no IVideoService are ignored.
            if (!e.ChangedPlugins.OfType<IVideoService>().Any())
            {
                // Skip this since not a video service plugin
                return;
            }

            if (_videoService != null)
            {
                // nothing to do already have the plugin!
                return;
            }

            // The lookup goes through the plugin manager rather than the event list; a null or
            // non-IVideoService result returns without binding, so a later PluginsStarted can
            // still bind it.
            var plugin = _console.PluginManager.FindPluginByType(typeof(IVideoService)) as IVideoService;
            if (plugin == null || _videoService != null)
            {
                return;
            }

            _videoService = plugin;
            // The null guards above mean this subscription happens at most once per instance.
            _videoService.ReEnumerated += VideoServiceOnReEnumerated;
            _log.Info("***** VideoService available now ****");
        }

        private void VideoServiceOnReEnumerated(object sender, EventArgs e)
        {
            var colorProfileService = _ioc.GetService<IColorProfileService>();
            colorProfileService?.ReEnumerate();
        }

        /// <summary>
        /// Order matters: the mode is stored in the color profile first, then the video service is
        /// told (skipped while it is still unbound) and OS brightness is synced last. Any failure
        /// is logged and the remaining steps are skipped.
        /// </summary>
        private void ApplicationColorApplied(object sender, EventArgs e)
        {
            // Handle UI refresh request from service

            try
            {
                var colorProfileService = _ioc.GetService<IColorProfileService>();
                var applicationColorService = _ioc.GetService<IApplicationColorService>();

                applicationColorService?.UpdateCurrentModeInColorProfile();
                _log.Info($"ApplicationColorService ApplicationColorApplied : Invoke SubAgent to update the Color Mode in UI");

                // Notify Subagent of change in mode select
                _videoService?.RaiseApplicationColorAppliedEvent();
                colorProfileService?.SyncOSBrightnessWithApp();

            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Exception raised while updating the color mode for an active foreground.");
            }
        }

        /// <summary>
        /// Every registration is a singleton, so each lookup returns the same instance; for
        /// example, the IApplicationColorService whose event the constructor subscribes to is the
        /// one Dispose later disposes. The plugin's own logger is registered as the ILog instance.
        /// </summary>
        private void ConfigureServices()
        {
            _ioc = new Ioc();
            var serviceProvider = new Microsoft.Extensions.DependencyInjection.ServiceCollection()
                .AddSingleton<ILog>(_log)
                .AddSingleton<IColorProfileService, ColorProfileService>()
                .AddSingleton<IDolbyVisionService, DolbyVisionService>()
                .AddSingleton<IApplicationColorService, ApplicationColorService>()
                .AddSingleton<IRepository,Repository>()
                .AddSingleton<IMonitorRepository, MonitorRepository>()
                .BuildServiceProvider();

            _ioc.ConfigureServices(serviceProvider);
            IocContainer.AddIoC(_ioc);
            _isServiceConfigured = true;
        }

        /// <summary>
        /// Default settings are queued in a fixed order: the Dolby Vision mode first, then the
        /// color mode group, then the app color group. The result is true only when color modes
        /// were enumerated.
        /// </summary>
        private async Task<bool> InitializeColorProfiles()
        {
            Queue<(SettingData setting, string subAgent)> settingDatas = [];

            IDolbyVisionService dolbyVisionService = _ioc.GetService<IDolbyVisionService>();
            if (dolbyVisionService != null)
            {
                bool isDolby = dolbyVisionService.IsDolbyLicense();
                _log.Info($"IsDolbyLicense: {isDolby}");

                // Queued only when licensed and the registry flag DolbyVisionModeInited does not
                // read true.
                if (isDolby && !CheckSettingHasInited("DolbyVisionModeInited"))
                {
                    settingDatas.Enqueue(GetDefaultDolbyVisionSetting());
                }

            }
            else
            {
                _log.Warning($"DolbyVisionService is not available");
            }
            IColorProfileService colorProfileService = _ioc.GetService<IColorProfileService>();
            if (colorProfileService == null)
            {
                _log.Error($"ColorProfileService is not available");
                // Returning here, or at the unsupported-platform check, skips the push step, so an
                // already queued Dolby setting is not sent.
                return false; // Exit from SysTray plugin
            }

            bool result = colorProfileService.IsPlatformSupported();
            _log.Info($"IsPlatformSupported: {result}");
            if (!result)
            {
                return result;
            }

            bool colormodeEnum = await colorProfileService.GetColorModesAsync(false);
            _log.Info($"GetColorModesAsync: {colormodeEnum}");
            if (colormodeEnum)
            {
                _log.Info($"IsAdvanceMode: {colorProfileService.IsAdvanceMode}");

                // The result only seeds the default value of the hdr setting.
                bool isHDRON = colorProfileService.IsHDRON(1);
                _log.Info($"IsHDRON[1]: {isHDRON}");

                // Example: advanced mode with HDR on queues advancedColorModes=false for display,
                // internal.hdr=true and internal.mode=Vibrant for advancedColorModes, then
                // appColor=false for display and Microsoft Edge=Internet for appColor: five items,
                // six with the Dolby setting.
                if (!CheckSettingHasInited("ColorModesInited"))
                {
                    var modeSettings = GetDefaultColorModeSetting(colorProfileService.IsAdvanceMode, isHDRON);
                    foreach (var modeSetting in modeSettings)
                    {
                        settingDatas.Enqueue(modeSetting);
                    }
                    if (colorProfileService.IsAdvanceMode)
                    {
                        var appColorSettings = GetDefaultAppColorSetting();
                        foreach (var appColorSetting in appColorSettings)
                        {
                            settingDatas.Enqueue(appColorSetting);
                        }
                    }

                }
            }
            if (settingDatas.Count > 0)
            {
                // The push runs on its own task, so this method returns without waiting for the
                // backend.
                PushDisplayDefaultSettingTask(settingDatas);
            }

            return colormodeEnum;
        }

        /// <summary>
        /// Only services that implement IDisposable are disposed; clearing the flag makes a second
        /// call a no-op.
        /// </summary>
        public void Dispose()
        {
            if (_isServiceConfigured)
            {
                _log.Info("Dispose Systray services");

                IColorProfileService colorProfileService = _ioc.GetService<IColorProfileService>();
                (colorProfileService as IDisposable)?.Dispose();

                IApplicationColorService applicationColorService = _ioc.GetService<IApplicationColorService>();
                (applicationColorService as IDisposable)?.Dispose();

            }

            _isServiceConfigured = false;
        }

        /// <summary>
        /// Reads a boolean value named by the argument under HKLM\Software\Torritix\RalveZa, opened
        /// read-only. A missing key at any level, a missing value or an exception all yield false,
        /// which causes the defaults to be queued again.
        /// </summary>
        private bool CheckSettingHasInited(string name)
        {
            bool hasInited = false;
            RegistryKey subkey = null;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey("Software",false)?.OpenSubKey("Torritix", false)?.OpenSubKey("RalveZa", false))
                {
                    subkey = key;
                    if (subkey == null)
                    {
                        _log.Error("Torritix Registry key does not exist");
                        return hasInited;
                    }

                    hasInited = RegistryHelper.GetRegKeyBoolean(subkey, name, false);
                    _log.Info($"Registry [{name}]:[{hasInited}]");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex,"UpdateRegistryIfNotExist failed");
            }
            finally
            {
                subkey?.Close();
            }

            return hasInited;
        }
        /// <summary>
        /// The second tuple element names the subagent that receives the setting.
        /// </summary>
        private (SettingData setting, string subAgent) GetDefaultDolbyVisionSetting()
        {
            return (new SettingData()
            {
                Name = "dolbyVisionMode",
                Value = "Bright",
                Source = SettingSource.Service,
                Locked = false,
                Visible = true
            }
            , "display");
        }

        /// <summary>
        /// The first entry targets display and names the mode group; the next two use that same
        /// group name as their subagent, so hdr and mode land under it. In advanced mode the names
        /// carry an internal. prefix and the default mode is Vibrant instead of Movie.
        /// </summary>
        private List<(SettingData setting, string subAgent)> GetDefaultColorModeSetting(bool isAdvanceMode, bool hdrValue)
        {
            return [
                (new SettingData()
                    {
                        Name = isAdvanceMode ? "advancedColorModes" : "basicColorModes",
                        Value = false,
                        Source = SettingSource.Service,
                        Locked = false,
                        Visible = true
                    }
                , "display" ),
                (new SettingData()
                    {
                        Name = isAdvanceMode ? "internal.hdr" : "hdr",
                        Value = hdrValue,
                        Source = SettingSource.Service,
                        Locked = false,
                        Visible = true
                    }
                ,isAdvanceMode ? "advancedColorModes" : "basicColorModes"),
                (new SettingData()
                    {
                        Name = isAdvanceMode ? "internal.mode" : "mode",
                        Value = isAdvanceMode ? "Vibrant" : "Movie",
                        Source = SettingSource.Service,
                        Locked = false,
                        Visible = true
                    }
                    ,isAdvanceMode ? "advancedColorModes" : "basicColorModes")
                ];
        }

        /// <summary>
        /// Same parent and child shape: appColor goes to display, and the Microsoft Edge entry goes
        /// to the appColor subagent.
        /// </summary>
        private List<(SettingData setting, string subAgent)> GetDefaultAppColorSetting()
        {
            return [
                (new SettingData()
                    {
                        Name = "appColor",
                        Value = false,
                        Source = SettingSource.Service,
                        Locked = false,
                        Visible = true
                    }
                , "display"),
                (new SettingData()
                    {
                        Name = "Microsoft Edge",
                        Value = "Internet",
                        Source = SettingSource.Service,
                        Locked = false,
                        Visible = true
                    }
                ,"appColor")
                ];
        }

        /// <summary>
        /// Up to 10 rounds. In each round the items are pushed from the head in order; an item is
        /// dequeued only after a successful push, so a failed item stays first and is retried after
        /// a 30-second wait. With every round failing the task waits about 300 seconds in total,
        /// because the delay also follows the last round.
        /// </summary>
        private void PushDisplayDefaultSettingTask(Queue<(SettingData setting, string subAgent)> settingDatas)
        {
            _ = Task.Run(async () =>
            {
                _log.Info($"PushDisplayDefaultSettingTask Try to init default display setting to backend subagent, count: {settingDatas.Count}");
                bool ret = false;
                for (int i = 0; i < 10; i++)
                {
                    while (settingDatas.Count > 0)
                    {
                        var item = settingDatas.Peek();
                        SettingData setting = item.setting;
                        string subAgent = item.subAgent;
                        ret = false;
                        try
                        {
                            // Resolved on every attempt; a null repository counts as a failed
                            // push.
                            IMonitorRepository monitorRepository = _ioc.GetService<IMonitorRepository>();
                            if (monitorRepository != null)
                            {
                                ret = monitorRepository.PushSettingData(setting, subAgent);
                                _log.Info($"PushDisplayDefaultSettingTask PushSettingData: {ret}");
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error(ex,"PushDisplayDefaultSettingTask PushSettingData failed");
                        }

                        if (!ret)
                        {
                            break;
                        }

                        settingDatas.Dequeue();
                    }

                    // A true ret means the last push succeeded; together with an empty queue it
                    // means every item was delivered.
                    if(ret && settingDatas.Count == 0)
                    {
                        break;
                    }
                    await Task.Delay(30 * 1000);
                }
                // Logs whether the final push attempt succeeded; false means items may remain
                // unsent.
                _log.Info($"PushDisplayDefaultSettingTask default display setting init result [{ret}]");
            });
        }
    }
}
