/*
 * Stands in for IDynamicCharge by routing both of its members through the inherited Execute, under
 * string names equal to the C# method names. The constructor passes clientInfo and commandRouter
 * to the Proxy base and stores nothing here.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.DynamicCharge;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class DynamicChargeProxy : Proxy<IDynamicCharge>, IDynamicCharge, IContract
    {
        public DynamicChargeProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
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
