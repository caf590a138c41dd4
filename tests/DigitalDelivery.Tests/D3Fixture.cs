using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.ServerValidation;
using Torritix.D3.Repository;
using Torritix.D3.WinSvc.Controller;
using Torritix.D3.WinSvc.Plugins;
using Torritix.UnifiedAgent.Common;

namespace DigitalDelivery.Tests
{
    /// <summary>The D3 MEF host composed as DependencyInjector does, with a temp database and Windows seams set by the test.</summary>
    public sealed class D3Host
    {
        public ClientDataRepository Repository { get; }
        public Settings Registry { get; } = new Settings();
        public Network Network { get; } = new Network();
        public CompositionContainer Container { get; }
        public static ILog Log { get; } = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid()) { ProductName = "D3Tests", AgentDataDirectory = Path.GetTempPath() }).CreateLogger("D3", null);

        public D3Host(ClientDataRepository repository = null)
        {
            Repository = repository ?? new ClientDataRepository(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite"));
            Repository.CreateDatabaseIfNotExist();
            Container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(DependencyInjector).Assembly),
                new AssemblyCatalog(typeof(Torritix.D3.WinSvc.Plugins.SAPlugin.SAPlugin).Assembly),
                new AssemblyCatalog(typeof(Torritix.D3.WinSvc.Plugins.NotificationPlugin.NotificationPlugin).Assembly),
                new AssemblyCatalog(typeof(Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPlugin).Assembly)));
            Container.ComposeExportedValue<IClientDataRepository>(Repository);
            Container.ComposeExportedValue(Log);
            Container.ComposeExportedValue<IRegistryHelper>(Registry);
            Container.ComposeExportedValue<INetworkInterfaceWrapper>(Network);
            Container.ComposeExportedValue<IServiceTagHelper>(Network);
            Container.ComposeExportedValue<IServerValidator>(new ServerValidator());
        }

        public T Plugin<T>() where T : Plugin => (T)Container.GetExportedValues<Plugin>().Single(p => p is T);
    }

    public sealed class Settings : IRegistryHelper
    {
        public DateTime OobeDate = DateTime.UtcNow;
        public Dictionary<string, object> Values = new Dictionary<string, object>();
        public DateTime GetOobeCompleteDateInUtc() => OobeDate;
        public T GetSetting<T>(string name, T defaultValue) => Values.TryGetValue(name, out var v) ? (T)Convert.ChangeType(v, typeof(T)) : defaultValue;
        public void SaveSetting(string name, object value) => Values[name] = value;
        public void SaveSetting<T>(string name, T value) => Values[name] = value;
        public void DeleteSetting(string name) => Values.Remove(name);
        public bool SettingExists(string name) => Values.ContainsKey(name);
    }

    public sealed class Network : INetworkInterfaceWrapper, IServiceTagHelper
    {
        public bool Online = true, Metered;
        public bool IsInternetAvailable() => Online;
        public bool IsConnectionMetered() => Metered;
        public string ServiceTag = "TAG0001";
        public string GetServiceTag() => ServiceTag;
        public event EventHandler<DdaNetworkAvailabilityEventArgs> NetworkAvailabilityChanged;
    }
}
