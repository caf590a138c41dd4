/*
 * Creates a child application domain from the current domain's setup, with code download disabled
 * and the application base set to the given binary root, then installs an
 * AppDomainAssemblyResolver inside it. The resolver is set up by running a serializable helper
 * through DoCallBack, so its paths are carried into the new domain and the handler is registered
 * there rather than in the caller's domain. The resolver searches the extra paths first and the
 * module's directory last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Policy;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    public static class AppDomainEx
    {
        public static AppDomain CreateDomain(string domainName, string modulePath, string binaryRootPath, params string[] extraBinaryPathArray)
        {
            var ads = AppDomain.CurrentDomain.SetupInformation;
            ads.DisallowCodeDownload = true;
            ads.ApplicationBase = binaryRootPath;

            var appDomain = AppDomain.CreateDomain(domainName, null, ads);
            appDomain.InitializeLifetimeService();

            var asrCreator = new AppDomainAssemblyResolverCreator(modulePath, extraBinaryPathArray);
            appDomain.DoCallBack(asrCreator.Execute);

            return appDomain;
        }

        /// <summary>
        /// Serializable so DoCallBack can carry it by value into the target domain, where Execute
        /// then runs.
        /// </summary>
        [Serializable]
        private sealed class AppDomainAssemblyResolverCreator
        {
            public AppDomainAssemblyResolverCreator(string modulePath, string[] extraBinaryPathArray)
            {
                _ModulePath = modulePath;
                _ExtraBinaryPathArray = extraBinaryPathArray;
            }

            public void Execute()
            {
                AppDomainAssemblyResolver.Create(new List<string>(_ExtraBinaryPathArray) {_ModulePath});
            }

            private readonly string _ModulePath;
            private readonly string[] _ExtraBinaryPathArray;
        }
    }
}
