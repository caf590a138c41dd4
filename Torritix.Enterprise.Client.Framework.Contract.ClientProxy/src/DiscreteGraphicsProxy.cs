/*
 * Forwards the IDiscreteGraphics members through the inherited Execute. OnUserAction sends its
 * ActionInfo with the non-generic overload, and GetPluginState asks Execute<PluginStateInfo> for a
 * typed result; the constructor only passes its two arguments to the base.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class DiscreteGraphicsProxy : Proxy<IDiscreteGraphics>, IDiscreteGraphics, IContract
    {
        public DiscreteGraphicsProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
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
