using ContextSensingClient;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSSLibrary
{
    /// <summary>
    /// Custom class that inherits <see cref="ClientBackendLink"/> to
    /// make the API's that are declared as protected "public"
    /// </summary>
    public class ClientBackendLinkManager : ClientBackendLink
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientBackendLinkManager"/> class.
        /// </summary>
        /// <param name="applicationCallback">The application callback.</param>
        public ClientBackendLinkManager(IFeatureCallback applicationCallback)
               : base(applicationCallback)
        {
        }

        /// <summary>
        /// Makes the <see cref="ClientBackendLink.GetOptions(FeatureType, SettingsAccessType)"/> method
        /// "public" to enable for caller to retrieve the settings of a feature asynchronously
        /// </summary>
        /// <param name="featureType">Type of the feature.</param>
        /// <param name="settingsAccessType">Type of the settings access.</param>
        /// <returns>FeatureSetting</returns>
        public virtual Task<FeatureSetting> GetOptionsByFeature(FeatureType featureType, SettingsAccessType settingsAccessType)
        {
            // The returned task is passed through unawaited, so any fault or cancellation surfaces
            // to the caller rather than here.
            return GetOptions(featureType, settingsAccessType);
        }

        /// <summary>
        /// Makes the <see cref="ClientBackendLink.SetOption(FeatureType, FeatureProperty, object, SettingsAccessType)"/> method
        /// "public" to enable for caller to change the settings of a feature asynchronously
        /// </summary>
        /// <param name="featureType">Type of the feature.</param>
        /// <param name="property">The property.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <param name="settingsAccessType">Type of the settings access.</param>
        /// <returns></returns>
        public virtual Task SetOptionByFeature(FeatureType featureType, FeatureProperty property, object propertyValue, SettingsAccessType settingsAccessType)
        {
            // Returns the task as is; callers that ignore it will not observe a failed write.
            return SetOption(featureType, property, propertyValue, settingsAccessType);
        }

        /// <summary>
        /// Makes the <see cref="ClientBackendLink.Disable(FeatureType)"/> method
        /// "public" to enable for caller to disable a feature asynchronously
        /// </summary>
        /// <param name="featureType">Type of the feature.</param>
        /// <returns></returns>
        public virtual void DisableFeature(FeatureType featureType)
        {
            // Completion is reported asynchronously through the callback given to the constructor,
            // not by this call returning.
            Disable(featureType);
        }

        /// <summary>
        /// Makes the <see cref="ClientBackendLink.Enable(FeatureType)"/> method
        /// "public" to enable for caller to enable a feature asynchronously
        /// </summary>
        /// <param name="featureType">Type of the feature.</param>
        /// <returns></returns>
        public virtual void EnableFeature(FeatureType featureType)
        {
            // Like DisableFeature, success or failure arrives later through the callback's
            // OnSuccess or OnError.
            Enable(featureType);
        }
    }
}
