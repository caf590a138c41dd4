/*
 * Part of the ProximitySensor plugin class. It adjusts the screen-effect setting's offered options
 * depending on whether the privacy plugin reports safe-screen support, and starts the backing
 * Windows service while polling until it runs. When the plugin reaches Started or Activated, it
 * creates a debug-log provider and a WMI registry watcher whose handler turns debug logging on or
 * off from a registry value. It also re-activates the plugin after a post-shell logon and forwards
 * toast button actions to the on-looker handlers.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.LogonUser;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Mapper;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.OnLookerDetection;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Obviria;
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, IProximitySensor
    {
        /// <summary>
        /// Any exception while asking IPrivacy is treated as no support. Without support, only
        /// NoEffect and ClosedShutter are offered. With support, Blur is offered too. In both cases
        /// EnterpriseLocked is the inverse of IsADLPlatformWithVisionSensor.
        /// </summary>
        private void SetSafeScreenMatadata()
        {
            // Starts false so that a failed IPrivacy lookup falls into the reduced option list
            // below.
            bool isSetSafeScreenSupported = false;
            try
            {
                isSetSafeScreenSupported = Instance.CommandRouter.Get<IPrivacy>().IsSetSafeScreenSupported();
            }
            catch (Exception e)
            {
                _Logger.Error(
                        "Exception occurred while fetching IPrivacy plugin.", e);
            }
            _Logger.Info(
            $"{Instance.PluginIdentity} - IsSetSafeScreenSupported is {isSetSafeScreenSupported}.");


            // Unsupported branch: Blur is dropped from the options, so the stored value may have
            // to be corrected.
            if (!isSetSafeScreenSupported)
            {
                PluginSettings.SetMetadata(
                        "ODScreenEffect",
                        new SettingsBaseItemMetadata
                        {
                            Description = "Applies specified screen effect to protect content",
                            Options = new string[] { ODScreenEffect.NoEffect.ToString(), ODScreenEffect.ClosedShutter.ToString() },
                            EnterpriseOnly = false,
                            EnterpriseLocked = !PersistentSettings.IsADLPlatformWithVisionSensor,
                            KeepValue = false
                        });

                // Values are compared by string form, so a match works whether the setting holds
                // the enum itself or its name.
                var val = Settings.Settings.ODScreenEffect.Value;
                if (Convert.ToString(val) == Convert.ToString(ODScreenEffect.NoEffect))
                {
                    return;
                }
                // Any value other than NoEffect is replaced here. For example, a stored Blur,
                // which is no longer offered, becomes ClosedShutter.
                Settings.Settings.ODScreenEffect.SetValue(ODScreenEffect.ClosedShutter);
                _Logger.Info(
            $"{Instance.PluginIdentity} - As ODScreenEffect is not set, NoEffect will be applied as default setting.");
                return;
            }

            // Supported branch: all three effects are offered and the current value is left
            // unchanged.
            PluginSettings.SetMetadata(
            "ODScreenEffect",
            new SettingsBaseItemMetadata
            {
                Description = "Applies specified screen effect to protect content",
                Options = new string[] { ODScreenEffect.NoEffect.ToString(), ODScreenEffect.Blur.ToString(), ODScreenEffect.ClosedShutter.ToString() },
                EnterpriseOnly = false,
                EnterpriseLocked = !PersistentSettings.IsADLPlatformWithVisionSensor,
                KeepValue = false
            });
        }
        /// <summary>
        /// Requests the service start and, in parallel, polls IsServiceRunning. Both tasks must
        /// complete. On failure, a ServiceStartFailed code is recorded for
        /// PersistentSettings.ServiceType and the exception is rethrown to the caller.
        /// </summary>
        private void StartService()
        {
            try
            {
            
                _Logger.Info($"{PluginIdentity} - in start service");
                var serviceStartTask = ProximitySensorConfiguration.WindowsServiceManager.StartService();

                var monitorTask = Task.Run(async () =>
                {
                    // The delay comes before each check, so the first check is at 500 ms and there
                    // are at most 10000 / 500 = 20 checks.
                    int millisec = 10000; var interval = 500;
                    while (millisec > 0)
                    {
                        await Task.Delay(interval);
                        millisec -= interval;

                        if (ProximitySensorConfiguration.WindowsServiceManager.IsServiceRunning())
                        {
                            _Logger.Info($"{PluginIdentity} - {ServiceFullName} is started.");
                            return;
                        }
                    }
                    // Reached only when all 20 checks found the service not running.
                    throw new TimeoutException($"{PluginIdentity} - Task status faulted or cancelled when attempting to start {ServiceFullName}");
                });

                // Blocks the calling thread until both the start request and the poll finish. A
                // fault in either makes WaitAll throw.
                Task.WaitAll(serviceStartTask, monitorTask);
                _Logger.Info($"{PluginIdentity} - in start service end");
            }
            catch (TimeoutException e1)
            {
                _Logger.Error($"{PluginIdentity} - Timeout exception occurred while attempting to perform this operation. Please restart DO service.", e1);
                // The fail code is recorded before rethrowing, so the failure reason is kept even
                // though the caller also sees the exception.
                FailCodeMapper.ServiceFailCode(PersistentSettings.ServiceType, Constants.FailReason.ServiceStartFailed);
                throw;
            }
            catch (Exception e2)
            {
                _Logger.Error($"{PluginIdentity} - Some error occurred when starting the {ServiceFullName}.", e2);
                FailCodeMapper.ServiceFailCode(PersistentSettings.ServiceType, Constants.FailReason.ServiceStartFailed);
                throw;
            }
        }

        /// <summary>
        /// The base handler runs first. Only the Started and Activated states trigger setup here;
        /// every other state is ignored.
        /// </summary>
        protected override void OnPluginStateChanged(PluginStateChangedEventArgs e)
        {
            base.OnPluginStateChanged(e);

            switch (e.ValueTo.State)
            {
                case PluginState.Started:
                case PluginState.Activated:
                    // The provider is created once and reused across repeated Started/Activated
                    // transitions, so the registry handler always drives the same instance.
                    if (null == _DebugLogProvider)
                    {
                        _DebugLogProvider = new DebugLogProvider();
                    }
                    StartMonitoring();
                    break;
            }
        }

        private void StartMonitoring()
        {
            try
            {
                // The null check keeps a single watcher, so repeated state changes do not add
                // extra event subscriptions.
                if (null == _registryWatcher)
                {
                    // The key is created before the watcher starts so that the query's RootPath
                    // exists.
                    if (!Registry.KeyExists("HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\RalveZa\\Logs"))
                    {
                        Registry.CreateKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\RalveZa\\Logs");
                    }
                    // A WQL RegistryTreeChangeEvent query fires on any change under the Logs key.
                    // Backslashes are doubled inside the WQL string.
                    var logQuery = $"SELECT * FROM RegistryTreeChangeEvent \r\n" +
                           $"           WHERE Hive='HKEY_LOCAL_MACHINE' \r\n" +
                           $"           AND RootPath='SOFTWARE\\\\Torritix\\\\RalveZa\\\\Logs'";
                    _Logger.Info($"RegistryWatcher parsableQuery ={logQuery}");
                    _registryWatcher = new ManagementEventWatcher(logQuery);
                    _registryWatcher.EventArrived += new EventArrivedEventHandler(RegistryEventHandler);
                    _registryWatcher.Start();
                    _Logger.Info($"RegestryEvent watcher started");
                    // Called directly with null arguments so the current UpdTracing value is
                    // applied at once instead of waiting for the first registry change.
                    RegistryEventHandler(null, null);
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"StartMonitoring: Failed  ", e);
            }
        }

        /// <summary>
        /// If the Logs key has been deleted, the watcher is stopped and dropped, and
        /// StartMonitoring recreates both the key and the watcher. Otherwise, an UpdTracing value
        /// of "1" starts debug logging and any other value stops it. Exceptions are logged here
        /// rather than thrown.
        /// </summary>
        private void RegistryEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                if (!Registry.KeyExists("HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\RalveZa\\Logs"))
                {
                    _registryWatcher.Stop();
                    _registryWatcher = null;
                    // The restart runs on a separate task instead of inside this handler; clearing
                    // the field first lets StartMonitoring's null check pass.
                    Task.Run(() => StartMonitoring());
                    return;
                }

                // "0" is passed as the fallback argument for the UpdTracing read.
                object result = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\RalveZa\\Logs\\UpdTracing", "0");
                _Logger.Info($"Current Debug tracing val={result}");

                if (result.ToString() == "1")
                {
                    _DebugLogProvider.Start();
                }
                else
                {
                    // Stop is called for every value other than "1", including "0" and any
                    // unexpected text.
                    _DebugLogProvider.Stop(true);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"RegistryEventHandler: Failed  ", ex);
            }
        }

        /// <summary>
        /// Fire-and-forget: the caller does not wait for activation. The continuation runs only
        /// when the activation task faults, and it logs that task's exception.
        /// </summary>
        public void ReActivatePlugin()
        {
            Task.Run(() => Storage.ActivatePlugin(ContractManager.GetImplementedContract(this))).ContinueWith((task =>
            {
                _Logger.Error($"{PluginIdentity} - Initiating of activation failed", task.Exception);
            }), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Only PostShell logon events act. The handler unsubscribes itself before re-activating,
        /// so a later PostShell does not trigger a second activation.
        /// </summary>
        private void LogonUser_EventOccurred(Object sender, LogonEventArgs e)
        {
            if (e.Type == LogonEventType.PostShell)
            {
                _Logger.Info(PluginIdentity + " - user logged on, start activating plugin.");
                LogonUser.EventOccurred -= LogonUser_EventOccurred;
                ReActivatePlugin();
            }
        }

        /// <summary>
        /// The action string is parsed into PresenceDetectionToastAction. Strings that fail to
        /// parse are ignored. Each recognised action is logged and forwarded to the matching
        /// OnLookerToastActions method.
        /// </summary>
        protected override void OnUserAction(ActionInfo actionInfo)
        {
            _Logger.Debug("User Action: " + actionInfo.Action);

            PresenceDetectionToastAction toastAction;
            if (!Enum.TryParse(actionInfo.Action, out toastAction))
            {
                return;
            }

            switch (toastAction)
            {
                // Covers enum values that parse but have no case of their own. These are silently
                // ignored.
                default:
                    break;
                case PresenceDetectionToastAction.Close:
                    _Logger.Info("User clicks close button on toast to stop On Looker Detection notification.");
                    OnLookerToastActions.OnLookerCloseButtonEvent();
                    break;

                case PresenceDetectionToastAction.ApplyScreenEffect:
                    _Logger.Info("User clicks ApplyScreenEffect button on toast to apply screen effects.");
                    OnLookerToastActions.OnLookerApplyScreenEffectButtonEvent();
                    break;

                case PresenceDetectionToastAction.KeepDetection:
                    _Logger.Info("User clicks KeepDetection button on toast to keep On Looker Detection enabled.");
                    OnLookerToastActions.OnLookerKeepDetectionButtonEvent();
                    break;

                case PresenceDetectionToastAction.Snooze:
                    _Logger.Info("User clicks Snooze button to stop On Looker Detection for a while.");
                    OnLookerToastActions.OnLookerSnoozeButtonEvent();
                    break;

                case PresenceDetectionToastAction.Gear:
                    _Logger.Info("User clicks Gear icon which should take the user to presence detection settings page.");
                    OnLookerToastActions.OnLookerRemoveSafeScreenEffectEvent();
                    break;
            }
        }
    }
}
