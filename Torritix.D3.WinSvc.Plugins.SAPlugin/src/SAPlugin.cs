/*
 * Registers a plugin through a MEF export, and that plugin carries a single task which decides
 * when to poll for guidance and then runs the poll. ShouldRun reads registry flags, the OOBE
 * completion date, the time of the last run and the stored client applications, and returns Passed
 * or Failed. ExecuteTask picks the service tag and locale, checks the network, and hands the work
 * to a new GuidanceManager on each run. The schedule starts at a 30-minute interval and widens to
 * seven days once OOBE ended more than an hour ago. A completed poll sets the guidance-complete
 * flag and clears the force flag, so later ShouldRun checks fail until the force flag is set
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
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

namespace Torritix.D3.WinSvc.Plugins.SAPlugin
{
    /// <summary>
    /// Exported as Plugin so that a MEF container can discover it; the importing constructor
    /// receives every dependency and passes all of them to the one SAPluginTask in Tasks.
    /// </summary>
    [Export(typeof(Plugin))]
    public sealed class SAPlugin : Plugin
    {
        [ImportingConstructor]
        public SAPlugin(
            IClientDataRepository repository,
            IRepositoryUpdate repositoryUpdate,
            ILog log,
            [Import(typeof(IPlatinumEventSender))]
            IPlatinumEventSender platinumEventSender,
            IGuidanceAPIConnection guidanceAPIConnection,
            IGuidanceAPI guidanceAPI,
            IServiceTagHelper serviceTagHelper,
            IRegistryHelper registryHelper,
            INetworkInterfaceWrapper networkInterfaceWrapper,
            INGAPluginNotification belvedorPluginNotificatioin
            ) : base(repository, log)
        {
            Tasks = new List<PluginTask>
            {
                new SAPluginTask(
                    repository,
                    log,
                    platinumEventSender,
                    guidanceAPIConnection,
                    guidanceAPI,
                    repositoryUpdate,
                    serviceTagHelper,
                    registryHelper,
                    networkInterfaceWrapper,
                    belvedorPluginNotificatioin
                    )
            };
        }
    }

    public sealed class SAPluginTask : PluginTask
    {
        /// <summary>
        /// Assigned in the constructor and also marked as an import that allows recomposition;
        /// ExecuteTask reads the current value each time it builds a GuidanceManager.
        /// </summary>
        [Import(AllowRecomposition = true)]
        private IPlatinumEventSender _platinumEventSender;
        private readonly IGuidanceAPIConnection _guidanceAPIConnection;
        private readonly IGuidanceAPI _guidanceAPI;
        private readonly IRepositoryUpdate _repositoryUpdate;
        private readonly IServiceTagHelper _serviceTagHelper;
        private readonly IRegistryHelper _registryHelper;
        private readonly INetworkInterfaceWrapper _networkInterfaceWrapper;
        private readonly INGAPluginNotification _belvedorPluginNotification;

        /// <summary>
        /// OOBE completion time in UTC, where DateTime.MinValue means the date is not yet known.
        /// </summary>
        private DateTime _utcOcd = DateTime.MinValue;
        /// <summary>
        /// Static, so it is shared across task instances. It starts at MinValue, so DateTime.Now
        /// minus it is far above seven days and the first check never blocks. It is written and
        /// compared in local time, unlike _utcOcd.
        /// </summary>
        private static DateTime _lastExecuteTime = DateTime.MinValue;
        /// <summary>
        /// Once OOBE is more than this far in the past, the interval switches from 30 minutes to
        /// seven days.
        /// </summary>
        private readonly TimeSpan HourDeltaFromOOBE = TimeSpan.FromHours(1);
        /// <summary>
        /// When no application is marked GuidanceUnavailable, ShouldRun returns Failed once more
        /// than 14 days have passed since OOBE.
        /// </summary>
        private const int GuidanceQueryDaysAfterOOBEDelta = 14;
        /// <summary>
        /// ExecutingInterval is held in minutes: 30 here, versus 7 × 24 × 60 = 10080 for the
        /// extended period. The code tells the two modes apart by comparing against these exact
        /// values.
        /// </summary>
        private const int DefaultGuidancePollingPeriod = 30;
        private const int ExtendedGuidancePollingPeriodInDays = 7;

        /// <summary>
        /// SAPluginTask constructor
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="log"></param>
        /// <param name="platinumEventSender"></param>
        /// <param name="guidanceAPIConnection"></param>
        /// <param name="guidanceAPI"></param>
        /// <param name="repositoryUpdate"></param>
        [ImportingConstructor]
        public SAPluginTask(
            IClientDataRepository repository,
            ILog log,
            IPlatinumEventSender platinumEventSender,
            IGuidanceAPIConnection guidanceAPIConnection,
            IGuidanceAPI guidanceAPI,
            IRepositoryUpdate repositoryUpdate,
            IServiceTagHelper serviceTagHelper,
            IRegistryHelper registryHelper,
            INetworkInterfaceWrapper networkInterfaceWrapper,
            INGAPluginNotification belvedorPluginNotificatioin
            ) : base(repository, log)
        {
            _platinumEventSender = platinumEventSender;
            _guidanceAPIConnection = guidanceAPIConnection;
            _guidanceAPI = guidanceAPI;
            _repositoryUpdate = repositoryUpdate;
            _serviceTagHelper = serviceTagHelper;
            _registryHelper = registryHelper;
            _networkInterfaceWrapper = networkInterfaceWrapper;
            _belvedorPluginNotification = belvedorPluginNotificatioin;

            DefaultConfiguration.MessageTemplate = MessageTemplate.None;

            // Starts at 30 minutes and moves to 10080 at once if the registry gives an OOBE date
            // more than an hour old; an unknown date (MinValue) keeps 30 minutes here.
            DefaultConfiguration.ExecutingInterval = TimeSpan.FromMinutes(DefaultGuidancePollingPeriod).TotalMinutes;
            _utcOcd = _registryHelper.GetOobeCompleteDateInUtc();
            if ((_utcOcd != DateTime.MinValue) && ((DateTime.UtcNow - _utcOcd) > HourDeltaFromOOBE))
            {
                DefaultConfiguration.ExecutingInterval = TimeSpan.FromDays(ExtendedGuidancePollingPeriodInDays).TotalMinutes;
            }
            DefaultConfiguration.MinimumMessageSyncInterval = null;
        }

        public override async Task<RuleOutcomes> ShouldRun()
        {
            // Picks up an OOBE date that was not yet available when the constructor ran.
            if (_utcOcd == DateTime.MinValue)
            {
                _utcOcd = _registryHelper.GetOobeCompleteDateInUtc();
            }
            // Missing settings read as 0, so on a fresh system both flags are false and the full
            // checks run.
            bool forceEntitlementCheck = (_registryHelper.GetSetting(RegistrySettings.SWAForceEntitlementCheck, 0) == 1 ? true : false);
            bool guidanceCheckComplete = (_registryHelper.GetSetting(RegistrySettings.SWAGuidanceCheckComplete, 0) == 1 ? true : false);
            bool shouldRun = forceEntitlementCheck;

            // Traced: force 1 gives Passed regardless of the other checks; force 0 with complete 1
            // gives Failed; only with both at 0 do the interval check and the existing-guidance
            // check run, and either can turn the answer to Failed.
            if (!forceEntitlementCheck && !guidanceCheckComplete)
            {
                shouldRun = true;
                shouldRun = EvaluateNewExtendedPollingPeriodAndDecideIfWeShouldRun(shouldRun);

                if (shouldRun)
                {
                    shouldRun = await CheckToSeeIfWeAlreadyHaveAnyExistingGuidanceAndDecideIfWeShouldRun(shouldRun);
                }
            }

            return shouldRun ? RuleOutcomes.Passed : RuleOutcomes.Failed;
        }

        /// <summary>
        /// Returns false whenever any stored ClientApplication has status GuidanceUnavailable. With
        /// none, it returns false once more than 14 days have passed since OOBE: an OOBE 20 days
        /// ago gives false, while 3 days ago keeps the incoming value. If _utcOcd is still MinValue
        /// the elapsed time is huge, so the result is false.
        /// </summary>
        private async Task<bool> CheckToSeeIfWeAlreadyHaveAnyExistingGuidanceAndDecideIfWeShouldRun(bool shouldRun)
        {
            var appEntries = await base.Repository.SelectAsync<ClientApplication>();
            var appEntriesUnavailable = appEntries.Where(a => a.ApplicationStatus == ClientApplicationStatus.GuidanceUnavailable);
            var appEntriesUnavailableCount = appEntriesUnavailable.Count();
            if (appEntriesUnavailableCount == 0)
            {
                TimeSpan threshold = new TimeSpan(days: GuidanceQueryDaysAfterOOBEDelta, hours: 0, minutes: 0, seconds: 0);
                TimeSpan timeSinceOOBE = DateTime.UtcNow - _utcOcd;
                if (threshold < timeSinceOOBE)
                {
                    base.Log?.Info($"{nameof(SAPluginTask)} - {nameof(CheckToSeeIfWeAlreadyHaveAnyExistingGuidanceAndDecideIfWeShouldRun)} - {nameof(SAPluginInfo)} - System exited out of OOBE on {_utcOcd.ToLocalTime()} which was {timeSinceOOBE.TotalDays} days ago and that is more than the limit of {threshold.TotalDays} days. Skipping polling for Guidance ErrCode: GDNPGN-104");
                    shouldRun = false;
                }
            }
            else
            {
                shouldRun = false;
            }

            return shouldRun;
        }

        /// <summary>
        /// Blocks a run only in the extended mode: with the interval at 10080 minutes and the last
        /// ExecuteTask less than seven days ago, it returns false. In the 30-minute mode, or seven
        /// days after the last run, the input passes through unchanged.
        /// </summary>
        private bool EvaluateNewExtendedPollingPeriodAndDecideIfWeShouldRun(bool shouldRun)
        {
            // during last plugin event notification polling period, 
            // we set the next polling period for Guidance to checked every 7 days.
            // But the next time plugin events are sent, we need to ensure the plugin 
            // event polling period is the default (30 minutes).
            // So we have to set Guidance polling period so we don't query for Guidance too soon.
            // Guidance should be requested only if the just send PlugEvent period is beyond 7 days

            if ((TimeSpan.FromDays(ExtendedGuidancePollingPeriodInDays).TotalMinutes == DefaultConfiguration.ExecutingInterval) &&
                (DateTime.Now - _lastExecuteTime < TimeSpan.FromDays(ExtendedGuidancePollingPeriodInDays)))
            {
                base.Log?.Debug($"{nameof(SAPluginTask)} - {nameof(EvaluateNewExtendedPollingPeriodAndDecideIfWeShouldRun)} - {nameof(SAPluginInfo)} - Ignoring query event because it has been longer than {HourDeltaFromOOBE.TotalHours} hour(s) since the last query, the last query was at {_lastExecuteTime} and the query retry is set to only every {ExtendedGuidancePollingPeriodInDays} days ErrCode: GDNPGN-108");
                shouldRun = false;
            }

            return shouldRun;
        }

        /// <summary>
        /// Execute fetches and saves D3 SA guidance.
        /// </summary>
        /// <returns></returns>
        protected override async Task<RulesetResult> ExecuteTask(PluginContext context = null)
        {
            // During or after OOBE, the service notifies plugins to run at a 30-minute interval;
            // thereafter, poll for Guidate at seven-day intervals.
            if ((TimeSpan.FromMinutes(DefaultGuidancePollingPeriod).TotalMinutes == DefaultConfiguration.ExecutingInterval) &&
                ((DateTime.UtcNow - _utcOcd) > HourDeltaFromOOBE))
            {
                // Switches the first time the task runs in the 30-minute mode more than an hour
                // past OOBE; when _utcOcd is MinValue the difference is huge, so the switch
                // happens as well.
                DefaultConfiguration.ExecutingInterval = TimeSpan.FromDays(ExtendedGuidancePollingPeriodInDays).TotalMinutes;
                base.Log?.Info($"{nameof(SAPluginTask)} - {nameof(ExecuteTask)} - {nameof(SAPluginInfo)} - System exited out of OOBE on {_utcOcd.ToLocalTime()} and is more than {HourDeltaFromOOBE.TotalMinutes} minutes ago. Changing polling period for Guidance to {ExtendedGuidancePollingPeriodInDays} days. ErrCode: GDNPGN-105");
            }
            // Recorded before the network checks, so a run that skips polling still starts the
            // seven-day wait in EvaluateNewExtendedPollingPeriodAndDecideIfWeShouldRun.
            _lastExecuteTime = DateTime.Now;

            // Stays Failed when polling is skipped for network reasons or throws; only a completed
            // PollForGuidance replaces it.
            var result = new RulesetResult { Outcome = RuleOutcomes.Failed };
            string serviceTag, locale;
            // A context supplies both values from its ServiceTag and Locale parameters, cast to
            // string; without a context, the local service tag and the current thread's culture
            // name, such as en-US, are used.
            if (context != null)
            {
                serviceTag = (string)context.Parameters["ServiceTag"];
                locale = (string)context.Parameters["Locale"];
            }
            else
            {
                serviceTag = _serviceTagHelper.GetServiceTag();
                locale = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            try
            {
                // Polling needs an internet connection that is not metered. If either check fails,
                // the task only logs at debug level and leaves the registry flags unchanged, so
                // ShouldRun can allow another try.
                if (_networkInterfaceWrapper.IsInternetAvailable())
                {
                    if (!_networkInterfaceWrapper.IsConnectionMetered())
                    {
                        // A new manager is built for each run, and its constructor also creates a
                        // fresh API connection.
                        var guidanceManager = new GuidanceManager(
                            base.Log,
                            _guidanceAPIConnection,
                            _guidanceAPI,
                            base.Repository,
                            _repositoryUpdate,
                            _registryHelper,
                            _platinumEventSender,
                            _belvedorPluginNotification)
                        {
                            ServiceTag = serviceTag,
                            Locale = locale
                        };
                        // An early Passed return from an overlapping poll still reaches the lines
                        // below and sets the complete flag.
                        result = await guidanceManager.PollForGuidance();
                        // consider D3 guidance download completed after the first poll.
                        _registryHelper.SaveSetting(RegistrySettings.SWAGuidanceCheckComplete, 1);
                        // Once the force flag is cleared after a completed poll, the next
                        // ShouldRun sees force 0 and complete 1 and returns Failed.
                        if (_registryHelper.GetSetting(RegistrySettings.SWAForceEntitlementCheck, 0) == 1)
                        {
                            _registryHelper.DeleteSetting(RegistrySettings.SWAForceEntitlementCheck);
                        }
                    }
                    else
                    {
                        base.Log?.Debug($"{nameof(SAPluginTask)} - {nameof(ExecuteTask)} - {nameof(SAPluginError)} This machine is connected to a metered network. Skipping Guidance Polling. ErrCode: GDNPGN-111");
                    }
                }
                else
                {
                    base.Log?.Debug($"{nameof(SAPluginTask)} - {nameof(ExecuteTask)} - {nameof(SAPluginError)} This machine is not connected to the internet. Skipping Guidance Polling. ErrCode: GDNPGN-110");
                }
            }
            catch (Exception e)
            {
                // Catches everything from the poll, including exceptions GuidanceManager already
                // recorded, and stores a further GDNPGN-103 row; the flags are not set, so the
                // task stays eligible to run again.
                base.Log?.Error(e, $"{nameof(SAPluginTask)} - {nameof(ExecuteTask)} - {nameof(SAPluginError)} Error polling for Guidance. ErrCode: GDNPGN-103");
                await base.Repository?.InsertAsync(new Error()
                {
                    Type = ErrorType.System,
                    Severity = ErrorSeverity.Major,
                    Source = e.Source,
                    Code = "GDNPGN-103",
                    Description = e.Message,
                    Exception = e.ToString(),
                });
            }

            return await Task.FromResult(result);
        }
    }
}
