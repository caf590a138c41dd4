/*
 * Implements IPrivacy by turning each call into a router command named after the method, with
 * IPrivacy as the contract name supplied by the base class.
 */
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class PrivacyProxy : Proxy<IPrivacy>, IPrivacy
    {
        public PrivacyProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public bool IsCameraOrMicrophonePrivacySupported()
        {
            // The three capability checks take no arguments, and each needs a boxed bool back from
            // the router.
            return Execute<bool>(nameof(IsCameraOrMicrophonePrivacySupported));
        }

        public bool IsSafeScreenSupported()
        {
            return Execute<bool>(nameof(IsSafeScreenSupported));
        }

        public bool IsSetSafeScreenSupported()
        {
            return Execute<bool>(nameof(IsSetSafeScreenSupported));
        }

        public List<PrivacyCapabilities> GetCapabilities()
        {
            // The cast requires a List<PrivacyCapabilities> exactly; an array or other collection
            // fails, while null passes through as null.
            return Execute<List<PrivacyCapabilities>>(nameof(GetCapabilities));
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
