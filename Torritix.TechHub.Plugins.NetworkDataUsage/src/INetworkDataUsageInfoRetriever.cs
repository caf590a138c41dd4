using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Counts the bytes each application sends and receives per adapter while activated, and reports them.
    /// </summary>
    public interface INetworkDataUsageInfoRetriever
    {
        void Activate();

        void Deactivate();

        /// <summary>The usage per adapter since the previous report; the counts start over.</summary>
        List<NetworkDataUsageInfo> GetAllNetworkDataUsage();
    }
}
