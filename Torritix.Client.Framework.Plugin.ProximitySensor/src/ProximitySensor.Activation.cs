/*
 * Brings the proximity sensor plugin up on activation. It checks for a console user, wires the
 * scheduler and settings handlers, and then drives the backing Windows service to match the stored
 * State setting. When State is false the service is stopped and the container disposed. When it is
 * true the service is started, one-time first-launch and upgrade steps are pushed through the
 * human presence client, stored user settings are reapplied, and snooze and walk-away features are
 * reset. Persistent flags such as IsFirstLaunch, IsPrivacyEnabledUpdated and the upgrade flags
 * gate those one-time steps, and each Task held from ClientCallBack is waited before the next
 * step, so everything runs in order on the calling thread.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.LogonUser;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Mapper;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.LookAwayDetection;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract;

using ServiceType = Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.ServiceType;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, IProximitySensor
    {        
        #region Override Method
        /// <summary>
        /// Assign default user settings when it is started first time and huming capture setting is available.
        /// Retain user settings and uprgade settings when upgrade case is tracked.
        /// </summary>
        private void OnActivating()
        {
            // Without an active console user, nothing else is set up in this call. Only the logon
            // handler is attached and a start-failure code is recorded, because every later step
            // sits in the else branch.
            if (!LogonUser.HasActiveUserConsole())
            {
                _Logger.Warn(PluginIdentity + " - No active logon user. listen to logon event");
                LogonUser.EventOccurred += LogonUser_EventOccurred;
                FailCodeMapper.ServiceFailCode((ServiceType)PersistentSettings.ServiceType, FailReason.ServiceStartFailed);
            }
            else
            {
                // Removing before adding keeps exactly one Scheduler_EventExpiredAsync
                // subscription however many times activation runs. A bare += would make the
                // handler fire once per earlier activation.
                Scheduler.EventExpired -= Scheduler_EventExpiredAsync;
                Scheduler.EventExpired += Scheduler_EventExpiredAsync;

                // Only the two sensor types tested here get the LAD dimmed timer. The
                // IsSchedulerEventRegistered check keeps a repeated activation from scheduling a
                // second LADDimmedTimer event while one is still registered.
                if ((SensorType)PersistentSettings.InternalSensorType == SensorType.TorritixSensor || (SensorType)PersistentSettings.InternalSensorType == SensorType.HPDApi)
                {
                    if (!IsSchedulerEventRegistered((int)SchedulerEventType.LADDimmedTimer))
                    {
                        LADDimmedRecorder.ScheduleLADevent();
                    }
                }

                DPeMExtensions.IsDPeMInstalled();
                // The annunciator is fetched before the driver check, so the field is set even
                // when activation stops at the DTT branch below.
                clientAnnunciator = CommandRouter.Get<IClientAnnunciator>();

                // On PCAI the DTT driver is treated as a soft dependency. When it is missing, the
                // plugin state becomes SoftDependencyFailure and nothing below runs: no
                // configuration, no settings handlers and no service control. The driver is not
                // checked on other platforms.
                if (Platform == PlatformType.PCAI && !PnPEntityExtensions.IsDTTDriverInstalled())
                {
                    ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.DTTDriverUnavailable);
                    _Logger.Info(string.Format("{0} - DTT Driver is unavailable. Plugin state is updated to {1}.", PluginIdentity, ProximityPluginState.State));
                }
                else
                {
                    // Configure is called before any use of
                    // ProximitySensorConfiguration.WindowsServiceManager or HumanPresenceClient
                    // below, including the availability check that follows.
                    ProximitySensorConfiguration.Configure();
                    // Each settings handler is detached before it is attached, so repeated
                    // activations keep a single subscription. For the metadata pair both handlers
                    // are removed first and then both added, which ends in the same
                    // single-subscription state.
                    PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
                    PluginSettings.ValueChanging += PluginSettings_ValueChanging;

                    PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
                    PluginSettings.ValueChanged += PluginSettings_ValueChanged;

                    PluginSettings.MetadataChanging -= PluginSettings_MetadataChanging;
                    PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;

                    PluginSettings.MetadataChanging += PluginSettings_MetadataChanging;
                    PluginSettings.MetadataChanged += PluginSettings_MetadataChanged;
                    // When IsServiceAvailable returns false, the else branch at the end reports
                    // ServiceUnavailable and detaches the four settings handlers just attached.
                    // Those handlers therefore stay live only while the service is reported
                    // available.
                    if (ProximitySensorConfiguration.WindowsServiceManager.IsServiceAvailable())
                    {
                        // The service's startup type is forced to Manual whenever it is anything
                        // else. The boolean from SetServiceStartMode only picks which message is
                        // logged; a failure to change it does not stop activation.
                        if (GetIntelServiceStartupType() != ServiceStartMode.Manual)
                        {
                            _Logger.Info(ProximitySensorConfiguration.WindowsServiceManager.SetServiceStartMode(ServiceStartMode.Manual) ? PluginIdentity + " - Changing Intel Service startup from automatic to manual is successful." :
                            PluginIdentity + " - Failure occurred while changing Intel Service startup from automatic to manual.");
                        }
                        _Logger.Info(string.Format("{0} - State value: {1}.", PluginIdentity, Settings.Settings.State.Value));
                        // IsExternalSensorActive is cleared before RegisterForExternalSensor and
                        // the camera-feature restore, so both start from "no external sensor
                        // active" on every activation.
                        PersistentSettings.IsExternalSensorActive = false;
                        ExternalSensors.RegisterForExternalSensor();
                        ExternalSensors.RestoreCameraBasedFeatures_OnRestart();
                        // State selects the path: false stops the service and tears down the
                        // container, and true starts the service and applies settings. For
                        // example, State false with the service Running goes through the stop
                        // attempt, while State false with the service already Stopped skips
                        // straight to the snooze reset below.
                        if (!Settings.Settings.State.Value)
                        {
                            if (ProximitySensorConfiguration.WindowsServiceManager.GetCurrentServiceStatus() != ServiceControllerStatus.Stopped)
                            {
                                _Logger.Info(PluginIdentity + " - Attempting to stop the service as the current service status is not stopped.");
                                try
                                {
                                    // StopService is started on the thread pool and the calling
                                    // thread then blocks for a fixed five seconds, however quickly
                                    // the stop finishes. Only after that wait are the task status
                                    // and the live service state checked.
                                    var task = Task.Factory.StartNew(async () => await ProximitySensorConfiguration.WindowsServiceManager.StopService());
                                    Task.Delay(TimeSpan.FromSeconds(5)).Wait();
                                    // Two checks must both pass: the task status must be
                                    // RanToCompletion and IsServiceRunning must report false. If
                                    // either fails, ServiceStopFailed is recorded and the method
                                    // returns, which skips the snooze reset, the Busy state and
                                    // the container disposal below.
                                    if (task.IsCompleted && task.Status == TaskStatus.RanToCompletion)
                                    {
                                        if (!ProximitySensorConfiguration.WindowsServiceManager.IsServiceRunning())
                                        {
                                            _Logger.Info(PluginIdentity + " - " + ServiceFullName + " is stopped.");
                                        }
                                        else
                                        {
                                            _Logger.Error(PluginIdentity + " - " + ServiceFullName + " is not stopped.");
                                            FailCodeMapper.ServiceFailCode((ServiceType)PersistentSettings.ServiceType, FailReason.ServiceStopFailed);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        _Logger.Error(PluginIdentity + " - Task status faulted or cancelled when attempting to stop " + ServiceFullName);
                                        FailCodeMapper.ServiceFailCode((ServiceType)PersistentSettings.ServiceType, FailReason.ServiceStopFailed);
                                        return;
                                    }
                                }
                                catch (System.ServiceProcess.TimeoutException ex)
                                {
                                    // The ServiceProcess TimeoutException catch has to stay ahead
                                    // of the general Exception catch. Both log, record
                                    // ServiceStopFailed and return without touching the snooze
                                    // timer, plugin state or container.
                                    _Logger.Error(PluginIdentity + " - Timeout exception occurred while attempting to perform this operation. Please restart DO service", ex);
                                    FailCodeMapper.ServiceFailCode((ServiceType)PersistentSettings.ServiceType, FailReason.ServiceStopFailed);
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    _Logger.Error(PluginIdentity + " - Some error occurred when stopping the " + ServiceFullName + ".", ex);
                                    FailCodeMapper.ServiceFailCode((ServiceType)PersistentSettings.ServiceType, FailReason.ServiceStopFailed);
                                    return;
                                }
                            }
                            // Reached when the service was already Stopped or was stopped above.
                            // The snooze timer is zeroed, the plugin is marked Busy and the
                            // container is disposed, so this path leaves no pending snooze value
                            // and no live container.
                            Settings.Settings.SnoozeTimer.SetValue(0);
                            ProximityPluginState = PluginStateInfo.Busy;
                            _Logger.Info(string.Format("{0} - Plugin state is updated to {1}.", PluginIdentity, ProximityPluginState.State));
                            ProximitySensorConfiguration.DisposeContainer();
                        }
                        else
                        {
                            #region STARTSERVICE
                            // Only a Stopped service is started; any other status, including
                            // pending ones, is left as it is. A disabled service is enabled first,
                            // since Windows does not start a service whose startup type is
                            // disabled.
                            if (ProximitySensorConfiguration.WindowsServiceManager.GetCurrentServiceStatus() == ServiceControllerStatus.Stopped)
                            {
                                _Logger.Info(PluginIdentity + " - Attempting to start the service as the current status of the service is stopped.");
                                if (ProximitySensorConfiguration.WindowsServiceManager.IsServiceDisabled())
                                {
                                    ProximitySensorConfiguration.WindowsServiceManager.EnableService();
                                }
                                StartService();
                            }
                            #endregion STARTSERVICE

                            #region REGISTEREVENT
                            // These repeat the subscriptions made above. Because each handler is
                            // removed before it is added, the repetition still leaves one
                            // subscription per handler.
                            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
                            PluginSettings.ValueChanging += PluginSettings_ValueChanging;

                            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
                            PluginSettings.ValueChanged += PluginSettings_ValueChanged;

                            PluginSettings.MetadataChanging -= PluginSettings_MetadataChanging;
                            PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;

                            PluginSettings.MetadataChanging += PluginSettings_MetadataChanging;
                            PluginSettings.MetadataChanged += PluginSettings_MetadataChanged;
                            #endregion REGISTEREVENT

                            #region SETDEFAULTVALUE
                            // The two flags decide which one-time steps run. For example,
                            // IsFirstLaunch false with IsPrivacyEnabledUpdated false means an
                            // earlier install, so PrivacyEnabled is pushed once. IsFirstLaunch
                            // true skips this block, and the first-launch branch below sets
                            // IsPrivacyEnabledUpdated itself.
                            _Logger.Info(string.Format("{0}: {1}", nameof(PersistentSettings.IsPrivacyEnabledUpdated), PersistentSettings.IsPrivacyEnabledUpdated));
                            _Logger.Info(string.Format("{0}: {1}", nameof(PersistentSettings.IsFirstLaunch), PersistentSettings.IsFirstLaunch));
                            if (!PersistentSettings.IsPrivacyEnabledUpdated && !PersistentSettings.IsFirstLaunch)
                            {
                                if ((SensorType)PersistentSettings.InternalSensorType == SensorType.TorritixSensor || (SensorType)PersistentSettings.InternalSensorType == SensorType.HPDApi)
                                {
                                    // PrivacyEnabled is written as true for the APPLICATION
                                    // feature at GLOBAL scope, and the thread blocks until the
                                    // call ends. PrivacyEnabledCache is cleared only when the task
                                    // status is RanToCompletion.
                                    Task task = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.PrivacyEnabled), true, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    task.Wait();
                                    if (task.Status == TaskStatus.RanToCompletion)
                                    {
                                        _Logger.Info("PrivacyEnabled value is set to True after upgrading to DO 2.0");
                                        PersistentSettings.PrivacyEnabledCache = false;
                                    }
                                    else
                                    {
                                        _Logger.Info($"PrivacyEnabled value not changed as part of upgrading to DO 2.0 task ran with error : {task.Status}");
                                    }
                                }
                                // Set outside the sensor-type check, so installs with other sensor
                                // types also mark the privacy step done, and this block is skipped
                                // for them on later activations.
                                PersistentSettings.IsPrivacyEnabledUpdated = true;
                            }
                            if (PersistentSettings.IsFirstLaunch)
                            {
                                // A first launch assigns defaults for the stored sensor and
                                // service types. It also marks the privacy step and both upgrade
                                // flags as done, so the upgrade checks below see them as finished
                                // on later activations.
                                AssignDefaultUserSettings((SensorType)PersistentSettings.InternalSensorType, (ServiceType)PersistentSettings.ServiceType);
                                PersistentSettings.IsPrivacyEnabledUpdated = true;
                                PersistentSettings.IsAppliationUpgradedToVersion3 = true;
                                PersistentSettings.IsApplicationUpgradedToVersion4_1 = true;
                            }
                            else
                            {
                                // Reads the LOCAL APPLICATION options. When its EnabledEvents
                                // lacks "AdaptiveDimming", a fixed event list that includes it is
                                // written at GLOBAL scope: PO gets five events including
                                // OnlookerDetected, PCAI gets four without it, and any other
                                // platform gets no write.
                                var task = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptionsByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.LOCAL));
                                task.Wait();
                                if (!task.Result.EnabledEvents.Contains("AdaptiveDimming"))
                                {
                                    if (PersistentSettings.PlatformType == PlatformType.PO)
                                    {
                                        Task TaskSetEnabledEvents = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION),
                                            SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnabledEvents),
                                            new string[] { "ExternalMonitor", "WalkAwayLock", "WakeOnApproach", "OnlookerDetected", "AdaptiveDimming" },
                                            SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                        TaskSetEnabledEvents.Wait();
                                    }
                                    else if (PersistentSettings.PlatformType == PlatformType.PCAI)
                                    {
                                        Task TaskSetEnabledEvents = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION),
                                            SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnabledEvents),
                                            new string[] { "ExternalMonitor", "WalkAwayLock", "WakeOnApproach", "AdaptiveDimming" },
                                            SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                        TaskSetEnabledEvents.Wait();
                                    }
                                }
                                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptions(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK));
                                // Upgrade migration for PCAI installs whose
                                // IsAppliationUpgradedToVersion3 flag is still false. Each write
                                // below is waited before the next, so they apply in the listed
                                // order. The flag is set only after the last write, so if any Wait
                                // throws, the flag stays false for the next activation.
                                if (!PersistentSettings.IsAppliationUpgradedToVersion3 && PersistentSettings.PlatformType == PlatformType.PCAI)
                                {
                                    var TaskData = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptionsByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskData.Wait();
                                    // The status only chooses the log text. The variable
                                    // assignment and every write below run without branching on
                                    // it.
                                    _Logger.Info(TaskData.Status == TaskStatus.RanToCompletion ? "Setting default values for Adaptive dimming when upgraded from 2.0 to 3.0" : "failed to set default values for Adaptive dimming when upgraded from 2.0 to 3.0");
                                    bool lockWithExternalMonitor = false;
                                    // lockWithExternalMonitor stays false unless the LOCK read
                                    // returned a LockFeatures object. In that case its
                                    // EnableLockWithExternalMonitor value is carried into the
                                    // ADAPTIVEDIMMING ExternalMonitor property below; for example,
                                    // a true lock setting gives a true dimming-on-external-monitor
                                    // setting.
                                    if (TaskData.Result is ContextSensingClient.LockFeatures) lockWithExternalMonitor = TaskData.Result.EnableLockWithExternalMonitor;
                                    // The NOLOCKONPRESENCE feature gets EnableWithExtMonitor true
                                    // and LowBatteryRemainingPercentageLimit 100 at GLOBAL scope
                                    // before any ADAPTIVEDIMMING property is touched.
                                    Task TaskEnableWkforExternalMonitor = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnableWithExtMonitor), true, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskEnableWkforExternalMonitor.Wait();

                                    Task TaskSetForBatteryThreshold = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.LowBatteryRemainingPercentageLimit), 100, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetForBatteryThreshold.Wait();

                                    // ADAPTIVEDIMMING is written with FeatureEnabled false first,
                                    // so the remaining dimming properties are filled in while the
                                    // feature stays off. The end of this sequence then writes
                                    // EnableAdaptiveDimmingWithExternalMonitor true.
                                    Task TaskDisableAdaptiveDimming = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.FeatureEnabled), false, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskDisableAdaptiveDimming.Wait();

                                    Task TaskSetDimOnExternalMonitor = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.ExternalMonitor), lockWithExternalMonitor, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetDimOnExternalMonitor.Wait();

                                    // The wait, window and target values in this run are fixed
                                    // literals passed as they stand. The four Misprediction dim
                                    // wait times and DisengagedDimWaitTime all get 6000,
                                    // DisengagedDimmingInterval gets 3000, and
                                    // MispredictionTimeWindow and DisengagedDimTarget get 0.
                                    Task TaskSetNotPresentDimming = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.NotPresentDimWaitTime), 3600000, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetNotPresentDimming.Wait();

                                    Task TaskSetFaceDetect = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.MispredictionFaceDetection), false, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetFaceDetect.Wait();

                                    Task TaskSetTimeWindow = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.MispredictionTimeWindow), 0, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetTimeWindow.Wait();

                                    Task TaskSet1DimWait = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.Misprediction1DimWaitTime), 6000, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSet1DimWait.Wait();

                                    Task TaskSet2DimWait = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.Misprediction2DimWaitTime), 6000, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSet2DimWait.Wait();

                                    Task TaskSet3DimWait = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.Misprediction3DimWaitTime), 6000, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSet3DimWait.Wait();

                                    Task TaskSet4DimWait = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.Misprediction4DimWaitTime), 6000, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSet4DimWait.Wait();

                                    Task TaskSetDisengagedDimmingInterval = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.DisengagedDimmingInterval), 3000, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetDisengagedDimmingInterval.Wait();

                                    Task TaskSetDisengagedDimTarget = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.DisengagedDimTarget), 0, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetDisengagedDimTarget.Wait();

                                    Task TaskSetDisengagedDimWaitTime = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.DisengagedDimWaitTime), 6000, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetDisengagedDimWaitTime.Wait();

                                    Task TaskSetEnableAdaptiveDimmingWithExternalMonitor = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnableAdaptiveDimmingWithExternalMonitor), true, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                                    TaskSetEnableAdaptiveDimmingWithExternalMonitor.Wait();

                                    PersistentSettings.IsAppliationUpgradedToVersion3 = true;
                                }
                            }
                            // Runs after the first-launch or upgrade steps, so retained or default
                            // values are applied on top of whatever those steps wrote.
                            RetainUserOrDefaultSettings();
                            #endregion SETDEFAULTVALUE
                            // Only the SetToTrue value of PrivacyEnabled triggers this write; any
                            // other SettingsValueType value leaves privacy untouched here.
                            if (PersistentSettings.PrivacyEnabled == SettingsValueType.SetToTrue)
                            {
                                _Logger.Info(Instance.PluginIdentity + " -  Attempting to disable privacy");
                                ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(true);
                            }
                            // On this path the plugin ends up Busy, the same state the stop path
                            // sets.
                            ProximityPluginState = PluginStateInfo.Busy;
                            _Logger.Info(string.Format("{0} - Plugin state is updated to {1}.", PluginIdentity, ProximityPluginState.State));

                            ExternalSensors.SetHIDCommandsOnStart();

                            // Tests the SensorType property, not the
                            // PersistentSettings.InternalSensorType used above. The
                            // CameraVisionSensing result is only logged, and a failure does not
                            // stop activation.
                            if (SensorType == SensorType.TorritixSensor)
                            {
                                if (ValidateCameraVisionSensing())
                                {
                                    _Logger.Info("CameraVisionSensing setting in BIOSAttributes plugin is set successfully.");
                                }
                                else
                                {
                                    _Logger.Error("Failed to set CameraVisionSensing setting in BIOSAttributes plugin.");
                                }
                            }
                            // A looker-detection snooze still marked active is stopped on
                            // activation. The bool from StopSnooze only picks which message is
                            // logged.
                            if (PersistentSettings.IsODSnoozeActive)
                            {
                                var isSnoozeStopped = Notifications.OnLookerDetection.OnLookerToastActions.StopSnooze();
                                _Logger.Info(isSnoozeStopped == true ? Instance.PluginIdentity + " - ODSnooze: On Looker Detection Snooze is stopped successfully from OnActivateMethod()." : Instance.PluginIdentity + " - ODSnooze: On Looker Detection Snooze is stopped Unsuccessfully from OnActivateMethod().");
                            }
                            // A nonzero SnoozeTimer is cleared and LockSettings is enabled first,
                            // so this path leaves the timer at zero before the early return below.
                            if (Settings.Settings.SnoozeTimer.Value != 0)
                            {
                                ProximitySensorConfiguration.HumanPresenceClient.LockSettings.SetIsEnabled(true);
                                Settings.Settings.SnoozeTimer.SetValue(0);
                            }
                            // When the client is SytaNixAppName, activation ends here, so the
                            // VoIP walk-away mute setup below is never done for it.
                            if (ClientApplicationName.Equals(SytaNixAppName))
                            {
                                return;
                            }
                            // Walk-away mute is set up only on PO, with InitializeVoip running
                            // before AdjustPresenceChangedEvent. Other platforms skip both calls.
                            if (Platform == PlatformType.PO)
                            {
                                _WalkAwayMuteHandler.InitializeVoip();
                                _WalkAwayMuteHandler.AdjustPresenceChangedEvent();
                            }
                        }
                    }
                    else
                    {
                        // Reports ServiceUnavailable. The log then prints ProximityPluginState as
                        // it stands after that call.
                        FailCodeMapper.ServiceFailCode((ServiceType)PersistentSettings.ServiceType, FailReason.ServiceUnavailable);
                        _Logger.Info(string.Format("{0} - {1} is unavailable. Plugin state is updated to {2}.", PluginIdentity, ServiceFullName, ProximityPluginState.State));
                        PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
                        PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
                        PluginSettings.MetadataChanging -= PluginSettings_MetadataChanging;
                        PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;
                    }
                }
            }
      }
        #endregion Override Method
    }
}
