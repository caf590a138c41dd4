using Torritix.Enterprise.Client.Framework.Contract.AppPerformance;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class AppPerformanceProxy : Proxy<IAppPerformance>, IAppPerformance, IContract
    {
        public AppPerformanceProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public bool RestoreToDefault() => Execute<bool>("RestoreToDefault");

        public void OnUserAction(ActionInfo actionInfo) => Execute("OnUserAction", actionInfo);

        public PluginStateInfo GetPluginState() => Execute<PluginStateInfo>("GetPluginState");
    }
}
