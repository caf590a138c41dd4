using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Utilities;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Plugins.CommonPlatformServices.Utilities;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using CommonPlatformServicesInfo = Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces.CommonPlatformServicesInfo;

namespace Torritix.TechHub.Plugins.CommonPlatformServices;

/// <summary>
/// The Common Platform Services Plugin implementation
/// </summary>
/// <remarks>
/// The plugin implements the Torritix Client Framework Plugin interface while also making the TechHub feature interface,
/// via delegation approach.
/// </remarks>
[Plugin("{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}", "Common Platform Services Plugin", Version = "1.0.0.0", Description = "Provide access to physical system components")]
public class CommonPlatformServices : IAgentPlugin, IFrameworkPlugin, ICommonPlatformServices,
    IInitializationNotificationSupport
{
    //
    // Plugin details
    //
    private static readonly AgentPluginInfo AgentPluginInfo = new AgentPluginInfo
    {
        PluginName = Name,
        PluginGuid = CommonPlatformServicesInfo.Guid,
        PluginVersion = Version,
        PluginDescription = Description,
        PluginEnabled = true
    };

    /// <summary>
    /// These are constants, so the static AgentPluginInfo initializer above can use them. Changing
    /// any of them to static readonly would make that initializer read null, because it runs before
    /// fields declared after it.
    /// </summary>
    private const string Name = "Common Platform Services Plugin";
    private const string LogId = "CPS";
    private const string Version = "1.0.0.0";
    private const string Description = "Provide access to physical system components";

    private readonly IAgent _agent;
    private readonly IDtpLog _log;
    private readonly IA3Caller _wmiCaller;
    private readonly IA3Caller _swSmiCaller;
    private readonly IA3Caller _biosintfCaller;
    private readonly IDaciCaller _daciCaller;
    private readonly IMmioCaller _mmioCaller;
    private readonly IEcRamAccess _ecRamAccess;
    private readonly IOsApiCaller _osApiCaller;
    private readonly IMsrCaller _msrCaller;
    private readonly ICpuMmioCaller _cpuMmioCaller;
    private readonly IDataRetrieverMethodsSet _methodSets;
    private readonly InstanceProvider _batteryInstanceProvider;
    private readonly InstanceProvider _fanInstanceProvider;
    private readonly InstanceProvider _thermalInstanceProvider;
    private readonly InstanceProvider _paidInstanceProvider;
    private readonly InstanceProvider _chargerInstanceProvider;
    private readonly InstanceProvider _adaptorInstanceProvider;
    private readonly InstanceProvider _seepromInstanceProvider;
    private readonly InstanceProvider _lcdInstanceProvider;
    private readonly InstanceProvider _biosLogInstanceProvider;
    private readonly InstanceProvider _miscInstanceProvider;
    private readonly Dictionary<Type, InstanceProvider> _providerDictionary;
    private readonly Lazy<IIntelIpfClient> _ipfClient;

    /// <summary>
    /// Constructs the CommonPlatformServices.
    /// </summary>
    /// <param name="agent">The agent provides access to the Tech Hub Plugin host environment (if running inside the DCA)</param>
    public CommonPlatformServices(IAgent agent)
    {
        _agent = agent;
        _log = DtpLog.Create(LogId);

        _wmiCaller = new A3CallerWmi(_log);
        // The lambdas read SmiOccurred when an SMI is raised, not when they are attached, so
        // handlers added to this plugin after construction still receive the WMI and SW SMI
        // notifications. SafeInvoke is used instead of a direct invoke, and with no subscriber the
        // event field is null.
        _wmiCaller.SmiOccurred += (s, e) => SmiOccurred.SafeInvoke(s, e);
        _swSmiCaller = new A3CallerSwSmi(_log);
        _swSmiCaller.SmiOccurred += (s, e) => SmiOccurred.SafeInvoke(s, e);
        _biosintfCaller = new A3CallerBiosIntf(_log);
        _ecRamAccess = new EcRamAccess();
        _osApiCaller = new OsApiCaller();
        _msrCaller = new MsrCaller(_log);
        _cpuMmioCaller = new CpuMmioCaller(_log);
        // Both TAPP objects are created on first GetTapp request and then shared by every later
        // caller.
        _cpuMmioTapp = new Lazy<ICpuMmioTapp>(() => new CpuMmioTapp(_cpuMmioCaller));
        _msrTapp = new Lazy<IMsrTapp>(() => new MsrTapp(_msrCaller));
        // Lazy uses its default thread-safe mode, so only one client is built even under
        // concurrent first calls. The factory catches its own failure and returns null, and Lazy
        // caches that null, so a failed initialization is never retried for the life of the
        // plugin.
        _ipfClient = new Lazy<IIntelIpfClient>(() =>
        {
            try
            {
                return new IntelIpfClient(_log, "{}");
            }
            catch (Exception msg)
            {
                _log.Error($"Failed to initialize Intel IPF Client: {msg.Message}");
                return null;
            }
        });

        _mmioCaller = new MmioCaller(_log, true);
        _methodSets = new DataRetrieverMethodsSet
        {
            WmiCaller = _wmiCaller,
            SwSmiCaller = _swSmiCaller,
            EcRamAccessor = _ecRamAccess,
            OsApiCaller = _osApiCaller,
            EcMmioCaller = _mmioCaller,
            BiosIntfCaller = _biosintfCaller
        };

        // The architecture is read once. The battery and charger handler sets are fixed at
        // construction from this value, while CallDaci checks the architecture again on every
        // call.
        var osArch = OSArchitecture.GetOSArchitecture();

        // Building a LinkedList from the list keeps the list order, so the handler order written
        // in each Generate method is the order the provider receives.
        _batteryInstanceProvider =
            new InstanceProvider(new LinkedList<BaseDataRetrieveRequestHandler>(GenerateBatteryHandlers(osArch)), _log, true);
        _chargerInstanceProvider =
            new InstanceProvider(new LinkedList<BaseDataRetrieveRequestHandler>(GenerateChargerHandlers(osArch)), _log);
        _fanInstanceProvider =
            new InstanceProvider(new LinkedList<BaseDataRetrieveRequestHandler>(GenerateFanHandlers()), _log);
        _thermalInstanceProvider =
            new InstanceProvider(new LinkedList<BaseDataRetrieveRequestHandler>(GenerateThermalHandlers()), _log);
        _paidInstanceProvider =
            new InstanceProvider(new LinkedList<BaseDataRetrieveRequestHandler>(GeneratePaidHandlers()), _log);
        _adaptorInstanceProvider = new InstanceProvider(
            new LinkedList<BaseDataRetrieveRequestHandler>(GenerateAdapterHandlers()), _log);
        _seepromInstanceProvider = new InstanceProvider(
            new LinkedList<BaseDataRetrieveRequestHandler>(GenerateSeepromHandlers()), _log);
        _lcdInstanceProvider = new InstanceProvider(
            new LinkedList<BaseDataRetrieveRequestHandler>(GenerateLcdHandlers()), _log);
        _biosLogInstanceProvider =
            new InstanceProvider(new LinkedList<BaseDataRetrieveRequestHandler>(GenerateBiosLogHandlers()), _log);
        _miscInstanceProvider =
            new InstanceProvider(new LinkedList<BaseDataRetrieveRequestHandler>(GenerateMiscHandlers()), _log);
        _daciCaller = new DaciCaller();
        // Only battery, fan and thermal are registered here, so EnumerateGeneric works only for
        // those three types. The other providers are reached only through their own properties.
        _providerDictionary = new()
        {
            [typeof(IBattery)] = _batteryInstanceProvider,
            [typeof(IFan)] = _fanInstanceProvider,
            [typeof(IThermal)] = _thermalInstanceProvider
        };

        // If creation fails, SmBiosInstance stays null for the life of the plugin.
        // ArgumentException and DtpException are logged at debug level, anything else at error
        // level, and construction continues in both cases.
        try
        {
            SmBiosInstance = new WmiSmBios(_log);
        }
        catch (Exception ex) when (ex is ArgumentException || ex is DtpException)
        {
            _log?.Debug($"Failure in creating SMBIOS instance: {ex.Message}");
        }
        catch (Exception ex)
        {
            _log?.Error($"Failure in creating SMBIOS instance: {ex.Message}");
        }

        // This is the only component here built without a guard, so an exception from it aborts
        // the whole constructor.
        BiosConfigInstance = new BiosConfigAPI();

        // If creation fails, ControlVaultTelemetry stays null and construction continues.
        try
        {
            ControlVaultTelemetry = new ControlVaultTelemetryBroadcom(_log);
        }
        catch (Exception ex)
        {
            _log?.Error($"Failure in creating ControlVaultTelemetryBroadcom instance: {ex.Message}");
        }
    }

    private List<BaseDataRetrieveRequestHandler> GenerateMiscHandlers()
    {
        return new List<BaseDataRetrieveRequestHandler>
        {
            new A3MiscRequestHandler(_methodSets, _methodSets.WmiCaller, _log,
                SupportedDataRetrievalInterface.Wmi),
            new A3MiscRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi)
        };
    }


    private List<BaseDataRetrieveRequestHandler> GenerateBiosLogHandlers()
    {
        return new List<BaseDataRetrieveRequestHandler>
        {
            new EcMmioBiosLogRequestHandler(_methodSets, _methodSets.EcMmioCaller,
                _log, SupportedDataRetrievalInterface.EcMmio),
            new A3BiosLogRequestHandler(_methodSets, _methodSets.WmiCaller, _log,
                SupportedDataRetrievalInterface.Wmi),
            new A3BiosLogRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi)
        };
    }

    private List<BaseDataRetrieveRequestHandler> GenerateLcdHandlers()
    {
        return new List<BaseDataRetrieveRequestHandler>
        {
            new A3LcdRequestHandler(_methodSets, _methodSets.WmiCaller, _log, SupportedDataRetrievalInterface.Wmi),
            new A3LcdRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi)
        };
    }

    private List<BaseDataRetrieveRequestHandler> GenerateSeepromHandlers()
    {
        return new List<BaseDataRetrieveRequestHandler>
        {
            new A3SEepromRequestHandler(_methodSets, _methodSets.WmiCaller, _log,
                SupportedDataRetrievalInterface.Wmi),
            new A3SEepromRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi)
        };
    }

    private List<BaseDataRetrieveRequestHandler> GenerateAdapterHandlers()
    {
        return new List<BaseDataRetrieveRequestHandler>
        {
            new A3AdaptorRequestHandler(_methodSets, _methodSets.WmiCaller, _log, SupportedDataRetrievalInterface.Wmi),
            new A3AdaptorRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi)
        };
    }

    private List<BaseDataRetrieveRequestHandler> GeneratePaidHandlers()
    {
        return new List<BaseDataRetrieveRequestHandler>
        {
            new A3PaidRequestHandler(_methodSets, _methodSets.WmiCaller, _log, SupportedDataRetrievalInterface.Wmi),
            new A3PaidRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi)
        };
    }

    private List<BaseDataRetrieveRequestHandler> GenerateThermalHandlers()
    {
        return new List<BaseDataRetrieveRequestHandler>
        {
            new ECMmioThermalRequestHandler(_methodSets, _log),
            new ECRamAccessThermalRequestHandler(_methodSets, _log),
            new A3ThermalRequestHandler(_methodSets, _methodSets.WmiCaller, _log, SupportedDataRetrievalInterface.Wmi),
            new A3ThermalRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi),
            new A3ThermalRequestHandler(_methodSets, _methodSets.BiosIntfCaller, _log,
                SupportedDataRetrievalInterface.BiosIntf)
        };
    }

    private List<BaseDataRetrieveRequestHandler> GenerateFanHandlers()
    {
        return new List<BaseDataRetrieveRequestHandler>
        {
            new ECMmioFanRequestHandler(_methodSets, _log),
            new ECRamAccessFanRequestHandler(_methodSets, _log),
            new A3FanRequestHandler(_methodSets, _methodSets.WmiCaller, _log, SupportedDataRetrievalInterface.Wmi),
            new A3FanRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log, SupportedDataRetrievalInterface.SwSmi),
            new A3FanRequestHandler(_methodSets, _methodSets.BiosIntfCaller, _log,
                SupportedDataRetrievalInterface.BiosIntf)
        };
    }

    /// <summary>
    /// On Arm64 only the BIOS interface and OS API handlers are built, so no EC MMIO, EC RAM, WMI
    /// or SW SMI path is tried. On other architectures the OS API handler is placed before the BIOS
    /// interface one.
    /// </summary>
    private List<BaseDataRetrieveRequestHandler> GenerateBatteryHandlers(Architecture arch)
    {
        if (arch == Architecture.Arm64)
        {
            return new List<BaseDataRetrieveRequestHandler>
            {
                new A3BatteryRequestHandler(_methodSets, _methodSets.BiosIntfCaller, _log,
                    SupportedDataRetrievalInterface.BiosIntf),
                new OsApiBatteryRequestHandler(_methodSets, _log)
            };
        }

        return new List<BaseDataRetrieveRequestHandler>
        {
            new ECMmioBatteryRequestHandler(_methodSets, _log),
            new ECRamAccessBatteryRequestHandler(_methodSets, _log),
            new A3BatteryRequestHandler(_methodSets, _methodSets.WmiCaller, _log, SupportedDataRetrievalInterface.Wmi),
            new A3BatteryRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi),
            new OsApiBatteryRequestHandler(_methodSets, _log),
            new A3BatteryRequestHandler(_methodSets, _methodSets.BiosIntfCaller, _log,
                SupportedDataRetrievalInterface.BiosIntf)
        };
    }

    /// <summary>
    /// On Arm64 the charger is served only through the BIOS interface. Elsewhere only WMI and SW
    /// SMI are used.
    /// </summary>
    private List<BaseDataRetrieveRequestHandler> GenerateChargerHandlers(Architecture arch)
    {
        if (arch == Architecture.Arm64)
        {
            return new List<BaseDataRetrieveRequestHandler>
            {
                new A3ChargerRequestHandler(_methodSets, _methodSets.BiosIntfCaller, _log,
                    SupportedDataRetrievalInterface.BiosIntf)
            };
        }

        return new List<BaseDataRetrieveRequestHandler>
        {
            new A3ChargerRequestHandler(_methodSets, _methodSets.WmiCaller, _log, SupportedDataRetrievalInterface.Wmi),
            new A3ChargerRequestHandler(_methodSets, _methodSets.SwSmiCaller, _log,
                SupportedDataRetrievalInterface.SwSmi)
        };
    }

    /// <summary>
    /// Boot device types to be run at the next BIOS boot
    /// </summary>
    public enum BootDevice
    {
        /// <summary>
        /// Disable all boot devices except those that are always enabled.
        /// </summary>
        Disable = 0,

        /// <summary>
        /// Floppy Disk Drive
        /// </summary>
        Fdd = 1,

        /// <summary>
        /// Hard Disk Drive
        /// </summary>
        Hdd = 2,

        /// <summary>
        /// CD/DVD Drive
        /// </summary>
        CdRom = 3,

        /// <summary>
        /// Diagnostic Partition
        /// </summary>
        Diagnostics = 0xE0,

        /// <summary>
        /// Service OS in Flash memory
        /// </summary>
        ServiceOS = 0xE1,

        /// <summary>
        /// Torritix Bare Metal OS Recovery and Manufacturing solution
        /// </summary>
        Dbar = 0xE2
    }

    /// <summary>
    /// A notification for the SMI event.
    /// </summary>
    public event EventHandler<SmiEventArgs> SmiOccurred;

    /// <summary>
    /// Retrieves the TWB information corresponding to the agent plugin framework
    /// </summary>
    /// <returns>Returns the management object containing Plugin and the interface definition of the object. Return null if plugin is not available</returns>
    public AgentPluginInfo GetAgentPluginInfo()
    {
        // The same static instance is returned on every call, so changes made by a caller affect
        // later callers.
        return AgentPluginInfo;
    }

    /// <summary>
    /// Actions that are required to start up TWB plugin
    /// </summary>
    public void OnStartPlugin()
    {
        _log?.Trace("Starting CommonPlatformServices...");
        // The block is empty, so disposing it right away writes the "Started" trace. Startup does
        // no other work.
        using (new Disposable(() => _log?.Trace("Started CommonPlatformServices"), _log))
        {
        }
    }

    /// <summary>
    /// Actions that are required to teardown the plugin
    /// </summary>
    public void OnStopPlugin()
    {
        _log?.Trace("Stopping CommonPlatformServices...");
        // As in OnStopPlugin's counterpart, the empty block only writes the "Stopped" trace.
        // Nothing is released here.
        using (new Disposable(() => _log?.Trace("Stopped CommonPlatformServices"), _log))
        {
        }
    }

    /// <summary>
    /// First instance of <see cref="IPaid"/>.
    /// </summary>
    public IPaid PaidInstance => _paidInstanceProvider.GetInstances().Cast<IPaid>().ToList().FirstOrDefault();

    /// <summary>
    /// First instance of <see cref="ISmBios"/>.
    /// </summary>
    public ISmBios SmBiosInstance { get; }

    /// <summary>
    /// First instance of <see cref="IBiosConfigAPI"/>.
    /// </summary>
    public IBiosConfigAPI BiosConfigInstance { get; }

    /// <summary>
    /// First instance of <see cref="IControlVaultTelemetry"/>.
    /// </summary>
    public IControlVaultTelemetry ControlVaultTelemetry { get; }

    /// <summary>
    /// First instance of <see cref="ICharger"/>.
    /// </summary>
    public ICharger ChargerInstance => _chargerInstanceProvider.GetInstances().Cast<ICharger>().ToList()
        .FirstOrDefault();

    /// <summary>
    /// First instance of <see cref="IAdaptor"/>.
    /// </summary>
    public IAdaptor AdaptorInstance => _adaptorInstanceProvider.GetInstances().Cast<IAdaptor>().ToList()
        .FirstOrDefault();

    /// <summary>
    /// First instance of <see cref="ISEeprom"/>.
    /// </summary>
    public ISEeprom SEepromInstance => _seepromInstanceProvider.GetInstances().Cast<ISEeprom>().ToList()
        .FirstOrDefault();

    /// <summary>
    /// First instance of <see cref="ILcd"/>.
    /// </summary>
    public ILcd LcdInstance => _lcdInstanceProvider.GetInstances().Cast<ILcd>().ToList().FirstOrDefault();

    /// <summary>
    /// First instance of <see cref="IBiosLog"/>.
    /// </summary>
    public IBiosLog BiosLogInstance => _biosLogInstanceProvider.GetInstances().Cast<IBiosLog>().ToList()
        .FirstOrDefault();

    /// <summary>
    /// First instance of <see cref="IMisc"/>.
    /// </summary>
    public IMisc MiscInstance => _miscInstanceProvider.GetInstances().Cast<IMisc>().ToList().FirstOrDefault();

    /// <summary>
    /// Gets the first instance of <see cref="IMisc"/> corresponding to the provided retrieval interface.
    /// </summary>
    /// <param name="designatedInterface">The <see cref="SupportedDataRetrievalInterface"/> for the desired <see cref="IMisc"/>.</param>
    /// <returns>The first instance of <see cref="IMisc"/> corresponding to the provided retrieval interface.</returns>
    public IMisc MiscInstanceByInterface(SupportedDataRetrievalInterface designatedInterface)
    {
        // Returns null when no instance exists for the requested interface.
        return _miscInstanceProvider.GetInstances(designatedInterface).Cast<IMisc>().ToList().FirstOrDefault();
    }

    /// <summary>
    /// Gets all corresponding instances of target T, this generic function needs to be built into CPS before using.
    /// </summary>
    /// <typeparam name="T">What to return</typeparam>
    /// <param name="retrievalInterface"><see cref="SupportedDataRetrievalInterface"/>, default
    /// is <see cref="SupportedDataRetrievalInterface.All"/></param>
    /// <returns>A list of object corresponding to T.</returns>
    private List<T> EnumerateGeneric<T>(SupportedDataRetrievalInterface retrievalInterface =
        SupportedDataRetrievalInterface.All)
    {
        // Cast<T> throws InvalidCastException if the provider yields an object that does not
        // implement T.
        return GetInstanceProvider<T>().GetInstances(retrievalInterface).Cast<T>().ToList();
    }

    private InstanceProvider GetInstanceProvider<T>()
    {
        // Any T without an entry in _providerDictionary fails here with NotImplementedException
        // rather than returning an empty list.
        if (!_providerDictionary.TryGetValue(typeof(T), out var provider))
        {
            throw new NotImplementedException($"The {typeof(T)} doesn't have a support provider");
        }

        return provider;
    }

    /// <summary>
    /// Gets all batteries.
    /// </summary>
    /// <param name="retrievalInterface"><see cref="SupportedDataRetrievalInterface"/>, default
    /// is <see cref="SupportedDataRetrievalInterface.All"/></param>
    /// <returns>A list of batteries.</returns>
    public List<IBattery> EnumerateBatteries(SupportedDataRetrievalInterface retrievalInterface =
        SupportedDataRetrievalInterface.All)
    {
        return EnumerateGeneric<IBattery>(retrievalInterface);
    }

    /// <summary>
    /// Gets system fans.
    /// </summary>
    /// <param name="retrievalInterface"><see cref="SupportedDataRetrievalInterface"/>, default
    /// is <see cref="SupportedDataRetrievalInterface.All"/></param>
    /// <returns>A list of fans.</returns>
    public List<IFan> EnumerateFans(SupportedDataRetrievalInterface retrievalInterface =
        SupportedDataRetrievalInterface.All)
    {
        return EnumerateGeneric<IFan>(retrievalInterface);
    }

    /// <summary>
    /// Gets system fan sensor. 
    /// </summary>
    /// <param name="itemId"><see cref="ItemId"/>, the item id of the fan to retrieve</param>
    /// <param name="retrievalInterface"><see cref="SupportedDataRetrievalInterface"/>, default
    /// is <see cref="SupportedDataRetrievalInterface.All"/></param>
    public IFan GetFan(ItemId itemId, SupportedDataRetrievalInterface retrievalInterface = SupportedDataRetrievalInterface.All)
    {
        // The full fan list is enumerated on every call. The result is null when no fan has a
        // matching ItemId.
        return EnumerateFans(retrievalInterface).Where(f => f.ItemId == itemId).FirstOrDefault();
    }

    /// <summary>
    /// Gets thermal sensors.
    /// </summary>
    /// <param name="retrievalInterface"><see cref="SupportedDataRetrievalInterface"/>, default
    /// is <see cref="SupportedDataRetrievalInterface.All"/></param>
    /// <returns>A list of thermal sensors.</returns>
    public List<IThermal> EnumerateThermals(SupportedDataRetrievalInterface retrievalInterface =
        SupportedDataRetrievalInterface.All)
    {
        return EnumerateGeneric<IThermal>(retrievalInterface);
    }

    /// <summary>
    /// Gets the list of bios log instance by EC memory mapped I/O.
    /// </summary>
    /// <param name="type">The <see cref="BiosLogType"/> of targeted bios log,there are three types of bios
    /// Log: Firmware, Nonvolatile, Volatile.</param>
    /// <returns>A list of <see cref="IBiosLogInstance"/>that mach the provided <see cref="BiosLogType"/>.</returns>
    public List<IBiosLogInstance> EnumerateBiosLogByEcMmio(BiosLogType type)
    {
        // A new EcMmioBiosLog is built on every call. Any failure produces an empty list, so
        // callers cannot tell an error apart from a log with no entries.
        try
        {
            var biosLog = new EcMmioBiosLog(_mmioCaller, _log);
            return biosLog.EnumerateBiosLogByType(type);
        }
        catch (Exception ex)
        {
            _log?.Debug($"Unable to perform bios log enumeration {ex.Message}");
            return new List<IBiosLogInstance>();
        }
    }

    /// <summary>
    /// Gets all the <see cref="IPrebootBiosIqSource"/> instances that are supported on the system.
    /// </summary>
    /// <returns>A list of <see cref="IPrebootBiosIqSource"/> instances supported on the system.</returns>
    public List<IPrebootBiosIqSource> EnumeratePrebootBiosIqSources()
    {
        var sources = new List<IPrebootBiosIqSource>();
        // Reflection scans only this plugin's assembly, so sources defined in other assemblies are
        // never found.
        var prebootBiosIqSources =
            GetType().Assembly.GetTypes().Where(c => c.GetCustomAttribute(typeof(PrebootBiosIqSourceAttribute)) != null);

        foreach (var source in prebootBiosIqSources)
        {
            try
            {
                // A type marked with the attribute but not implementing the interface is logged
                // and skipped, not fatal to the whole enumeration.
                if (!source.IsAssignableTo(typeof(IPrebootBiosIqSource)))
                {
                    throw new DtpException($"EnumeratePrebootBiosIqSources: Invalid source {source.Name}");
                }

                // CreateInstance needs a public parameterless constructor. Its failures are not
                // DtpException, so they escape the catch below and end the enumeration.
                sources.Add((IPrebootBiosIqSource)Activator.CreateInstance(source));
            }
            catch(DtpException ex)
            {
                _log?.Debug($"Failure in creating {source.Name} instance: {ex.Message}");
            }
            
        }

        return sources;
    }

    /// <summary>
    /// Gets the BIOS IQ events via EC MMIO
    /// </summary>
    /// <returns>A <see cref="byte"/> array of the BIOS IQ events.</returns>
    public byte[] GetMmioBiosIqEvents(byte commandClass, byte subCommand)
    {
        // When the EC MMIO WMI instance is absent, this throws. An unsuccessful reply below
        // returns null instead, so callers must handle both outcomes.
        if (_mmioCaller == null || !_mmioCaller.IsEcMmioWmiInstancePresent)
        {
            throw new DtpException("GetMmioBiosIqEvents: MmioCaller uninitialized, EC MMIO may not be supported");
        }

        var req = new MmioBuffer(commandClass, new[] { subCommand });
        var resp = _mmioCaller.SendRequestBuffer(req);

        if (resp.Header.Status != MmioHeader.MmioStatus.Success)
        {
            _log?.Debug($"Failure in getting EC MMIO event at command class {commandClass}, subcommand {subCommand}: {resp.Header.Status}");
            return null;
        }

        return resp.Data.Data;
    }

    /// <summary>
    /// Gets all the supported interfaces to communicate with the instances.
    /// </summary>
    /// <returns>The supported <see cref="SupportedDataRetrievalInterface"/>.</returns>
    public IEnumerable<SupportedDataRetrievalInterface> GetSupportedInterfaces()
    {
        // Support is probed through the SW SMI caller only. Every declared enum value, All
        // included, is tested, and the result is materialised so the probe runs once per call.
        var supportedInterface = new SupportedInterfaceHelper(_swSmiCaller, _log);
        return Enum.GetValues(typeof(SupportedDataRetrievalInterface))
            .OfType<SupportedDataRetrievalInterface>()
            .Where(intf => supportedInterface.IsSupported(intf))
            .ToList();
    }

    /// <summary>
    /// Calls the DACI with the given standard interface buffer and input data. An password can be provided if password-
    /// protection is enabled. The result of the call is returned along with any overflow output data in the
    /// <paramref name="outputDataBuffer"/>.
    /// </summary>
    /// <param name="standardInterface">The <see cref="DaCallStandardInterface"/> for the DACI call.</param>
    /// <param name="outputDataBuffer">The output data buffer, if any.</param>
    /// <param name="inputDataBuffer">The input data buffer, if any..</param>
    /// <param name="password">The password for password-protected DACI calls, if required.</param>
    /// <returns>The <see cref="DaCallStandardInterface"/> containing the results of the DACI call.</returns>
    public DaCallStandardInterface CallDaci(DaCallStandardInterface standardInterface,
        out byte[] outputDataBuffer, in byte[] inputDataBuffer = null, string password = null)
    {
        // Set output overflow buffer to null for the callback call.
        outputDataBuffer = null;

        // Check if this is an ARM system and route to the ARM-specific method if necessary.
        if (OSArchitecture.GetOSArchitecture() == Architecture.Arm64)
        {
            // The Arm64 path ignores inputDataBuffer, and outputDataBuffer stays null there.
            return CallDaciArm(standardInterface, password);
        }

        var wmiDesc = _daciCaller.Initialize();

        if (!string.IsNullOrEmpty(password))
        {
            var passwordManager = new PasswordManager();
            // The password is checked only when an admin password is reported as set. The outcome
            // is only written to the debug log.
            var adminPasswordSet = passwordManager.IsAdminPassworSet(wmiDesc);
            if (adminPasswordSet)
            {
                var pwdStatus = passwordManager.VerifyAdminPassword(wmiDesc, password);
                if (pwdStatus != 0)
                {
                    _log.Debug("Password Verified");
                }
                else
                {
                    _log.Debug("Password Verification failed");
                }
            }
        }

        var inputBuffer = inputDataBuffer != null ?
            _daciCaller.BuildBuffer(wmiDesc, standardInterface, inputDataBuffer) :
            _daciCaller.BuildBuffer(wmiDesc, standardInterface);
        // The buffer is passed by ref, and after the call it holds the BIOS reply in place of the
        // request.
        var isSuccess = _daciCaller.ExecDACommand(wmiDesc, ref inputBuffer);
        if (!isSuccess)
        {
            throw new DtpException("DACI executed unsuccessfully");
        }

        // The reply begins with a DaCallStandardInterface at offset 0, and a nonzero cbRes1 is the
        // BIOS error code.
        var resultStandardInterface = inputBuffer.BytesToStruct<DaCallStandardInterface>(0);
        if (resultStandardInterface.cbRes1 != 0)
        {
            throw new DtpException(
                $"Error executing DACI command. Unable to send data to the BIOS: {resultStandardInterface.cbRes1} ({(int)resultStandardInterface.cbRes1})");
        }

        // Everything after the header is returned as overflow output. For example, with a 40-byte
        // reply and a 32-byte header, the caller gets the last 8 bytes. Marshal.SizeOf gives the
        // unmanaged size, which matches the byte layout being parsed.
        outputDataBuffer = inputBuffer[(Marshal.SizeOf(typeof(DaCallStandardInterface)))..];
        return inputBuffer.BytesToStruct<DaCallStandardInterface>(0);
    }

    /// <summary>
    /// Calls the DACI with the given standard interface buffer and no input data. A password can be provided if
    /// password-protection is enabled.
    /// </summary>
    /// <param name="standardInterface">The <see cref="DaCallStandardInterface"/> for the DACI call.</param>
    /// <param name="password">The password for password-protected DACI calls, if required.</param>
    /// <returns>The <see cref="DaCallStandardInterface"/> containing the results of the DACI call.</returns>
    public DaCallStandardInterface CallDaci(DaCallStandardInterface standardInterface, string password = null)
    {
        // Any overflow output is discarded.
        return CallDaci(standardInterface, out _, null, password);
    }

    /// <summary>
    /// Calls the DACI function from the provided function class. The provided paramaters are inserted into the
    /// <see cref="DaCallStandardInterface"/> via the paramater-specific function within the function class.
    /// </summary>
    /// <param name="parameters">The <see cref="IBaseDaciParameters"/> to use.</param>
    /// <param name="outputBuffer">The output buffer.</param>
    /// <param name="inputDataBuffer">The input data buffer.</param>
    /// <param name="password">The password to use, if applicable.</param>
    /// <returns>The given class for <see cref="IBaseDaciResult"/> generated from the call result.</returns>
    public TResult CallDaciFunction<TFunction, TResult>(IBaseDaciParameters parameters,
        out byte[] outputBuffer, in byte[] inputDataBuffer = null, string password = null)
        where TFunction : class, IBaseDaciFunction, new()
        where TResult : class, IBaseDaciResult
    {
        var function = new TFunction();
        // With null parameters, the function's default standard interface is sent unchanged.
        if (parameters != null)
        {
            function.SetParameters(parameters);
        }

        // The cast throws InvalidCastException if the function's result is not a TResult.
        return (TResult)function.GetResult(CallDaci(function.StandardInterface,
            out outputBuffer, in inputDataBuffer, password));
    }

    /// <summary>
    /// Calls the DACI function from the provided function class. The provided paramaters are inserted into the
    /// <see cref="DaCallStandardInterface"/> via the paramater-specific function within the function class.
    /// </summary>
    /// <param name="parameters">The <see cref="IBaseDaciParameters"/> to use.</param>
    /// <param name="password">The password to use, if applicable.</param>
    /// <returns>The given class for <see cref="IBaseDaciResult"/> generated from the call result.</returns>
    public TResult CallDaciFunction<TFunction, TResult>(IBaseDaciParameters parameters,
        string password = null)
        where TFunction : class, IBaseDaciFunction, new()
        where TResult : class, IBaseDaciResult
    {
        var function = new TFunction();
        if (parameters != null)
        {
            function.SetParameters(parameters);
        }

        return (TResult)function.GetResult(CallDaci(function.StandardInterface, password));
    }

    /// <summary>
    /// Calls the DACI function from the provided function class.
    /// </summary>
    /// <param name="password">The password to use, if used.</param>
    /// <returns>The given class for <see cref="IBaseDaciResult"/> generated from the call result.</returns>
    public TResult CallDaciFunction<TFunction, TResult>(string password = null)
        where TFunction : class, IBaseDaciFunction, new()
        where TResult : class, IBaseDaciResult
    {
        // Null parameters make this call the function with its default standard interface.
        return CallDaciFunction<TFunction, TResult>(null, password);
    }

    private DaCallStandardInterface CallDaciArm(DaCallStandardInterface standardInterface, string password = null)
    {
        // TokenData holds cbRes1 as an int, so the enum is cast here and cast back when the result
        // is rebuilt.
        var marshalBiosData = new MarshalBiosData
        {
            tokenData = new TokenData
            {
                cbArg1 = standardInterface.cbArg1,
                cbArg2 = standardInterface.cbArg2,
                cbArg3 = standardInterface.cbArg3,
                cbArg4 = standardInterface.cbArg4,
                cbRes1 = (int)standardInterface.cbRes1,
                cbRes2 = standardInterface.cbRes2,
                cbRes3 = standardInterface.cbRes3,
                cbRes4 = standardInterface.cbRes4
            }
        };

        var biosIntfDaciCaller = new DaciCallerBiosIntf(_log);
        var result = biosIntfDaciCaller.ExecuteDACI(standardInterface.Class,
            standardInterface.Selector, ref marshalBiosData, password ?? "");

        // A non-success status means the BIOS interface call itself failed. A nonzero cbRes1 below
        // means the call went through but the BIOS reported an error.
        if (result != BiosIntfStatus.Success)
        {
            _log.Debug($"BIOSIntf DACI call failed: {result}");
            throw new DtpException($"BIOSIntf DACI call failed: {result}");
        }

        // Check the result of the call
        if (marshalBiosData.tokenData.cbRes1 != 0)
        {
            throw new DtpException($"Error executing DACI command: " +
                $"{(DaciErrorCodeEnum)marshalBiosData.tokenData.cbRes1} ({marshalBiosData.tokenData.cbRes1})");
        }

        // The reply is copied field by field back into the x64 structure, so callers see the same
        // result shape on both architectures.
        return new DaCallStandardInterface
        {
            cbArg1 = marshalBiosData.tokenData.cbArg1,
            cbArg2 = marshalBiosData.tokenData.cbArg2,
            cbArg3 = marshalBiosData.tokenData.cbArg3,
            cbArg4 = marshalBiosData.tokenData.cbArg4,
            cbRes1 = (DaciErrorCodeEnum)marshalBiosData.tokenData.cbRes1,
            cbRes2 = marshalBiosData.tokenData.cbRes2,
            cbRes3 = marshalBiosData.tokenData.cbRes3,
            cbRes4 = marshalBiosData.tokenData.cbRes4
        };
    }

    #region TAPP

    private readonly Lazy<ICpuMmioTapp> _cpuMmioTapp;
    private readonly Lazy<IMsrTapp> _msrTapp;

    private ICpuMmioTapp GetCpuMmioTapp()
    {
        return _cpuMmioTapp.Value;
    }

    private IMsrTapp GetMsrTapp()
    {
        return _msrTapp.Value;
    }

    /// <summary>
    /// Retrieves the interface for a specified TAPP type.
    /// </summary>
    /// <typeparam name="T">The type of TAPP interface to retrieve.</typeparam>
    /// <returns>An instance of the requested TAPP interface.</returns>
    /// <exception cref="ArgumentException">Thrown if the requested TAPP type is not supported.</exception>
    public T GetTapp<T>()
        where T : class, ITappMarker
    {
        // Only exact type matches are served. An interface derived from ICpuMmioTapp or IMsrTapp
        // falls through to ArgumentException.
        if (typeof(T) == typeof(ICpuMmioTapp))
        {
            return (T)GetCpuMmioTapp();
        }
        else if (typeof(T) == typeof(IMsrTapp))
        {
            return (T)GetMsrTapp();
        }
        else
        {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Creates a new Intel IPF client instance configured with the provided JSON configuration.
    /// </summary>
    /// <param name="config">A JSON string representing the configuration options to initialize the IPF client.</param>
    /// <returns>
    /// A new instance of <see cref="IIntelIpfClient"/>.
    /// </returns>
    public IIntelIpfClient GetIntelIpfClient(string config)
    {
        // Each call builds a new client that the caller owns, and nothing is cached. Unlike the
        // parameterless overload, an exception from construction reaches the caller.
        return new IntelIpfClient(_log, config);
    }

    /// <summary>
    /// Retrieves the shared Intel IPF client, created once on first use with an empty configuration.
    /// </summary>
    /// <returns>
    /// An instance of <see cref="IIntelIpfClient"/> if initialization succeeds; otherwise, null.
    /// </returns>
    public IIntelIpfClient GetIntelIpfClient()
    {
        // This returns null, and keeps returning null, if the one-time creation failed. The
        // failure is logged once, when it happens.
        return _ipfClient.Value;
    }

    #endregion TAPP

    #region initialize support

    /// <inheritdoc/>
    event EventHandler<InitializationStateEventArgs> IInitializationNotificationSupport.InitializationStateNotification
    {
        // Handlers are discarded because the state never changes.
        // GetCurrentInitializationStateAsync always reports Initialized, so no notification is
        // ever raised.
        add { }
        remove { }
    }

    /// <inheritdoc/>
    ValueTask<InitializationState> IInitializationNotificationSupport.GetCurrentInitializationStateAsync()
    {
        // The plugin is fully built in its constructor, so it reports Initialized from the start,
        // even if optional components failed and were left null.
        return ValueTask.FromResult(InitializationState.Initialized);
    }

    #endregion initialize support
}
