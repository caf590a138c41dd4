/*
 * Stores a list of guidance entries as local database records, so each becomes a client
 * application with guidance steps and a notification. For each entry not already stored under the
 * same name, it first fetches the icon into the downloads folder. It then inserts a message, a
 * client application, the guidance with its step groups and a notification, all linked by one new
 * message id. The icon step can rewrite the entry's icon field to a local path, and the later
 * inserts read that field, so it must run first. A failure for one entry is logged and stored as
 * an error record without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Security;
using Torritix.D3.Core;
using Torritix.D3.Core.Constants;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;
using Torritix.D3.WinSvc.Controller;
using Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI;
using File = Torritix.D3.Core.Constants.File;

namespace Torritix.D3.WinSvc.Plugins.SAPlugin.Repository
{
    [Export(typeof(IRepositoryUpdate))]
    [Export(typeof(RepositoryUpdate))]
    public class RepositoryUpdate : IRepositoryUpdate
    {
        private readonly IClientDataRepository _repository;
        private readonly ILog _log;
        private readonly IPlatinumEventSender _platinumEventSender;

        [ImportingConstructor]
        public RepositoryUpdate(
            IClientDataRepository repository,
            ILog log,
            IPlatinumEventSender platinumEventSender)
        {
            _repository = repository;
            _log = log;
            _platinumEventSender = platinumEventSender;
        }

        public async Task AddNewRecords(GuidanceListJson guidanceListJson, string locale)
        {
            // guidanceInstances must not be null: the loop sits outside the try, so a null list
            // throws to the caller.
            foreach (GuidanceJson guidance in guidanceListJson.guidanceInstances)
            {
                // All client applications are read again for each entry, so one inserted earlier
                // in the same call counts: entries named "Alpha" and then "alpha" yield records
                // only for the first.
                var existingGuidance = (await _repository
                        .SelectAsync<ClientApplication>()
                        .ConfigureAwait(false))
                    .FirstOrDefault(ca => ca.Name.Equals(guidance.name, StringComparison.OrdinalIgnoreCase));

                if (existingGuidance == null)
                {
                    try
                    {
                        // The same id links the message, application, guidance and notification
                        // rows.
                        var messageId = Guid.NewGuid();

                        await DownloadIcon(guidance);
                        if (!await AddNewMessageRecord(messageId, guidance))
                        {
                            break;
                        }

                        await AddNewCaRecord(messageId, guidance);
                        await AddNewGuidance(messageId, guidance);
                        await AddNewNotificationRecord(messageId, guidance);
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps one bad entry from stopping the loop; rows already
                        // inserted for that entry stay in place, and the next entry is processed.
                        _log?.Error(ex,
                            "RepositoryUpdate - AddNewRecords - DBError Error adding new entitlement record. ErrCode: DBError-380");

                        await _repository?.InsertAsync(new Error
                        {
                            Type = ErrorType.ContentManagementError,
                            Severity = ErrorSeverity.Fatal,
                            Source = ex.Source,
                            Code = "DBError-380",
                            Description = ex.Message,
                            Exception = ex.ToString()
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Maps header, subHeader and goToUrl onto the guidance, copies step groups and their steps
        /// in array order into child lists, and inserts the whole graph with one call. stepGroups
        /// and each steps array must be non-null; empty arrays give empty lists.
        /// </summary>
        private async Task AddNewGuidance(Guid messageId, GuidanceJson guidanceJson)
        {
            var guidance = new ClientApplicationGuidance
            {
                MessageId = messageId,
                PageTitle = guidanceJson.header,
                HelpStepsListTitle = guidanceJson.subHeader,
                LinkUrl = guidanceJson.goToUrl,
            };

            guidance.ClientApplicationGuidanceStepGroups = new List<ClientApplicationGuidanceStepGroup>();

            foreach (var stepGroupJson in guidanceJson.stepGroups)
            {
                var stepGroup = new ClientApplicationGuidanceStepGroup
                {
                    Description = stepGroupJson.title
                };

                guidance.ClientApplicationGuidanceStepGroups.Add(stepGroup);

                stepGroup.ClientApplicationGuidanceSteps = new List<ClientApplicationGuidanceStep>();

                foreach (var stepJson in stepGroupJson.steps)
                {
                    var step = new ClientApplicationGuidanceStep
                    {
                        Text = stepJson
                    };

                    stepGroup.ClientApplicationGuidanceSteps.Add(step);
                }
            }

            await _repository.InsertAsync(guidance);
        }

        private async Task AddNewNotificationRecord(Guid messageId, GuidanceJson guidanceJson)
        {
            // NextDisplayTime is set to the current UTC time, while CreateDate uses local time.
            var notification = new Notification
            {
                DisplayedOn = null,
                NextDisplayTime = DateTime.UtcNow,
                Title = "Get Your Software!",
                Text = "Click here to get these programs:",
                AppTitle = guidanceJson.name,
                MessageId = messageId,
                CreateDate = DateTime.Now,
                DeleteDate = null,
                UpdateDate = null,
                Icon = guidanceJson.icon,
                IsDeleted = false
            };

            await _repository.InsertAsync(notification).ConfigureAwait(false);
        }

        private async Task AddNewCaRecord(Guid messageId, GuidanceJson guidanceJson)
        {
            // Name is what AddNewRecords matches on, so this insert makes a later call skip the
            // same entry. IconPath takes the icon field as DownloadIcon left it: the remote value
            // after a successful download, or a local path after a fallback.
            var clientApp = new ClientApplication
            {
                Name = guidanceJson.name,
                MessageId = messageId,
                InstallVersion = "1.0.0.0",
                ApplicationStatus = ClientApplicationStatus.DownloadCompleted, //It is pretending to be downloaded but is actually just a message to open a URL.
                CreateDate = DateTime.Now,
                DeleteDate = DateTime.Now,
                InstallDate = DateTime.Now,
                SilentCommandArgs = string.Empty,
                InteractiveCommandArgs = string.Empty,
                UpdateDate = DateTime.Now,
                DownloadFileName = "emptyWithGuidance.pkg",
                DownloadFileUrl = string.Empty,
                LocalLocation = string.Empty,
                Hash = string.Empty,
                IconPath = guidanceJson.icon,
                InstallerName = guidanceJson.goToUrl,
                IsSilentInstall = false,
                IsRebootNeeded = false,
                IsDeleted = false,
                IsInError = false,
                PendingVersion = "2.1.0.0",
                CustomScript = string.Empty,
                RegistryKey = string.Empty,
                AutoDownloadStatus = ClientApplicationAutoDownloadStatus.Unknown,
            };

            await _repository.InsertAsync(clientApp).ConfigureAwait(false);
            _log?.Info($"RepositoryUpdate - AddNewCaRecord - AddNewCaRecord - Guidance Entitlement received - Name: {clientApp.Name}");
        }

        /// <summary>
        /// Records the icon by file name as a manifest item marked as already downloaded to the
        /// downloads folder. The message starts one minute in the past and its envelope expires
        /// seven days after creation. Returns true once the insert completes; a failed insert
        /// throws instead.
        /// </summary>
        private async Task<bool> AddNewMessageRecord(Guid messageId, GuidanceJson guidanceJson)
        {
            var manifestItem = new ManifestItem
            {
                Name = "Icon",
                Value = Path.GetFileName(guidanceJson.icon),
                IsDownloaded = true,
                LocalLocation = File.DownloadsPath,
                IsManual = false,

                CreateDate = DateTime.UtcNow
            };

            var properties = new List<NeonField>();

            var message = new Message
            {
                EnvelopeId = Guid.NewGuid(),
                MessageId = messageId,
                MessageStatus = ServerMessageStatus.MessageContentProcessed,
                MessageName = guidanceJson.name,
                MessageStartDate = DateTime.UtcNow.AddMinutes(-1),

                MessagePriority = 10,
                ViewedOnDate = DateTime.UtcNow,
                MessageTemplate = MessageTemplate.EntitlementMsg,
                ManifestItems = new List<ManifestItem>() { manifestItem },
                Properties = properties,
                CreateDate = DateTime.UtcNow,
                EnvelopeStartDate = DateTime.UtcNow,
                EnvelopeExpireDate = DateTime.UtcNow.AddDays(7)
            };

            await _repository.InsertAsync(message).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Example: an icon value ending in icons/app.png is saved as app.png in the downloads
        /// folder, replacing any file of that name. A null or empty icon skips the download and
        /// points the entry at the default icon.
        /// </summary>
        private async Task DownloadIcon(GuidanceJson guidanceJson)
        {
            if (!Directory.Exists(File.DownloadsPath))
            {
                SecurePathHelper.SafeCreateDirectory(File.DownloadsPath);
            }

            if (!string.IsNullOrEmpty(guidanceJson.icon))
            {
                var fileName = System.IO.Path.GetFileName(guidanceJson.icon);
                var destinationFilePath = System.IO.Path.Combine(File.DownloadsPath, fileName);

                // After this delete, a file at the destination only remains if deletion failed;
                // HandleDownloadError then reuses that file.
                TryToCleanUpExistingFile(destinationFilePath);

                using (var client = new WebClientHelper(_log))
                {
                    try
                    {
                        await client.DownloadFileTaskAsync(guidanceJson.icon, destinationFilePath);
                    }
                    catch
                    {
                        // Any download error is swallowed here, and the caller continues with
                        // whatever icon value the fallback sets.
                        HandleDownloadError(guidanceJson, destinationFilePath);
                    }
                }
            }
            else
            {
                UseDefaultIconIfFileMissing(guidanceJson);
            }
        }

        /// <summary>
        /// If a file exists at the destination despite the failure, for example one the cleanup
        /// could not delete, the icon points to it; otherwise it points to the default icon.
        /// </summary>
        private static void HandleDownloadError(GuidanceJson guidanceJson, string destinationFilePath)
        {
            if (System.IO.File.Exists(destinationFilePath))
            {
                guidanceJson.icon = destinationFilePath;
            }
            else
            {
                UseDefaultIconIfFileMissing(guidanceJson);
            }
        }

        /// <summary>
        /// The path is built by concatenation, not Path.Combine, so DownloadsPath must end with a
        /// separator for default.png to land inside that folder. The icon field is set to that path
        /// even if the copy fails and no file exists there.
        /// </summary>
        private static void UseDefaultIconIfFileMissing(GuidanceJson guidanceJson)
        {
            // Redirect icon path to default Cirrus icon
            if (!System.IO.File.Exists($"{File.DownloadsPath}default.png"))
            {
                try
                {
                    System.IO.File.Copy(File.DefaultCirrusIcon, $"{File.DownloadsPath}default.png", true);
                }
                catch
                {
                    // Not Critical Enough to error out here... 
                }
            }

            guidanceJson.icon = $"{File.DownloadsPath}default.png";
        }

        /// <summary>
        /// Removes a stale file before the download. A SecurityException is ignored and any other
        /// error is only logged, so nothing propagates and the download is attempted either way.
        /// </summary>
        private void TryToCleanUpExistingFile(string destinationFilePath)
        {
            try
            {
                if (System.IO.File.Exists(destinationFilePath))
                {
                    SecurePathHelper.SafeDeleteFile(destinationFilePath);
                }
            }
            catch (SecurityException)
            {
                // Expected occasionally and not a problem.
            }
            catch (Exception ex)
            {
                _log.Error("CreateSecureDirectory Error: - " + ex.Message);
            }
        }
    }
}
