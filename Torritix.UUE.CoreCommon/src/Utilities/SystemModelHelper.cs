/*
 * Reads the computer model from WMI's Win32_ComputerSystem class and classifies it as the Xps or
 * Precision family through DeviceInfoProvider.ConvertModelId. The two properties run a fresh WMI
 * query on each access. A failed or empty query yields an empty string, which is still passed to
 * the converter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;

namespace Torritix.UUE.CoreCommon.Utilities
{
    [ExcludeFromCodeCoverage]
    public class SystemModelHelper
    {
        /// <summary>
        /// Null when no ILogFactory is registered in the Ioc container, which is why every use goes
        /// through ?.; it is resolved once, at type initialization.
        /// </summary>
        private static ILog _log = Ioc.Default.GetService<ILogFactory>()?.CreateLogger(nameof(SystemModelHelper), typeof(SystemModelHelper));

        public static string? GetComputerSystemModel()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Model FROM Win32_ComputerSystem"))
                {
                    var managementObjects = searcher.Get();
#pragma warning disable S6966 // Awaitable method should be used
                    foreach (var queryObj in managementObjects)
#pragma warning restore S6966 // Awaitable method should be used
                    {
                        // A null Model property makes ToString throw; the catch logs it and the
                        // method returns an empty string, so callers never get null.
                        string model = queryObj["Model"].ToString();
                        if (!string.IsNullOrWhiteSpace(model))
                        {
                            return model;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                _log?.Error($"{nameof(GetComputerSystemModel)}: {ex}");
            }

            return string.Empty;
        }

        public static bool IsXpsDevice => ContainsXps(GetComputerSystemModel());

        public static bool IsPrecisionDevice => ContainsPrecision(GetComputerSystemModel());

        public static bool ContainsXps(string model)
        {
            // Maps the raw model string to a SystemModel family (040's converter).
            var modelEnum = DeviceInfoProvider.ConvertModelId(model);
            return modelEnum == SystemModel.Xps;
        }

        public static bool ContainsPrecision(string model)
        {
            var modelEnum = DeviceInfoProvider.ConvertModelId(model);
            return modelEnum == SystemModel.Precision;
        }
    }
}
