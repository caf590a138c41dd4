/*
 * Declares two parameterless string queries: GetPlatformName and GetLOB.
 */
namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    public interface IQueryComputerSystemProductInfo
    {
        public string GetPlatformName();

        public string GetLOB();
    }
}
