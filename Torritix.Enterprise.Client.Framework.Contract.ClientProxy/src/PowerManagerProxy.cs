/*
 * Implements IPowerManager by forwarding each call, with its method name and arguments, to the
 * command router through the Proxy base.
 */
using System;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class PowerManagerProxy : Proxy<IPowerManager>, IPowerManager
    {
        public PowerManagerProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public Guid GetPowerPlanGuidByName(string powerPlanName)
        {
            // Guid is a value type, so a null router result makes the unboxing cast throw instead
            // of yielding an empty Guid.
            return Execute<Guid>(nameof(GetPowerPlanGuidByName), powerPlanName);
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute(nameof(OnUserAction), actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>(nameof(GetPluginState));
        }
    }
}
