/*
 * Reads one feature's settings for the current user through ClientBackendLinkManager, after
 * checking through ProximitySensorConfiguration.WindowsServiceManager that the service is running;
 * if it is not, the result is null. Each supported feature type takes the same path: request the
 * settings, return null if the task has already faulted or been cancelled, otherwise block until
 * it finishes and return its result. An unsupported feature type throws NotImplementedException,
 * which is logged and rethrown. Any other exception is swallowed and becomes null, so null can
 * mean a stopped service, a failed request or an unexpected error.
 */
using Intel.Cst.Client;
using System;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSTLibrary
{
    using Container;
    using Torritix.Obviria.Logger;
    using Framework.Plugin.ProximitySensor;

    public class FeatureEvents : IFeatureEvents
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(FeatureEvents));

        public FeatureSetting GetOptions(ClientBackendLinkManager clientCallBack, FeatureType featureType)
        {
            try
            {
                // Checked on every call, so a stopped service costs no request to the link.
                var isIntelCstServiceRunning = ProximitySensorConfiguration.WindowsServiceManager.IsServiceRunning();

                if (!isIntelCstServiceRunning)
                {
                    return null;
                }

                switch (featureType)
                {
                    case FeatureType.UPO:
                        // All six cases ask for CurrentUser scope; this method has no path to
                        // settings of any other access type.
                        Task<FeatureSetting> upo = clientCallBack.GetOptionsByFeature(FeatureType.UPO, SettingsAccessType.CurrentUser);

                        // This only catches a task that has already ended badly at this moment;
                        // one that is still running and faults later is caught by Wait below.
                        if (upo.Status == TaskStatus.Faulted || upo.Status == TaskStatus.Canceled)
                        {
                            return null;
                        }
                        else
                        {
                            // Blocks the calling thread until the task completes; if the task
                            // faults meanwhile, Wait throws AggregateException, which the last
                            // catch turns into null.
                            upo.Wait();
                            return (upo.Result);
                        }
                    case FeatureType.WAL:
                        Task<FeatureSetting> wal = clientCallBack.GetOptionsByFeature(FeatureType.WAL, SettingsAccessType.CurrentUser);

                        if (wal.Status == TaskStatus.Faulted || wal.Status == TaskStatus.Canceled)
                        {
                            return null;
                        }
                        else
                        {
                            wal.Wait();
                            return (wal.Result);
                        }
                    case FeatureType.WOA:
                        Task<FeatureSetting> woa = clientCallBack.GetOptionsByFeature(FeatureType.WOA, SettingsAccessType.CurrentUser);

                        if (woa.Status == TaskStatus.Faulted || woa.Status == TaskStatus.Canceled)
                        {
                            return null;
                        }
                        else
                        {
                            woa.Wait();
                            return (woa.Result);
                        }
                    case FeatureType.Wake_on_Human_Presence:
                        Task<FeatureSetting> woHp = clientCallBack.GetOptionsByFeature(FeatureType.Wake_on_Human_Presence, SettingsAccessType.CurrentUser);

                        if (woHp.Status == TaskStatus.Faulted || woHp.Status == TaskStatus.Canceled)
                        {
                            return null;
                        }
                        else
                        {
                            woHp.Wait();
                            return (woHp.Result);
                        }
                    case FeatureType.ATTENTIVESCREEN:
                        Task<FeatureSetting> attentiveScreen = clientCallBack.GetOptionsByFeature(FeatureType.ATTENTIVESCREEN, SettingsAccessType.CurrentUser);

                        if (attentiveScreen.Status == TaskStatus.Faulted || attentiveScreen.Status == TaskStatus.Canceled)
                        {
                            return null;
                        }
                        else
                        {
                            attentiveScreen.Wait();
                            return (attentiveScreen.Result);
                        }
                    case FeatureType.ATTENTIVESCREEN_FHD:
                        Task<FeatureSetting> attentiveScreenFhd = clientCallBack.GetOptionsByFeature(FeatureType.ATTENTIVESCREEN_FHD, SettingsAccessType.CurrentUser);

                        if (attentiveScreenFhd.Status == TaskStatus.Faulted || attentiveScreenFhd.Status == TaskStatus.Canceled)
                        {
                            return null;
                        }
                        else
                        {
                            attentiveScreenFhd.Wait();
                            return (attentiveScreenFhd.Result);
                        }
                    // Any feature type not listed, such as a newly added enum value, ends here; it
                    // is the one failure this method does not hide.
                    default:
                        throw new NotImplementedException("Trying to access new setting which was not implemented");
                }
            }
            catch (NotImplementedException ex)
            {
                // Logged with the plugin identity and the requested type, then rethrown so the
                // caller gets the original exception and stack.
                _Logger.Error(string.Format("{0} - Exception occurred while accessing {1} in GetOptions() method.", Plugin<ProximitySensor>.Instance.PluginIdentity, featureType), ex);
                throw;
            }
            catch(Exception)
            {
                // Every other exception, including AggregateException from Wait or one from the
                // service check, becomes null without being logged.
                return null;
            }
        }
    }
}
