using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.WalkAwayMute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.WalkAwayMute
{
    internal class WalkAwayMuteHandler : IWalkAwayMute
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(WalkAwayMuteHandler));

        #region Public
        internal static IWalkAwayMute Instance => _Instance.Value;

        /// <summary>
        /// Needs the HPService platform and at least one of the two config switches; any other
        /// combination yields the dummy handler.
        /// </summary>
        public static bool IsSupported => ProximitySensor.Platform == PlatformType.HPService && (ProximitySensorConfig.WalkAwayMuteWithInternalSensor || ProximitySensorConfig.WalkAwayMuteWithExternalSensor);

        /// <summary>
        /// Keeps callers free of support checks: every member is a no-op, and InitializeVoip
        /// reports false.
        /// </summary>
        private class DummyWalkAwayMuteHandler : IWalkAwayMute
        {
            public DummyWalkAwayMuteHandler()
            {
                _Logger.Info("WalkAwayMute is unsupported");
            }

            public void AdjustPresenceChangedEvent() {}

            public void EnablePresenceChangedEvent(bool isEnabled) {}

            public bool InitializeVoip()
            {
                return false;
            }

            public Task MuteVoipAppAsync()
            {
                return Task.CompletedTask;
            }

            public Task NotifyUserBackAsync()
            {
                return Task.CompletedTask;
            }

            public void UninitVoip() {}
        }

        /// <summary>
        /// IsSupported is evaluated once, on first access to Instance, so later config changes do
        /// not swap the implementation.
        /// </summary>
        private static readonly Lazy<IWalkAwayMute> _Instance = new Lazy<IWalkAwayMute>(() =>
        {
            return IsSupported ? (IWalkAwayMute)new WalkAwayMuteHandler() : new DummyWalkAwayMuteHandler();
        });

        #endregion
        #region Privacy supported flags with lazy initialization

        /// <summary>
        /// Null means not queried yet. After the first read it holds true or false for the
        /// handler's lifetime, and it is never queried again.
        /// </summary>
        private bool? _IsPrivacySupported;
        private bool _IsPrivacyCameraSupported;
        private bool _IsPrivacyMicSupported;
        private bool IsPrivacyCameraSupported => IsPrivacySupported && _IsPrivacyCameraSupported;
        private bool IsPrivacyMicSupported => IsPrivacySupported && _IsPrivacyMicSupported;
        /// <summary>
        /// Queries the privacy plugin once. If the router, plugin or capabilities come back null,
        /// the Contains call throws, the catch stores false, and both device flags stay false.
        /// </summary>
        private bool IsPrivacySupported
        {
            get
            {
                if (!_IsPrivacySupported.HasValue)
                {
                    try
                    {
                        var caps = Plugin<ProximitySensor>.Instance.CommandRouter?.Get<IPrivacy>()?.GetCapabilities();

                        _IsPrivacyCameraSupported = caps.Contains(PrivacyCapabilities.CameraShutter);
                        _IsPrivacyMicSupported = caps.Contains(PrivacyCapabilities.MicrophoneControl);
                        _IsPrivacySupported = true;
                    }
                    catch (Exception ex)
                    {
                        _Logger.Info("Access IPrivacy failed", ex);
                        _IsPrivacySupported = false;
                    }
                    _Logger.Info($"Privacy supported: {_IsPrivacySupported}, privacy camera supported: {_IsPrivacyCameraSupported}, pirvacy mic supported: {_IsPrivacyMicSupported}");
                }
                return _IsPrivacySupported.Value;
            }
        }

        #endregion
        #region Privacy plugin properties

        /// <summary>
        /// The setting reports whether the shutter is engaged, so a parsed true means the camera is
        /// blocked and false is returned. Unsupported privacy, an unparsable value or an exception
        /// all fall back to usable (true).
        /// </summary>
        private bool IsCameraUsable
        {
            get
            {
                if (IsPrivacyCameraSupported)
                {
                    try
                    {
                        var strIsCameraUsable = Plugin<ProximitySensor>.Instance.CommandRouter.Get<ISettings>().GetValue("IPrivacy.CameraShutter").ToString();
                        if (bool.TryParse(strIsCameraUsable, out bool isCameraUsable))
                        {
                            return !isCameraUsable;
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Warn("Get Privacy.CameraShutter failed!!", ex);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Unlike the camera, the parsed value is returned as is. Every failure path also defaults
        /// to usable, so a mute is still attempted.
        /// </summary>
        private bool IsMicUsable
        {
            get
            {
                if (IsPrivacyMicSupported)
                {
                    try
                    {
                        var strIsMicUsable = Plugin<ProximitySensor>.Instance.CommandRouter.Get<ISettings>().GetValue("IPrivacy.MicrophoneStatus").ToString();
                        if (bool.TryParse(strIsMicUsable, out bool isMicUsable))
                        {
                            return isMicUsable;
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Warn("Get Privacy.MicrophoneStatus failed!!", ex);
                    }
                }
                return true;
            }
        }
        #endregion
        #region Voip plugin flags

        /// <summary>
        /// Only a successful Initialize sets this. UninitVoip clears it.
        /// </summary>
        private bool _IsVoipInitialized = false;

        /// <summary>
        /// Providers whose SetButtonOn result was true for the camera. Entries pile up through
        /// Concat until NotifyUserBackAsync empties the list.
        /// </summary>
        private IEnumerable<VoipAppProvider> _voipAppsCameraMutedByUPDPlugin = Enumerable.Empty<VoipAppProvider>();

        private IEnumerable<VoipAppProvider> _voipAppsMicMutedByUPDPlugin = Enumerable.Empty<VoipAppProvider>();

        #endregion

        private WalkAwayMuteHandler() { }

        /// <summary>
        /// Does nothing while the State setting is off, so the registration is left as it was.
        /// Because &amp;&amp; binds tighter than ||, the feature is on when WalkAwayMute is set and
        /// either route is enabled in config with a sensor type other than None.
        /// </summary>
        public void AdjustPresenceChangedEvent()
        {
            if ((bool)Settings.Settings.State.Value)
            {
                var enabled = (bool)Settings.Settings.WalkAwayMute.Value &&
                    (ProximitySensorConfig.WalkAwayMuteWithInternalSensor && (SensorType)PersistentSettings.InternalSensorType != SensorType.None ||
                     ProximitySensorConfig.WalkAwayMuteWithExternalSensor && (SensorType)PersistentSettings.ExternalSensorType != SensorType.None);
                EnablePresenceChangedEvent(enabled);
            }
        }

        /// <summary>
        /// Reads the application options with LOCAL access but writes them with GLOBAL access. Both
        /// calls block on Wait. Example: enabled events ["A"] with isEnabled true becomes
        /// ["A","HumanPresenceChanged"] and is written back. If the event is already present,
        /// nothing is written.
        /// </summary>
        public void EnablePresenceChangedEvent(bool isEnabled)
        {
            try
            {
                // Get enabled events
                dynamic client = ProximitySensorConfiguration.HumanPresenceClient;
                var hasAppOptions = client.ClientCallBack.GetOptionsByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.LOCAL));
                hasAppOptions.Wait();
                bool isExisted = hasAppOptions.Result.EnabledEvents.Contains("HumanPresenceChanged");
                var appOptions = hasAppOptions.Result;
                // If EnabledEvents is not a List<string>, the as-cast yields null and the method
                // changes nothing.
                var events = appOptions.EnabledEvents as List<string>;
                if (events != null)
                {
                    var required = false;
                    if (isEnabled && !isExisted)
                    {
                        events.Add("HumanPresenceChanged");
                        required = true;
                    }
                    if (!isEnabled && isExisted)
                    {
                        events.Remove("HumanPresenceChanged");
                        required = true;
                    }
                    if (required)
                    {
                        // Enable event
                        var response = client.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION),
                                                                 SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnabledEvents),
                                                                 events.ToArray(),
                                                                 SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                        response.Wait();
                        _Logger.Info($"{(isEnabled ? "Registered" : "Unregistered")} HumanPresenceChanged event");
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn("EnablePresenceChangedEvent() failed!! ", ex);
            }
        }

        /// <summary>
        /// Only a true result is cached. A false result or an exception leaves the flag clear, so
        /// the next call retries Initialize.
        /// </summary>
        public bool InitializeVoip()
        {
            if (_IsVoipInitialized)
            {
                return true;
            }
            
            try
            {
                var result = Plugin<ProximitySensor>.Instance.CommandRouter.Get<IVoipApps>().Initialize();

                _Logger.Warn($"{nameof(InitializeVoip)}() IVoipApps.Initialize result: {result} ");
                _IsVoipInitialized = result;

                return result;
            }
            catch (Exception ex)
            {
                _Logger.Warn($"InitializeVoip() IVoipApps.Initialize failed!! ", ex);
            }

            return false;
        }

        public async Task MuteVoipAppAsync()
        {
            // Both values are read on the caller's thread before the background work starts. Each
            // may trigger the one-time privacy query.
            var isCameraUsable = IsCameraUsable;
            var isMicUsable = IsMicUsable;

            if (!isCameraUsable && !isMicUsable)
            {
                _Logger.Info($"{nameof(MuteVoipAppAsync)}() Skipped due to both camera and mic are locked by Fn Key.");
                return;
            }

            // An exception from the mic call skips the camera call and telemetry. It is logged,
            // not rethrown, so the returned task still completes normally.
            await Task.Run(() =>
            {
                try
                {
                    // Mute mic prior to camera
                    if (isMicUsable)
                    {
                        var voipAppCameraNotMuted = Plugin<ProximitySensor>.Instance.CommandRouter.Get<IVoipApps>().SetButtonOn(
                            ButtonID.Microphone, false /*Not muted*/, false /*Camera indicator change will be notified by Privacy Plugin*/);
                        // Keeps only providers whose returned value is true. Repeated mutes
                        // without a return append again, so a provider can appear more than once.
                        _voipAppsMicMutedByUPDPlugin = _voipAppsMicMutedByUPDPlugin.Concat(voipAppCameraNotMuted.Where(x => x.Value).Select(x => x.Key));
                    }

                    if (isCameraUsable)
                    {
                        var voipAppCameraNotMuted = Plugin<ProximitySensor>.Instance.CommandRouter.Get<IVoipApps>().SetButtonOn(
                            ButtonID.Camera, false /*Not muted*/);
                        _voipAppsCameraMutedByUPDPlugin = _voipAppsCameraMutedByUPDPlugin.Concat(voipAppCameraNotMuted.Where(x => x.Value).Select(x => x.Key));
                    }

                    SendWAMTelemetryEvent();

                    _Logger.Info($"{nameof(MuteVoipAppAsync)}() Camera usable: {isCameraUsable}, Mic usable:{isMicUsable}, Voip app which camera muted by UPD: [{string.Join(", ", _voipAppsCameraMutedByUPDPlugin)}], Voip app which mic muted by UPD: [{string.Join(", ", _voipAppsMicMutedByUPDPlugin)}]");
                }
                catch (Exception ex)
                {
                    _Logger.Warn($"MuteVoipAppAsync() IVoipApps.SetButtonOn failed!! ", ex);
                }
            });
        }

        /// <summary>
        /// Clears both lists whether or not a notify follows, so a later mute starts from empty.
        /// </summary>
        public async Task NotifyUserBackAsync()
        {
            var notify = false;

            if (_voipAppsCameraMutedByUPDPlugin.Any())
            {
                notify = true;
                _voipAppsCameraMutedByUPDPlugin = Enumerable.Empty<VoipAppProvider>(); // consume the list
            }

            if (_voipAppsMicMutedByUPDPlugin.Any())
            {
                notify = true;
                _voipAppsMicMutedByUPDPlugin = Enumerable.Empty<VoipAppProvider>(); // consume the list
            }

            _Logger.Info($"{nameof(NotifyUserBackAsync)}() , notify: {notify}");

            if (notify)
            {
                await Task.Run(() =>
                {
                });
            }
        }

        /// <summary>
        /// The flag is cleared before the call, so after a failed UnInitialize, InitializeVoip
        /// still runs Initialize again.
        /// </summary>
        public void UninitVoip()
        {
            if (!_IsVoipInitialized)
            {
                return;
            }

            _IsVoipInitialized = false;

            try
            {
                if (!Plugin<ProximitySensor>.Instance.CommandRouter.Get<IVoipApps>().UnInitialize())
                {
                    _Logger.Error("UnInitialize failed");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("UnInitialize went wrong", ex);
            }
        }

        /// <summary>
        /// Reads the accumulated lists, which may still hold providers from earlier mutes. A
        /// provider is counted once per call even if it appears in both lists. Example:
        /// ZoomWAMEventCount 4 becomes 5, and 5 is sent.
        /// </summary>
        private void SendWAMTelemetryEvent()
        {
            if (_voipAppsMicMutedByUPDPlugin.Where(x => x == VoipAppProvider.Zoom).Any() ||
                _voipAppsCameraMutedByUPDPlugin.Where(x => x == VoipAppProvider.Zoom).Any())
            {
                PersistentSettings.ZoomWAMEventCount = PersistentSettings.ZoomWAMEventCount + 1;
                Notifications.TelemetryNotifications.TelemetryNotifier.SendWAMTelemetryData(VoipAppProvider.Zoom.ToString(), (int)PersistentSettings.ZoomWAMEventCount);
            }

            // Same rule for Teams, which is counted separately from Zoom, so one mute can send two
            // events.
            if (_voipAppsMicMutedByUPDPlugin.Where(x => x == VoipAppProvider.Teams).Any() ||
                _voipAppsCameraMutedByUPDPlugin.Where(x => x == VoipAppProvider.Teams).Any())
            {
                PersistentSettings.TeamsWAMEventCount = PersistentSettings.TeamsWAMEventCount + 1;
                Notifications.TelemetryNotifications.TelemetryNotifier.SendWAMTelemetryData(VoipAppProvider.Teams.ToString(), (int)PersistentSettings.TeamsWAMEventCount);
            }
        }
    }
}
