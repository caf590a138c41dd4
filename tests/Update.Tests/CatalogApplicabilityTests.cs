using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Serialize.Linq.Extensions;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Verification;
using UpdateCatalogServer;
using Xunit;

namespace Update.Tests
{
    public class CatalogApplicabilityTests : IDisposable
    {
        private const string Sha = "0123456789ABCDEF0123456789ABCDEF0123456789ABCDEF0123456789ABCDEF";
        private readonly string _Folder = Directory.CreateTempSubdirectory().FullName;

        internal static string Component(string id, string release, string version, string devices, string system = "0A1B", string type = "DRVR") =>
            $@"<SoftwareComponent identifier=""{id}"" releaseID=""{release}"" path=""{release}.exe"" vendorVersion=""{version}"" releaseDate=""2020-01-01"" size=""10"">
<Name><Display>{release}</Display></Name><Description><Display>d</Display></Description>
<ComponentType value=""{type}""><Display>{type}</Display></ComponentType><Category value=""NI""><Display>Network</Display></Category>
<Criticality value=""Recommended""><Display>r</Display></Criticality><Cryptography><Hash algorithm=""SHA256"">{Sha}</Hash></Cryptography>
<SupportedDevices>{devices}</SupportedDevices><SupportedSystems><Brand><Model systemID=""{system}"" /></Brand></SupportedSystems></SoftwareComponent>";

        internal const string Inventory = @"<SVMInventory timeStamp=""2026-01-01T00:00:00""><OperatingSystem osArch=""x64"" /><System systemID=""0A1B"" />
<Device componentID=""100"" display=""NIC""><Application componentType=""DRVR"" version=""1.0"" /></Device>
<Device vendorID=""8086"" deviceID=""1234"" display=""GPU""><Application componentType=""DRVR"" version=""3.0"" /></Device></SVMInventory>";

        private string Write(string name, string xml)
        {
            File.WriteAllText(Path.Combine(_Folder, name), xml);
            return Path.Combine(_Folder, name);
        }

