// Stands in for the Human Presence service client SDK (HumanPresenceServiceClient.dll), which talks to the
// HP presence service on the machine: a plain stand-in that keeps each feature's options in memory, so a
// feature enabled or set here reads back as set and the callback hears the outcome.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HumanPresenceServiceClient
{
    public class ClientBackendLink
    {
        private static readonly Dictionary<FeatureType, FeatureSetting> _Options = new Dictionary<FeatureType, FeatureSetting>();
        private readonly IFeatureCallback _Callback;

        protected ClientBackendLink(IFeatureCallback applicationCallback)
        {
            _Callback = applicationCallback;
        }

        protected Task<FeatureSetting> GetOptions(FeatureType featureType, SettingsAccessType settingsAccessType)
        {
            lock (_Options)
            {
                return Task.FromResult(Options(featureType));
            }
        }

        protected Task SetOption(FeatureType featureType, FeatureProperty property, object value, SettingsAccessType settingsAccessType)
        {
            lock (_Options)
            {
                FeatureSetting options = Options(featureType);
                options.GetType().GetField(FeatureSetting.FieldOf(featureType, property))?.SetValue(options, value);
            }

            return Task.CompletedTask;
        }

        protected void Enable(FeatureType featureType) => Toggle(featureType, true, ResponseType.Enable_Success);

        protected void Disable(FeatureType featureType) => Toggle(featureType, false, ResponseType.Disable_Success);

        private void Toggle(FeatureType featureType, bool enabled, ResponseType response)
        {
            lock (_Options)
            {
                FeatureSetting options = Options(featureType);
                options.GetType().GetField(FeatureSetting.FieldOf(featureType, FeatureProperty.FEATURE_ENABLED))?.SetValue(options, enabled);
            }

            _Callback?.OnSuccess(featureType, response);
        }

        private static FeatureSetting Options(FeatureType featureType)
        {
            if (!_Options.TryGetValue(featureType, out FeatureSetting options))
            {
                options = FeatureSetting.Create(featureType);
                _Options[featureType] = options;
            }

            return options;
        }
    }

    public interface IFeatureCallback
    {
        void OnSuccess(FeatureType featureType, ResponseType responseType);
        void OnEvent(FeatureType featureType, EventType eventType, object eventPayload);
        void OnError(FeatureType featureType, Error state);
    }

    public class Error
    {
        public ErrorType ErrorType { get; set; }
        public string Description { get; set; }
    }

    public class ErrorException : Exception
    {
        public ErrorException(Error error) : base(error.Description)
        {
            errorType = error.ErrorType;
        }

        public ErrorType errorType { get; }
    }

    public enum FeatureType { LOCK, WAKE, APPLICATION, NOLOCKONPRESENCE }

    public enum EventType { Lock, Lock_WAL, Lock_WOA }

    public enum ResponseType { Enable_Success, Disable_Success }

    public enum ErrorType { Not_Installed }

    public enum SettingsAccessType { LOCAL, GLOBAL, RESERVED }

    public enum FeatureProperty
    {
        APPLICATION_NAME, DIMMING_INTERVAL, DIM_SCREEN, DISPLAY_OFF, DISPLAY_OFF_AFTER_LOCK, ENABLED_EVENTS, ENABLE_ON_BATTERY, ENABLE_WITH_EXT_MONITOR,
        EXTERNAL_MONITOR, FEATURE_ENABLED, LAUNCH_ON_USER_LOGIN, LOCK_AFTER_DIM_INTERVAL, LOW_BATTERY_REMAINING_MINUTES_LIMIT, MOCK_ITEMS_DIR,
        MONITOR_APP, NOT_PRESENT_DIM_TARGET, PLAY_SOUND_ON_LOCK, POWER_REQUEST, PRE_DIM_INTERVAL, PROTOCOL, USER_INTERACTION,
        VALID_HINGE_ANGLE_RANGE_LIST, VALID_LID_MODE_LIST, WAIT_INTERVAL, WAKE_ON_LOW_BATTERY,
    }
}
