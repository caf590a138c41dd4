/*
 * Finds, downloads, checks and extracts the update catalogs a scan works from, and turns their XML
 * into PdkCatalog and CatalogInfo objects. GetSystemCatalogInfo is the entry point. It tries an
 * overridden catalog first, then up to five custom catalog paths from user settings. Otherwise it
 * takes the online path: GetIndexCatalog fetches the index, GetCatalogInformationFromIndexCatalog
 * picks the entry for the system ID, and GetTorritixSystemCatalog downloads, verifies and caches
 * the system catalog that entry names. The methods share static state: CatalogIndexKey is written
 * by the index parse and read by the hash check, so the index must be parsed before the system
 * catalog is verified. ServiceCfg.PreviousCatalogPath and ServiceCfg.CatalogTimestamp carry over
 * between scans, and every step records its flags, failed catalogs and diagnostics in the results
 * object it is given. The precedence and ISV catalogs are fetched by separate, self-contained
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain.Models;
using System.Linq;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Verification;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.FrameworkCore.Xml;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Storage;
using Torritix.Obviria.UserSettings.Configuration.Utilities;

namespace Torritix.Obviria.Update.Operations.Domain
{
    public partial class CatalogDomain
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CatalogDomain));
        private const string COMPACT = "COMPACT";
        private const string COMPREHENSIVE = "COMPREHENSIVE";
        private const string ARM64 = "ARM64";
        private const string ARM = "ARM";
        private static bool? _Md5Supported;
        /// <summary>
        /// Shared monitor that is used only to broadcast the catalog-changed notification after a
        /// newer system catalog has been loaded.
        /// </summary>
        private static readonly ServiceStateMonitor _monitor = StateMonitorFactory.GetInstance();
        /// <summary>
        /// Time limit in milliseconds for the notification executable that InvokeSACB runs: 120000
        /// ms is two minutes.
        /// </summary>
        private const int EXECUTION_TIMEOUT = 120000;
        private const string EXE_EXTENSION = ".exe";

        /// <summary>
        /// Hash algorithm that matches the hash value chosen from the index.
        /// GetCatalogInformationFromIndexCatalog sets it and DownloadVerifyAndExtractCab reads it.
        /// Because it is static, each new index parse replaces it for every later verification in
        /// the process.
        /// </summary>
        private static HashType CatalogIndexKey;
        /// <summary>
        /// Reset to false at the start of each GetSystemCatalogInfo call. Set to true only when an
        /// overridden or custom catalog is accepted for the system.
        /// </summary>
        public static bool IsCatalogRegistrySettingCustom { get; private set; } = false;
        /// <summary>
        /// Read once when the type is initialized, so a later change to the configuration value is
        /// not seen while the process runs.
        /// </summary>
        private static bool DisableCustomCatalogHashValidation = ServiceCfg.DisableCustomCatalogHashValueCheck;
        /// <summary>
        /// Set to true when the matched index entry carries BKCCompliance="True" in any letter
        /// case. The index parse never sets it back to false. Accepting an overridden or custom
        /// catalog clears it.
        /// </summary>
        public static bool isBkcCompliant { get; private set; } = false;
        /// <summary>
        /// Returns the local path of the extracted index catalog XML, or an empty string when the
        /// cache is stale or missing and every download attempt fails. The N-1 flag in results
        /// picks which of the two index files is used.
        /// </summary>
        public static string GetIndexCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            _Logger.Debug("Getting Index Catalog");
            string indexCatalogDownloadPath = string.Empty;
            string indexCatalogXmlPath = string.Empty;

            // The N-1 flag selects the DTUE file names for both the cab and the extracted XML, so
            // the two index variants are cached side by side and never overwrite each other.
            if (results.GetNMinusOneIndexCatalogInfo())
            {
                indexCatalogDownloadPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "DTUECatalogIndexPC.cab"));
                indexCatalogXmlPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "DTUECatalogIndexPC.xml"));
            }
            else
            {
                indexCatalogDownloadPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.cab"));
                indexCatalogXmlPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.xml"));
            }
            // First attempt to use the cached copy if available and not too old
            if (File.Exists(indexCatalogXmlPath))
            {
                // Age counts from the file's last write time. With a one-hour timeout, for
                // example, a file written 40 minutes ago is returned with no network access, while
                // one written 61 minutes ago falls through to the download loop and is replaced if
                // that succeeds.
                TimeSpan age = DateTime.Now - File.GetLastWriteTime(indexCatalogXmlPath);
                if (age < ServiceCfg.Applicability.CacheTimeoutPeriod)
                {
                    _Logger.Debug(string.Format("Using the existing index catalog, age = {0}", age));
                    return indexCatalogXmlPath;
                }
                else
                {
                    _Logger.Debug(string.Format("The existing index catalog has expired, age = {0}", age));
                }
            }

            // Use the Torritix online catalog as a backup
            foreach (string indexCatalogFolder in new string[] { PdkCatalog.CatalogFolderUrl, PdkCatalog.CpgAkamaiFolderUrl })
            {

                // The two folder URLs are tried in order and the first full success returns. A
                // failure on the first folder only records flags and a diagnostic in results
                // before the second is tried.
                Uri indexCatalogUri;
                if (results.GetNMinusOneIndexCatalogInfo())
                {
                    indexCatalogUri = new Uri(indexCatalogFolder + "DTUECatalogIndexPC.cab");
                }
                else
                {
                    indexCatalogUri = new Uri(indexCatalogFolder + "CatalogIndexPC.cab");
                }
                
                _Logger.Debug(string.Format("Attempting index catalog location = {0}", indexCatalogUri));
                // No expected hash is passed here, so the index cab is checked by signature only
                // before it is extracted over the cached XML path.
                if (DownloadVerifyAndExtractCab(results, appName, indexCatalogUri, true, indexCatalogDownloadPath, indexCatalogXmlPath, proxyInfo, cancellationToken))
                {
                    // We downloaded the full index from a Torritix server; consider this an authoritative response.
                    results.ClearScanAuxiliaryFlags(
                        ExtendedApplicableUpdatesData.AuxiliaryScanCodes.FallbackPathUsed
                        | ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogFailedOver
                        );

                    return indexCatalogXmlPath;
                }
            }

            _Logger.Warn("Unable to download, verify, or extract the index catalog.");
            // The failed entry is recorded under the name CatalogIndexPC.cab even when the DTUE
            // variant was the one attempted.
            results.AddFailedCatalog("CatalogIndexPC.cab");
            return string.Empty;
        }

        /// <summary>
        /// Parses the index XML into a PdkCatalog that holds the base location, the system catalog
        /// path and hashes for systemId, and the data of one inventory component. Returns null when
        /// a given system ID is absent (flag SystemIdNotFound) or when any parse step throws (flag
        /// CatalogOpenFail). With an empty systemId, Path stays unset and only the COMPACT
        /// component is read, so GetTorritixSystemCatalog then stops at its empty-path check.
        /// </summary>
        public static PdkCatalog GetCatalogInformationFromIndexCatalog(ExtendedApplicableUpdatesData results, string indexCatalog, string appName, CancellationToken cancellationToken, string systemId)
        {
            PdkCatalog baseCatalog = new PdkCatalog();

            Updates.AbortIfCanceled(appName, cancellationToken);
            TolerantXmlTextReader reader = null;
            try
            {
                // These flags come from the matched GroupManifest's inventoryCollectorType. They
                // decide which InventoryComponent the second loop reads.
                bool getBIOSModule = false;
                bool getDriverModule = false;
                bool getARM64Module = false;

                // The reader is disposed in the finally block, including when loading or parsing
                // throws.
                reader = TolerantXmlTextReader.Create(indexCatalog);
                XDocument document = XDocument.Load(reader);

                //extract top level document csatalog base location and protocol
                string catalogBaseLoactionTemp = document.Elements().Attributes("baseLocation").First().Value;

                // Both branches leave BaseLocation equal to RemoteFile.baseDownloadLocation. The
                // index's own baseLocation attribute only takes part in the comparison.
                if (!RemoteFile.baseDownloadLocation.Equals(catalogBaseLoactionTemp))
                {
                    baseCatalog.BaseLocation = RemoteFile.baseDownloadLocation;
                }
                else
                {
                    baseCatalog.BaseLocation = catalogBaseLoactionTemp;
                }

                // First() throws when the root has no baseLocationAccessProtocols attribute, and
                // the catch then treats the whole index as unreadable. An attribute that is
                // present but empty goes to the fallback below.
                baseCatalog.BaseLocationProtocols = document?.Elements()?.Attributes("baseLocationAccessProtocols")?.First()?.Value;

                //maybe an invalid protocol has been specified.
                if (string.IsNullOrEmpty(baseCatalog.BaseLocationProtocols))
                {   //we can still operate on an invalid protocol. we use the default protocol if the base location is a known online location
                    // A base location that equals one of the configured online hosts, ignoring
                    // case, gets the plain default protocol. Any other location asks RemoteFile
                    // for a default based on that location.
                    if (GlobalCfg.OnlineBaseLocations.Any(url => url.Equals(baseCatalog.BaseLocation, StringComparison.OrdinalIgnoreCase)))
                    {
                        baseCatalog.BaseLocationProtocols = RemoteFile.GetDefaultProtocol();
                    }
                    else
                    {//we have likely failed the url validation, but set it to use the default protocol anyway...
                        baseCatalog.BaseLocationProtocols = RemoteFile.GetDefaultProtocol(baseCatalog.BaseLocation);
                    }
                }

                // Every GroupManifest adds all of its Model systemID values to SystemIds, whether
                // or not it matches the requested system.
                foreach (XElement indexXmlElement in document.Elements().Elements().Where(manifest => manifest.Name.LocalName.Equals("GroupManifest")))
                {
                    // The search path is GroupManifest, then any child, then Brand, then Model.
                    // Elements are matched on local names, so a namespace prefix does not change
                    // the result.
                    var searchResult = indexXmlElement.Elements().Elements().Where(supportedSystem => supportedSystem.Name.LocalName.ToString().Equals("Brand"))
                        .Elements().Where(brand => brand.Name.LocalName.ToString().Equals("Model"));
                    var systemIDs = from x in searchResult.Attributes("systemID") select x.Value;

                    if(baseCatalog.SystemIds == null)
                    {
                        baseCatalog.SystemIds = new List<string>();
                    }

                    baseCatalog.SystemIds.AddRange(systemIDs);

                    // The per-model scan runs only when a system ID was requested. For a general
                    // scan, only SystemIds is collected.
                    if (!string.IsNullOrEmpty(systemId))
                    {
                        foreach (XElement element in searchResult)
                        {
                            // Model IDs are compared ordinally and case-sensitively here, so
                            // "0A1B" does not match "0a1b".
                            string systemID = element.Attributes("systemID").First().Value;
                            if (systemId.Equals(systemID))
                            {
                                // All three checks read the same inventoryCollectorType value
                                // against different constants, so at most one module flag is set
                                // per match. Each check throws if ManifestInformation or its
                                // attribute is missing, and the catch then fails the catalog.
                                if (indexXmlElement.Elements().Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation")).Attributes("inventoryCollectorType").First().Value.Equals(CatalogDomain.COMPACT))
                                {
                                    getBIOSModule = true;
                                }

                                if (indexXmlElement.Elements().Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation")).Attributes("inventoryCollectorType").First().Value.Equals(CatalogDomain.COMPREHENSIVE))
                                {
                                    getDriverModule = true;
                                }

                                if (indexXmlElement.Elements().Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation")).Attributes("inventoryCollectorType").First().Value.Equals(CatalogDomain.ARM64))
                                {
                                    getARM64Module = true;
                                }

                                // The null-conditional makes a missing BKCCompliance attribute
                                // compare as not equal, so it leaves the flag unchanged.
                                if ("True".Equals(indexXmlElement.Attribute("BKCCompliance")?.Value, StringComparison.OrdinalIgnoreCase))
                                {
                                    isBkcCompliant = true;
                                }

                                //bios download path
                                baseCatalog.Path = indexXmlElement.Elements().Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation")).Attributes("path").First().Value;
                                // The index hashes are the grandchildren, carrying attributes, of
                                // the first ManifestInformation element.
                                IEnumerable<XElement> indexCatalogHashes = indexXmlElement.Elements()?.FirstOrDefault(x => x.Name.LocalName.Equals("ManifestInformation"))?.Elements()?.Where(x => x.HasElements)?.Elements()?.Where(x => x.HasAttributes);

                                bool isMD5Supported = IsMd5Supported();
                                foreach (XElement hash in indexCatalogHashes)
                                {
                                    // Unknown algorithm names are skipped, and MD5 is kept only
                                    // when IsMd5Supported allows it. Add throws if the same
                                    // algorithm appears twice, and the outer catch turns that into
                                    // a failed catalog.
                                    if (Enum.TryParse<HashType>(hash?.Attribute("algorithm")?.Value, out HashType type)
                                        && (type != HashType.MD5 || isMD5Supported))
                                    {
                                        baseCatalog.IndexCatalogHashDictionary.Add(type, hash?.Value);
                                    }
                                }
                                
                                // The hash stored under the HashType with the largest enum value
                                // is chosen. CatalogIndexKey is set to the first key holding that
                                // same value. For an empty dictionary the value is null and the
                                // key is the enum's default.
                                baseCatalog.CatalogIndexHashValue = baseCatalog.IndexCatalogHashDictionary?.OrderByDescending(item => item.Key).FirstOrDefault().Value;
                                CatalogIndexKey = baseCatalog.IndexCatalogHashDictionary.FirstOrDefault(item => item.Value ==
                                baseCatalog.CatalogIndexHashValue).Key;
                                // This break leaves only the Model loop. Later GroupManifest
                                // elements are still scanned and add their IDs, and a second match
                                // for the same system would overwrite Path and add its hashes
                                // again.
                                break;
                            }
                        }
                    }
                }
                // A requested system that matched no Model leaves Path empty, which is how absence
                // is detected here.
                if (!String.IsNullOrEmpty(systemId) && String.IsNullOrEmpty(baseCatalog.Path))
                {
                    //The system id was supplied, but not found in the index, cannot provide valid update information.
                    _Logger.Debug("System ID ('" + systemId + "') was not found in the index catalog.");
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.SystemIdNotFound);
                    return null;
                }
                //We are performing the general checks...
                if (string.IsNullOrEmpty(systemId))
                {
                    // With no system ID, the general scan reads the COMPACT component.
                    getBIOSModule = true;
                }

                // Components are checked in document order. The first one whose collector type
                // matches an enabled module flag is used, and the break below ends the loop.
                foreach (XElement indexXmlElement in document.Elements().Elements().Where(components => components.Name.LocalName.Equals("InventoryComponent")))
                {
                    string localCollectorType = indexXmlElement.Attributes("inventoryCollectorType").First().Value;
                    if (((getBIOSModule && localCollectorType.Equals(COMPACT)) ||
                        (getDriverModule && localCollectorType.Equals(COMPREHENSIVE)) || (getARM64Module && localCollectorType.Equals(ARM64))))
                    {
                        //Catalog will no longer have InventoryComponent for BIOS, but we may need this for BIOS in the catalog hash scenario
                        baseCatalog.ICManifestSourceURL = String.Empty;//initializing to empty string first before setting to expected value.
                        // ICManifestSourceURL was reset to empty just above, so a component
                        // without an ICManifest child leaves it empty rather than holding a value
                        // from an earlier read.
                        XElement icManifestElement = indexXmlElement.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("ICManifest"));
                        if (icManifestElement != null)
                        {
                            baseCatalog.ICManifestSourceURL = icManifestElement.Attributes("URL").FirstOrDefault()?.Value;
                            var icManifestElementHashes = icManifestElement.Elements()?.Where(x => x.HasElements)?.Elements()?.Where(x => x.HasAttributes);

                            bool isMD5Supported = IsMd5Supported();
                            foreach (XElement hash in icManifestElementHashes)
                            {
                                if (Enum.TryParse<HashType>(hash?.Attribute("algorithm")?.Value, out HashType type)
                                    && (type != HashType.MD5 || isMD5Supported))
                                {
                                    // Indexer assignment, so a repeated algorithm replaces the
                                    // earlier value instead of throwing as the index-hash Add
                                    // does.
                                    baseCatalog.HashDictionaryManifest[type] = hash?.Value;
                                }
                            }
                        }
                        // A vendorVersion that does not parse sets Version to null rather than
                        // failing the catalog.
                        Version.TryParse(indexXmlElement.Attributes("vendorVersion").First().Value, out Version biosVersion);
                        baseCatalog.Version = biosVersion;
                        
                        baseCatalog.InventoryAppPath = indexXmlElement.Attributes("path").First().Value;
                        string manifestSize = indexXmlElement.Attributes("size").FirstOrDefault().Value;

                        // A missing or non-numeric size leaves Size at its default value.
                        if (!string.IsNullOrEmpty(manifestSize) && long.TryParse(manifestSize, out long size))
                        {
                            baseCatalog.Size = size;
                        }

                        // Attributed grandchildren of the component whose algorithm names a
                        // HashType feed HashDictionary, again dropping MD5 when it is not
                        // supported.
                        IEnumerable<XElement> children = indexXmlElement.Elements().Where(x => x.HasElements).Elements().Where(x => x.HasAttributes);
                        bool isMD5SupportedTemp = IsMd5Supported();
                        foreach (XElement hash in children)
                        {
                            if (Enum.TryParse<HashType>(hash.Attribute("algorithm").Value, out HashType type)
                                && (type != HashType.MD5 || isMD5SupportedTemp))
                            {
                                baseCatalog.HashDictionary[type] = hash.Value;
                            }
                        }
                        //we don't want to continue processing the rest of the entries we have the components of the catalog we need to identify latest updates
                        // This is a optimization so that we can find the latest updates faster
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the parse marks the index file as a failed catalog with
                // CatalogOpenFail, and its message becomes a diagnostic.
                results.AddFailedCatalog(indexCatalog);
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOpenFail);
                results.AddDiagnosticMessage(ex.Message);
                _Logger.Debug(ex.Message, ex);
                return null;
            }
            finally
            {
                reader?.Dispose();
            }
            return baseCatalog;
        }

        /// <summary>
        /// Chooses the catalog for this scan and returns it with its local XML path and loaded
        /// manifest, or null. It also sets inventoryComponent when a catalog yields one. The order
        /// is: an overridden path, then up to five custom paths (only for our own clients or in
        /// test mode), then the online catalog. Each rejection sets flags and adds a failed-catalog
        /// entry in results.
        /// </summary>
        public static LegacyDCU.UpdatesAnalyzer.CatalogInfo GetSystemCatalogInfo(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string overriddenCatalogPath, bool isDefaultSourceLocation, string systemId, out PdkCatalog inventoryComponent)
        {
            inventoryComponent = null;
            // exeName is the part of appName before the first backslash or slash. For example,
            // "ClientApp\Scan" gives "ClientApp", and a null appName gives null.
            string exeName = appName?.Split(new[] { '\\', '/' })[0];
            IsCatalogRegistrySettingCustom = false;

            _Logger.Info("GetSystemCatalogInfo(" + appName + ")");

            // First consider if a catalog was specified
            if (overriddenCatalogPath != string.Empty)
            {
                // Any value other than the empty string enters this branch, null included.
                Updates.AbortIfCanceled(appName, cancellationToken);
                _Logger.Info("Processing overridden catalog path = " + overriddenCatalogPath);

                string xmlPath = TryGetCatalogPath(results, appName, overriddenCatalogPath, proxyInfo, cancellationToken);

                if (!String.IsNullOrEmpty(xmlPath))
                {
                    var manifest = CatalogInfo.LoadCatalogFile(xmlPath, string.Empty, LegacyDCU.Common.ClientCatalogType.CustomPdk);
                    if (manifest != null)
                    {
                        if (IsBaseLocationAValidDirectory(manifest.BaseLocation, xmlPath))
                        {
                            // inventoryComponent is set before the system check, so a caller can
                            // receive it even when this catalog is then rejected for the system.
                            inventoryComponent = ManifestToPdkCatalog(results, manifest, xmlPath);

                            // The catalog is accepted only if it lists the system among components
                            // that carry hashes. A rejection falls through to the online-catalog
                            // decision below.
                            if (CheckCatalogForSystem(results, systemId, manifest))
                            {
                                _Logger.Debug("Using valid catalog " + overriddenCatalogPath);
                                IsCatalogRegistrySettingCustom = true;
                                isBkcCompliant = false;
                                // PreviousCatalogPath is recorded here so the next Torritix
                                // download can detect a change of catalog with the same file name.
                                ServiceCfg.PreviousCatalogPath = overriddenCatalogPath;
                                // PreviousCatalogPath is set just before this return, so a later
                                // online download can tell when a different catalog arrives under
                                // the same file name.
                                return new LegacyDCU.UpdatesAnalyzer.CatalogInfo(overriddenCatalogPath, xmlPath, manifest);
                            }
                            else
                            {
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
                                results.AddFailedCatalog(overriddenCatalogPath);
                            }
                        }
                        else
                        {
                            _Logger.Warn("The base location for updates could not be determined for catalog : " + xmlPath);
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ErrorInCustomReleaseCatalogDataBaseLocation);
                            results.AddFailedCatalog(overriddenCatalogPath);
                        }
                    }
                }
            }
            // Then, consider if catalogs were specified via the User Settings export tool
            else if ( Constants.Client.IsOneOfOurs(exeName) || Settings.General.TestMode )
            {
                var counter = 0;
                // The configured custom paths, each checked against the hashes stored for it.
                string[] previousCatalogHashes = Settings.General.CustomCatalogPaths;
                Dictionary<string, string> existingCatalogHashes = new Dictionary<string, string>();
                
                // If user settings path / directory exists, the catalog_hash.json would exist. 
                // On Non-Maui clients, which do not use User Settings path / directory, json might not exist.
                // However, on Non-Maui clients, registry is expected to have specific catalog_hash registry entries. 
                if(!CatalogHashDataOperations.IsEmpty)
                {
                    // Stored hashes stay empty when no catalog hash data exists. That makes the
                    // local-file check below reject entries unless validation is disabled.
                    existingCatalogHashes = CatalogHashDataOperations.Get().CatalogHashValues;
                }

                // Hashes of the current catalog files are computed fresh from the configured paths
                // and compared below with the stored values.
                Dictionary<string, string> newCatalogHashes = Registry.CalculateHash(previousCatalogHashes);

                foreach (string path in previousCatalogHashes)
                {
                    Updates.AbortIfCanceled(appName, cancellationToken);
                    counter++;
                    // The counter goes up before any processing, so entries six and later are
                    // never read, while the first five are all tried even when some are rejected.
                    if (counter > 5)
                    {
                        _Logger.Debug($"Exceeded the maximum number of custom catalog paths ({5})");
                        break;
                    }
                    try
                    {
                        _Logger.Debug($"Disable catalog hash value check: {DisableCustomCatalogHashValidation}");

                        // A local, non-UNC file is rejected when no stored hashes exist at all,
                        // unless validation is disabled. UNC and remote paths skip this check. new
                        // Uri throws for a relative path, which lands in the catch below.
                        if(new Uri(path).IsFile && !new Uri(path).IsUnc && existingCatalogHashes.Count == 0 && !DisableCustomCatalogHashValidation)
                        {
                            _Logger.Debug("No hash value entry found in registry for custom catalog " + path + " ");
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
                            results.AddFailedCatalog(path);
                            continue;
                        }

                        // When a fresh hash exists for the path, the stored hash must be present
                        // and equal to it, or the entry is rejected while validation is enabled.
                        // Paths with no fresh hash skip the comparison.
                        if(newCatalogHashes.Count > 0)
                        {
                            if (newCatalogHashes.ContainsKey(path))
                            {
                                newCatalogHashes.TryGetValue(path, out var newCatalogHash);
                                existingCatalogHashes.TryGetValue(path, out var existingCatalogHash);

                                if (string.IsNullOrWhiteSpace(existingCatalogHash) || !existingCatalogHash.Equals(newCatalogHash))
                                {
                                    if (!DisableCustomCatalogHashValidation)
                                    {
                                        _Logger.Debug("Hash value of catalog " + path + " does not match");
                                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
                                        results.AddFailedCatalog(path);
                                        continue;
                                    }
                                }
                            }
                        }

                        _Logger.Info("Processing custom catalog path = " + path);
                        // Remote paths are downloaded first. Both remote and local cabs are
                        // signature-checked and extracted, and an empty result means the entry
                        // already recorded its failure.
                        string xmlPath = TryGetCatalogPath(results, appName, path, proxyInfo, cancellationToken);
                        if (!String.IsNullOrEmpty(xmlPath))
                        {
                            Updates.AbortIfCanceled(appName, cancellationToken);
                            DupCatalogManifest manifest = CatalogInfo.LoadCatalogFile(xmlPath, string.Empty, LegacyDCU.Common.ClientCatalogType.CustomPdk);
                            if (manifest == null)
                            {
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
                                results.AddFailedCatalog(path);
                                continue;
                            }

                            if (IsBaseLocationAValidDirectory(manifest.BaseLocation, xmlPath))
                            {
                                Updates.AbortIfCanceled(appName, cancellationToken);
                                // With hash validation disabled, inventoryComponent is not filled
                                // from a custom catalog.
                                if (!DisableCustomCatalogHashValidation)
                                {
                                    inventoryComponent = ManifestToPdkCatalog(results, manifest, xmlPath);
                                }
                                // Without a system ID no custom catalog can be chosen. The loop
                                // goes on, and inventoryComponent is left from the last catalog
                                // that got this far.
                                if (string.IsNullOrEmpty(systemId))
                                {
                                    continue;
                                }
                                if (CheckCatalogForSystem(results, systemId, manifest))
                                {
                                    _Logger.Debug("Using valid custom catalog " + path);
                                    results.ClearScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoSecureSoftwareComponents);
                                    IsCatalogRegistrySettingCustom = true;
                                    isBkcCompliant = false;
                                    ServiceCfg.PreviousCatalogPath = path;
                                    return new LegacyDCU.UpdatesAnalyzer.CatalogInfo(path, xmlPath, manifest);
                                }
                            }
                            else
                            {
                                _Logger.Warn("The base location for updates could not be determined for catalog : " + path);
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ErrorInCustomReleaseCatalogDataBaseLocation);
                                results.AddFailedCatalog(path);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A RemoteDownloadException sets both download-related flags, and any
                        // other failure sets the override flag. Either way the entry is recorded
                        // as failed and the loop moves on.
                        _Logger.ActivityNormal(appName, $"Catalog {Path.GetFileName(path)}, entry number {counter} was skipped as it could not be processed", methodName: "GetSystemCatalogInfo");
                        string msg = $"Unable to process the custom catalog, entry number {counter}, at this location : {path}";
                        _Logger.Warn(msg);
                        _Logger.Debug(ex.Message, ex);
                        results.AddFailedCatalog(path);
                        results.AddDiagnosticMessage(msg);
                        if (ex is RemoteDownloadException)
                        {
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogDownloadFailed);
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ErrorInCustomReleaseCatalogDataMirror);
                        }
                        else
                        {
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
                        }
                    }
                }
            }
            // Reached when no overridden or custom catalog was accepted. For our own clients the
            // online catalog is used only when isDefaultSourceLocation is true; otherwise the
            // method returns null at its end.
            if (Constants.Client.IsOneOfOurs(exeName))
            {
                _Logger.Info($"isDefaultSourceLocation = {isDefaultSourceLocation}");
                if (isDefaultSourceLocation)
                {
                    Updates.AbortIfCanceled(appName, cancellationToken);
                    _Logger.Info("Torritix on-line catalog usage enabled");
                    return GetTorritixSystemCatalog(results, appName, proxyInfo, cancellationToken, systemId, out inventoryComponent);
                }
            }
            else
            {
                //api call / MSI property / control console overrides should override catalog

                if (overriddenCatalogPath != string.Empty && InventoryDomain.IsDefaultSourceLocationFromApi == false)
                {
                    // Other callers end here with null after a failed override, unless the API
                    // marked the default source location, in which case the online catalog below
                    // is used.
                    return null;
                }

                Updates.AbortIfCanceled(appName, cancellationToken);
                _Logger.Info("Torritix on-line catalog usage enabled");
                return GetTorritixSystemCatalog(results, appName, proxyInfo, cancellationToken, systemId, out inventoryComponent);
            }
            return null;
        }

        /// <summary>
        /// Turns a catalog base location into a URI, or returns null for a blank location or a URI
        /// that cannot be built. A validated directory becomes a file URI; anything else gets a
        /// protocol prefix.
        /// </summary>
        public static Uri MakeBaseLocationUri(string baseLocation, string baseLocationProtocols)
        {
            Uri uri;

            if (string.IsNullOrWhiteSpace(baseLocation))
            {
                return null;
            }

            try
            {
                // Protocols form a space-separated list, and only the first one is used.
                var protocols = baseLocationProtocols?.Split(' ');

                // A location that validates as a directory and comes back unchanged from the
                // validator is treated as a folder. Trailing backslashes are trimmed and exactly
                // one is added, so "C:\Updates" and "C:\Updates\\" give the same URI.
                if (FilePathUtility.ValidateDirectoryPath(baseLocation, out string errorMessage, true, null, true) == FilePathUtility.PathValidationResult.ValidationSucceeded && string.Equals(baseLocation, errorMessage, StringComparison.OrdinalIgnoreCase))
                {
                    uri = new Uri(baseLocation.TrimEnd('\\') + "\\");
                    _Logger.Info($"Base location Uri: {uri}");
                }
                else if (protocols != null && protocols.Length > 0)
                {
                    uri = new Uri($"{protocols.First()}://{baseLocation}");
                    _Logger.Info($"Base location Uri: {uri}");
                }
                else
                {
                    uri = new Uri($"{RemoteFile.GetDefaultProtocol()}://{baseLocation}");
                    _Logger.Info($"Base location Uri: {uri}");
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a location that cannot form a URI, is logged and returns
                // null.
                _Logger.Debug(ex.Message, ex);
                _Logger.Error("Incorrect baseLocation in catalog: " + baseLocation);
                return null;
            }

            return uri;
        }

		/// <summary>
		/// Builds a PdkCatalog from a loaded custom catalog manifest, picking the inventory
		/// component that fits this machine's architecture. Returns null, with a flag in results,
		/// when there is no component or when the component carries no usable hash. results may be
		/// null.
		/// </summary>
		public static PdkCatalog ManifestToPdkCatalog(ExtendedApplicableUpdatesData results, DupCatalogManifest manifest, string localCatalogPath)
        {
            string collectorType = string.Empty;

            // The operating system WMI object is disposed as soon as the architecture string has
            // been read.
            using (Torritix.Obviria.FrameworkCore.WMI.OperatingSystem operatingSystem = new Torritix.Obviria.FrameworkCore.WMI.OperatingSystem())
            {
                //Check OSArchitecture first
                string arch = operatingSystem.OSArchitecture;

                //OSArchitecture returned null or emtpy string
                //Use the last inventory architecture as fallback.
                if (string.IsNullOrWhiteSpace(arch))
                {
                    var inventory = InventoryDomain.GetExistingInventory();
                    arch = inventory?.OperatingSystem?.Architecture.ToString();

                    //if both methods return as emtpy string, null or timeout condition, we default to COMPACT.
                }

                // A blank architecture from both WMI and the stored inventory maps to COMPACT.
                collectorType = GetInventoryCollectorTypeFromOSArch(arch);
            }

            //get the inventory component we need...
            InventoryComponent indexCatalogComponent = manifest.InventoryComponents.Where(icc => collectorType.Equals(icc.InventoryCollectorType)).FirstOrDefault();
            // When no component matches the collector type, the first component of any type is
            // used instead.
            if (indexCatalogComponent == null)
            {
                indexCatalogComponent = manifest.InventoryComponents.FirstOrDefault();
            }
            if (indexCatalogComponent == null)
            {
                _Logger.Warn("This catalog does not have a valid InventoryComponent");
                results?.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.BKCMissingRequiredComponent);
                return null;
            }

            // Called for its side effect. When the base location validates as a directory, it
            // writes the resolved location and protocols back into manifest, which the initializer
            // below then reads. Its return value is not used.
            CheckBaseLocationIsDir(manifest, localCatalogPath);

            //populate PDKCatalog 
            PdkCatalog baseCatalog = new PdkCatalog
            {
                BaseLocation = manifest.BaseLocation,
                BaseLocationProtocols = manifest.BaseLocationAccessProtocols,
                Version = new Version(indexCatalogComponent.VendorVersion),
                InventoryAppPath = indexCatalogComponent.ManifestPath,
                Path = manifest.FilePath,
                Size = indexCatalogComponent.Size,
                ICManifestSourceURL = indexCatalogComponent?.ICManifest?.ICManifestURL
            }; //bios source

             bool isMD5Supported = IsMd5Supported();

            // The separate MD5 attribute is added first. An MD5 entry in Cryptography replaces it
            // below.
            if (isMD5Supported && !String.IsNullOrWhiteSpace(indexCatalogComponent.Md5HashValue))
            {
                baseCatalog.HashDictionary[HashType.MD5] = indexCatalogComponent.Md5HashValue;
            }

            // Unknown algorithm names are skipped. Indexer assignment keeps the last value for a
            // repeated algorithm.
            if (indexCatalogComponent.Cryptography?.Hashes?.Count > 0)
            {
                foreach (var hash in indexCatalogComponent.Cryptography.Hashes)
                {
                    if (Enum.TryParse(hash.Algorithm, out HashType type) && (type != HashType.MD5 || isMD5Supported))
                    {
                        baseCatalog.HashDictionary[type] = hash.Hash;
                    }
                }
            }

            // ICManifest hashes go into a separate dictionary and never count toward the
            // acceptance check below.
            if (indexCatalogComponent?.ICManifest?.ICManifestCryptography?.Hashes?.Count > 0)
            {
                foreach (var hash in indexCatalogComponent.ICManifest.ICManifestCryptography.Hashes)
                {
                    if (Enum.TryParse(hash.Algorithm, out HashType type) && (type != HashType.MD5 || isMD5Supported))
                    {
                        baseCatalog.HashDictionaryManifest[type] = hash.Hash;
                    }
                }
            }

            // A catalog whose component yields no usable hash is rejected even if its ICManifest
            // has hashes. On an MD5-disabled system, a component with only MD5 ends here.
            if (baseCatalog.HashDictionary.Count == 0)
            {
                _Logger.Debug("This catalog does not have the necessary security");
                results?.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.BKCComponentNotSecure);
                return null;
            }

            return baseCatalog;
        }

        /// <summary>
        /// Maps a WMI architecture string to a collector type. Only COMPACT or ARM64 is ever
        /// returned. For example, "64-bit" gives COMPACT, while "ARM 64-bit Processor" and
        /// "ARM-based Processor" both give ARM64.
        /// </summary>
        private static string GetInventoryCollectorTypeFromOSArch(string archString)
        {
            if (string.IsNullOrWhiteSpace(archString))
            {
                return CatalogDomain.COMPACT;
            }

            //This method returns true for the strings
            //"ARM" "ARM64" "ARM 64" "ARM RT" etc as well.
            //Hence the use of indexof instead of equals (or startswith) to accommodate any future new architectures (ie. ARM-something...)
            //Relevant public specs to assist with deciding the collector type to identify arm system; 
            //https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-operatingsystem
            //https://learn.microsoft.com/en-us/windows/win32/wmisdk/example--getting-wmi-data-from-the-local-computer
            //WMI query; SELECT OSArchitecture FROM Win32_OperatingSystem
            //Win32_OperatingSystem OSArchitecture example values on ARM machine - 
            //------WMI-------------CMI---------
            //"ARM 64-bit Processor" "ARM64-based processor"
            //"ARM-based Processor" "ARM-based processor"
            if (archString.IndexOf(ARM, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return CatalogDomain.COMPACT;
            }
            return CatalogDomain.ARM64;
        }

        /// <summary>
        /// True when some software component that carries hashes lists a Model with this system ID.
        /// Every false result after the argument check also sets a scan flag explaining why.
        /// </summary>
        private static bool CheckCatalogForSystem(ExtendedApplicableUpdatesData results, string systemId, DupCatalogManifest manifest)
        {
            if (manifest == null || string.IsNullOrEmpty(systemId))
            {
                return false;
            }

            // An empty component list is reported as having no secure components.
            if ( manifest.SoftwareComponents.Count == 0 )
            {
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoSecureSoftwareComponents);
                return false;
            }

            if (IsMd5Supported())
            {
                // When MD5 is allowed, a component qualifies with any Cryptography hash or with
                // the MD5 attribute.
                foreach (var swComponent in manifest.SoftwareComponents.Where(s => s.Cryptography?.Hashes?.Any() == true || !string.IsNullOrEmpty(s.Md5HashValue)))
                {
                    foreach (var brand in swComponent.SupportedSystems.Brands)
                    {
                        // IDs are compared ignoring case in this branch.
                        if (brand.Models?.Any(m => systemId.Equals(m.SystemID, StringComparison.OrdinalIgnoreCase)) == true)
                        {
                            return true;
                        }
                    }
                }
                _Logger.Debug($"Did not find any software components for the system ID {systemId}");
            }
            else
            {
                // Without MD5, a component counts only if at least one of its hashes has an
                // algorithm other than exactly "MD5". That comparison is case-sensitive.
                IEnumerable<SoftwareComponent> components = manifest.SoftwareComponents.Where(s => s.Cryptography?.Hashes?.Any(h => !"MD5".Equals(h.Algorithm)) == true);

                if (components != null && components.Count() == 0)
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoStrongHashingAlgorithm);
                    _Logger.Warn($"Did not find any secure software components");
                    return false;
                }
                foreach (var swComponent in components)
                {
                    foreach (var brand in swComponent.SupportedSystems.Brands)
                    {
                        // IDs are compared case-sensitively in this branch, unlike the MD5 branch
                        // above.
                        if (brand.Models?.Any(m => systemId.Equals(m.SystemID)) == true)
                        {
                            return true;
                        }
                    }
                }
                _Logger.Warn($"Did not find any secure software components for the system ID {systemId}");
            }

            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoSecureSoftwareComponents);
            return false;
        }

        /// <summary>
        /// Returns a local XML path for a catalog given as a local path, a URL or a hosted URI, or
        /// an empty string. Every empty result records the path as a failed catalog.
        /// </summary>
        private static string TryGetCatalogPath(ExtendedApplicableUpdatesData results, string appName, string catalogPath, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            string xmlPath = string.Empty;

            // Next assume that the file is a cab and attempt to download it
            Updates.AbortIfCanceled(appName, cancellationToken);
            // Only .xml and .cab paths pass validation. UNC and HTTP are allowed, and existence is
            // not checked, so a missing local file fails later at extraction.
            if (FilePathUtility.ValidateFilePath(
                path: catalogPath,
                validPath: out var normalizedCatalogPath,
                isUri: out var isUri,
                isUnc: out var isUnc,
                allowUncPath: true,
                validExtensions: new string[] { ".xml", ".cab" },
                exceptionReporter: exc => _Logger.Warn(exc.Message),
                checkExistence: false,
                allowHttp: true) == FilePathUtility.PathValidationResult.ValidationSucceeded)
            {
                Updates.AbortIfCanceled(appName, cancellationToken);
                // Remote catalogs are first downloaded into the temp folder. A failed download
                // leaves xmlPath empty and sets CatalogDownloadFailed.
                if (isUri)
                {
                    _Logger.Info($"Catalog is a remote download {normalizedCatalogPath}");
                    string localPath = DownloadCatalogFile(appName, normalizedCatalogPath, proxy, cancellationToken);
                    Updates.AbortIfCanceled(appName, cancellationToken);
                    if (string.IsNullOrEmpty(localPath))
                    {
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogDownloadFailed);
                    }
                    else
                    {
                        xmlPath = TryExtractToCatalogPath(results, localPath);
                        Updates.AbortIfCanceled(appName, cancellationToken);
                    }
                }
                else
                {
                    _Logger.Info($"Catalog is a local file {normalizedCatalogPath}");
                    xmlPath = TryExtractToCatalogPath(results, normalizedCatalogPath);
                    Updates.AbortIfCanceled(appName, cancellationToken);
                }
            }
            //only on the new scan/apply, collection methods check for HostedUrl
            else if(UserSettingsHelperUtility.CheckIfPathIsHostedURI(catalogPath) && isUri)
            {
                // Reached only when validation failed but still reported the path as a URI and it
                // is a hosted URI.
                DateTime expiryTime = UserSettingsHelperUtility.GetExpiryTimeOfHosteUrl(catalogPath);

                // DateTime.MinValue means no expiry could be read and is treated as expired, just
                // as an expiry at or before now is.
                if (expiryTime != DateTime.MinValue && expiryTime - DateTime.Now > TimeSpan.Zero)
                {
                    _Logger.Info($"HostedURI is a remote download {catalogPath}");
                    string localPath = DownloadCatalogFile(appName, catalogPath, proxy, cancellationToken, true);
                    Updates.AbortIfCanceled(appName, cancellationToken);
                    if (string.IsNullOrEmpty(localPath))
                    {
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogDownloadFailed);
                    }
                    else
                    {
                        xmlPath = TryExtractToCatalogPath(results, localPath);
                        Updates.AbortIfCanceled(appName, cancellationToken);
                    }
                }
                else
                {
                    _Logger.Error($"HostedUri has expired. ExpiryTime {expiryTime}");
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
                }
            }
            else
            {
                // A path that failed validation and is not a live hosted URI sets the override
                // flag.
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
            }

            if (string.IsNullOrEmpty(xmlPath))
            {
                _Logger.Warn("Unable to obtain a local catalog file from " + catalogPath);
                results.AddFailedCatalog(catalogPath);
            }
            else
            {
                _Logger.Info("Using local catalog file " + xmlPath);
            }

            return xmlPath;
        }

        /// <summary>
        /// Downloads a remote catalog into the temp folder under a file name taken from the path.
        /// Returns the local path, or an empty string when no name can be derived or the download
        /// fails.
        /// </summary>
        private static string DownloadCatalogFile(string appName, string catalogPath, ProxyInfo proxyInfo, CancellationToken cancellationToken, bool isHostedUri = false)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            string fileName = null;

            if (isHostedUri)
            {
                fileName = UserSettingsHelperUtility.GetFileNameFromString(catalogPath, isHostedUri);
            }
            else
            {
                fileName = UserSettingsHelperUtility.GetFileNameFromString(catalogPath, false);
            }

            if (fileName == null)
            {
                _Logger.Warn("DownloadCatalogFile catalogPath was null.");
                return string.Empty;
            }

            // The same file name always maps to the same temp path, so a newer download replaces
            // an older one.
            string localDestinationPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, fileName));

            _Logger.Info("Attempting to download catalog to: " + localDestinationPath);
            if (!RemoteFile.Download(appName, new Uri(catalogPath), localDestinationPath, proxyInfo, cancellationToken))
            {
                _Logger.Warn("Could not download file at: " + catalogPath);
                return string.Empty;
            }

            return localDestinationPath;
        }

        /// <summary>
        /// Returns the XML to use for a local .xml or .cab catalog, or an empty string. An XML is
        /// used as it is only when XML catalogs are enabled; a cab is signature-checked (when XML
        /// is disabled) and extracted.
        /// </summary>
        private static string TryExtractToCatalogPath(ExtendedApplicableUpdatesData results, string catalogPath)
        {
            if(string.IsNullOrWhiteSpace(catalogPath))
            {
                _Logger.Error("Cannot extract the catalog because the catalog path is missing.");
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
                return string.Empty;
            }
            // Extension checks are case-insensitive through ToLower, so ".XML" and ".Cab" are
            // accepted too.
            if (Path.GetExtension(catalogPath).ToLower().Equals(".xml"))
            {
                if (!ServiceCfg.IsXMLEnabled)
                {
                    _Logger.Error(catalogPath + " specifies an incorrect file type as EnableCatalogXML is false");
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoSecureSoftwareComponents);
                    return string.Empty;
                }
                else
                {
                    return catalogPath;
                }
            }
            if (Path.GetExtension(catalogPath).ToLower().Equals(".cab"))
            {
                string cabFile = catalogPath; 
                bool usedNewDir = false;

                try
                {
                    // The temp root used to decide whether a cab must first be copied into the
                    // service's own folder.
                    string legitTempDir = Path.Combine(FilePathUtility.UpdateServiceFullPath, FilePathUtility.TempPath);
                    //If the catalog is not being stored inside the temp dir, create a new dir inside the temp dir and copy the cab (and only the cab) to such temp dir
                    if (!catalogPath.StartsWith((legitTempDir), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Produce a temp directory with only the cab under it
                        cabFile = TryCopyCustomCabToDownloadsDir(catalogPath);
                        usedNewDir = true;
                    }

                    // The XML always goes to TempPath and is named after the cab. For example, a
                    // copy at "...\{guid}\Custom.cab" is extracted to "TempPath\Custom.xml".
                    string catalogDir = FilePathUtility.TempPath;
                    string newCatalogFileName = $"{Path.GetFileNameWithoutExtension(cabFile)}.xml";
                    string xmlPath = Path.GetFullPath(Path.Combine(catalogDir, newCatalogFileName));

                    // The signature is checked only when XML catalogs are disabled. With XML
                    // enabled, an unsigned cab is extracted as well.
                    if (!ServiceCfg.IsXMLEnabled && !VerificationWrapper.SafeIsTorritixSigned(cabFile))
                    {
                        _Logger.Error("Signature verification failed " + cabFile);
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ErrorInCatalogExceptionClientExitException);
                        return string.Empty;
                    }
                    
                    if (RemoteFile.ExtractSingleFileFromCab(cabFile, xmlPath))
                    {
                        _Logger.Debug("Extracted the catalog to " + xmlPath);
                        return xmlPath;
                    }

                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
                    _Logger.Error("Unable to extract catalog from " + cabFile);
                }
                catch (Exception ex)
                {
                    _Logger.Error("Unable to extract catalog from " + cabFile, ex);
                    // The exception is rethrown after logging. The finally block below still
                    // removes the temporary folder.
                    throw;
                }
                finally
                {
                    // Remove the dir we've created in scenarios where custom cab paths were used.
                    if(usedNewDir)
                    {
                        // The whole GUID folder holding the copied cab is removed. The extracted
                        // XML is outside it and stays.
                        DeleteDirectory(Path.GetDirectoryName(cabFile));
                    }
                }
            }

            _Logger.Warn("The catalog file type must be either xml or cab " + catalogPath);
            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOverride);
            return string.Empty;
        }

        /// <summary>
        /// Recursively deletes a folder, logging instead of throwing on failure, so cleanup in a
        /// finally block cannot hide the original result.
        /// </summary>
        private static void DeleteDirectory(string directoryPath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(directoryPath) && Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, true);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Could not delete the directory '{directoryPath}'.", ex);
            }
        }

        // Here, we're copying the .cab file (not the extracted .xml) since we can regenerate the xml at will.
        private static string TryCopyCustomCabToDownloadsDir(string cabPath)
        {
            string customTempDir = null;
            // Copy the cab to a temp dir on the update directory 
            // this dir needs to exist since we're going to extract a .xml from the .cab,
            // and the applicable updates flow only locates the extracted xml under _path_/downloads dirs.
            try
            {
                string legitTempDir = Path.Combine(FilePathUtility.UpdateServiceFullPath, FilePathUtility.TempPath);

                if (!cabPath.StartsWith((legitTempDir), StringComparison.InvariantCultureIgnoreCase))
                {
                    // A fresh GUID folder keeps each copy apart, keeps the cab's file name, and
                    // lets the caller delete the folder as a whole. If cabPath is already under
                    // the temp root, null is returned.
                    string dirName = Guid.NewGuid().ToString();
                    customTempDir = Path.Combine(legitTempDir, dirName, Path.GetFileName(cabPath));
                    Directory.CreateDirectory(Path.GetDirectoryName(customTempDir));
                    File.Copy(cabPath, customTempDir, true);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                throw;
            }
            return customTempDir;
        }

        /// <summary>
        /// Downloads a catalog cab, checks its signature and, when an expected hash is given, its
        /// hash, then extracts the single XML. Returns true only when all steps succeed. Each
        /// failure sets index- or system-specific flags in results, and its message is logged and
        /// added as a diagnostic.
        /// </summary>
        private static bool DownloadVerifyAndExtractCab(
            ExtendedApplicableUpdatesData results,
            string appName,
            Uri uri,
            bool isIndexCatalog,
            string catalogDownloadPath,
            string xmlPath,
            ProxyInfo proxyInfo,
            CancellationToken cancellationToken,
            string CatalogIndexHashValue = null)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            string errorMessage = null;

            try
            {
                // Attempt the download
                if (RemoteFile.Download(appName, uri, catalogDownloadPath, proxyInfo, cancellationToken))
                {
                    // The signature check comes before any hash check or extraction, so an
                    // unsigned cab is never opened.
                    _Logger.Info("Verifying Torritix digital signature [" + catalogDownloadPath + "]");
                    if (VerificationWrapper.SafeIsTorritixSigned(catalogDownloadPath))
                    {
                        Updates.AbortIfCanceled(appName, cancellationToken);
                        _Logger.Info("Torritix signature verified [" + catalogDownloadPath + "]");

                        // The hash is checked only when a non-empty hash is supplied and the
                        // download path does not contain "CatalogIndexPC". The index downloads
                        // pass no hash, so only system catalogs reach this check, using
                        // CatalogIndexKey from the last index parse.
                        if (CatalogIndexHashValue != null && CatalogIndexHashValue != string.Empty && !catalogDownloadPath.Contains("CatalogIndexPC"))
                        {
                            if (VerificationProvider.VerifyHash(catalogDownloadPath, CatalogIndexHashValue, CatalogIndexKey))
                            {
                                if (RemoteFile.ExtractSingleFileFromCab(catalogDownloadPath, xmlPath))
                                {
                                    // Download, verification, and extract successful at this point
                                    return true;
                                }
                                else
                                {
                                    errorMessage = "Failed to extract file [" + xmlPath + "] from CAB file [" + catalogDownloadPath + "]";
                                    if (isIndexCatalog)
                                    {
                                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PdkIndexCatalogExtractFailed);
                                    }
                                    else
                                    {
                                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PkDSystemCatalogExtractFailed);
                                    }
                                }
                            }
                            else
                            {
                                if (File.Exists(catalogDownloadPath))
                                {
                                    // A cab that fails the hash check is deleted, so it cannot be
                                    // reused from the temp folder.
                                    _Logger.Debug(catalogDownloadPath + " package is invalid and will be deleted");
                                    File.Delete(catalogDownloadPath);
                                }

                                errorMessage = "Hash verification failed. [" + catalogDownloadPath + "]";
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ErrorInCatalogExceptionClientExitException);
                            }
                        }
                        else
                        {
                            // With no hash to check, a signed cab is extracted directly.
                            if (RemoteFile.ExtractSingleFileFromCab(catalogDownloadPath, xmlPath))
                            {
                                // Download, verification, and extract successful at this point
                                return true;
                            }
                            else
                            {
                                errorMessage = "Failed to extract file [" + xmlPath + "] from CAB file [" + catalogDownloadPath + "]";
                                if (isIndexCatalog)
                                {
                                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PdkIndexCatalogExtractFailed);
                                }
                                else
                                {
                                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PkDSystemCatalogExtractFailed);
                                }
                            }
                        }
                    }
                    else
                    {
                        errorMessage = "Signature verification failed [" + catalogDownloadPath + "]";
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ErrorInCatalogExceptionClientExitException);
                    }
                }
                else
                {
                    // A download that returns false sets both the specific and the general
                    // download flag, the same as a RemoteDownloadException below.
                    errorMessage = "Catalog download failed [" + uri.ToString() + "]";
                    if (isIndexCatalog)
                    {
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PdkIndexCatalogDownloadFailed);
                    }
                    else
                    {
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PdkSystemCatalogDownloadFailed);
                    }

                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogDownloadFailed);
                }
            }
            catch (RemoteDownloadException dle)
            {
                if (isIndexCatalog)
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PdkIndexCatalogDownloadFailed);
                }
                else
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PdkSystemCatalogDownloadFailed);
                }
                
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogDownloadFailed);
                errorMessage = dle.Message;
            }
            catch (Exception ex)
            {
                // Any other exception is counted as an extraction failure.
                if (isIndexCatalog)
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PdkIndexCatalogExtractFailed);
                }
                else
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PkDSystemCatalogExtractFailed);
                }
                
                errorMessage = ex.Message;
            }

            if (errorMessage != null)
            {
                _Logger.Warn(errorMessage);
                results.AddDiagnosticMessage(errorMessage);
            }

            return false;
        }

        /// <summary>
        /// Runs the online path: index, then the entry for this system, then the system catalog
        /// download (or reuse of a fresh cached copy), then loading its manifest. Returns null at
        /// the first failed step. inventoryComponent is set as soon as the index entry is parsed,
        /// even if later steps fail.
        /// </summary>
        private static LegacyDCU.UpdatesAnalyzer.CatalogInfo GetTorritixSystemCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string systemId, out PdkCatalog inventoryComponent)
        {
            inventoryComponent = null;
            Updates.AbortIfCanceled(appName, cancellationToken);
            Uri systemCatalogLocation = null;
            try
            {
                // Look up the system info and retrieve where the catalog is located online
                string indexCatalogLocation = GetIndexCatalog(results, appName, proxyInfo, cancellationToken);

                if (string.IsNullOrEmpty(indexCatalogLocation))
                {
                    return null;
                }

                //update the inventory component here.
                inventoryComponent = GetCatalogInformationFromIndexCatalog(results, indexCatalogLocation, appName, cancellationToken, systemId);

                // A null entry or an empty Path covers a missing system ID, a parse failure, and a
                // general scan with no system ID.
                if (inventoryComponent == null || string.IsNullOrEmpty(inventoryComponent.Path))
                {
                    return null;
                }

                Updates.AbortIfCanceled(appName, cancellationToken);
                systemCatalogLocation = new Uri($"{inventoryComponent.BaseLocationUri}{inventoryComponent.Path}");
                string catalogDownloadPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, Path.GetFileName(inventoryComponent.Path)));
                string catalogExtractPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, Path.GetFileNameWithoutExtension(inventoryComponent.Path)) + ".xml");

                bool needCatalogDownload = true;

                // Check if C:\Program Files\Torritix\UpdateService\Service\Temp\?.xml exists. This is the extraction file path computed for the platform catalog.
                // remove if previous system catalog had same file name i.e. the same model. different models, different ways of GetCatalogInformationFromIndexCatalog will return, same catalog name not feasible
                if (CompareCurrentCatalogFileNameToPlatformCatalogFromIndex((string)ServiceCfg.PreviousCatalogPath, systemCatalogLocation, catalogExtractPath))
                {
                    File.Delete(catalogExtractPath);
                }
                
                // A cached XML younger than the cache timeout is reused without download or
                // re-verification.
                if (File.Exists(catalogExtractPath))
                {
                    TimeSpan age = DateTime.Now - File.GetLastWriteTime(catalogExtractPath);
                    if (age < ServiceCfg.Applicability.CacheTimeoutPeriod)
                    {
                        _Logger.Debug($"Using the existing system catalog, age = {age}");
                        needCatalogDownload = false;
                    }
                    else
                    {
                        _Logger.Debug($"The existing system catalog has expired, age = {age}");
                    }
                }
                else
                {
                    _Logger.Debug("The system catalog does not exist.");
                }

                // Perform the download
                if (needCatalogDownload)
                {
                    // The hash chosen from the index is passed, so the system catalog is checked
                    // by both signature and hash.
                    if (!DownloadVerifyAndExtractCab(results, appName, systemCatalogLocation, false, catalogDownloadPath, catalogExtractPath, proxyInfo, cancellationToken, inventoryComponent.CatalogIndexHashValue))
                    {
                        Updates.AbortIfCanceled(appName, cancellationToken);
                        return null;
                    }
                    Updates.AbortIfCanceled(appName, cancellationToken);
                }

                DupCatalogManifest manifest = CatalogInfo.LoadCatalogFile(catalogExtractPath, string.Empty, LegacyDCU.Common.ClientCatalogType.Pdk);
                // Only a manifest with a strictly newer timestamp triggers the notifications.
                // CheckIfNewCatalog also stores that timestamp, so the same catalog notifies only
                // once.
                if (CheckIfNewCatalog(manifest))
                {
                    //Send the Notification if new catalog
                    var notificationUri = ServiceCfg.UpdateScheduler.ApplicationInfo.NotificationUri;
                    string content;
                    // The external executable runs only when it exists, has the .exe extension and
                    // is Torritix signed. The broadcast below is sent either way.
                    if (CheckIfValidNotificationExecutable(notificationUri))
                    {
                        // A nonzero exit code is only logged. It does not stop the broadcast or
                        // the scan.
                        int exitCode = InvokeSACB(notificationUri);

                        if (exitCode != 0)
                        {
                            _Logger.Warn($"Failed to execute SACB Executable with exit code: {exitCode}");
                        }
                    }

                    content = ServiceStateMonitor.SSMNotificationTypes.CatalogChanged.ToString();
                    // invoke _monitor.SendNotification() only for new catalog
                    _monitor.SendNotification(content);
                    _Logger.Info("Broadcast Notification send to clients with Content = " + content);
                }
                Updates.AbortIfCanceled(appName, cancellationToken);

                _Logger.Debug($"Using valid system catalog {systemCatalogLocation}");
                // Recorded for the next run's same-name comparison before the catalog is returned.
                ServiceCfg.PreviousCatalogPath = systemCatalogLocation.ToString();
                return new LegacyDCU.UpdatesAnalyzer.CatalogInfo(systemCatalogLocation.ToString(), catalogExtractPath, manifest);
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                if (systemCatalogLocation != null)
                {
                    results.AddFailedCatalog(systemCatalogLocation.ToString());
                }
                results.AddDiagnosticMessage(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Resolves a manifest's base location and protocols and writes them back into the manifest
        /// only when the result validates as a directory. An empty base location falls back to the
        /// catalog file's own folder.
        /// </summary>
        public static bool CheckBaseLocationIsDir(DupCatalogManifest manifest, string localCatalogPath)
        {
            string baseLocation = manifest.BaseLocation;
            string baseLocationAccessProtocols = manifest.BaseLocationAccessProtocols;

            if (string.IsNullOrEmpty(baseLocation) && !string.IsNullOrEmpty(localCatalogPath))
            {
                baseLocation = Path.GetDirectoryName(localCatalogPath);
                _Logger.Debug("'baseLocation' attribute is null or empty in [" + localCatalogPath + "], defaulting to [" + baseLocation + "]");
            }

            if (string.IsNullOrEmpty(baseLocationAccessProtocols))
            {
                // The hard-coded download host gets the plain default protocol. Any other location
                // asks RemoteFile for a default based on it.
                if("downloads.torritix.example".Equals(baseLocation))
                {
                    baseLocationAccessProtocols = RemoteFile.GetDefaultProtocol();
                }
                else
                {
                    baseLocationAccessProtocols = RemoteFile.GetDefaultProtocol(baseLocation);
                }
            }

            // Success requires the validator to report the same path back, ignoring case. Any
            // other normalized form counts as not a directory.
            if (FilePathUtility.ValidateDirectoryPath(baseLocation, out string errorMessage, false, null, true) == FilePathUtility.PathValidationResult.ValidationSucceeded && string.Equals(baseLocation, errorMessage, StringComparison.OrdinalIgnoreCase))
            {
                manifest.BaseLocation = baseLocation;
                manifest.BaseLocationAccessProtocols = baseLocationAccessProtocols;
                _Logger.Debug("'baseLocation' is a valid folderPath with value: [" + baseLocation + "]");
                return true;
            }
            _Logger.Debug("'baseLocation' is not a valid folderPath with value: [" + baseLocation + "]");
            return false;
        }

		/// <summary>
		/// Chooses the base location for downloads. A valid directory in the manifest wins;
		/// otherwise RemoteFile.baseDownloadLocation is used, and both remaining branches yield
		/// that value. The protocols always come from the manifest.
		/// </summary>
		public static Uri ComputeBaseLocationURI(LegacyDCU.UpdatesAnalyzer.CatalogInfo catalogInfo)
		{
			string computedBaseLocation;
			if (CheckBaseLocationIsDir(catalogInfo.Manifest, catalogInfo.LocalCatalogPath))
			{
                computedBaseLocation = catalogInfo.Manifest.BaseLocation;
			}
			else if (!RemoteFile.baseDownloadLocation.Equals(catalogInfo.Manifest.BaseLocation))
			{
				computedBaseLocation = RemoteFile.baseDownloadLocation;
			}
			else
			{
				computedBaseLocation = catalogInfo.Manifest.BaseLocation;
			}

			var computedBaseLocationProtocols = catalogInfo.Manifest.BaseLocationAccessProtocols;
			_Logger.Debug($"'baseLocation' attribute is computed to [" + computedBaseLocation + "], and 'baseLocationAccessProtocol' is computed to [" + computedBaseLocationProtocols + "]");
			return MakeBaseLocationUri(computedBaseLocation, computedBaseLocationProtocols);
		}

        /// <summary>
        /// Accepts the hard-coded download host directly. Any other value, or the catalog's own
        /// folder when it is empty, must validate as a directory that the validator reports back
        /// unchanged. Unlike CheckBaseLocationIsDir, nothing is written back.
        /// </summary>
        public static bool IsBaseLocationAValidDirectory(string baseLocation, string localCatalogPath)
        {
            if("downloads.torritix.example".Equals(baseLocation))
            {
                _Logger.Debug("'baseLocation' is a valid with value: [" + baseLocation + "]");
                return true;
            }

            if (string.IsNullOrEmpty(baseLocation))
            {
                // we're resAssigning the baseLocation variable on purpose since we do this when baseLocation derives from the hostedURL / we want to avoid assigning the i.e https url to baseLocation in the ValidateDirectoryPath method
                baseLocation = Path.GetDirectoryName(localCatalogPath);
            }
            if (FilePathUtility.ValidateDirectoryPath(baseLocation, out string errorMessage, false, null, true) == FilePathUtility.PathValidationResult.ValidationSucceeded && string.Equals(baseLocation, errorMessage, StringComparison.OrdinalIgnoreCase))
            {
                _Logger.Debug("'baseLocation' is a valid folderPath with value: [" + baseLocation + "]");
                return true;
            }
            _Logger.Debug("'baseLocation' is not a valid folderPath with value: [" + baseLocation + "]");
            return false;
        }

        // returns whether or not it is a new catalog
        private static bool CheckIfNewCatalog(DupCatalogManifest manifest)
        {
            // The timestamp comes from the loaded manifest. The comparison below is against the
            // last one stored in configuration.
            DateTime currentTimestamp = manifest.Timestamp;

            // Strictly newer only: an equal or older timestamp returns false and leaves the stored
            // value alone.
            if (DateTime.Compare(ServiceCfg.CatalogTimestamp, currentTimestamp) < 0)
            {
                ServiceCfg.CatalogTimestamp = currentTimestamp;
                return true;
            }
            return false;
        }

        private static int InvokeSACB(string executablePath)
        {
            // Runs the executable with no arguments and logging disabled, not as the user, with a
            // two-minute limit. The exit code is read once Start returns.
            IExecutionOperation execution = ExecutionFactory.CreateExecution(executablePath, arguments: string.Empty, noLoop: true,
                enablePreScan: false, workingDirPath: null, enableLogging: false, runAsUser: false, commandTimeoutInMSec: EXECUTION_TIMEOUT);

            execution.Start();
            return execution.ExitCode;
        }

        /// <summary>
        /// The notification executable may run only when the path is set, points to an existing
        /// .exe (any case), and passes the signature check. Any other value logs why and returns
        /// false.
        /// </summary>
        private static bool CheckIfValidNotificationExecutable(string executablePath)
        {
            bool canSendNotification = true;

            if (string.IsNullOrWhiteSpace(executablePath))
            {
                _Logger.Info("SACB Notification URI registry is empty. Catalog change status won't be sent.");
                canSendNotification = false;
            }
            else if (File.Exists(executablePath) && Path.GetExtension(executablePath).Equals(EXE_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!VerificationWrapper.SafeIsTorritixSigned(executablePath))
                {
                    _Logger.Info("Executable provided in SACB Notification URI registry path is not Torritix Signed. Catalog change status won't be sent.");
                    canSendNotification = false;
                }
            }
            else
            {
                _Logger.Info("Incorrect SACB Notification URI registry value. Catalog change status won't be sent.");
                canSendNotification = false;
            }
            return canSendNotification;
        }

        /// <summary>
        /// ISV catalog files live in their own subfolder of the temp path, so they never collide
        /// with the system catalogs.
        /// </summary>
        public static string LocalTempIsvCatalogExtractionDirectory => Path.Combine(FilePathUtility.TempPath, "IsvCatalog");

        public static string LocalIsvCatalogCabFilePath => Path.Combine(LocalTempIsvCatalogExtractionDirectory, IsvCatalog.CabFile);

        public static string LocalIsvCatalogXmlFilePath => Path.Combine(LocalTempIsvCatalogExtractionDirectory, IsvCatalog.XmlFile);

        public static Uri IsvCatalogCabUri() => new Uri(PdkCatalog.CatalogFolderUrl + IsvCatalog.CabFile);

        /// <summary>
        /// Downloads the ISV cab from the catalog folder and extracts its XML. Returns the XML
        /// path, or an empty string after logging a warning. Nothing is recorded in a results
        /// object.
        /// </summary>
        public static string GetIsvCatalog(string appName, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            Uri isvCabUri = IsvCatalogCabUri();
            string cabLocalPath = LocalIsvCatalogCabFilePath;

            if (!RemoteFile.Download(appName, isvCabUri, cabLocalPath, proxy, cancellationToken, preloadCatalog: false))
            {
                _Logger.Warn($"Failed to download ISV catalog CAB file [{isvCabUri}]");
                return string.Empty;
            }

            if (!RemoteFile.ExtractSingleFileFromCab(cabLocalPath, LocalIsvCatalogXmlFilePath))
            {
                _Logger.Warn("Failed to extract file [" + LocalIsvCatalogXmlFilePath + "] from ISV catalog CAB file [" + cabLocalPath + "]");
                return string.Empty;
            }

            return LocalIsvCatalogXmlFilePath;
        }

        public static string LocalPrecedenceCatalogPath => Path.Combine(FilePathUtility.TempPath, PrecedenceCatalog.CabFileName);

        public static string LocalPrecedenceCatalogXmlFile => Path.Combine(FilePathUtility.TempPath, PrecedenceCatalog.XmlFileName);

        public static bool IsPrecendenceCatalogCabExtracted => File.Exists(LocalPrecedenceCatalogXmlFile);

        /// <summary>
        /// Obtains the precedence catalog from a configured path or the default remote cab and
        /// returns the extracted XML path, or an empty string. A failed download is only flagged;
        /// extraction can still use a file already present.
        /// </summary>
        public static string GetPrecedenceCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            string catalogSource = GetRegistryCatalogPath() ?? PrecedenceCatalog.RemoteCabLocation;

            bool isRemoteCatalogPath = RemoteFile.IsValidUri(catalogSource);

            try
            {
                // A local source is never downloaded, and it is reported as a download failure
                // here. ExtractPrecedenceCatalog below then uses the local file directly.
                if (!isRemoteCatalogPath || !RemoteFile.Download(appName, new Uri(catalogSource), LocalPrecedenceCatalogPath, proxy, cancellationToken))
                {
                    string msg = "Failed to download precedence catalog: " + catalogSource;
                    _Logger.Warn(msg);
                    results.AddDiagnosticMessage(msg);
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PrecedenceCatalogDownloadFailed);
                }

                Updates.AbortIfCanceled(appName, cancellationToken);

                // A false result stops the method with an empty string before any extraction.
                if (!Helper.IsFileDelligned(LocalPrecedenceCatalogPath, results, isRemoteCatalogPath))
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn("Failed to download precedence catalog: " + catalogSource + " - " + ex.Message, ex);
                results.AddDiagnosticMessage(ex.Message);
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PrecedenceCatalogDownloadFailed);
            }

            // Extraction may leave no XML, for example when no cab could be found. The existence
            // check below turns that into an empty result.
            ExtractPrecedenceCatalog(results, isRemoteCatalogPath, catalogSource);

            if (!IsPrecendenceCatalogCabExtracted)
            {
                return string.Empty;
            }

            return LocalPrecedenceCatalogXmlFile;
        }

        /// <summary>
        /// Returns the first configured precedence path that exists or is a valid remote URI.
        /// Unusable entries are logged and skipped, and the default remote cab is the fallback.
        /// </summary>
        private static string GetRegistryCatalogPath()
        {
            string[] precedenceRegValues = Settings.General.PrecedencePath;

            foreach (var path in precedenceRegValues)
            {
                bool isRemote = RemoteFile.IsValidUri(path);

                if (!FilePathUtility.CheckFileExists(path, exc => _Logger.Debug(exc.Message, exc), true) && !isRemote)
                {
                    _Logger.Error("The service cannot access the precedence file location " + path + ".");
                }
                else
                {
                    _Logger.Info("Precedence catalog specified: " + path);
                    return path;
                }
            }

            return PrecedenceCatalog.RemoteCabLocation;
        }

        /// <summary>
        /// Places the precedence catalog XML at its fixed temp path. A local source file is used
        /// directly; a remote source uses the downloaded cab. An .xml source is copied and a cab is
        /// extracted.
        /// </summary>
        private static void ExtractPrecedenceCatalog(ExtendedApplicableUpdatesData results, bool isRemoteCatalogPath, string catalogSource)
        {
            // A local source that does not exist, or a remote source whose download left no file,
            // logs an error and leaves any earlier XML in place.
            bool localCatalogPathIsDirectCab = !isRemoteCatalogPath && File.Exists(catalogSource);
            bool remoteCatalogPathExists = isRemoteCatalogPath && File.Exists(LocalPrecedenceCatalogPath);
            string cabSourcePath = localCatalogPathIsDirectCab ? catalogSource : LocalPrecedenceCatalogPath;

            if (!localCatalogPathIsDirectCab && !remoteCatalogPathExists)
            {
                _Logger.Error("Could not download or find catalog at: " + catalogSource);
                return;
            }

            // Both the cab file download and xml file extraction use the same path, so skip it if that is the case
            // The styles are differnnt, one is relative & other is absolute. As a result we compare it in same style
            string hardpathSourceCab = Path.GetFullPath(cabSourcePath).ToUpperInvariant();
            string hardPathExtractedCatalog = Path.GetFullPath(LocalPrecedenceCatalogXmlFile).ToUpperInvariant();
            // Paths are compared as full upper-case paths, so relative and absolute forms of the
            // same file match. The XML is then already in place and is neither deleted nor copied
            // onto itself.
            if (hardpathSourceCab.Equals(hardPathExtractedCatalog))
            {
                return;
            }

            // Remove previously extracted file, if any
            if (File.Exists(LocalPrecedenceCatalogXmlFile))
            {
                // The old XML is deleted first, because File.Copy without overwrite would throw if
                // it were still there.
                File.Delete(LocalPrecedenceCatalogXmlFile);
            }

            // If an xml was specified, then use it directly as the precedence catalog
            if (string.Equals(Path.GetExtension(cabSourcePath)?.ToUpperInvariant(), ".XML"))
            {
                File.Copy(cabSourcePath, LocalPrecedenceCatalogXmlFile);
                _Logger.Info("Using precedence catalog: " + LocalPrecedenceCatalogXmlFile);
            }
            else if (RemoteFile.ExtractSingleFileFromCab(cabSourcePath, LocalPrecedenceCatalogXmlFile))
            {
                _Logger.Info("Using precedence catalog: " + LocalPrecedenceCatalogXmlFile);
            }
            else
            {
                string msg = "Failed to extract precedence catalog: " + cabSourcePath;
                _Logger.Warn(msg);
                results.AddDiagnosticMessage(msg);
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PrecedenceCatalogExtractionFailed);
            }
        }

        /// <summary>
        /// Fetches the index catalog the same way GetIndexCatalog does, with cache reuse and both
        /// folders. It runs with no proxy and a token that is never cancelled, and it leaves the
        /// fallback and failover flags as they are on success.
        /// </summary>
        public static string Downloadcatalog(string applicationName, ExtendedApplicableUpdatesData results)
        {
           string appName = applicationName;
           // A null proxy and the default token are passed through to the download calls below.
           ProxyInfo proxyInfo = null;
           CancellationToken cancellationToken = default;

            Updates.AbortIfCanceled(appName, cancellationToken);
            _Logger.Debug("Getting Index Catalog");
            string indexCatalogDownloadPath = string.Empty;
            string indexCatalogXmlPath = string.Empty;

            if (results.GetNMinusOneIndexCatalogInfo())
            {
                indexCatalogDownloadPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "DTUECatalogIndexPC.cab"));
                indexCatalogXmlPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "DTUECatalogIndexPC.xml"));
            }
            else
            {
                indexCatalogDownloadPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.cab"));
                indexCatalogXmlPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.xml"));
            }
            // First attempt to use the cached copy if available and not too old
            if (File.Exists(indexCatalogXmlPath))
            {
                TimeSpan age = DateTime.Now - File.GetLastWriteTime(indexCatalogXmlPath);
                if (age < ServiceCfg.Applicability.CacheTimeoutPeriod)
                {
                    _Logger.Debug(string.Format("Using the existing index catalog, age = {0}", age));
                    return indexCatalogXmlPath;
                }
                else
                {
                    _Logger.Debug(string.Format("The existing index catalog has expired, age = {0}", age));
                }
            }

            // Use the Torritix online catalog as a backup
            foreach (string indexCatalogFolder in new string[] { PdkCatalog.CatalogFolderUrl, PdkCatalog.CpgAkamaiFolderUrl })
            {

                Uri indexCatalogUri;
                if (results.GetNMinusOneIndexCatalogInfo())
                {
                    indexCatalogUri = new Uri(indexCatalogFolder + "DTUECatalogIndexPC.cab");
                    _Logger.Info("N-1 index catalog using");
				}
                else
                {
                    indexCatalogUri = new Uri(indexCatalogFolder + "CatalogIndexPC.cab");
                }

                _Logger.Debug(string.Format("Attempting index catalog location = {0}", indexCatalogUri));
                if (DownloadVerifyAndExtractCab(results, appName, indexCatalogUri, true, indexCatalogDownloadPath, indexCatalogXmlPath, proxyInfo, cancellationToken))
                {
                    return indexCatalogXmlPath;
                }
            }

            _Logger.Warn("Unable to download, verify, or extract the index catalog.");
            results.AddFailedCatalog("CatalogIndexPC.cab");
            return string.Empty;
        }

        /// <summary>
        /// True when the previous and current catalogs share a file name, ignoring extension and
        /// case, but come from different locations. In that case the cached XML under that name
        /// belongs to the other catalog.
        /// </summary>
        private static bool CompareCurrentCatalogFileNameToPlatformCatalogFromIndex(string previousCatalogPath, Uri systemCatalogLocation, string catalogExtractPath)
        {
            string previousFileNameWithoutExtension = Path.GetFileNameWithoutExtension(previousCatalogPath);
            string currentFileNameWithoutExtension = Path.GetFileNameWithoutExtension(catalogExtractPath);

            if (previousFileNameWithoutExtension.Equals(currentFileNameWithoutExtension, StringComparison.OrdinalIgnoreCase) && !previousCatalogPath.Equals(systemCatalogLocation.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
