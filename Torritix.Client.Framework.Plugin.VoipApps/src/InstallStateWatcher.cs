/*
 * Watches the Windows uninstall registry for one product and reports when it becomes installed,
 * uninstalled or changes version. The caller passes keys by WatcherKeyType and a callback. Start
 * reads a baseline through GetCurrentState, then subscribes WMI RegistryTreeChangeEvent watchers
 * on HKEY_LOCAL_MACHINE uninstall paths and on the current user's HKEY_USERS paths. Each registry
 * event starts a thread that waits five seconds, re-reads the state and compares it with the
 * stored baseline before calling back. A Logon or Unlock event for a new session restarts the
 * watchers, so the user query follows that session's user.
 */
using Torritix.Obviria.Interop;
using TorvoRia;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Management;
using LorveVan;
using System.Security.Principal;
using System.Linq;
using Torritix.Obviria.FrameworkCore.Storage;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Logger;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Configuration;
using Windows.Management.Deployment;

namespace RalveZa.Plugin.VoipAppsPlugin
{
    public class InstallStateWatcher
    {
        public delegate void InstallCallback(InstallState installState);
        /// <summary>
        /// Result of one GetCurrentState probe. installed is the OR of the two scope flags, and
        /// version stays empty when no probe finds the product.
        /// </summary>
        public class InstallInformation
        {
            public bool currentUserInstalled;
            public bool localMachineInstalled;
            public bool installed;
            public string version = string.Empty;
        }

        /// <summary>
        /// Says which probe an entry feeds. The two product keys are uninstall subkey names read
        /// under HKEY_USERS\&lt;SID&gt; or HKEY_LOCAL_MACHINE. The upgrade code is first resolved
        /// to an MSI product code. The package name is looked up for the user through
        /// PackageManager.
        /// </summary>
        public enum WatcherKeyType
        {
            CurrentUserProductKey,
            LocalMachineProductKey,
            ProductUpgradeCode,
            PackageFullName
        }
        
        /// <summary>
        /// Value passed to the callback. VersionChanged is used only when both the old and the new
        /// readings are installed.
        /// </summary>
        public enum InstallState
        {
            Installed = 0,
            Uninstalled,
            VersionChanged
        }

