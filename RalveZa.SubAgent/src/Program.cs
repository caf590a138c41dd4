/*
 * Runs a background agent process that stays up until its agent reports it has stopped. Main
 * allows only one running instance. It then builds a Program, which configures a unified agent
 * with plugin search patterns and the ids of plugins to publish. RunAsync waits for setup, logs
 * hardware identity through WMI, rejects unsupported hardware, creates the agent environment and
 * starts the agent thread, then blocks on _SubAgentClosed until the agent reports Stopped or setup
 * fails. A stop request arrives as a single GUID argument, either at launch or through the
 * single-instance object's ArgumentsReady event, or as a shutdown console signal. Each stop path
 * calls Stop, which halts the agent thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SERVICE_TRIGGER = Torritix.Enterprise.Client.Framework.Link.ServiceTriggerConfig;
using Torritix.Obviria.FrameworkCore.Shell;
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.Logger;
using ILog = Torritix.Obviria.Logger.ILog;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Link;
using RalveZa.Environment;
using Torritix.UnifiedAgent.Common;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using RalveZa.Endpoint;
using System.Diagnostics;
using Microsoft.Diagnostics.Runtime;
using System.Text.RegularExpressions;
using LorveVan;

namespace RalveZa.SubAgent
{
    /// <summary>
    /// Wraps the Windows console control API so RunAsync can register CtrlHandler while the agent
    /// runs and remove it after the process is released.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class NativeApi
    {
        /// <summary>
        /// Certain window messages that the system sends to message hidden windows (such as the CTRL+C signal)
        /// </summary>
        internal enum CtrlType
        {
            /// <summary>
            /// CTRL+C signal
            /// </summary>
            CTRL_C_EVENT = 0,
            /// <summary>
            /// CTRL+BREAK signal
            /// </summary>
            CTRL_BREAK_EVENT = 1,
            /// <summary>
            /// sent when the console window is closed (via the close button, the clipboard, or by ending the task from Task Manager).
            /// </summary>
            CTRL_CLOSE_EVENT = 2,
            /// <summary>
            /// User is probably logging off
            /// </summary>
            CTRL_LOGOFF_EVENT = 5,
            /// <summary>
            /// Windows is shutting down.
            /// </summary>
            CTRL_SHUTDOWN_EVENT = 6
        }

        /// <summary>
        /// Handler function called when there are CTRL messages.
        /// </summary>
        /// <param name="type">Type of message.</param>
        /// <returns>True if the message was handled; otherwise, false.</returns>
        internal delegate bool HandlerRoutine(CtrlType type);

        /// <summary>
        /// Sets the console control handler.
        /// </summary>
        /// <param name="handler">Handler function pointer.</param>
        /// <param name="add">If true, adds one; false, removes one.</param>
        /// <returns>True if the function succeeds; false, otherwise.  To get extended error information, call GetLastError.</returns>
        [DllImport("Kernel32")]
        internal static extern bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add);
    }

    /// <summary>
    /// Owns the agent and its environment for the process lifetime. Main creates one instance
    /// inside a using block, so Dispose runs only after RunAsync has returned.
    /// </summary>
    internal sealed class Program : IDisposable
    {
        /// <summary>
        /// Product name
        /// </summary>
        public static readonly string ProductName = "RalveZa";

        /// <summary>
        /// Service name
        /// </summary>
        public static readonly string ServiceName = SERVICE_TRIGGER.ServiceName;

        /// <summary>
        /// Shared by the static Main and ShowAliveModules as well as instance code, so it is
        /// static.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Unified agent (DCF) id for self and user process
        /// </summary>
        private static readonly Guid AGENT_ID = new("AD8A71DD-FBAB-4AD3-BFFB-93A8221223B4");

        /// <summary>
        /// Unified agent (DCF) mutex. Process not exit if value is not public. Not shared between process 
        /// </summary>
        private static readonly Guid USER_PROCESS_MUTEX_ID = new("1AE7F0B6-6C7D-437F-92E8-925DC676AAF3");

        /// <summary>
        /// Single instance mutex. Process not started if value is not public. Shared between process instances
        /// </summary>
        private static readonly Guid SINGLE_INSTANCE_MUTEX_ID = new("9799A070-C84D-4985-822E-2F5A403D0398");

        /// <summary>
        /// Process not started if value is not public. Shared between process instances
        /// </summary>
        private static readonly Guid SESSION_AWARE_ID = new("43A5031D-8F09-435D-BA41-C4BD6BABD7CB");

        /// <summary>
        /// Stop event id
        /// </summary>
        private static readonly Guid STOP_ID = new("A46BC4DB-6586-410D-8F81-07F06C7BFD94");

        /// <summary>
        /// Adapter plugin ID
        /// </summary>
        private static readonly Guid ADAPTER_PLUGIN_ID = new("{183DD02B-285C-4693-BE3E-245F43023353}");

        /// <summary>
        /// ClientAnnunciator plugin ID
        /// </summary>
        private static readonly Guid CLIENT_ANNUNCIATOR_PLUGIN_ID = new("{6FF5E014-F7DE-4B5E-9786-2B01F5BF419A}");

        /// <summary>
        /// DTPSubscriptionBridge plugin ID.
        /// </summary>
        private static readonly Guid DTP_SUBSCRIPTION_BRIDGE_PLUGIN_ID = new("{D4CD6BC9-2874-4FC2-BAA0-0B0C1282697D}");

        /// <summary>
        /// Used both as a segment of the registry key that holds the data folder name and as the
        /// company value passed to the agent configuration.
        /// </summary>
        private static readonly string COMPANY_NAME = "Torritix";

        /// <summary>
        /// Upper bound on the count of failed LogBIOSInfo retries in RunAsync. Once the count
        /// passes it, startup continues without the hardware details.
        /// </summary>
        private static readonly int WMI_RETRY_COUNT = 12; // Must be within 1 min

        /// <summary>
        /// Pause between LogBIOSInfo retries, five seconds.
        /// </summary>
        private static readonly TimeSpan WMI_RETRY_INTERVAL = new(0, 0, 0, 5);

        /// <summary>
        /// Created and initialized in the constructor; RunAsync later calls CreateAsync on it with
        /// the agent, and Dispose releases it before the agent.
        /// </summary>
        private readonly AgentEnvironment _AgentEnvironment;
        private readonly Torritix.Client.Framework.Agent.Agent _Agent;
        /// <summary>
        /// Auto-reset event that releases RunAsync. It is set either by the Stopped notification or
        /// by the setup failure path.
        /// </summary>
        private readonly AutoResetEvent _SubAgentClosed = new(false);

        /// <summary>
        /// Any exception is written to Trace before rethrowing, so a construction failure still
        /// leaves a trace when logging is not yet usable. Main then catches it.
        /// </summary>
        private Program()
        {
            try
            {
                _AgentEnvironment = new(RalveZaCommandRouterId.System);
                _AgentEnvironment.Initialize(ProductName);

                // The registry value supplies the folder name placed between the common
                // application data folder and the product name; string.Empty is passed as the
                // fallback value.
                var dataFolderName = Registry.GetValue($@"HKEY_LOCAL_MACHINE\SOFTWARE\{COMPANY_NAME}\{ProductName}\DataFolderName", string.Empty).ToString();
                string agentDataDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), dataFolderName, ProductName);
                // Plugins are located by the wildcard patterns, which are relative paths or file
                // masks, and checked against the trusted validation schema. The three listed
                // plugin ids are handed to the agent as the ones to publish.
                UnifiedAgentConfigWindows agentConfig = new(COMPANY_NAME, AGENT_ID, USER_PROCESS_MUTEX_ID)
                {
                    ProductName = ProductName,
                    AgentDataDirectory = agentDataDirectory,
                    LogRootFolder = agentDataDirectory,
                    ProductVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    ServiceName = ServiceName,
                    PluginWildcards = new string[]
                    {
                        "Plugins/Bootstrap/Torritix.RENLABEX.PlatinumClient.dll",
                        "Torritix.Client.Framework.Plugin.*.dll",
                        "Torritix.UnifiedAgent.*.dll",
                        "Plugins/Bootstrap/Torritix.*.Plugin.*.dll"
                    },
                    PluginValidationSchema = PluginValidationSchema.Trusted,
                    FailureRecoveryAction = FailureAction.RestartSessionProcesses,
                    PluginsToPublish = new List<Guid>
                    {
                        ADAPTER_PLUGIN_ID,
                        CLIENT_ANNUNCIATOR_PLUGIN_ID,
                        DTP_SUBSCRIPTION_BRIDGE_PLUGIN_ID,
                    },
                };

                _Agent = new(agentConfig);
                // Subscribing here, before RunAsync starts the agent thread, means the Stopping
                // and Stopped notifications cannot be missed.
                _Agent.AgentNotificationsEventHandler += AgentNotificationsEventHandler;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Agent exception: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Reacts to only two notifications and logs every one. Stopping starts the priority
        /// teardown, and Stopped releases the wait in RunAsync so the process can finish.
        /// </summary>
        private void AgentNotificationsEventHandler(object? sender, AgentNotification e)
        {
            _Logger.Info($"{nameof(AgentNotificationsEventHandler)} type: {e}");

            switch (e)
            {
                case AgentNotification.Stopping:
                    StopPriorityPlugins();
                    break;

                case AgentNotification.Stopped:
                    _SubAgentClosed.Set();
                    break;
            }
        }

        /// <summary>
        /// Runs the collaboration environment teardown on a thread-pool task, so the notification
        /// callback returns at once instead of waiting for it. Failures are logged, not rethrown,
        /// because nothing observes the task.
        /// </summary>
        private void StopPriorityPlugins()
        {
            Task.Run(() =>
            {
                try
                {
                    _Logger.Info(nameof(StopPriorityPlugins));
                    CollaborationTouchpadEnvironment.UnInit();
                }
                catch (Exception ex)
                {
                    _Logger.Error($"{nameof(StopPriorityPlugins)} failed.", ex);
                }
            });
        }

        /// <summary>
        /// The order is environment first, then a scan of threads still running in plugin code,
        /// then the agent itself, so the scan sees whatever plugin threads outlived the environment
        /// teardown.
        /// </summary>
        public void Dispose()
        {
            _AgentEnvironment?.Dispose();
            ShowAliveModules();
            _Agent?.Dispose();
        }

        /// <summary>
        /// Accepts exactly one argument that parses as a GUID equal to STOP_ID. Any other argument
        /// count or value is ignored.
        /// </summary>
        private void ProcessArguments(string[] args)
        {
            if (args.Length == 1 && Guid.TryParse(args[0], out Guid id) && (STOP_ID == id))
            {
                Stop();
            }
        }

        static async Task<int> Main(string[] args)
        {
            try
            {
                // The first id names the single-instance mutex and the second is passed as the
                // session-aware id. Startup decides from these whether this process continues.
                SingleInstance instance = new(SINGLE_INSTANCE_MUTEX_ID.ToString(), SESSION_AWARE_ID.ToString());

                StartupResult result = instance.Startup(args);
                if (result == StartupResult.ContinueStartup)
                {
                    // A first instance launched only to deliver the stop GUID has nothing to stop,
                    // so it logs a warning and exits with 0 instead of starting the agent.
                    if (args.Length == 1 && Guid.TryParse(args[0], out Guid id) && (STOP_ID == id))
                    {
                        _Logger.Warn("First application instance is started with the stop request");
                    }
                    else
                    {
                        using Program program = new();
                        // Later argument sets reported by the single-instance object are routed
                        // through the same stop check as the launch arguments.
                        instance.ArgumentsReady += (object? sender, ArgumentsReadyEventArgs e) => program.ProcessArguments(e.Arguments.ToArray());
                        program.ProcessArguments(args);
                        return await program.RunAsync();
                    }
                }
                else
                {
                    _Logger.Info($"Single instance startup result: {result}");
                }
            }
            catch (Exception ex)
            {
                // Setup failures reach here after the collaboration environment may have been
                // partly set up, so it is uninitialized before the fatal log. Main still returns
                // 0.
                CollaborationTouchpadEnvironment.UnInit();
                _Logger.Fatal("Starting SubAgent failed", ex);
            }

            return 0;
        }

        private async Task<int> RunAsync()
        {
            // Kept in a local that is used again after the wait, so the delegate stays reachable
            // while native code holds a pointer to it. Otherwise it could be collected before the
            // handler is removed.
            NativeApi.HandlerRoutine ctrlHandler = new(CtrlHandler);

            try
            {
                _Logger.Info("###################################### SubAgent starting #######################################");

                ConfigurationManager.ConfigureSettingsFile();

                // Steps run in a fixed order: the settings file is configured, setup is awaited,
                // hardware is logged, and only then is ConfigurationManager initialized and the
                // hardware check run.
                OobeCheck.WaitForOobeToComplete();

                int count = 0;
                // Retries while WMI reports missing manufacturer or family or throws. Each failure
                // sleeps five seconds and increments count, and the loop breaks with an error once
                // count exceeds WMI_RETRY_COUNT.
                while (!LogBIOSInfo())
                {
                    Thread.Sleep(WMI_RETRY_INTERVAL);
                    count++;

                    if (count > WMI_RETRY_COUNT)
                    {
                        _Logger.Error("LogBIOSInfo failed");
                        break;
                    }

                    _Logger.Warn($"LogBIOSInfo failed, retry {count}");
                }

                ConfigurationManager.Initialize();

                // Throwing here goes to the catch below, which sets _SubAgentClosed and calls
                // Stop, so WaitOne returns at once and the process ends.
                if (!HardwareCheck.IsSupportRalveZa())
                {
                    _Logger.Fatal("Unsupported system");
                    throw new NotSupportedException("The system is not support RalveZa.");
                }

                Assembly assembly = Assembly.GetExecutingAssembly();
                AssemblyInformationalVersionAttribute? attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();

                _Logger.Info("Product: " + ConfigurationManager.ProductId);
                _Logger.Info($"RalveZa Version: {assembly.GetName().Version}");
                _Logger.Info("AssemblyInformational: " + attribute?.InformationalVersion);

                // Environment creation is started before the agent thread and awaited only after
                // the console handler is registered, so both run concurrently.
                Task environmentCreated = _AgentEnvironment.CreateAsync(_Agent);

                _Agent.StartThread();

                NativeApi.SetConsoleCtrlHandler(ctrlHandler, true);

                await environmentCreated;

                _Logger.Info("###################################### SubAgent started ########################################");
            }
            catch (Exception ex)
            {
                _Logger.Fatal($"Environment initialization error. " + ex.Message, ex);
                // Setting the event before Stop means the wait below cannot block even when the
                // agent thread never started.
                _SubAgentClosed.Set();
                Stop();
            }

            // Blocks until _SubAgentClosed is set, normally by the Stopped notification after Stop
            // or a shutdown signal.
            _SubAgentClosed.WaitOne();

            NativeApi.SetConsoleCtrlHandler(ctrlHandler, false);
            _Logger.Info("###################################### SubAgent stopped ########################################");

            return 0;
        }

        /// <summary>
        /// Returns true only when WMI yields a non-empty manufacturer and family. A blank serial
        /// number only produces a warning. Single throws unless exactly one BIOS or computer-system
        /// instance comes back, and any exception is caught and reported as false so the caller
        /// retries.
        /// </summary>
        private bool LogBIOSInfo()
        {
            try
            {
                using (Win32_BIOS biosInstance = Win32_BIOS.GetInstances(new[] { "SerialNumber" }).Cast<Win32_BIOS>().Single())
                {
                    var serviceTag = biosInstance.SerialNumber;
                    if (string.IsNullOrWhiteSpace(serviceTag))
                    {
                        _Logger.Warn("Unexpected ServiceTag: " + serviceTag);
                    }
                    else
                    {
                        _Logger.Debug("ServiceTag: " + serviceTag);
                    }
                }

                using (Win32_ComputerSystem csInstance = Win32_ComputerSystem.GetInstances(new[] { "Model" }).Cast<Win32_ComputerSystem>().Single())
                { _Logger.Info("Model: " + csInstance.Model); }

                string systemManufacturer = string.Empty, systemFamily = string.Empty;
                string systemSKU = string.Empty;
                using var searcher = new ManagementObjectSearcher(@"ROOT\WMI", $"Select SystemManufacturer, SystemFamily, SystemSKU from MS_SystemInformation");
                using ManagementObjectCollection instances = searcher.Get();
                // Only the first MS_SystemInformation instance is read; the break stops the loop
                // after it.
                foreach (ManagementObject instance in instances.Cast<ManagementObject>())
                {
                    systemManufacturer = instance["SystemManufacturer"].ToString();
                    systemFamily = instance["SystemFamily"].ToString();
                    systemSKU = instance["SystemSKU"].ToString();
                    break;
                }


                _Logger.Info($"SystemManufacturer: " + systemManufacturer + ", SystemFamily: " + systemFamily + ", SystemSKU: " + systemSKU);
                if (string.IsNullOrEmpty(systemManufacturer) || string.IsNullOrEmpty(systemFamily))
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error("LogBIOSInfo Error. " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks IsThreadAlive first, so a repeated stop request after the thread has ended only
        /// logs.
        /// </summary>
        private void Stop()
        {
            _Logger.Info("###################################### SubAgent stopping #######################################");
            if (_Agent.IsThreadAlive)
            {
                _Agent.StopThread();
            }
        }

        /// <summary>
        /// Attaches to its own process and walks the stack of each live managed thread, skipping
        /// those with ManagedThreadId 0. A thread with a frame whose method name matches the plugin
        /// pattern has the plugin name logged once, because the break leaves that thread's frame
        /// loop. Errors are only logged.
        /// </summary>
        private static void ShowAliveModules()
        {
            try
            {
                using (DataTarget target = DataTarget.AttachToProcess(Process.GetCurrentProcess().Id, false))
                {
                    var clrversion = target.ClrVersions;
                    foreach (var c in clrversion[0].CreateRuntime().Threads)
                    {
                        if (!c.IsAlive || c.ManagedThreadId == 0) continue;
                        var frames = c.EnumerateStackTrace(false).ToList();
                        foreach (var frame in frames)
                        {
                            if (frame.Method != null)
                            {
                                var mname = frame.Method.ToString();
                                // In the pattern the dots are regex wildcards, so it matches any
                                // method string with the prefix, any text, then Plugin and one
                                // more character.
                                if (Regex.IsMatch(mname, "Torritix.*.Plugin."))
                                {
                                    string separationsymbol = "Plugin";
                                    // For a method string containing ...Plugin.Foo.Run, start
                                    // lands just past "Plugin." and end at the next dot, so the
                                    // extracted name is Foo.
                                    int start = mname.IndexOf(separationsymbol) + separationsymbol.Length + 1;
                                    int end = mname.IndexOf('.', start);
                                    var pname = frame.Method.ToString().Substring(start, end - start);
                                    _Logger.Info("Plugin " + pname + " is alive");
                                    _Logger.Debug("Plugin " + pname + " has alive thread in function " + mname);
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                _Logger.Error("ShowAliveModules Error", ex);
            }
        }

        /// <summary>
        /// Only a shutdown signal stops the agent. Returning true for every type tells Windows the
        /// signal is handled, so later handlers in the chain, including the default one that ends
        /// the process, are not called.
        /// </summary>
        private bool CtrlHandler(NativeApi.CtrlType type)
        {
            _Logger.Info($"CtrlHandler event: {type}");

            if (type == NativeApi.CtrlType.CTRL_SHUTDOWN_EVENT)
            {
                // Shutdown System
                Stop();
            }

            return true;
        }
    }
}
