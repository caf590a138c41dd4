using System;
using System.Linq;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update
{
    public static class Constants
    {
        public static class Client
        {
            /// <summary>True for the executables of the service's own clients (the OwnClients setting).</summary>
            public static bool IsOneOfOurs(string exeName)
            {
                return !string.IsNullOrEmpty(exeName) && ((string[])ServiceCfg.OwnClients).Contains(exeName, StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
