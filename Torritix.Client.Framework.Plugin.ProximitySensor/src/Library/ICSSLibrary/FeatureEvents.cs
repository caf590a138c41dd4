/*
 * Reads the current settings of one proximity feature synchronously through a
 * ClientBackendLinkManager. GetOptions picks the feature to query and starts the asynchronous
 * options request with SettingsAccessType.Current. It then turns the returned task into a plain
 * FeatureSetting by blocking on it. A null result means the task was already faulted or canceled
 * when its status was checked.
 */
using ContextSensingClient;
using Torritix.Obviria.Logger;
using System;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSSLibrary
{
    /// <summary>
    /// This class wraps the Asynchronous methods that are exposed
    /// in <see cref="ClientBackendLinkManager"/>. This class parses the return type
    /// to enable the called to get the <see cref="FeatureSetting"/>
    /// </summary>
    public class FeatureEvents : IFeatureEvents
    {
        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <param name="clientCallBack">The client call back.</param>
        /// <param name="featureType">Type of the feature.</param>
        /// <returns>FeatureSetting</returns>
        public FeatureSetting GetOptions(ClientBackendLinkManager clientCallBack, FeatureType featureType)
        {
            // Stays null unless a branch waits on the task, so an early exit returns null to the
            // caller.
            FeatureSetting settings = null;
            Task<FeatureSetting> task;

            // Each of the first four branches queries the same feature type it was given; the
            // branches differ only in that constant.
            if (featureType == FeatureType.WalkAwayLock)
            {
                task = clientCallBack.GetOptionsByFeature(FeatureType.WalkAwayLock, SettingsAccessType.Current);
                // Status is read once, right after the request starts; only a task already faulted
                // or canceled at that moment takes this exit.
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                {
                    return settings;
                }

                // Blocks the calling thread until the request finishes, after which Result yields
                // the setting.
                task.Wait();
                settings = task.Result;
                return settings;
            }
            else if (featureType == FeatureType.WalkAwayWake)
            {
                task = clientCallBack.GetOptionsByFeature(FeatureType.WalkAwayWake, SettingsAccessType.Current);
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                {
                    return settings;
                }

                task.Wait();
                settings = task.Result;
                return settings;
            }
            else if (featureType == FeatureType.HumanPresenceDetection)
            {
                task = clientCallBack.GetOptionsByFeature(FeatureType.HumanPresenceDetection, SettingsAccessType.Current);
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                {
                    return settings;
                }

                task.Wait();
                settings = task.Result;
                return settings;
            }
            else if (featureType == FeatureType.HumanPresenceDetectionWithVision)
            {
                task = clientCallBack.GetOptionsByFeature(FeatureType.HumanPresenceDetectionWithVision, SettingsAccessType.Current);
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                {
                    return settings;
                }

                task.Wait();
                settings = task.Result;
                return settings;
            }
            else
            {
                // Any feature type not matched above, including AttendedDisplay itself, is
                // answered with the AttendedDisplay settings, so a request for an unlisted type
                // still returns AttendedDisplay options.
                task = clientCallBack.GetOptionsByFeature(FeatureType.AttendedDisplay, SettingsAccessType.Current);
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                {
                    return settings;
                }

                task.Wait();
                settings = task.Result;
                return settings;
            }
        }
    }
}
