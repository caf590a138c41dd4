using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// The Unified Agent host. It loads the program's own assembly and the assemblies beside it that match the
    /// config's plugin wildcards, creates each [Plugin] class with the constructor arguments it asks for, starts
    /// them by order group and requirement, publishes the interfaces of the plugins the config names, and on
    /// stop (Ctrl+C, SIGTERM or <see cref="StopAgent"/>) stops them in reverse order.
    /// On this machine it runs as a console process; the Windows-service settings of the config are kept for
    /// the service installation.
    /// </summary>
    public sealed class Agent : IAgent, IDisposable
    {
        private readonly AgentLogWriter _logWriter;
        private readonly ILog _log;
        private readonly PluginManager _pluginManager;
        private readonly ManualResetEventSlim _stopRequested = new ManualResetEventSlim(false);
        private readonly ConcurrentDictionary<string, EventHandler<EventManagerArgs>> _events = new ConcurrentDictionary<string, EventHandler<EventManagerArgs>>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, object> _dynamicValues = new ConcurrentDictionary<string, object>();
        private List<PluginEntry> _created = new List<PluginEntry>();
        private List<PluginEntry> _entries = new List<PluginEntry>();
        private Thread _thread;
        private bool _disposed;

        public Agent(IAgentConfig config)
        {
            AgentConfig = config ?? throw new ArgumentNullException(nameof(config));
            _logWriter = new AgentLogWriter(config);
            _log = CreateLogger("Agent", typeof(Agent));
            _pluginManager = new PluginManager(_log);
        }

        public IAgentConfig AgentConfig { get; }

        public IPluginManager PluginManager => _pluginManager;

        public bool IsThreadAlive => _thread?.IsAlive == true;

        /// <summary>
        /// Raised when the agent begins to stop its plugins and when it has stopped them.
        /// </summary>
        public event EventHandler<AgentNotification> AgentNotificationsEventHandler;

        public ILog CreateLogger(string logId, Type type) => new AgentLog(_logWriter, logId ?? type?.Name);

        public ILog CreateLog(string logId, Type type = null) => CreateLogger(logId, type);

        /// <summary>
        /// Starts the plugins and blocks until Ctrl+C, SIGTERM or <see cref="StopAgent"/>; the plugins are stopped
        /// when it returns.
        /// </summary>
        public void RunAndBlock()
        {
            using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnStopSignal);
            using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnStopSignal);
            Run();
        }

        /// <summary>
        /// Runs the agent on a thread of its own; <see cref="StopThread"/> stops it.
        /// </summary>
        public void StartThread()
        {
            _thread = new Thread(Run) { Name = "Agent" };
            _thread.Start();
        }

        public void StopThread()
        {
            StopAgent();
            _thread?.Join();
        }

        public void StopAgent()
        {
            _stopRequested.Set();
        }

        public void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler)
            => _events.AddOrUpdate(eventId, handler, (_, existing) => existing + handler);

        public void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler)
            => _events.AddOrUpdate(eventId, (EventHandler<EventManagerArgs>)null, (_, existing) => existing - handler);

        public void RaiseEvent(string eventId, object sender, EventManagerArgs args, bool synchronous = true)
        {
            if (!_events.TryGetValue(eventId, out EventHandler<EventManagerArgs> handler) || handler == null)
            {
                return;
            }

            if (synchronous)
            {
                handler(sender, args);
            }
            else
            {
                Task.Run(() => handler(sender, args));
            }
        }

        public void DynamicValueSet(string name, object value) => _dynamicValues[name] = value;

        /// <summary>
        /// Raises the session change event ({B1F1608F-D309-4190-BDC0-80EBF85FD4BD}) for a session switch of the
        /// agent's session; the switch reasons carry the WTS codes the event's type names.
        /// </summary>
        private void OnSessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
            => RaiseEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", this, new Interfaces.AgentEvents.SessionChangeEventArgs(
                new Interfaces.AgentEvents.SessionChangeInfo((Interfaces.AgentEvents.SessionChangeEventType)(int)e.Reason, System.Diagnostics.Process.GetCurrentProcess().SessionId)), false);

        private void OnStopSignal(PosixSignalContext context)
        {
            context.Cancel = true;
            _log.Info($"{context.Signal} received, stopping");
            StopAgent();
        }

        private void Run()
        {
            try
            {
                Start();
                _stopRequested.Wait();
            }
            finally
            {
                Stop();
            }
        }

        private void Start()
        {
            AgentInstance.Current = this;
            _log.Info($"Agent {AgentConfig.ProductName} {AgentConfig.ProductVersion} starting");

            List<PluginEntry> created = new List<PluginEntry>();
            foreach (Assembly assembly in LoadAssemblies())
            {
                foreach (Type type in GetTypes(assembly).Where(t => t.IsClass && !t.IsAbstract))
                {
                    PluginAttribute attribute = type.GetCustomAttribute<PluginAttribute>();
                    if (attribute == null || created.Any(e => e.Attribute.Id == attribute.Id))
                    {
                        continue;
                    }

                    object instance = Create(type);
                    if (instance != null)
                    {
                        created.Add(new PluginEntry(instance, attribute));
                        _log.Info($"Loaded plugin {attribute.Name} {attribute.Version} ({attribute.Id}) from {assembly.GetName().Name}");
                    }
                }
            }

            _created = created;
            RefuseMissingRequirements(created);
            _entries = Order(created.Where(e => !e.Refused).ToList());
            _pluginManager.SetEntries(created);

            foreach (PluginEntry entry in _entries)
            {
                PluginEntry failedRequirement = entry.Requires.Where(r => !r.AllowDynamicResolving)
                                                              .Select(r => FindEntry(created, r.Id))
                                                              .FirstOrDefault(e => !e.Started);
                if (failedRequirement != null)
                {
                    _log.Error($"Plugin {entry.Name} is not started: the plugin it requires, {failedRequirement.Name}, did not start");
                    continue;
                }

                if (entry.Instance is IAgentPlugin plugin && !plugin.GetAgentPluginInfo().PluginEnabled)
                {
                    _log.Info($"Plugin {entry.Name} is disabled and not started");
                    continue;
                }

                try
                {
                    (entry.Instance as IAgentPlugin)?.OnStartPlugin();
                    entry.Started = true;
                    _log.Info($"Started plugin {entry.Name}");
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"Plugin {entry.Name} failed to start");
                }
            }

            Publish();
            List<IFrameworkPlugin> started = _entries.Where(e => e.Started).Select(e => e.Instance).OfType<IFrameworkPlugin>().ToList();
            _pluginManager.RaisePluginsStarted(started);
            if (OperatingSystem.IsWindows())
            {
                Microsoft.Win32.SystemEvents.SessionSwitch += OnSessionSwitch;
            }

            _log.Info($"Agent started: {_entries.Count(e => e.Started)} of {created.Count} plugins running");
        }

        private void Stop()
        {
            _log.Info("Agent stopping");
            if (OperatingSystem.IsWindows())
            {
                Microsoft.Win32.SystemEvents.SessionSwitch -= OnSessionSwitch;
            }

            AgentNotificationsEventHandler?.Invoke(this, AgentNotification.Stopping);
            List<IFrameworkPlugin> stopped = new List<IFrameworkPlugin>();
            foreach (PluginEntry entry in Enumerable.Reverse(_entries).Where(e => e.Started))
            {
                try
                {
                    (entry.Instance as IAgentPlugin)?.OnStopPlugin();
                    _log.Info($"Stopped plugin {entry.Name}");
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"Plugin {entry.Name} failed to stop");
                }

                entry.Started = false;
                if (entry.Instance is IFrameworkPlugin plugin)
                {
                    stopped.Add(plugin);
                }
            }

            _pluginManager.RaisePluginsStopped(stopped);
            _log.Info("Agent stopped");
            AgentNotificationsEventHandler?.Invoke(this, AgentNotification.Stopped);
        }

        private IEnumerable<Assembly> LoadAssemblies()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                yield return entryAssembly;
            }

            string baseDirectory = AppContext.BaseDirectory;
            IEnumerable<string> files = (AgentConfig.PluginWildcards ?? Array.Empty<string>())
                .SelectMany(wildcard =>
                {
                    string folder = Path.Combine(baseDirectory, Path.GetDirectoryName(wildcard) ?? string.Empty);
                    return Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(wildcard)) : Array.Empty<string>();
                })
                .Distinct(StringComparer.OrdinalIgnoreCase);

            foreach (string file in files)
            {
                if (!IsValidlySigned(file))
                {
                    _log.Error($"{Path.GetFileName(file)} is not loaded: it is not signed with a valid certificate");
                    continue;
                }

                Assembly assembly = null;
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(a.GetName(), name))
                               ?? Assembly.LoadFrom(file);
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException)
                {
                    _log.Error(ex, $"{Path.GetFileName(file)} is not loaded");
                }

                if (assembly != null && assembly != entryAssembly)
                {
                    yield return assembly;
                }
            }
        }

        /// <summary>
        /// Authenticode needs Windows: there a plugin assembly must be signed with a certificate whose hash the
        /// config lists. Elsewhere the signature is not checked.
        /// </summary>
        private bool IsValidlySigned(string file)
        {
            byte[][] hashes = AgentConfig.ValidCertificateHashes;
            if (!OperatingSystem.IsWindows() || hashes == null || hashes.Length == 0)
            {
                return true;
            }

            try
            {
                byte[] hash = X509Certificate.CreateFromSignedFile(file).GetCertHash();
                return hashes.Any(h => h.AsSpan().SequenceEqual(hash));
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Creates a plugin with the public constructor whose arguments the agent can all give: the agent itself
        /// (as IAgent, ILogFactory ...), its plugin manager, or a parameter's default value.
        /// </summary>
        private object Create(Type type)
        {
            foreach (ConstructorInfo constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                object[] arguments = new object[parameters.Length];
                bool resolved = true;
                for (int i = 0; i < parameters.Length && resolved; i++)
                {
                    Type parameterType = parameters[i].ParameterType;
                    if (parameterType.IsInstanceOfType(this))
                    {
                        arguments[i] = this;
                    }
                    else if (parameterType.IsInstanceOfType(_pluginManager))
                    {
                        arguments[i] = _pluginManager;
                    }
                    else if (parameters[i].HasDefaultValue)
                    {
                        arguments[i] = parameters[i].DefaultValue;
                    }
                    else
                    {
                        resolved = false;
                    }
                }

                if (!resolved)
                {
                    continue;
                }

                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex)
                {
                    _log.Error(ex.InnerException ?? ex, $"Plugin {type.FullName} could not be created");
                    return null;
                }
            }

            _log.Error($"Plugin {type.FullName} is not created: the agent cannot give the arguments of any of its constructors");
            return null;
        }

        /// <summary>
        /// A plugin that requires a plugin that is not there (or is itself refused) is refused, unless it resolves
        /// that plugin dynamically.
        /// </summary>
        private void RefuseMissingRequirements(List<PluginEntry> entries)
        {
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (PluginEntry entry in entries.Where(e => !e.Refused))
                {
                    PluginRequires missing = entry.Requires.FirstOrDefault(r => !r.AllowDynamicResolving && FindEntry(entries, r.Id)?.Refused != false);
                    if (missing != null)
                    {
                        entry.Refused = true;
                        changed = true;
                        _log.Error($"Plugin {entry.Name} is not started: it requires plugin {missing.Id}, which is not loaded");
                    }
                }
            }
        }

        /// <summary>
        /// Start order: by order group, then discovery; a plugin always after the plugins it requires.
        /// </summary>
        private static List<PluginEntry> Order(List<PluginEntry> entries)
        {
            List<PluginEntry> ordered = new List<PluginEntry>();
            HashSet<PluginEntry> visiting = new HashSet<PluginEntry>();

            void Visit(PluginEntry entry)
            {
                if (ordered.Contains(entry) || !visiting.Add(entry))
                {
                    return;
                }

                foreach (PluginRequires requirement in entry.Requires)
                {
                    PluginEntry required = FindEntry(entries, requirement.Id);
                    if (required != null)
                    {
                        Visit(required);
                    }
                }

                ordered.Add(entry);
            }

            foreach (PluginEntry entry in entries.OrderBy(e => e.Attribute.OrderGroup).ThenBy(entries.IndexOf))
            {
                Visit(entry);
            }

            return ordered;
        }

        private static PluginEntry FindEntry(IEnumerable<PluginEntry> entries, string id)
            => Guid.TryParse(id, out Guid guid) ? entries.FirstOrDefault(e => e.Attribute.Id == guid) : null;

        /// <summary>
        /// The plugins the config names are published: their declared interfaces are what other processes of
        /// the product reach.
        /// </summary>
        private void Publish()
        {
            foreach (PluginEntry entry in _entries.Where(e => e.Started && AgentConfig.PluginsToPublish?.Contains(e.Attribute.Id) == true))
            {
                IEnumerable<string> interfaces = entry.Instance.GetType().GetCustomAttributes<PublishedInterfaceAttribute>()
                                                      .SelectMany(a => a.Interfaces).Select(i => i.Name);
                _log.Info($"Published plugin {entry.Name}: {string.Join(", ", interfaces)}");
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (IsThreadAlive)
            {
                StopThread();
            }

            foreach (IDisposable plugin in Enumerable.Reverse(_created).Select(e => e.Instance).OfType<IDisposable>())
            {
                try
                {
                    plugin.Dispose();
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"{plugin.GetType().Name} failed to dispose");
                }
            }

            if (ReferenceEquals(AgentInstance.Current, this))
            {
                AgentInstance.Current = null;
            }

            _logWriter.Dispose();
            _stopRequested.Dispose();
        }
    }
}
