/*
 * Implements IUpdate by forwarding each call to the command router under the method's name, with
 * IUpdate as the contract name.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Update;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class UpdateProxy : Proxy<IUpdate>, IUpdate
    {
        public UpdateProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public bool StartDownloadAndInstallUpdate()
        {
            // Takes no arguments; the bool comes entirely from the router's reply.
            return Execute<bool>(nameof(StartDownloadAndInstallUpdate));
        }

        public bool IsUpdateAvailable()
        {
            return Execute<bool>(nameof(IsUpdateAvailable));
        }

        public void SetDeferredInstallation(bool value)
        {
            // Void call with one boxed bool; the router's return value is discarded.
            Execute(nameof(SetDeferredInstallation), value);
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
