/*
 * Carries one VoIP app state change: the provider, its new state and its previous state. The
 * properties are set only by the constructor, so a handler can compare State with PreviousState to
 * see the transition.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Plugin.VoipAppsPlugin
{
    public class VoipAppStateEventArgs
    {
        public VoipAppProvider Provider { get; private set; }
        public VoipAppState State { get; private set; }
        public VoipAppState PreviousState { get; private set; }
        public VoipAppStateEventArgs(VoipAppProvider provide, VoipAppState state, VoipAppState previousState)
        {
            Provider = provide;
            State = state;
            PreviousState = previousState;
        }
    }
}
