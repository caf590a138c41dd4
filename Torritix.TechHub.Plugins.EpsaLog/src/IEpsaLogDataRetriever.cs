/*
 * Abstraction for reading the raw ePSA log bytes from SEEPROM.
 */
namespace Torritix.TechHub.Plugins
{
    public interface IEpsaLogDataRetriever
    {
        public byte[] ReadAllSEepromPages();
    }
}
