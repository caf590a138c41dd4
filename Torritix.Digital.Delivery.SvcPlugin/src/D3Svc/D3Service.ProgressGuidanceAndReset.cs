using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Security;
using Torritix.D3.WinSvc.Controller;
using Torritix.D3.Core.Helpers;
using Torritix.D3.WinSvc.MetadataManager.Loaders;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Digital.Delivery.SvcPlugin.D3Svc
{
    public partial class D3Service : ID3Service, IFrameworkPlugin
    {
        /// <summary>
        /// A method retrieving the download progress at a given moment in time. 
        /// </summary>
        /// <param name="id">The Entitlement ID used for the download</param>
        /// <returns> the progress in percentage of the download represented on a scale of 0 to 100.</returns>
        public async Task<DownloadProgress> GetDownloadProgressAsync(Guid id)
        {
            
            _log?.Debug($"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - Entitlement ID: {id} Enter");
            return await Task.Run(async () =>
            {
                var progress = new DownloadProgress()
                {
                    Progress = 0,
                    Retries = 0,
                    FileUrl = string.Empty,
                    Id = id,
                    Status = DownloadStatus.NotStarted
                };
                try
                {
                    var downloadRecord = _repository.Where<D3.Core.Models.Download>(t => t.MessageId == id.ToString()).FirstOrDefault();
                    if (downloadRecord == null)
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - No Download record found for Entitlement ID: {id}");
                        return progress;
                    }
                    
                    _log?.Debug($"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - Entitlement ID: {id} in Status: {downloadRecord.Status} with Retries:{downloadRecord.DownloadRetries}.");

                    // Only an Error record with retries left is restarted; a record at or past
                    // MaxDownloadRetries falls to the next branch and is removed instead.
                    if (downloadRecord.Status == D3.Core.DownloadStatus.Error && downloadRecord.DownloadRetries < D3.Core.Constants.DownloadSettings.MaxDownloadRetries)
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - Entitlement ID: {id} Restarting Download.");
                        // The stored Url is cleared before the restart so a stale address is not
                        // reused; it is filled again only if a ClientApplication record exists
                        // after the new auth guid is obtained.
                        downloadRecord.Url = string.Empty;
                        // Retries is counted up front, before the auth guid request, so a request
                        // that fails still uses up one attempt. Example: with MaxDownloadRetries
                        // of 3, the calls seeing 0, 1 and 2 retries restart; the one seeing 3
                        // deletes.
                        downloadRecord.DownloadRetries++;
                        // Progress values of 5 and then 10 mark the restart steps for the client;
                        // they are written so a poll made during the auth request already sees
                        // Downloading.
                        downloadRecord.DownloadProgress = 5;
                        downloadRecord.Status = D3.Core.DownloadStatus.Downloading;
                        // This first save is needed so the raised retry count survives even if the
                        // auth guid request throws.
                        await _repository.UpdateAsync(downloadRecord);

                        if (await GetNewAuthGuidAsync(Loader, id, _repository))
                        {
                            _log?.Debug($"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - Got new downloadRecord auth guid for Entitlement ID: {id}.");
                            downloadRecord.DFUpdated = false;
                            downloadRecord.DownloadProgress = 10;
                            downloadRecord.Status = D3.Core.DownloadStatus.Downloading;
                            var applicationRecord = (await _repository.SelectAsync<D3.Core.Models.ClientApplication>()).FirstOrDefault(t => t.MessageId == id);
                            if (applicationRecord != null)
                            {
                                _log?.Debug($"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - Updating Download record with new downloadRecord auth guid for Entitlement ID: {id}.");
                                downloadRecord.Url = applicationRecord.DownloadFileUrl;
                            }
                            await _repository.UpdateAsync(downloadRecord);
                            // Cancellation is checked only after the record is saved, so a
                            // cancelled call still leaves a consistent Downloading record; the
                            // OperationCanceledException is swallowed below and the progress built
                            // so far is still returned.
                            _cancellationToken.ThrowIfCancellationRequested();
                            await DownloadFileAsync(id, Loader, _repository);
                        }
                        else
                        {
                            // Without a new auth guid the download is put back to Error with
                            // progress 0, and the matching application is marked Failed so the
                            // client stops waiting on it.
                            downloadRecord.Status = D3.Core.DownloadStatus.Error;
                            downloadRecord.DownloadProgress = 0;
                            await _repository.UpdateAsync(downloadRecord);
                            var applicationRecord = (await _repository.SelectAsync<D3.Core.Models.ClientApplication>()).FirstOrDefault(t => t.MessageId == id);
                            if (applicationRecord != null)
                            {
                                applicationRecord.ApplicationStatus = D3.Core.ClientApplicationStatus.Failed;
                                _log?.Debug($"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - Updating Application Record to Status: {applicationRecord.ApplicationStatus} for Entitlement ID: {id}.");
                                await _repository.UpdateAsync(applicationRecord);
                            }
                            _log?.Error($"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - Didn't get new downloadRecord auth GUID for Entitlement ID: {id}. Setting Download record status to {downloadRecord.Status}.");

                        }
                    }
                    else if (downloadRecord.Status == D3.Core.DownloadStatus.Error && downloadRecord.DownloadRetries >= D3.Core.Constants.DownloadSettings.MaxDownloadRetries)
                    {
                        // LocalLocation is a file path; its parent folder is what gets deleted,
                        // and only when it exists.
                        if (Directory.Exists(Path.GetDirectoryName(downloadRecord.LocalLocation)))
                        {
                            SecurePathHelper.SafeDeleteDirectory(Path.GetDirectoryName(downloadRecord.LocalLocation));
                        }

                        _repository.Delete(downloadRecord);

                        // Deleting download record does not update the applcation to Failed status for Application Tab.
                        // Need to Update this separately
                        var applicationRecords = _repository.SelectAsync<D3.Core.Models.ClientApplication>().ConfigureAwait(false).GetAwaiter().GetResult();
                        if (applicationRecords != null)
                        {
                            // Download.MessageId is a string while ClientApplication.MessageId is
                            // a Guid, so the Guid is turned into a string for the comparison.
                            var applicationRecord = applicationRecords.FirstOrDefault(t => t.MessageId.ToString() == downloadRecord.MessageId);
                            if (applicationRecord != null)
                            {
                                applicationRecord.ApplicationStatus = D3.Core.ClientApplicationStatus.Failed;
                                await _repository.UpdateAsync(applicationRecord).ConfigureAwait(false);
                            }
                        }
                    }

                    //update progress info
                    progress.Progress = downloadRecord.DownloadProgress;
                    progress.Retries = downloadRecord.DownloadRetries;

                    // This maps the core download status onto the client's enum. Error and
                    // AuthError both become Failure. Any status not listed keeps the NotStarted
                    // default set at the top.
                    switch (downloadRecord.Status)
                    {
                        case D3.Core.DownloadStatus.Done:
                            progress.Status = DownloadStatus.Done;
                            break;
                        case D3.Core.DownloadStatus.Error:
                        case D3.Core.DownloadStatus.AuthError:
                            progress.Status = DownloadStatus.Failure;
                            break;
                        case D3.Core.DownloadStatus.InProgress:
                            progress.Status = DownloadStatus.InProgress;
                            break;
                        case D3.Core.DownloadStatus.Downloading:
                            progress.Status = DownloadStatus.Downloading;
                            break;
                        case D3.Core.DownloadStatus.Paused:
                            progress.Status = DownloadStatus.Paused;
                            break;
                        case D3.Core.DownloadStatus.Cancelled:
                            progress.Status = DownloadStatus.Canceled;
                            break;
                        case D3.Core.DownloadStatus.NotStarted:
                            progress.Status = DownloadStatus.NotStarted;
                            break;
                        case D3.Core.DownloadStatus.Completed:
                            progress.Status = DownloadStatus.Completed;
                            break;
                    }
                    progress.FileUrl = downloadRecord.Url;
                }
                catch (SecurityException)
                {
                    // Compromised 
                }
                catch (OperationCanceledException)
                {
                    //do nothing
                }
                catch (Exception err)
                {
                    _log?.Error(err, $"{nameof(D3Service)} - {nameof(GetDownloadProgressAsync)} - UICommandError {err.Message} ErrCode: UICMD-102");
                    // When _repository is null, the null-conditional yields a null Task and
                    // awaiting it throws a NullReferenceException from inside this catch.
                    await _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = D3.Core.ErrorType.Execution,
                        Severity = D3.Core.ErrorSeverity.Error,
                        Source = err.Source,
                        Code = "UICMD-102",
                        Description = err.Message,
                        Exception = err.ToString()
                    });
                }

                return progress;
            }, _cancellationToken);
        }

