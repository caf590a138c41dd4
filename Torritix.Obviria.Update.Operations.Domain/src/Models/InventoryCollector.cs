using System;
using System.IO;
using Torritix.Obviria.FrameworkCore.Utility;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    /// The inventory collector program: where it is installed and the remediation parameters of the next run.
    /// </summary>
    public static class InventoryCollector
    {
        /// <summary>Driver image path and version to check on the next run (remediation).</summary>
        public static string DRIVER_IMAGE_PATH { get; set; }

        public static string DRIVER_IMAGE_VERSION { get; set; }

        /// <summary>The application component the next run reports on.</summary>
        public static string APP_COMPONENT_ID { get; set; }

        public static string ExecutablePathName => Path.Combine(GetNewInventoryDirectory(), "InvColPC.exe");

        /// <summary>Where a newly downloaded collector waits before it replaces the installed one.</summary>
        public static string UpdateExecutablePathName => Path.Combine(FilePathUtility.TempPath, "InvColPC.exe.new");

        public static bool IsRemediationParametersSet()
        {
            return !string.IsNullOrEmpty(DRIVER_IMAGE_PATH) && !string.IsNullOrEmpty(DRIVER_IMAGE_VERSION);
        }

        public static bool IsComponentIdParameterSet()
        {
            return !string.IsNullOrEmpty(APP_COMPONENT_ID);
        }

        /// <summary>The folder the collector is installed in.</summary>
        public static string GetNewInventoryDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService", "InventoryCollector");
        }

        /// <summary>The folder the installed collector is backed up to while a new one is copied in.</summary>
        public static string GetTempNewInventoryDirectory()
        {
            return GetNewInventoryDirectory() + ".bak";
        }
    }

    /// <summary>The inventory collector's output file.</summary>
    public static class InventoryCatalog
    {
        public static string FilePath => Path.Combine(FilePathUtility.TempPath, "InventoryCollectorOutput.xml");
    }
}
