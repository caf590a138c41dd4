/*
 * Runs one guidance round for a single service tag and locale: it asks the remote guidance API to
 * prepare guidance, waits one second, fetches the prepared result, stores it through the
 * repository updater, marks the check complete in the registry and sends a plugin notification.
 * PollForGuidance is the public entry and guards against overlap with a static flag that all
 * instances share. It then calls GetGuidanceAndUpdateRepository, which handles the request phase
 * and the fetch phase, and that method calls GetGuidanceAndSaveToDb for the fetch. ServiceTag and
 * Locale must be set before polling, because both API calls read them. Failures are logged,
 * usually recorded as Error rows, and rethrown to the caller.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Constants;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.Models;
using Torritix.D3.WinSvc.Controller;
using Torritix.D3.WinSvc.Controller.BELVEDORPluginControl;
using Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI;
using Torritix.D3.WinSvc.Plugins.SAPlugin.Repository;
using Torritix.D3.Repository;
using Newtonsoft.Json;

namespace Torritix.D3.WinSvc.Plugins.SAPlugin
{
    public class GuidanceManager
    {
        private readonly ILog _log;
        private readonly IGuidanceAPIConnection _guidanceAPIConnection;
        private readonly IGuidanceAPI _guidanceAPI;
        private readonly IClientDataRepository _repository;
        private readonly IRepositoryUpdate _repositoryUpdate;
        private readonly IRegistryHelper _registryHelper;
        private readonly IPlatinumEventSender _platinumEventSender;
        private readonly INGAPluginNotification _belvedorPluginNotification;
        /// <summary>
        /// Static, so one flag covers every GuidanceManager in the process; SAPluginTask builds a
        /// new instance for each poll, so an instance field would not see an overlapping poll.
        /// </summary>
        private static bool _pollingInProgress = false;

        /// <summary>
        /// GuidanceManager constructor
        /// </summary>
        /// <param name="log"></param>
        /// <param name="guidanceAPIConnection"></param>
        /// <param name="guidanceAPI"></param>
        /// <param name="repository"></param>
        /// <param name="repositoryUpdate"></param>
        public GuidanceManager(
            ILog log,
            IGuidanceAPIConnection guidanceAPIConnection,
            IGuidanceAPI guidanceAPI,
            IClientDataRepository repository,
            IRepositoryUpdate repositoryUpdate,
            IRegistryHelper registryHelper,
            IPlatinumEventSender platinumEventSender,
            INGAPluginNotification belvedorPluginNotificatioin)
        {
            _log = log;
            _guidanceAPIConnection = guidanceAPIConnection;
            _guidanceAPI = guidanceAPI;
            _repository = repository;
            _repositoryUpdate = repositoryUpdate;
            _registryHelper = registryHelper;
            _platinumEventSender = platinumEventSender;
            _belvedorPluginNotification = belvedorPluginNotificatioin;
            // Order matters as written: BaseUrl and AuthToken are read only after CreateConnection
            // has run, and every construction repeats both steps.
            _guidanceAPIConnection.CreateConnection();
            _guidanceAPI.BaseURL = _guidanceAPIConnection.BaseUrl;
            _guidanceAPI.AuthToken = _guidanceAPIConnection.AuthToken;
        }

        /// <summary>
        /// Passed to both RequestGuidance and GetRequestedGuidance; the caller sets it through an
        /// object initializer before calling PollForGuidance.
        /// </summary>
        public string ServiceTag { get; set; }

        /// <summary>
        /// Sent with the guidance request and passed to AddNewRecords when the result is stored.
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// Request Guidance for instances currently installed locales, wait, 
        /// and then get the requested Guidance and store it in SQLite.
        /// </summary>
        /// <returns></returns>
        public async Task<RulesetResult> PollForGuidance()
        {
            // Starts as Passed, so a call made while another poll is running gets this Passed
            // result back without contacting the service.
            var result = new RulesetResult { Outcome = RuleOutcomes.Passed };

            // make sure we're not already polling for Guidance.
            // Guidance polling should be a singleton, but just to be safe...
            if (_pollingInProgress)
            {
                return await Task.FromResult(result);
            }

            try
            {
                // Set inside the try so that the finally clears it on every exit, including
                // rethrown failures; otherwise one failure would block all later polls for the
                // life of the process.
                _pollingInProgress = true;
                _log?.Info("GuidanceManager - PollForGuidance - SA Plugin Starting PollForGuidance");
                await GetGuidanceAndUpdateRepository();
            }
            catch (Exception)
            {
                // The exception is rethrown, so the caller never receives this result;
                // SAPluginTask.ExecuteTask catches the exception and keeps its own result, which
                // starts as Failed.
                result.Outcome = RuleOutcomes.Failed;
                throw;
            }
            finally
            {
                _pollingInProgress = false;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Request and get Guidance and save it to the repository
        /// </summary>
        /// <returns></returns>
        private async Task GetGuidanceAndUpdateRepository()
        {
            // Requesting guidance takes between 10-30 seconds to process
            bool waitAndRetryToGetGuidance = false;

            // Phase one is the request. waitAndRetryToGetGuidance becomes true on success or on a
            // conflict, and the fetch phase runs only then.
            try
            {
                // Request Guidance for all instances currently installed on the system
                await _guidanceAPI.RequestGuidance(ServiceTag, Locale);
                waitAndRetryToGetGuidance = true;
            }
            catch (WebException webException)
            {
                string message = "SAPluginError SAPlugin PollForGuidance: Error requesting Guidance from web service.";
                // A conflict is recognised as a protocol error whose message starts with
                // "Conflict". It is recorded as GDNPGN-106 but treated as a request that is
                // already pending, so flow continues to the fetch phase instead of rethrowing.
                if ((webException.Status == WebExceptionStatus.ProtocolError) && webException.Message.StartsWith("Conflict"))
                {
                    // We should not get 409 conflict, but we need to account for it.
                    message = "SAPluginError SAPlugin PollForGuidance: Conflict - Guidance Request Already Exists for this ServiceTag.";
                    await _repository?.InsertAsync(new Error()
                    {
                        Type = ErrorType.System,
                        Severity = ErrorSeverity.Major,
                        Source = webException.Source,
                        Code = "GDNPGN-106",
                        Description = webException.Message,
                        Exception = webException.ToString(),
                    });
                    _log?.Error(webException, $"GuidanceManager - GetGuidanceAndUpdateRepository - {message} ErrCode: GDNPGN-106");
                    waitAndRetryToGetGuidance = true;
                }
                else
                {
                    message = "SAPluginError SAPlugin PollForGuidance: Error requesting Guidance from web service.";
                    await _repository?.InsertAsync(new Error()
                    {
                        Type = ErrorType.System,
                        Severity = ErrorSeverity.Major,
                        Source = webException.Source,
                        Code = "GDNPGN-111",
                        Description = webException.Message,
                        Exception = webException.ToString(),
                    });
                    _log?.Error(webException, $"GuidanceManager - GetGuidanceAndUpdateRepository - {message} ErrCode: GDNPGN-111");
                    // A rethrow from this catch is not caught by the later catch (Exception) of
                    // the same try, so a non-conflict web error is recorded once, as GDNPGN-111,
                    // and not also as GDNPGN-101.
                    throw;
                }
            }

            catch (Exception e)
            {
                // Any exception other than WebException from the request is recorded as GDNPGN-101
                // and rethrown, so no fetch is attempted.
                string message = "SAPluginError SAPlugin PollForGuidance: Error requesting Guidance from web service.";
                await _repository?.InsertAsync(new Error()
                {
                    Type = ErrorType.System,
                    Severity = ErrorSeverity.Major,
                    Source = e.Source,
                    Code = "GDNPGN-101",
                    Description = e.Message,
                    Exception = e.ToString(),
                });
                _log?.Error(e, $"GuidanceManager - GetGuidanceAndUpdateRepository - {message} ErrCode: GDNPGN-101");
                throw;
            }

            // when we succeed in requesting Guidance, then wait for a second before trying to get it.
            if (waitAndRetryToGetGuidance == true)
            {
                // wait 1s to request and then get requested Guidance -- per the latest service documentation
                await Task.Delay(TimeSpan.FromSeconds(1));
                // Phase two is the fetch, run only after the one-second delay above.
                try
                {
                    await GetGuidanceAndSaveToDb();
                }
                catch (WebException webException)
                {
                    string message = "SAPluginError SAPlugin PollForGuidance: Error getting requested Guidance from web service.";
                    _log?.Error(webException, $"GuidanceManager - GetGuidanceAndUpdateRepository - {message} ErrCode: GDNPGN-107");
                    // A protocol error whose message starts with "Not Found - " or "Expectation
                    // Failed -" is logged but not stored as an Error row; every other web failure
                    // is stored as GDNPGN-107. Both kinds are rethrown.
                    if ((webException.Status != WebExceptionStatus.ProtocolError)
                        || (!webException.Message.StartsWith("Not Found - ")
                        && !webException.Message.StartsWith("Expectation Failed -")))
                    {
                        await _repository?.InsertAsync(new Error()
                        {
                            Type = ErrorType.System,
                            Severity = ErrorSeverity.Major,
                            Source = webException.Source,
                            Code = "GDNPGN-107",
                            Description = webException.Message,
                            Exception = webException.ToString(),
                        });
                    }
                    throw;
                }
                catch (Exception e)
                {
                    string message = "SAPluginError SAPlugin PollForGuidance: Error getting requested Guidance from web service.";
                    _log?.Error(e, $"GuidanceManager - GetGuidanceAndUpdateRepository - {message} ErrCode: GDNPGN-102");
                    await _repository?.InsertAsync(new Error()
                    {
                        Type = ErrorType.System,
                        Severity = ErrorSeverity.Major,
                        Source = e.Source,
                        Code = "GDNPGN-102",
                        Description = e.Message,
                        Exception = e.ToString(),
                    });
                    throw;
                }
            }
            return;
        }

        /// <summary>
        /// Get Guidance, and save it to the database
        /// </summary>
        /// <returns></returns>
        private async Task GetGuidanceAndSaveToDb()
        {
            // The request and this fetch both key on ServiceTag; only the request also sends
            // Locale.
            string responseData = await _guidanceAPI.GetRequestedGuidance(ServiceTag);
            if (!string.IsNullOrEmpty(responseData))
            {
                // The raw response is wrapped as the value of a guidanceInstances property so that
                // it deserializes into GuidanceListJson. For example, a response of [ ... ] is
                // parsed as {"guidanceInstances":[ ... ]}. A null or empty response skips
                // deserialization and storage.
                var guidanceData = JsonConvert.DeserializeObject<GuidanceAPI.GuidanceListJson>("{\"guidanceInstances\":" + responseData + "}");
                await _repositoryUpdate.AddNewRecords(guidanceData, Locale);
            }
            // Runs even when the response was empty, so an empty reply still counts as a completed
            // check; SAPluginTask.ShouldRun reads this flag and stops allowing polls once it is 1,
            // unless the force flag is set.
            _registryHelper.SaveSetting(RegistrySettings.SWAGuidanceCheckComplete, 1);

            // Sent after the registry flag is written, and only when the fetch did not throw.
            _belvedorPluginNotification.BELVEDORPluginRegistryNotification();
        }
    }
}
