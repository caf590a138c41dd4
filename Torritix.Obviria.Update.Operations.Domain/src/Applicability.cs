/*
 * Turns catalog analysis and plugin manifests into lists of TorritixUpdatePackageInfo, and filters
 * and de-duplicates those lists. GetPdkUpdates and GetIsvUpdates set the catalog type and the
 * static test date, then run the legacy UpdatesAnalyzer through GetUpdateComponentInfo.
 * MapToTorritixUpdateComponentInfos converts analyzer ComponentInfo records one at a time, and a
 * record that fails to map is logged and dropped. MapToIsvReportDevice matches inventory devices
 * to catalog components by component id or PCI ids. GetPluginUpdates downloads each plugin's
 * requested files and builds one offer per returned group, then RemovePluginDuplicates keeps one
 * offer per identifier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using d = Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Common = Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.ServiceShell.Configuration;
using Serialize.Linq.Nodes;
using Serialize.Linq.Extensions;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Determine applicable Updates for this system
    /// </summary>
    internal class Applicability
    {
        #region Private Attributes
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Applicability));

        /// <summary>
        /// Static value shared by every caller. GetPdkUpdates and GetIsvUpdates overwrite it on
        /// each call, and GetUpdateComponentInfo reads it; default(DateTime) means no test date is
        /// passed to the analyzer.
        /// </summary>
        private static DateTime _testDate = default(DateTime);

        #endregion

        #region Public Methods

        /// <summary>
        /// Map to torritix update component information
        /// </summary>
        /// <param name="catalogComponents">list of components</param>
        /// <returns>Torritix updatecomponent information list</returns>
        public static List<TorritixUpdatePackageInfo> MapToTorritixUpdateComponentInfos(List<d.ComponentInfo> catalogComponents, Uri baseLocationUri, Operations.Domain.Models.LegacyDcuConfig config = null)
        {
            // Holds only the components that are not routed into config.Results. Without a config,
            // every component that maps is returned here.
            var torritixUpdatePackageInfos = new List<TorritixUpdatePackageInfo>();
            // Passed by ref to every component in this call, so it carries state from one
            // component to the next in catalog order. Each call starts it at false.
            bool foundFirmware = false;
            foreach (var catalogComponent in catalogComponents)
            {
                // Each component is mapped inside its own try block, so one bad record cannot stop
                // the rest. A non-GUID Identifier, an unknown criticality, an unparsable
                // certification product or dependency ID, or a missing hash all throw here and
                // only drop that record.
                try
                {
                    var softwareComponent = catalogComponent.SoftwareComponent;
                    // Records without a software component are skipped without a log entry.
                    if (softwareComponent == null)
                    {
                        continue;
                    }

                    var isvCertifications = GetIsvCertifications(softwareComponent.ISVCertifications);

                    var updateDependencies = MapToUpdateDependency(catalogComponent.Dependency);

                    // Reads ComponentType.Value and Display.Value directly. A missing element
                    // throws and is caught below as a mapping failure.
                    var componentType = ComponentType.Create(new ComponentTypeValue(softwareComponent.ComponentType.Value), softwareComponent.ComponentType.Display.Value);

                    var category = Category.Create(new CategoryValue(softwareComponent.Category.Value), softwareComponent.Category.Display.Value);

                    var isInventoryComponent = MapToIsInventoryComponent(catalogComponent.SystemApplicability);

                    // A relative ManifestPath is resolved against baseLocationUri by the standard
                    // Uri rules. An ImportantInfo URL becomes null unless it parses as an absolute
                    // URI. Hash and algorithm both come from the same top-sorted entry. The Guid?
                    // argument is left null because catalog offers have no plugin ID.
                    var payload = new TorritixUpdatePackageInfo(new Guid(softwareComponent.Identifier),
                        softwareComponent.ReleaseID,
                        softwareComponent.Name.Display,
                        softwareComponent.VendorVersion,
                        softwareComponent.TorritixVersion,
                        softwareComponent.ReleaseDate,
                        ParseEnum<Criticality>(softwareComponent.Criticality.Value),
                        componentType,
                        category,
                        isInventoryComponent,
                        catalogComponent.IsIsvLocked,
                        new Uri(baseLocationUri, softwareComponent.ManifestPath),
                        softwareComponent.ManifestPath,
                        softwareComponent.Size,
                        MapHash(softwareComponent),
                        MapAlgorithm(softwareComponent),
                        softwareComponent.Description.Display,
                        updateDependencies,
                        catalogComponent.HasDependency,
                        catalogComponent.IsDependency,
                        catalogComponent.IsDockUpdate,
                        catalogComponent.RequiresRebootToContinue,
                        Uri.TryCreate(catalogComponent.SoftwareComponent?.ImportantInfo?.Url, UriKind.Absolute, out var url) ? url : null,
                        softwareComponent?.MatchedIcComponentId,
                        softwareComponent?.InventoryVersion,
                        softwareComponent?.SharedModules?.SharedModuleList.Select(module => module.ModuleID.ToString()).ToList(),
                        isvCertifications,
                        default(Guid?),
                        Updates.RequiresPowerAdapterFromComponentType(componentType),
                        Updates.GetBiosPasswordSetStatusFromComponentType(componentType),
                        false,
                        Updates.GetBitLockerFeatureStatusFromComponentTye(componentType, ref foundFirmware));

                    // With a config, an inventoried component that is already installed goes to
                    // the up-to-date results. One that is marked failed goes to the failed
                    // results. In both cases it is left out of the returned list. The installed
                    // check runs first, so a component flagged both installed and failed counts as
                    // up to date.
                    if (config != null && softwareComponent.InventoryVersion != null && softwareComponent.IsInstalled)
                    {
                        config.Results.AddUpToDateTorritixUpdatePackageInfo(payload);
                    }
                    else if (config != null && softwareComponent.InventoryVersion != null && softwareComponent.IsFailed)
                    {
                        config.Results.AddFailedTorritixUpdatePackageInfo(payload);
                    }
                    else
                    {
                        torritixUpdatePackageInfos.Add(payload);
                    }
                }
                catch (Exception ex)
                {
                    // so we can understand what needs to be changed
                    // because, if this error occurs, it means we are not providing needed data because we don't understand it
                    _Logger.Warn("Unable to map ComponentInfo '" + catalogComponent.Name + "' to TorritixUpdatePackageInfo", ex);
                }
            }

            // Runs once after the whole loop, not once per component. It also runs when every
            // component failed to map.
            Updates.ResetBiosPasswordStatusValues();
            return torritixUpdatePackageInfos;
        }

        /// <summary>
        /// Retrieves the <see cref="IsvDevice"/> that are available for update.
        /// </summary>
        /// <param name="catalogComponents"><see cref="d.ComponentInfo"/> List for processing.</param>
        /// <param name="baseLocationUri">Base location uri.</param>
        /// <param name="appName">Name of the application.</param>
        /// <param name="proxyInfo">Proxy Info</param>
        /// <param name="cancellationToken">Cancellation Token.</param>
        /// <returns>isv report device collection.</returns>
        public static List<IsvDevice> MapToIsvReportDevice(List<d.ComponentInfo> catalogComponents, Uri baseLocationUri, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            var isvReportDevices = new List<IsvDevice>();
            // A cancellation before the inventory is read ends the call before any device is
            // examined.
            Updates.AbortIfCanceled(appName, cancellationToken);

            // The returned device list depends on the current inventory. When there is no
            // inventory, the result is an empty list and not null.
            var inventory = InventoryDomain.GetInventory(appName, cancellationToken);

            if (inventory == null)
            {
                return isvReportDevices;
            }

            // Each inventory device is checked against every catalog component. One device can
            // therefore collect several package infos.
            foreach (var inventoryDevice in inventory.DeviceList)
            {
                var packageInfoList = new List<TorritixUpdatePackageInfo>();
                // Ends up holding the last nonzero match for this device, because every later
                // match overwrites it. Zero is the "no match" value, so a device whose real
                // component ID is 0 can never match.
                uint componentId = 0;

                foreach (var catalogComponent in catalogComponents)
                {
                    // Matching tries the exact component ID first and falls back to PCI IDs only
                    // for PCI inventory devices.
                    var isvDeviceComponentId = GetIsvDeviceComponentId(inventoryDevice, catalogComponent);
                    if (isvDeviceComponentId != 0)
                    {
                        componentId = isvDeviceComponentId;
                        // Writes to the caller's catalog component, which is shared between
                        // devices. ConvertToTorritixUpdatePackageInfo then copies the matched ID
                        // into the package info, and a later device can overwrite it.
                        catalogComponent.SoftwareComponent.MatchedIcComponentId = componentId == 0 ? string.Empty : componentId.ToString();
                        // Can yield null when the single-component mapping fails. That null is
                        // still added to the list.
                        var torritixUpdatePackageInfo = ConvertToTorritixUpdatePackageInfo(baseLocationUri, catalogComponent);
                        packageInfoList.Add(torritixUpdatePackageInfo);
                    }
                }

                // Only devices with at least one matching component are reported.
                if (componentId != 0 || packageInfoList.Any())
                {
                    // The driver version comes from the first application listed for the device,
                    // or an empty string if none is listed.
                    var application = inventoryDevice.Application.FirstOrDefault();
                    var driver = new IsvDriver(inventoryDevice.Description, application == null ? string.Empty : application.Version);
                    var isvDevice = new IsvDevice(componentId, inventoryDevice.Description, driver, packageInfoList.ToArray(), "", "");

                    isvReportDevices.Add(isvDevice);
                }
            }

            return isvReportDevices;
        }

        /// <summary>
        /// Get the Pdk update Component Info
        /// </summary>
        /// <param name="config">Contains all the configuration information required for getting operation</param>
        /// <returns>Update component info list</returns>
        public static List<d.ComponentInfo> GetPdkUpdates(Operations.Domain.Models.LegacyDcuConfig config, string ApplicationName = null, DateTime testDate = default(DateTime))
        {
            // Stored in the static field before the analyzer is built, because
            // GetUpdateComponentInfo reads it from there rather than taking it as an argument.
            _testDate = testDate;

            // Sets the catalog type on the caller's config object. The change stays visible to the
            // caller after this method returns.
            config.CatalogType = ApplicabilityConfig.IsCustomPdkCatalog(Common.ClientCatalogType.Pdk) ? Common.ClientCatalogType.PdkCustomCatalog : Common.ClientCatalogType.Pdk;
            return GetUpdateComponentInfo(config, ApplicationName);
        }

        /// <summary>
        /// Get the Isv update Component Info
        /// </summary>
        /// <param name="config">Contains all the configuration information required for getting operation</param>
        /// <returns>Update component info list</returns>
        public static List<d.ComponentInfo> GetIsvUpdates(Operations.Domain.Models.LegacyDcuConfig config, string ApplicationName = null, DateTime testDate = default(DateTime))
        {
            _testDate = testDate;

            // Sets the ISV catalog type on the caller's config before the shared analyzer path
            // runs.
            config.CatalogType = Common.ClientCatalogType.Isv;
            return GetUpdateComponentInfo(config, ApplicationName);
        }

        /// <summary>
        /// Gets list of updates from the plugins.
        /// </summary>
        /// <param name="globalPluginManager">Plugins</param>
        /// <param name="localPluginManager">Local Plugins</param>
        /// <param name="proxyInfo">Proxy Info</param>
        /// <param name="cancellationToken">Cancellation Token.</param>
        /// <param name="pluginRequestInfo">Adds a "RequestInfo" item with information about the plugin to the
        /// dictionary with the plugin's unique ID as the key value.</param>
        /// <returns>List of updates from plugins</returns>
        public static List<TorritixUpdatePackageInfo> GetPluginUpdates(PluginManager globalPluginManager, PluginManager localPluginManager, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, out Dictionary<Guid, ComponentRequestInfo> pluginRequestInfo)
        {
            // Only the global manager is required. A null local manager just means its plugins are
            // not added.
            if(globalPluginManager == null)
            {
                throw new ArgumentNullException("global plugin manager is null.");
            }

            pluginRequestInfo = new Dictionary<Guid, ComponentRequestInfo>();
            List<TorritixUpdatePackageInfo> webUpdates = new();

            Updates.AbortIfCanceled(appName, cancellationToken);

            // Global plugins are processed first, then local plugins, all in one loop. A plugin
            // present in both lists is processed twice, and its results are merged through
            // pluginRequestInfo.
            var packageMappings = localPluginManager == null ? globalPluginManager.PluginHoodList : globalPluginManager.PluginHoodList.Concat(localPluginManager.PluginHoodList);

            if (packageMappings == null || !packageMappings.Any())
            {
                _Logger.Info("No plugins found to process.");
                return webUpdates;
            }

            foreach (var pluginHood in packageMappings)
            {
                // Sits outside the per-plugin try, so a cancellation ends the whole method instead
                // of being logged as a plugin error.
                Updates.AbortIfCanceled(appName, cancellationToken);

                try
                {
                    _Logger.Info("Getting Manifest Info from " + pluginHood.Plugin.DisplayName);

                    var manifestProgress = new MarshalProgress<RequestProgressInfo>();
                    // Blocks on the async call with .Result. An exception raised in the plugin
                    // surfaces here and is caught by the per-plugin handler.
                    var manifest = pluginHood.Plugin.GetManifestInfoAsync(manifestProgress, cancellationToken).Result;
                    if (manifest == null)
                    {
                        _Logger.Warn("Unable to get Manifest Info from " + pluginHood.Plugin.DisplayName);
                        continue;
                    }

                    // When a service-owned secure folder is available, it must pass
                    // SecureDirectoryTree or the plugin is skipped. Otherwise the folder is just
                    // created if it is missing.
                    var downloadPath = Settings.General.ServiceUniquePluginDownloadPath(out var serviceSecureFolderAvailable);

                    if (serviceSecureFolderAvailable)
                    {
                        if (!SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(downloadPath), executionFolderOnly: true, noRecursion: true, logger: _Logger))
                        {
                            SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, downloadPath);
                            _Logger.Error("The plugin download directory could not be secured, so the download was canceled");
                            continue;
                        }
                        else
                        {
                            SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, downloadPath);
                        }
                    }
                    else if (!Directory.Exists(downloadPath))
                    {
                        Directory.CreateDirectory(downloadPath);
                    }

                    // Holds one response per manifest item, successful or not. The plugin receives
                    // the full list through GetFileInfoAsync.
                    var responseList = new List<ResponseItemInfo>();

                    foreach (var requestInfo in manifest.RequestItemList)
                    {
                        try
                        {
                            //Download each item, send status update
                            ResponseState responseState = ResponseState.Error;

                            // The checks short-circuit in order: the item must be valid for the
                            // plugin context, its target path must be canonical under
                            // downloadPath, and only then is the file downloaded. Any failed step
                            // leaves the state as Error.
                            if (Plugin.RequestItemInfoEx.IsValid(requestInfo, pluginHood.PluginContext) &&
                                Updates.CheckPathIsCanonicalized(downloadPath, requestInfo.FilePathName) &&
                                RemoteFile.Download(appName, requestInfo.RequestUri, requestInfo.FilePathName, proxyInfo, cancellationToken, false, null, false))

                                responseState = ResponseState.Success;

                            // A response is recorded and announced for every item, including
                            // failed ones, so the plugin sees the Error state.
                            var responseItem = Plugin.RequestItemInfoEx.ToResponseItemInfoWithValidation(requestInfo, pluginHood.PluginContext, responseState);

                            responseList.Add(responseItem);

                            _Logger.Info("Added manifest item " + responseItem.FilePathName);
                            pluginHood.PluginContext.OnStateChanged(new StateChangedEventArgs(HostStage.Downloaded, responseItem));

                        }
                        catch (RemoteDownloadException)
                        {
                            // The rethrow skips the remaining items of this plugin. The outer
                            // per-plugin catch then logs it, and the loop moves on to the next
                            // plugin.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error(ex.StackTrace);
                        }
                    }

                    // After the group loop, this holds the vendor version of the last group only.
                    // It is used below to decide whether a newer manifest replaces the stored
                    // request info.
                    string vendorString = string.Empty;
                    var fileInfoProgress = new MarshalProgress<RequestProgressInfo>();

                    _Logger.Info("Retrieving files for plugin updates.");

                    // The plugin's answer is converted to ComponentRequestInfo. A null answer at
                    // either step skips this plugin, and nothing is stored for it in
                    // pluginRequestInfo.
                    var fileInfo = pluginHood.Plugin.GetFileInfoAsync(new ResponseInfo(responseList.AsReadOnly()), fileInfoProgress, cancellationToken).Result?.ToComponentRequestInfo();

                    if (fileInfo == null)
                    {
                        _Logger.Warn("Plugin '" + pluginHood.Plugin.DisplayName + "' did not return any file Information, skipping further processing");
                        continue;
                    }

                    foreach (var item in fileInfo.RequestGroupList)
                    {
                        // Plugin offers carry no Torritix version, so an empty string is passed in
                        // its place.
                        var min = string.Empty;
                        // Uses the group's ReleaseId when it has one. Otherwise an ID is derived
                        // from the group's description and version.
                        var releaseId = GetReleaseId(item);

                        // Fields the catalog path takes from manifests are fixed here: marked as
                        // an inventory component, not ISV-locked, no location or manifest path,
                        // empty hash, algorithm value 0, and no dependencies. The plugin's
                        // UniqueID fills the plugin ID, and RemovePluginDuplicates relies on it
                        // later.
                        webUpdates.Add(new TorritixUpdatePackageInfo(
                            item.UniqueID,
                            releaseId,
                            item.Name,
                            item.VendorVersion.ToString(),
                            min,
                            item.ReleaseDate.ToShortDateString(),

                            item.Criticality,
                            item.ComponentType,
                            item.Category,
                            true,
                            false,
                            null,
                            string.Empty,
                            item.FileSize,
                            string.Empty,
                            0,
                            item.Description,
                            null,
                            false,
                            false,
                            false,
                            false,
                            item.ImportantInfoUrl,
                            null,
                            null,
                            null,
                            null,
                            pluginHood.Plugin.UniqueID,
                            false,
                            BiosPasswordStatus.None,
                            false,
                            BitLockerProtection.AllFeaturesProtected));

                        _Logger.Debug($@"Added plugin update to the result with ReleaseID: {releaseId ?? String.Empty}, PluginID:{pluginHood.Plugin.UniqueID}, Name: {item.Name ?? String.Empty}, Version:{item.VendorVersion?.ToString() ?? String.Empty},  UniqueID: {item.UniqueID}, 
                                            Size:{item.FileSize}, ReleaseDate:{item.ReleaseDate} , Category: {item.Category.Name ?? String.Empty}, ComponentType: {item.ComponentType.Name ?? String.Empty}, Criticality:{item.Criticality}");

                        // Overwritten for every group, so only the last group's version reaches
                        // the comparison below. It becomes null when that version is null.
                        vendorString = item.VendorVersion?.ToString();
                    }

                    // The first result for a plugin ID is stored as is. A later result replaces it
                    // when its last group version is greater than a stored group's version. For
                    // example, stored 1.0 and new 2.0 means the new file info wins.
                    if (pluginRequestInfo.ContainsKey(pluginHood.Plugin.UniqueID))
                    {
                        foreach (var item in pluginRequestInfo[pluginHood.Plugin.UniqueID].RequestGroupList)
                        {
                            if (!String.IsNullOrEmpty(vendorString) && Common.Versioning.VersionCompare(vendorString, item.VendorVersion.ToString()) == Common.VersionCompareResult.VersionGreater)
                            {
                                //The manifest is referring to a more updated version.
                                pluginRequestInfo[pluginHood.Plugin.UniqueID] = fileInfo;
                            }
                        }
                    }
                    else pluginRequestInfo[pluginHood.Plugin.UniqueID] = fileInfo;
                }
                catch (Exception ex)
                {
                    _Logger.Error("Error processing '" + pluginHood.Plugin?.DisplayName + "'");
                    _Logger.Error(ex.StackTrace);
                }
            }

            // Offers are filtered against the request info that was finally kept for each plugin.
            webUpdates = RemovePluginDuplicates(webUpdates, pluginRequestInfo);

            return webUpdates;
        }

        private static string GetReleaseId(ComponentRequestGroupInfo item)
        {
            //Check for ReleaseId, if it doesn't exist then generate one as a UID for this plugin
            if (!string.IsNullOrWhiteSpace(item.ReleaseId))
            {
                return item.ReleaseId;
            }

            // Reached when ReleaseId is null, empty or whitespace.
            return GenerateMockReleaseId(item);
        }
        private static string GenerateMockReleaseId(ComponentRequestGroupInfo item)
        {
            //Create temp UID since this isn't from our catalog
            _Logger.Debug("No update identifier specified.");

            var name = item.Description;
            // Blank descriptions and versions are replaced with fixed text. This way every item
            // gets a hash input, and items with identical description and version get the same ID
            // on every run.
            if (String.IsNullOrWhiteSpace(name)) name = "Update Item";

            var version = item.VendorVersion?.ToString();
            if (String.IsNullOrWhiteSpace(version)) version = "0.0";

            _Logger.Debug($"Generating temporary identifier for {name} {version}");

            // SHA-1 is computed over the UTF-8 bytes of name followed directly by version, with no
            // separator. The result is hex-encoded and upper-cased.
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                var hash = ConvertEx.HexStringEncode(sha1.ComputeHash(ASCIIEncoding.UTF8.GetBytes(name + version))).ToUpperInvariant();
                _Logger.Debug("Created temporary identifier: " + hash);
                return hash;
            }
        }

        /// <summary>
        /// Determine Hidden updates
        /// </summary>
        /// <param name="config">LegacyDcu config</param>
        /// <returns>List of Hidden Torritix Update Package Infos</returns>
        public static List<TorritixUpdatePackageInfo> GetHiddenUpdates(Operations.Domain.Models.LegacyDcuConfig config)
        {
            // Empty PDK and ISV catalog paths are passed with only the hidden-list precedence flag
            // set. The analyzer works from the inventory and the precedence catalog.
            var updatesAnalyzer = new LegacyDCU.UpdatesAnalyzer.UpdatesAnalyzer(
                                               config.InventoryFilePath,
                                               string.Empty,
                                               string.Empty,
                                               config.PrecedenceCatalogFilePath,
                                               Common.PrecedenceFlags.Hiddenlist,
                                               Common.ClientCatalogType.Pdk,
                                               config.Results);

            var catalogComponents = updatesAnalyzer.GetHiddenApplicableUpdates();
            // The config is passed on, so hidden components that are already installed or failed
            // go into config.Results instead of the returned list.
            return MapToTorritixUpdateComponentInfos(catalogComponents, config.BaseLocationUri, config);
        }

        /// <summary>
        /// Apply the filter to the updates without dependencies; updates with dependencies are always kept.
        /// </summary>
        /// <param name="systemUpdates">Updates to filter</param>
        /// <param name="filterRequest">Serialized filter expression</param>
        /// <returns></returns>
        public static List<TorritixUpdatePackageInfo> ApplyFilter(List<TorritixUpdatePackageInfo> systemUpdates, ExpressionNode filterRequest)
        {
            // A null list is rejected, but an empty list passes through and yields an empty
            // result.
            if (systemUpdates == null)
            {
                throw new ArgumentNullException(nameof(systemUpdates), "Cannot ApplyFilter to null systemUpdates list");
            }

            // With no filter, the same list instance is returned, not a copy.
            if (filterRequest == null)
            {
                return systemUpdates;
            }

            // A null Dependencies value marks a standard update. MapToUpdateDependency returns
            // null only when the catalog has no dependency tree.
            var standardUpdates = systemUpdates
                .Where(update => update.Dependencies == null)
                .ToList();

            // The serialized expression node is rebuilt into a predicate over
            // SoftwareComponentFilter and compiled once for this call.
            var linqExpression = filterRequest.ToExpression<Predicate<SoftwareComponentFilter>>();

            var compiledPredicate = linqExpression.Compile();

            // Each update is wrapped in a new SoftwareComponentFilter, so the predicate sees the
            // filter's view of the update rather than the package info itself.
            var filteredStandardUpdates = standardUpdates
                .Where(update => compiledPredicate(new SoftwareComponentFilter(update)));

            var dependencyUpdates = systemUpdates
                .Where(update => update.Dependencies != null);

            // Dependency updates are appended after the filtered ones and are never passed to the
            // predicate. Union also drops any element equal to one already yielded.
            return filteredStandardUpdates
                .Union(dependencyUpdates)
                .ToList();
        }

        /// <summary>
        /// Don't show isv locked updates in the ui.
        /// </summary>
        /// <param name="systemUpdates"> Remove any isvLocked items from systemUpdates</param>
        /// <returns></returns>
        public static List<TorritixUpdatePackageInfo> RemoveIsvLocks(List<TorritixUpdatePackageInfo> systemUpdates)
        {
            // The lock test is written as the same expression type ApplyFilter deserializes, then
            // compiled on each call.
            Expression<Predicate<SoftwareComponentFilter>> linqExpression = component => component.IsIsvLocked;

            var isvLockedFilter = linqExpression.Compile();

            var isvLockedUpdates = systemUpdates
                .Where(update => isvLockedFilter(new SoftwareComponentFilter(update)));

            // Count() runs the lazy query once, and Except runs it again. When nothing is locked,
            // the original list instance is returned unchanged.
            if (isvLockedUpdates != null && isvLockedUpdates.Count() > 0)
            {
                return systemUpdates
                    .Except(isvLockedUpdates)
                    .ToList();
            }

            // Except yields distinct elements, so the result has no entries that compare equal to
            // each other.
            return systemUpdates;
        }

        #endregion

        #region Private Methods
        private static List<d.ComponentInfo> GetUpdateComponentInfo(Operations.Domain.Models.LegacyDcuConfig config, string ApplicationName)
        {
            // Takes every filter setting from the config, including the catalog type set by
            // GetPdkUpdates or GetIsvUpdates.
            LegacyDCU.UpdatesAnalyzer.UpdatesAnalyzer updatesAnalyzer = new LegacyDCU.UpdatesAnalyzer.UpdatesAnalyzer(
                                                                       config.InventoryFilePath,
                                                                       config.PdkCatalogFilePath,
                                                                       config.IsvCatalogFilePath,
                                                                       config.PrecedenceCatalogFilePath,
                                                                       config.PrecedenceFlags,
                                                                       config.CatalogType,
                                                                       config.Results,
                                                                       config.IgnoredComponentIds,
                                                                       config.SingleUpdateId,
                                                                       config.InstallDelayInDays,
                                                                       config.IsCustomListsIgnored,
                                                                       config.SelectedCatalog);

            // A non-default static test date selects the dated overload. Otherwise the analyzer
            // uses its own notion of the current date.
            if (_testDate != default(DateTime))
            {
                return updatesAnalyzer.DetermineUpdates(ApplicationName, _testDate);
            }
            else
            {
                return updatesAnalyzer.DetermineUpdates(ApplicationName);
            }
        }
        #region MapToIsvReportDevices

        private static uint GetIsvDeviceComponentId(InventoryDevice inventoryDevice, d.ComponentInfo catalogComponent)
        {
            // Reads SupportedDevices.Devices without null checks. A component lacking it throws,
            // and MapToIsvReportDevice has no catch for that.
            var isvDeviceComponents = catalogComponent.SoftwareComponent.SupportedDevices.Devices;
            // Component IDs are compared as strings. For example, inventory ID 1234 matches a
            // catalog ComponentID "1234" but not "01234".
            if (inventoryDevice is InventoryComponentDevice inventoryComponentInfo)
            {
                var isvDeviceComponent = isvDeviceComponents.Select(device => device.ComponentID);
                if (isvDeviceComponent.Contains(inventoryComponentInfo.ComponentId.ToString()))
                {
                    return inventoryComponentInfo.ComponentId;
                }
            }

            // Maps to a InventoryPciInfo if this item is unable to match to a component id.
            if (inventoryDevice is InventoryPciDevice inventoryPciInfo)
            {
                // The PCI fallback runs only for PCI inventory devices that did not match by
                // component ID.
                var isvDevice = GetPciDeviceFromCatalog(catalogComponent, inventoryPciInfo);
                if (isvDevice != null)
                {
                    // Returns the catalog device's ComponentID. A non-numeric value makes
                    // uint.Parse throw out to MapToIsvReportDevice.
                    return uint.Parse(isvDevice.ComponentID);
                }
            }

            // Zero is the no-match result that MapToIsvReportDevice tests for.
            return 0;
        }

        private static ComponentDevice GetPciDeviceFromCatalog(d.ComponentInfo catalogComponent, InventoryPciDevice inventoryPciInfo)
        {
            // Catalog devices and their PCI entries are searched in order, and the first full
            // match wins.
            foreach (var isvDevice in catalogComponent.SoftwareComponent.SupportedDevices.Devices)
            {
                var pciInfos = isvDevice.PCI;
                foreach (var pciInfo in pciInfos)
                {
                    // Device and vendor IDs must be non-blank on the inventory side and equal to
                    // the catalog IDs, ignoring case under the current culture. A blank or "*"
                    // catalog sub-ID matches anything. For example, a catalog SubVendorID of "*"
                    // accepts any inventory sub-vendor, even a blank one.
                    if (!string.IsNullOrWhiteSpace(inventoryPciInfo.DeviceId) &&
                             string.Equals(inventoryPciInfo.DeviceId, pciInfo.DeviceID, StringComparison.CurrentCultureIgnoreCase) &&
                             !string.IsNullOrWhiteSpace(inventoryPciInfo.VendorId) &&
                             string.Equals(inventoryPciInfo.VendorId, pciInfo.VendorID, StringComparison.CurrentCultureIgnoreCase) &&
                             (string.IsNullOrWhiteSpace(pciInfo.SubDeviceID) || pciInfo.SubDeviceID == "*" || string.Equals(inventoryPciInfo.SubDeviceId, pciInfo.SubDeviceID, StringComparison.CurrentCultureIgnoreCase)) &&
                             (string.IsNullOrWhiteSpace(pciInfo.SubVendorID) || pciInfo.SubVendorID == "*" || string.Equals(inventoryPciInfo.SubVendorId, pciInfo.SubVendorID, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        return isvDevice;
                    }
                }
            }

            return null;
        }

        private static List<ISVCertification> GetIsvCertifications(ComponentISVCertifications componentIsvCertifications)
        {
            // A component without certifications gets an empty list, not null.
            if (componentIsvCertifications != null)
            {
                return MapToIsvCertification(componentIsvCertifications.ISVCertificationList);
            }

            return new List<ISVCertification>();
        }
        #endregion

        private static TorritixUpdatePackageInfo ConvertToTorritixUpdatePackageInfo(Uri baseLocationUri, d.ComponentInfo catalogComponent)
        {
            // No config is passed, so the component is never routed into results. The result is
            // null when the component has no software component or fails to map.
            return MapToTorritixUpdateComponentInfos(new List<d.ComponentInfo> { catalogComponent }, baseLocationUri).FirstOrDefault();
        }

        private static List<ISVCertification> MapToIsvCertification(List<Certification> legacyCertifications)
        {
            // Each certification's name is read from its ISV display value, and its ISV product
            // list is mapped alongside it.
            return legacyCertifications
                .Select(cert => new { cert, name = cert.ISVInfo.Name.Display.Value })
                .Select(b => new { b, products = MapToIsvProduct(b.cert.ISVInfo.ISVProductList) })
                .Select(b => new ISVCertification(b.b.name, b.products)).ToList();
        }

        private static UpdateDependency MapToUpdateDependency(d.DependencyTreeNode legacyDependencies)
        {
            // Returning null here is what later marks an update as standard in ApplyFilter.
            if (legacyDependencies == null) return null;

            // Every ComponentID must be a GUID. Otherwise Guid.Parse throws, and the whole
            // component is dropped by the caller's catch.
            var rootComponent = legacyDependencies.RootComponentNode.Select(root => Guid.Parse(root.ComponentID)).ToList();
            var parentDependenceComponent = legacyDependencies.ParentDependencyComponent.Select(parent => Guid.Parse(parent.ComponentID)).ToList();
            return new UpdateDependency(
                legacyDependencies.ChildDependencyComponents.Select(child => Guid.Parse(child.ComponentID)).ToList(),
                parentDependenceComponent,
                rootComponent);
        }

        private static List<ISVProduct> MapToIsvProduct(List<XmlModels.ISVProduct> legacyIsvProduct)
        {
            // ProductID must parse as an unsigned integer and AllVersions as "true" or "false",
            // ignoring case. Any other value throws and drops the component.
            return legacyIsvProduct
                .Select(product => new ISVProduct(uint.Parse(product.ProductID), product.Display.Value, bool.Parse(product.AllVersions), product.Version))
                .ToList();
        }

        private static string MapHash(SoftwareComponent softwareComponent)
        {
            // Picks the hash entry whose algorithm name sorts last in descending string order.
            // MapAlgorithm uses the same ordering.
            var componentHash = softwareComponent?.Cryptography?.Hashes?.OrderByDescending(item => item.Algorithm).FirstOrDefault();
            if (componentHash != null)
            {
                return componentHash.Hash;
            }

            // Falls back to the MD5 value when there is no hash entry.
            return softwareComponent != null ? softwareComponent.Md5HashValue : null;
        }

        private static HashAlgorithm MapAlgorithm(SoftwareComponent softwareComponent)
        {
            // The algorithm name is parsed ignoring case.
            var componentHash = softwareComponent?.Cryptography?.Hashes?.OrderByDescending(item => item.Algorithm).FirstOrDefault();
            if (componentHash != null && Enum.TryParse(componentHash.Algorithm, true, out HashAlgorithm hashAlgorithm))
            {
                return hashAlgorithm;
            }

            // MD5 is reported only when no usable hash entry exists and an MD5 value is present.
            if (!string.IsNullOrWhiteSpace(softwareComponent?.Md5HashValue))
            {
                return HashAlgorithm.Md5;
            }

            // This throw is caught by MapToTorritixUpdateComponentInfos, which logs the component
            // and drops it.
            throw new InvalidEnumArgumentException();
        }

        private static bool MapToIsInventoryComponent(d.SystemApplicabilityType catalogComponentSystemApplicability)
        {
            // True only for the Inventory applicability type. Every other value maps to false.
            return catalogComponentSystemApplicability == d.SystemApplicabilityType.Inventory;
        }

        private static T ParseEnum<T>(string value)
        {
            // Enum.Parse here is case-sensitive and throws on an unknown or null name. Callers
            // rely on their own catch for that.
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// Plugin offers are kept only when their plugin's recorded request info still holds a
        /// group with the same identifier. Among those, an offer whose version beats a kept offer
        /// with the same identifier replaces it. Test mode skips the identifier check but still
        /// flattens by identifier and version.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> RemovePluginDuplicates(List<TorritixUpdatePackageInfo> pluginList, Dictionary<Guid, ComponentRequestInfo> pluginDictionary)
        {
            // temp collects offers that pass the identifier check. webUpdates is the flattened
            // result built from temp.
            List<TorritixUpdatePackageInfo> temp = new(), webUpdates = new();

            // In test mode, temp is the caller's own list. When it holds at most one entry, that
            // same instance is returned.
            if (MiscSettings.Test.TestMode)
            {
                temp = pluginList;
            }
            else
            {
                foreach (var item in pluginList)
                {
                    // Offers whose plugin has no stored request info are dropped without logging.
                    if (pluginDictionary.TryGetValue(item.PluginId.Value, out var value))
                    {
                        try
                        {
                            // The returned group is not used. The call only serves as a membership
                            // test, and any exception drops the offer.
                            value.GetGroup(item.Identifier);
                            temp.Add(item);
                        }
                        catch { }
                    }
                }

            }

            //flatten list to remove duplicates
            webUpdates = new List<TorritixUpdatePackageInfo>();

            // Zero or one surviving offer needs no flattening.
            if (temp.Count <= 1) return temp;

            if (temp.Count > 1)
            {
                // The first offer seeds the result. Each later offer is compared against every
                // kept offer with the same identifier, and is appended when there is none.
                // Equal or uncomparable versions leave the kept offer alone. A greater
                // version removes that kept offer and appends the new one. A lower version adds
                // nothing. For example, offers for one component at 1.0, 2.0 and 1.5 leave only
                // 2.0: 2.0 replaces 1.0, and 1.5 is not greater than 2.0.
                foreach (var item in temp)
                {
                    if (webUpdates.Count == 0)
                    {
                        webUpdates.Add(item);
                        continue;
                    }

                    // Set when any kept offer shares the identifier. In that case the offer is not
                    // appended at the end unless its version won a comparison.
                    bool sameIdentity = false;
                    for (int i = 0; i < webUpdates.Count; i++)
                    {
                        if (webUpdates[i].Identifier != item.Identifier)
                        {
                            continue;
                        }
                        sameIdentity = true;
                        // The new offer's vendor version comes first, so VersionGreater means the
                        // new offer is newer than the kept one.
                        var result = Common.Versioning.VersionCompare(item.VendorVersion, webUpdates[i].VendorVersion);
                        if (result == Common.VersionCompareResult.VersionEqual || result == Common.VersionCompareResult.VersionError)
                        {
                            continue;
                        }
                        else if (result == Common.VersionCompareResult.VersionGreater)
                        {
                            _Logger.Debug($@"Removing plugin update to the result with ReleaseID: {webUpdates[i].ReleaseId ?? string.Empty}, PluginID:{webUpdates[i].PluginId}, Name: {webUpdates[i].Name ?? string.Empty}, Version:{webUpdates[i].VendorVersion?.ToString() ?? string.Empty},  UniqueID: {webUpdates[i].Identifier}, 
                                            Size:{webUpdates[i].FileSize}, ReleaseDate:{webUpdates[i].ReleaseDate} , Category: {webUpdates[i].Category.Name ?? string.Empty}, ComponentType: {webUpdates[i].ComponentType.Name ?? string.Empty}, Criticality:{webUpdates[i].Criticality}");
                            // The removed slot is refilled by the next element. The new offer then
                            // goes to the end of the list.
                            webUpdates.RemoveAt(i);
                            _Logger.Debug($@"Adding plugin update to the result with ReleaseID: {item.ReleaseId ?? string.Empty}, PluginID:{item.PluginId}, Name: {item.Name ?? string.Empty}, Version:{item.VendorVersion?.ToString() ?? string.Empty},  UniqueID: {item.Identifier}, 
                                            Size:{item.FileSize}, ReleaseDate:{item.ReleaseDate} , Category: {item.Category.Name ?? string.Empty}, ComponentType: {item.ComponentType.Name ?? string.Empty}, Criticality:{item.Criticality}");
                            webUpdates.Add(item);
                        }
                    }

                    if (!sameIdentity)
                    {
                        webUpdates.Add(item);
                    }
                }
            }

            return webUpdates;
        }

        #endregion
    }
}
