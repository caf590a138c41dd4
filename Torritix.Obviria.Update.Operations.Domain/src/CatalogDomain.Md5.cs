using System;
using System.Reflection;
using System.Security.Cryptography;

namespace Torritix.Obviria.Update.Operations.Domain
{
    public partial class CatalogDomain
    {
        /// <summary>MD5 hashes are taken only where the platform allows MD5 (not in FIPS mode); asked once.</summary>
        private static bool IsMd5Supported()
        {
            if (_Md5Supported == null)
            {
                try
                {
                    using (MD5.Create())
                    {
                        _Md5Supported = true;
                    }
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is PlatformNotSupportedException || ex is TargetInvocationException)
                {
                    _Md5Supported = false;
                }
            }
            return _Md5Supported.Value;
        }
    }
}
