using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.FeatureSettings;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library
{
    /// <summary>
    /// The feature settings of the presence service the plugin talks to: the back end (ICSS, ICST or IUAS) is
    /// the one whose feature listener the container holds.
    /// </summary>
    public class HumanPresenceClient
    {
        public HumanPresenceClient(object featureListener)
        {
            dynamic featureEvents;
            switch (featureListener)
            {
                case ICSTLibrary.FeatureListener icst:
                    featureEvents = new ICSTLibrary.FeatureEvents();
                    ClientCallBack = new ICSTLibrary.ClientBackendLinkManager(icst);
                    break;
                case IUASLibrary.FeatureListener iuas:
                    featureEvents = new IUASLibrary.FeatureEvents();
                    ClientCallBack = new IUASLibrary.ClientBackendLinkManager(iuas);
                    break;
                default:
                    featureEvents = new ICSSLibrary.FeatureEvents();
                    ClientCallBack = new ICSSLibrary.ClientBackendLinkManager((ContextSensingClient.IFeatureCallback)featureListener);
                    break;
            }

            LockSettings = new LockSettings(featureEvents, featureListener, ClientCallBack);
            WakeSettings = new WakeSettings(featureEvents, featureListener, ClientCallBack);
            KeepAliveSettings = new KeepAliveSettings(featureEvents, featureListener, ClientCallBack);
            AdaptiveDimmingSettings = new AdaptiveDimmingSettings(featureEvents, featureListener, ClientCallBack);
            OnLookerDetectionSettings = new OnLookerDetectionSettings(featureEvents, featureListener, ClientCallBack);
            ApplicationSettings = new ApplicationSettings(featureEvents, featureListener, ClientCallBack);
        }

        /// <summary>
        /// The back end's link (a ClientBackendLinkManager of its library).
        /// </summary>
        public dynamic ClientCallBack { get; }

        public LockSettings LockSettings { get; }

        public WakeSettings WakeSettings { get; }

        public KeepAliveSettings KeepAliveSettings { get; }

        public AdaptiveDimmingSettings AdaptiveDimmingSettings { get; }

        public OnLookerDetectionSettings OnLookerDetectionSettings { get; }

        public ApplicationSettings ApplicationSettings { get; }
    }
}
