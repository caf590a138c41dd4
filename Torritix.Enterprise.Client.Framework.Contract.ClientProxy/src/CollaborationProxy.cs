/*
 * Implements ICollaboration by forwarding each call to the inherited Execute method of
 * Proxy<ICollaboration>. Each call is named with a string literal and passes the caller's
 * arguments unchanged, and the class holds no state of its own.
 */
using Torritix.Enterprise.Client.Framework.Contract.Collaboration;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class CollaborationProxy : Proxy<ICollaboration>, ICollaboration, IContract
    {
        public CollaborationProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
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
