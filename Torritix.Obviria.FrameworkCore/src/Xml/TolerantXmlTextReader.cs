using System.Xml;

namespace Torritix.Obviria.FrameworkCore.Xml
{
    /// <summary>
    /// Reads XML files that hold characters XML 1.0 does not allow (catalogs written by other tools); no DTDs.
    /// </summary>
    public class TolerantXmlTextReader : XmlTextReader
    {
        public TolerantXmlTextReader(string path)
            : base(path)
        {
            Normalization = false;
            DtdProcessing = DtdProcessing.Prohibit;
            XmlResolver = null;
        }

        public static new TolerantXmlTextReader Create(string path)
        {
            return new TolerantXmlTextReader(path);
        }
    }
}
