/*
 * Static facade that forwards the folder paths, the config and local path lookups, and the
 * application name to one IApplicationData held in a static field. Initialize must run before any
 * other member is used. Each forwarding member first calls Verify, which throws
 * InvalidOperationException while the field is still null. A later Initialize call replaces the
 * held instance for all later callers.
 */
using System;

namespace Torritix.UUE.CoreCommon.Configurations
{
    public static class ApplicationData
    {

        private static IApplicationData _applicationData;

        public static string EnvironmentFolder
        {
            get
            {
                Verify();
                return _applicationData.EnvironmentFolder;
            }
        }

        public static string LocalFolder
        {
            get
            {
                Verify();
                return _applicationData.LocalFolder;
            }
        }

        public static string ConfigFolder
        {
            get
            {
                Verify();
                return _applicationData.ConfigFolder;
            }
        }

        public static string InstallFolder
        {
            get
            {
                Verify();
                return _applicationData.InstallFolder;
            }
        }

        public static string GetConfigPathName(string configName)
        {
            Verify();
            return _applicationData.GetConfigPathName(configName);
        }

        public static string GetLocalPathName(string name)
        {
            Verify();
            return _applicationData.GetLocalPathName(name);
        }

        /// <summary>
        /// Rejects null with ArgumentNullException, so after one successful call Verify no longer
        /// throws.
        /// </summary>
        public static void Initialize(IApplicationData applicationData)
        {
            if (applicationData == null)
            {
                throw new ArgumentNullException("applicationData");
            }
            _applicationData = applicationData;
        }


        public static string GetApplicationName()
        {
            Verify();
            return _applicationData.ApplicationName;
        }

        /// <summary>
        /// Guard shared by every forwarding member; it reports a missing Initialize as a clear
        /// error instead of a NullReferenceException from the field.
        /// </summary>
        private static void Verify()
        {
            if (_applicationData == null)
            {
                throw new InvalidOperationException("ApplicationData was not initialized");
            }
        }




    }

}