#if D3SERVICE_REPEATED_MEMBERS // a second version of StartInstallAsync; the fuller one in D3Service.ResumeCancelAndInstall.cs is built
        /// <summary>
        /// trigger an installation of a downloaded file.
        /// </summary>
        /// <param name="id">The Entitlement ID used to start an installation</param>
        /// <returns> A task representing asyncronous completion of an opperation</returns>
        public async Task StartInstallAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(StartInstallAsync)} - Entitlement ID: {id} Enter");

            await Task.Run(async () =>
            {
                _log?.Debug($"{nameof(D3Service)} - {nameof(StartInstallAsync)} - Update install status for Entitlement ID: {id}");
                try
                {
                    Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPlugin", "Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPluginStatusTask", false);
                }
                catch (Exception err)
                {
                    _log?.Error(err, $"{nameof(D3Service)} - {nameof(StartInstallAsync)} - UICommandError {err.Message} ErrCode: UICMD-103");

                    await _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = D3.Core.ErrorType.Execution,
                        Severity = D3.Core.ErrorSeverity.Error,
                        Source = err.Source,
                        Code = "UICMD-103",
                        Description = err.Message,
                        Exception = err.ToString()
                    });
                }
            }, _cancellationToken);

            _log?.Debug($"{nameof(D3Service)} - {nameof(StartInstallAsync)} - Update install status for Entitlement ID: {id}");
            try
            {
                Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPlugin", "Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPluginStatusTask", false);
            }
            catch (Exception err)
            {
                _log?.Error(err, $"{nameof(D3Service)} - {nameof(StartInstallAsync)} - UICommandError {err.Message} ErrCode: UICMD-103");

                await _repository?.InsertAsync(new D3.Core.Models.Error
                {
                    Type = D3.Core.ErrorType.Execution,
                    Severity = D3.Core.ErrorSeverity.Error,
                    Source = err.Source,
                    Code = "UICMD-103",
                    Description = err.Message,
                    Exception = err.ToString()
                });
            }

            _log?.Debug($"{nameof(D3Service)} - {nameof(StartInstallAsync)} - Entitlement ID: {id} Exit");
        }
