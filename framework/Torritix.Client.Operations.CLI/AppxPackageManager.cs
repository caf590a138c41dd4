using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Windows.Management.Deployment;

namespace Torritix.Client.Operations.CLI
{
    /// <summary>
    /// The installed state of a UWP app package and its launch (WinRT package manager, the shell's AppsFolder).
    /// </summary>
    public static class AppxPackageManager
    {
        public static AppLaunchStatus IsAppReadyToLaunch(string packageFamilyName)
        {
            var package = new PackageManager().FindPackagesForUser(string.Empty, packageFamilyName).FirstOrDefault();
            if (package == null)
            {
                return AppLaunchStatus.NotInstalled;
            }

            return package.Status.VerifyIsOK() ? AppLaunchStatus.OkToLanuch : AppLaunchStatus.Failed;
        }

        /// <summary>
        /// Starts the app by its application user model id ("family!app") with the arguments.
        /// </summary>
        public static bool PreLaunchUwpApp(string appUserModelId, string arguments)
        {
            using Process process = Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"), $"shell:AppsFolder\\{appUserModelId} {arguments}".TrimEnd());
            return process != null;
        }
    }
}
