using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;
using Torritix.D3.WinSvc.Controller.BELVEDORPluginControl;
using File = Torritix.D3.Core.Constants.File;

namespace Torritix.D3.WinSvc.Plugins.CirrusPlugin
{
    /// <summary>
    /// Exported through MEF as a Plugin. 128 runs its two tasks by name: the entitlement check (or, with a
    /// "Download" parameter, a new download address) and the status report.
    /// </summary>
    [Export(typeof(Plugin))]
    public sealed class CirrusPlugin : Plugin
    {
        [ImportingConstructor]
        public CirrusPlugin(IClientDataRepository repository, ILog log, IServiceTagHelper serviceTagHelper,
            IRegistryHelper registryHelper, INGAPluginNotification belvedorPluginNotification) : base(repository, log)
        {
            var api = new EntitlementAPI();
            Tasks = new List<PluginTask>
            {
                new CirrusPluginTask(repository, log, api, serviceTagHelper, registryHelper, belvedorPluginNotification),
                new CirrusPluginStatusTask(repository, log, api)
            };
        }
    }

    /// <summary>
    /// Without parameters: writes each of this computer's entitlements (by its service tag) as a Message,
    /// ClientApplication and Notification, updates the applications already held, then marks the check
    /// complete. With Parameters["Download"] = entitlement id: writes a new download address for it.
    /// Failures go to PluginTask.Execute, which logs and stores them.
    /// </summary>
    public sealed class CirrusPluginTask : PluginTask
    {
        private readonly EntitlementAPI _api;
        private readonly IServiceTagHelper _serviceTagHelper;
        private readonly IRegistryHelper _registryHelper;
        private readonly INGAPluginNotification _belvedorPluginNotification;

        public CirrusPluginTask(IClientDataRepository repository, ILog log, EntitlementAPI api, IServiceTagHelper serviceTagHelper,
            IRegistryHelper registryHelper, INGAPluginNotification belvedorPluginNotification) : base(repository, log)
        {
            _api = api;
            _serviceTagHelper = serviceTagHelper;
            _registryHelper = registryHelper;
            _belvedorPluginNotification = belvedorPluginNotification;
        }

        protected override async Task<RulesetResult> ExecuteTask(PluginContext context = null)
        {
            if (context != null && context.Parameters.TryGetValue("Download", out var id))
                await RenewDownloadUrl((string)id);
            else
                await CheckEntitlements();
            return new RulesetResult { Outcome = RuleOutcomes.Passed };
        }

        private async Task CheckEntitlements()
        {
            foreach (var entitlement in await _api.GetEntitlements(_serviceTagHelper.GetServiceTag()))
            {
                var app = (await Repository.SelectAsync<ClientApplication>()).FirstOrDefault(a => a.MessageId == entitlement.entitlementId);
                if (app == null)
                {
                    app = new ClientApplication
                    {
                        MessageId = entitlement.entitlementId,
                        ApplicationStatus = ClientApplicationStatus.NotDownloaded,
                        IconPath = File.DefaultCirrusIcon,
                        CreateDate = DateTime.Now
                    };
                    await Repository.InsertAsync(new Message
                    {
                        EnvelopeId = Guid.NewGuid(),
                        MessageId = entitlement.entitlementId,
                        MessageStatus = ServerMessageStatus.MessageContentProcessed,
                        MessageName = entitlement.name,
                        MessageTemplate = MessageTemplate.EntitlementMsg,
                        MessageStartDate = DateTime.UtcNow,
                        CreateDate = DateTime.UtcNow
                    });
                    // 128 lists entitlements from their notifications; due now, as the SA plugin's are.
                    await Repository.InsertAsync(new Notification
                    {
                        MessageId = entitlement.entitlementId,
                        Title = "Get Your Software!",
                        Text = "Click here to get these programs:",
                        AppTitle = entitlement.name,
                        Icon = File.DefaultCirrusIcon,
                        NextDisplayTime = DateTime.UtcNow,
                        CreateDate = DateTime.Now
                    });
                }
                app.Name = entitlement.name;
                app.DownloadFileName = entitlement.downloadFileName;
                app.DownloadFileUrl = entitlement.downloadFileUrl;
                app.InstallerName = entitlement.installerName;
                app.SilentCommandArgs = entitlement.silentCommandArgs;
                app.InteractiveCommandArgs = entitlement.interactiveCommandArgs;
                app.IsSilentInstall = entitlement.isSilentInstall;
                app.Hash = entitlement.hash;
                app.UpdateDate = DateTime.Now;
                // Id 0 inserts, any other updates.
                await Repository.UpdateAsync(app);
                Log?.Info($"CirrusPluginTask - CheckEntitlements - Entitlement received - Name: {app.Name}");
            }
            _registryHelper.SaveSetting(RegistrySettings.EntitlementCheckComplete, 1);
            _belvedorPluginNotification.BELVEDORPluginRegistryNotification();
        }

        private async Task RenewDownloadUrl(string id)
        {
            var app = (await Repository.SelectAsync<ClientApplication>()).First(a => a.MessageId == Guid.Parse(id));
            app.DownloadFileUrl = await _api.GetNewDownloadUrl(id);
            await Repository.UpdateAsync(app);
            var download = Repository.Where<Download>(d => d.MessageId == id).FirstOrDefault();
            if (download != null)
            {
                download.Url = app.DownloadFileUrl;
                await Repository.UpdateAsync(download);
            }
        }
    }

    /// <summary>Sends each entitlement's download and install status (its Download and Install rows) to the service.</summary>
    public sealed class CirrusPluginStatusTask : PluginTask
    {
        private readonly EntitlementAPI _api;

        public CirrusPluginStatusTask(IClientDataRepository repository, ILog log, EntitlementAPI api) : base(repository, log) => _api = api;

        protected override async Task<RulesetResult> ExecuteTask(PluginContext context = null)
        {
            // The SA plugin's guidance entries are applications too, but not the service's entitlements.
            var guidance = (await Repository.SelectAsync<ClientApplicationGuidance>()).Select(g => g.MessageId).ToHashSet();
            foreach (var app in (await Repository.SelectAsync<ClientApplication>()).Where(a => !guidance.Contains(a.MessageId)))
            {
                var id = app.MessageId.ToString();
                await _api.SendStatus(id, new
                {
                    downloadStatus = Repository.Where<Download>(d => d.MessageId == id).FirstOrDefault()?.Status.ToString(),
                    installStatus = Repository.Where<Install>(i => i.MessageId == id).FirstOrDefault()?.Status.ToString()
                });
            }
            return new RulesetResult { Outcome = RuleOutcomes.Passed };
        }
    }
}
