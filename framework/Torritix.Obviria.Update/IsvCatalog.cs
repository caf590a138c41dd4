namespace Torritix.Obviria.Update
{
    /// <summary>The ISV catalog's files in the online catalog folder.</summary>
    public static class IsvCatalog
    {
        public const string CabFile = "IsvCatalog.cab";

        public const string XmlFile = "IsvCatalog.xml";
    }
}
