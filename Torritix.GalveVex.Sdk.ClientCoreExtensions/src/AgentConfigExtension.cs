using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using System;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Torritix.GalveVex.Sdk.ClientCoreExtensions
{
    /// <summary>
    /// Windows only, because the event log API used here exists only on Windows.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class AgentConfigExtension
    {
        private const string EventSource = "DTP";

        /// <summary>
        /// Runs once, before the first use of any member, so the crash handler is hooked only after
        /// some agent helper has been called.
        /// </summary>
        static AgentConfigExtension()
        {
            // Creating an event source needs elevated rights; a failure here is traced and
            // swallowed so that a type initializer exception never stops the agent from running.
            try
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                if (!EventLog.SourceExists(EventSource))
                {
                    // Registration may not be visible at once, so writes right after creation can
                    // still fail; those failures are caught in WriteToEventLog.
                    EventLog.CreateEventSource(EventSource, "Application");
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Exception {e.Message} in {nameof(AgentConfigExtension)}");
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject may be any object, not only an Exception; anything else becomes null
            // and nothing is logged.
            WriteToEventLog(args.ExceptionObject as Exception);
        }

        private static void WriteToEventLog(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            // This runs while the process is crashing, so any logging failure is traced and never
            // rethrown.
            try
            {
                string logMessage = $"Exception: {ex.Message}\nStackTrace:\n{ex.StackTrace}";
                EventLog.WriteEntry(EventSource, logMessage, EventLogEntryType.Error);
                Trace.WriteLine(logMessage);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Exception {e.Message} in {nameof(WriteToEventLog)}");
            }
        }

        /// <summary>
        /// Runs the specified agent.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="args">Arguments to pass to the agent.</param>
        /// <param name="registerForShutdown">True if the agent should be configured to shutdown when the
        /// <c>C6A8D545-C650-4833-AEE1-354CD8F89116</c> event is triggered.</param>
        public static void RunAgent(this IAgentConfig config, string[] args, bool registerForShutdown)
        {
            // The agent is disposed when Run returns, whether it ends normally or throws.
            using var agent = new Agent(config);

            if (args != null)
            {
                // Null args are skipped, so the "args" value is never set rather than set to null.
                agent.DynamicValueSet("args", args);
            }

            // Registration must come before Run, since Run blocks until the agent stops.
            if (registerForShutdown)
            {
                agent.RegisterForShutdown();
            }

            agent.Run();
        }

        /// <summary>
        /// Runs the specified agent.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="args">Arguments to pass to the agent.</param>
        public static void RunAgent(this IAgentConfig config, string[] args)
        {
            config.RunAgent(args, false);
        }

        /// <summary>
        /// Runs the specified agent.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="registerForShutdown">True if the agent should be configured to shutdown when the
        /// <c>C6A8D545-C650-4833-AEE1-354CD8F89116</c> event is triggered.</param>
        public static void RunAgent(this IAgentConfig config, bool registerForShutdown)
        {
            config.RunAgent(null, registerForShutdown);
        }

        /// <summary>
        /// Runs the specified agent.
        /// </summary>
        /// <param name="config"></param>
        public static void RunAgent(this IAgentConfig config)
        {
            config.RunAgent(null, false);
        }
    }
}
