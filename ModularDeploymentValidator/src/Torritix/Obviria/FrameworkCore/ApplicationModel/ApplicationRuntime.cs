using System;
using System.Text;
using Torritix.Obviria.Interop;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    public static class ApplicationRuntime
    {
        /// <summary>
        /// Any OS version up to 6.1 with every build and revision counts as pre-universal; Version
        /// 6.2 and later are checked for a package.
        /// </summary>
        private static readonly Version PRE_UNIVERSAL_VERSION_THRESHOLD = new Version(6, 1, int.MaxValue, int.MaxValue);

        public static bool IsContainerized
        {
            get
            {
                //
                // The process will be containerized only if it's a Modern Application.
                //
                if (IsPreUniversalEnvironment)
                {
                    return false;
                }

                var nPackageFullNameLen = 0;
                var lstPackageFullName = new StringBuilder(0);

                var result = Kernel.GetCurrentPackageFullName(ref nPackageFullNameLen, lstPackageFullName);
                // 122 is the insufficient-buffer result: a package name exists, and the length it
                // needs is now in nPackageFullNameLen.
                if (result == 122)
                {
                    //
                    // The process is containerized since we have a package full name.
                    //
                    lstPackageFullName = new StringBuilder(nPackageFullNameLen);
                    result = Kernel.GetCurrentPackageFullName(ref nPackageFullNameLen, lstPackageFullName);

                    //
                    // APPMODEL_ERROR_NO_PACKAGE means that the app is native Win32
                    //
                    return result != Kernel.APPMODEL_ERROR_NO_PACKAGE;
                }

                // Success with a zero-length buffer would also count as containerized; every other
                // result means the process is not containerized.
                return result == Kernel.ERROR_SUCCESS;
            }
        }

        public static bool IsPreUniversalEnvironment => Environment.OSVersion.Version <= PRE_UNIVERSAL_VERSION_THRESHOLD;
    }
}
