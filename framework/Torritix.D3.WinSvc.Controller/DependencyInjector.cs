using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.ServerValidation;
using Torritix.D3.Repository;

namespace Torritix.D3.WinSvc.Controller
{
    /// <summary>
    /// The D3 MEF container: the host's services plus the plugin assemblies (Torritix.D3.WinSvc.Plugins.*.dll)
    /// beside this one.
    /// </summary>
    public static class DependencyInjector
    {
        public const string DatabaseFileName = "D3V2.sqlite";
        static CompositionContainer _container;

        public static void Initialize(ILog log)
        {
            var folder = Path.GetDirectoryName(typeof(DependencyInjector).Assembly.Location);
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(DependencyInjector).Assembly),
                new DirectoryCatalog(folder, "Torritix.D3.WinSvc.Plugins.*.dll"));
            var container = new CompositionContainer(catalog);
            var repository = new ClientDataRepository(Path.Combine(Core.Constants.File.D3Path, DatabaseFileName));
            repository.CreateDatabaseIfNotExist();
            container.ComposeExportedValue<IClientDataRepository>(repository);
            container.ComposeExportedValue(log);
            container.ComposeExportedValue<IRegistryHelper>(new RegistryHelper());
            container.ComposeExportedValue<IServiceTagHelper>(new ServiceTagHelper());
            container.ComposeExportedValue<IServerValidator>(new ServerValidator());
            container.ComposeExportedValue<INetworkInterfaceWrapper>(new NetworkInterfaceWrapper());
            container.ComposeExportedValue<ILaunchProcessAsUserHelper>(new LaunchProcessAsUserHelper());
            _container = container;
        }

        public static T GetDependency<T>() => (_container ?? throw new InvalidOperationException("DependencyInjector is not initialized")).GetExportedValue<T>();
    }
}