#endif

#if D3SERVICE_REPEATED_MEMBERS // a second version of ResetInstallStatusToPendingAsync; the fuller one in D3Service.InstallStatusResets.cs is built
        /// <summary>
        /// trigger a reset of the install status to Pending so the install can be re-run 
        /// if it is currently stuck in progress
        /// </summary>
        /// <param name="id">The Entitlement ID used to reset the installa progress status</param>
        /// <returns> A task representing asyncronous completion of an opperation</returns>
        public async Task ResetInstallStatusToPendingAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(ResetInstallStatusToPendingAsync)} - Entitlement ID: {id} Enter");

            await Task.Run(async () =>
            {
                _log?.Debug($"{nameof(D3Service)} - {nameof(ResetInstallStatusToPendingAsync)} - Resetting install status to Install Pending for Entitlement ID: {id}.");
                var installRecord = _repository.Where<D3.Core.Models.Install>(t => t.MessageId == id.ToString()).FirstOrDefault();
                if (installRecord != null)
                {
                    installRecord.InstallProgress = 0;
                    installRecord.Status = D3.Core.InstallStatus.NotStarted;
                    await _repository.UpdateAsync(installRecord);
                }

            }, _cancellationToken);

            _log?.Debug($"{nameof(D3Service)} - {nameof(ResetInstallStatusToPendingAsync)} - Entitlement ID: {id} Exit");
        }
#endif

