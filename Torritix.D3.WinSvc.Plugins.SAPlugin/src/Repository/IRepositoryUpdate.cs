/*
 * Contract for storing a fetched guidance list, for a given locale, as local records.
 */
using System.Threading.Tasks;
using Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI;

namespace Torritix.D3.WinSvc.Plugins.SAPlugin.Repository
{
    public interface IRepositoryUpdate
    {
        Task AddNewRecords(GuidanceListJson guidanceListJson, string locale);
    }
}
