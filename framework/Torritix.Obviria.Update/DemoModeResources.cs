using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The sample update packages demo mode installs in place of real ones: DemoMode/&lt;category code&gt;.exe beside the service.
    /// </summary>
    public static class DemoModeResources
    {
        public static string GetDemoDupResource(Category category)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "DemoMode", category?.Value + ".exe");
            return File.Exists(path) ? path : null;
        }

        /// <summary>True when the package file now holds exactly the demo package.</summary>
        public static bool IsValidDemoDup(string demoDupPath, string packagePath)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(File.ReadAllBytes(demoDupPath)).SequenceEqual(sha.ComputeHash(File.ReadAllBytes(packagePath)));
            }
        }
    }
}
