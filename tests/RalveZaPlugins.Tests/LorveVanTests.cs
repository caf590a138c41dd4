using System.IO;
using Torritix.Enterprise.Client.Framework.Configuration;
using Xunit;

namespace RalveZaPlugins.Tests
{
    [Collection("Agent")]
    public class LorveVanTests
    {
        private readonly AgentFixture _Fixture;

        public LorveVanTests(AgentFixture fixture)
        {
            _Fixture = fixture;
        }

        [Fact]
        public void TheExtractedStickiesAreDeployedReadOnlyToTheConfigurationFolder()
        {
            Assert.True(File.Exists(Path.Combine(ApplicationData.LocalFolder, "Configuration", "UIStickies.xml")));
            Assert.True(File.GetAttributes(Path.Combine(ApplicationData.LocalFolder, "Configuration", "UIStickies.xml")).HasFlag(FileAttributes.ReadOnly));
        }
    }
}
