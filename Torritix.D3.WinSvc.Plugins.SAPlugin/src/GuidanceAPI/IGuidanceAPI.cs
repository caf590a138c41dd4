/*
 * Contract for the guidance web client: set BaseURL and AuthToken, post a guidance request, then
 * fetch its result by service tag.
 */
using System.Threading.Tasks;

namespace Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI
{
    public interface IGuidanceAPI
    {
        string BaseURL { get; set; }
        string AuthToken { get; set; }

        Task RequestGuidance(string serviceTag, string locale);
        Task<string> GetRequestedGuidance(string serviceTag);
    }
}