#if D3SERVICE_REPEATED_MEMBERS // a second version of ResetDownloadAndInstallStatusToPendingAsync; the fuller one in D3Service.InstallStatusResets.cs is built
        /// <summary>
        /// A method to trigger a reset of  the Download and Install Status records to pending 
        /// if ReinstallApp was triggered in the UI.
        /// </summary>
        /// <param name="id">The Entitlement ID used to reset the installa progress status</param>
        /// <returns> A task representing asyncronous completion of an opperation</returns>
        public async Task ResetDownloadAndInstallStatusToPendingAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(ResetDownloadAndInstallStatusToPendingAsync)} - Entitlement ID: {id} Enter");
            await Task.Run(async () =>
            {
                try
                {
                    await ResetDownloadAndInstallRecordsForReadyForDownloadAsync(id);
                }
                catch (OperationCanceledException)
                {
                    //do nothing
                }
                catch (Exception err)
                {
                    _log?.Error(err, $"{nameof(D3Service)} - {nameof(ResetDownloadAndInstallStatusToPendingAsync)} - UICommandError {err.Message} ErrCode: UICMD-117");
                    await _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = D3.Core.ErrorType.Execution,
                        Severity = D3.Core.ErrorSeverity.Error,
                        Source = err.Source,
                        Code = "UICMD-117",
                        Description = err.Message,
                        Exception = err.ToString()
                    });
                }
            }, _cancellationToken);
            _log?.Debug($"{nameof(D3Service)} - {nameof(ResetDownloadAndInstallStatusToPendingAsync)} - Entitlement ID: {id} Exit");
        }
#endif

        /// <summary>
        /// The download goes back to Downloading rather than NotStarted, with retries and progress
        /// set to 0 so the retry budget starts over. The install goes to NotStarted. Either record
        /// may be missing; the one that exists is still reset. Returns the id unchanged.
        /// </summary>
        private async Task<Guid> ResetDownloadAndInstallRecordsForReadyForDownloadAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(ResetDownloadAndInstallRecordsForReadyForDownloadAsync)} - Resetting downoad status to Download Pending for Entitlement ID: {id}.");
            var downloadRecord = _repository.Where<D3.Core.Models.Download>(t => t.MessageId == id.ToString()).FirstOrDefault();
            if (downloadRecord != null)
            {
                downloadRecord.DownloadRetries = 0;
                downloadRecord.DownloadProgress = 0;
                downloadRecord.Status = D3.Core.DownloadStatus.Downloading;
                await _repository.UpdateAsync(downloadRecord);
            }
            var installRecord = _repository.Where<D3.Core.Models.Install>(t => t.MessageId == id.ToString()).FirstOrDefault();
            if (installRecord != null)
            {
                installRecord.InstallProgress = 0;
                installRecord.Status = D3.Core.InstallStatus.NotStarted;
                await _repository.UpdateAsync(installRecord);
            }
            return id;
        }

#if D3SERVICE_REPEATED_MEMBERS // a second version of DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync; the fuller one in D3Service.InstallStatusResets.cs is built
        /// <summary>
        /// Sets the install status to pending if an install is detected and the status was set to complete.
        /// Allows the install to be triggered.
        /// Also sets the appstatus to ready_for_install if the download is done so the appstatus is correct. 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<bool> DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - Entitlement ID: {id} Enter");
            return await Task.Run(async () =>
            {
                var installStateOutput = false;
                try
                {
                    var installRecord = _repository.Where<D3.Core.Models.Install>(t => t.MessageId == id.ToString()).FirstOrDefault();
                    if (installRecord == null || installRecord.Status == Torritix.D3.Core.InstallStatus.InProgress)
                    {
                        return installStateOutput;
                    }

                    installStateOutput = new DInstaller.InstallChecker(_repository).DetectExistingInstall(id);
                    _log?.Debug($"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - Checker returned {installStateOutput}");
                    if (installStateOutput)
                    {
                        await new DInstaller.InstallerManager(_repository).AttemptInstall(id, installRecord, Loader);
                    }
                }
                catch (OperationCanceledException)
                {
                    //do nothing
                }
                catch (Exception err)
                {
                    _log?.Error(err, $"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - UICommandError {err.Message} ErrCode: UICMD-118");
                    await _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = D3.Core.ErrorType.Execution,
                        Severity = D3.Core.ErrorSeverity.Error,
                        Source = err.Source,
                        Code = "UICMD-118",
                        Description = err.Message,
                        Exception = err.ToString()
                    });
                }

                return installStateOutput;
            }, _cancellationToken);
        }
#endif

