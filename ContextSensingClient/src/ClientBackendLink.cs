using ContextService.WcfService;
using Newtonsoft.Json;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ContextSensingClient
{
    /// <summary>
    /// The client's link to the context service: one duplex net.pipe channel per feature, each with
    /// its callback handler forwarding to the application's <see cref="IFeatureCallback"/>.
    /// </summary>
    public class ClientBackendLink
    {
        private static Logger logger = new Logger();
        internal static bool ServiceStopped;
        internal static string ServiceAddress = "net.pipe://localhost/v1/sensing/hup";

        internal DuplexChannelFactory<IRemoteSensing> walChannel, woaChannel, nlopChannel, adChannel, appChannel;
        private readonly IFeatureCallback applicationCallback;
        private readonly ServiceControl serviceControl;

        protected ClientBackendLink(IFeatureCallback applicationCallback)
        {
            this.applicationCallback = applicationCallback;
            serviceControl = new ServiceControl(this);
        }

        private DuplexChannelFactory<IRemoteSensing> Channel(FeatureType featureType)
        {
            switch (featureType)
            {
                case FeatureType.LOCK: return walChannel ??= Open(new WCFAwayCallbackHandler(CloseWcf) { Callback = applicationCallback });
                case FeatureType.WAKE: return woaChannel ??= Open(new WCFNearCallbackHandler(CloseWcf) { Callback = applicationCallback });
                case FeatureType.NOLOCKONPRESENCE: return nlopChannel ??= Open(new WCFNLOPCallbackHandler(CloseWcf) { Callback = applicationCallback });
                case FeatureType.ADAPTIVEDIMMING: return adChannel ??= Open(new WCFAdaptiveDimmingCallbackHandler(CloseWcf) { Callback = applicationCallback });
                default: return appChannel ??= Open(new WCFApplicationCallbackHandler(CloseWcf) { Callback = applicationCallback });
            }
        }

        private static DuplexChannelFactory<IRemoteSensing> Open(IRemoteSensingCallback handler)
        {
            return new DuplexChannelFactory<IRemoteSensing>(new InstanceContext(handler), new NetNamedPipeBinding(), new EndpointAddress(ServiceAddress));
        }

        private void CloseWcf(object sender, EventArgs e)
        {
            foreach (var channel in new[] { walChannel, woaChannel, nlopChannel, adChannel, appChannel })
            {
                channel?.Abort();
            }
            walChannel = woaChannel = nlopChannel = adChannel = appChannel = null;
        }

        /// <summary>
        /// Fails with <see cref="ErrorException"/> when the service is not installed, stopped or its
        /// version is older than the client's.
        /// </summary>
        private IRemoteSensing Service(FeatureType featureType)
        {
            if (!serviceControl.IsServiceInstalled())
            {
                throw new ErrorException(new Error { ErrorType = ErrorType.ServiceUnavailable, Description = "Context service is not installed" });
            }
            if (!serviceControl.IsServiceVersionCompatible)
            {
                throw new ErrorException(new Error { ErrorType = ErrorType.ServiceVersionIncompatible, Description = "Context service version is incompatible" });
            }
            if (!serviceControl.ServiceIsRunning())
            {
                throw new ErrorException(new Error { ErrorType = ErrorType.ServiceStopped, Description = "Context service is stopped" });
            }
            if (serviceControl.ServiceCommStateFaultedOrClosed() || ServiceStopped)
            {
                CloseWcf(this, null);
                ServiceStopped = false;
            }
            return Channel(featureType).CreateChannel();
        }

        protected async Task<FeatureSetting> GetOptions(FeatureType featureType, SettingsAccessType settingsAccessType)
        {
            object state = await Service(featureType).GetOptions(featureType, settingsAccessType);
            Type type = featureType == FeatureType.LOCK ? typeof(LockFeatures)
                : featureType == FeatureType.WAKE ? typeof(WakeFeatures)
                : featureType == FeatureType.NOLOCKONPRESENCE ? typeof(NoLockOnPresenceFeatures)
                : featureType == FeatureType.ADAPTIVEDIMMING ? typeof(AdaptiveDimmingFeatures)
                : typeof(AppFeatures);
            return (FeatureSetting)JsonConvert.DeserializeObject(state?.ToString() ?? "{}", type);
        }

        protected async Task SetOption(FeatureType featureType, FeatureProperty property, object value, SettingsAccessType settingsAccessType)
        {
            await Service(featureType).SetOption(featureType, property.ToString(), value, settingsAccessType);
        }

        protected void Enable(FeatureType featureType)
        {
            Toggle(featureType, true, ErrorType.EnableError);
        }

        protected void Disable(FeatureType featureType)
        {
            Toggle(featureType, false, ErrorType.DisableError);
        }

        /// <summary>
        /// The outcome reaches the application through its callback: OnSuccess from the service, or
        /// OnError with the given error type when the call fails.
        /// </summary>
        private async void Toggle(FeatureType featureType, bool enabled, ErrorType errorType)
        {
            try
            {
                await SetOption(featureType, FeatureProperty.FeatureEnabled, enabled, SettingsAccessType.LOCAL);
            }
            catch (Exception ex)
            {
                logger.Error($"{featureType} {(enabled ? "enable" : "disable")} failed");
                logger.Debug(ex.Message);
                applicationCallback?.OnError(featureType, (ex as ErrorException)?.errorObject ?? new Error { ErrorType = errorType, Description = ex.Message });
            }
        }
    }
}
