using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.NotificationPlugin;
using Torritix.Client.Framework.Agent;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Resource;
using Torritix.Digital.Delivery.SvcPlugin.D3Svc;
using Torritix.Digital.Delivery.SvcPlugin.Notifications;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace DigitalDelivery.Tests
{
    public class ToastTests
    {
        /// <summary>The toast 128's ToastNotificationManager asks for when a download waits, built with the notification manager's protocol plugin (033).</summary>
        [Fact]
        public async Task APendingDownloadsToastCarriesTheResourceTexts()
        {
            using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid()) { ProductName = "D3ToastTests", AgentDataDirectory = Path.GetTempPath() });
            var log = agent.CreateLogger("D3", null);
            var generator = new ToastNotificationGenerator(new D3Service(log), log);

            var toast = XDocument.Parse(await generator.GenerateToastNotificationXmlAsync(new CultureInfo("en"), ApplicationConstants.NotificationType.DownloadPending,
                new NotificationProtocolPlugin(agent), new ProtocolInformation { ProtocolUri = "sytanix" }, new List<EntitlementInfo> { new EntitlementInfo(Guid.NewGuid(), "Photo Editor", "") }));

            Assert.Equal(new[] { Resources.TitleParameterDownloadText, Resources.BodyParameterDownloadText, "Photo Editor" }, toast.Descendants("text").Select(t => t.Value));
            Assert.Equal(new[] { Resources.GoToMyAppButtonText, Resources.RemindMeLaterButtonText }, toast.Descendants("action").Select(a => (string)a.Attribute("content")));
            Assert.All(toast.Descendants("text").Select(t => t.Value).Concat(toast.Descendants("action").Select(a => (string)a.Attribute("content"))),
                text => Assert.False(string.IsNullOrEmpty(text) || text.Contains('{'), text));
        }
    }
}