#if D3SERVICE_REPEATED_MEMBERS // a second version of GetInstallProgressAsync; the fuller one in D3Service.InstallProgressAndTelemetry.cs is built
        /// <summary>
        /// A method retrieving the install progress at a given moment in time. 
        /// </summary>
        /// <param name="id">The Entitlement ID used for the install</param>
        /// <returns> the progress in percentage and status state of the install avaliable</returns>
        public async Task<InstallProgress> GetInstallProgressAsync(Guid id)
        {
            
            _log?.Debug($"{nameof(D3Service)} - {nameof(GetInstallProgressAsync)} - Entitlement ID: {id} Enter");
            return await Task.Run(async () =>
            {
                var progress = new InstallProgress()
                {
                    Progress = 0,
                    Retries = 0,
                    Status = InstallStatus.NotStarted,
                    Id = id
                };

                var installRecord = _repository.Where<D3.Core.Models.Install>(t => t.MessageId == id.ToString()).FirstOrDefault();
                if (installRecord == null)
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(GetInstallProgressAsync)} - No Install record found for Entitlement ID: {id}");
                    return progress;
                }
                
                _log?.Debug($"{nameof(D3Service)} - {nameof(GetInstallProgressAsync)} - Got install record for Entitlement ID: {id} in Status: {installRecord.Status}");

                
                progress.Progress = installRecord.InstallProgress;
                progress.Retries = installRecord.InstallRetries;
                switch (installRecord.Status)
                {
                    case D3.Core.InstallStatus.Error:
                        progress.Status = InstallStatus.Failure;
                        break;
                    case D3.Core.InstallStatus.InstallChecker:
                        progress.Status = InstallStatus.InstallChecker;
                        break;
                    case D3.Core.InstallStatus.RebootSuccess:
                        progress.Status = InstallStatus.RebootSuccess;
                        break;
                    case D3.Core.InstallStatus.InProgress:
                        progress.Status = InstallStatus.InProgress;
                        break;
                    case D3.Core.InstallStatus.NotStarted:
                        progress.Status = InstallStatus.NotStarted;
                        break;
                    case D3.Core.InstallStatus.Completed:
                        progress.Status = InstallStatus.Completed;
                        break;
                    case D3.Core.InstallStatus.RebootRequired:
                        progress.Status = InstallStatus.RebootRequired;
                        break;
                    case D3.Core.InstallStatus.RebootFailure:
                        progress.Status = InstallStatus.RebootFailure;
                        break;
                }
                return progress;

            }, _cancellationToken);
        }
