using System;
using System.Collections.Generic;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Xunit;

namespace Update.Tests
{
    public class UpdateOperationsTests
    {
        [Fact]
        public void ApplicabilityCacheIsDirtyWhenEmptyExpiredOrItsCatalogOrConfigChanged()
        {
            ApplicabilityCache cache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);
            Assert.Same(cache, ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk));
            var config = new ApplicabilityCacheConfig { LegacyDcuConfig = new LegacyDcuConfig { CatalogType = ClientCatalogType.Pdk } };
            var catalog = new CatalogInfo { SourceCatalogPath = "catalog.cab", CatalogFileHash = new byte[] { 1 } };
            cache.ClearCache();
            Assert.True(cache.IsEmptyExpiredOrDirty(config, catalog));

            Assert.Throws<ArgumentNullException>(() => cache.SetData(config, new ApplicabilityCacheData(null, null, null, null, null, null)));
            cache.SetData(config, new ApplicabilityCacheData(new List<TorritixUpdatePackageInfo>(), null, null, null, null, null, "catalog.cab", new byte[] { 1 }));
            Assert.False(cache.IsEmptyExpiredOrDirty(config, catalog));
            Assert.True(cache.IsEmptyExpiredOrDirty(config, new CatalogInfo { SourceCatalogPath = "catalog.cab", CatalogFileHash = new byte[] { 2 } }));
            Assert.True(cache.IsEmptyExpiredOrDirty(new ApplicabilityCacheConfig { LegacyDcuConfig = new LegacyDcuConfig { CatalogType = ClientCatalogType.Isv } }, catalog));

            ServiceCfg.Applicability.CacheTimeoutPeriod = TimeSpan.Zero;
            cache.ResetExpirationTime();
            Assert.True(cache.IsEmptyExpiredOrDirty(config, catalog));
            ServiceCfg.Applicability.CacheTimeoutPeriod = TimeSpan.FromHours(1);
        }

        [Fact]
        public void InstallDelayIsGivenOnlyToClientsAssignedOne()
        {
            var stored = (int)ServiceCfg.Settings.InstallDelayInDays;
            try
            {
                ServiceCfg.Settings.InstallDelayInDays = 0;
                Assert.Equal(0, ApplicabilityConfig.GetCachingRelatedPdkUpdateConfig("Torritix Update", null, new LegacyDcuConfigParameters()).InstallDelayInDays);
                ServiceCfg.Settings.InstallDelayInDays = 20;
                Assert.Equal(20, ApplicabilityConfig.GetCachingRelatedPdkUpdateConfig("Torritix Update", null, new LegacyDcuConfigParameters()).InstallDelayInDays);
            }
            finally
            {
                ServiceCfg.Settings.InstallDelayInDays = stored;
            }
        }

        [Fact]
        public void SelfUpdatePackagesAreKeptUntilTheLastIsDeleted()
        {
            SelfUpdateDataOperations.Clear();
            SelfUpdateDataOperations.Update(new List<SelfUpdateInfo> { new SelfUpdateInfo { ReleaseId = "R1" } });
            SelfUpdateDataOperations.Update(new List<SelfUpdateInfo> { new SelfUpdateInfo { ReleaseId = "R2" } });
            Assert.Equal(2, SelfUpdateDataOperations.Get().SelfUpdatePackages.Count);

            SelfUpdateDataOperations.Delete("R1");
            Assert.Equal("R2", Assert.Single(SelfUpdateDataOperations.Get().SelfUpdatePackages).ReleaseId);
            SelfUpdateDataOperations.Delete("R2");
            Assert.True(SelfUpdateDataOperations.IsEmpty);
        }
    }
}
