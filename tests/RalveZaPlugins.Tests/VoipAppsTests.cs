using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using RalveZa.Plugin.VoipAppsPlugin;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Xunit;

namespace RalveZaPlugins.Tests
{
    [Collection("Agent")]
    public class VoipAppsTests
    {
        private readonly AgentFixture _Fixture;

        public VoipAppsTests(AgentFixture fixture)
        {
            _Fixture = fixture;
        }

        /// <summary>
        /// The agent can't start VoipApps here (its Zoom watcher listens for logons through COM, which Windows has):
        /// the contract's rules are run on the plugin as built.
        /// </summary>
        [Fact]
        public void InitialisationIsReferenceCounted()
        {
            var voipApps = new VoipApps(_Fixture.Agent);

            Assert.True(voipApps.Initialize());
            Assert.True(voipApps.Initialize());
            Assert.True(voipApps.UnInitialize());
            Assert.True(voipApps.UnInitialize());
            Assert.False(voipApps.UnInitialize());
            Assert.False(voipApps.IsVoipAppsAvailable());
        }

        /// <summary>
        /// Zoom's constructor starts its install watcher, which needs COM+ here, so the app is taken without it;
        /// the agent's chat callback then raises the event as on Windows.
        /// </summary>
        [Fact]
        public void ZoomEventsNameZoomAsTheirProvider()
        {
            var type = typeof(VoipApps).Assembly.GetType("RalveZa.Plugin.VoipAppsPlugin.Zoom.ZoomApplication", true);
            var zoom = RuntimeHelpers.GetUninitializedObject(type);
            ChatMessageEventArgs raised = null;
            type.GetEvent("ChatMessageChanged").AddEventHandler(zoom, new EventHandler<ChatMessageEventArgs>((_, e) => raised = e));

            type.GetMethod("ChatMessageChangeCallbackHandler", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(zoom, new object[] { true });

            Assert.Equal(VoipAppProvider.Zoom, raised.Provider);
        }
    }
}
