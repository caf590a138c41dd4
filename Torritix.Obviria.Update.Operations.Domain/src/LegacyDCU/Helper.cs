using System.IO;
using Torritix.Obviria.Update.Verification;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU
{
    internal static class Helper
    {
        /// <summary>
        /// A downloaded catalog file must exist and carry the vendor's signature; a local one given in the
        /// settings is taken as it is.
        /// </summary>
        public static bool IsFileDelligned(string path, ExtendedApplicableUpdatesData results, bool isDownloaded)
        {
            if (!isDownloaded)
            {
                return true;
            }
            if (File.Exists(path) && VerificationWrapper.SafeIsTorritixSigned(path))
            {
                return true;
            }
            results.AddDiagnosticMessage("The catalog is missing or not signed: " + path);
            return false;
        }
    }
}
