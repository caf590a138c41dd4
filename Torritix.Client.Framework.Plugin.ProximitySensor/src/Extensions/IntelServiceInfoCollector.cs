/*
 * Finds a Windows service's executable through its registry ImagePath value and reads that file's
 * product version. GetICSTVersionOrDefault is the public entry, and it returns null instead of
 * throwing on failure.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions
{
    class IntelServiceInfoCollector
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(IntelServiceInfoCollector));

        public static Version GetICSTVersionOrDefault()
        {
            try
            {
                // A null path, a missing file, a null ProductVersion or a string that Version
                // cannot parse each throws here, and each ends in the catch below.
                return new Version(FileVersionInfo.GetVersionInfo(GetExecutablePathForService("IntelCstService")).ProductVersion.ToString());
            }
            catch (Exception ex)
            {
                _Logger.Info("GetICSTVersionOrDefault() An exception thrown!!", ex);
            }

            return null;
        }

        private static string GetExecutablePathForService(string serviceName)
        {
            string imagePath = (string)Registry.GetValue(new Path<BackSlash>("HKLM\\SYSTEM\\CurrentControlSet\\Services", serviceName, "ImagePath"), null);
            if (string.IsNullOrEmpty(imagePath))
            {
                return null;
            }

            // For a quoted value such as "C:\x\svc.exe" -k, the regex keeps the text inside the
            // first pair of quotes, C:\x\svc.exe. An unquoted value is passed on whole.
            if (imagePath.StartsWith("\""))
            {
                imagePath = Regex.Match(imagePath, "\"([^\"]+)\"").Groups[1].Value;
            }

            return Environment.ExpandEnvironmentVariables(imagePath);
        }
    }
}
