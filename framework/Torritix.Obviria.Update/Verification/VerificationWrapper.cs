using System;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Verification
{
    /// <summary>
    /// Signature checks that answer false instead of throwing (a file that cannot be read is not signed).
    /// </summary>
    public static class VerificationWrapper
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(VerificationWrapper));

        public static bool SafeIsTorritixSigned(string path)
        {
            try
            {
                return VerificationProvider.IsTorritixSigned(path);
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to verify the signature of " + path, ex);
                return false;
            }
        }

        /// <summary>True when the file carries a signature whose chain Windows trusts (any publisher).</summary>
        public static bool SafeIsSignedByValidCA(string path)
        {
            try
            {
                return VerificationProvider.IsSigned(path);
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to verify the signature of " + path, ex);
                return false;
            }
        }
    }
}
