using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Core.Configuration
{
    /// <summary>
    /// Settings shared by every part of the update service.
    /// </summary>
    public sealed class GlobalCfg : Config<GlobalCfg>
    {
        /// <summary>
        /// The online locations (host and folder, without protocol) catalogs and packages are served from;
        /// the first is where packages are downloaded from.
        /// </summary>
        public static string[] OnlineBaseLocations
        {
            get { return Get(Array.Empty<string>()); }
            set { Set<string[]>(value); }
        }
    }
}
