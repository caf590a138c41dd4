/*
 * Implements ITelemetry by forwarding each call as a router command named after the method and
 * casting the router's result to the declared type.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class TelemetryProxy : Proxy<ITelemetry>, ITelemetry
    {
        public TelemetryProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public bool Send(Event @event)
        {
            // nameof yields "Send"; the @ only allows the parameter to be called event. The single
            // argument is the event object as given.
            return Execute<bool>(nameof(Send), @event);
        }

        public bool SendOneTimePingEvent()
        {
            return Execute<bool>(nameof(SendOneTimePingEvent));
        }

        public bool SendHeartbeatEvent()
        {
            // No arguments; success or failure is whatever bool the router returns.
            return Execute<bool>(nameof(SendHeartbeatEvent));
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
