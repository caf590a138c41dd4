using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Obviria.Configuration;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace EnterpriseClientFramework.Tests
{
    public sealed class TestRouterId : CommandRouterId<TestRouterId>
    {
        private TestRouterId(Guid id) : base(id)
        {
        }

        public static TestRouterId New() => new TestRouterId(Guid.NewGuid());
    }

    public sealed class GraphicsSettings : Config<GraphicsSettings>
    {
        public static ConfigItem<int> Boost => Get(0, new SettingsMetadata("Boost", new[] { "0", "1", "2" }),
            new ConfigValidator<ConfigValue<int>>(typeof(SuccessChangeResult), value => (int)value > 2 ? SettingsChangeResult.Fail(FailCode.InvalidValue) : SettingsChangeResult.Success()));
    }

    [PluginInfo("5C0E3F7A-8D4B-4B8E-9A51-3F0C2E7D6A10", "GraphicsTestPlugin", Version = "1.0")]
    public sealed class GraphicsTestPlugin : Plugin<GraphicsTestPlugin>, IDiscreteGraphics
    {
        public static readonly List<string> Changes = new List<string>();
        private int _Level = 1;

        public GraphicsTestPlugin(IAgent agent) : base(agent)
        {
        }

        public bool Activated { get; private set; }

        protected override SettingsRequestHandler[] CreateSettingsHandler() => new SettingsRequestHandler[]
        {
            new StaticSettingsHandler<GraphicsSettings>(true),
            new ProxySettingsHandler(new[]
            {
                new ProxySettingsItem(new SettingsName("Level"), value => { _Level = Convert.ToInt32(value); return SettingsChangeResult.Success(); }, () => _Level, new SettingsMetadata("Level", new[] { "1", "2", "3" })),
                new ProxySettingsItem(new SettingsName("Vendor"), value => SettingsChangeResult.Success(), () => "none", new SettingsMetadata("Vendor", null, readOnly: true)),
            }),
        };

        protected override void OnActivate()
        {
            Activated = true;
            PluginSettings.ValueChanging += (_, e) =>
            {
                if (Convert.ToInt32(e.ValueTo) > 3)
                {
                    throw new ArgumentOutOfRangeException(nameof(e.ValueTo), "Level goes up to 3");
                }
            };
            PluginSettings.ValueChanged += (_, e) => Changes.Add($"{e.Name}: {e.ValueFrom} => {e.ValueTo}");
        }
    }

    [PluginInfo("6D1F4A8B-9E5C-4C9F-8B62-4A1D3F8E7B21", "SensorTestPlugin", Version = "1.0")]
    public sealed class SensorTestPlugin : Plugin<SensorTestPlugin>, IProximitySensor
    {
        public SensorTestPlugin(IAgent agent) : base(agent)
        {
        }

        public bool Stopped { get; private set; }

        public void SetOnboardingCompletionStatus(bool value) { }
        public SensorType GetSensorType() => default;
        public PlatformType GetPlatform() => PlatformType.TGL;
        public ServiceType GetService() => default;
        public SensorCategory GetSensorCategory() => default;
        public bool IsDPeMInstalled() => false;
        public string GetDPeMPath() => null;
        public bool IsODSnoozeEnabled() => false;
        public bool StartODSnooze() => true;
        public SystemInfo GetSystemInfo() => null;

        public async Task StopODSnooze()
        {
            await Task.Delay(100);
            Stopped = true;
        }
    }

    public class CommandRouterTests : IDisposable
    {
        private static readonly ClientInfo Client = new ClientInfo("Tests", new Version(1, 0));
        private readonly Torritix.Client.Framework.Agent.Agent _Agent;
        private readonly CommandRouterServer _Server;
        private readonly TestRouterId _Id = TestRouterId.New();

        public CommandRouterTests()
        {
            _Agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "EcfTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "EnterpriseClientFramework.Tests.dll" },
            });
            using var started = new ManualResetEventSlim();
            _Agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            _Agent.StartThread();
            Assert.True(started.Wait(10000));
            _Server = new CommandRouterServer(_Id, ServiceCommandRouter.For(_Agent));
            _Server.Start();
        }

        public void Dispose()
        {
            _Server.Dispose();
            _Agent.StopThread();
            _Agent.Dispose();
        }

        [Fact]
        public void ClientReadsAndSetsASettingOverThePipeAndThePluginHearsTheChange()
        {
            ISettings settings = new CommandRouterClient(_Id).Create<ISettings>(Client);

            Assert.Equal(1, settings.GetValue(new SettingsName("IDiscreteGraphics.Level")));
            Assert.IsType<SuccessChangeResult>(settings.SetValue(new SettingsName("IDiscreteGraphics.Level"), 2));

            SettingsItem item = settings.GetItem(new SettingsName("IDiscreteGraphics.Level"));
            Assert.Equal(2, item.Value.Invariant);
            Assert.Equal("Level", item.Metadata.FriendlyName);
            Assert.Contains(settings.GetItemList("IDiscreteGraphics.*"), listed => listed.Name.LastPart == "Vendor");
            Assert.True(GraphicsTestPlugin.Instance.Activated);
            Assert.Contains("IDiscreteGraphics.Level: 1 => 2", GraphicsTestPlugin.Changes);
        }

        [Fact]
        public void RejectedReadOnlyAndUnknownSettingsComeBackAsResults()
        {
            ISettings settings = new CommandRouterClient(_Id).Create<ISettings>(Client);

            var rejected = Assert.IsType<FailChangeResult>(settings.SetValue(new SettingsName("IDiscreteGraphics.Level"), 7));
            Assert.Equal(FailCode.ValidationFailed, rejected.FailCode);
            Assert.IsType<ReadOnlyChangeResult>(settings.SetValue(new SettingsName("IDiscreteGraphics.Vendor"), "other"));
            Assert.Equal(FailCode.SettingNotFound, Assert.IsType<FailResult>(settings.SetValue(new SettingsName("IDiscreteGraphics.Missing"), 1)).FailCode);
        }

        [Fact]
        public void ConfigItemSettingsAreSetThroughTheirValidator()
        {
            ISettings settings = new CommandRouterClient(_Id).Create<ISettings>(Client);

            Assert.IsType<SuccessChangeResult>(settings.SetValue(new SettingsName("IDiscreteGraphics.Boost"), "2"));
            Assert.Equal(FailCode.InvalidValue, Assert.IsType<FailChangeResult>(settings.SetValue(new SettingsName("IDiscreteGraphics.Boost"), "3")).FailCode);

            SettingsItem item = settings.GetItem(new SettingsName("IDiscreteGraphics.Boost"));
            Assert.Equal(2, item.Value.Invariant);
            Assert.Equal(new[] { "0", "1", "2" }, item.Metadata.SupportedValues);
        }

        [Fact]
        public void EnumsAndTasksComeBackAsTheContractDeclaresThem()
        {
            IProximitySensor sensor = new CommandRouterClient(_Id).Create<IProximitySensor>(Client);

            Assert.Equal(PlatformType.TGL, sensor.GetPlatform());
            Assert.True(sensor.StopODSnooze().Wait(5000));
            Assert.True(SensorTestPlugin.Instance.Stopped);
        }

        [Fact]
        public void CallToAContractWithoutARunningPluginFailsAtOnce()
        {
            IToast toast = new CommandRouterClient(_Id, AutoActivate.None).Create<IToast>(Client);
            Stopwatch watch = Stopwatch.StartNew();

            var error = Assert.Throws<CommandRouterException>(() => toast.GetList());

            Assert.Contains("IToast", error.Message);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
            Assert.Throws<TimeoutException>(() => new CommandRouterClient(TestRouterId.New()) { ConnectTimeout = TimeSpan.FromMilliseconds(200) }.Create<ISettings>(Client).GetItemList());
        }
    }
}
