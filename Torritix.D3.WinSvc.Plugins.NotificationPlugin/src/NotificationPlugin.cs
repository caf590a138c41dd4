using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core.Common;
using Torritix.D3.Repository;
using Torritix.D3.Core.Models;

namespace Torritix.D3.WinSvc.Plugins.NotificationPlugin
{
    [Export(typeof(Plugin))]
    public sealed class NotificationPlugin : Plugin
    {
        [ImportingConstructor]
        public NotificationPlugin(IClientDataRepository repository, ILog log) : base(repository, log)
        {
            // The constructor builds the task by hand instead of having it composed, and gives it
            // the same repository and log.
            Tasks = new List<PluginTask>
            {
                new NotificationPluginTask(repository, log)
            };
        }
    }

    public sealed class NotificationPluginTask : PluginTask
    {
        [ImportingConstructor]
        public NotificationPluginTask(IClientDataRepository repository, ILog log) : base(repository, log)
        {
        }

        protected override async Task<RulesetResult> ExecuteTask(PluginContext context = null)
        {
            // The outcome is that of ArchiveNotifications: Fail when the archive run failed.
            var result = new RulesetResult { Outcome = RuleOutcomes.Pass };

            //Perform Notification Archive
            result = await ArchiveNotifications();

            return result;
        }

        public async Task<RulesetResult> ArchiveNotifications()
        {
            var result = new RulesetResult { Outcome = RuleOutcomes.Pass };
            // A failure is logged and returned as Fail; one failed update stops the remaining
            // records, which stay unarchived for the next run.
            try
            {
                Log?.Info("NotificationPluginTask - ExecuteTask - Notification Plugin Starting ArchiveNotifications");

                //Get all displayed notifications
                var localNotificationsList = (await Repository.SelectAsync<Notification>()).Where(n => n.DisplayedOn != null && n.IsDeleted != true).AsEnumerable();

                // Records with a null DisplayedOn are never touched here. Records already archived
                // are skipped, so their DeleteDate is kept.
                foreach (var record in localNotificationsList)
                {
                    //update notification so that it will be archived
                    record.DeleteDate = DateTime.Now;
                    record.IsDeleted = true;

                    //Update the database
                    await Repository.UpdateAsync<Notification>(record).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log?.Error(e, "NotificationPluginTask - ArchiveNotifications - Notification archive failed");
                result.Outcome = RuleOutcomes.Fail;
            }
            return result;
        }
    }
}
