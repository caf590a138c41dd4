/*
 * Hosts a plugin inside the agent that implements IVideoService, marked for publication to
 * unelevated callers, and lets callers raise two notifications. The constructor gets a logger from
 * the agent, and plugin start logs a banner after the base start logic. Each Raise method logs the
 * current time and hands the matching event to AsyncFireAndForget. It then returns an already
 * completed task, so callers never wait on the handlers.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Extensions;
using Torritix.Client.Framework.Enums;
using Torritix.Client.Framework.Interfaces;
using Torritix.UUE.CoreInterfaces.Video;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.UUE.CoreSubAgent.Video
{
    [Plugin(PluginId,
        PluginName,
        PluginOrderGroupType.VendorQuery,
        Version = PluginVersion)]

    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany,
        Website = PublisherWebsite,
        Support = PublisherSupport)]
    [PublishedUnelevatedInterface(typeof(IVideoService))]
    [SupportedOSPlatform("windows")]
    public class VideoServicePlugin : BaseAgentPlugin, IVideoService
    {
        /// <summary>
        /// Same GUID as the fourth entry of PluginsToPublish in Program.
        /// </summary>
        private const string PluginId = "{4A474A0C-C7AB-4663-BE5D-4A7AB0AD77E1}";
        private const string PluginName = "VideoServicePlugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginDescription = "This plugin to send the notifications from video provider to RalveZa Video";
        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://www.torritix.example";
        private const string PublisherSupport = "This plugin implements IVideoService";
        private const string PluginLogId = PluginName;
        private readonly ILog _log;

        public VideoServicePlugin(IAgent agent)
            : base(agent, PluginName)
        {
            // The logger is created in the constructor because OnPluginStarting and both Raise
            // methods use _log.
            _log = agent.CreateLogger(PluginLogId, typeof(VideoServicePlugin));
        }

        protected override void OnPluginStarting()
        {
            // The base start logic runs first, so the banner is logged only after it completes
            // without throwing.
            base.OnPluginStarting();
            _log.Info("******* Video Service Plugin starts now *******");
        }

        public event EventHandler ApplicationColorApplied;

        [ExcludeFromCodeCoverage]
        public Task RaiseApplicationColorAppliedEvent()
        {
            // The current local time as text is both logged and passed as the sender argument to
            // the handlers.
            string appliedColor = DateTime.Now.ToString();
            _log.Info($"******* {nameof(RaiseApplicationColorAppliedEvent)} called at {appliedColor}");
            // If no handler is subscribed, the null-conditional skips the call and nothing is
            // fired; the completed task is returned either way.
            ApplicationColorApplied?.AsyncFireAndForget(appliedColor, EventArgs.Empty, CancellationToken.None, null);
            return Task.CompletedTask;
        }

        public event EventHandler ReEnumerated;

        [ExcludeFromCodeCoverage]
        public Task RaiseReEnumerateEvent()
        {
            string reEnum = DateTime.Now.ToString();
            _log.Info($"******* {nameof(RaiseReEnumerateEvent)} called at {DateTime.Now}");
            // This follows the same fire-and-forget pattern as ApplicationColorApplied, with the
            // timestamp string as the sender.
            ReEnumerated?.AsyncFireAndForget(reEnum, EventArgs.Empty, CancellationToken.None, null);
            return Task.CompletedTask;
        }
    }
}
