/*
 * Supplies the auth token and base URL once CreateConnection has run.
 */
namespace Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI
{
    public interface IGuidanceAPIConnection
    {
        void CreateConnection();
        string AuthToken { get; }
        string BaseUrl { get; }
    }
}
