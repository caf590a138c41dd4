using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Constants;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;
using Torritix.D3.WinSvc.Controller;
using Torritix.D3.WinSvc.MetadataManager;
using Torritix.D3.WinSvc.PluginManager;
using Torritix.Digital.Delivery.Resource;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;

namespace Torritix.Digital.Delivery.SvcPlugin.D3Svc
{
    public partial class D3Service:ID3Service,IFrameworkPlugin
    {
        public async Task StartDownloadAsync(Guid id)
        {
            _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Entitlement ID: {id} Enter");
            await Task.Run(async () =>
            {
                try
                {
                    var downloadRecord = _repository.Where<D3.Core.Models.Download>(t => t.MessageId == id.ToString()).FirstOrDefault();
                    if (downloadRecord != null)
                    {
                        _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Found existing Download record for Entitlement ID: {id}");
                        _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Getting new downloadRecord auth GUID for Entitlement ID: {id}");
                        var appToDownload = (await _repository.SelectAsync<ClientApplication>()).FirstOrDefault(t => t.MessageId == id);
                        if (appToDownload != null)
                        {
                            _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Current downloadRecord auth GUID for Entitlement ID: {id}");
                            appToDownload.DownloadFileUrl = string.Empty;
                            await _repository.UpdateAsync(appToDownload);

                            downloadRecord.Url = string.Empty;
                            downloadRecord.DownloadRetries = 0;
                            downloadRecord.DownloadProgress = 5;
                            downloadRecord.Status = DownloadStatus.InProgress;
                            await _repository.UpdateAsync(downloadRecord);

                            if (await GetNewAuthGuidAsync(Loader, id, _repository))
                            {
                                _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Got a new downloadRecord auth GUID for Entitlement ID: {id}");
                                appToDownload = (await _repository.SelectAsync<ClientApplication>()).FirstOrDefault(t => t.MessageId == id);
                                if (appToDownload != null)
                                {
                                    _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Got Client Application record with new downloadRecord auth GUID for Entitlement ID: {id}");
                                    downloadRecord.DFUpdated = false;
                                    downloadRecord.DownloadProgress = 10;
                                    downloadRecord.Status = DownloadStatus.InProgress;
                                    downloadRecord.Url = appToDownload.DownloadFileUrl;
                                    await _repository.UpdateAsync(downloadRecord);
                                    _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Starting Download for Entitlement ID: {id}");
                                    await DownloadFileAsync(id, Loader, _repository);
                                }
                            }
                            else
                            {
                                downloadRecord.Status = D3.Core.DownloadStatus.Error;
                                downloadRecord.DownloadProgress = 0;
                                await _repository.UpdateAsync(downloadRecord);
                                _log?.Error($"{ClassName} - {nameof(StartDownloadAsync)} - Didn't get new downloadRecord auth GUID for Entitlement ID: {id}. Setting Download record status to {downloadRecord.Status}.");
                            }
                        }
                        else
                        {
                            _log?.Error($"{ClassName} - {nameof(StartDownloadAsync)} - Didn't find Client Application record for Entitlement ID: {id}");
                        }
                    }
                    else
                    {
                        _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Didn't find existing Download record for Entitlement ID: {id}");
                        _cancellationToken.ThrowIfCancellationRequested();

                        _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Restarting Download for Entitlement ID: {id}");
                        await DownloadFileAsync(id, Loader, _repository);
                        var newDownloadRecord = _repository.Where<D3.Core.Models.Download>(t => t.MessageId == id.ToString()).FirstOrDefault();
                        if (newDownloadRecord != null)
                        {
                            newDownloadRecord.DownloadProgress = 0;
                            _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Updating Download record retries and progress for Entitlement ID: {id}");
                            await _repository.UpdateAsync(newDownloadRecord);
                        }
                    }

                    _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Update download status for Entitlement ID: {id}");
                    Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPlugin", "Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPluginStatusTask", false);

                    _log?.Debug($"{ClassName} - {nameof(StartDownloadAsync)} - Entitlement ID: {id} Exit");
                }
                catch (OperationCanceledException opcex)
                {
                    // here we just eat the operation canceled because the operation was canceled
                    // we don't want to report an error because it was simply canceled
                    // https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/task-cancellation
                }
                catch (Exception ex)
                {
                    _log?.Error(ex, $"{ClassName} - {nameof(StartDownloadAsync)} - UICommandError {ex.Message} ErrCode: UICMD-107");
                    await _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = ErrorType.AppDeveloperError,
                        Severity = ErrorSeverity.MinorOrPopup,
                        Source = ex.Source,
                        Code = "UICMD-107",
                        Description = ex.Message,
                        Exception = ex.ToString()
                    });
                }
            }, _cancellationToken);
        }

        private async Task<bool> GetNewAuthGuidAsync(ILoader loader, Guid id, IClientDataRepository clientDataRepository)
        {
            _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Entitlement ID: {id} Enter");
            try
            {
                var pluginContext = new PluginContext
                {
                    Parameters = new Dictionary<string, object>
                    {
                        { "Download", id.ToString() }
                    }
                };

                var download = (await clientDataRepository.SelectAsync<D3.Core.Models.Download>()).FirstOrDefault(t => t.MessageId == id.ToString());
                _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Start the CirrusPluginTask to get new downloadRecord auth GUID for Entitlement ID: {id}");
                try
                {
                    loader.SyncExecute("Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPlugin", "Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPluginTask", pluginContext, false);
                }
                catch (Exception ex)
                {
                    _log?.Error(ex, $"{ClassName} - {nameof(GetNewAuthGuidAsync)} - UICommandError {ex.Message} ErrCode: UICMD-109");
                    await _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = ErrorType.AppDeveloperError,
                        Severity = ErrorSeverity.MinorOrPopup,
                        Source = ex.Source,
                        Code = "UICMD-109",
                        Description = ex.Message,
                        Exception = ex.ToString()
                    });
                }

                _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Wait for the CirrusPluginTask to get the new downloadRecord auth GUID for Entitlement ID: {id}");

                if (download != null)
                {
                    var gotNewGuid = false;
                    var oldUrl = download.Url;
                    var counter = 4;

                    while (counter > 0 && !gotNewGuid)
                    {
                        var appToDownload = (await clientDataRepository.SelectAsync<ClientApplication>()).FirstOrDefault(t => t.MessageId == id);
                        if (appToDownload != null)
                        {
                            if (appToDownload.DownloadFileUrl != oldUrl)
                            {
                                _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Got the new downloadRecord auth GUID for Entitlement ID: {id}");
                                gotNewGuid = true;
                                break;
                            }

                            _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Hasn't received new downloadRecord auth GUID for Entitlement ID: {id}. Waiting 2 seconds and trying again. Retry count: {counter}");
                            await Task.Delay(2000);
                            counter--;
                        }
                        else
                        {
                            _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Unable to find Application record. Returning False for Entitlement ID: {id}");
                            return false;  //Unable to find Application record.
                        }
                    }
                    if (counter <= 0 && !gotNewGuid)
                    {
                        _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Retry counter 0. Returning False for Entitlement ID: {id}");
                        return false;
                    }
                }
            }
            catch (OperationCanceledException opcex)
            {
                // here we just eat the operation canceled because the operation was canceled
                // we don't want to report an error because it was simply canceled
                // https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/task-cancellation
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{ClassName} - {nameof(GetNewAuthGuidAsync)} - UICommandError {ex.Message} ErrCode: UICMD-110");
                await _repository?.InsertAsync(new D3.Core.Models.Error
                {
                    Type = ErrorType.AppDeveloperError,
                    Severity = ErrorSeverity.MinorOrPopup,
                    Source = ex.Source,
                    Code = "UICMD-110",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }

            _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Returning True for Entitlement ID: {id}");

            _log?.Debug($"{ClassName} - {nameof(GetNewAuthGuidAsync)} - Entitlement ID: {id} Exit");
            return true;
        }

        private async Task DownloadFileAsync(Guid id, ILoader loader, IClientDataRepository clientDataRepository)
        {
            _log?.Debug($"{ClassName} - {nameof(DownloadFileAsync)} - Entitlement ID: {id} Enter");
            try
            {
                var appToDownload = (await clientDataRepository.SelectAsync<ClientApplication>()).FirstOrDefault(t => t.MessageId == id);
                if (appToDownload != null)
                {
                    appToDownload.ApplicationStatus = ClientApplicationStatus.Started;
                    _log?.Debug($"{ClassName} - {nameof(DownloadFileAsync)} - Updating Client Application Status record for Entitlement ID: {id} to {appToDownload.ApplicationStatus}");
                    await clientDataRepository.UpdateAsync(appToDownload);

                    var fileName = appToDownload.DownloadFileName.Replace("{$DestinationFolder}", "");
                    if (fileName.StartsWith("\\"))
                        fileName = fileName.Remove(0, 1);

                    var localLocation = "";

                    try
                    {
                        localLocation = Path.Combine(D3.Core.Constants.File.DownloadsPath, appToDownload.Name, fileName);
                    }
                    catch(Exception ex)
                    { }

                    var pluginContext = new PluginContext
                    {
                        Parameters = new Dictionary<string, object>
                        {
                            { "MessageId", id },
                            { "LocalLocation", localLocation },
                            { "FileName", appToDownload.DownloadFileName },
                            { "Url", appToDownload.DownloadFileUrl },
                            { "DoCheckHash", false },
                            { "DoCheckTorritixSignature", false },
                        }
                    };

                    _log?.Debug($"{ClassName} - {nameof(DownloadFileAsync)} - Starting DownloadPluginTask for Entitlement ID: {id}");
                    try
                    {
                        loader.SyncExecute("Torritix.D3.WinSvc.Plugins.DownloadPlugin.DownloadPlugin", "Torritix.D3.WinSvc.Plugins.DownloadPlugin.DownloadPluginTask", pluginContext, false);
                    }
                    catch (Exception ex)
                    {
                        _log?.Error(ex, $"{ClassName} - {nameof(DownloadFileAsync)} - UICommandError {ex.Message} ErrCode: UICMD-108");
                        await _repository?.InsertAsync(new D3.Core.Models.Error
                        {
                            Type = ErrorType.AppDeveloperError,
                            Severity = ErrorSeverity.MinorOrPopup,
                            Source = ex.Source,
                            Code = "UICMD-108",
                            Description = ex.Message,
                            Exception = ex.ToString()
                        });
                    }
                }
                else
                {
                    _log?.Debug($"{ClassName} - {nameof(DownloadFileAsync)} - Did not find existing Client Application record for Entitlement ID: {id}");
                }
            }
            catch (OperationCanceledException opcex)
            {
                // here we just eat the operation canceled because the operation was canceled
                // we don't want to report an error because it was simply canceled
                // https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/task-cancellation
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{ClassName} - {nameof(DownloadFileAsync)} - UICommandError {ex.Message} ErrCode: UICMD-111");
                await _repository?.InsertAsync(new D3.Core.Models.Error
                {
                    Type = ErrorType.AppDeveloperError,
                    Severity = ErrorSeverity.MinorOrPopup,
                    Source = ex.Source,
                    Code = "UICMD-111",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }

            _log?.Debug($"{ClassName} - {nameof(DownloadFileAsync)} - Entitlement ID: {id} Exit");
        }

        public async Task PauseDownloadAsync(Guid id)
        {
            _log?.Debug($"{ClassName} - {nameof(PauseDownloadAsync)} - Entitlement ID:  {id} Enter");
            await Task.Run(() =>
            {
                try
                {
                    var clientApps = _repository.SelectAsync<ClientApplication>().ConfigureAwait(false).GetAwaiter().GetResult();
                    var appToDownload = clientApps.FirstOrDefault(t => t.MessageId == id);
                    if (appToDownload != null)
                    {
                        var pluginContext = new PluginContext
                        {
                            Parameters = new Dictionary<string, object>
                            {
                                { "MessageId", new List<Guid>{appToDownload.MessageId} }
                            }
                        };
                        _log?.Debug($"{ClassName} - {nameof(PauseDownloadAsync)} - Starting DownloadPluginPauseDownload for Entitlement ID: {id}");
                        Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.DownloadPlugin.DownloadPlugin", "Torritix.D3.WinSvc.Plugins.DownloadPlugin.DownloadPluginPauseDownloadsTask", pluginContext, false);
                        var download = _repository.Select<D3.Core.Models.Download>().FirstOrDefault(x => x.MessageId == appToDownload.MessageId.ToString());
                        if(download != null)
                        _log?.Debug($"{ClassName} - {nameof(PauseDownloadAsync)} - Download status in download record for Entitlement ID: {id}, Status: {download.Status}, Progress: {download.DownloadProgress}");
                        else
                            _log?.Debug($"{ClassName} - {nameof(PauseDownloadAsync)} - Did not find existing Download record for Entitlement ID: {id}");
                    }
                    else
                    {
                        _log?.Debug($"{ClassName} - {nameof(PauseDownloadAsync)} - Did not find existing Client Application record for Entitlement ID: {id}");
                    }
                }
                catch (OperationCanceledException opcex)
                {
                    // here we just eat the operation canceled because the operation was canceled
                    // we don't want to report an error because it was simply canceled
                    // https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/task-cancellation
                }
                catch (Exception ex)
                {
                    _log?.Error(ex, $"{ClassName} - {nameof(PauseDownloadAsync)} - UICommandError {ex.Message} ErrCode: UICMD-106");
                    _repository?.Insert(new D3.Core.Models.Error
                    {
                        Type = ErrorType.AppDeveloperError,
                        Severity = ErrorSeverity.MinorOrPopup,
                        Source = ex.Source,
                        Code = "UICMD-106",
                        Description = ex.Message,
                        Exception = ex.ToString()
                    });
                }
            }, _cancellationToken);
        }

#if D3SERVICE_REPEATED_MEMBERS // a second version of ResumeDownloadAsync; the fuller one in D3Service.ResumeCancelAndInstall.cs is built
        public async Task ResumeDownloadAsync(Guid id)
        {
            _log?.Debug($"{ClassName} - {nameof(ResumeDownloadAsync)} - Entitlement ID: {id} Enter");
            await Task.Run(async () =>
            {
                try
                {
                    var clientApps = await _repository.SelectAsync<ClientApplication>().ConfigureAwait(false);
                    var appToDownload = clientApps.FirstOrDefault(t => t.MessageId == id);
                    if (appToDownload != null)
                    {
                        var pluginContext = new PluginContext
                        {
                            Parameters = new Dictionary<string, object>
                            {
                                { "MessageId", new List<Guid> { appToDownload.MessageId } }
                            }
                        };
                        _log?.Debug($"{ClassName} - {nameof(ResumeDownloadAsync)} - Starting DownloadPluginResumeDownload for Entitlement ID: {id}");
                        Loader.SyncExecute(PluginConstants.PluginNames.DownloadPlugin, PluginConstants.TaskNames.ResumeTask, pluginContext, false);
                        var download = _repository.Select<D3.Core.Models.Download>().FirstOrDefault(x => x.MessageId == appToDownload.MessageId.ToString());
                        if (download != null)
                            _log?.Debug($"{ClassName} - {nameof(ResumeDownloadAsync)} - Download status in download record for Entitlement ID: {id}, Status: {download.Status}, Progress: {download.DownloadProgress}");
                        else
                            _log?.Debug($"{ClassName} - {nameof(ResumeDownloadAsync)} - Did not find existing Download record for Entitlement ID: {id}");
                    }
                    else
                    {
                        _log?.Debug($"{ClassName} - {nameof(ResumeDownloadAsync)} - Did not find existing Client Application record for Entitlement ID: {id}");
                    }
                }
                catch (OperationCanceledException opcex)
                {
                    // here we just eat the operation canceled because the operation was canceled
                    // we don't want to report an error because it was simply canceled
                    // https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/task-cancellation
                }
                catch (Exception ex)
                {
                    _log?.Error(ex, $"{ClassName} - {nameof(ResumeDownloadAsync)} - UICommandError {ex.Message} ErrCode: UICMD-103");
#pragma warning disable 4014
                    // Fire and forget insert
                    _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = ErrorType.AppDeveloperError,
                        Severity = ErrorSeverity.MinorOrPopup,
                        Source = ex.Source,
                        Code = "UICMD-103",
                        Description = ex.Message,
                        Exception = ex.ToString()
                    });
#pragma warning restore 4014
                }
            }, _cancellationToken);
            _log?.Debug($"{ClassName} - {nameof(ResumeDownloadAsync)} - Entitlement ID: {id} Exit");
        }
#endif

#if D3SERVICE_REPEATED_MEMBERS // a second version of CancelDownloadAsync; the fuller one in D3Service.ResumeCancelAndInstall.cs is built
        public async Task CancelDownloadAsync(Guid id)
        {
            _log?.Debug($"{ClassName} - {nameof(CancelDownloadAsync)} - Entitlement ID: {id} Enter");
            await Task.Run(async () =>
            {
                try
                {
                    var clientApps = await _repository.SelectAsync<ClientApplication>().ConfigureAwait(false);
                    var appToDownload = clientApps.FirstOrDefault(t => t.MessageId == id);
                    if (appToDownload != null)
                    {
                        var pluginContext = new PluginContext
                        {
                            Parameters = new Dictionary<string, object>
                            {
                                { "MessageId", new List<Guid>{appToDownload.MessageId} }
                            }
                        };

                        _log?.Debug($"{ClassName} - {nameof(CancelDownloadAsync)} - Starting DownloadPluginCancelDownload for Entitlement ID: {id}");
                        Loader.SyncExecute(PluginConstants.PluginNames.DownloadPlugin, PluginConstants.TaskNames.CancelTask, pluginContext, false);
                        var download = _repository.Select<D3.Core.Models.Download>().FirstOrDefault(x => x.MessageId == appToDownload.MessageId.ToString());
                        if (download != null)
                            _log?.Debug($"{ClassName} - {nameof(CancelDownloadAsync)} - Download status in download record for Entitlement ID: {id}, Status: {download.Status}, Progress: {download.DownloadProgress}");
                        else
                            _log?.Debug($"{ClassName} - {nameof(CancelDownloadAsync)} - Did not find existing Download record for Entitlement ID: {id}"); 
                    }
                    else
                    {
                        _log?.Debug($"{ClassName} - {nameof(CancelDownloadAsync)} - Did not find existing Client Application record for Entitlement ID: {id}");
                    }
                }
                catch (OperationCanceledException opcex)
                {
                    // here we just eat the operation canceled because the operation was canceled
                    // we don't want to report an error because it was simply canceled
                    // https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/task-cancellation
                }
                catch (Exception ex)
                {
                    _log?.Error(ex, $"{ClassName} - {nameof(CancelDownloadAsync)} - UICommandError {ex.Message} ErrCode: UICMD-104");
#pragma warning disable 4014
                    // Fire and forget insert
                    _repository?.InsertAsync(new D3.Core.Models.Error
                    {
                        Type = ErrorType.AppDeveloperError,
                        Severity = ErrorSeverity.MinorOrPopup,
                        Source = ex.Source,
                        Code = "UICMD-104",
                        Description = ex.Message,
                        Exception = ex.ToString()
                    });
#pragma warning restore 4014
                }
            }, _cancellationToken);
            _log?.Debug($"{ClassName} - {nameof(CancelDownloadAsync)} - Entitlement ID: {id} Exit");
        }
#endif
    }
}
