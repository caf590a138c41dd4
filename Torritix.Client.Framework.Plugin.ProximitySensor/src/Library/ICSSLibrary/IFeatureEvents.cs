/*
 * Contract for reading one feature's settings through a ContextSensingClient backend link manager.
 */
using ContextSensingClient;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSSLibrary
{
    public interface IFeatureEvents
    {
        FeatureSetting GetOptions(ClientBackendLinkManager clientCallBack, FeatureType featureType);
    }
}
