/*
 * Implements IUwpClientAnnunciator, whose only members here are OnUserAction and GetPluginState,
 * by forwarding both to the command router.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.UwpClientAnnunciator;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class UwpClientAnnunciatorProxy : Proxy<IUwpClientAnnunciator>, IUwpClientAnnunciator
    {
        public UwpClientAnnunciatorProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute(nameof(OnUserAction), actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            // The router must return a PluginStateInfo or null for the cast to succeed.
            return Execute<PluginStateInfo>(nameof(GetPluginState));
        }
    }
}
