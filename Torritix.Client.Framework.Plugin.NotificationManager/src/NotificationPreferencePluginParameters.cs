using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Interfaces;
using Torritix.Client.Framework.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// Parameter class to hold constructor arguments of NotificationPreferencePlugin
    /// </summary>
    internal class NotificationPreferencePluginParameters : INotificationPreferencePluginParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPreferencePluginParameters" /> class.
        /// </summary>
        /// <param name="agent">The agent.</param>
        /// <param name="logId">The log identifier.</param>
        /// <exception cref="ArgumentNullException">agent</exception>
        public NotificationPreferencePluginParameters(IAgent agent, string logId)
        {
            // Only the agent is checked; the log factory cast below throws if the agent does not
            // implement ILogFactory.
            if (agent == null)
            {
                throw new ArgumentNullException(nameof(agent));
            }

            Log = ((ILogFactory)agent).CreateLogger(logId, typeof(NotificationPreferencePluginParameters));

            GetSidForSessionIdFunc = (sessionId) => { return LogonUtil.GetSidForSessionId(sessionId); };

            // Returns null when no IPreference plugin is registered; the preference plugin logs
            // that case and falls back to defaults.
            GetPreferencePluginFunc = () => { return agent.PluginManager.FindPluginByType(typeof(IPreference)) as IPreference; };

            // Always hands back the shared accessor, so the caller context is read from it at call
            // time, not captured here.
            GetCallerContextFunc = () => { return AsyncDataAccessor<ICallerContext>.Instance; };
        }

        /// <summary>Gets the log.</summary>
        public ILog Log { get; }

        /// <summary>
        /// Function to get SID for the Session ID.
        /// </summary>
        public Func<uint, string> GetSidForSessionIdFunc { get; }

        /// <summary>
        /// Function to fetch the IPreference interface.
        /// </summary>
        public Func<IPreference> GetPreferencePluginFunc { get; }

        /// <summary>
        /// Function to get caller context.
        /// </summary>
        public Func<IAsyncDataAccessor<ICallerContext>> GetCallerContextFunc { get; }
    }
}
