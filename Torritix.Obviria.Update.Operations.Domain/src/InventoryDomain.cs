/*
 * Keeps a local inventory collector executable current and turns its XML output into an Inventory
 * model. UpdateInventoryCollectorFromCatalog compares the installed collector's file version with
 * a catalog entry and, when the catalog is newer, GetLatestIC downloads it through
 * DownloadLatestIC, which checks a hash and a signature before the file is swapped in.
 * GetLatestInventoryXmlFile decides whether the cached XML can be reused or must be regenerated by
 * GetUpdatedInventoryXmlFile, which runs the collector and, while the optimized-download flag is
 * on, can fall back to a catalog refresh and re-enter itself. GetInventory and
 * GetExistingInventory parse that XML with ScanInventory and map OS, system, device and
 * application data into the newer model types. State shared across calls includes the regeneration
 * flag set after a collector update, the cached system ID and the API override for the default
 * source location.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// The work is done by static members; the only instance member is ICExist, which records its
    /// last answer in _isicExist.
    /// </summary>
    internal class InventoryDomain
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InventoryDomain));
    
        /// <summary>
        /// Set by ICExist to mirror the value it returns.
        /// </summary>
        private bool _isicExist = false;

        /// <summary>
        /// Process-wide cache of the system ID, filled only when WMI or the inventory file yields a
        /// value, so a lookup that returned empty is tried again on the next GetSystemId call.
        /// </summary>
        private static string _systemId = string.Empty;

        /// <summary>
        /// Set to true once GetLatestIC has swapped in a new collector, so
        /// IsDirtyInventoryXmlFileCache reports the cached XML as stale; cleared only when
        /// GetUpdatedInventoryXmlFile produces output that passes validation.
        /// </summary>
        private static bool _regenrateICOutput = false;

        #region Constant Members
        /// <summary>
        /// Milliseconds between progress log lines and updateStage callbacks while the collector
        /// runs.
        /// </summary>
        private const int IC_PROGRESS_REPORT_INTERVAL = 2000;
        /// <summary>
        /// Elapsed milliseconds at which the square-root progress curve would reach 1.0; the
        /// reported value is capped at 0.95, which is reached at about 180,500 ms.
        /// </summary>
        private const double IC_PROGRESS_REPORT_BASELINE = 200000d;
        /// <summary>
        /// Argument names passed to the collector as -name=value pairs when the command line is
        /// built in GetUpdatedInventoryXmlFile.
        /// </summary>
        private const string IC_ARG_DRIVERPATH = "driverimagepath";
        private const string IC_ARG_DRIVERVERSION = "driverversion";
        private const string IC_ARG_COMPONENTID = "componentid";
        private const string IC_ARG_OUTPARAMETER = "outc";
        /// <summary>
        /// A remediation driver path may hold only word characters, whitespace and the listed
        /// punctuation, and must end in a dot and exactly three word characters, e.g.
        /// C:\Drivers\net.sys passes.
        /// </summary>
        private const string REMED_DRIVER_PATH_REGEX = @"^[\w\s-:.\\\/]+\.[\w]{3}$";
        private const string REMED_DRIVER_VERSION_REGEX = @"^[\p{N}\.]+$";
        /// <summary>
        /// A component ID must be one or more digits, with no sign, spaces or separators.
        /// </summary>
        private const string REMED_APP_COMPONENT_ID_REGEX = @"^[\d]+$";
        #endregion

        #region Public Members
        /// <summary>
        /// Tri-state override: null defers to the user setting, while a true or false assigned from
        /// an API call takes precedence over it.
        /// </summary>
        public static bool? IsDefaultSourceLocationFromApi = null;

        public static bool IsDefaultSourceLocation
        {
            get
            {
                if (IsDefaultSourceLocationFromApi == true)
                    return true;
                if (IsDefaultSourceLocationFromApi == false)
                    return false;
                // Reached only while no API override has been assigned.
                return Torritix.Obviria.UserSettings.Configuration.Settings.General.EnableDefaultTorritixCatalog;
            }
        }

        /// <summary>
        /// Decides whether the catalog collector should replace the local one and, if so, hands off
        /// to GetLatestIC. Demo mode and a null catalog entry stop here without downloading. When a
        /// local copy exists, its file version is compared with the catalog version and an equal or
        /// newer local version ends the method; a missing local file skips the comparison and goes
        /// straight to the hash check.
        /// </summary>
        public static void UpdateInventoryCollectorFromCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, PdkCatalog inventoryComponent)
        {
            _Logger.Info("Checking for updated inventory collector");

            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug("Inventory collector will not be updated in demo mode.");
                return;
            }

            if (null == inventoryComponent)
            {
                _Logger.Warn("No inventory component was provided. Inventory collector will not be updated.");
                return;
            }

            var localInventoryAppPath = InventoryCollector.ExecutablePathName;

            var inventoryDomain = new InventoryDomain();
            if (inventoryDomain.ICExist(localInventoryAppPath))
            {
                var localAppVersion = GetFileVersion(localInventoryAppPath);
                _Logger.Info($"Current inventory collector version: {localAppVersion}");

                if (localAppVersion.CompareTo(inventoryComponent.Version) >= 0)
                {
                    _Logger.Info("Inventory collector is up to date.");
                    return;
                }
            }

            // With a null HashDictionary the null-conditional comparison is false, so this guard
            // stops only an empty dictionary; DownloadLatestIC still rejects a file when it finds
            // no hash to check.
            if (inventoryComponent.HashDictionary?.Count == 0)
            {
                _Logger.Warn("The inventory collector component did not provide the required security. Inventory collector will not be updated.");
                return;
            }
            _Logger.Info("Getting the latest inventory collector.");
            GetLatestIC(appName, proxyInfo, cancellationToken, inventoryComponent, localInventoryAppPath);
        }

        /// <summary>
        /// Downloads the collector to downloadPath and accepts it only after both a catalog hash
        /// match and the signature check pass, returning true on success. BaseLocationProtocols is
        /// a space-separated list tried in order, e.g. "https http"; the loop moves to the next
        /// protocol only when the download leaves no file at downloadPath. A failed hash or
        /// signature check deletes the file and ends the loop without trying later protocols.
        /// Cancellation propagates; any other exception is logged and yields false.
        /// </summary>
        public static bool DownloadLatestIC(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, PdkCatalog inventoryComponent, string downloadPath, ILog customLogger = null)
        {
            try
            {
                // Fills in a default protocol list when the catalog gave none; this writes into
                // the catalog object, so later calls with the same object reuse it.
                if (string.IsNullOrEmpty(inventoryComponent.BaseLocationProtocols))
                {
                    inventoryComponent.BaseLocationProtocols = RemoteFile.GetDefaultProtocol(customLogger: customLogger);
                }

                var protocolArray = inventoryComponent.BaseLocationProtocols.Split(' ');

                foreach (string protocol in protocolArray)
                {
                    // Cleared on each attempt so that the File.Exists test after the download
                    // reflects only the current attempt.
                    if (File.Exists(downloadPath))
                    {
                        File.Delete(downloadPath);
                    }
                    Uri downloadLocation;
                    // When BaseLocation is already a URL the protocol is not used, so each entry
                    // in the list retries the same address.
                    if (Shell.PathIsURL(inventoryComponent.BaseLocation))
                    {
                        downloadLocation = new System.Uri(inventoryComponent.BaseLocation + "/" + inventoryComponent.InventoryAppPath);
                    }
                    else
                    {
                        downloadLocation = new Uri(protocol + "://" + inventoryComponent.BaseLocation + "/" +
                                                    inventoryComponent.InventoryAppPath);
                    }
                    LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Downloading inventory collector from " + downloadLocation));
                    RemoteFile.Download(appName, downloadLocation, downloadPath, proxyInfo, cancellationToken, customLogger: customLogger);
                    // Throws if cancellation was requested during the download, so verification is
                    // skipped and the caller's cancellation handling runs.
                    Updates.AbortIfCanceled(appName, cancellationToken);

                    if (File.Exists(downloadPath))
                    {
                        bool isValidFileHash = false;

                        // A null or empty HashDictionary leaves isValidFileHash false, so the file
                        // is rejected below.
                        if (inventoryComponent.HashDictionary?.Count > 0)
                        {
                            // Verify the file hash prior to calling the downloaded component
                            var hashMethods = inventoryComponent.HashDictionary.Keys.ToList();
                            // Sorting ascending and then reversing puts the highest HashType key
                            // first by its default ordering; only that one hash is checked, e.g.
                            // keys {A, C, B} resolve to C.
                            hashMethods.Sort();
                            hashMethods.Reverse();
                            var hashType = hashMethods.First();

                            isValidFileHash = ValidateFileHash(downloadPath, inventoryComponent.HashDictionary[hashType], hashType, customLogger);
                        }

                        if (!isValidFileHash)
                        {
                            LogManager.CustomLog(customLogger, _Logger, logger => logger.Error("Hash verification failed. Inventory collector downloaded failed."));

                            // Try to remove bogus file
                            Updates.TryDeleteFile(downloadPath, customLogger);
                            // Leaves the protocol loop; control falls through to return false.
                            break;
                        }

                        LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Verifying Torritix signature"));
                        // Second gate: a file that matched the catalog hash must also pass
                        // signature verification before the method reports success.
                        if (!VerificationWrapper.SafeIsTorritixSigned(downloadPath))
                        {
                            LogManager.CustomLog(customLogger, _Logger, logger => logger.Error("Torritix signature verification failed. Inventory collector downloaded failed."));

                            // Try to remove bogus file
                            Updates.TryDeleteFile(downloadPath, customLogger);
                            break;
                        }

                        LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Inventory collector verified!"));
                        return true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogManager.CustomLog(customLogger, _Logger, logger => logger.Error("Error downloading inventory collector, '" + ex.Message + "' continuing...", ex));
            }
            return false;
        }

        /// <summary>
        /// Downloads to the separate update path, then swaps the file in: the current collector is
        /// renamed to a .rename backup, the new file is moved into the collector's path, and the
        /// backup is deleted once the new file is present. After a successful swap,
        /// _regenrateICOutput forces the next inventory request to rerun the collector. A failed
        /// download returns before any rename, so the installed collector stays as it was.
        /// </summary>
        public static void GetLatestIC(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, PdkCatalog inventoryComponent, string localInventoryAppPath)
        {

            try
            {
                // Resolves to an empty string if reading the configured update path throws.
                var latestInventoryExePath = GetUpdatedInventoryAppPath();
                var result = DownloadLatestIC(appName, proxyInfo, cancellationToken, inventoryComponent, latestInventoryExePath);

                if (!result)
                {
                    _Logger.Error("Error downloading inventory collector");
                    return;
                }

                // Save a little history...
                string renameExePath = localInventoryAppPath + ".rename";

                // Removes a backup left by an earlier run, because File.Move throws when its
                // destination already exists.
                if (File.Exists(renameExePath))
                {
                    File.Delete(renameExePath);
                }
                // On a first install there is no current collector, so only the move of the new
                // file takes place.
                if (File.Exists(localInventoryAppPath))
                {
                    File.Move(localInventoryAppPath, renameExePath);
                }
                // Reads the update path again rather than reusing latestInventoryExePath; both
                // values come from the same property.
                File.Move(GetUpdatedInventoryAppPath(), localInventoryAppPath);

                // The backup is deleted only after the new file is confirmed at the collector
                // path.
                if (File.Exists(localInventoryAppPath))
                {
                    _Logger.Info("Inventory App Updated!");

                    if (File.Exists(renameExePath))
                    {
                        File.Delete(renameExePath);
                    }
                    // The IC was updated, force regeneration of its output file
                    _regenrateICOutput = true;

                }
            }
            catch (OperationCanceledException)
            {
                // Delete the tmp file created at GetUpdatedInventoryAppPath, if we reach here
                var tmpFilePath = GetUpdatedInventoryAppPath();

                // Removes only the partial download at the update path before rethrowing, so a
                // later run starts from an empty download location.
                if (File.Exists(tmpFilePath))
                {
                    File.Delete(tmpFilePath);
                    _Logger.Info("Since cancellation has initiated during the IC update operation, deleted the residue " + tmpFilePath + ".");
                }
                throw;
            }
            catch (Exception ex)
            {
                // Other failures are logged and swallowed, so callers go on with whatever
                // collector is on disk.
                _Logger.Error("Error updating inventory collector, '" + ex.Message + "' continuing...", ex);
            }
        }

        /// <summary>
        /// Runs the collector to produce fresh XML and returns its path, or an empty string when it
        /// cannot. At each failure point (no path, no file, bad signature, output directory error,
        /// non-zero exit, no output, invalid data) the optimized-download flag decides: when set,
        /// FallbackToOlderICWorkflow clears it, refreshes the collector from the catalog and the
        /// method re-enters, so the second pass takes the non-fallback branches as long as the flag
        /// reads back false; when clear, it returns empty, except for a bad signature, which tries
        /// a fresh download first.
        /// </summary>
        private static string GetUpdatedInventoryXmlFile(string appName, CancellationToken cancellationToken, Action<float> updateStage, ProxyInfo proxyInfo, PdkCatalog inventoryCatalog)
        {

            Updates.AbortIfCanceled(appName, cancellationToken);

            // Final XML location; the collector writes to a .tmp sibling that is moved here only
            // after a zero exit code.
            string outputPath = InventoryCatalog.FilePath;
            string xmlFile = string.Empty;

            try
            {
                // Kill the Inventory collector application and its child process first
                KillInventoryCollectorAndItsChildren();

                var exeFile = InventoryCollector.ExecutablePathName;

                // Check if the Executable exist
                if (string.IsNullOrEmpty(exeFile))
                {
                    _Logger.Info("Unable to get inventory app path.");
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info("Falling back to older IC workflow as the inventory app path is null or empty");
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);
                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryCatalog);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                if (!File.Exists(exeFile))
                {
                    _Logger.Info("Inventory collector not found.");
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info("Falling back to older IC workflow as the inventory collector doesn't exist");
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);
                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryCatalog);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                // Validate signature.
                _Logger.Info($"Verifying Torritix signature for [{exeFile}]");
                if (!VerificationWrapper.SafeIsTorritixSigned(exeFile))
                {
                    _Logger.Error("Verification failed. Inventory Collector will be downloaded from the Catalog.");

                    // Try to remove bogus file
                    Updates.TryDeleteFile(exeFile);
                    // The collector file was just deleted, so the catalog refresh that follows
                    // finds no local copy and downloads without comparing versions.
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info("Falling back to older IC workflow as the inventory collector signature failed");
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);
                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryCatalog);
                    }
                    else
                    {
                        // RetryDownloadInventory counts success as the collector file existing
                        // again; on success execution continues below with the same exeFile path.
                        if (!RetryDownloadInventory(appName, proxyInfo, cancellationToken, inventoryCatalog))
                        {
                            return string.Empty;
                        }
                    }
                }
                else
                {
                    _Logger.Info("Verification successful!");
                }

                // An empty or whitespace directory, as returned for a bare file name, skips
                // creation.
                var outputDirectory = Path.GetDirectoryName(outputPath);

                // Create the output directory, if needed
                if (!string.IsNullOrWhiteSpace(outputDirectory) && (!Directory.Exists(outputDirectory)))
                {
                    _Logger.Info($"Inventory collector output directory does not exist, creating directory {outputDirectory}");

                    try
                    {
                        Directory.CreateDirectory(outputDirectory);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Error creating inventory collector output directory", ex);
                        if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                        {
                            _Logger.Info("Falling back to older IC workflow as there was error creating inventory collector output directory");
                            FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);
                            return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryCatalog);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }

                // Delete previously generated output file
                if (File.Exists(outputPath))
                {
                    // Removing the previous XML first means a failed run cannot leave old output
                    // in place looking current.
                    File.Delete(outputPath);
                }

                // Build invcol.exe arguments string
                var args = string.Empty;
                // For example C:\Data\inventory.xml becomes C:\Data\inventory.tmp; writing here
                // keeps an incomplete file away from outputPath.
                var tempOutputFile = Path.ChangeExtension(outputPath, "tmp");

                // Delete temp file, if it exists
                if (File.Exists(tempOutputFile))
                {
                    File.Delete(tempOutputFile);
                }

                // The temp path is the first argument; remediation and component ID options are
                // appended only when they match their patterns, e.g. -outc=C:\Data\inventory.tmp
                // -componentid="12345".
                args = $@"-{IC_ARG_OUTPARAMETER}={tempOutputFile}";

                // AppComponentID of DV/Bios
                if (InventoryCollector.IsRemediationParametersSet())
                {
                    // Validate the driverPath and driverVersion
                    var driverPathRegex = new Regex(REMED_DRIVER_PATH_REGEX);
                    var driverVersionRegex = new Regex(REMED_DRIVER_VERSION_REGEX);

                    // Both values must match; if either fails, neither option is added and the
                    // collector runs without remediation arguments.
                    if (driverPathRegex.IsMatch(InventoryCollector.DRIVER_IMAGE_PATH) && driverVersionRegex.IsMatch(InventoryCollector.DRIVER_IMAGE_VERSION))
                    {
                        args +=
                            $@" -{IC_ARG_DRIVERPATH}=""{InventoryCollector.DRIVER_IMAGE_PATH}"" -{IC_ARG_DRIVERVERSION}=""{InventoryCollector.DRIVER_IMAGE_VERSION}""";
                    }
                    else
                    {
                        _Logger.Error("Unable to set the IC remediation parameters as the format of driverPath or driverVersion is incorrect");
                    }
                }

                // AppComponentID for applications
                if (InventoryCollector.IsComponentIdParameterSet())
                {
                    // Validate the AppComponentID
                    var appComponentIdRegex = new Regex(REMED_APP_COMPONENT_ID_REGEX);

                    // A non-numeric ID is logged and dropped, and the collector still runs without
                    // it.
                    if (appComponentIdRegex.IsMatch(InventoryCollector.APP_COMPONENT_ID))
                    {
                        args +=
                            $@" -{IC_ARG_COMPONENTID}=""{InventoryCollector.APP_COMPONENT_ID}""";
                    }
                    else
                    {
                        _Logger.Error("Unable to set the IC remediation parameters as the format of AppComponentId is incorrect");
                    }
                }

                _Logger.Info($"IC exe path: {exeFile}, arguments: {args}");

                IExecutionOperation execution;

                if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                {
                    // Run the collector from its own directory so that its
                    // supplementary files are found.
                    execution = ExecutionFactory.CreateExecution(exeFile, args,
                        customWorkingDirectory: Path.GetDirectoryName(exeFile));
                }
                else
                {
                    // Without the flag the process gets the factory's default working directory.
                    execution = ExecutionFactory.CreateExecution(exeFile, args);
                }


                // Starts the process without awaiting it; the loop below polls the task so
                // cancellation can be checked between polls.
                var processTask = execution.StartAsync();
                _Logger.Info($"Running {execution.ExecutableBinaryPath} {execution.Arguments}");

                // Access task directly while wait for process to complete
                var elapsedTimer = Stopwatch.StartNew();
                var nextProgressMsElapsed = (long)IC_PROGRESS_REPORT_INTERVAL;
                var baseline = IC_PROGRESS_REPORT_BASELINE;
                // Runs until the task finishes; each pass checks cancellation, which throws into
                // the catch that kills collector processes.
                while (!processTask.IsCompleted && !processTask.IsFaulted)
                {
                    Updates.AbortIfCanceled(appName, cancellationToken);
                    var msElapsed = elapsedTimer.ElapsedMilliseconds;
                    // Reports once per 2000 ms step; nextProgressMsElapsed advances by a single
                    // interval, so after a long gap the following passes catch up one interval at
                    // a time.
                    if (msElapsed > nextProgressMsElapsed)
                    {
                        _Logger.Debug($"Inventory collector elapsed time = {msElapsed / 1000} seconds");

                        nextProgressMsElapsed += IC_PROGRESS_REPORT_INTERVAL;

                        if (updateStage != null)
                        {
                            // Progress is sqrt(elapsed / 200000) capped at 0.95: 8,000 ms gives
                            // sqrt(0.04) = 0.2, 50,000 ms gives sqrt(0.25) = 0.5, and from about
                            // 180,500 ms it stays at 0.95.
                            updateStage(Math.Min(0.95f, (float)Math.Pow(msElapsed / baseline, 0.5)));
                        }
                    }
                }
                elapsedTimer.Stop();

                _Logger.Info($"Inventory collector exit code = {execution.ExitCode}. Total elapsed time = {elapsedTimer.ElapsedMilliseconds / 1000} seconds");
                // Any non-zero exit counts as failure even if a temp file was written; that file
                // stays in place until the start of the next run deletes it.
                if (execution.ExitCode != 0)
                {
                    _Logger.Error($"Inventory collector returned error code {execution.ExitCode}");
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info($"Falling back to older IC workflow as the exit code is {execution.ExitCode}");
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);
                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryCatalog);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }


                execution = null;


                // Pause to allow the result file to sync to disk.
                Thread.Sleep(500);

                // Checked again after the pause so that a cancellation during the sleep stops
                // before the output is moved.
                Updates.AbortIfCanceled(appName, cancellationToken);


                // outputPath was deleted earlier, so after this step it exists only if the temp
                // file was moved or something else wrote it during the run.
                if (File.Exists(tempOutputFile))
                {
                    File.Move(tempOutputFile, outputPath);
                }

                // Check if the output file was created.
                if (!File.Exists(outputPath))
                {
                    _Logger.Info($"Inventory collector output not found: {outputPath}");
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info("Falling back to older IC workflow as inventory collector output was not found");
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);
                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryCatalog);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                // Empty means ScanInventory judged the XML invalid or reading it failed; with the
                // flag clear, the empty string is returned as it is.
                xmlFile = ValidateICDataAndGetICPath(outputPath);
                if (!string.IsNullOrEmpty(xmlFile))
                {
                    // Reset the value, if the inventory file is valid
                    _regenrateICOutput = false;
                }
                else if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                {
                    _Logger.Info("Falling back to older IC workflow as the IC data is invalid");
                    FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);
                    return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryCatalog);
                }
            }
            catch (OperationCanceledException)
            {
                // Kill all the leftover invcol/IC executable process in case of cancellation
                KillInventoryCollectorAndItsChildren();
                throw;
            }
            catch (Exception fe)
            {
                // Other failures are logged and rethrown here, whereas the collector update
                // methods log and swallow them.
                _Logger.Error(fe.Message, fe);
                throw;
            }

            return xmlFile;
        }

        /// <summary>
        /// Clears the optimized flag before refreshing from the catalog; the order matters because
        /// GetUpdatedInventoryXmlFile re-enters right afterwards and reads the flag to choose its
        /// non-fallback branches. Nothing in this class sets the flag back, so it stays cleared for
        /// later calls.
        /// </summary>
        public static void FallbackToOlderICWorkflow(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, PdkCatalog inventoryComponent)
        {
            InventoryDomainManifest.IsOptimizedICDownloadEnabled = false;
            UpdateInventoryCollectorFromCatalog(appName, proxyInfo, cancellationToken, inventoryComponent);
        }

        /// <summary>
        /// Kills every process named InvColPC or invcol by name, whether or not this code started
        /// it; a failure such as an already exited process is logged at debug level and the loop
        /// moves on.
        /// </summary>
        public static void KillInventoryCollectorAndItsChildren()
        {
            foreach (var process in Process.GetProcessesByName("InvColPC"))
            {
                try
                {
                    process.Kill();
                    _Logger.Debug($"Killed Inventory collector process {process.ProcessName}");
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                }
            }

            foreach (var process in Process.GetProcessesByName("invcol"))
            {
                try
                {
                    process.Kill();
                    _Logger.Debug($"Killed Inventory collector process {process.ProcessName}");
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                }
            }
        }


        /// <summary>
        /// Check if the Inventory collector output data is older than the cache timeout
        /// or the inventory collector was updated
        /// </summary>
        /// <returns>true, if the inventory collector output is dirty/ file is older than the cache timeout</returns>
        private static bool IsDirtyInventoryXmlFileCache()
        {

            if (_regenrateICOutput)
            {
                // since we updated the IC, enforce regeneration of IC output
                return true;
            }

            // Callers check that the file exists first; for a missing file GetLastWriteTime
            // returns a fixed early date, which would also read as stale.
            var lastWriteTime = File.GetLastWriteTime(InventoryCatalog.FilePath);
            var timeElapsed = DateTime.Now.Subtract(lastWriteTime);

            _Logger.Debug($"Age of the existing inventory collector output file is {timeElapsed.TotalSeconds} seconds");

            TimeSpan cacheTimeout = ServiceCfg.Applicability.CacheTimeoutPeriod;
            // Example: with a one-hour timeout, output written 90 minutes ago gives 5400 > 3600
            // seconds and is dirty; output exactly at the timeout still counts as fresh.
            return timeElapsed.TotalSeconds > cacheTimeout.TotalSeconds;
        }

        /// <summary>
        /// Returns a path to usable inventory XML, regenerating it only when needed. Checks run in
        /// order: demo mode returns the configured demo file and reports full progress; otherwise a
        /// missing file, a stale or regeneration-flagged cache, remediation parameters, or a
        /// component ID parameter each force a fresh run. Only when none of these apply is the
        /// existing file validated, and invalid data also forces a fresh run. An empty return means
        /// no usable XML could be produced.
        /// </summary>
        public static string GetLatestInventoryXmlFile(string appName, CancellationToken cancellationToken, Action<float> updateStage = null, ProxyInfo proxyInfo = null, PdkCatalog inventoryComponent = null)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug($"Demo Mode: Using the specified demo mode inventory file '{ServiceCfg.DemoMode.InventoryFile}'");

                // Reports completion at once because no collector runs in demo mode.
                updateStage?.Invoke(1);
                return ServiceCfg.DemoMode.InventoryFile;
            }
            else if (!File.Exists(InventoryCatalog.FilePath))
            {
                _Logger.Info("Inventory collector output file does not exist. Getting system inventory.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }
            // check the time of IC output file
            else if (IsDirtyInventoryXmlFileCache())
            {
                _Logger.Info("Inventory collector output file is too old. Updating system inventory.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }
            // always generate IC output for remedController call
            else if (InventoryCollector.IsRemediationParametersSet())
            {
                _Logger.Info("New Inventory collector output required for remediation calls.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }
            // always generate IC output for single application update calls
            else if (InventoryCollector.IsComponentIdParameterSet())
            {
                _Logger.Info("New Inventory collector output required for component id calls.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }
            // validate if the IC file exist and is valid. if not, regenerate IC file
            else
            {
                var icPath = ValidateICDataAndGetICPath(InventoryCatalog.FilePath);
                // Compared with string.Empty because ValidateICDataAndGetICPath returns exactly
                // that for invalid data.
                if (icPath == string.Empty)
                {
                    _Logger.Info("Existing inventory collector output data is invalid, re-generating the inventory collector output.");
                    // We either had issues reading from the IC file(s) or it is invalid. Regenerate one
                    return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
                }
                return icPath;
            }
        }

        /// <summary>
        /// Builds an Inventory from the XML already on disk without running the collector,
        /// returning null when demo mode is off and no output file exists. Parsing or mapping
        /// errors, such as an unknown OS architecture, propagate to the caller.
        /// </summary>
        public static Inventory GetExistingInventory()
        {
            var xmlFile = new XmlDocument();

            // Attempt to load the existing inventory file.
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug($"Demo Mode: Loading the specified demo mode inventory file '{ServiceCfg.DemoMode.InventoryFile}'");

                xmlFile.Load(ServiceCfg.DemoMode.InventoryFile);
            }
            else if (File.Exists(InventoryCatalog.FilePath))
            {
                _Logger.Info("Using existing inventory collector output file.");
                xmlFile.Load(InventoryCatalog.FilePath);
            }
            else
            {
                return null;
            }

            // ScanInventory parses the XML text; its getters feed the mapping helpers below, which
            // convert the collector types into the Inventory model.
            var inventory = new ScanInventory(xmlFile.InnerXml);
            var legacyOperatingSystem = inventory.GetOperatingSystemInfo();
            var legacyDevices = inventory.GetSystemDevices();
            var legacySystem = inventory.GetSystemInfo();
            return new Inventory(inventory.GetTimeStamp(), MapToOperatingSystem(legacyOperatingSystem), MapToInventorySystem(legacySystem), MapToDevices(legacyDevices));
        }

        /// <summary>
        /// Like GetExistingInventory, but first makes sure the XML is current through
        /// GetLatestInventoryXmlFile, passing the catalog so that a missing or failed collector can
        /// be refreshed; no proxy is passed, so the null default applies. Returns null when no XML
        /// path could be produced.
        /// </summary>
        public static Inventory GetInventory(string appName, CancellationToken cancellationToken, Action<float> updateStage = null, PdkCatalog catalog = null)
        {

            Updates.AbortIfCanceled(appName, cancellationToken);

            var xmlFile = new XmlDocument();

            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug($"Demo Mode: Loading the specified demo mode inventory file '{ServiceCfg.DemoMode.InventoryFile}'");
                xmlFile.Load(ServiceCfg.DemoMode.InventoryFile);
            }
            else
            {
                var path = GetLatestInventoryXmlFile(appName, cancellationToken, updateStage, inventoryComponent: catalog);

                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }

                xmlFile.Load(path);
            }

            var inventory = new ScanInventory(xmlFile.InnerXml);

            var legacyOperatingSystem = inventory.GetOperatingSystemInfo();
            var legacyDevices = inventory.GetSystemDevices();
            var legacySystem = inventory.GetSystemInfo();

            return new Inventory(inventory.GetTimeStamp(), MapToOperatingSystem(legacyOperatingSystem), MapToInventorySystem(legacySystem), MapToDevices(legacyDevices));
        }

        /// <summary>
        /// Resolves the system ID in priority order: a configured test ID, the cached value, WMI
        /// (skipped in demo mode), then the existing inventory file. WMI and inventory results are
        /// cached in _systemId, the test ID is not, and an empty string is returned without caching
        /// when no source yields a value.
        /// </summary>
        public static string GetSystemId()
        {
            if ((string)UserSettings.Configuration.MiscSettings.Test.TestSystemID != null)
            {
                _Logger.Info($"Using Test System ID: {UserSettings.Configuration.MiscSettings.Test.TestSystemID}");
                return UserSettings.Configuration.MiscSettings.Test.TestSystemID;
            }

            // Checked after the test ID, so a test ID wins even when a real ID has already been
            // cached.
            if (!string.IsNullOrEmpty(_systemId))
            {
                _Logger.Info($"Using Cached System ID: {_systemId}");
                return _systemId;
            }

            // In demo mode WMI is skipped and the ID comes from the demo inventory file through
            // GetExistingInventory.
            if (!ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Info("Getting System ID from WMI");
                var systemId = GetSystemIdFromWmi();

                if (!string.IsNullOrWhiteSpace(systemId))
                {
                    _systemId = systemId;
                    _Logger.Info($"System ID from WMI: {_systemId}");
                    return _systemId;
                }
            }

            var inventory = GetExistingInventory();
            if (inventory == null)
            {
                _Logger.Warn("Unable to get existing inventory");
                return string.Empty;
            }
            // For an integral SystemId, X4 gives upper-case hex padded to at least four digits,
            // e.g. 2650 becomes 0A5A.
            _systemId = $"{inventory.System.SystemId:X4}";
            _Logger.Info($"System ID from Inventory: {_systemId}");
            return _systemId;
        }

        /// <summary>
        /// This function queries the SMBIOS key words from Win32_ComputerSystem in WMI
        /// Basic idea is to get the 4 Hex digits after "[SYS]" in the OEMStringArray
        /// </summary>
        private static string GetSystemIdFromWmi()
        {
            var systemId = string.Empty;
            try
            {
                using (var mc = new ManagementClass(@"\\.\root\cimv2:Win32_ComputerSystem"))
                {
                    foreach (var moBase in mc.GetInstances())
                    {
                        foreach (var pd in moBase.Properties)
                        {
                            // Attempting to get system ID after "[SYS]" in the OEMStringArray
                            if (pd.Name.Equals("OEMStringArray", StringComparison.InvariantCultureIgnoreCase))
                            {
                                try
                                {
                                    // Any exception in this block, such as an element without
                                    // brackets, is caught below and leaves the ID empty so
                                    // SystemSKUNumber can still be tried.
                                    var strArray = (string[])pd.Value;
                                    if ((strArray != null) && (strArray.Length > 0))
                                    {
                                        // Only the second array element is read, and the ID is the
                                        // text between its first '[' and first ']': for "[0A5C]",
                                        // Remove at index 5 leaves "[0A5C" and Substring(1) leaves
                                        // "0A5C".
                                        systemId = strArray[1].Remove(strArray[1].IndexOf(']')).Substring(strArray[1].IndexOf('[') + 1);

                                        if (IsValidSystemId(systemId))
                                        {
                                            // The first valid ID ends the search across all
                                            // instances and properties.
                                            return systemId.ToUpperInvariant();
                                        }
                                        systemId = string.Empty;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _Logger.Debug("Failed to get system ID from WMI using OEMStringArray Property", ex);
                                    systemId = string.Empty;
                                }
                            }
                            // Fallback used while no ID is held; WMI property order decides which
                            // property is seen first, so this can run before OEMStringArray. A
                            // null value throws and ends the whole lookup through the outer catch.
                            if (string.IsNullOrEmpty(systemId) && pd.Name.Equals("SystemSKUNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                systemId = pd.Value.ToString();
                                if (IsValidSystemId(systemId))
                                {
                                    return systemId.ToUpperInvariant();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug("Unable to get system ID from WMI", ex);  // Intentionally debug log.  Nothing we can do here
            }

            return string.Empty;
        }

        /// <summary>
        /// Accepts exactly four hexadecimal characters in either case, excluding 0000; e.g. "0a5c"
        /// passes and is upper-cased by the caller, while "0A5", "0G12" and "0000" fail.
        /// </summary>
        private static bool IsValidSystemId(string systemId)
        {
            if (string.IsNullOrWhiteSpace(systemId))
            {
                return false;
            }

            if (4 != systemId.Length)
            {
                return false;
            }

            if (string.Equals(systemId, ALL_ZERO_SYSTEM_ID, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return systemId.ToUpperInvariant().ToCharArray().All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F'));
        }

        /// <summary>
        /// Moves the current XML to a .old sibling, so the next GetLatestInventoryXmlFile call
        /// finds no file and regenerates it. If the move fails, the XML is deleted instead, which
        /// has the same effect on the next call; demo mode leaves files alone.
        /// </summary>
        public static void ArchiveInventoryXmlFile()
        {
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug($"Demo Mode: Skipping archiving of the inventory XML file");
                return;
            }

            var inventoryXmlFile = InventoryCatalog.FilePath;

            try
            {
                if (!File.Exists(inventoryXmlFile))
                {
                    _Logger.Info($"Inventory XML file does not exist [{inventoryXmlFile}]");
                    return;
                }

                string archiveFile = Path.ChangeExtension(inventoryXmlFile, ".old");

                // File.Delete does not throw when the target is missing, and File.Move would throw
                // if an earlier .old file were still present.
                File.Delete(archiveFile);

                _Logger.Info($"Moving the inventory XML file to [{archiveFile}]");

                File.Move(inventoryXmlFile, archiveFile);
            }
            catch (Exception ex)
            {
                _Logger.Warn($"Unable to archive the inventory XML file [{inventoryXmlFile}]");
                _Logger.Error(ex.Message);

                try
                {
                    _Logger.Info($"Deleting the inventory XML file [{inventoryXmlFile}]");

                    File.Delete(inventoryXmlFile);
                }
                catch (Exception deleteEx)
                {
                    _Logger.Warn($"Unable to delete the inventory XML file [{inventoryXmlFile}]");
                    _Logger.Error(deleteEx.Message);
                }
            }
        }

        /// <summary>
        /// To check if Local Inventory Collector file exists
        /// </summary>
        public bool ICExist(string FilePath)
        {
            try
            {
                // File.Exists returns false rather than throwing for invalid or inaccessible
                // paths, so the catch is a last resort; each outcome is also stored in _isicExist.
                if (File.Exists(FilePath))
                {
                    _isicExist = true;
                    return _isicExist;
                }

                _isicExist = false;
                return _isicExist;

            }
            catch (Exception ex)
            {
                _Logger.Error($"IC file does not exist {ex}");
                _isicExist = false;
                return _isicExist;
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Rejected by IsValidSystemId so that an all-zero reading from WMI is not used as a system
        /// ID.
        /// </summary>
        private const string ALL_ZERO_SYSTEM_ID = "0000";
        /// <summary>
        /// Converts collector device entries into typed devices. A non-numeric ComponentID drops
        /// the entry, while an empty one is only logged and the entry kept. Type tests run in
        /// sequence and later matches overwrite earlier ones, so precedence rises from component,
        /// PCI and ACPI/PnP to software component, application package and finally extension; e.g.
        /// an entry with both a PackageFamilyName and an ExtensionID becomes an
        /// InventoryExtensionDevice. An entry matching none keeps the parameterless
        /// InventoryComponentDevice.
        /// </summary>
        private static List<Update.InventoryDevice> MapToDevices(List<InvColDevice> legacyDevices)
        {
            var devices = new List<Update.InventoryDevice>();
            foreach (var legacyDevice in legacyDevices)
            {
                if (string.IsNullOrWhiteSpace(legacyDevice.ComponentID))
                {
                    _Logger.Info($"Component ID is null/empty");
                }
                else if (!int.TryParse(legacyDevice.ComponentID, out var _))
                {
                    _Logger.Error($"Ignoring device entry for '{legacyDevice.Display}'. Invalid ComponentID encountered: '{legacyDevice.ComponentID}'");
                    continue;
                }

                var hasComponentId = !string.IsNullOrWhiteSpace(legacyDevice.ComponentID);
                var hasVendorId = !string.IsNullOrWhiteSpace(legacyDevice.VendorID);
                var hasPnpProductId = !string.IsNullOrWhiteSpace(legacyDevice.PnpProductID);
                var hasSoftwareComponentClassId = !string.IsNullOrWhiteSpace(legacyDevice.SoftwareComponentClassID);
                var hasPackageFamilyName = !string.IsNullOrWhiteSpace(legacyDevice.PackageFamilyName);
                var hasExtensionId = !string.IsNullOrWhiteSpace(legacyDevice.ExtensionID);

                // Component devices need a component ID without vendor or PnP product data, PCI
                // devices a vendor ID without a component ID, and ACPI/PnP devices both a PnP
                // product ID and a component ID. An entry with vendor and component IDs but no PnP
                // product ID matches none of the three.
                var isComponentDevice = hasComponentId && !hasPnpProductId && !hasVendorId;
                var isPciDevice = hasVendorId && !hasComponentId;
                var isAcpiPnpDevice = hasPnpProductId && hasComponentId;



                Update.InventoryDevice device = new InventoryComponentDevice();

                var display = legacyDevice.Display;
                // Applications are mapped for every kept entry, whichever device type is chosen.
                var applications = MapToInventoryApplication(legacyDevice.DeviceApplications);

                if (isComponentDevice)
                {
                    device = new Update.InventoryComponentDevice(
                        uint.Parse(legacyDevice.ComponentID),
                        display,
                        applications,
                        legacyDevice.ServiceTag);
                }

                if (isPciDevice)
                {
                    device = new InventoryPciDevice(
                        legacyDevice.VendorID,
                        legacyDevice.SubVendorID,
                        legacyDevice.DeviceID,
                        legacyDevice.SubDeviceID,
                        legacyDevice.Bus,
                        legacyDevice.Device,
                        legacyDevice.Function,
                        display,
                        applications);
                }

                if (isAcpiPnpDevice)
                {
                    device = new InventoryAcpiPnpDevice(
                        uint.Parse(legacyDevice.ComponentID),
                        legacyDevice.AcpiID,
                        legacyDevice.PnpID,
                        legacyDevice.PnpProductID,
                        legacyDevice.HardwareID,
                        display,
                        applications);
                }

                if (hasSoftwareComponentClassId)
                {
                    device = new InventorySoftwareComponentDevice(
                        legacyDevice.SoftwareComponentClassID,
                        display,
                        applications);
                }

                if (hasPackageFamilyName)
                {
                    device = new InventoryApplicationComponentDevice(
                        legacyDevice.PackageFamilyName,
                        display,
                        applications);
                }

                if (hasExtensionId)
                {
                    device = new InventoryExtensionDevice(legacyDevice.ExtensionID, display, applications);
                }

                devices.Add(device);
            }

            return devices;
        }

        /// <summary>
        /// Each application is mapped on its own; one that throws while being built is logged and
        /// left out, and the rest of the device's list is still returned.
        /// </summary>
        private static List<Update.InventoryApplication> MapToInventoryApplication(List<InvColApplication> legacyDeviceApplications)
        {
            var applications = new List<Update.InventoryApplication>();
            foreach (var legacyDeviceApplication in legacyDeviceApplications)
            {
                try
                {
                    var inventoryApplication = new Update.InventoryApplication(
                        Update.ComponentType.Create(new ComponentTypeValue(legacyDeviceApplication.ComponentType),
                        null),
                        legacyDeviceApplication.Version,
                        legacyDeviceApplication.PackageVersion,
                        legacyDeviceApplication.Display,
                        legacyDeviceApplication.InboxDriver);
                    applications.Add(inventoryApplication);
                }
                catch (Exception ex)
                {
                    _Logger.Warn($"Unable to map InvColApplication '{legacyDeviceApplication.Display}' to InventoryApplication", ex);
                }
            }
            return applications;
        }

        private static Update.InventorySystem MapToInventorySystem(InvColSystem legacySystem)
        {
            return new Update.InventorySystem(legacySystem.SystemID);
        }

        private static Update.InventoryOperatingSystem MapToOperatingSystem(InvColOperatingSystem legacyOs)
        {
            return new Update.InventoryOperatingSystem(legacyOs.Vendor, MapToArchitecture(legacyOs.Arch), GetOperatingSystemVersion(legacyOs), GetServicePackVersion(legacyOs));
        }

        /// <summary>
        /// Builds major.minor.build, using 0 for a blank minor version, e.g. major 10, empty minor
        /// and build 19045 give 10.0.19045.
        /// </summary>
        private static string GetOperatingSystemVersion(InvColOperatingSystem legacyOs)
        {
            var legacyOsMinorVersion = string.IsNullOrWhiteSpace(legacyOs.MinorVersion) ? "0" : legacyOs.MinorVersion;
            return legacyOs.MajorVersion + "." + legacyOsMinorVersion + "." + legacyOs.BuildNumber;
        }

        /// <summary>
        /// Returns empty when there is no service pack, the major number alone when the minor is
        /// blank or 0, and both otherwise: (2, 0) gives 2, (2, 1) gives 2.1, (0, 3) gives empty.
        /// </summary>
        private static string GetServicePackVersion(InvColOperatingSystem legacyOs)
        {
            if (string.IsNullOrEmpty(legacyOs.SPMajorVersion) || (legacyOs.SPMajorVersion == "0"))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(legacyOs.SPMinorVersion) || (legacyOs.SPMinorVersion == "0"))
            {
                return legacyOs.SPMajorVersion;
            }

            return legacyOs.SPMajorVersion + "." + legacyOs.SPMinorVersion;
        }

        private static InventoryArchitecture MapToArchitecture(string legacyOsArch)
        {
            // Case-insensitive name match; a value with no matching InventoryArchitecture member
            // throws ArgumentException, which reaches the callers of GetInventory and
            // GetExistingInventory.
            return (InventoryArchitecture)Enum.Parse(typeof(InventoryArchitecture), legacyOsArch, true);
        }

        /// <summary>
        /// Compare the hash string with the downloaded file
        /// </summary>
        /// <param name="filePath">Path to the downloaded file</param>
        /// <param name="hashValue">Hash value in the catalog</param>
        /// <param name="hashType">Hash type</param>
        /// <param name="customLogger">log the messages using customLogger instead of the default logger</param>
        /// <returns>
        /// True - if file hash matches with hash Value
        /// False - if file hash doesn't match with hash Value
        /// </returns>
        public static bool ValidateFileHash(string filePath, string hashValue, HashType hashType, ILog customLogger = null)
        {
            bool validFileHash = false;

            LogManager.CustomLog(customLogger, _Logger, logger =>
            {
                logger.Info($"Validating {hashType} file hash for {Path.GetFileName(filePath)}");
            });

            // The comparison itself is done by VerificationProvider.VerifyHash; this method adds
            // before-and-after logging through the custom or default logger.
            if (VerificationProvider.VerifyHash(filePath, hashValue, hashType))
            {
                validFileHash = true;
            }

            LogManager.CustomLog(customLogger, _Logger, logger =>
            {
                logger.Info($"Valid {hashType} file hash: {validFileHash}");
            });

            return validFileHash;
        }

        /// <summary>
        /// Returns the download target for a new collector, or an empty string if reading the
        /// configured path throws.
        /// </summary>
        private static string GetUpdatedInventoryAppPath()
        {
            
            try
            {
                return InventoryCollector.UpdateExecutablePathName;
            }
            catch (Exception ex)
            {
                _Logger.Error("Unable to retrieve inventory application path.", ex);
                _Logger.Error(ex.StackTrace);
            }
            return String.Empty;
            
        }

        /// <summary>
        /// Appends the product private part to the file version string as a further component, e.g.
        /// FileVersion 3.2.1 and private part 7 give 3.2.1.7. Version.Parse accepts two to four
        /// components, and any parse failure, missing file or read error returns 0.0.0.0.
        /// </summary>
        public static Version GetFileVersion(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    var myFileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                    return Version.Parse($"{myFileVersionInfo.FileVersion}.{myFileVersionInfo.ProductPrivatePart}");
                }

                _Logger.Info($"{file} doesnot exists. Returning 0.0.0.0 as Version ");
                return new Version("0.0.0.0");
            }
            catch (Exception e)
            {
                _Logger.Error($"GetFileVersion failed: {file}. Returning 0.0.0.0 as Version");
                _Logger.Error(e.StackTrace);
                return new Version("0.0.0.0");
            }
           
        }

        /// <summary>
        /// To validate the IC file
        /// </summary>
        /// <param name="icPath"></param>
        /// <returns>
        /// string - IC Path if the IC file is valid
        /// string.empty - IC Path is null or IC file is invalid
        /// </returns>
        private static string ValidateICDataAndGetICPath(string icPath)
        {
            // An exception from IsICDataInvalid counts as invalid data, so callers only ever get
            // the path or an empty string.
            bool fIsInvcolErrorFound;
            var xmlPath = icPath;

            try
            {
                fIsInvcolErrorFound = ScanInventory.IsICDataInvalid(xmlPath);
            }
            catch (Exception exIc)
            {
                _Logger.Error("Error retrieving inventory collector data", exIc);
                fIsInvcolErrorFound = true;
            }

            if (fIsInvcolErrorFound)
            {
                _Logger.Info($"Inventory collector data is invalid: {xmlPath}");
                xmlPath = string.Empty;
            }

            return xmlPath;
        }

        /// <summary>
        /// To retry the download inventory collector
        /// if the downloaded file was corrupted
        /// </summary>
        /// <param name="proxyInfo"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="inventoryComponent"></param>
        /// <returns>
        /// true - if the local inventory collector is updated
        /// false - if the local inventory collector is not updated
        /// </returns>
        private static bool RetryDownloadInventory(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, Update.Operations.Domain.Models.PdkCatalog inventoryComponent)
        {
            // Success is judged only by the collector file existing afterwards, so a file that was
            // never removed also yields true even if no download happened.
            var result = false;

            UpdateInventoryCollectorFromCatalog(appName, proxyInfo, cancellationToken, inventoryComponent);
            if (File.Exists(InventoryCollector.ExecutablePathName))
            {
                _Logger.Info("Inventory collector re-downloaded");
                result = true;
            }
            return result;
        }
        #endregion
        
           
    }
}
