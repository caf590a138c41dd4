/*
 * Forwards the two IMemoryPerformance members through the inherited Execute by string name.
 * OnUserAction sends its ActionInfo and gets no result, GetPluginState goes through
 * Execute<PluginStateInfo>, and construction only hands clientInfo and commandRouter to the Proxy
 * base.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class MemoryPerformanceProxy : Proxy<IMemoryPerformance>, IMemoryPerformance, IContract
    {
        public MemoryPerformanceProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute("OnUserAction", actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>("GetPluginState");
        }
    }
}
