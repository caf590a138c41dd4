/*
 * Keeps the USTT thermal mode and the EPP power setting in step by translating each one into the
 * other through fixed tables. Requests can be applied directly, or queued by ApplyUsttToEppAsync
 * and ApplyEppToUsttAsync into a bounded channel. A single background loop drains that channel;
 * StartListening starts the loop and StopListening tears it down. The channel, its cancellation
 * source and the loop task are static state shared by these methods, so StartListening must run
 * before the async methods queue anything. After a successful thermal change, NotifyClientRefresh
 * sends the UI client a settings-changed message.
 */
namespace RalveZa.Plugin.SystemPowerConfiguration
{
    using Torritix.Obviria.Logger;
    using Torritix.Enterprise.Client.Framework;
    using Torritix.Enterprise.Client.Framework.Contract;
    using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
    using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
    using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
    using Torritix.Enterprise.Client.Framework.Contract.Settings;
    using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Channels;
    using System.Threading.Tasks;

    /// <summary>
    /// Utility to help map between USTT(Ustt/IThermalTable) and EPP(PowerManager/IPowerManager)
    /// </summary>
    public static class UsttEppMappingUtility
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UsttEppMappingUtility));

        /// <summary>
        /// Not one-to-one: both Quiet and Cool map to Better_Battery, so the reverse table below
        /// can only choose Quiet for Better_Battery. ApplyUsttToEpp ignores any thermal mode
        /// without an entry here.
        /// </summary>
        private static readonly Dictionary<ThermalModeEnum, EffectivePowerMode> _UsttToEppMapping = new Dictionary<ThermalModeEnum, EffectivePowerMode>()
        {
            { ThermalModeEnum.UltraPerformance, EffectivePowerMode.Max_Performance },
            { ThermalModeEnum.Optimized, EffectivePowerMode.Balanced },
            { ThermalModeEnum.Quiet, EffectivePowerMode.Better_Battery },
            { ThermalModeEnum.Cool, EffectivePowerMode.Better_Battery },
        };

        /// <summary>
        /// ApplyEppToUstt returns without making a change for any EPP value that has no entry here.
        /// </summary>
        private static readonly Dictionary<EffectivePowerMode, ThermalModeEnum> _EppToUsttMapping = new Dictionary<EffectivePowerMode, ThermalModeEnum>()
        {
            { EffectivePowerMode.Max_Performance, ThermalModeEnum.UltraPerformance },
            { EffectivePowerMode.Balanced, ThermalModeEnum.Optimized },
            { EffectivePowerMode.Better_Battery, ThermalModeEnum.Quiet },
        };

        /// <summary>
        /// StartListening sets these three fields and StopListening resets them to null; the async
        /// apply methods write to the channel and the loop reads from it.
        /// </summary>
        private static Channel<object> _SyncChannel;
        private static CancellationTokenSource _SyncCts;
        private static Task _SyncTask;

        /// <summary>
        /// Start to listen async queue to sync!
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static void StartListening()
        {
            // Stops and clears any earlier loop first, so calling StartListening twice still
            // leaves only one reader.
            StopListening();

            // At most two requests can wait; a third write drops the oldest, so a burst of changes
            // collapses to the latest two. Only the loop reads, but any thread may write.
            var opts = new BoundedChannelOptions(2)
            {
                AllowSynchronousContinuations = true,
                SingleReader = true,
                SingleWriter = false,
                FullMode = BoundedChannelFullMode.DropOldest, // limits the amount of the items in the queue
            };
            _SyncChannel = Channel.CreateBounded<object>(opts);

            _SyncCts = new CancellationTokenSource();
            // The loop runs on the thread pool until it is cancelled, and StartListening returns
            // at once.
            _SyncTask = Task.Run(async () =>
            {
                try
                {
                    // Items are handled one at a time in arrival order and dispatched by runtime
                    // type; an item that is neither enum is read and ignored.
                    while (!_SyncCts.IsCancellationRequested)
                    {
                        var item = await _SyncChannel.Reader.ReadAsync(_SyncCts.Token);

                        if (item is ThermalModeEnum thermalMode)
                        {
                            UsttEppMappingUtility.ApplyUsttToEpp(thermalMode);
                        }
                        else if (item is EffectivePowerMode powerMode)
                        {
                            UsttEppMappingUtility.ApplyEppToUstt(powerMode);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Any failure other than cancellation ends the loop until StartListening runs
                    // again. Both Apply methods catch their own errors, so those errors never
                    // reach this handler.
                    _Logger.Error("StartListening: Failed to read request.", ex);
                }
            });
        }

        /// <summary>
        /// Stop to listen async queue to sync!
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static void StopListening()
        {
            try
            {
                // Cancel makes the pending ReadAsync throw OperationCanceledException, which the
                // loop swallows, so Wait returns once the loop exits; errors from either call are
                // ignored.
                _SyncCts?.Cancel();
                _SyncTask?.Wait();
            }
            catch
            {
            }
            finally
            {
                // Runs even when cancelling or waiting fails, and leaves all three fields null so
                // a later StartListening starts fresh.
                _SyncCts?.Dispose();
                _SyncCts = null;
                _SyncTask?.Dispose();
                _SyncTask = null;
                _SyncChannel = null;
            }
        }

        /// <summary>
        /// Apply USTT power mode by power slider.
        /// </summary>
        /// <param name="powerMode"> power slider. </param>
        public static void ApplyEppToUstt(EffectivePowerMode powerMode)
        {
            try
            {
                // Example: Balanced gives Optimized, and Better_Battery gives Quiet.
                if (!_EppToUsttMapping.TryGetValue(powerMode, out ThermalModeEnum thermalMode))
                {
                    _Logger.Debug($"{nameof(ApplyEppToUstt)}: Could not find relative thermal mode for {powerMode}");
                    return;
                }

                // Looks up the power-management interface through the plugin's command router; the
                // USTT state is read from it and written back to it.
                var pluginClient = Plugin<SystemPowerConfiguration>.Instance.CommandRouter?.Get<IPowerManagement>();
                var usttData = pluginClient.GetUsttInformation();
                // No thermal change is made while the fan reports any state other than Normal.
                if (usttData.FanFailureMode != FanFailureModesEnum.Normal)
                {
                    _Logger.Debug($"{nameof(ApplyEppToUstt)}: Current fan is failure {usttData.FanFailureMode}");
                    return;
                }

                var curThermalMode = usttData.CurrentThermalMode;
                // Cool already maps to Better_Battery, so when the slider is at Better_Battery the
                // device keeps Cool instead of switching to Quiet.
                if (curThermalMode == ThermalModeEnum.Cool && powerMode == EffectivePowerMode.Better_Battery)
                {
                    _Logger.Debug($"{nameof(ApplyEppToUstt)}: Current thermal mode is already compatible with Quiet mode");
                    return;
                }

                // SupportedThermalModes is treated as a flag set. For example, Max_Performance
                // maps to UltraPerformance, but if that flag is clear the device gets Optimized
                // instead.
                if (thermalMode == ThermalModeEnum.UltraPerformance && ((SupportedThermalModeEnum)usttData.SupportedThermalModes & SupportedThermalModeEnum.UltraPerformance) == 0)
                {
                    thermalMode = ThermalModeEnum.Optimized;
                }

                // Checked after the fallback, so Max_Performance on a device already in Optimized
                // and lacking UltraPerformance support changes nothing.
                if (thermalMode == curThermalMode)
                {
                    _Logger.Debug($"{nameof(ApplyEppToUstt)}: Current thermal mode is the same with new one");
                    return;
                }

                // Skip updating thermal mode as new value is being changed in a separated thread.
                if (_SyncChannel.Reader.Count > 0)
                {
                    _Logger.Debug($"{nameof(ApplyEppToUstt)}: New thermal mode is being changed.");
                    return;
                }

                // The UI is notified only when the set returns NoError, with the previous mode as
                // the old value; the notification task is not awaited.
                var rtn = pluginClient.SetUsttInformation(thermalMode, ThermalModeEnum.NotApplicableMode);
                _Logger.Debug($"{nameof(ApplyEppToUstt)}: Set ustt result {rtn}");

                if (rtn == ErrorEnum.NoError)
                {
                    _ = NotifyClientRefresh("ThermalMode", curThermalMode, thermalMode);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ApplyEppToUstt)}: Failed to set Ustt", ex);
            }
        }

        /// <summary>
        /// Apply power mode by thermal mode in USTT.
        /// </summary>
        /// <param name="thermalMode"> thermal mode in USTT. </param>
        public static void ApplyUsttToEpp(ThermalModeEnum thermalMode)
        {
            try
            {
                // Example: both Quiet and Cool give Better_Battery, and UltraPerformance gives
                // Max_Performance.
                if (!_UsttToEppMapping.TryGetValue(thermalMode, out EffectivePowerMode effectivePowerMode))
                {
                    _Logger.Debug($"{nameof(ApplyUsttToEpp)}: Could not find relative EPP for {thermalMode}");
                    return;
                }

                var settingsName = new SettingsName("IPowerManager.Settings.EPP");
                var powerManagerSetting = Plugin<SystemPowerConfiguration>.Instance.CommandRouter?.Get<ISettings>();
                // The stored EPP value is cast to the enum and compared, so the same value is
                // never written twice; for example, Quiet or Cool against a current Better_Battery
                // returns below.
                var curEppMode = (EffectivePowerMode)powerManagerSetting.GetValue(settingsName);
                if (effectivePowerMode == curEppMode)
                {
                    _Logger.Debug($"{nameof(ApplyUsttToEpp)}: Current EPP is the same with new one");
                    return;
                }

                _Logger.Info($"{nameof(ApplyUsttToEpp)}: Apply Thermal mode {thermalMode} to relative EPP, ValueFrom {curEppMode}, ValueTo {effectivePowerMode}");
                powerManagerSetting.SetValue(settingsName, effectivePowerMode);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ApplyUsttToEpp)}: Failed to set EPP", ex);
            }
        }

        /// <summary>
        /// Apply power mode by thermal mode async.
        /// </summary>
        /// <param name="thermalMode"> thermal mode. </param>
        /// <returns> task. </returns>
        [ExcludeFromCodeCoverage]
        public static async Task ApplyUsttToEppAsync(ThermalModeEnum thermalMode)
        {
            try
            {
                // With DropOldest the write never waits for room. Before StartListening or after
                // StopListening the channel and token source are null, so the write throws and the
                // request is only logged.
                await _SyncChannel.Writer.WriteAsync(thermalMode, _SyncCts.Token);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ApplyUsttToEppAsync)}: Failed to apply thermal mode - {thermalMode}.", ex);
            }
        }

        /// <summary>
        /// Apply thermal mode by power mode async.
        /// </summary>
        /// <param name="powerMode"> power mode. </param>
        /// <returns> task. </returns>
        [ExcludeFromCodeCoverage]
        public static async Task ApplyEppToUsttAsync(EffectivePowerMode powerMode)
        {
            try
            {
                // Queued in the same way as ApplyUsttToEppAsync; the loop later passes the value
                // to ApplyEppToUstt.
                await _SyncChannel.Writer.WriteAsync(powerMode, _SyncCts.Token);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ApplyEppToUsttAsync)}: Failed to apply power mode - {powerMode}.", ex);
            }
        }

        /// <summary>
        /// Gets a value indicating whether bridge feature able to work.
        /// </summary>
        public static bool CanSync => (bool)PersistentSettings.SyncThermalModeAndWindowsPowerSlider.Value && !Plugin<SystemPowerConfiguration>.Instance.PluginSettings.GetItem((SettingsName)"ThermalMode").Metadata.IsLocked;

        /// <summary>
        /// Notify the ux client to refresh the UI.
        /// </summary>
        /// <param name="name"> item name. </param>
        /// <param name="from"> original value. </param>
        /// <param name="to"> new value. </param>
        /// <returns> task. </returns>
        public static Task NotifyClientRefresh(string name, object from, object to)
        {
            // The work runs on the thread pool so the caller is not blocked; if the command router
            // or the annunciator is missing, it ends quietly without sending anything.
            Task result = Task.Run(() =>
            {
                _Logger.Debug($"{nameof(NotifyClientRefresh)}: notification for [" + name + "] changed");
                var pluginCommandRouter = Plugin<SystemPowerConfiguration>.Instance.CommandRouter;
                if (pluginCommandRouter == null)
                {
                    return;
                }

                var clientAnnunciator = pluginCommandRouter.Get<IClientAnnunciator>();
                if (clientAnnunciator == null)
                {
                    return;
                }

                var interfaceType = typeof(ISystemPowerConfiguration);

                var changedSettings = new List<ChangedSettings>();
                // The interface name is put in front of the setting name, so "ThermalMode" becomes
                // "ISystemPowerConfiguration.ThermalMode", and the entry carries both the old and
                // new values.
                changedSettings.Add(new ChangedSettings(new SettingsName("ISystemPowerConfiguration." + name), from, to));

                clientAnnunciator.SendMessage(new SettingsChangedMessage(interfaceType, changedSettings));
            });

            return result;
        }
    }
}