#endif

        /// <summary>
        /// A method retrieving Guidance information associated with the app at a given moment in time. 
        /// </summary>
        /// <returns> The Guidance object of the app</returns>
        public async Task<Guidance> GetGuidanceAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(GetGuidanceAsync)} - Entitlement ID: {id} Enter");
            var guidance = await Task.Run(() =>
            {
                var data = new Guidance();
                try
                {
                    var reader = DependencyInjector.GetDependency<Torritix.D3.WinSvc.Controller.CustomDbReaders.IGuidanceReader>();
                    var guidanceMessage = reader.GetGuidanceForMessageId(id);
                    data = new Guidance
                    {
                        Id = id,
                        AppTitle = guidanceMessage.AppTitle,
                        AppIcon = guidanceMessage.AppIcon,
                        LinkUrl = guidanceMessage.LinkUrl,
                        PageTitle = guidanceMessage.PageTitle,
                        StepsListTitle = guidanceMessage.StepsListTitle,
                        LicenseKey = guidanceMessage.LicenseKey,
                        StepGroups = new List<GuidanceStepGroup>()
                    };

                    foreach (var messageStepGroup in guidanceMessage.StepGroups)
                    {
                        var dataStepGroup = new GuidanceStepGroup
                        {
                            Description = messageStepGroup.Description,
                            Steps = new List<GuidanceStep>()
                        };
                        foreach (var messageStep in messageStepGroup.Steps)
                        {
                            var dataStep = new GuidanceStep
                            {
                                Text = messageStep.Text
                            };
                            dataStepGroup.Steps.Add(dataStep);
                        }
                        data.StepGroups.Add(dataStepGroup);
                    }
                }
                catch (OperationCanceledException)
                {
                    //do nothing
                }
                catch (Exception err)
                {
                    _log?.Error(err, $"{nameof(D3Service)} - {nameof(GetGuidanceAsync)} - UICommandError {err.Message} ErrCode: UICMD-119");
                    // This uses the synchronous Insert because the task lambda is not async.
                    _repository?.Insert(new D3.Core.Models.Error
                    {
                        Type = D3.Core.ErrorType.Execution,
                        Severity = D3.Core.ErrorSeverity.Error,
                        Source = err.Source,
                        Code = "UICMD-119",
                        Description = err.Message,
                        Exception = err.ToString()
                    });
                }

                return data;
            }, _cancellationToken);
            _log?.Debug($"{nameof(D3Service)} - {nameof(GetGuidanceAsync)} - Entitlement ID: {id} Exit");
            return guidance;
        }

        /// <summary>
        /// A method to open an app instructions link
        /// </summary>
        /// <returns> No value</returns>
        public async Task OpenGuidanceTargetAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(OpenGuidanceTargetAsync)} - Entitlement ID: {id} Enter");
            await Task.Run(() =>
            {
                _log?.Debug($"{nameof(D3Service)} - {nameof(OpenGuidanceTargetAsync)} - Entitlement ID: {id} Task Enter");
                try
                {
                    // A cancellation that arrives before the task starts running is turned into a
                    // quiet exit by the catch below.
                    _cancellationToken.ThrowIfCancellationRequested();
                    var reader = DependencyInjector.GetDependency<Torritix.D3.WinSvc.Controller.CustomDbReaders.IGuidanceReader>();
                    if (reader == null)
                    {
                        _log?.Error($"{nameof(D3Service)} - {nameof(OpenGuidanceTargetAsync)} - Entitlement ID: {id} Unable to resolve guidance reader");
                        return;
                    }
                    var processLauncher = DependencyInjector.GetDependency<Torritix.D3.Core.Helpers.ILaunchProcessAsUserHelper>();
                    if (processLauncher != null)
                    {
                        var processPath = reader.GetGuidanceTargetApplicationForMessageId(id);
                        try
                        {
                            processLauncher.LaunchProcessAsCurrentUser(processPath, _log);
                        }
                        catch (Exception err)
                        {
                            _log?.Error(err, $"{nameof(D3Service)} - {nameof(OpenGuidanceTargetAsync)} - Entitlement ID: {id} Unable to launch process: {processPath} with exception: {err.Message}");
                        }
                    }
                    else
                    {
                        _log?.Error($"{nameof(D3Service)} - {nameof(OpenGuidanceTargetAsync)} - Entitlement ID: {id} Unable to resolve process launcher");
                    }
                }
                catch (OperationCanceledException)
                {
                    //do nothing
                }
                catch (Exception err)
                {
                    _log?.Error(err, $"{nameof(D3Service)} - {nameof(OpenGuidanceTargetAsync)} - UICommandError {err.Message} ErrCode: UICMD-121");
                    _repository?.Insert(new D3.Core.Models.Error
                    {
                        Type = D3.Core.ErrorType.Execution,
                        Severity = D3.Core.ErrorSeverity.Error,
                        Source = err.Source,
                        Code = "UICMD-121",
                        Description = err.Message,
                        Exception = err.ToString()
                    });
                }
                finally
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(OpenGuidanceTargetAsync)} - Entitlement ID: {id} Task Exit");
                }

            }, _cancellationToken);
            _log?.Debug($"{nameof(D3Service)} - {nameof(OpenGuidanceTargetAsync)} - Entitlement ID: {id} Exit");
        }

        /// <summary>
        /// A method to reset/Clear all the C4C records so a full sync can be triggered
        /// </summary>
        public async Task ResetAsync()
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(ResetAsync)} - Enter");
            await Task.Run(async () =>
            {
                try
                {
                    if (_serviceInitialized)
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(ResetAsync)} - Deleting Entitlement Records");
                        await DeleteEntitlementRecordsAndCleanUpDownloadsAsync();

                        _log?.Debug($"{nameof(D3Service)} - {nameof(ResetAsync)} - Setting registry entries to force SWA sync");
                        // These three values force an entitlement check and mark the guidance
                        // check as not yet done, so the sync that follows runs again.
                        RegistryHelper.SaveSetting<int>(D3.Core.RegistrySettings.SWAForceEntitlementCheck, 1);
                        RegistryHelper.SaveSetting<int>(D3.Core.RegistrySettings.SWAGuidanceCheckComplete, 0);
                        RegistryHelper?.SaveSetting<int>(D3.Core.RegistrySettings.EntitlementCheckComplete, 1);

                        _log?.Debug($"{nameof(D3Service)} - {nameof(ResetAsync)} - Running Entitlement Queries");
                        RunEntitlementQueryTasks();
                    }
                }
                catch (OperationCanceledException)
                {
                    //do nothing
                }
                catch (Exception err)
                {
                    _log?.Error(err, $"{nameof(D3Service)} - {nameof(ResetAsync)} - UICommandError {err.Message} ErrCode: UICMD-122");
                    await _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = D3.Core.ErrorType.Execution,
                        Severity = D3.Core.ErrorSeverity.Error,
                        Source = err.Source,
                        Code = "UICMD-122",
                        Description = err.Message,
                        Exception = err.ToString()
                    });
                }
                return;
            }, _cancellationToken);

            _log?.Debug($"{nameof(D3Service)} - {nameof(ResetAsync)} - Exit");
        }

        /// <summary>
        /// Only the arguments that are given are written. When no ClientApplication has this id,
        /// clientApp is null and the assignment or UpdateAsync fails.
        /// </summary>
        public async Task UpdateClientApplicationStatusAsync(Guid id, D3.Core.ClientApplicationStatus? status = null, D3.Core.ClientApplicationAutoDownloadStatus? autoDownloadStatus = null)
        {
            var clientApp = (await _repository.SelectAsync<D3.Core.Models.ClientApplication>()).FirstOrDefault(t => t.MessageId == id);
            if (status.HasValue)
            {
                clientApp.ApplicationStatus = status.Value;
            }
            if (autoDownloadStatus.HasValue)
            {
                clientApp.AutoDownloadStatus = autoDownloadStatus.Value;
            }
            await _repository.UpdateAsync(clientApp);
        }

        /// <summary>
        /// Polls every 250 ms until the application reaches Ready_For_Download and a download
        /// record exists. The wait is capped at 10 minutes or the caller's token, whichever comes
        /// first. Returns null on timeout or cancellation, or once the status is Failed or higher.
        /// This relies on the ClientApplicationStatus values being ordered.
        /// </summary>
        public async Task<D3.Core.Models.Download> WaitForDownloadRecordReadyAsync(Guid id, CancellationToken cancellationToken)
        {
            var ttlTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(10));
            var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(ttlTokenSource.Token, cancellationToken);
            var token = linkedToken.Token;
            
            while (!token.IsCancellationRequested)
            {
                var status = (await _repository.SelectAsync<D3.Core.Models.ClientApplication>().ConfigureAwait(false)).FirstOrDefault(r => r.MessageId == id);
                if (status != null)
                {
                    // This check comes before the Failed check, so a status of Failed or higher
                    // that also passes Ready_For_Download still returns the download record if one
                    // exists.
                    if (status.ApplicationStatus >= D3.Core.ClientApplicationStatus.Ready_For_Download)
                    {
                        var downloadRecord = _repository.Where<D3.Core.Models.Download>(t => t.MessageId == id.ToString()).FirstOrDefault();
                        if (downloadRecord != null)
                        {
                            //null will cause a failure later on so make it empty so the next step of processing may proceed.
                            if (downloadRecord.Url == null)
                            {
                                downloadRecord.Url = string.Empty;
                            }
                            return downloadRecord;
                        }
                    }

                    if (status.ApplicationStatus >= D3.Core.ClientApplicationStatus.Failed)
                    {
                        break;
                    }
                }
                // The service-wide token throws here, while the linked token only ends the loop;
                // so the two kinds of cancellation behave differently for the caller.
                Thread.Sleep(250);
                _cancellationToken.ThrowIfCancellationRequested();
            }

            return null;
        }

        /// <summary>
        /// Each application's download folder is deleted before its record, and a folder that
        /// cannot be deleted does not stop the record from going. Records are deleted one at a time
        /// with no transaction, so an exception partway through leaves the later tables untouched.
        /// </summary>
        private async Task DeleteEntitlementRecordsAndCleanUpDownloadsAsync()
        {
            try
            {
                var clientApplicationRecords = await _repository.SelectAsync<D3.Core.Models.ClientApplication>();
                foreach (var app in clientApplicationRecords)
                {
                    try
                    {
                        SecurePathHelper.SafeDeleteDirectory(Path.Combine(D3.Core.Constants.File.DownloadsPath, app.Name));
                    }
                    catch (Exception)
                    {
                        //do nothing
                    }
                    _repository.Delete(app);
                }

                var downloadRecords = await _repository.SelectAsync<D3.Core.Models.Download>();
                foreach (var download in downloadRecords)
                {

                    _repository.Delete(download);
                }

                var installRecords = await _repository.SelectAsync<D3.Core.Models.Install>();
                foreach (var install in installRecords)
                {
                    _repository.Delete(install);
                }

                var appGuidance = await _repository.SelectAsync<D3.Core.Models.ClientApplicationGuidance>();
                foreach (var guidance in appGuidance)
                {
                    _repository.Delete(guidance);
                }

                var appGuidanceStepGroups = await _repository.SelectAsync<D3.Core.Models.ClientApplicationGuidanceStepGroup>();
                foreach (var stepGroup in appGuidanceStepGroups)
                {
                    _repository.Delete(stepGroup);
                }

                var appGuidanceSteps = await _repository.SelectAsync<D3.Core.Models.ClientApplicationGuidanceStep>();
                foreach (var step in appGuidanceSteps)
                {
                    _repository.Delete(step);
                }
            }
            catch (SecurityException)
            {
                // Compromised                                    
            }
            catch (OperationCanceledException)
            {
                //do nothing
            }
            catch (Exception err)
            {
                _log?.Error(err, $"{nameof(D3Service)} - {nameof(DeleteEntitlementRecordsAndCleanUpDownloadsAsync)} - UICommandError {err.Message} ErrCode: UICMD-124");
                await _repository?.InsertAsync(new D3.Core.Models.Error
                {
                    Type = D3.Core.ErrorType.Execution,
                    Severity = D3.Core.ErrorSeverity.Error,
                    Source = err.Source,
                    Code = "UICMD-124",
                    Description = err.Message,
                    Exception = err.ToString()
                });
            }
        }

        /// <summary>
        /// ExecuteGuidancePluginTask runs before ExecuteCirrusPluginTask, and both are skipped when
        /// the service is not initialized.
        /// </summary>
        private void RunEntitlementQueryTasks()
        {
            if (_serviceInitialized)
            {
                _log?.Debug($"{nameof(D3Service)} - {nameof(RunEntitlementQueryTasks)} - Running SyncExecute SAPluginTask");
                ExecuteGuidancePluginTask();
                ExecuteCirrusPluginTask();
            }
        }

        public Task<bool> GetIsServiceInitializedAsync()
        {
            return Task.FromResult<bool>(_serviceInitialized);
        }

