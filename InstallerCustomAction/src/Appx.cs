/*
 * Removes an installed app package for all users, given part of its family name, and reports
 * success as a bool. RemoveAppx scans the packages that PackageManager returns and takes the first
 * whose family name contains the given text. It then starts the removal and blocks the calling
 * thread until the asynchronous operation signals completion. Finally it turns the operation's
 * status into a log entry and a result.
 */
using Torritix.Obviria.Logger;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Windows.Foundation;
using Windows.Management.Deployment;

namespace InstallerCustomAction
{
    public static class Appx
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Appx));

        [ExcludeFromCodeCoverage]
        public static bool RemoveAppx(string packageFamilyName)
        {
            var manager = new PackageManager();
            // Stays empty unless a package matches, so the empty check below is the only not-found
            // signal.
            var packageFullName = string.Empty;

            var packages = manager.FindPackages();
            foreach (var package in packages)
            {
                // This is an ordinal, case-sensitive substring test, so a partial name can match,
                // and only the first match in enumeration order is removed.
                if (package.Id.FamilyName.Contains(packageFamilyName))
                {
                    _Logger.Info($"Full Package Name: {package.Id.FullName}");
                    _Logger.Info($"Package Family Name: {package.Id.FamilyName}");
                    _Logger.Info($"User Security Identifier (SID): {package.Id.PublisherId}");
                    packageFullName = package.Id.FullName;
                    break;
                }
            }

            if( string.IsNullOrEmpty(packageFullName) )
            {
                _Logger.Warn("AppX package not found");
                return false;
            }

            try
            {
                var depOperation = manager.RemovePackageAsync(
                    packageFullName, RemovalOptions.RemoveForAllUsers);

                var opCompletedEvent = new System.Threading.ManualResetEvent(false);
                // The handler only releases the wait; status and results are read afterwards on
                // the calling thread.
                depOperation.Completed = new AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress>(
                    (depProgress, status) =>
                    {
                        opCompletedEvent.Set();
                    });

                opCompletedEvent.WaitOne();

                // Only Completed returns true; Error, Canceled and any other status are logged and
                // fall through to false.
                if (depOperation.Status == AsyncStatus.Error)
                {
                    var deploymentResult = depOperation.GetResults();
                    _Logger.Error($"Error code: {depOperation.ErrorCode}");
                    _Logger.Error("Error text: " + deploymentResult.ErrorText);
                }
                else if (depOperation.Status == AsyncStatus.Canceled)
                {
                    _Logger.Warn("Removal canceled");
                }
                else if (depOperation.Status == AsyncStatus.Completed)
                {
                    _Logger.Info("Removal succeeded");
                    return true;
                }
                else
                {
                    _Logger.Warn("Removal status unknown");
                }
                return false;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Error removing appx package {packageFullName}: {ex.Message}");
                return false;
            }
        }
    }
}