        [Fact]
        public void CatalogDownloadedFromTheServerIsReadIntoPdkCatalog()
        {
            Write("Catalog.xml", $@"<Manifest dateTime=""2026-01-01T00:00:00"">
<InventoryComponent inventoryCollectorType=""COMPACT"" path=""InvColPC.exe"" vendorVersion=""1.2.3"" size=""42""><Cryptography><Hash algorithm=""SHA256"">{Sha}</Hash></Cryptography></InventoryComponent>
{Component(Guid.NewGuid().ToString(), "R1", "2.0", @"<Device componentID=""100"" />")}</Manifest>");
            ServiceCfg.IsXMLEnabled = true;
            InventoryDomain.IsDefaultSourceLocationFromApi = false;
            using var server = new CatalogServer(_Folder, UpdatePathTests.FreePort());
            var results = new ExtendedApplicableUpdatesData();
            string source = new Uri(server.BaseUri, "Catalog.xml").ToString();

            var catalog = CatalogDomain.GetSystemCatalogInfo(results, "Update.Tests", null, CancellationToken.None, source, false, "0A1B", out PdkCatalog pdk);

            Assert.Equal(source, catalog.SourceCatalogPath);
            Assert.Equal("R1", Assert.Single(catalog.Manifest.SoftwareComponents).ReleaseID);
            Assert.Equal(new Version(1, 2, 3), pdk.Version);
            Assert.Equal("InvColPC.exe", pdk.InventoryAppPath);
            Assert.Equal(Sha, pdk.HashDictionary[HashType.SHA256]);
            Assert.Null(CatalogDomain.GetSystemCatalogInfo(results, "Update.Tests", null, CancellationToken.None, source, false, "0B00", out _));
            Assert.True(results.ScanAuxiliaryFlags.HasFlag(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoSecureSoftwareComponents));
        }

        [Fact]
        public void ApplicabilityMatchesCatalogToInventoryAndAppliesLocksFiltersAndHiddenList()
        {
            string locked = Guid.NewGuid().ToString();
            var config = new LegacyDcuConfig
            {
                InventoryFilePath = Write("Inventory.xml", Inventory),
                PdkCatalogFilePath = Write("Pdk.xml", "<Manifest>" +
                    Component(Guid.NewGuid().ToString(), "Newer", "1.1", @"<Device componentID=""100"" />") +
                    Component(Guid.NewGuid().ToString(), "Same", "1.0", @"<Device componentID=""100"" />") +
                    Component(Guid.NewGuid().ToString(), "Older", "2.0", @"<Device><PCIInfo vendorID=""8086"" deviceID=""1234"" /></Device>") +
                    Component(Guid.NewGuid().ToString(), "OtherSystem", "9.0", @"<Device componentID=""100"" />", "0B00") +
                    Component(locked, "Locked", "9.0", @"<Device componentID=""100"" />", type: "APAC") +
                    Component(Guid.NewGuid().ToString(), "Blocked", "9.0", @"<Device componentID=""100"" />") + "</Manifest>"),
                PrecedenceCatalogFilePath = Write("Precedence.xml", @"<PrecedenceCatalog><Blocklist><Item releaseID=""Blocked"" /></Blocklist><Hiddenlist>" +
                    Component(Guid.NewGuid().ToString(), "Hidden", "5.0", @"<Device><PCIInfo vendorID=""8086"" deviceID=""1234"" subVendorID=""*"" /></Device>") + "</Hiddenlist></PrecedenceCatalog>"),
                PrecedenceFlags = PrecedenceFlags.Blocklist | PrecedenceFlags.Hiddenlist,
                IgnoredComponentIds = new List<string> { locked },
                BaseLocationUri = new Uri("http://127.0.0.1/"),
                Results = new ExtendedApplicableUpdatesData()
            };

            List<TorritixUpdatePackageInfo> updates = Applicability.MapToTorritixUpdateComponentInfos(Applicability.GetPdkUpdates(config), config.BaseLocationUri, config);

            Assert.Equal(new[] { "Newer", "Locked" }, updates.Select(update => update.ReleaseId));
            Assert.Equal("Same", Assert.Single(config.Results.UpToDateUpdates).ReleaseId);
            Assert.Equal("Newer", Assert.Single(Applicability.RemoveIsvLocks(updates)).ReleaseId);
            Expression<Predicate<SoftwareComponentFilter>> apps = component => component.ComponentType == "APAC";
            Assert.Equal("Locked", Assert.Single(Applicability.ApplyFilter(updates, apps.ToExpressionNode())).ReleaseId);
            Assert.Equal("Hidden", Assert.Single(Applicability.GetHiddenUpdates(config)).ReleaseId);
        }

        [Fact]
        public void PluginDuplicatesKeepTheNewestOfferedVersion()
        {
            var plugin = Guid.NewGuid();
            var groups = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            var offered = new ComponentRequestInfo { RequestGroupList = groups.Take(2).Select(id => new ComponentRequestGroupInfo { UniqueID = id }).ToList() };
            var updates = groups.Select((id, i) => new TorritixUpdatePackageInfo { Identifier = id, ReleaseId = "P" + i, VendorVersion = (i + 1) + ".0", PluginId = plugin, Category = new Category(), ComponentType = new ComponentType() }).ToList();
            updates.Add(new TorritixUpdatePackageInfo { Identifier = groups[1], ReleaseId = "P1old", VendorVersion = "1.5", PluginId = plugin, Category = new Category(), ComponentType = new ComponentType() });

            var kept = Applicability.RemovePluginDuplicates(updates, new Dictionary<Guid, ComponentRequestInfo> { [plugin] = offered });

            Assert.Equal(new[] { "P0", "P1" }, kept.Select(update => update.ReleaseId));
        }

        public void Dispose()
        {
            ServiceCfg.IsXMLEnabled = false;
            Directory.Delete(_Folder, true);
        }
    }
}
