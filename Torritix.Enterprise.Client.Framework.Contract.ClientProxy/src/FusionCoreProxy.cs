/*
 * Forwards IFusionCore calls by name through the inherited Execute, using the generic overload for
 * members that return a value; the System using is there for the Version type.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.FusionCore;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class FusionCoreProxy : Proxy<IFusionCore>, IFusionCore, IContract
    {
        public FusionCoreProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public Version GetServiceVersion()
        {
            // Whatever Execute<Version> yields is returned as is, with no null check or version
            // comparison here.
            return Execute<Version>("GetServiceVersion");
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
