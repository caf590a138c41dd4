using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    /// The settings an applicability run uses; a cache is dirty when one of them changes.
    /// </summary>
    public class LegacyDcuConfig
    {
        public ClientCatalogType CatalogType { get; set; }

        public int InstallDelayInDays { get; set; }

        public PrecedenceFlags PrecedenceFlags { get; set; }

        public string SingleUpdateId { get; set; }
    }
}

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    using System;

    public enum ClientCatalogType
    {
        Pdk,
        PdkCustomCatalog,
        CustomPdk,
        Isv
    }

    [Flags]
    public enum PrecedenceFlags
    {
        Ignore = 0,
        Blocklist = 1,
        Greenlist = 2,
        Hiddenlist = 4
    }
}

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    /// <summary>
    /// The catalog an applicability run read: where it came from and its content hash.
    /// </summary>
    public class CatalogInfo
    {
        public string SourceCatalogPath { get; set; }

        public byte[] CatalogFileHash { get; set; }
    }
}
