using System;

namespace Torritix.Obviria.Update
{
    public static class ProtocolMapper
    {
        public enum ProtocolType
        {
            Unknown,
            Http,
            Https,
            File,
            Unc
        }

        public static ProtocolType GetProtocolType(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri)
            {
                return ProtocolType.Unknown;
            }
            if (uri.IsUnc)
            {
                return ProtocolType.Unc;
            }
            if (uri.IsFile)
            {
                return ProtocolType.File;
            }
            return uri.Scheme == Uri.UriSchemeHttps ? ProtocolType.Https : uri.Scheme == Uri.UriSchemeHttp ? ProtocolType.Http : ProtocolType.Unknown;
        }
    }
}
