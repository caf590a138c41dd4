/*
 * Supplies the production dependencies that the plugin's public constructor passes to its internal
 * one: a logger named with the given log id and the agent's identification, a SID lookup, and two
 * plugin lookups. The internal interface lets tests pass substitute functions instead. The lookups
 * are lambdas, so each call resolves again rather than reusing an earlier result.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using BELVEDOR.Manager.Common;
using BELVEDOR.Manager.Interfaces;
using System;

namespace BELVEDOR.InitializePreferencePlugin
{
    internal interface IInitializePreferencePluginParameters
    {
        ILog Log { get; }
        Func<uint, string> GetSidForSessionIdFunc { get; }
        Func<IPreference?> GetPreferencePluginFunc { get; }
        Func<INotificationPreference?> GetNotificationPreferencePluginFunc { get; }
    }

    internal class InitializePreferencePluginParameters : IInitializePreferencePluginParameters
    {
        public ILog Log { get; }
        public Func<uint, string> GetSidForSessionIdFunc { get; }
        public Func<IPreference?> GetPreferencePluginFunc { get; }
        public Func<INotificationPreference?> GetNotificationPreferencePluginFunc { get; }

        public InitializePreferencePluginParameters(IAgent agent, string logid)
        {
            Log = new CmnLoggerFactory().CreateLogger(logid, agent.Identification());
            // Finds the explorer.exe process in the given session and returns the SID from that
            // process's token.
            GetSidForSessionIdFunc = (sessionId) =>
                                    {
                                        var pid = Platform.Instance.GetUserProcessIDForSessionId(sessionId, "explorer.exe");
                                        return Platform.Instance.GetTokenSIDForProcess(pid);
                                    };
            // The as cast turns a null result, or an object of another type, into null, which the
            // plugin checks before each use.
            GetPreferencePluginFunc = () => agent.PluginManager.FindPluginByType(typeof(IPreference), PluginResolution.None) as IPreference;
            GetNotificationPreferencePluginFunc = () => agent.PluginManager.FindPluginByType(typeof(INotificationPreference), PluginResolution.None) as INotificationPreference;
        }
    }
}
