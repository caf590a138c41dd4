using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalveZa.DthProxy.Interfaces.DtpProxy;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Xunit;

namespace RalveZaPlugins.Tests
{
    [Collection("Agent")]
    public class DtpAdapterTests
    {
        private readonly AgentFixture _Fixture;

        public DtpAdapterTests(AgentFixture fixture)
        {
            _Fixture = fixture;
        }

        [Fact]
        public void PeriodicRequestsOfTwoAppsAreMergedToTheLongestEndAndShortestIntervalAndPersisted()
        {
            IDtpAdapter adapter = _Fixture.Get<IDtpAdapter>();
            Guid appA = Guid.NewGuid(), appB = Guid.NewGuid();
            var types = new List<Type> { typeof(Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.CpuDynamicData) };
            Assert.True(adapter.RequestPeriodicCollections(appA, types, TimeSpan.FromMinutes(10), 60));
            Assert.True(adapter.RequestPeriodicCollections(appB, types, TimeSpan.FromMinutes(30), 20));

            var (type, interval, duration) = FakeDtpProxy.Started[^1];
            Assert.Equal(typeof(RalveZa.DthProxy.Interfaces.DtpProxy.CpuDynamicData), type);
            Assert.Equal(TimeSpan.FromSeconds(20), interval);
            Assert.InRange(duration, TimeSpan.FromMinutes(29), TimeSpan.FromMinutes(30));

            string cfg = ApplicationData.GetLocalPathName("DtpAdapter.cfg");
            Assert.True(SpinWait.SpinUntil(() => File.Exists(cfg), 10000));
            string records = File.ReadAllText(cfg);
            Assert.Contains(appA.ToString(), records);
            Assert.Contains(appB.ToString(), records);
        }

        [Fact]
        public void AServiceRequestEndingTooEarlyIsReplacedEvenWhenItSamplesFaster()
        {
            var proxyType = typeof(RalveZa.DthProxy.Interfaces.DtpProxy.MemoryDynamicInfo);
            int before = FakeDtpProxy.Started.Count;
            FakeDtpProxy.Existing[proxyType] = new PeriodicCollectionRequest { Interval = TimeSpan.FromSeconds(5), Expires = DateTimeOffset.Now.AddMinutes(5) };
            try
            {
                var types = new List<Type> { typeof(Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.MemoryDynamicInfo) };
                Assert.True(_Fixture.Get<IDtpAdapter>().RequestPeriodicCollections(Guid.NewGuid(), types, TimeSpan.FromMinutes(30), 30));

                Assert.Contains(FakeDtpProxy.Started.Skip(before), s => s.Item1 == proxyType && s.Item2 == TimeSpan.FromSeconds(30));
            }
            finally
            {
                FakeDtpProxy.Existing.Remove(proxyType);
            }
        }

        [Fact]
        public void CollectedProxyDataIsConvertedToTheContractTypes()
        {
            var items = _Fixture.Get<IDtpAdapter>().RetrievePeriodicCollectionData(typeof(Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.ThermalInfo), DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now);

            var thermal = Assert.IsType<Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.ThermalInfo>(Assert.Single(items).Value);
            Assert.Equal(Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.ThermalLocation.ThermalLocationVideo, thermal.Location);
            Assert.Equal(61, thermal.TemperatureInCelsius);
        }
    }

    /// <summary>
    /// A DTP proxy in place of 134's, recording the collection requests the adapter makes.
    /// </summary>
    [Plugin("{6A1D0C3E-2B7F-4E59-9C1A-0D7E5B3F4A21}", "FakeDtpProxy")]
    [PublishedInterface(typeof(IDtpProxy))]
    public class FakeDtpProxy : BaseAgentPlugin, IDtpProxy
    {
        public static readonly List<(Type, TimeSpan, TimeSpan)> Started = new();
        public static readonly Dictionary<Type, PeriodicCollectionRequest> Existing = new();

        public FakeDtpProxy(IAgent agent) : base(agent, "FakeDtpProxy")
        {
        }

        public Task<PeriodicCollectionRequest> StartPeriodicCollectionRequestAsync(Type datatypeType, string itemId, TimeSpan collectionInterval, TimeSpan requestDuration, CancellationToken cancellationToken)
        {
            lock (Started) Started.Add((datatypeType, collectionInterval, requestDuration));
            return Task.FromResult(new PeriodicCollectionRequest { Interval = collectionInterval, Duration = requestDuration });
        }

        public Task<TimeSpan> GetMinDataCollectionInterval(Type datatypeType) => Task.FromResult(TimeSpan.FromSeconds(5));
        public Task<List<PeriodicCollectionRequest>> RetrievePeriodicCollectionRequestAsync(Type datatypeType, string itemId, CancellationToken cancellationToken) => Task.FromResult(Existing.TryGetValue(datatypeType, out var request) ? new List<PeriodicCollectionRequest> { request } : new List<PeriodicCollectionRequest>());
        public Task CancelPeriodicCollectionRequestAsync(Type datatypeType, string itemId, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task<bool> IsDtpAvailable() => Task.FromResult(true);
        public Task<bool> IsDtpInitializedAsync() => Task.FromResult(true);
        public Task<List<RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem>> RetrieveClientDataAsync(Type datatypeType, string itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct) => Task.FromResult(new List<RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem>
        {
            new(toTime, "", new RalveZa.DthProxy.Interfaces.DtpProxy.ThermalInfo { Location = RalveZa.DthProxy.Interfaces.DtpProxy.ThermalLocation.ThermalLocationVideo, TemperatureInCelsius = 61 }),
        });
        public Task<List<RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem>> CollectDatatypeAsync(Type datatypeType, string itemId, CancellationToken ct) => throw new NotSupportedException();
        public Task<List<RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem>> RunCustomAnalysisAsync(Type datatypeType, string itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct) => throw new NotSupportedException();
        public Task<bool> SubscribeAsync(Type datatypeType, string itemId, CancellationToken ct) => Task.FromResult(false);
        public Task<bool> UnsubscribeAsync(Type datatypeType, string itemId, CancellationToken ct) => Task.FromResult(false);
        public Task<List<Type>> GetAnalyticsDependencies(Type datatypeType) => Task.FromResult(new List<Type>());
    }
}
