/*
 * Wraps ClientBackendLink's GetOptions, SetOption, Disable and Enable in public virtual methods
 * that pass every argument through unchanged. The tasks the base returns are handed back without
 * being awaited, so callers such as FeatureEvents go through overridable members and must wait for
 * results themselves.
 */
using Intel.Cst.Client;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSTLibrary
{
    public class ClientBackendLinkManager : ClientBackendLink
    {
        /// <summary>
        /// The callback is handed straight to the base link; nothing is stored here.
        /// </summary>
        public ClientBackendLinkManager(IFeatureCallback applicationCallback)
            : base(applicationCallback)
        {
        }

        /// <summary>
        /// The base task is returned as is, so it may still be running when the caller receives it.
        /// </summary>
        public virtual Task<FeatureSetting> GetOptionsByFeature(FeatureType featureType, SettingsAccessType settingsAccessType)
        {
            return GetOptions(featureType, settingsAccessType);
        }

       
        public virtual Task SetOptionByFeature(FeatureType featureType, FeatureProperty property, object propertyValue, SettingsAccessType settingsAccessType)
        {
            return SetOption(featureType, property, propertyValue, settingsAccessType);
        }

        public virtual void DisableFeature(FeatureType featureType)
        {
            Disable(featureType);
        }

        public virtual void EnableFeature(FeatureType featureType)
        {
            Enable(featureType);
        }

    }
}
