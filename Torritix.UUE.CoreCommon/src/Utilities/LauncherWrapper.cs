/*
 * Wraps URI launching through Windows.System.Launcher and process starting behind
 * ILauncherWrapper.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.System;

namespace Torritix.UUE.CoreCommon.Utilities
{
    public class LauncherWrapper : ILauncherWrapper
    {
        public void Launch(string launchArguments)
        {
            // The task is discarded, so a malformed URI, which makes new Uri throw into the
            // returned task, goes unnoticed here; LaunchAsync surfaces it when awaited.
            _ = LaunchAsync(launchArguments);
        }

        public async Task<bool> LaunchAsync(string launchArguments)
        {
            return await Launcher.LaunchUriAsync(new Uri(launchArguments));
        }

        public void Start(ProcessStartInfo info)
        {
            Process.Start(info);
        }
    }
}
