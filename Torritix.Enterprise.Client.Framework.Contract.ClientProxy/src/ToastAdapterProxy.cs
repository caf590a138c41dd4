/*
 * Forwards the three IToastAdapter members through the inherited Execute by string name. Awake and
 * OnUserAction use the non-generic overload and return nothing, GetPluginState uses
 * Execute<PluginStateInfo>, and the constructor only passes its arguments to the Proxy base.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.ToastAdapter;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class ToastAdapterProxy : Proxy<IToastAdapter>, IToastAdapter, IContract
    {
        public ToastAdapterProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public void Awake()
        {
            Execute("Awake");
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
