/*
 * Implements IVoipApps by forwarding each member by string name to the inherited Execute, using
 * Execute<T> for results such as dictionaries keyed by VoipAppProvider or ButtonID. The proxy
 * keeps no state, so Initialize and UnInitialize are forwarded like any other call, and this class
 * does not enforce calling one before the other.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class VoipAppsProxy : Proxy<IVoipApps>, IVoipApps, IContract
    {
        public VoipAppsProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public bool Initialize()
        {
            return Execute<bool>("Initialize");
        }

        public bool UnInitialize()
        {
            return Execute<bool>("UnInitialize");
        }

        public IReadOnlyDictionary<VoipAppProvider, bool> SetButtonOn(ButtonID buttonId, bool buttonOn, bool onlyActiveApp, string TelemetryProvider)
        {
            // Four arguments go across in the order buttonId, buttonOn, onlyActiveApp,
            // TelemetryProvider. The two bools are adjacent, so swapping them still compiles but
            // sends the wrong values.
            return Execute<IReadOnlyDictionary<VoipAppProvider, bool>>("SetButtonOn", buttonId, buttonOn, onlyActiveApp, TelemetryProvider);
        }

        public IReadOnlyDictionary<VoipAppProvider, bool> GetButtonOn(ButtonID buttonId, bool onlyActiveApp)
        {
            // Takes the same buttonId and onlyActiveApp as SetButtonOn but no telemetry string,
            // and returns the dictionary from Execute unchanged.
            return Execute<IReadOnlyDictionary<VoipAppProvider, bool>>("GetButtonOn", buttonId, onlyActiveApp);
        }

        public MeetingState GetMeetingState()
        {
            return Execute<MeetingState>("GetMeetingState");
        }

        public IReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState()
        {
            return Execute<IReadOnlyDictionary<ButtonID, ButtonState>>("GetButtonsState");
        }

        public bool IsVoipAppsAvailable()
        {
            return Execute<bool>("IsVoipAppsAvailable");
        }

        public IReadOnlyDictionary<VoipAppProvider, VoipAppState> GetVoipAppState()
        {
            return Execute<IReadOnlyDictionary<VoipAppProvider, VoipAppState>>("GetVoipAppState");
        }

        public bool SyncUpVoipAppState()
        {
            return Execute<bool>("SyncUpVoipAppState");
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
