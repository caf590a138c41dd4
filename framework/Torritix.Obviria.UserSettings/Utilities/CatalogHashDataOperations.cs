using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Torritix.Obviria.UserSettings.Configuration.Utilities
{
    /// <summary>The hashes of the custom catalogs, as the settings export recorded them.</summary>
    public class CatalogHashData
    {
        /// <summary>Catalog path to its hash.</summary>
        public Dictionary<string, string> CatalogHashValues { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Reads catalog_hash.json in the user settings folder; there is none on systems not configured through user settings.
    /// </summary>
    public static class CatalogHashDataOperations
    {
        public static string FilePath => Path.Combine(Settings.General.UserSettingsPath, "catalog_hash.json");

        public static bool IsEmpty => !File.Exists(FilePath);

        public static CatalogHashData Get()
        {
            return JsonSerializer.Deserialize<CatalogHashData>(File.ReadAllText(FilePath)) ?? new CatalogHashData();
        }
    }
}
