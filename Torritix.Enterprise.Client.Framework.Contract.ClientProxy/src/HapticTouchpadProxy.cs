/*
 * Implements IHapticTouchpad by forwarding each member to the inherited Execute under a string
 * name, passing arguments in declaration order. The setters as well as the getters use a generic
 * Execute, so their bool results come back to the caller rather than being dropped.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class HapticTouchpadProxy : Proxy<IHapticTouchpad>, IHapticTouchpad, IContract
    {
        public HapticTouchpadProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }



        public bool EnableHapticFeedback(bool enable)
        {
            // The bool returned comes from Execute; the proxy does not call
            // IsHapticFeedbackEnabled to confirm the change.
            return Execute<bool>("EnableHapticFeedback", enable);
        }

        public bool IsHapticFeedbackEnabled()
        {
            return Execute<bool>("IsHapticFeedbackEnabled");
        }

        public bool SetHapticFeedbackIntensity(IntensityLevel level)
        {
            return Execute<bool>("SetHapticFeedbackIntensity", level);
        }

        public IntensityLevel GetHapticFeedbackIntensity()
        {
            return Execute<IntensityLevel>("GetHapticFeedbackIntensity");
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
