using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace RalveZa.Cli.RalveZaReport
{
    /// <summary>
    /// Values the report headers carry about this device and the CLI.
    /// </summary>
    internal static class ReportUtility
    {
        /// <summary>
        /// A stable id of this device: a hash of its machine name.
        /// </summary>
        public static string GetDeviceId()
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();
        }

        public static string GetCliVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
