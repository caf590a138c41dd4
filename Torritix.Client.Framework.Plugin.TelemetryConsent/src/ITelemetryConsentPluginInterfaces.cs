using System;
using System.IO;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.TelemetryConsentPlugin
{
    // The contracts of the telemetry consent plugin's helpers, as the helpers implement them.

    internal interface ITelemetryConsentPluginParams
    {
        Func<IPreference> GetPreferencePluginFunc { get; }
        Func<uint, string> GetSidForSessionIdFunc { get; }
        ITelemetryConsentPluginRegistryHelper RegistryHelper { get; }
        IFileSystemWatcherWrapper FileSystemWatcherWrapper { get; }
        IFilesystem FileSystem { get; }
        ILog Log { get; }
    }

    internal interface ITelemetryConsentPluginRegistryHelper : IDisposable
    {
        event EventHandler RegistryChangeDetected;
        bool GetConsentConfirmedRegistry();
        void UpdateTelemetryConsentRegistry(bool value);
        int? GetConsentOverrideRegistry();
        void RemoveRegistryKey(string subKeyPath, string element);
        void CreateRegistryWatcher(string pathToWatch);
    }

    internal interface IFileSystemWatcherWrapper : IDisposable
    {
        event FileSystemEventHandler Changed;
        event FileSystemEventHandler Created;
        event FileSystemEventHandler Deleted;
        event RenamedEventHandler Renamed;
        string Path { get; set; }
        bool EnableRaisingEvents { get; set; }
        NotifyFilters NotifyFilter { get; set; }
        bool IncludeSubdirectories { get; set; }
    }

    internal interface IRegistryWatcher : IDisposable
    {
        RegistryWatcher RegistryWatcher { get; set; }
        event EventHandler Changed;
        void Start();
    }
}
