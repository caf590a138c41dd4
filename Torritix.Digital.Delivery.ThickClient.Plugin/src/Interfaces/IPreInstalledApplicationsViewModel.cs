/*
 * Exposes a settable list of IAppInfo items for pre-installed applications.
 */
namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    public interface IPreInstalledApplicationsViewModel
    {
        public List<IAppInfo> SoftwareInfoList { get; set; }
    }
}
