using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>Components the user locked (ISV locks): scans leave their updates out.</summary>
    public sealed class IgnoreList : Config<IgnoreList>
    {
        public static ConfigValue<string[]> IsvLockIds
        {
            get { return Get(Array.Empty<string>()); }
            set { Set(value); }
        }

        public static List<IsvLock> IsvLocks => ((string[])IsvLockIds).Select(id => new IsvLock { Id = id }).ToList();
    }

    public class IsvLock
    {
        /// <summary>The locked component's identifier.</summary>
        public string Id { get; set; }
    }
}
