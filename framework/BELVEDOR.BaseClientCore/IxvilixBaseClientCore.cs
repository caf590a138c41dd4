using System;
using System.Diagnostics;
using System.Windows;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Interfaces;

namespace BELVEDOR.BaseClientCore
{
    /// <summary>
    /// The WPF application of a BELVEDOR client, named by its unique guid. The client program supplies its console
    /// configuration and the form builder that makes its subsystems and form application.
    /// </summary>
    public abstract class IxvilixBaseClientCore : Application, IDisposable
    {
        protected IxvilixBaseClientCore(Guid clientUniqueGuid)
        {
            ClientUniqueGuid = clientUniqueGuid;
        }

        public Guid ClientUniqueGuid { get; }

        protected abstract IConsoleConfig GetConsoleConfig();

        protected abstract IFormBuilderBase CreateFormBuilder(IConsoleConfig config);

        /// <summary>
        /// A resource manager over this application's resources, for the caller to pick and commit the theme.
        /// </summary>
        protected virtual IResourceManager LoadResources() => new Torritix.Client.Framework.UX.WPF.ResourceManager.ResourceManager();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Writes to the Windows Application event log under the process name.
    /// </summary>
    public static class EventLogHelper
    {
        public static void WriteEventLog(string message, EventLogEntryType entryType)
        {
            using var eventLog = new EventLog("Application") { Source = Process.GetCurrentProcess().ProcessName };
            eventLog.WriteEntry(message, entryType);
        }
    }
}
