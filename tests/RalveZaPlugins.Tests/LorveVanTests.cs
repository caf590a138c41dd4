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

        [Fact]
        public void APathInASiblingFolderWhoseNameStartsWithTheDataFoldersIsRefused()
        {
            string sibling = Directory.CreateDirectory(ApplicationData.LocalFolder + "Old").FullName;
            File.WriteAllText(Path.Combine(sibling, "PathCheck.xml"), "<Settings />");
            File.WriteAllText(Path.Combine(ApplicationData.LocalFolder, "PathCheck.xml"), "<Settings />");
            var validator = new LorveVan.PathValidator();

            Assert.True(validator.ValidateExistedFilePath(Path.Combine(ApplicationData.LocalFolder, "PathCheck.xml"), out _));
            Assert.False(validator.ValidateExistedFilePath(Path.Combine(sibling, "PathCheck.xml"), out _));
            Assert.False(validator.ValidatePath(Path.Combine(sibling, "New.xml"), out _));
        }
    }
}
