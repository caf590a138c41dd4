using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update
{
    /// <summary>The precedence catalog (block, green and hidden lists): its files and where it is served.</summary>
    public static class PrecedenceCatalog
    {
        public const string CabFileName = "PrecedenceCatalog.cab";

        public const string XmlFileName = "PrecedenceCatalog.xml";

        public static string RemoteCabLocation => ServiceCfg.CatalogFolderUrl + CabFileName;
    }
}
