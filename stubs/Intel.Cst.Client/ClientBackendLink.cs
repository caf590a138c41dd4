// Stands in for the Intel Context Sensing Technology client SDK (Intel.Cst.Client.dll), which talks to the
// IntelCstService on the machine: a plain stand-in that keeps each feature's options in memory, so a feature
// enabled or set here reads back as set and the callback hears the outcome.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Intel.Cst.Client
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

        protected void Enable(FeatureType featureType) => Toggle(featureType, true, ResponseType.ENABLE_FEATURE_SUCCESS);

        protected void Disable(FeatureType featureType) => Toggle(featureType, false, ResponseType.DISABLE_FEATURE_SUCCESS);

        private void Toggle(FeatureType featureType, bool enabled, ResponseType response)
        {
            lock (_Options)
            {
                FeatureSetting options = Options(featureType);
                options.GetType().GetField(FeatureSetting.FieldOf(featureType, FeatureProperty.ADAPTIVE_DIMMING_ENABLED))?.SetValue(options, enabled);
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
}

namespace Intel.Cst.Client
{
    public class ErrorException : System.Exception
    {
        public ErrorException(Error error) : base(error.Description)
        {
            ErrorType = error.ErrorType;
        }

        public ErrorType ErrorType { get; }
    }
}