#if D3SERVICE_REPEATED_MEMBERS // a second version of SetInstallStatusToInstallPausedAsync; the fuller one in D3Service.InstallProgressAndTelemetry.cs is built
        /// <summary>
        /// Sets the install status to install paused
        /// </summary>
        /// <param name="id">The Entitlement ID used to update the install progress status</param>
        /// <returns> A task representing asyncronous completion of an opperation</returns>
        public async Task SetInstallStatusToInstallPausedAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(SetInstallStatusToInstallPausedAsync)} - Entitlement ID: {id} Enter");

            await Task.Run(async () =>
            {
                _log?.Debug($"{nameof(D3Service)} - {nameof(SetInstallStatusToInstallPausedAsync)} - Resetting install status to Install Paused for Entitlement ID: {id}.");
                var installRecord = _repository.Where<D3.Core.Models.Install>(t => t.MessageId == id.ToString()).FirstOrDefault();
                if (installRecord != null)
                {
                    installRecord.InstallProgress = 0;
                    installRecord.Status = D3.Core.InstallStatus.InstallPaused;
                    await _repository.UpdateAsync(installRecord);
                }

            }, _cancellationToken);

            _log?.Debug($"{nameof(D3Service)} - {nameof(SetInstallStatusToInstallPausedAsync)} - Entitlement ID: {id} Exit");
        }
#endif

#if D3SERVICE_REPEATED_MEMBERS // a second version of SendNotificationETelemetryventAsync; the fuller one in D3Service.InstallProgressAndTelemetry.cs is built
        /// <summary>
        /// Sends notification e-telemetry
        /// </summary>
        /// <param name="notificationType"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public async Task SendNotificationETelemetryventAsync(string notificationType, string action)
        {
            await Task.Run(() =>
            {
                D3.Telemetry.ETelemetry.SendSWAUXNotificationActionEvt(notificationType, action, 0);
            });
        }
#endif
    }
}