        /// <summary>
        /// Replaced by the constructor argument when that is non-null. Otherwise it stays empty and
        /// nothing is subscribed.
        /// </summary>
        private readonly Dictionary<WatcherKeyType, string> _KeyDictionary = new Dictionary<WatcherKeyType, string>();
        /// <summary>
        /// Baseline that CheckInstallInformation compares against. Start sets it, and every
        /// comparison replaces it.
        /// </summary>
        private InstallInformation _InstallInformation = new InstallInformation();
        private ManagementEventWatcher _UserModeInstallerWatcher;
        private ManagementEventWatcher _MachineModeInstallerWatcher;
        private const int _DelaySecondForInitialize = 5;
        private InstallCallback _InstallCallback;
        private bool _StartMonitor;
        /// <summary>
        /// Taken with TryEnter, so only one re-check runs at a time; events that arrive meanwhile
        /// are dropped rather than queued.
        /// </summary>
        private readonly object _EventLock = new object();
        /// <summary>
        /// Serializes logon handling so that two logon events cannot run Restart at the same time.
        /// </summary>
        private readonly object _LogonLock = new object();
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InstallStateWatcher));
        /// <summary>
        /// Starts at 0, so the first Logon or Unlock event carrying any other id triggers a
        /// restart.
        /// </summary>
        private uint _SessionID;
        /// <summary>
        /// Backslashes are doubled because the path is placed inside a WQL string literal.
        /// CheckRegistryPathExist turns them back into single ones for direct registry access.
        /// </summary>
        private readonly String rootPath = "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Uninstall";
        private readonly String wow6432RootPath = "SOFTWARE\\\\WOW6432Node\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Uninstall";
        private readonly String packageNamePath = "SOFTWARE\\\\Classes\\\\PackagedCom\\\\Package";
        /// <summary>
        /// In milliseconds, this is both the settle delay before a re-check and the wait between
        /// key-existence retries. With RETRY_BOUND at 12, a missing key is polled for about 60
        /// seconds.
        /// </summary>
        private const Int32 RETRY_PERIOD = 5000;
        private const int RETRY_BOUND = 12;

        /// <summary>
        /// Subscribes to logon events only when at least one key is given. With no keys the
        /// callback is never stored, so HandleRegistryChanged returns without doing anything.
        /// </summary>
        public InstallStateWatcher(Dictionary<WatcherKeyType, string> KeyDictionary, InstallCallback callback)
        {
            if (KeyDictionary != null)
            {
                _KeyDictionary = KeyDictionary;
            }
            if(_KeyDictionary.Count > 0)
            {
                _InstallCallback = callback;
                // Removing the handler before adding it keeps this instance from being attached
                // twice.
                LogonUser.EventOccurred -= LogonUser_EventOccurred;
                LogonUser.EventOccurred += LogonUser_EventOccurred;
            }
        }


        [ExcludeFromCodeCoverage]
        void LogonUser_EventOccurred(Object sender, LogonEventArgs e)
        {
            LogonUser_EventOccurredInternal(sender, e);
        }

        Task LogonUser_EventOccurredInternal(Object sender, LogonEventArgs e)
        {
            _Logger.Info(string.Format("{0} sessionID:{1}, Type:{2}", nameof(LogonUser_EventOccurred), e.SessionId, e.Type));
            // The work runs on a pool task so the event source is not held up.
            return Task.Run(() =>
            {
                lock (_LogonLock)
                {
                    // Only a Logon or Unlock for a session other than the stored one restarts the
                    // watchers. Afterwards the active console session id is stored, not the
                    // event's id.
                    if (_SessionID!=e.SessionId)
                    {
                        if (e.Type == LogonEventType.Unlock || e.Type == LogonEventType.Logon)
                        {
                            Restart();
                            _SessionID = Kernel.WTSGetActiveConsoleSessionId();
                        }
                    }
                }
            });
        }


        /// <summary> Starts this object.</summary>
        ///
        /// <returns> True if it succeeds, false if it fails.</returns>

        public bool Start()
        {
            _Logger.Info("Try to monitor registry key:"+ String.Join(",",_KeyDictionary.Select(kvp => kvp.Key.ToString() + ": " + kvp.Value)));
            // A second Start while running returns true without touching the watchers; only Stop
            // clears the flag.
            if (_StartMonitor)
            {
                _Logger.Info("Already monitor registry rey, return immediately.");
                return _StartMonitor;
            }

            try
            {
                // The baseline is read first, so later events are compared against the state at
                // start time.
                _InstallInformation = GetCurrentState();

                string query = "SELECT * FROM RegistryTreeChangeEvent WHERE (Hive = 'HKEY_LOCAL_MACHINE' AND (";
                String condition = string.Empty;

                // Machine-scope keys watch both the 64-bit and the WOW6432Node uninstall trees,
                // giving a query ending in AND ((RootPath = '…Uninstall') OR (RootPath =
                // '…WOW6432Node…Uninstall'))).
                if ( _KeyDictionary.ContainsKey(WatcherKeyType.LocalMachineProductKey) || _KeyDictionary.ContainsKey(WatcherKeyType.ProductUpgradeCode))
                {
                    condition += "(RootPath = '" + rootPath + "')";
                    condition += " OR ";
                    condition += "(RootPath = '" + wow6432RootPath + "')";
                }

                query += condition;
                query += "))";

                // Without machine-scope keys the query is left incomplete and never used.
                if (!string.IsNullOrEmpty(condition))
                {
                    WqlEventQuery wqlEventQuery1 = new WqlEventQuery(query);
                    // The EventArrived handler is attached only when the watcher is created. An
                    // existing watcher is just restarted, so the handler is not added twice.
                    if (_MachineModeInstallerWatcher == null)
                    {
                        _MachineModeInstallerWatcher = new ManagementEventWatcher(wqlEventQuery1);
                        _MachineModeInstallerWatcher.EventArrived += (sender, args) => LocalMachineUninstallKeyValueChanged();
                        _MachineModeInstallerWatcher.Start();
                    }
                    else
                    {
                        _MachineModeInstallerWatcher.Start();
                    }
                }

                // The user-scope watcher is set up on a separate task inside LogonUser.Execute,
                // with the SID taken from WindowsIdentity.GetCurrent(). Start does not wait for
                // this task, so it reports success before this watcher exists.
                LogonUser.Execute(()=> {
                    Task.Run(() => {
                        WindowsIdentity user = WindowsIdentity.GetCurrent();

                        // start monitor HKEY_Users
                        string userQuery = "SELECT * FROM RegistryTreeChangeEvent WHERE (Hive = 'HKEY_USERS' AND (";
                        string userCondition = string.Empty;

                        if (_KeyDictionary.ContainsKey(WatcherKeyType.CurrentUserProductKey) || _KeyDictionary.ContainsKey(WatcherKeyType.PackageFullName))
                        {
                            userCondition += "(RootPath = '" + user.User.Value + "\\\\" + rootPath + "')";
                            userCondition += " OR ";
                            userCondition += "(RootPath = '" + user.User.Value + "\\\\" + packageNamePath + "')";
                        }

                        userQuery += userCondition;
                        userQuery += "))";

                        if (!string.IsNullOrEmpty(userCondition))
                        {
                            // Each user path is polled up to 12 times, five seconds apart, and
                            // created if it is still missing before the watcher subscribes. This
                            // can hold the task for about a minute.
                            CheckRegistryPathExist("HKEY_USERS\\" + user.User.Value + "\\" + rootPath.Replace("\\\\", "\\"));
                            CheckRegistryPathExist("HKEY_USERS\\" + user.User.Value + "\\" + packageNamePath.Replace("\\\\", "\\"));

                            WqlEventQuery wqlEventQuery2 = new WqlEventQuery(userQuery);
                            if (_UserModeInstallerWatcher == null)
                            {
                                _UserModeInstallerWatcher = new ManagementEventWatcher(wqlEventQuery2);
                                _UserModeInstallerWatcher.EventArrived += (sender, args) => CurrentUserUninstallKeyValueChanged();
                                _UserModeInstallerWatcher.Start();
                            }
                            else
                            {
                                _UserModeInstallerWatcher.Start();
                            }
                        }
                    });
                }, "");

                // Set even though the user-watcher task may still be pending, or may later fail.
                _StartMonitor = true;
            }
            catch (Exception ex)
            {
                // An exception leaves _StartMonitor false, so a later Start tries again. A machine
                // watcher created before the failure is kept and then restarted.
                _Logger.Error("Start to monitor  registry rey", ex);
                return false;
            }

            _Logger.Info("Start to monitor  registry rey");
            return _StartMonitor;

        }


        /// <summary> Stops this object.</summary>
        public void Stop()
        {
            // Watchers are disposed and set to null so the next Start builds fresh ones, with a
            // user query for whoever is then logged on.
            if (_UserModeInstallerWatcher != null)
            {
                _UserModeInstallerWatcher.Stop();
                _UserModeInstallerWatcher.Dispose();
                _UserModeInstallerWatcher = null;
            }

            if (_MachineModeInstallerWatcher != null)
            {
                _MachineModeInstallerWatcher.Stop();
                _MachineModeInstallerWatcher.Dispose();
                _MachineModeInstallerWatcher = null;
            }
            // Cleared so that Start no longer returns early.
            _StartMonitor = false;
        }

        /// <summary> Query if this object is started.</summary>
        ///
        /// <returns> True if started, false if not.</returns>

        public bool IsStarted()
        {
            return _StartMonitor;
        }

        /// <summary>
        /// Probes in a fixed order: current-user product key, then machine MSI via upgrade code,
        /// then machine product key, then packaged app for the user. Each later probe runs only if
        /// the earlier ones found nothing. The version comes from whichever probe succeeds.
        /// </summary>
        public InstallInformation GetCurrentState()
        {
            string keyValue;
            InstallInformation state = new InstallInformation();

            if (_KeyDictionary.TryGetValue(WatcherKeyType.CurrentUserProductKey, out keyValue))
            {
                LogonUser.Execute(() => {
                    WindowsIdentity user = WindowsIdentity.GetCurrent();
                    state.currentUserInstalled = ProductInfo.IsInstalled("HKEY_USERS\\" +user.User.Value, keyValue);
                    if (state.currentUserInstalled)
                    {
                        state.version = ProductInfo.GetDisplayVersion("HKEY_USERS\\" + user.User.Value, keyValue);
                    }
                }, "");
            }

            string productUpgradeCodeKeyValue;
            string localMachineKeyValue;
            string packageFullName;

            // If the upgrade code maps to an empty product code, the machine check is skipped.
            if (_KeyDictionary.TryGetValue(WatcherKeyType.ProductUpgradeCode, out productUpgradeCodeKeyValue) && !state.currentUserInstalled)
            {
                var productCode = ProductInfo.GetMsiLocalMachineProductCode(productUpgradeCodeKeyValue);
                if (!string.IsNullOrEmpty(productCode))
                {
                    state.localMachineInstalled = ProductInfo.IsInstalled("HKEY_LOCAL_MACHINE", productCode);
                    if (state.localMachineInstalled)
                    {
                        state.version = ProductInfo.GetDisplayVersion("HKEY_LOCAL_MACHINE", productCode);
                    }
                }
            }

            if (_KeyDictionary.TryGetValue(WatcherKeyType.LocalMachineProductKey, out localMachineKeyValue) && !state.currentUserInstalled && !state.localMachineInstalled)
            {
                state.localMachineInstalled = ProductInfo.IsInstalled("HKEY_LOCAL_MACHINE", localMachineKeyValue);
                if (state.localMachineInstalled)
                {
                    state.version = ProductInfo.GetDisplayVersion("HKEY_LOCAL_MACHINE", localMachineKeyValue);
                }
            }

            if (_KeyDictionary.TryGetValue(WatcherKeyType.PackageFullName, out packageFullName) && !state.currentUserInstalled && !state.localMachineInstalled)
            {
                LogonUser.Execute(() => {
                    try
                    {
                        WindowsIdentity user = WindowsIdentity.GetCurrent();
                        PackageManager pm = new PackageManager();
                        // The first package with a non-empty install path counts as a current-user
                        // install.
                        foreach (Windows.ApplicationModel.Package package in pm.FindPackagesForUser(user.User.Value, packageFullName))
                        {
                            if (!string.IsNullOrEmpty(package.InstalledPath))
                            {
                                _Logger.Info("package found " + package.DisplayName + ", "+ package.InstalledPath);
                                state.currentUserInstalled = true;
                                state.version = (package?.Id?.Version.Major + "." + package?.Id?.Version.Minor + "." + package?.Id?.Version.Build + "." + package?.Id?.Version.Revision);
                                break;
                            }                            
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Fail to check by package full name", ex);
                    }
                }, "");
            }

            // Installed in either scope counts as installed.
            state.installed = state.currentUserInstalled || state.localMachineInstalled;

            _Logger.Info(string.Format("Current key {0}. installed state : LocalMachineInstalled ({1}), CurrentUserInstalled({2}), Version({3})", string.Join(",", _KeyDictionary.Select(kvp => kvp.Key.ToString() + ": " + kvp.Value)), state.localMachineInstalled, state.currentUserInstalled, state.version));
            return state;

        }

        [ExcludeFromCodeCoverage]
        private void LocalMachineUninstallKeyValueChanged()
        {
            // A new thread per event lets the WMI callback return at once while the handler
            // sleeps.
            Thread th = new Thread(new ThreadStart(HandleRegistryChanged));
            th.Start();
        }

        [ExcludeFromCodeCoverage]
        private void CurrentUserUninstallKeyValueChanged()
        {
            Thread th = new Thread(new ThreadStart(HandleRegistryChanged));
            th.Start();
        }

        [ExcludeFromCodeCoverage]
        private void HandleRegistryChanged()
        {
            if (_InstallCallback == null)
            {
                return;
            }
            var lockTaken = false;
            try
            {
                // TryEnter with no timeout returns immediately. If another re-check holds the
                // lock, this event is skipped.
                Monitor.TryEnter(_EventLock, ref lockTaken);
                if (lockTaken)
                {
                    _Logger.Info("HandleRegistryChanged start");

                    // without any sleep after the registry changed, the event may be sent before the uninstall finished
                    Thread.Sleep(RETRY_PERIOD);

                    CheckInstallInformation();
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("HandleRegistryChanged failed", ex);
            }
            finally
            {
                if (lockTaken)
                {
                    _Logger.Info("HandleRegistryChanged leave");
                    Monitor.Exit(_EventLock);
                }
            }
        }

        private void CheckInstallInformation()
        {
            InstallInformation newInstallInformation = GetCurrentState();
            // Example: an old reading installed at 1.0 and a new one at 1.1 gives VersionChanged.
            // The same version, compared case-insensitively, gives no callback. Any other pairing,
            // including two uninstalled readings in a row, calls back Installed or Uninstalled
            // from the new reading.
            if (newInstallInformation.installed && _InstallInformation.installed)
            {
                if (string.Compare(newInstallInformation.version, _InstallInformation.version, true, CultureInfo.InvariantCulture) != 0)
                {
                    _InstallCallback(InstallState.VersionChanged);
                }
            }
            else
            {
                _InstallCallback(newInstallInformation.installed ? InstallState.Installed : InstallState.Uninstalled);
            }

            // The baseline always moves to the new reading, even when no callback fired.
            _InstallInformation = newInstallInformation;
        }

        private void Restart()
        {
            _Logger.Info("Restart restart InstallerWatcher");
            // Start rereads the baseline, so a change made while the watchers were stopped is
            // absorbed into it without a callback.
            Stop();
            Start();
        }

        [ExcludeFromCodeCoverage]
        private void CheckRegistryPathExist(String registryPath)
        {
            int count = 0;
            var result = Registry.KeyExists(registryPath);
            // Checks once, then retries at most RETRY_BOUND times, RETRY_PERIOD apart.
            while (!result && count < RETRY_BOUND)
            {
                Thread.Sleep(RETRY_PERIOD);
                count++;
                result = Registry.KeyExists(registryPath);
            }
            if (!result)
            {
                // try to create the path
                Registry.CreateKey(registryPath);
            }
        }
    }
}
