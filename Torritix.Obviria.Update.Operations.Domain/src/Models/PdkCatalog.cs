using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    /// What the index catalog (or a custom catalog) says of this system's catalog and of the inventory
    /// collector: where they are served, their versions and hashes.
    /// </summary>
    public class PdkCatalog
    {
        /// <summary>The online folder the index catalog is read from.</summary>
        public static string CatalogFolderUrl => ServiceCfg.CatalogFolderUrl;

        /// <summary>The mirror tried when <see cref="CatalogFolderUrl"/> fails.</summary>
        public static string CpgAkamaiFolderUrl => ServiceCfg.CatalogMirrorFolderUrl;

        public string BaseLocation { get; set; }

        /// <summary>The protocols the base location is served over, space separated; the first is used.</summary>
        public string BaseLocationProtocols { get; set; }

        public Uri BaseLocationUri => new Uri($"{BaseLocationProtocols?.Split(' ').FirstOrDefault() ?? Uri.UriSchemeHttps}://{BaseLocation?.TrimEnd('/')}/");

        /// <summary>The system catalog, relative to the base location.</summary>
        public string Path { get; set; }

        public List<string> SystemIds { get; set; }

        /// <summary>The inventory collector's version, file (relative to the base location) and size.</summary>
        public Version Version { get; set; }

        public string InventoryAppPath { get; set; }

        public long Size { get; set; }

        public string ICManifestSourceURL { get; set; }

        /// <summary>Hashes of the inventory collector.</summary>
        public Dictionary<HashType, string> HashDictionary { get; set; } = new Dictionary<HashType, string>();

        /// <summary>Hashes of the inventory collector manifest.</summary>
        public Dictionary<HashType, string> HashDictionaryManifest { get; set; } = new Dictionary<HashType, string>();

        /// <summary>Hashes of the system catalog, as the index lists them; the strongest is <see cref="CatalogIndexHashValue"/>.</summary>
        public Dictionary<HashType, string> IndexCatalogHashDictionary { get; set; } = new Dictionary<HashType, string>();

        public string CatalogIndexHashValue { get; set; }
    }
}
