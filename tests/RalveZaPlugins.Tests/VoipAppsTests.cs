using RalveZa.Plugin.VoipAppsPlugin;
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
    }
}
