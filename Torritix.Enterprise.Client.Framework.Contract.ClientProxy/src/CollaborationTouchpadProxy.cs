/*
 * Implements ICollaborationTouchpad as a stateless forwarder. Each method passes an operation name
 * and its arguments to the inherited Execute, and uses Execute<T> when a value is returned so the
 * result arrives typed as T.
 */
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class CollaborationTouchpadProxy : Proxy<ICollaborationTouchpad>, ICollaborationTouchpad, IContract
    {
        public CollaborationTouchpadProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public State GetCurrentState()
        {
            // The generic argument State fixes the type Execute hands back, so changing the
            // interface's return type means changing it here too.
            return Execute<State>("GetCurrentState");
        }

        public bool IsSupportBiDirectionSwipe()
        {
            return Execute<bool>("IsSupportBiDirectionSwipe");
        }

        public bool IsCTPPresent()
        {
            return Execute<bool>("IsCTPPresent");
        }

        public void SetCtpGuiPageLaunched()
        {
            Execute("SetCtpGuiPageLaunched");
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
