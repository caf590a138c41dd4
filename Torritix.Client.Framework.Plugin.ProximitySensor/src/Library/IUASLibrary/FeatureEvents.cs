using System.Threading.Tasks;
using HumanPresenceServiceClient;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.IUASLibrary
{
    /// <summary>
    /// Reads a feature's options from the presence service, waiting for the answer; a read that has already
    /// failed gives null.
    /// </summary>
    public class FeatureEvents : IFeatureEvents
    {
        public FeatureSetting GetOptions(ClientBackendLinkManager clientCallBack, FeatureType featureType)
        {
            Task<FeatureSetting> task = clientCallBack.GetOptionsByFeature(featureType, SettingsAccessType.GLOBAL);
            if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
            {
                return null;
            }

            task.Wait();
            return task.Result;
        }
    }
}
