/*
 * Resets or inspects the stored state of one entitlement, keyed by its Guid, across two repository
 * record types: the ClientApplication row matched by Guid MessageId and the Install row matched by
 * the Guid's string form. Each method looks up the client first and touches Install records only
 * when a client exists. All three share _repository, _log and _cancellationToken, and follow one
 * pattern. Cancellation is swallowed silently. Any other exception is logged and stored as an
 * Error row, so the caller never sees an exception.
 */
using Torritix.D3.Core;
using Torritix.D3.Core.Models;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using Torritix.Client.Framework.Common;
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Torritix.Digital.Delivery.SvcPlugin.D3Svc
{
    public partial class D3Service : ID3Service, IFrameworkPlugin
    {
        /// <summary>
        /// Resets the install status to pending for a specified entitlement id.
        /// </summary>
        /// <param name="id">The id of the entitlement whose install status should be reset.</param>
        /// <returns>A Task representing the asynchronous operation.</returns>
        public async Task ResetInstallStatusToPendingAsync(Guid id)
        {
            try
            {
                // Loads every ClientApplication and filters in memory below, so the cost grows
                // with the number of stored applications.
                var clients = await _repository
                                .SelectAsync<ClientApplication>();

                // FirstOrDefault takes the first match, so if several rows share this MessageId
                // only one of them is reset.
                ClientApplication? client = clients.FirstOrDefault(t => t.MessageId == id);

                if (client != null)
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(ResetInstallStatusToPendingAsync)} - Resetting Application Status to DownloadSuccessful for Entitlement ID: {id}.");

                    // The client update is saved before the cancellation check, so a cancellation
                    // after this point leaves the client at DownloadSuccessful with its Install
                    // record unchanged.
                    client.ApplicationStatus = Torritix.D3.Core.ClientApplicationStatus.DownloadSuccessful;

                    await _repository.UpdateAsync(client);

                    _cancellationToken.ThrowIfCancellationRequested();

                    // Install.MessageId is a string, so the Guid is compared through ToString(),
                    // which gives the lowercase hyphenated form; a value stored in uppercase or
                    // with braces would not match.
                    Expression<Func<Torritix.D3.Core.Models.Install, bool>> predicate = t =>
                        t.MessageId == id.ToString();

                    var records = _repository.Where(predicate);

                    var install = records.FirstOrDefault();

                    if (install != null)
                    {
                        _cancellationToken.ThrowIfCancellationRequested();

                        _log?.Debug($"{nameof(D3Service)} - {nameof(ResetInstallStatusToPendingAsync)} - Resetting install status to None for Entitlement ID: {id}.");
                        Expression<Func<Torritix.D3.Core.Models.Install, bool>> predicate2 = t =>
                    t.MessageId == id.ToString();

                        var records2 = _repository.Where(predicate2);

                        var install2 = records2.FirstOrDefault();

                        if (install2 != null)
                        {
                            // Only the Install row goes back to zero progress and None; the client
                            // stays DownloadSuccessful, so the download counts as done while
                            // installation starts over.
                            install2.InstallProgress = 0;
                            install2.Status = Torritix.D3.Core.InstallStatus.None;

                            await _repository.UpdateAsync(install2);
                        }
                    }
                    else
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(ResetInstallStatusToPendingAsync)} - No Install record found for Entitlement ID: {id}");
                    }
                }
                else
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(ResetInstallStatusToPendingAsync)} - No Client Application record found for Entitlement ID: {id}");
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Execution gets here for any failure other than cancellation, including
                // repository errors. The exception is logged and recorded with code UICMD-128 but
                // not rethrown, so the returned task still completes normally.
                _log?.Error(ex, $"{nameof(D3Service)} - {nameof(ResetInstallStatusToPendingAsync)} - UICommandError {ex.Message} ErrCode: UICMD-128");
                await _repository?.InsertAsync(new Torritix.D3.Core.Models.Error
                {
                    Type = ErrorType.Application,
                    Severity = ErrorSeverity.Error,
                    Source = ex.Source,
                    Code = "UICMD-128",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }
        }

        /// <summary>
        /// Resets the download and installation status to pending for the specified entitlement id.
        /// </summary>
        /// <param name="id">The unique identifier for the entitlement.</param>
        /// <returns>A Task representing the asynchronous operation.</returns>
        public async Task ResetDownloadAndInstallStatusToPendingAsync(Guid id)
        {
            try
            {
                var clients = await _repository
                                .SelectAsync<ClientApplication>();

                ClientApplication? client = clients.FirstOrDefault(t => t.MessageId == id);

                if (client != null)
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(ResetDownloadAndInstallStatusToPendingAsync)} - Resetting Application Status to Download Pending for Entitlement ID: {id}.");

                    // DownloadPending rather than DownloadSuccessful is what sets this reset apart
                    // from ResetInstallStatusToPendingAsync: the download itself is requested
                    // again.
                    client.ApplicationStatus = Torritix.D3.Core.ClientApplicationStatus.DownloadPending;

                    await _repository.UpdateAsync(client);

                    // The client change is already saved, so a cancellation here leaves the
                    // Install records untouched.
                    _cancellationToken.ThrowIfCancellationRequested();

                    Expression<Func<Torritix.D3.Core.Models.Install, bool>> predicate = t =>
                        t.MessageId == id.ToString();

                    var records = _repository.Where(predicate);

                    var install = records.FirstOrDefault();

                    if (install != null)
                    {
                        _cancellationToken.ThrowIfCancellationRequested();

                        // The rest of the reset is handed to
                        // ResetDownloadAndInstallRecordsForReadyForDownloadAsync, and only when an
                        // Install record exists; without one, only the client status changes.
                        id = await ResetDownloadAndInstallRecordsForReadyForDownloadAsync(id);
                    }
                    else
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(ResetDownloadAndInstallStatusToPendingAsync)} - No Install record found for Entitlement ID: {id}");
                    }
                }
                else
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(ResetDownloadAndInstallStatusToPendingAsync)} - No Client Application record found for Entitlement ID: {id}");
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // This uses the same code UICMD-128 as the install-only reset, so the stored
                // Description and Exception text, not the code, tell which reset failed.
                _log?.Error(ex, $"{nameof(D3Service)} - {nameof(ResetDownloadAndInstallStatusToPendingAsync)} - UICommandError {ex.Message} ErrCode: UICMD-128");
                await _repository?.InsertAsync(new Torritix.D3.Core.Models.Error
                {
                    Type = ErrorType.Application,
                    Severity = ErrorSeverity.Error,
                    Source = ex.Source,
                    Code = "UICMD-128",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }
        }

        /// <summary>
        /// Returns true only when a client record, a matching Install record and the downloaded
        /// file all exist. In that case the Install record is marked Installed. Every other
        /// outcome, including errors and cancellation, returns false.
        /// </summary>
        public async Task<bool> DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync(Guid id)
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - Entitlement ID: {id} Thread Enter");
            try
            {
                // check for existing Client Application record in sqlite db.  If not found, it means the app is not already installed.
                var clients = await _repository
                        .SelectAsync<ClientApplication>();

                ClientApplication? client = clients.FirstOrDefault(t => t.MessageId == id);

                if (client == null)
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - No Client Application record found for Entitlement ID: {id}");
                    return false;
                }
                else
                {
                    // Path.Combine drops earlier segments when a later one is rooted, so a rooted
                    // Name would point the lookup outside DownloadsPath. The thrown
                    // ArgumentException is caught below and turns into a false result with an
                    // error row.
                    if (System.IO.Path.IsPathRooted(client.Name))
                    {
                        throw new ArgumentException($"Name cannot be a rooted palth. Name :{client.Name} for Entitlement ID: {id}");
                    }

                    _cancellationToken.ThrowIfCancellationRequested();

                    // check for existing Install record associated with the client id
                    Expression<Func<Torritix.D3.Core.Models.Install, bool>> predicate = t =>
                        t.MessageId == id.ToString();

                    // The Install record is matched by the Guid's string form, as in the reset
                    // methods.
                    var records = _repository.Where(predicate);

                    var install = records.FirstOrDefault();
                    if (install == null)
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - No Install record found for Entitlement ID: {id}");
                        return false;
                    }

                    // if the downloaded file is present, mark the install record as Installed
                    _cancellationToken.ThrowIfCancellationRequested();
                    // The file is expected at DownloadsPath/Name/DownloadFileName. For example,
                    // Name "AppA" and DownloadFileName "setup.exe" give
                    // DownloadsPath\AppA\setup.exe on Windows.
                    var path = Path.Combine(Torritix.D3.Core.Constants.File.DownloadsPath, client.Name);
                    var fullFileName = Path.Combine(path, client.DownloadFileName);

                    // A missing file leaves the Install record unchanged and returns false without
                    // logging.
                    if (!File.Exists(fullFileName))
                    {
                        return false;
                    }

                    // This is the only place the method changes stored data, and it does so only
                    // after the client, Install and file checks have all passed.
                    install.Status = Torritix.D3.Core.InstallStatus.Installed;
                    _log?.Debug($"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - Updating Install record Status for Entitlement ID: {id} to {install.Status}");
                    await _repository.UpdateAsync(install);

                    return true;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The rooted-name ArgumentException and repository failures both end here and are
                // stored with code UICMD-129.
                _log?.Error(ex, $"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - UICommandError {ex.Message} ErrCode: UICMD-129");
                await _repository?.InsertAsync(new Torritix.D3.Core.Models.Error
                {
                    Type = ErrorType.Application,
                    Severity = ErrorSeverity.Error,
                    Source = ex.Source,
                    Code = "UICMD-129",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }
            // Every path inside the try returns early, so this exit log and the false result below
            // are reached only after a caught exception or a cancellation.
            _log?.Debug($"{nameof(D3Service)} - {nameof(DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync)} - Entitlement ID: {id} Thread Exit");
            return false;
        }
    }
}
