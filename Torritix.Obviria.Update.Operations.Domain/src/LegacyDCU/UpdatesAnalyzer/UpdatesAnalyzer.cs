using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    /// <summary>
    /// Matches a catalog against the inventory: a component applies when it lists this system (or no system), one of
    /// its devices is present (or it names none) and its version is newer than the installed one; an equal version is
    /// reported as installed. The single release, install delay, ISV locks and the precedence lists narrow the result.
    /// </summary>
    public class UpdatesAnalyzer
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdatesAnalyzer));

        private readonly string _InventoryFilePath;
        private readonly string _PdkCatalogFilePath;
        private readonly string _IsvCatalogFilePath;
        private readonly string _PrecedenceCatalogFilePath;
        private readonly PrecedenceFlags _PrecedenceFlags;
        private readonly ClientCatalogType _CatalogType;
        private readonly ExtendedApplicableUpdatesData _Results;
        private readonly List<string> _IgnoredComponentIds;
        private readonly string _SingleUpdateId;
        private readonly int _InstallDelayInDays;
        private readonly bool _IsCustomListsIgnored;
        private readonly CatalogInfo _SelectedCatalog;

        public UpdatesAnalyzer(string inventoryFilePath, string pdkCatalogFilePath, string isvCatalogFilePath, string precedenceCatalogFilePath,
            PrecedenceFlags precedenceFlags, ClientCatalogType catalogType, ExtendedApplicableUpdatesData results, List<string> ignoredComponentIds = null,
            string singleUpdateId = null, int installDelayInDays = 0, bool isCustomListsIgnored = false, CatalogInfo selectedCatalog = null)
        {
            _InventoryFilePath = inventoryFilePath;
            _PdkCatalogFilePath = pdkCatalogFilePath;
            _IsvCatalogFilePath = isvCatalogFilePath;
            _PrecedenceCatalogFilePath = precedenceCatalogFilePath;
            _PrecedenceFlags = precedenceFlags;
            _CatalogType = catalogType;
            _Results = results ?? new ExtendedApplicableUpdatesData();
            _IgnoredComponentIds = ignoredComponentIds ?? new List<string>();
            _SingleUpdateId = singleUpdateId;
            _InstallDelayInDays = installDelayInDays;
            _IsCustomListsIgnored = isCustomListsIgnored;
            _SelectedCatalog = selectedCatalog;
        }

        public List<ComponentInfo> DetermineUpdates(string applicationName, DateTime now = default(DateTime))
        {
            now = now == default(DateTime) ? DateTime.Now : now;
            ScanInventory inventory = LoadInventory();
            DupCatalogManifest catalog = LoadCatalog();
            if (inventory == null || catalog == null)
            {
                return new List<ComponentInfo>();
            }

            PrecedenceCatalogManifest precedence = LoadPrecedenceCatalog();
            var blocked = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var green = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (precedence != null && !_IsCustomListsIgnored)
            {
                if (_PrecedenceFlags.HasFlag(PrecedenceFlags.Blocklist))
                {
                    blocked.UnionWith(precedence.Blocklist.Select(item => item.ReleaseID));
                }
                if (_PrecedenceFlags.HasFlag(PrecedenceFlags.Greenlist))
                {
                    green.UnionWith(precedence.Greenlist.Select(item => item.ReleaseID));
                }
            }
            if (precedence != null && _PrecedenceFlags.HasFlag(PrecedenceFlags.Hiddenlist))
            {
                blocked.UnionWith(precedence.Hiddenlist.Select(component => component.ReleaseID));
            }

            _Logger.Info($"[{applicationName}] Analyzing {catalog.SoftwareComponents.Count} catalog components");
            return catalog.SoftwareComponents
                .Where(component => string.IsNullOrEmpty(_SingleUpdateId) || string.Equals(component.ReleaseID, _SingleUpdateId, StringComparison.OrdinalIgnoreCase))
                .Where(component => !blocked.Contains(component.ReleaseID ?? string.Empty))
                .Where(component => green.Contains(component.ReleaseID ?? string.Empty) || IsPastInstallDelay(component, now))
                .Select(component => Analyze(component, inventory))
                .Where(info => info != null)
                .ToList();
        }

        /// <summary>The updates of the precedence catalog's hidden list that apply to this system.</summary>
        public List<ComponentInfo> GetHiddenApplicableUpdates()
        {
            ScanInventory inventory = LoadInventory();
            PrecedenceCatalogManifest precedence = LoadPrecedenceCatalog();
            if (inventory == null || precedence == null)
            {
                return new List<ComponentInfo>();
            }
            return precedence.Hiddenlist.Select(component => Analyze(component, inventory)).Where(info => info != null).ToList();
        }

        private ComponentInfo Analyze(SoftwareComponent component, ScanInventory inventory)
        {
            string systemId = inventory.GetSystemInfo()?.SystemID.ToString("X4");
            List<Brand> brands = component.SupportedSystems?.Brands;
            if (brands != null && brands.Count > 0
                && !brands.Any(brand => brand.Models.Any(model => string.Equals(model.SystemID, systemId, StringComparison.OrdinalIgnoreCase))))
            {
                return null;
            }

            List<ComponentDevice> devices = component.SupportedDevices?.Devices ?? new List<ComponentDevice>();
            InvColDevice matchedDevice = null;
            if (devices.Count > 0)
            {
                matchedDevice = inventory.GetSystemDevices().FirstOrDefault(device => devices.Any(supported => Matches(supported, device)));
                if (matchedDevice == null)
                {
                    return null;
                }
            }

            InvColApplication installed = matchedDevice?.DeviceApplications
                .OrderByDescending(application => string.Equals(application.ComponentType, component.ComponentType?.Value, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
            if (!string.IsNullOrEmpty(installed?.Version))
            {
                VersionCompareResult result = Versioning.VersionCompare(component.VendorVersion, installed.Version);
                if (result == VersionCompareResult.VersionLess || result == VersionCompareResult.VersionError)
                {
                    return null;
                }
                component.InventoryVersion = installed.Version;
                component.IsInstalled = result == VersionCompareResult.VersionEqual;
            }
            component.MatchedIcComponentId = matchedDevice?.ComponentID;

            return new ComponentInfo(component, matchedDevice == null ? SystemApplicabilityType.System : SystemApplicabilityType.Device)
            {
                IsIsvLocked = _IgnoredComponentIds.Contains(component.Identifier, StringComparer.OrdinalIgnoreCase)
            };
        }

        private static bool Matches(ComponentDevice supported, InvColDevice device)
        {
            if (!string.IsNullOrEmpty(supported.ComponentID) && string.Equals(supported.ComponentID, device.ComponentID, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return supported.PCI.Any(pci =>
                !string.IsNullOrEmpty(pci.VendorID) && string.Equals(pci.VendorID, device.VendorID, StringComparison.OrdinalIgnoreCase)
                && string.Equals(pci.DeviceID, device.DeviceID, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(pci.SubVendorID) || pci.SubVendorID == "*" || string.Equals(pci.SubVendorID, device.SubVendorID, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(pci.SubDeviceID) || pci.SubDeviceID == "*" || string.Equals(pci.SubDeviceID, device.SubDeviceID, StringComparison.OrdinalIgnoreCase)));
        }

        private bool IsPastInstallDelay(SoftwareComponent component, DateTime now)
        {
            return _InstallDelayInDays <= 0
                || !DateTime.TryParse(component.ReleaseDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime released)
                || released.AddDays(_InstallDelayInDays) <= now;
        }

        private ScanInventory LoadInventory()
        {
            try
            {
                return new ScanInventory(File.ReadAllText(_InventoryFilePath));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is InvalidOperationException)
            {
                _Logger.Warn("Unable to read the inventory " + _InventoryFilePath, ex);
                _Results.AddDiagnosticMessage("Unable to read the inventory: " + ex.Message);
                return null;
            }
        }

        private DupCatalogManifest LoadCatalog()
        {
            if (_CatalogType != ClientCatalogType.Isv && _SelectedCatalog?.Manifest != null)
            {
                return _SelectedCatalog.Manifest;
            }
            string path = _CatalogType == ClientCatalogType.Isv ? _IsvCatalogFilePath : _PdkCatalogFilePath;
            DupCatalogManifest catalog = string.IsNullOrEmpty(path) ? null : CatalogInfo.LoadCatalogFile(path, string.Empty, _CatalogType);
            if (catalog == null)
            {
                _Results.AddFailedCatalog(path);
                _Results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogOpenFail);
            }
            return catalog;
        }

        private PrecedenceCatalogManifest LoadPrecedenceCatalog()
        {
            if (string.IsNullOrEmpty(_PrecedenceCatalogFilePath) || !File.Exists(_PrecedenceCatalogFilePath))
            {
                return null;
            }
            try
            {
                using (XmlReader reader = XmlReader.Create(_PrecedenceCatalogFilePath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    return (PrecedenceCatalogManifest)new XmlSerializer(typeof(PrecedenceCatalogManifest)).Deserialize(reader);
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException || ex is IOException)
            {
                _Logger.Warn("Unable to read the precedence catalog " + _PrecedenceCatalogFilePath, ex);
                _Results.AddDiagnosticMessage("Unable to read the precedence catalog: " + ex.Message);
                return null;
            }
        }
    }
}
