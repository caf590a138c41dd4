using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Torritix.UUE.UICommon.Base
{
    /// <summary>
    /// The process-wide register of the plugins' service containers: each plugin adds its own (under its id where it
    /// gives one), and the shared notification and annunciator containers are built once and read back by every plugin.
    /// </summary>
    public static class IocContainer
    {
        private static readonly ConcurrentDictionary<string, Ioc> _containers = new();
        private static Ioc _titanNotificationDependencies;
        private static Ioc _annunciatorDependencies;

        public static void AddIoC(this Ioc ioc) => AddIoC(ioc, ioc.GetHashCode().ToString());

        public static void AddIoC(this Ioc ioc, string pluginId) => _containers[pluginId] = ioc;

        public static Ioc GetIoC(string pluginId) => _containers.TryGetValue(pluginId, out var ioc) ? ioc : null;

        /// <summary>
        /// The service <typeparamref name="T"/> from the first added container that registers it (a view resolves its
        /// view model by its interface); null when none does.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            foreach (var ioc in _containers.Values)
            {
                if (ioc.GetService<T>() is T service)
                {
                    return service;
                }
            }

            return null;
        }

        public static void AddTitanNotificationDependencies(Ioc ioc) => _titanNotificationDependencies ??= ioc;

        public static Ioc GetTitanNotificationDependencies() => _titanNotificationDependencies;

        public static void AddAnnunciatorDependencies(Ioc ioc) => _annunciatorDependencies ??= ioc;

        public static Ioc GetAnnunciatorDependencies() => _annunciatorDependencies;
    }
}
