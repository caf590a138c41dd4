using System;

namespace Torritix.Obviria.Update
{
    /// <summary>The proxy downloads go through.</summary>
    public class ProxyInfo
    {
        public Uri Address { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
