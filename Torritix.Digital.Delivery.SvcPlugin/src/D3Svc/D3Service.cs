/*
 * Runs the startup, shutdown and UI-query side of a Windows service plugin. D3ServiceStart hands
 * InitializeService to a one-shot timer. That timer resolves dependencies, blocks while the system
 * is in audit mode or OOBE, prepares the SQLite database and stored version, refreshes metadata,
 * starts the scheduler and then reacts to network availability by running two plugin tasks.
 * D3ServiceStop sets StopEventReceived, which the wait loops and InitializeService poll, and
 * cancels the token that the Task.Run queries receive. _TimeExitedOobe is written during startup
 * and drives DoesItMeetOobeCriteriaAsync. Failures are logged and, once the repository is
 * resolved, stored as Error rows with a code.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Constants;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.Models;
using Torritix.D3.Rules;
using Torritix.D3.Repository;
using Torritix.D3.SchedulerBase;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using Microsoft.Win32;
using Torritix.D3.WinSvc.Controller;
using Torritix.D3.WinSvc.MetadataManager;

using Torritix.D3.WinSvc.PluginManager;

namespace Torritix.Digital.Delivery.SvcPlugin.D3Svc
{
    public partial class D3Service : ID3Service, IFrameworkPlugin
    {
        /// <summary>
        /// Logger supplied by the constructor; every use goes through ?. so a null logger only
        /// silences logging.
        /// </summary>
        private ILog _log;

        /// <summary>
        /// Set to true only when OobeRunningAsync finds OOBE in progress and starts waiting for it.
        /// </summary>
        private bool _RanOobe;
        private bool _ReportedOobeTimeDelta;
        /// <summary>
        /// True once InitializeService has started the scheduler; afterwards
        /// OnNetworkAvailabilityChanged overwrites it with the current network availability before
        /// raising ServiceFinishedInitializingEvent.
        /// </summary>
        private bool _serviceInitialized;
        /// <summary>
        /// Taken from _cancellationTokenSource in the constructor; D3ServiceStop cancels the
        /// source, and the Task.Run calls in the query methods receive this token.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource(); 

        /// <summary>
        /// Holds the one-shot timer that runs InitializeService; D3ServiceStop disposes it.
        /// </summary>
        private System.Threading.Timer InitializationTimer { get; set; }
        /// <summary>
        /// Null until InitializeService resolves it, so the Error inserts written with ?. store
        /// nothing for failures raised before that point.
        /// </summary>
        private IClientDataRepository _repository { get; set; }
        private ILoader Loader { get; set; }
        private IRegistryHelper RegistryHelper { get; set; }
        /// <summary>
        /// Resolved near the end of InitializeService, so a stop before then finds it null and
        /// skips OnShutdown.
        /// </summary>
        private SchedulerBase Scheduler { get; set; }
        /// <summary>
        /// Set only by D3ServiceStop; the audit and OOBE wait loops check it after each sleep, and
        /// InitializeService checks it right after those waits.
        /// </summary>
        private bool StopEventReceived { get; set; }
        private MetadataManagerBase MetadataManager { get; set; }
        private INetworkInterfaceWrapper NetworkInterfaceWrapper { get; set; }
        /// <summary>
        /// DateTime.MinValue means the OOBE exit time is unknown; OobeRunningAsync sets it either
        /// to the moment OOBE ended or to the registry completion date, and
        /// DoesItMeetOobeCriteriaAsync requires it to be later than MinValue.
        /// </summary>
        private DateTime _TimeExitedOobe = DateTime.MinValue;

        /// <summary>
        /// Raised with true when startup completes and with the current availability on each
        /// network change; handlers run on whichever thread raised it.
        /// </summary>
        public event EventHandler<bool> ServiceFinishedInitializingEvent;

        public D3Service(ILog log)
        {
            _log = log;
            // Subscribed before anything else so process-wide unhandled exceptions are logged from
            // the start; until InitializeService resolves the repository, the handler can only
            // log.
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            _cancellationToken = _cancellationTokenSource.Token;
        }

        public void D3ServiceStart()
        {
            try
            {
                // A due time of 0 with an infinite period runs InitializeService once, right away,
                // on a thread-pool thread, so this method returns without waiting for the audit
                // and OOBE waits, which can last a long time.
                InitializationTimer =
                    new System.Threading.Timer(InitializeService, null, 0, System.Threading.Timeout.Infinite);
            }
            catch (Exception e)
            {
                // Errors from creating the timer go to the Windows event log only and are not
                // rethrown.
                using (var ev = new EventViewerLog { EventLogData = e.ToString() })
                {
                    EventLogHelper.WriteEvent("Torritix Digital Delivery : " + ev.EventLogData);
                }
            }
        }


        /// <summary>
        /// Cancelling the token first makes Task.Run queries that have not yet started end as
        /// cancelled; the stop flag then ends any audit or OOBE wait at its next check. Exceptions
        /// from any step are discarded, and the steps after the one that threw do not run.
        /// </summary>
        public void D3ServiceStop()
        {
            try
            {
                _log?.Info($"{nameof(D3Service)} - D3ServiceStop - D3 Service stopped");
                _cancellationTokenSource.Cancel();
                StopListeningToNetworkChangedEvent();
                InitializationTimer.Dispose();
                StopEventReceived = true;
                Scheduler?.OnShutdown();
            }
            catch
            {
                // ignored
            }
        }


        #region initialization

        /// <summary>
        /// Timer callback that performs the whole startup in order on one thread, blocking on each
        /// async step. Any exception is written to the event log, the logger and the Error table
        /// under INIT-100, then rethrown out of the callback, where it reaches the
        /// UnhandledException handler registered in the constructor.
        /// </summary>
        private void InitializeService(object state)
        {
            try
            {
                // The container is initialized with the logger before any dependency below is
                // resolved from it.
                DependencyInjector.Initialize(_log);

                _repository = DependencyInjector.GetDependency<IClientDataRepository>();
                Loader = DependencyInjector.GetDependency<ILoader>();
                var serviceTag = DependencyInjector.GetDependency<IServiceTagHelper>();
                MetadataManager = DependencyInjector.GetDependency<MetadataManagerBase>();
                NetworkInterfaceWrapper = DependencyInjector.GetDependency<INetworkInterfaceWrapper>();
                _ = DependencyInjector.GetDependency<IPlatinumEventSender>();
                RegistryHelper = DependencyInjector.GetDependency<IRegistryHelper>();

                // Blocks until the system has left audit mode and OOBE, or until a stop arrives;
                // the flag check below then ends startup before the database is touched.
                DoAuditModeAndOobeChecks();
                if (StopEventReceived)
                {
                    return;
                }

                FileUtils.CreateTranslatedTextFile(_log);
                // The database must be created and seeded before RecordCurrentVersionInRegistry
                // runs, because that method reads the newest Application row, which a fresh
                // database only has after InitializeDatabase inserts it.
                var upgradedDatabase = InitializeDatabase();
                // Despite its name this writes the running assembly version into the database, not
                // the registry; the returned string is not used here.
                RecordCurrentVersionInRegistry();

                if (upgradedDatabase)
                {
                    _log?.Info($"{nameof(D3Service)} - InitializeService - Upgraded Database to V2");
                }

                var visibilityFlag = "RELEASE";

                _log?.Info($"{nameof(D3Service)} - InitializeService" +
                    $" - Service started; Version: {Assembly.GetExecutingAssembly().GetName().Version}; BuildType: {visibilityFlag}");

                //refresh metadata for the configuration set every time we start the service to have accurate data
                _log?.Info($"{nameof(D3Service)} - InitializeService - Gather Metadata");
                // ConfigureAwait(false).GetAwaiter().GetResult() waits synchronously on the timer
                // thread and rethrows the task's own exception rather than an AggregateException,
                // so the catch below sees the original error.
                var result = MetadataManager.GatherMetadata().ConfigureAwait(false).GetAwaiter().GetResult();
                _log?.Info($"{nameof(D3Service)} - InitializeService - Save Metadata");
                MetadataManager.SaveMetadata(result);

                //generate the client id if it's is currently null
                ClientIdHelper.GenerateClientIdIfNull(_repository, _log).ConfigureAwait(false).GetAwaiter().GetResult();

                _log?.Info($"{nameof(D3Service)} - InitializeService - Initialize Scheduler");
                Scheduler = DependencyInjector.GetDependency<SchedulerBase>();
                // Network-change handling is attached only after the scheduler has started, so
                // plugin runs triggered by a network change come after the scheduler is running.
                Scheduler.Start(true).ConfigureAwait(false).GetAwaiter().GetResult();

                StartListeningToNetworkChangedEvent();

                _serviceInitialized = true;
                // With internet available now, the entitlement query tasks run at once; without
                // it, OnNetworkAvailabilityChanged runs the plugin tasks once the network appears,
                // if their completion settings still read 0.
                if (NetworkInterfaceWrapper.IsInternetAvailable())
                {
                    RunEntitlementQueryTasks();
                }
                // Subscribers are told the service is ready whether or not the network is up;
                // later network changes send the availability instead.
                SendServiceFinishedInitializingEvent(_serviceInitialized);
            }
            catch (Exception e)
            {
                using (var ev = new EventViewerLog { EventLogData = e.ToString() })
                {
                    EventLogHelper.WriteEvent("Torritix Digital Delivery : " + ev.EventLogData);
                }

                _log?.Error(e, $"{nameof(D3Service)} - InitializeService - InitializationError {e.Message} ErrCode: INIT-100");
                // _repository is null if the failure came before or during its resolution, in
                // which case nothing is stored.
                _repository?.Insert(new Error
                {
                    Type = ErrorType.InitializationError,
                    Severity = ErrorSeverity.Critical,
                    Source = e.Source,
                    Code = "INIT-100",
                    Description = e.Message,
                    Exception = e.ToString()
                });
                throw;
            }
        }

        /// <summary>
        /// Start listening to NetworkInterfaceWrapper.NetworkAvailabilityChanged event
        /// </summary>
        private void StartListeningToNetworkChangedEvent()
        {
            _log?.Info($"{nameof(D3Service)} - StartListeningToNetworkChangedEvent" +
                       $" - Initialize Network Availability Monitor");

            NetworkInterfaceWrapper.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        /// <summary>
        /// Stop listening to NetworkInterfaceWrapper.NetworkAvailabilityChanged event.
        /// </summary>
        private void StopListeningToNetworkChangedEvent()
        {
            _log?.Info($"{nameof(D3Service)} - StopListeningToNetworkChangedEvent" +
                       $" - Uninitialize Network Availability Monitor");
            NetworkInterfaceWrapper.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        }

        private string RecordCurrentVersionInRegistry()
        {
            var os = Environment.OSVersion.Version;
            var currentApplicationVersion = string.Empty;

            // write it to db
            if (!Environment.UserInteractive)
            {
                // Last() throws when the table has no rows; on a fresh database InitializeDatabase
                // inserts the default entry first.
                var currentApplication = _repository.Select<Application>().OrderBy(x => x.Id).Last();
                currentApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                if (currentApplication.Version != currentApplicationVersion)
                {
                    currentApplication.Version = currentApplicationVersion;
                    EntityUpdateHelper.UpdateApplicationEntity(_repository, currentApplication);
                    // Blocks on the async update so the message status is saved before startup
                    // continues.
                    UpdateMessageStatusAsync(currentApplicationVersion).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }

            return currentApplicationVersion;
        }

        private bool InitializeDatabase()
        {
            var upgradedDatabase = UpgradeDatabaseToV2();

            if (_repository != null)
            {
                if (!_repository.DatabaseExists())
                {
                    _repository.CreateDatabaseIfNotExist();
                }

                if (!_repository.IsDatabaseInitialized())
                {
                    _repository.InitializeDatabaseTables();

                    // define default application data for static entries
                    var clientApplication = new Application()
                    {
                        Name = "Torritix Digital Delivery",
                        Version = "1.0.0.0",
                        InstallDate = DateTime.UtcNow,
                        UILauncherCount = 0,
                        ClientConfiguration = new ClientConfiguration()
                        {
                            FirstRunDate = DateTime.UtcNow,
                            IsDeviceRegistered = false,
                            SharedSecret = string.Empty,
                            DataCenterId = 1
                        }
                    };
                    clientApplication.ClientConfiguration.CreateDate = DateTime.UtcNow;

                    _repository.Insert(clientApplication);

                    // A first table setup also removes the application's registry subtree through
                    // CleanUpSetting, so settings left there do not carry over to the new
                    // database.
                    CleanUpSetting();
                }
            }

            return upgradedDatabase;
        }

        /// <summary>
        /// Perform Audit mode and OOBE pre-checks
        /// </summary>
        private void DoAuditModeAndOobeChecks()
        {
            // Audit mode is checked before OOBE, and each wait finishes before the next starts.
            // Both async methods catch errors inside their own try blocks, so only failures
            // outside those blocks or in their error handling reach these catches, which write to
            // the event log and rethrow to InitializeService.
            try
            {
                AuditModeMonitorAsync()
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();
            }
            catch (Exception e)
            {
                using (var ev = new EventViewerLog { EventLogData = e.ToString() })
                {
                    EventLogHelper.WriteEvent("Torritix Digital Delivery : " + ev.EventLogData);
                }
                throw;
            }

            try
            {
                OobeRunningAsync()
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();
            }
            catch (Exception e)
            {
                using (var ev = new EventViewerLog { EventLogData = e.ToString() })
                {
                    EventLogHelper.WriteEvent("Torritix Digital Delivery : " + ev.EventLogData);
                }
                throw;
            }
        }

        /// <summary>
        ///  Sends an event when the D3 Services starts with the 
        ///  status of the service.
        /// </summary>
        /// <param name="isInitialized"></param>
        public void SendServiceFinishedInitializingEvent(bool isInitialized)
        {
            // Null-conditional invoke, so raising with no subscribers does nothing; handlers run
            // synchronously on the caller's thread.
            ServiceFinishedInitializingEvent?.Invoke(this, isInitialized);
        }

        /// <summary>
        /// Upgrades the database from v1.0.x to > 2.0. This upgrade deletes data in
        /// the tables. 
        /// </summary>
        /// <returns>True if we did upgrade and false if DB is already v2.</returns>
        private bool UpgradeDatabaseToV2()
        {
            // The presence of the old D3 file and the new D3V2 file under File.SqlitePath decides
            // the upgrade. Only when the old file exists and the new one does not does it delete
            // the old file, record DatabaseUpgrade = 1, remove the two completion settings by name
            // and return true. If both files exist, or the old one is gone, nothing changes and it
            // returns false. A failed delete is ignored and still counts as an upgrade.
            var oldDb = $"{File.SqlitePath}D3{File.SqliteFileType}";
            var newDb = $"{File.SqlitePath}D3V2{File.SqliteFileType}";

            if (System.IO.File.Exists(oldDb) && !System.IO.File.Exists(newDb))
            {
                try
                {
                    System.IO.File.Delete(oldDb);
                }
                catch
                {
                    // no handling for exceptions
                }

                RegistryHelper.SaveSetting(RegistrySettings.DatabaseUpgrade, 1);

                if (RegistryHelper.SettingExists("EntitlementCheckComplete"))
                {
                    RegistryHelper.DeleteSetting("EntitlementCheckComplete");
                }

                if (RegistryHelper.SettingExists("SWAGuidanceCheckComplete"))
                {
                    RegistryHelper.DeleteSetting("SWAGuidanceCheckComplete");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the thread that raises the wrapper's event. When the network comes back, each
        /// plugin whose completion setting reads 0 runs synchronously, Cirrus first and then
        /// guidance; a failure in the first is caught inside it, so the second still runs.
        /// _serviceInitialized then follows availability, so a lost network reports false to
        /// subscribers even after a successful start.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object sender, DdaNetworkAvailabilityEventArgs e)
        {
            _log?.Info($"{nameof(D3Service)} - {nameof(OnNetworkAvailabilityChanged)} - " +
                       $"OnNetworkAvailabilityChanged - Network Availability Changed: {e.IsAvailable}");

            if (e.IsAvailable)
            {
                // GetSetting is given 0 as its default, so an absent completion setting counts as
                // not complete and the plugin runs.
                if (RegistryHelper.GetSetting(RegistrySettings.EntitlementCheckComplete, 0) == 0)
                {
                    ExecuteCirrusPluginTask();
                }
                if (RegistryHelper.GetSetting(RegistrySettings.SWAGuidanceCheckComplete, 0) == 0)
                {
                    ExecuteGuidancePluginTask();
                }
            }

            _serviceInitialized = e.IsAvailable;
            SendServiceFinishedInitializingEvent(_serviceInitialized);
        }

        /// <summary>
        /// Runs the Cirrus plugin task through the loader by the two names given and waits for its
        /// result. Failures are logged and stored as INIT-106 but not rethrown, so the network
        /// handler carries on.
        /// </summary>
        private void ExecuteCirrusPluginTask()
        {
            _log?.Info($"{nameof(D3Service)} - {nameof(ExecuteCirrusPluginTask)} - ExecuteCirrusPluginTask - Execute CirrusPluginTask");
            try
            {
                var result = Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPlugin",
                                                "Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPluginTask",
                                                false);

                _log?.Debug($"{nameof(D3Service)} - {nameof(ExecuteCirrusPluginTask)} - Returned from SyncExecute CirrusPluginTask - Result: {result.Outcome}");
            }
            catch (Exception e)
            {
                _log?.Error(e, $"{nameof(D3Service)} - {nameof(ExecuteCirrusPluginTask)} - InitializationError {e.Message} ErrCode: INIT-106");
                _repository?.Insert(new Error
                {
                    Type = ErrorType.InitializationError,
                    Severity = ErrorSeverity.Critical,
                    Source = e.Source,
                    Code = "INIT-106",
                    Description = e.Message,
                    Exception = e.ToString()
                });
            }

            _log?.Info($"{nameof(D3Service)} - ExecuteCirrusPluginTask - " +
                      $"{nameof(ExecuteCirrusPluginTask)} Exit CirrusPluginTask");
        }

        /// <summary>
        /// Same pattern as ExecuteCirrusPluginTask for the guidance plugin, with failures stored as
        /// INIT-107.
        /// </summary>
        private void ExecuteGuidancePluginTask()
        {
            _log?.Info($"{nameof(D3Service)} - ExecuteGuidancePluginTask - ExecuteGuidancePluginTask - Execute SAPluginTask");
            try
            {
                var result = Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.SAPlugin.SAPlugin",
                                "Torritix.D3.WinSvc.Plugins.SAPlugin.SAPluginTask",
                                false);

                _log?.Debug($"{nameof(D3Service)} - {nameof(ExecuteGuidancePluginTask)} - Returned from SyncExecute SAPluginTask - Result: {result.Outcome}");
            }
            catch (Exception e)
            {
                _log?.Error(e, $"{nameof(D3Service)} - ExecuteGuidancePluginTask - InitializationError {e.Message} ErrCode: INIT-107");
                _repository?.Insert(new Error
                {
                    Type = ErrorType.InitializationError,
                    Severity = ErrorSeverity.Critical,
                    Source = e.Source,
                    Code = "INIT-107",
                    Description = e.Message,
                    Exception = e.ToString()
                });
            }

            _log?.Info($"{nameof(D3Service)} - ExecuteGuidancePluginTask - " +
                      $"{nameof(ExecuteGuidancePluginTask)} - Exit SAPluginTask");
        }

        /// <summary>
        /// Waits until the system is no longer in audit mode to proceed with the continue initializing the dda service.
        /// Provides a mechanism to delay dda service initialization while the system is performing SYSPREP sequences.
        /// </summary>
        private async Task AuditModeMonitorAsync()
        {
            // Although declared async, it waits with Thread.Sleep, which holds the timer thread
            // for the whole wait; InitializeService waits on it synchronously in any case. Errors
            // from the check are stored as INIT-108 and swallowed, so startup continues as if
            // audit mode had ended.
            EventLogHelper.WriteEvent($"ENTERING : Audit mode check.");
            _log?.Debug($"{nameof(D3Service)} - {nameof(AuditModeMonitorAsync)} - ENTERING : Audit mode check.");
            try
            {
                var isInAuditMode = await IsSystemInAuditModeAsync();
                if (isInAuditMode)
                {
                    EventLogHelper.WriteEvent($"Image State is not switched to IMAGE_STATE_COMPLETE yet; Waiting until Audit has completed before initializing service.");
                    _log?.Debug($"{nameof(D3Service)} - {nameof(AuditModeMonitorAsync)} - Image State is not switched to IMAGE_STATE_COMPLETE yet; Waiting until Audit has completed before initializing service.");
                    // Polls once a minute; every 15th poll, about every 15 minutes, it logs a
                    // still-waiting message and resets the counter. Example: polls 1 to 14 are
                    // silent, poll 15 logs and the count restarts at 0.
                    int counter = 0;
                    while (isInAuditMode)
                    {
                        counter++;
                        System.Threading.Thread.Sleep(60000);
                        if (counter % 15 == 0)
                        {
                            EventLogHelper.WriteEvent($"Image State is still in Audit Mode...");
                            _log?.Debug($"{nameof(D3Service)} - {nameof(AuditModeMonitorAsync)} - Image State is still in Audit Mode...");
                            counter = 0;
                        }

                        // Checked after each sleep, so a stop can take up to a minute to end this
                        // wait.
                        if (StopEventReceived)
                        {
                            EventLogHelper.WriteEvent($"Stop event received while waiting for system to complete Audit.");
                            _log?.Debug($"{nameof(D3Service)} - {nameof(AuditModeMonitorAsync)} - Stop event received while waiting for system to complete Audit.");
                            // Returning here ends the wait without an exception; InitializeService
                            // then sees the stop flag and ends before startup goes on.
                            return;
                        }
                        isInAuditMode = await IsSystemInAuditModeAsync();
                    }
                }
                EventLogHelper.WriteEvent($"Image State is not in System Audit Mode anymore, continuing with service initialzation.");
                _log?.Debug($"{nameof(D3Service)} - {nameof(AuditModeMonitorAsync)} - Image State is not in System Audit Mode anymore, continuing with service initialzation.");
            }
            catch (Exception e)
            {
                _log?.Error(e, $"{nameof(D3Service)} - {nameof(AuditModeMonitorAsync)} - InitializationError Error getting audit mode. ErrCode: INIT-108");
                await _repository?.InsertAsync(new Error
                {
                    Type = ErrorType.InitializationError,
                    Severity = ErrorSeverity.Critical,
                    Source = e.Source,
                    Code = "INIT-108",
                    Description = e.Message,
                    Exception = e.ToString()
                });
            }
            EventLogHelper.WriteEvent($"LEAVING : Audit mode check.");
            _log?.Debug($"{nameof(D3Service)} - {nameof(AuditModeMonitorAsync)} - LEAVING : Audit mode check.");
        }

        private async Task<bool> IsSystemInAuditModeAsync()
        {
            // The rule's Passed result is read as the system being in audit mode; each check uses
            // a new, empty PluginContext.
            var context = new PluginContext();
            var result = await new SystemInAuditMode().Execute(context);
            return result.Passed;
        }
        /// <summary>
        /// Waits until the system OOBE has completed to proceed with the continue initializing the dda service.
        /// Provides a mechanism to delay dda service initialization during OOBE for systems where Audit Mode is
        /// bypassed.
        /// </summary>
        private async Task OobeRunningAsync()
        {
            // When OOBE is in progress, it sets _RanOobe and polls every 10 seconds; after OOBE
            // ends, it records the exit time as now and sleeps one more minute. When OOBE is not
            // in progress, it takes the completion time from the registry instead. A stop during
            // the wait returns before any exit time is recorded, leaving _TimeExitedOobe at
            // MinValue. Errors are stored as INIT-111 and swallowed.
            EventLogHelper.WriteEvent($"ENTERING : Oobe check.");
            _log?.Debug($"{nameof(D3Service)} - {nameof(OobeRunningAsync)} - ENTERING : Oobe check.");
            try
            {
                var context = new PluginContext();
                var result = await new SystemOobeInProgress().Execute(context);
                if (result.Passed)
                {
                    EventLogHelper.WriteEvent($"System OOBE is in progress; Waiting until OOBE has completed before initializing service.");
                    _log?.Debug($"{nameof(D3Service)} - {nameof(OobeRunningAsync)} - System OOBE is in progress; Waiting until OOBE has completed before initializing service.");
                    _RanOobe = true;
                    // Logs on every 6th poll, about once a minute; the counter is never reset, and
                    // counter % 6 still matches at 6, 12, 18 and so on.
                    int counter = 0;
                    while (result.Passed)
                    {
                        counter++;
                        System.Threading.Thread.Sleep(10000);
                        if (counter % 6 == 0)
                        {
                            EventLogHelper.WriteEvent($"System OOBE still in progress...");
                            _log?.Debug($"{nameof(D3Service)} - {nameof(OobeRunningAsync)} - System OOBE still in progress...");
                        }

                        // Checked after each 10-second sleep, so a stop ends the wait within about
                        // 10 seconds and skips both the exit-time record and the final one-minute
                        // sleep.
                        if (StopEventReceived)
                        {
                            EventLogHelper.WriteEvent($"Stop event received while waiting for system to complete OOBE.");
                            _log?.Debug($"{nameof(D3Service)} - {nameof(OobeRunningAsync)} - Stop event received while waiting for system to complete OOBE.");
                            return;
                        }
                        result = await new SystemOobeInProgress().Execute(context);
                    }
                    //make sure OOBE really is done and Windows has actually switched back to the newly created user before continuing
                    _TimeExitedOobe = System.DateTime.UtcNow; 
                    EventLogHelper.WriteEvent($"System OOBE is no longer in progress.  Waiting 1 minute...");
                    _log?.Debug($"{nameof(D3Service)} - {nameof(OobeRunningAsync)} - System OOBE is no longer in progress.  Waiting 1 minute...");
                    System.Threading.Thread.Sleep(60000);
                    EventLogHelper.WriteEvent($"Continuing with service startup.");
                    _log?.Debug($"{nameof(D3Service)} - {nameof(OobeRunningAsync)} - Continuing with service startup.");
                }
                else
                {
                    // Used when OOBE is not running at service start, so the criteria check still
                    // gets an exit time.
                    _TimeExitedOobe = RegistryHelper.GetOobeCompleteDateInUtc();
                }
            }
            catch (Exception e)
            {
                _log?.Error(e, $"{nameof(D3Service)} - {nameof(OobeRunningAsync)} - InitializationError Error checking OOBE mode. ErrCode: INIT-111");
                await _repository?.InsertAsync(new Error
                {
                    Type = ErrorType.InitializationError,
                    Severity = ErrorSeverity.Critical,
                    Source = e.Source,
                    Code = "INIT-111",
                    Description = e.Message,
                    Exception = e.ToString()
                });
            }
            EventLogHelper.WriteEvent($"LEAVING : Oobe check.");
            _log?.Debug($"{nameof(D3Service)} - {nameof(OobeRunningAsync)} - LEAVING : Oobe check.");
        }

        /// <summary>
        /// Handles the unhandled exceptions that may terminate the D3Service.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Records only a fixed INIT-101 message; the exception carried in e is neither logged
            // nor stored. Before InitializeService resolves the repository, only the log entry is
            // written.
            var message = $"InitializationError Service erred. ErrCode: INIT-101";
            _log?.Error($"{nameof(D3Service)} - {nameof(UnhandledException)} - " + message);
            _repository?.Insert(new Error
            {
                Type = ErrorType.InitializationError,
                Severity = ErrorSeverity.Critical,
                Code = "INIT-101",
                Description = message
            });
        }



        #endregion

        /// <summary>
        /// Finds the ClientApplication whose MessageId matches id and moves READY_TO_INSTALL to
        /// IN_PROGRESS or FAILED_TO_INSTALL to FAILED_TO_START; any other status is left as it is.
        /// The registry notification is sent whenever a matching row exists, even if its status was
        /// not changed, and no match does nothing. Cancellation is swallowed silently; other errors
        /// are stored as UICMD-126.
        /// </summary>
        public async Task SetActionTakenAsync(Guid id)
        {
            try
            {
                var cap = (await _repository.SelectAsync<ClientApplication>()).FirstOrDefault(t => t.MessageId == id);
                if (cap != null)
                {
                    switch (cap.ApplicationStatus)
                    {
                        case ClientApplicationStatus.READY_TO_INSTALL:
                            cap.ApplicationStatus = ClientApplicationStatus.IN_PROGRESS;
                            _log?.Debug($"{nameof(D3Service)} - {nameof(SetActionTakenAsync)} - " +
                                $"Setting Entitlement ID: {id} Application Status to: {cap.ApplicationStatus}");
                            await _repository.UpdateAsync<ClientApplication>(cap);
                            break;
                        case ClientApplicationStatus.FAILED_TO_INSTALL:
                            cap.ApplicationStatus = ClientApplicationStatus.FAILED_TO_START;
                            _log?.Debug($"{nameof(D3Service)} - {nameof(SetActionTakenAsync)} - " +
                                $"Setting Entitlement ID: {id} Application Status to: {cap.ApplicationStatus}");
                            await _repository.UpdateAsync<ClientApplication>(cap);
                            break;
                    }

                    // Update registry
                    var belveDorPluginNotification = DependencyInjector.GetDependency<D3.WinSvc.Controller.BELVEDORPluginControl.INGAPluginNotification>();
                    belveDorPluginNotification.BELVEDORPluginRegistryNotification();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _log?.Error(e, $"{nameof(D3Service)} - {nameof(SetActionTakenAsync)} - " +
                    $"UICommandError {e.Message} ErrCode: UICMD-126");

                await _repository?.InsertAsync(new Error
                {
                    Type = ErrorType.UICommandError,
                    Severity = ErrorSeverity.Error,
                    Source = e.Source,
                    Code = "UICMD-126",
                    Description = e.Message,
                    Exception = e.ToString()
                });
            }
        }

        private async Task UpdateMessageStatusAsync(string newVersion)
        {
            if (string.IsNullOrEmpty(newVersion))
            {
                return;
            }

            var versionNeonFields = await _repository.WhereAsync<NeonField>(nf => nf.Value == newVersion
                                                            && nf.Name == MessageSync.UpdateD3ApplicationVersionAttributeKey)
                                                     .ConfigureAwait(false);

            var versionField = versionNeonFields?
                                    .OrderByDescending(nf => nf.MessageRefId)
                                    .FirstOrDefault();

            if (versionField == null)
            {
                return;
            }

            var updateMessage = (await _repository.WhereAsync<Message>(m => m.Id == versionField.MessageRefId)
                                                    .ConfigureAwait(false)
                                                    ).FirstOrDefault();
            if (updateMessage != null)
            {
                updateMessage.MessageStatus = ServerMessageStatus.COMPLETE;
                await EntityUpdateHelper.UpdateMessageEntityAsync(_repository, updateMessage).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Makes sure the service's key under HKLM\SYSTEM\CurrentControlSet\Services exists. A
        /// read-only open decides whether it is already there; only if not is it opened writable
        /// and, if still missing, created. Writing under HKLM needs administrative rights, so
        /// failures such as denied access are stored as INIT-109 and not rethrown.
        /// </summary>
        public void EnsureDefaultSubKeyExists()
        {
            try
            {
                var localMachine = Registry.LocalMachine;
                var subkey = @"SYSTEM\CurrentControlSet\Services\" + LocalSettings.WindowsServiceName;

                // Open the subkey if exists
                using (RegistryKey rk = localMachine.OpenSubKey(subkey))
                {
                    // if the subkey is not null, it already exists
                    if (rk != null)
                    {
                        return;
                    }
                }

                using (RegistryKey rk = localMachine.OpenSubKey(subkey, true))
                {
                    // otherwise create a new one
                    if (rk == null)
                    {
                        localMachine.CreateSubKey(subkey);
                    }
                }
            }
            catch (Exception e)
            {
                _log?.Error(e, $"{nameof(D3Service)} - {nameof(EnsureDefaultSubKeyExists)} - InitializationError Error creating default sub key. ErrCode: INIT-109");
                _repository?.Insert(new Error
                {
                    Type = ErrorType.InitializationError,
                    Severity = ErrorSeverity.Critical,
                    Source = e.Source,
                    Code = "INIT-109",
                    Description = e.Message,
                    Exception = e.ToString()
                });
            }
        }

        /// <summary>
        /// Makes sure the service key exists first, then opens HKLM\SOFTWARE under the manufacturer
        /// name writable and deletes the application's subtree with all its subkeys and values. A
        /// missing manufacturer key leaves rk null and nothing happens. A missing application
        /// subkey makes DeleteSubKeyTree throw ArgumentException, which the catch stores as
        /// INIT-103.
        /// </summary>
        public void CleanUpSetting()
        {
            var subkey = @"SOFTWARE\" + File.ManufacturerName;
            EnsureDefaultSubKeyExists();

            // Open the subkey if exists
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(subkey, true))
            {
                try
                {
                    rk?.DeleteSubKeyTree(File.AppName);
                }
                catch (Exception e)
                {
                    _log?.Error(e, $"{nameof(D3Service)} - {nameof(CleanUpSetting)} - InitializationError Error deleting default sub key. ErrCode: INIT-103");
                    _repository?.Insert(new Error
                    {
                        Type = ErrorType.InitializationError,
                        Severity = ErrorSeverity.Critical,
                        Source = e.Source,
                        Code = "INIT-103",
                        Description = e.Message,
                        Exception = e.ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Runs the check on the thread pool with the service's token; once D3ServiceStop has
        /// cancelled the token, a check that has not yet started ends as cancelled and awaiting it
        /// throws.
        /// </summary>
        public async Task<bool> DoesItMeetOobeCriteriaAsync()
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(DoesItMeetOobeCriteriaAsync)} - DoesItMeetOobeCriteria enter");
            // Use Task.Run to make a entirely background task and so the command doesn't block the uI thread
           return await Task.Run(() =>
            {
                _log?.Debug($"{nameof(D3Service)} - {nameof(DoesItMeetOobeCriteriaAsync)} - Notification message received");
                bool meetsCriteria = false;

                try
                {
                    // Build 22000 and later is treated as Windows 11, where the OOBE exit time
                    // must be known and hasOobeQuietPeriodExpired must return true; on earlier
                    // builds a known exit time is enough. Example: build 19045 with an exit time
                    // qualifies, while build 22621 with an exit time qualifies only once
                    // hasOobeQuietPeriodExpired agrees. Any build with _TimeExitedOobe at MinValue
                    // fails. Short-circuiting means hasOobeQuietPeriodExpired is only called when
                    // the exit time is known.
                    bool isWin11 = Environment.OSVersion.Version.Build >= 22000;

                    if ((isWin11 && (_TimeExitedOobe > DateTime.MinValue && hasOobeQuietPeriodExpired())) ||
                        (!isWin11 && _TimeExitedOobe > DateTime.MinValue)) 
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(DoesItMeetOobeCriteriaAsync)} - System meets the OOBE conditions for entitlement notification");
                        meetsCriteria = true;
                    }
                    else
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(DoesItMeetOobeCriteriaAsync)} - System does not meet the conditions for entitlement notification");
                        EventLogHelper.WriteEvent($"System does not meet the conditions for entitlement notification.");
                        meetsCriteria = false;
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    // Errors leave the result false and are stored under UICMD-113, the same code
                    // HasEntitlementsToNotifyAsync uses, so the stored code alone does not tell
                    // the two apart.
                    _log?.Error(e, $"{nameof(D3Service)} - {nameof(DoesItMeetOobeCriteriaAsync)} - " +
                        $"UICommandError {e.Message} ErrCode: UICMD-113");

                    _repository?.Insert(new Error
                    {
                        Type = ErrorType.UICommandError,
                        Severity = ErrorSeverity.Error,
                        Source = e.Source,
                        Code = "UICMD-113",
                        Description = e.Message,
                        Exception = e.ToString()
                    });
                }
                return meetsCriteria;
            }, _cancellationToken);
        }

        /// <summary>
        /// Gets a count from GetNotificationCountAsync on the thread pool and passes it to
        /// SetD3HasEntitlementsToShowBasedOnNotificationCount. Returns true only when the count is
        /// above zero. On an error or a cancellation inside the body, the count stays 0 and the
        /// result is false.
        /// </summary>
        public async Task<bool> HasEntitlementsToNotifyAsync()
        {
            _log?.Debug($"{nameof(D3Service)} - {nameof(HasEntitlementsToNotifyAsync)} - HasEntitlementsToNotifyAsync enter");
            // Use Task.Run to make a entirely background task and so the command doesn't block the uI thread
            return await Task.Run(async () =>
            {
                _log?.Debug($"{nameof(D3Service)} - {nameof(HasEntitlementsToNotifyAsync)} - Notification message received");
                int notificationCount = 0;

                try
                {
                    notificationCount = await GetNotificationCountAsync(_repository);
                    EventLogHelper.WriteEvent($"Found {notificationCount} entitlement notifications to send.");
                    _log?.Debug($"{nameof(D3Service)} - {nameof(HasEntitlementsToNotifyAsync)} - Found {notificationCount} entitlement notifications to send.");
                    SetD3HasEntitlementsToShowBasedOnNotificationCount(notificationCount);

                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    _log?.Error(e, $"{nameof(D3Service)} - {nameof(HasEntitlementsToNotifyAsync)} - " +
                        $"UICommandError {e.Message} ErrCode: UICMD-113");

                    await _repository?.InsertAsync(new Error
                    {
                        Type = ErrorType.UICommandError,
                        Severity = ErrorSeverity.Error,
                        Source = e.Source,
                        Code = "UICMD-113",
                        Description = e.Message,
                        Exception = e.ToString()
                    });
                }
                return notificationCount > 0;
            }, _cancellationToken);
        }
    }
}
