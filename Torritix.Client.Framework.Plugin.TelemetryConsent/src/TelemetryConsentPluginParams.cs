/*
 * Builds the plugin's dependencies from an IAgent: a log, the registry helper, a file system
 * watcher wrapper, the shared file system, a session-to-SID lookup and a lazy preference plugin
 * lookup. The log is created first because the helper and the wrapper both need it. Building the
 * helper already starts a registry watcher.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Security;
using BELVEDOR.Manager.Interfaces;
using System;

namespace BELVEDOR.TelemetryConsentPlugin
{
    internal class TelemetryConsentPluginParams : ITelemetryConsentPluginParams
    {
        /// <summary>
        /// Cache for the preference plugin, filled by the first lookup that finds one.
        /// </summary>
        private IPreference _preferencePlugin = null;
        public Func<IPreference> GetPreferencePluginFunc { get; }
        public Func<uint, string> GetSidForSessionIdFunc { get; }
        public ITelemetryConsentPluginRegistryHelper RegistryHelper { get; }
        public IFileSystemWatcherWrapper FileSystemWatcherWrapper { get; }
        public IFilesystem FileSystem { get; }
        public ILog Log { get; }

        public TelemetryConsentPluginParams(IAgent agent)
        {
            Log = agent.CreateLog(TelemetryConsentPlugin.LogId, typeof(TelemetryConsentPlugin));
            RegistryHelper = new TelemetryConsentPluginRegistryHelper(Log);
            FileSystemWatcherWrapper = new FileSystemWatcherWrapper(Log);
            FileSystem = Filesystem.Instance;
            GetSidForSessionIdFunc = LogonUtil.GetSidForSessionId;
            GetPreferencePluginFunc = () =>
            {
                // A null result is not cached, whether the plugin is missing or is not an
                // IPreference, so every later call searches again until one is found.
                if (_preferencePlugin != null)
                {
                    return _preferencePlugin;
                }
                _preferencePlugin = agent.PluginManager.FindPluginByType(typeof(IPreference)) as IPreference;
                return this._preferencePlugin;
            };
        }
    }
}
