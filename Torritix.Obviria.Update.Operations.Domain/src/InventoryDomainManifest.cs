/*
 * Updates the installed inventory collector to a newer version named by a catalog entry and a
 * downloaded manifest. The entry method checks demo mode, the catalog and two version comparisons,
 * downloads and extracts the manifest cab, parses its JSON and stores the root folder in
 * ServiceCfg.ICRootDir, which the download and copy steps read. Each manifest file is tagged
 * NewlyAdded, Modified, NoChange or ToBeDeleted against the installed folder; the tags decide what
 * gets downloaded into TempPath, backed up, deleted, copied and, on failure, restored. The
 * manifest, cab and single-file downloads go through one routine that requires HTTPS, retries once
 * and verifies hash and signature.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Verification;
using System.Diagnostics;
using Torritix.Obviria.Update.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Domain class is perform scan operations
    /// </summary>
    public class InventoryDomainManifest
    {
        /// <summary>
        /// The same repository and logger name pair is passed to the log file setup and to the
        /// logger lookup in the static constructor.
        /// </summary>
        private const string IC_LOGGER_REPO = "IC_LOGGER_REPO";
        private const string IC_LOGGER = "InventoryDomainManifest";
        /// <summary>
        /// Created once by the static constructor after the IC log file has been set up; every
        /// method in this class logs through it, so update progress and failures end up in that one
        /// log.
        /// </summary>
        private static readonly ILog _ICLogger;

        /// <summary>
        /// The manifest cab is saved and extracted directly under TempPath, so the JSON file named
        /// next is looked for at TempPath\ICManifest.json right after extraction.
        /// </summary>
        private const string IC_MANIFEST_CAB = "ICManifest.cab";
        private const string IC_MANIFEST_JSON = "ICManifest.json";
        /// <summary>
        /// Extensions are used in two ways: IsSigningSupported compares the lowercased extension
        /// exactly against the cab, exe and dll values, while the cab and ini checks elsewhere go
        /// through FilePathUtility.ExtensionMatch.
        /// </summary>
        private const string CAB_EXTENSION = ".cab";
        private const string EXE_EXTENSION = ".exe";
        private const string DLL_EXTENSION = ".dll";
        /// <summary>
        /// The ini extension selects which files a Metadata release handles: only .ini entries get
        /// a hash comparison in the status pass, and only .ini entries are downloaded individually
        /// by UpdateDownload for that release type.
        /// </summary>
        private const string INI_EXTENSION = ".ini";

        /// <summary>
        /// Guards the flag below. Both property accessors lock on it, so a value set on one thread
        /// is seen by readers on other threads; nothing else in this class reads or writes the
        /// flag.
        /// </summary>
        private static readonly object _optimizedICDownloadLockObject = new object();
        private static bool _isOptimizedICDownloadEnabled = false;

        /// <summary>
        /// Gets/ sets the optimized IC Download flag.
        /// </summary>
        public static bool IsOptimizedICDownloadEnabled
        {
            get
            {
                lock (_optimizedICDownloadLockObject)
                {
                    return _isOptimizedICDownloadEnabled;
                }
            }
            set
            {
                lock (_optimizedICDownloadLockObject)
                {
                    _isOptimizedICDownloadEnabled = value;
                }
            }
        }

        /// <summary>
        /// Runs once before the first use of the class. The IC log file is configured for the
        /// repository and logger names before the named logger is fetched from that repository, so
        /// the logger is ready before any static method runs.
        /// </summary>
        static InventoryDomainManifest()
        {
            ConfigureLogManager.ICLogFileSetup(IC_LOGGER_REPO, IC_LOGGER);
            _ICLogger = LogManager.GetNamedLogger(IC_LOGGER_REPO, IC_LOGGER);            
        }

        /// <summary>
        /// Only three codes count as success. DemoModeEnabled and InventoryCollectorUptodate are
        /// returned by the update method when it stops early without an error, so a caller testing
        /// this sees, for example, an up-to-date collector as a successful run.
        /// </summary>
        public static bool IsSuccessfulReturnCode(ReturnCode returnCode)
        {
            switch(returnCode)
            {
                case ReturnCode.Succeeded:
                case ReturnCode.InventoryCollectorUptodate:
                case ReturnCode.DemoModeEnabled:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Downloads the latest inventory collector if it is not up-to-date
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="proxyInfo"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="catalog"></param>
        /// <returns></returns>
        public static ICOperationInfo UpdateInventoryCollectorFromCatalogManifest(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, PdkCatalog catalog)
        {
            // errorDetail becomes the message of whichever result is built here; downloadSize adds
            // up the DownloadSize of each successful step, starting with the manifest cab, and is
            // reported only on the success paths.
            var errorDetail = string.Empty;
            long downloadSize = 0;
            try
            {
                // The finally block logs the matching end banner, so every exit, including early
                // returns and rethrown cancellation, is bracketed in the log.
                _ICLogger.Info($"--------------------------------Optimized IC download starts------------------------------------ ");

                // Check if cancellation is requested before starting the updating inventory collector operation.
                Updates.AbortIfCanceled(appName, cancellationToken);

                // Check if demo mode is enabled.
                if (ServiceCfg.DemoMode.IsEnabled)
                {
                    // Demo mode stops before the collector is killed or anything is downloaded,
                    // and DemoModeEnabled is one of the codes IsSuccessfulReturnCode accepts.
                    errorDetail = "Inventory collector will not be updated in demo mode.";
                    _ICLogger.Debug(errorDetail);

                    return GetICOperationInfo(ReturnCode.DemoModeEnabled, errorDetail);
                }

                // Check if there is an inventory component present in the Torritix Index Catalog.
                if (catalog == null)
                {
                    // A null catalog leaves nothing to compare against; InValidArguments is not
                    // one of the success codes.
                    errorDetail = "No inventory component present in Index Catalog. Inventory collector will not be updated.";
                    _ICLogger.Warn(errorDetail);

                    return GetICOperationInfo(ReturnCode.InValidArguments, errorDetail);
                }

                // Check if the version present in the catalog is the latest.
                _ICLogger.Info("Checking for updated inventory collector");
                // The update proceeds only if VersionCompare reports the catalog version as
                // VersionGreater than ServiceCfg.LastICVersion; an equal or older catalog version
                // returns up-to-date. The manifest's own version is compared again after it has
                // been downloaded.
                if (Versioning.VersionCompare(catalog.Version.ToString(), ServiceCfg.LastICVersion) != VersionCompareResult.VersionGreater)
                {
                    errorDetail = $"Inventory collector already up-to-date with version {ServiceCfg.LastICVersion}";
                    _ICLogger.Info(errorDetail);

                    return GetICOperationInfo(ReturnCode.InventoryCollectorUptodate, errorDetail);
                }

                // Update the contents of the last inventory collector folder using the inventory collector from Torritix Index Catalog.
                _ICLogger.Info("Newer version of inventory collector is detected.");
                
                // Reached only when a newer version has been announced; the demo, null-catalog and
                // up-to-date exits above return before this call, so in those cases the running
                // collector is left alone.
                InventoryDomain.KillInventoryCollectorAndItsChildren();

                // The Uri constructor throws on a null or malformed ICManifestSourceURL; the
                // general catch then turns that into ReturnCode.Failed with the exception text.
                var icManifestCatalogURL = new Uri(catalog.ICManifestSourceURL);
                _ICLogger.Info($"Downloading ICManifest JSON from {icManifestCatalogURL}");

                var icManifestDownloadPath = Path.Combine(FilePathUtility.TempPath, IC_MANIFEST_CAB);
                // The JSON path assumes the cab holds ICManifest.json at its top level, since
                // extraction below targets TempPath itself.
                var icManifestJSONPath = Path.Combine(FilePathUtility.TempPath, IC_MANIFEST_JSON); ;
                // Path.Combine with a single element returns that element unchanged, so the
                // manifest cab is extracted straight into TempPath.
                var icManifestextractDestPath = Path.Combine(new string[] { FilePathUtility.TempPath });

                // The manifest cab has no size in the catalog (0 is passed), so its size is
                // measured after download. It is signed but not required to carry the Torritix
                // signature.
                var returnCodeDownloadVerifyExtract = DownloadVerifyExtract(appName,
                                                                            proxyInfo,
                                                                            cancellationToken,
                                                                            icManifestCatalogURL,
                                                                            icManifestDownloadPath,
                                                                            0,
                                                                            catalog.HashDictionaryManifest,
                                                                            icManifestextractDestPath, true, true);
                // The two true flags are SizeCalculatedfromPayload and CabExtractionRequired;
                // isSignedButNotTorritixSigned keeps its default of false, so the manifest cab is
                // checked for the Torritix signature. A failed step is returned as is, so the
                // caller gets the precise code, such as InvalidProtocol, DownloadFailed,
                // ChecksumFailed, SignatureFailed or ExtractionFailed.
                if (returnCodeDownloadVerifyExtract.ReturnCode != ReturnCode.Succeeded)
                {
                    _ICLogger.Error(returnCodeDownloadVerifyExtract.Message);

                    return returnCodeDownloadVerifyExtract;
                }
                // Because SizeCalculatedfromPayload was true, this is the byte length of the cab
                // file on disk, not a catalog value.
                downloadSize += returnCodeDownloadVerifyExtract.DownloadSize;

                // The cab can download, verify and extract without containing the JSON; that case
                // is reported as DownloadFailed.
                if (!FilePathUtility.CheckFileExists(icManifestJSONPath))
                {
	                errorDetail = "ICManifest.json does not exist for file " + icManifestJSONPath;
                    _ICLogger.Error(errorDetail);
                    return GetICOperationInfo(ReturnCode.DownloadFailed, errorDetail);
                }
                string icManifestFileContent = File.ReadAllText(icManifestJSONPath);
                // Malformed JSON throws and ends in the general catch as Failed. A null result
                // skips every later step and falls to the else branch at the end of the method.
                var icManifest = JsonConvert.DeserializeObject<ICManifest>(icManifestFileContent);

                //Only if the Manifest version is greater than the lastICVersion, proceed with the content download
                if (icManifest != null)
                {
                    // A second gate on the manifest's own ManifestVersion: even when the catalog
                    // is newer, nothing beyond the manifest is downloaded unless this version is
                    // also VersionGreater than LastICVersion.
                    if (Versioning.VersionCompare(icManifest.ManifestVersion, ServiceCfg.LastICVersion) != VersionCompareResult.VersionGreater)
                    {
                        errorDetail = $"IC Manifest already up-to-date with version {ServiceCfg.LastICVersion}";
                        _ICLogger.Info(errorDetail);

                        // Returned before ServiceCfg.ICRootDir is written or any status is
                        // computed; the manifest cab and JSON remain in TempPath.
                        return GetICOperationInfo(ReturnCode.InventoryCollectorUptodate, errorDetail);
                    }

                    // ServiceCfg.ICRootDir is written here and read by the download, extract and
                    // SafeCopy steps, so it must be set before they run. Sanitizing strips leading
                    // and trailing slashes, for example a RootDir of \IC\ becomes IC.
                    ServiceCfg.ICRootDir = SanitizeRelativePaths(icManifest.RootDir);
                    // The host executable path is the root folder joined with the sanitized
                    // HostExePath, for example IC and bin\host.exe give IC\bin\host.exe.
                    ServiceCfg.ICHostExecutablePath = Path.Combine(ServiceCfg.ICRootDir, SanitizeRelativePaths(icManifest.HostExePath));

                    //Below method updates the status of each file in core files as New/Modified/NoChange
                    var result = UpdatingTheFileStatusOfEachFileInCoreFiles(icManifest);
                    if (result.ReturnCode != ReturnCode.Succeeded)
                    {
                        // The status pass's own failure code, FileStatusUpdationFailed, is
                        // returned unchanged.
                        return result;
                    }

                    _ICLogger.Debug($"Version: {icManifest.ManifestVersion}, RootDir: {ServiceCfg.ICRootDir}, ReleaseType: {icManifest.ReleaseType}");
                    _ICLogger.Debug("Core files status list: ");
                    foreach (var file in icManifest.CoreFiles)
                    {
                        _ICLogger.Debug($"~\\{file.Destination}: {file.FileStatus}");
                    }

                    // Cancellation is checked again after the status pass, which may hash local
                    // files, and before the release-specific downloads start.
                    Updates.AbortIfCanceled(appName, cancellationToken);

                    //Calling the downloader according to ReleaseType
                    switch (icManifest.ReleaseType)
                    {
                        // Metadata releases always go through FreshRootICDownload, with no size
                        // comparison, and then run SafeCopy, which for this release type removes
                        // Modified and ToBeDeleted files before copying.
                        case ReleaseType.Metadata:

                            // FreshRootICDownload falls back to the index catalog installer when
                            // the manifest has no RootIC entry.
                            ICOperationInfo rootICFreshDownloadStatus = FreshRootICDownload(   appName, 
                                                                                                proxyInfo,
                                                                                                cancellationToken, 
                                                                                                icManifest, catalog);
                            // A failed fresh download returns before SafeCopy, so the installed
                            // folder is unchanged.
                            if (rootICFreshDownloadStatus.ReturnCode != ReturnCode.Succeeded)
                            {
                                _ICLogger.Error($"Fresh install/Root IC download failed with ReturnCode: {rootICFreshDownloadStatus.ReturnCode}, Message: {rootICFreshDownloadStatus.Message}");

                                return rootICFreshDownloadStatus;
                            }
                            // Adds the RootIC cab size reported by the manifest; the index catalog
                            // fallback reports 0.
                            downloadSize += rootICFreshDownloadStatus.DownloadSize;

                            _ICLogger.Info("Fresh Root IC Download Verify and Extract was successfull");

                            // SafeCopy contains no cancellation check, so this is the last point
                            // at which a cancel can stop the run before installed files are
                            // changed.
                            Updates.AbortIfCanceled(appName, cancellationToken);

                            //Call the SafeCopy for Metadata release type. The Backup operation is performed inside SafeCopy
                            ICOperationInfo safeCopyStatus = SafeCopy(icManifest);
                            // When SafeCopy returns CopyFailed it has already restored the entries
                            // it changed; if restoring failed, the restore's own code is returned
                            // instead.
                            if (safeCopyStatus.ReturnCode != ReturnCode.Succeeded)
                            {
                                _ICLogger.Error($"SafeCopy failed with ReturnCode: {safeCopyStatus.ReturnCode}, Message: {safeCopyStatus.Message}");

                                return safeCopyStatus;
                            }
                            _ICLogger.Info("SafeCopy was successfull");
                            break;

                        // Security and Functional releases choose between fetching only the
                        // changed files and fetching the whole RootIC, depending on which manifest
                        // size is smaller.
                        case ReleaseType.Security:
                        case ReleaseType.Functional:

                            //Consolidated RootIC and Partial IC size
                            long? partialICSizeToDownload = icManifest?.CoreFiles?.Where(file => file.FileStatus == FileStatus.NewlyAdded || file.FileStatus == FileStatus.Modified)?.Sum(file => file.Size) ?? 0;

                            //Safe guard Check to verify that if the Partial IC files download size is greater than or equal to the RootIC, then considering Fresh full IC download
                            if (icManifest.RootIC != null && icManifest.RootIC.Size > partialICSizeToDownload)
                            {
                                _ICLogger.Info("Individual/partial IC files to be downloaded");
                                // UpdateDownload fetches the optional diff cab and then each
                                // NewlyAdded or Modified file, keeping any copy already in
                                // TempPath whose hash matches.
                                var fullICDownloadSatus = UpdateDownload(appName, 
                                                                          proxyInfo,
                                                                          cancellationToken, 
                                                                          icManifest, catalog);
                                // A partial download failure returns before SafeCopy, so the
                                // installed folder is untouched.
                                if (fullICDownloadSatus.ReturnCode != ReturnCode.Succeeded)
                                {
                                    _ICLogger.Error($"UpdateDownload failed with ReturnCode: {fullICDownloadSatus.ReturnCode}, Message: {fullICDownloadSatus.Message}");

                                    return fullICDownloadSatus;
                                }
                                downloadSize += fullICDownloadSatus.DownloadSize;
                                _ICLogger.Info("UpdateDownload was successfull");
                            }
                            else
                            {
                                _ICLogger.Info("Partial IC files download size is greater than or equal to the full IC. Hence Full IC will be downloaded instead of the parital IC files");
                                _ICLogger.Info($"RootIC size: {icManifest?.RootIC?.Size}; PartialICSizeToDownload: {partialICSizeToDownload}");

                                // The full RootIC cab is extracted into the same TempPath folder
                                // that partial files would be written to, so SafeCopy below reads
                                // from one place in either branch.
                                var rootICFreshDownloadSatus = FreshRootICDownload(  appName, 
                                                                                      proxyInfo,
                                                                                      cancellationToken, 
                                                                                      icManifest, 
                                                                                      catalog);

                                if (rootICFreshDownloadSatus.ReturnCode != ReturnCode.Succeeded)
                                {
                                    _ICLogger.Error($"Fresh install/Root IC download failed with ReturnCode: {rootICFreshDownloadSatus.ReturnCode}, Message: {rootICFreshDownloadSatus.Message}");

                                    return rootICFreshDownloadSatus;
                                }
                                downloadSize += rootICFreshDownloadSatus.DownloadSize;

                                _ICLogger.Info("Fresh Root IC Download was successfull");
                            }

                            // Same role as the check before SafeCopy in the Metadata branch: the
                            // last cancel point before installed files change.
                            Updates.AbortIfCanceled(appName, cancellationToken);

                            //Call the SafeCopy for Security/Functional release type. The Backup operation is performed inside SafeCopy
                            var safeCopyStatusFN = SafeCopy(icManifest);
                            if (safeCopyStatusFN.ReturnCode != ReturnCode.Succeeded)
                            {
                                _ICLogger.Error($"SafeCopy failed with ReturnCode: {safeCopyStatusFN.ReturnCode}, Message: {safeCopyStatusFN.Message}");

                                return safeCopyStatusFN;
                            }
                            _ICLogger.Info("SafeCopy was successfull");
                            break;
                    }
                    // A ReleaseType other than the three handled above matches no case, so it
                    // reaches this point with no download or copy done.
                    _ICLogger.Info("Inventory collector updated successfully");

                    errorDetail = "Inventory collector updated.";
                    return GetICOperationInfo(ReturnCode.Succeeded, errorDetail, downloadSize);
                }
                else
                {
                    // A manifest that deserializes to null also reports Succeeded, with only the
                    // manifest cab counted in downloadSize and no files copied.
                    errorDetail = "Inventory collector updated.";
                    return GetICOperationInfo(ReturnCode.Succeeded, errorDetail, downloadSize);
                }
            }
            catch (OperationCanceledException)
            {
                // Invokers will evaluate the task as cancelled instead of faulted if an OperationCanceledException escapes the task body.
                // Just rethrow.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, including those from Uri parsing, JSON reading or file IO
                // in this method, becomes ReturnCode.Failed with the full exception text, not only
                // its message.
                errorDetail = $"Error updating inventory collector, '{ex}'";
                _ICLogger.Error(errorDetail);

                return GetICOperationInfo(ReturnCode.Failed, errorDetail);
            }
            finally
            {
                _ICLogger.Info($"--------------------------------Optimized IC download ends------------------------------------ ");
            }
        }

        /// <summary>
        /// Downloads the RootIC .cab file irrespective of its size and extracts it.
        /// If the manifest has no RootIC, the IC is downloaded from the index catalog instead.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="proxyInfo"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="icManifest"></param>
        /// <param name="inventoryComponent"></param>
        /// <returns></returns>
        public static ICOperationInfo FreshRootICDownload(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken,
                                      ICManifest icManifest, PdkCatalog inventoryComponent)
        {
            // This check is outside the try, so whatever it throws is not converted into
            // DownloadFailed by the catch below.
            Updates.AbortIfCanceled(appName, cancellationToken);

            string errorDetail = string.Empty;

            try
            {
                // Without a RootIC entry the whole collector comes from the index catalog
                // installer instead of the manifest's base location.
                if (icManifest.RootIC == null)
                {
                    return DownloadICIndexCatalog(appName, proxyInfo, cancellationToken, inventoryComponent);
                }

                // Joins BaseLocation and RootIC.Source; a base of .../ic and a source of
                // root/rootic.cab give .../ic/root/rootic.cab. A null BaseLocation throws and is
                // caught below as DownloadFailed.
                var rootICSource = CreateUri(new Uri(icManifest.BaseLocation), icManifest.RootIC.Source); 

                // The cab is saved under TempPath with its manifest file name and, as the next
                // lines set up, extracted into TempPath joined with ICRootDir, the folder SafeCopy
                // later copies from.
                var rootICDownloadPath = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths(icManifest.RootIC.FileName));

                _ICLogger.Info($"Downloading the RootIC {rootICSource}");

                // Create path where .cab would need to be extracted.
                var extractPath = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir));

                // The RootIC is the only payload that must carry the Torritix signature, because
                // the last argument stays at its default of false.
                var returnCodeDownloadVerifyExtract = DownloadVerifyExtract(appName, 
                                                                              proxyInfo,
                                                                              cancellationToken, 
                                                                              rootICSource,
                                                                              rootICDownloadPath, 
                                                                              icManifest.RootIC.Size,
                                                                              icManifest.RootIC.FileHash, 
                                                                              extractPath, false, true);
                // Any verification or extraction failure is passed back unchanged;
                // DownloadVerifyExtract has already deleted the cab if its hash or signature
                // failed or extraction failed.
                if (returnCodeDownloadVerifyExtract.ReturnCode != ReturnCode.Succeeded)
                {
                    _ICLogger.Error(returnCodeDownloadVerifyExtract.Message);

                    return returnCodeDownloadVerifyExtract;
                }
                _ICLogger.Info(returnCodeDownloadVerifyExtract.Message);

                // On success the message is empty and the size is the RootIC size taken from the
                // manifest, since SizeCalculatedfromPayload was false.
                return GetICOperationInfo(ReturnCode.Succeeded, errorDetail, returnCodeDownloadVerifyExtract.DownloadSize);
            }
            catch (Exception ex)
            {
                // Exceptions, such as a null FileName reaching SanitizeRelativePaths, are reported
                // as DownloadFailed rather than Failed.
                errorDetail = $"Exception occured: {ex}";
                _ICLogger.Error(errorDetail);

                return GetICOperationInfo(ReturnCode.DownloadFailed, errorDetail);
            }
        }

        /// <summary>
        /// Downloads the individual IC files according to File_Status
        /// Download all the IC diff files if any and then download the IC files if the download size is not 0.
        /// a. FileStatus.NoChange                  - Do Nothing.
        /// b. FileStatus.NewlyAdded                - If the file already exists then do file integrity, if file integrity is successful then retain the file.
        /// c. FileStatus.ToBeDeleted               - Do Nothing                    
        /// d. FileStatus.Modified                  - If the file already exists then do file integrity, if file integrity is successful then retain the file.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="proxyInfo"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="icManifest"></param>
        /// <param name="inventoryComponent"></param>
        /// <returns></returns>
        public static ICOperationInfo UpdateDownload(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken,
                                      ICManifest icManifest, PdkCatalog inventoryComponent)
        {
            // Checked outside the try, so a cancel is not reported as DownloadFailed.
            Updates.AbortIfCanceled(appName, cancellationToken);

            string errorDetail = string.Empty;
            long downloadSize = 0;
            // Read before the try, so a null icManifest throws NullReferenceException to the
            // caller instead of being reported as DownloadFailed.
            var releaseType = icManifest.ReleaseType;

            try
            {
                // Only NewlyAdded and Modified entries are candidates. The query is lazy, so it is
                // evaluated once for the Count check below and again by the download loop;
                // statuses do not change in between.
                var fileList = icManifest?.CoreFiles?.Where(file => file.FileStatus == FileStatus.NewlyAdded || file.FileStatus == FileStatus.Modified);
                var files = fileList ?? new List<CoreFile>();

                //download the ICFilesDiff if any.
                if ( (icManifest.ICFilesDiff != null) && (files.Count() > 0))
                {
                    var icFilesDiffSource = CreateUri(new Uri(icManifest.BaseLocation), icManifest.ICFilesDiff.Source);
                    // The diff cab is saved under TempPath using its Destination field as the file
                    // name.
                    var icFilesDiffDownloadPath = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths(icManifest.ICFilesDiff.Destination));
                    _ICLogger.Info($"Downloading the ICFilesDiff {icFilesDiffSource}");
                    var extractPath = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir));

                    // The diff cab must carry the Torritix signature, since the last argument is
                    // left at false, and is extracted after verification.
                    var icFilesDiffResult = DownloadVerifyExtract(  appName, 
                                                                     proxyInfo, 
                                                                     cancellationToken,
                                                                     icFilesDiffSource, icFilesDiffDownloadPath,
                                                                     icManifest.ICFilesDiff.Size,
                                                                     icManifest.ICFilesDiff.FileHash,
                                                                     extractPath, false, true );
                    // A failed diff download is not an error: its size is not counted and the
                    // per-file loop below downloads every file the diff did not supply.
                    if (icFilesDiffResult.ReturnCode ==  ReturnCode.Succeeded)
                    {
                        _ICLogger.Info("ICFilesDiff downloaded successfully");
                        downloadSize += icFilesDiffResult.DownloadSize;
                    }
                }

                //Download all the IC files only if the File_Status is New_Added/Modified.
                foreach(var file in files)
                {
                    _ICLogger.Info("Current file in download process: " + file.Destination);
                    // Per-file URIs put ICRootDir between BaseLocation and the file Source;
                    // .../ic, IC and bin/a.dll give .../ic/IC/bin/a.dll.
                    var icDiffFileSource = CreateUri(new Uri(icManifest.BaseLocation), ServiceCfg.ICRootDir, file.Source);

                    // The local target is TempPath, then ICRootDir, then the entry's Destination,
                    // each sanitized, which matches where RootIC and diff cabs are extracted.
                    var destinationFilePath = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir), SanitizeRelativePaths(file.Destination));

                    //For ReleaseType Metadata only the .ini files are downloaded.
                    if(releaseType == ReleaseType.Metadata && !(FilePathUtility.ExtensionMatch(Path.GetExtension(destinationFilePath), INI_EXTENSION)))
						continue;
                    // After the filter at the top, only NewlyAdded and Modified entries reach this
                    // switch, and both are handled the same way.
                    switch (file.FileStatus)
                    {
                        case FileStatus.NewlyAdded:
                        case FileStatus.Modified:

                            //Handling for NEW_ADDED or MODIFIED Files.
                            if ( FilePathUtility.CheckFileExists(destinationFilePath) )
                            {
                                // A file already in TempPath, for instance one supplied by the
                                // diff cab or left by an earlier run, is hash-checked first; the
                                // check passes onlyHashCHeck true and deleteOnFailure true, so a
                                // mismatch is normally deleted by the verifier itself.
                                _ICLogger.Info("File already exists " + destinationFilePath);

                                //If NEW_ADDED or MODIFIED file exists is tampered/Modified or not.
                                var fileIntegrity = VerifyFileIntegrityWithLockRemoval(destinationFilePath, file.FileHash, true, true, true);
                                // A matching hash means the download is skipped; the continue also
                                // skips the success log line and adds nothing to downloadSize.
                                if (fileIntegrity.ReturnCode == ReturnCode.Succeeded)
                                {
                                    _ICLogger.Info("Retaining the file " + destinationFilePath + " as it passed the hash check");
                                    continue;
                                }

                                // The explicit delete covers a mismatching file that the
                                // verifier's own delete attempt left on disk.
                                _ICLogger.Error("Deleting the file " + destinationFilePath + " as hash check failed");
                                if (File.Exists(destinationFilePath))
                                {
                                    File.Delete(destinationFilePath);
                                }
                            }

                            _ICLogger.Info($"Downloading the file {icDiffFileSource}");

                            var extractPath = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir));

                            // Individual files are not cab-extracted. They are checked only
                            // against a CA-chained signature, not the Torritix signature.
                            var returnCodeDownloadVerifyExtract = DownloadVerifyExtract(appName, 
                                                                                      proxyInfo,
                                                                                      cancellationToken,
                                                                                      icDiffFileSource, 
                                                                                      destinationFilePath,
                                                                                      file.Size,
                                                                                      file.FileHash,
                                                                                      extractPath, false, false, true);
                            // The first file that fails stops the whole method; files already
                            // fetched stay in TempPath, where the hash check above can reuse them
                            // on a later run.
                            if (returnCodeDownloadVerifyExtract.ReturnCode != ReturnCode.Succeeded)
                            {
                                _ICLogger.Error(returnCodeDownloadVerifyExtract.Message);

                                return returnCodeDownloadVerifyExtract;
                            }
                            // Only files actually downloaded add their manifest Size; retained
                            // files add nothing.
                            downloadSize += returnCodeDownloadVerifyExtract.DownloadSize;
                            break;
                    }
                    // Logged only after a fresh download; a retained file continues past it.
                    _ICLogger.Info("Download successful");
                }
            }
            catch (Exception ex)
            {
                // Exceptions in the diff or file loop, for example a null BaseLocation, are
                // reported as DownloadFailed.
                errorDetail = $"Exception occured: {ex}";
                _ICLogger.Error(errorDetail);

                return GetICOperationInfo(ReturnCode.DownloadFailed, errorDetail);
            }

            // The message reports the sum of the diff cab and file sizes taken from the manifest.
            errorDetail = $"IC files downloaded successfully. Total Size downloaded: {downloadSize}";
            _ICLogger.Info(errorDetail);

            return GetICOperationInfo(ReturnCode.Succeeded, errorDetail, downloadSize);
        }

        /// <summary>
        /// Donwload the latest IC from index catalog and performs extract
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="proxyInfo"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="inventoryComponent"></param>
        /// <returns></returns>
        public static ICOperationInfo DownloadICIndexCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken,
                                                                      PdkCatalog inventoryComponent)
        {
            string errorDetail = string.Empty;
            _ICLogger.Info($"RootICSource is missing, downloading the original InvColPC.exe");
            // The installer lands in TempPath and is extracted into the IC root folder there,
            // which SafeCopy copies from, as the RootIC cab is.
            var newDownloadPath = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths("InvColPC.exe"));
            // The installer is fetched by InventoryDomain.DownloadLatestIC using the catalog
            // entry; this method only learns success or failure from it and runs no hash or
            // signature check of its own.
            var didDownloadSucceed = InventoryDomain.DownloadLatestIC(appName, proxyInfo, cancellationToken, inventoryComponent, newDownloadPath, _ICLogger);
            if (!didDownloadSucceed)
            {
                errorDetail = "Download of IC failed";
                _ICLogger.Info(errorDetail);

                return GetICOperationInfo(ReturnCode.DownloadFailed, errorDetail);
            }
            // ICRootDir must already be set by the update method; a null value makes
            // SanitizeRelativePaths throw, and since this method has no try, the exception
            // propagates to the caller, where FreshRootICDownload turns it into DownloadFailed.
            var extractPath = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir));
            // Extraction failure returns ExtractionFailed and, unlike the cab path in
            // DownloadVerifyExtract, leaves the downloaded installer in TempPath.
            if (!RemoteFile.ExtractAllFilesFromCab(newDownloadPath, extractPath, null, _ICLogger))
            {
                errorDetail = "Failed to extract " + newDownloadPath;
                _ICLogger.Error(errorDetail);

                return GetICOperationInfo(ReturnCode.ExtractionFailed, errorDetail);
            }
            errorDetail = "Download Extract Verify operation successful";

            // Success carries a DownloadSize of 0, so the installer's size is not included in the
            // update's total.
            return GetICOperationInfo(ReturnCode.Succeeded, errorDetail);
        }

        /// <summary>
        /// Compare the localSxS path with the member files with in array and update the file status accordingly and also identify the files to be deleted
        /// </summary>
        /// <param name="icManifest"></param>
        /// <returns></returns>
        public static ICOperationInfo UpdatingTheFileStatusOfEachFileInCoreFiles(ICManifest icManifest)
        {
            // The installed collector folder; the same directory SafeCopy later writes to and
            // backs up from.
            string localSxSPath = Models.InventoryCollector.GetNewInventoryDirectory();
            // files is the manifest's own list, not a copy: status changes and the ToBeDeleted
            // entries appended below are seen by UpdateDownload and SafeCopy through
            // icManifest.CoreFiles. A null list throws inside the try and returns
            // FileStatusUpdationFailed.
            List<CoreFile> files = icManifest.CoreFiles;
            string errorDetail;

            try
            {
                foreach (var file in files)
                {
                    
                    // A null Destination throws in SanitizeRelativePaths and ends the pass with
                    // FileStatusUpdationFailed.
                    string localAbsoluteFilePath = Path.Combine(localSxSPath, SanitizeRelativePaths(file.Destination));

                    // Release types other than these three match no case, so such entries keep
                    // whatever FileStatus the JSON gave them.
                    switch (icManifest.ReleaseType)
                    {
                        case ReleaseType.Security:
                            // Security releases compare only existence, never hashes: every listed
                            // file becomes Modified if present or NewlyAdded if absent, so all of
                            // them are download candidates and all are copied.
                            file.FileStatus = FilePathUtility.CheckFileExists(localAbsoluteFilePath) ? FileStatus.Modified : FileStatus.NewlyAdded;
                            break;
                        case ReleaseType.Functional:
                            // Functional releases compare hashes, so unchanged files become
                            // NoChange and are neither downloaded nor copied.
                            UpdateStatusForRelTypeFunctionalOrINIFiles(localAbsoluteFilePath, file);
                            break;

                        case ReleaseType.Metadata:
                            /* For Metadata, status of only .ini file will be updated rest all will be taken as No Change. */
                            if(FilePathUtility.ExtensionMatch(Path.GetExtension(localAbsoluteFilePath),INI_EXTENSION))
							{
                                UpdateStatusForRelTypeFunctionalOrINIFiles(localAbsoluteFilePath, file);
							}
                            else
							{
                                // Forcing NoChange keeps non-ini files of a Metadata release out
                                // of the individual downloads and out of SafeCopy's copy step,
                                // whatever status the JSON gave them.
                                file.FileStatus = FileStatus.NoChange;
							}
                            break;
                    }
                }
                //scanning the local SxS path for any extra file that is present in the local SxS direcotry expect the files present in the input file object array.

                if (Directory.Exists(localSxSPath))
                {
                    // Every file under the installed folder, in all subdirectories, is compared
                    // with the manifest Destinations; any file not listed is appended as
                    // ToBeDeleted so SafeCopy removes it.
                    foreach (string fileAbsPath in Directory.GetFiles(localSxSPath, "*.*", SearchOption.AllDirectories))
                    {
                        bool existFlag = false;
                        foreach (var file in files)
                        {
                            // The relative path comes from removing the folder path and trimming
                            // outer slashes, then is compared case-sensitively and ordinally: with
                            // folder C:\Inv, C:\Inv\bin\a.dll becomes bin\a.dll and matches
                            // bin\a.dll but not Bin\a.dll or bin/a.dll.
                            if (string.Equals(SanitizeRelativePaths(fileAbsPath.Replace(localSxSPath, "")), SanitizeRelativePaths(file.Destination)))

                            {
                                existFlag = true;
                                break;
                            }
                        }
                        if (!existFlag)
                        {
                            _ICLogger.Info("Marking the FileStatus of " + fileAbsPath + " as ToBeDeleted");
                            // The Add runs after the inner loop has ended, so the list is never
                            // modified while it is enumerated; the new entry has Size 0 and an
                            // empty Source and is later backed up and deleted.
                            files.Add(new CoreFile() { FileName = Path.GetFileName(fileAbsPath), Source = string.Empty, Destination = SanitizeRelativePaths(fileAbsPath.Replace(localSxSPath, "")), Size = 0L, FileStatus = FileStatus.ToBeDeleted });
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is returned; nothing is logged on this path.
                return GetICOperationInfo(ReturnCode.FileStatusUpdationFailed, ex.Message);
            }

            errorDetail = "File status updated successfully.";
            return GetICOperationInfo(ReturnCode.Succeeded, errorDetail);    
        }

        /// <summary>
        /// Update the File Status to NEW_ADDED, MODIFIED OR NO_CHANGE according to the local and remote hash value comparision.
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <param name="coreFile"></param>
        public static void UpdateStatusForRelTypeFunctionalOrINIFiles(string localFilePath, CoreFile coreFile)
        {
            //Checking if the file exists or not
            if (!FilePathUtility.CheckFileExists(localFilePath))
            {
                // Missing locally means the file must be fetched.
                coreFile.FileStatus = FileStatus.NewlyAdded;
            }
            else if ( VerifyFileIntegrityWithLockRemoval( localFilePath, coreFile.FileHash , true, false) .ReturnCode != ReturnCode.Succeeded)
            {
                // Hash only, with deleteOnFailure false so the installed file is never removed
                // here. Any non-success, including a FileHash without a usable entry, marks the
                // file Modified; a null FileHash throws through the retry wrapper to the caller.
                coreFile.FileStatus = FileStatus.Modified;
            }
            else
            {
                // The hash matches, so there is nothing to download or copy for this entry.
                coreFile.FileStatus = FileStatus.NoChange;
            }            
        }

        /// <summary>
        /// Sequence of Operation.
        /// 1. Backup's the files which is required to be upadted.(Replacing and adding new files if any)
        /// 2. Delete the files which is marked as ToBeDeleted.
        /// 3. Copy the files from the source directory to the destination directory.
        /// 4. In case of any failure do the restore of the files and sent the error message.
        /// </summary>
        /// <param name="icManifest"></param>
        /// <returns></returns>
        public static ICOperationInfo SafeCopy(ICManifest icManifest)
        {
            // Where the RootIC, diff cab or individual files were placed in TempPath; every copied
            // file is read from here.
            string sourceDirectory = Path.Combine(FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir));
            string destinationDirectory = Models.InventoryCollector.GetNewInventoryDirectory();
            // The backup folder that BackupFiles fills and RestoreFiles reads; its deletion is
            // attempted on every exit of this method that follows a backup attempt.
            string backupDirectory = Models.InventoryCollector.GetTempNewInventoryDirectory();
            ReleaseType releaseType = icManifest.ReleaseType;
            // Includes the ToBeDeleted entries appended by the status pass.
            List<CoreFile> files = icManifest.CoreFiles;
            // Records, in order, each entry actually deleted from or copied into the installed
            // folder; on failure only these are undone by RestoreFiles.
            var CoreFilesBackedUp = new List<CoreFile>();
            string errorDetail;

            try
            {
                // Backing up the files from the current inventory directory to the safe copy directory
                ICOperationInfo backupStatus = BackupFiles(destinationDirectory, backupDirectory, files);
                // A failed backup removes the partial backup folder and returns before anything in
                // the installed folder is touched.
                if (backupStatus.ReturnCode != ReturnCode.Succeeded)
                {
                    if (Directory.Exists(backupDirectory))
                    {
                        _ICLogger.Debug($"Deleting the backup directory {backupDirectory}");
                        Directory.Delete(backupDirectory, true);
                    }

                    //If the backup has failed then we should not proceed to copy stage.
                    _ICLogger.Error(backupStatus.Message);
                    return backupStatus;
                }
            }
            catch (Exception ex)
            {
                // An exception during backup is handled the same way but always reported as
                // BackupFailed with the exception message.
                _ICLogger.Error(ex);

                _ICLogger.Error($"Backup failed so we should not copy the files.");
                if (Directory.Exists(backupDirectory))
                {
                    _ICLogger.Debug($"Deleting the backup directory {backupDirectory}");
                    Directory.Delete(backupDirectory, true);
                }

                //If the backup has failed then we should not proceed to restore stage.
                return GetICOperationInfo(ReturnCode.BackupFailed, ex.Message);
            }

            //Copying the file from the temp path to the file status.
            try
            {
                switch (releaseType)
                {
                    // For Metadata, the installed directory is removed after the per-file
                    // deletes only when nothing is left in it. The copy below then recreates only NewlyAdded and Modified files,
                    // so files with NoChange are not rewritten, and RestoreFiles puts back only
                    // what was backed up.
                    case ReleaseType.Metadata:
                        //If the directory exists the delete the files and copy the new files to the inv directory.
                        if (Directory.Exists(destinationDirectory))
                        {
                            _ICLogger.Debug($"Deleting the files inside directory {destinationDirectory} as ReleaseType is {releaseType}");
                            // Metadata deletes both Modified and ToBeDeleted files before copying;
                            // the default branch deletes only ToBeDeleted files and lets the
                            // overwriting copy replace Modified ones.
                            foreach (CoreFile file in files.Where(file => file.FileStatus == FileStatus.Modified || file.FileStatus == FileStatus.ToBeDeleted))
                            {
                                // Paths are built from the sanitized Destination under the
                                // installed folder, the same way BackupFiles built the backup
                                // copy, so a restore finds the matching backup file.
                                var destinationFilePath = Path.Combine(destinationDirectory, SanitizeRelativePaths(file.Destination));
                                if (FilePathUtility.CheckFileExists(destinationFilePath))
                                {
                                    try
                                    {
                                        File.Delete(destinationFilePath);
                                    }
                                    catch(Exception deleteException)
                                    {
                                        // On a failed delete the processes holding the file are
                                        // killed and the delete is retried once; a second failure
                                        // throws to the outer catch, which restores what was
                                        // recorded.
                                        _ICLogger.Error($"{destinationFilePath} file is locked trying to release.", deleteException);
                                        ReleaseLockFromFileOrFolder(destinationFilePath);
                                        File.Delete(destinationFilePath);
                                    }
                                    // Recorded so that, on a later failure, RestoreFiles copies
                                    // the backed-up version back.
                                    CoreFilesBackedUp.Add(file);
                                    _ICLogger.Info($"Deleted the file {destinationFilePath} as file status is {file.FileStatus}");
                                }
                            }

                            if (Directory.Exists(destinationDirectory) && !Directory.EnumerateFileSystemEntries(destinationDirectory).Any())
                            {
                                _ICLogger.Info($"Deleted the directory {destinationDirectory}");
                                Directory.Delete(destinationDirectory, true);
                            }
                        }
                        break;
                    default:
                        // Non-Metadata releases delete only files present locally but absent from
                        // the manifest.
                        foreach (CoreFile file in files.Where(file => file.FileStatus == FileStatus.ToBeDeleted))
                        {
                            var destinationFilePath = Path.Combine(destinationDirectory, SanitizeRelativePaths(file.Destination));
                            if (FilePathUtility.CheckFileExists(destinationFilePath))
                            {
                                try
                                {
                                    File.Delete(destinationFilePath);
                                }
                                catch(Exception deleteException)
                                {
                                    _ICLogger.Error($"{destinationFilePath} file is locked trying to release.", deleteException);
                                    ReleaseLockFromFileOrFolder(destinationFilePath);
                                    File.Delete(destinationFilePath);
                                }
                                CoreFilesBackedUp.Add(file);
                                _ICLogger.Info($"Deleted the file {destinationFilePath} as file status is {file.FileStatus} ");
                            }
                        }
                        break;

                }
                // Copies every NewlyAdded and Modified entry from the TempPath folder into the
                // installed folder.
                IEnumerable<CoreFile> filesToBeCopied = files?.Where(file => file.FileStatus == FileStatus.NewlyAdded || file.FileStatus == FileStatus.Modified) ?? new List<CoreFile>();
                foreach (var file in filesToBeCopied)
                {
                    var destinationFilePath = Path.Combine(destinationDirectory, SanitizeRelativePaths(file.Destination));
                    string destinationDirectoryPath;
                    // The validated path returned through out, not destinationFilePath, is used as
                    // the copy target.
                    if (FilePathUtility.ValidateOutputPath(destinationFilePath, out destinationDirectoryPath) != FilePathUtility.PathValidationResult.Success)
                    {
                        errorDetail = "Invalid local path: " + destinationFilePath;
                        _ICLogger.Error(errorDetail);
                        
                        return GetICOperationInfo(ReturnCode.InvalidPath, errorDetail);
                    }

                    var extractedFilePath = Path.Combine(sourceDirectory, SanitizeRelativePaths(file.Destination));
                    _ICLogger.Info($"Copying the file FileName: {file.FileName} from {extractedFilePath} to {destinationDirectoryPath}");
                    try
                    {
                        // Overwrite is true, so a Modified file replaces the installed one in
                        // place; a missing source file throws, gets one lock-release retry, and
                        // then triggers the restore.
                        File.Copy(extractedFilePath, destinationDirectoryPath, true);
                    }
                    catch(Exception copyException)
                    {
                        _ICLogger.Error($"Either {destinationDirectoryPath} OR {extractedFilePath} file is locked trying to release", copyException);
                        ReleaseLockFromFileOrFolder(destinationDirectoryPath);
                        ReleaseLockFromFileOrFolder(extractedFilePath);
                        File.Copy(extractedFilePath, destinationDirectoryPath, true);
                    }
                    // Recorded after the copy, so RestoreFiles deletes it if NewlyAdded or puts
                    // the backup back if Modified.
                    CoreFilesBackedUp.Add(file);
                        
                    _ICLogger.Info($"{file.FileName} has been copied successfully to path {destinationDirectoryPath}");
                }
            }
            catch(Exception ex)
            {
                // Any exception after backup restores the recorded entries; a failed restore
                // returns its own code, otherwise CopyFailed is returned.
                _ICLogger.Error(ex.Message);
                
                //Restore the operation in case of failure
                ICOperationInfo restoreStatus = RestoreFiles(backupDirectory,destinationDirectory,CoreFilesBackedUp);
                if(restoreStatus.ReturnCode != ReturnCode.Succeeded)
                {
                    return restoreStatus;
                } 
               
                return GetICOperationInfo(ReturnCode.CopyFailed, ex.Message);
            }
            finally
            {
                // The backup folder is removed on every exit from the copy stage, including
                // success and after a restore.
                if (Directory.Exists(backupDirectory))
                {
                    _ICLogger.Debug($"Deleting the backup directory {backupDirectory}");
                    Directory.Delete(backupDirectory, true);
                }
            }
            errorDetail = "Safe copy operation successful.";

            _ICLogger.Info(errorDetail);
            return GetICOperationInfo(ReturnCode.Succeeded, errorDetail);
        }

        /// <summary>
        /// Download the IC payload, verify it and optionally extract the cab.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="proxyInfo"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static ICOperationInfo DownloadVerifyExtract( string appName, ProxyInfo proxyInfo,
                                                                    CancellationToken cancellationToken,
                                                                    Uri uri, string downloadPath, long size, 
                                                                    Dictionary<HashType, string> hashValues, 
                                                                    string extractPath, bool SizeCalculatedfromPayload = false,
                                                                    bool CabExtractionRequired = false,
                                                                    bool isSignedButNotTorritixSigned = false )
        {
            // Checked before any network work and outside any try here, so a cancel propagates out
            // of this method.
            Updates.AbortIfCanceled(appName, cancellationToken);

            string errorDetail = string.Empty;
            // Only HTTPS URIs are downloaded; any other scheme returns InvalidProtocol before a
            // file is written.
            var uriType = ProtocolMapper.GetProtocolType(uri);
            if (uriType != ProtocolMapper.ProtocolType.Https)
            {
                errorDetail = $"URI is not having HTTPS protocol: {uri}";
                _ICLogger.Error(errorDetail);
                
                return GetICOperationInfo(ReturnCode.InvalidProtocol, errorDetail);
            }

            string localFilePath;
            // The normalized path returned by ValidateOutputPath is used for the download, checks
            // and extraction from here on.
            if (FilePathUtility.ValidateOutputPath(downloadPath, out localFilePath) != FilePathUtility.PathValidationResult.Success)
            {
                errorDetail = "Invalid local path: " + downloadPath;
                _ICLogger.Error(errorDetail);

                return GetICOperationInfo(ReturnCode.InvalidPath, errorDetail);
            }

            // Download the payload to the path requested.  Download manager will handle moving to payload if local file already exists.
            if (!(RemoteFile.Download(appName, uri, localFilePath, proxyInfo, cancellationToken, false, null, false, _ICLogger)))
            {
                // One retry after a random pause of 1001 to 3000 ms; a second failure returns
                // DownloadFailed, so at most two attempts are made.
                AddRandomizedSleep();
                if (!(RemoteFile.Download(appName, uri, localFilePath, proxyInfo, cancellationToken, false, null, false, _ICLogger)))
                {
                    errorDetail = $"Could not download file at: {uri}";
                    _ICLogger.Warn(errorDetail);

                    return GetICOperationInfo(ReturnCode.DownloadFailed, errorDetail);
                }
            }

            // Make sure the file exists.
            if (!FilePathUtility.CheckFileExists(localFilePath))
            {
                // A reported success with no file on disk is also treated as DownloadFailed.
                errorDetail = "Unable to find the file " + localFilePath;
                _ICLogger.Error(errorDetail);
                return GetICOperationInfo(ReturnCode.DownloadFailed, errorDetail);
            }

            // Calculate the file size from the file that was downloaded
            if (SizeCalculatedfromPayload)
            {
                // With the flag set, the returned DownloadSize is the file's real length;
                // otherwise it is the size passed in, for example the manifest Size of a RootIC
                // cab.
                size = new FileInfo(localFilePath).Length;
            }

            // Check integrity/signature.
            var integrityCheck = VerifyFileIntegrityWithLockRemoval(localFilePath, hashValues, false, true, isSignedButNotTorritixSigned);
            // Full check, hash and then signature where the file type supports it, with
            // deleteOnFailure true, so a payload failing either check is removed before returning.
            if (integrityCheck.ReturnCode != ReturnCode.Succeeded)
            {
                _ICLogger.Error(integrityCheck.Message);

                return integrityCheck;
            }

            //Perform the extract if required.
            if (CabExtractionRequired)
            {
                // Extract
                _ICLogger.Info("Extracting " + localFilePath + " to " + extractPath);
                // The extension test comes after verification; a non-cab payload returns
                // InvalidFileExtension but stays on disk.
                if (!FilePathUtility.ExtensionMatch(Path.GetExtension(localFilePath), CAB_EXTENSION))
                {
                    errorDetail = "Invalid File extension " + Path.GetFileName(localFilePath);
                    return GetICOperationInfo(ReturnCode.InvalidFileExtension, errorDetail, size);
                }
                // A cab that fails to extract is deleted before ExtractionFailed is returned.
                if (!RemoteFile.ExtractAllFilesFromCab(localFilePath, extractPath, null, _ICLogger))
                {
                    if (FilePathUtility.CheckFileExists(localFilePath))
                    {
                        File.Delete(localFilePath);
                        _ICLogger.Info("Extract failed. Deleted the cab file " + localFilePath + " ");
                    }
                    errorDetail = "Failed to extract cab " + localFilePath;
                    _ICLogger.Error(errorDetail);
                    return GetICOperationInfo(ReturnCode.ExtractionFailed, errorDetail);
                }
            }
            errorDetail = "Download Extract Verify operation successful";

            // Success carries the size from the argument or from the file, as chosen above.
            return GetICOperationInfo(ReturnCode.Succeeded, errorDetail, size);
        }

        /// <summary>
        /// Backup the files from the source to the destination folder avoiding any system dependent files
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="destinationDirectory"></param>
        /// <returns></returns>
        public static ICOperationInfo BackupFiles(string sourceDirectory, string destinationDirectory, List<CoreFile> coreFiles)
        {
            string errorDetail = string.Empty;
            try
            {
                _ICLogger.Info("Backing up files from " + sourceDirectory + " to " + destinationDirectory);
                // A null list is treated as a failed backup, which makes SafeCopy stop before any
                // change.
                if(coreFiles == null)
                {
                    errorDetail = "Files object null during back up.";
                    return GetICOperationInfo(ReturnCode.BackupFailed, errorDetail);
                }

                foreach (CoreFile file in coreFiles)
                {
                    // Only Modified and ToBeDeleted entries are backed up, because those are the
                    // installed files SafeCopy overwrites or deletes; NewlyAdded entries have no
                    // previous version to keep.
                    switch (file.FileStatus)
                    {
                        case FileStatus.Modified:
                        case FileStatus.ToBeDeleted:

                            // The relative layout is preserved: bin\a.dll in the installed folder
                            // is copied to bin\a.dll under the backup folder.
                            var sourcePath = Path.Combine(sourceDirectory, SanitizeRelativePaths(file.Destination));
                            // A Modified or ToBeDeleted entry missing from the installed folder
                            // fails the whole backup with InvalidPath.
                            if (FilePathUtility.CheckFileExists(sourcePath))
                            {
                                string destinationDirectoryPath;
                                var destinationPath = Path.Combine(destinationDirectory, SanitizeRelativePaths(file.Destination));
                                if (FilePathUtility.ValidateOutputPath(destinationPath, out destinationDirectoryPath) != FilePathUtility.PathValidationResult.Success)
                                {
                                    errorDetail = "Invalid path: " + destinationPath;
                                    _ICLogger.Error(errorDetail);
                                    _ICLogger.Error("Error backing up the files");

                                    return GetICOperationInfo(ReturnCode.InvalidPath, errorDetail);
                                }

                                _ICLogger.Info("Copying file: " + sourcePath);
                                try
                                {
                                    // Overwrite is true, so an existing file at the backup
                                    // location is replaced; a locked file gets one retry after its
                                    // lock holders are killed.
                                    File.Copy(sourcePath, destinationDirectoryPath, true);
                                }
                                catch(Exception copyException)
                                {
                                    _ICLogger.Error($"Either {sourcePath} OR {destinationDirectoryPath} file is locked trying to release", copyException);
                                    ReleaseLockFromFileOrFolder(destinationDirectoryPath);
                                    ReleaseLockFromFileOrFolder(sourcePath);
                                    File.Copy(sourcePath, destinationDirectoryPath, true);
                                }
                                _ICLogger.Info("Copy successful");
                            }
                            else
                            {
                                errorDetail = $"File doesn't exist: {sourcePath}";
                                _ICLogger.Info(errorDetail);
                                _ICLogger.Debug("THIS IS AN UNEXPECTED STATE. THIS SHOULD NEVER HAPPEN");
                                _ICLogger.Error("Error backing up the files");

                                return GetICOperationInfo(ReturnCode.InvalidPath, errorDetail);
                            }
                           break;
                    }
                }
                errorDetail = $"Successfully backed up the files in the directory: {destinationDirectory}";
                _ICLogger.Info(errorDetail);

                return GetICOperationInfo(ReturnCode.Succeeded, errorDetail);
            }
            catch (Exception ex)
            {
                // Any exception, including a second failed copy, is reported as BackupFailed and
                // logged with the exception.
                errorDetail = "Error backing up the files";
                _ICLogger.Error(errorDetail, ex);

                return GetICOperationInfo(ReturnCode.BackupFailed, errorDetail);
            }
        }

        /// <summary>
        /// Restore the files from the backup directory to the inventory application directory.
        /// </summary>
        /// <param name="backupDirectory"></param>
        /// <param name="invAppDirectory"></param>
        /// <param name="filesToBeRestoredList"></param>
        /// <returns></returns>
        public static ICOperationInfo RestoreFiles(string backupDirectory, string invAppDirectory, List<CoreFile> filesToBeRestoredList)
        {
            string errorDetail = string.Empty;
            try
            {
                _ICLogger.Info("Restoring files from " + backupDirectory + " to " + invAppDirectory);
                // A null list returns RestoreFailed without touching any file.
                if (filesToBeRestoredList == null)
                {
                    errorDetail = "Files object null during restore.";
                    return GetICOperationInfo(ReturnCode.RestoreFailed, errorDetail);
                }

                foreach (CoreFile file in filesToBeRestoredList)
                {
                    // The undo depends on status: NewlyAdded files had no earlier version and are
                    // deleted; Modified and ToBeDeleted files are copied back from the backup.
                    switch (file.FileStatus)
                    {
                        case FileStatus.NewlyAdded:
                            {
                                var destinationFilePath = Path.Combine(invAppDirectory, SanitizeRelativePaths(file.Destination));
                                // A NewlyAdded file that is not present needs nothing done.
                                if (FilePathUtility.CheckFileExists(destinationFilePath))
                                {
                                    _ICLogger.Info("Deleting file: " + destinationFilePath);
                                    try
                                    {
                                        File.Delete(destinationFilePath);
                                    }
                                    catch(Exception deleteException)
                                    {
                                        _ICLogger.Error($"{destinationFilePath} file is locked trying to release.", deleteException);
                                        ReleaseLockFromFileOrFolder(destinationFilePath);
                                        File.Delete(destinationFilePath);
                                    }
                                    _ICLogger.Info("Delete successful");
                                }
                            }
                            break;
                        case FileStatus.Modified:
                        case FileStatus.ToBeDeleted:
                            {
                                // Backup and install paths use the same sanitized Destination,
                                // mirroring BackupFiles, so a Modified bin\a.dll is read from
                                // bin\a.dll in the backup folder.
                                var backupFolderFilePath = Path.Combine(backupDirectory, SanitizeRelativePaths(file.Destination));

                                var destinationFilePath = Path.Combine(invAppDirectory, SanitizeRelativePaths(file.Destination));
                                string invAppDirectoryPath;
                                // The first invalid path stops the restore, leaving later entries
                                // in the list unrestored.
                                if (FilePathUtility.ValidateOutputPath(destinationFilePath, out invAppDirectoryPath) != FilePathUtility.PathValidationResult.Success)
                                {
                                    errorDetail = "Invalid path: "+ destinationFilePath;
                                    _ICLogger.Error(errorDetail);
                                   
                                    return GetICOperationInfo(ReturnCode.InvalidPath, errorDetail);
                                }

                                _ICLogger.Info("Copying file: " + backupFolderFilePath);
                                try
                                {
                                    // Overwrite is true, so a Modified file copied in by SafeCopy
                                    // is replaced by its backup; a locked file gets one retry
                                    // after its lock holders are killed.
                                    File.Copy(backupFolderFilePath, invAppDirectoryPath, true);
                                }
                                catch(Exception copyException)
                                {
                                    _ICLogger.Error($"Either {backupFolderFilePath} OR {invAppDirectoryPath} file is locked trying to release", copyException);
                                    ReleaseLockFromFileOrFolder(backupFolderFilePath);
                                    ReleaseLockFromFileOrFolder(invAppDirectoryPath);
                                    File.Copy(backupFolderFilePath, invAppDirectoryPath, true);
                                }
                                _ICLogger.Info("Copy successful");

                            }
                            break;
                    }
                }
                errorDetail = $"Successfully restored the files in the directory: {invAppDirectory}";
                _ICLogger.Info(errorDetail);

                return GetICOperationInfo(ReturnCode.Succeeded, errorDetail);
            }
            catch (Exception ex)
            {
                // Any exception ends the restore with RestoreFailed; entries already handled stay
                // restored.
                errorDetail = $"Error restoring files";
                _ICLogger.Error(errorDetail, ex);

                return GetICOperationInfo(ReturnCode.RestoreFailed, errorDetail);
            }
        }

        /// <summary>
        /// Copy all files and folder from the given source directory to the destination directory
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="destinationDirectory"></param>
        public static ICOperationInfo CopyFiles(string sourceDirectory, string destinationDirectory)
        {
            string result;

            try
            {
                string sourceDirectoryPath;
                // Both directories go through ValidateDirectoryPath, and the validated forms
                // returned through out are used from here on.
                if (FilePathUtility.ValidateDirectoryPath(sourceDirectory, out sourceDirectoryPath) != FilePathUtility.PathValidationResult.Success)
                {
                    result = "Source directory path " + sourceDirectory + " is not valid";
                    _ICLogger.Info(result);

                    return GetICOperationInfo(ReturnCode.InvalidPath, result);
                }

                string destinationDirectoryPath;
                if (FilePathUtility.ValidateDirectoryPath(destinationDirectory, out destinationDirectoryPath) != FilePathUtility.PathValidationResult.Success)
                {
                    result = "Destination directory path " + destinationDirectory + " is not valid";
                    _ICLogger.Info(result);

                    return GetICOperationInfo(ReturnCode.InvalidPath, result);
                }

                // go through and copy all files and folders from each directory
                foreach (string fileAbsPath in Directory.GetFiles(sourceDirectoryPath, "*.*", SearchOption.AllDirectories))
                {
                    // The relative path is the file path after the source folder and one
                    // separator: source C:\Src and file C:\Src\sub\a.txt give sub\a.txt, which
                    // keeps the subfolder layout at the destination.
                    string relPath = fileAbsPath.Substring(sourceDirectoryPath.Length + 1);
                    var destinationFilePath = Path.Combine(destinationDirectoryPath, relPath);
                    string targetDirectoryPath;
                    // Each target file path is validated; an invalid one stops the copy, with
                    // files before it already copied.
                    if (FilePathUtility.ValidateOutputPath(destinationFilePath, out targetDirectoryPath) != FilePathUtility.PathValidationResult.Success)
                    {
                        result = "Invalid destination path: " + destinationFilePath;
                        _ICLogger.Error(result);

                        return GetICOperationInfo(ReturnCode.InvalidPath, result);
                    }
                    // Overwrite is true, so files already in the destination are replaced, and
                    // files only in the destination are left as they are.
                    File.Copy(fileAbsPath, targetDirectoryPath, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example an unreadable source file, ends the copy as
                // CopyFailed with the full exception text.
                result = string.Format("Error copying files from {0} to {1}. Exception: {2} ", sourceDirectory, destinationDirectory, ex);
                _ICLogger.Error(result);

                return GetICOperationInfo(ReturnCode.CopyFailed, result);
            }
            result = $"Successfully copied files from {sourceDirectory} to {destinationDirectory}";
            _ICLogger.Info(result);
            
            return GetICOperationInfo(ReturnCode.Succeeded, result);
        }
    
        /// <summary>
        /// Tells us if signature verification is supported for the given file type.
        /// This method should be used carefully, since it will
        /// throw if the file path does not exist.
        /// To avoid throwing, the caller can use the FileExist check
        /// </summary>
        /// <param name="filePath">Full path of the file. If rooted and does not exist, this method will throw.</param>
        /// <returns>True if the file is a .cab, .exe or .dll file</returns>
        private static bool IsSigningSupported(string filePath)
        {
            if (!FilePathUtility.CheckFileExists(filePath))
            {
                throw new InvalidOperationException("Cannot check signature as " + filePath + " does not exist");
            }

            // Lowercased so .DLL and .Cab also match; a file without an extension gives an empty
            // string and returns false, so .ini or .json files skip signature checks.
            string extension = Path.GetExtension(filePath)?.ToLowerInvariant();
            return extension == CAB_EXTENSION ||
                    extension == EXE_EXTENSION ||
                    extension == DLL_EXTENSION;
        }

        /// <summary>
        /// Method to sanitize any relative paths, i.e., remove any leading or trailing slashes/backslashes (such as, (@"\a\b\c\d\") into (@"a\b\c\d")
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static string SanitizeRelativePaths(string relativePath)
        {
            // ^[/\\]+|[/\\]+$  until first letter symbol and last letter symbol
            return Regex.Replace(relativePath, @"^[/\\]+|[/\\]+$", "");
        }
         
        /// <summary>
        /// Creates Uri by combining multiple relative paths for baseLocation
        /// </summary>
        /// <param name="baseUri"></param>
        /// <param name="relativePaths"></param>
        /// <returns></returns>
        private static Uri CreateUri(Uri baseUri, params string[] relativePaths)
        {
            Uri resultUri = baseUri;
            // Without the trailing slash, relative resolution would replace the last segment:
            // .../a/b with c gives .../a/c, whereas .../a/b/ with c gives .../a/b/c.
            if (!resultUri.ToString().EndsWith("/"))
            {
                resultUri = new Uri(string.Format("{0}/", resultUri));
            }
            foreach (string relativeLocation in relativePaths)
            {
                // Standard relative resolution applies: a segment starting with / restarts from
                // the host root, and .. steps up a level.
                resultUri = new Uri(resultUri, relativeLocation);

                // Adding / at the end of each relative path, so that
                // subsequent relative paths are appended as a path and 
                // not overwrite the result URI
                string uriString = resultUri.ToString();
                if (!uriString.EndsWith("/"))
                {
                    resultUri = new Uri(uriString + "/");
                }
            }

            // Ensure that extra "/" added previously are removed, so that
            // URI is not though that it is a directory
            resultUri = new Uri(resultUri.ToString().TrimEnd(new[] { '/' }));

            return resultUri;
        }

        /// <summary>
        /// Verifies file integrity.
        /// First checks for the strongest hash provided.
        /// If supported, it then checks the Torritix's signature.
        /// Deletes the file if any of the check fails.
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <param name="hashValues"></param>
        /// <param name="onlyHashCHeck"></param>
        /// <param name="deleteOnFailure"></param>
        private static ICOperationInfo VerifyFileIntegrityWithLockRemoval(string localFilePath, Dictionary<HashType, string> hashValues, bool onlyHashCHeck = false, bool deleteOnFailure = true, bool isSignedButNotTorritixSigned = false)
        {
            // Any exception from the first check, such as an IO error while hashing a file held
            // open elsewhere, leads to killing the processes that hold the file and one retry; an
            // exception from the retry reaches the caller.
            try
            {
                return VerifyFileIntegrity(localFilePath, hashValues, onlyHashCHeck, deleteOnFailure, isSignedButNotTorritixSigned);
            }
            catch(Exception verifyIntegrityException)
            {
                _ICLogger.Error("Error calculating the file integrity of the file: ", verifyIntegrityException);
                // This adds a fixed two-second pause even when nothing was locked, because
                // ReleaseLockFromFileOrFolder always sleeps in its finally.
                ReleaseLockFromFileOrFolder(localFilePath);
                return VerifyFileIntegrity(localFilePath, hashValues, onlyHashCHeck, deleteOnFailure, isSignedButNotTorritixSigned);
            }
            
        }

        private static ICOperationInfo VerifyFileIntegrity(string localFilePath, Dictionary<HashType, string> hashValues, bool onlyHashCHeck = false, bool deleteOnFailure = true, bool isSignedButNotTorritixSigned = false)
        {
            // A missing file throws rather than returning a code, so callers check existence
            // first; the wrapper above turns a first throw into one retry.
            if (!FilePathUtility.CheckFileExists(localFilePath))
            {
                throw new InvalidOperationException("File " + localFilePath + " does not exist to verify integrity");
            }

            string errorDetail = string.Empty;
            // Picks the key with the highest HashType value; a null dictionary throws
            // ArgumentNullException from here.
            var strongestHash = GetStrongestHashAlgo(hashValues);

            string hashValue;
            if (!hashValues.TryGetValue(strongestHash, out hashValue))
            {
                errorDetail = $"hashValues parameter provided for the file {localFilePath} verification is invalid";
                _ICLogger.Info(errorDetail);

                // ChecksumFailed here does not delete the file, even with deleteOnFailure true,
                // because no hash was compared.
                return GetICOperationInfo(ReturnCode.ChecksumFailed, errorDetail);
            }

            _ICLogger.Info("Verifying checksum for file: " + localFilePath);
            // Hash comparison is delegated to InventoryDomain.ValidateFileHash with the chosen
            // algorithm and expected value.
            if (!InventoryDomain.ValidateFileHash(localFilePath, hashValue, strongestHash, _ICLogger))
            {
                errorDetail = "Checksum verification failed.";
                _ICLogger.Error(errorDetail);

                if (deleteOnFailure)
                {
                    // Deletion is skipped when the caller needs the file kept, as the status pass
                    // does for installed files.
                    Updates.TryDeleteFile(localFilePath);
                    _ICLogger.Info("Deleted the file " + localFilePath + " due to checksum fail");
                }
                return GetICOperationInfo(ReturnCode.ChecksumFailed, errorDetail);
            }
            _ICLogger.Info("Hash verified.");
            // Signature checks run only for full checks and for cab, exe or dll files; any other
            // type passes on the hash alone.
            if (!onlyHashCHeck && IsSigningSupported(localFilePath))
            {
                // Files flagged this way need only a chain to a valid CA. All others must carry
                // the Torritix signature.
                if (isSignedButNotTorritixSigned)
                {
                    _ICLogger.Info($"Verifying signature for file: {localFilePath}");
                    // In this class only the individually downloaded files in UpdateDownload pass
                    // true for this flag; the manifest, RootIC and diff cabs take the Torritix
                    // branch below.
                    if (!VerificationWrapper.SafeIsSignedByValidCA(localFilePath))
                    {
                        errorDetail = "Signature verification failed.";
                        _ICLogger.Error(errorDetail);

                        if (deleteOnFailure)
                        {
                            Updates.TryDeleteFile(localFilePath);
                            _ICLogger.Info("Deleted the file " + localFilePath + " due to signature fail");
                        }
                        return GetICOperationInfo(ReturnCode.SignatureFailed, errorDetail);
                    }
                    _ICLogger.Info("Signature verified.");
                }
                else
                {
                    _ICLogger.Info($"Verifying Torritix signature for file: {localFilePath}");
                    // A payload failing here is deleted when deleteOnFailure is set and reported
                    // as SignatureFailed, the same code the CA branch uses.
                    if (!VerificationWrapper.SafeIsTorritixSigned(localFilePath))
                    {
                        errorDetail = "Torritix signature verification failed.";
                        _ICLogger.Error(errorDetail);

                        if (deleteOnFailure)
                        {
                            Updates.TryDeleteFile(localFilePath);
                            _ICLogger.Info("Deleted the file " + localFilePath + " due to signature fail");
                        }
                        return GetICOperationInfo(ReturnCode.SignatureFailed, errorDetail);
                    }
                    _ICLogger.Info("Torritix signature verified.");
                }                    
            }

            errorDetail = "File integrity verified.";
            return GetICOperationInfo(ReturnCode.Succeeded, errorDetail);
        }

        /// <summary>
        /// Gets the strongest available hashing algorithm.
        /// </summary>
        /// <param name="hashValues"></param>
        /// <returns></returns>
        private static HashType GetStrongestHashAlgo(Dictionary<HashType, string> hashValues)
        {
            if (hashValues == null)
            {
                throw new ArgumentNullException("hashValues parameter is null");
            }

            // Enum values sort by their underlying numbers; after reversing, the first key is the
            // largest. Keys with underlying values 1 and 3, for example, return the one with 3, so
            // strongest here means highest underlying value.
            var sortedByStrength = hashValues.Keys.ToList<HashType>();
            sortedByStrength.Sort();
            sortedByStrength.Reverse();

            // For an empty dictionary this is default(HashType), which is not a key, so the
            // caller's TryGetValue fails and it returns ChecksumFailed.
            return sortedByStrength.FirstOrDefault<HashType>();
        }

        /// <summary>
        /// Adds a random sleep between 1 and 3 seconds
        /// </summary>
        private static void AddRandomizedSleep()
        {
            var rand = new Random();
            // The upper bound of Next is exclusive, so the pause is 1001 to 3000 ms.
            var sleepInMilleseconds = rand.Next(1001, 3001);
            Thread.Sleep(sleepInMilleseconds);
        }
        
        /// <summary>
        /// Gets the ICOperationInfo for the provided returncode and error message.
        /// This is an auxiliary method to make the code cleaner.
        /// </summary>
        /// <param name="returnCode"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private static ICOperationInfo GetICOperationInfo(ReturnCode returnCode, string message, long downloadSize = 0)
        {
            // DownloadSize defaults to 0, so failures built here report no bytes.
            return new ICOperationInfo() { ReturnCode = returnCode, Message = message,  DownloadSize = downloadSize } ;
        }

        /// <summary>
        /// Kills every process that RestartManager.ProcessLockingFile reports as holding the file,
        /// or each file under a directory when IsDirectory is true. Returns false if any lookup or
        /// kill throws and true otherwise, including when the path does not exist. Callers in this
        /// class pass file paths only and ignore the result.
        /// </summary>
        public static bool ReleaseLockFromFileOrFolder(string Path, bool IsDirectory = false)
        {
            bool isReleased = true;
            try
            {
                if (IsDirectory)
                {
                    _ICLogger.Info("Attempting to release lock for the directory " + Path);
                    if (System.IO.Directory.Exists(Path))
                    {
                        try
                        {
                            // Directory mode walks every file in all subdirectories; a failure on
                            // one file is recorded and the walk continues.
                            foreach (string file in System.IO.Directory.GetFiles(Path, "*.*", System.IO.SearchOption.AllDirectories))
                            {
                                try
                                {
                                    var lockingProcesses = FrameworkCore.Utility.RestartManager.ProcessLockingFile(file);

                                    foreach (Process p in lockingProcesses)
                                    {
                                        // Process.Kill terminates the holder immediately; the
                                        // caller then retries its own operation once.
                                        p.Kill();
                                    }
                                }
                                catch (Exception)
                                {
                                    isReleased = false;
                                }

                            }
                        }
                        catch (Exception)
                        {
                            isReleased = false;
                        }
                    }
                }
                else
                {
                    _ICLogger.Info("Attempting to release lock for the file " + Path);
                    // A path that does not exist is treated as released.
                    if (System.IO.File.Exists(Path))
                    {
                        try
                        {
                            var lockingProcesses = FrameworkCore.Utility.RestartManager.ProcessLockingFile(Path);
                            foreach (Process p in lockingProcesses)
                            {
                                p.Kill();
                            }
                        }
                        catch (Exception)
                        {
                            isReleased = false;
                        }
                    }
                }
                _ICLogger.Info("Release lock status: " + (isReleased ? "Released" : "Not Released"));
                return isReleased;
            }
            catch (Exception)
            {
                // An exception outside the inner handlers, such as one from logging, also yields
                // false.
                isReleased = false;
                _ICLogger.Info("Release lock status: " + (isReleased ? "Released" : "Not Released"));
                return isReleased;
            }
            finally
            {
                // The two-second sleep runs on every call and on every return path, so each retry
                // that follows a lock release is delayed by at least two seconds.
                Thread.Sleep(2000);
            }
        }

    }
}
