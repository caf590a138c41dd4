using System.IO;
using System.Text;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Obviria.Logger;
using Xunit;

namespace EnterpriseClientFramework.Tests
{
    public class ServiceLogTests
    {
        [Fact]
        public void ConfigureWelcomesAnEmptyPerformanceFeedAndKeepsFeedEntriesOutOfTheServiceLog()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            ApplicationData.Initialize(folder);

            RalveZa.Environment.Log.Configure();
            LogManager.GetLogger(typeof(ServiceLogTests)).Info("service started");

            string feed = File.ReadAllText(Path.Combine(folder, "PerformanceFeed.log"), Encoding.Unicode);
            string service = File.ReadAllText(Path.Combine(folder, "Service.log"));
            Assert.Contains("<category>WELCOME TO TORRITIX OPTIMIZER</category>", feed);
            Assert.Contains("<messageId>PerfFeed_Welcome_Description</messageId>", feed);
            Assert.Contains("<status>Info</status>", feed);
            Assert.Contains("service started", service);
            Assert.DoesNotContain("WELCOME", service);
            Assert.True(Directory.Exists(Path.Combine(folder, "Gains")));
        }
    }
}
