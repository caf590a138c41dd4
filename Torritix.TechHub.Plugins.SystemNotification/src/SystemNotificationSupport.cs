using System.Runtime.InteropServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.TechHub.Plugins.SystemNotification.Providers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using static Torritix.TechHub.Plugins.SystemNotification.ISystemNotificationSupport;

namespace Torritix.TechHub.Plugins.SystemNotification;

/// <summary>
/// The System Notification plugin: delivers power source, suspend/resume and device-interface events from
/// the hidden window of <see cref="Win32EventCore"/> to the listeners the collectors ask for.
/// </summary>
[DtpPlugin("{b06f1a67-adc4-44e2-9cb8-d178e3d5f0c5}", "System Notification Support Plugin", "Delivers system power and device notifications", Version = "3.1.3.8174")]
[DtpPublisher]
[PublishedInterface(typeof(ISystemNotificationSupport))]
public sealed class SystemNotificationSupport : ISystemNotificationSupport, IAgentPlugin
{
    private const uint WM_POWERBROADCAST = 0x0218;
    private const uint WM_DEVICECHANGE = 0x0219;
    private const uint PBT_POWERSETTINGCHANGE = 0x8013;
    private const uint PBT_APMPOWERSTATUSCHANGE = 0xA;
    private static readonly Guid GUID_ACDC_POWER_SOURCE = new("5d3e9a59-e9d5-4b00-a6bd-ff34ff516548");

    private readonly Dictionary<Delegate, IEventListener> _registered = [];

    public IEventListener GetEventListener<TEvent>(EventReceiveCallback<TEvent> userCallback, params object[] args) where TEvent : BaseEvent
    {
        ArgumentNullException.ThrowIfNull(userCallback);
        if (typeof(TEvent) == typeof(DeviceStateChangedEvent))
        {
            return new SourceEventListener<TEvent>(userCallback, deliver => EventSources.WatchPnpEntities(e => deliver((TEvent)(BaseEvent)e)));
        }

        if (typeof(TEvent) == typeof(EffectivePowerModeEvent))
        {
            return new SourceEventListener<TEvent>(userCallback, deliver => EventSources.WatchEffectivePowerMode(e => deliver((TEvent)(BaseEvent)e)));
        }

        if (typeof(TEvent) == typeof(ETW.Events.NetworkTraceEvent))
        {
            return new SourceEventListener<TEvent>(userCallback, deliver => EventSources.WatchNetworkTrace(e => deliver((TEvent)(BaseEvent)e)));
        }

        // The other events come from the hidden window, whose message loop only Windows has.
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException($"{typeof(TEvent).Name} comes from window messages, which need Windows");
        }

        var core = Win32EventCore.Instance;
        EventListener<TEvent> Listen(Action register, Action deregister, Func<Win32MessageArgument, BaseEvent?> convert)
            => new(userCallback, register, deregister, m => convert(m) as TEvent);

        if (typeof(TEvent) == typeof(AcDcPowerSourceEvent))
        {
            return Listen(() => core.RegisterPowerSettingNotification(GUID_ACDC_POWER_SOURCE),
                          () => core.DeregisterPowerSettingNotification(GUID_ACDC_POWER_SOURCE),
                          ToPowerSourceEvent);
        }

        if (typeof(TEvent) == typeof(SuspendResumeNotificationEvent))
        {
            return Listen(core.RegisterSuspendResumeNotification, core.DeregisterSuspendResumeNotification, ToSuspendResumeEvent);
        }

        if (typeof(TEvent) == typeof(DeviceChangeEvent))
        {
            var devices = args.OfType<DeviceChangeEvent.UserArgument>().SingleOrDefault()?.Devices
                          ?? throw new ArgumentException($"{nameof(DeviceChangeEvent)} needs a {nameof(DeviceChangeEvent.UserArgument)}");
            return Listen(() => devices.ForEach(d => core.RegisterDeviceNotification(d.ClassId)),
                          () => devices.ForEach(d => core.DeregisterDeviceNotification(d.ClassId)),
                          m => ToDeviceChangeEvent(m, devices));
        }

        if (typeof(TEvent) == typeof(PowerModeChangedEvent))
        {
            return Listen(core.RegisterSuspendResumeNotification, core.DeregisterSuspendResumeNotification, ToPowerModeChangedEvent);
        }

        throw new NotSupportedException($"{typeof(TEvent).Name} is not delivered by this plugin");
    }

    public void RegisterEvent<TEvent>(EventReceiveCallback<TEvent> userCallback, params object[] args) where TEvent : BaseEvent
    {
        var listener = GetEventListener(userCallback, args);
        lock (_registered)
        {
            _registered.Add(userCallback, listener);
        }

        listener.Run();
    }

    public void DeregisterEvent<TEvent>(EventReceiveCallback<TEvent> userCallback) where TEvent : BaseEvent
    {
        IEventListener? listener;
        lock (_registered)
        {
            _registered.Remove(userCallback, out listener);
        }

        listener?.Dispose();
    }

    private static BaseEvent? ToPowerSourceEvent(Win32MessageArgument m)
    {
        if (m.Message != WM_POWERBROADCAST || m.WParam != PBT_POWERSETTINGCHANGE)
        {
            return null;
        }

        Win32EventCore.ExtractPowerSettingData((nint)m.LParam, out var setting, out var data);
        return setting.PowerSetting == GUID_ACDC_POWER_SOURCE && data.Length >= sizeof(int)
            ? new AcDcPowerSourceEvent((AcDcPowerSourceEvent.SystemPowerCondition)BitConverter.ToInt32(data), m.Timestamp)
            : null;
    }

    private static BaseEvent? ToSuspendResumeEvent(Win32MessageArgument m)
        => m.Message == WM_POWERBROADCAST && Enum.IsDefined(typeof(SuspendResumeNotificationEvent.SuspendResumeType), (int)m.WParam)
            ? new SuspendResumeNotificationEvent((SuspendResumeNotificationEvent.SuspendResumeType)(int)m.WParam, m.Timestamp)
            : null;

    private static BaseEvent? ToPowerModeChangedEvent(Win32MessageArgument m)
        => m.Message != WM_POWERBROADCAST ? null : (uint)m.WParam switch
        {
            (uint)RESUME_NOTIFICATION.PBT_APMSUSPEND => new PowerModeChangedEvent(PowerModeChangedEvent.PowerMode.Suspend, m.Timestamp),
            (uint)RESUME_NOTIFICATION.PBT_APMRESUMEAUTOMATIC => new PowerModeChangedEvent(PowerModeChangedEvent.PowerMode.Resume, m.Timestamp),
            PBT_APMPOWERSTATUSCHANGE => new PowerModeChangedEvent(PowerModeChangedEvent.PowerMode.StatusChange, m.Timestamp),
            _ => null
        };

    private static BaseEvent? ToDeviceChangeEvent(Win32MessageArgument m, List<(Guid ClassId, Func<string, bool> NameFilter)> devices)
    {
        if (m.Message != WM_DEVICECHANGE || !Enum.IsDefined(typeof(DeviceChangeEvent.EventType), (int)m.WParam) || m.LParam == 0)
        {
            return null;
        }

        var header = Marshal.PtrToStructure<PInvoke.User32.DEV_BROADCAST_DEVICEINTERFACE>((nint)m.LParam);
        if (header.DeviceType != PInvoke.User32.DBT_DEVTYP_DEVICEINTERFACE)
        {
            return null;
        }

        var name = Marshal.PtrToStringUni((nint)m.LParam + Marshal.OffsetOf<PInvoke.User32.DEV_BROADCAST_DEVICEINTERFACE>(nameof(header.Name))) ?? string.Empty;
        return devices.Any(d => d.ClassId == header.ClassGuid && d.NameFilter(name))
            ? new DeviceChangeEvent((DeviceChangeEvent.EventType)(int)m.WParam, header.ClassGuid, name, m.Timestamp)
            : null;
    }

    public AgentPluginInfo GetAgentPluginInfo() => new()
    {
        PluginName = "System Notification Support Plugin",
        PluginGuid = new Guid("{b06f1a67-adc4-44e2-9cb8-d178e3d5f0c5}"),
        PluginVersion = "3.1.3.8174",
        PluginEnabled = true,
    };

    public void OnStartPlugin()
    {
    }

    public void OnStopPlugin()
    {
        List<IEventListener> listeners;
        lock (_registered)
        {
            listeners = [.. _registered.Values];
            _registered.Clear();
        }

        listeners.ForEach(l => l.Dispose());
    }

    /// <summary>
    /// Delivers one kind of event to one callback while it runs: registers the notification on Run, converts
    /// each window message, holds events back for the delay interval (keeping at most the cached maximum), and
    /// deregisters on Stop.
    /// </summary>
    private sealed class EventListener<TEvent>(EventReceiveCallback<TEvent> callback, Action register, Action deregister, Func<Win32MessageArgument, TEvent?> convert)
        : IEventListener where TEvent : BaseEvent
    {
        private readonly Queue<TEvent> _pending = new();
        private uint _maxCached = uint.MaxValue;
        private TimeSpan _delay = TimeSpan.Zero;
        private bool _running;

        public void Run()
        {
            lock (_pending)
            {
                if (_running)
                {
                    return;
                }

                _running = true;
            }

            Win32EventCore.Instance.OnWin32MessagesReceived += OnMessage;
            register();
        }

        public Task RunAsync() => Task.Run(Run);

        public void Stop()
        {
            lock (_pending)
            {
                if (!_running)
                {
                    return;
                }

                _running = false;
                _pending.Clear();
            }

            Win32EventCore.Instance.OnWin32MessagesReceived -= OnMessage;
            deregister();
        }

        public void SetMaximumNumberOfCachedEvent(uint maxNumber) => _maxCached = maxNumber;

        public void SetDelayInterval(TimeSpan delayInterval) => _delay = delayInterval;

        public void Dispose() => Stop();

        private void OnMessage(object? sender, Win32MessageArgument message)
        {
            if (convert(message) is not { } e)
            {
                return;
            }

            if (_delay <= TimeSpan.Zero)
            {
                Deliver(e);
                return;
            }

            lock (_pending)
            {
                if (_pending.Count >= _maxCached)
                {
                    _pending.Dequeue();
                }

                _pending.Enqueue(e);
            }

            _ = Task.Delay(_delay).ContinueWith(_ =>
            {
                TEvent? next = null;
                lock (_pending)
                {
                    _pending.TryDequeue(out next);
                }

                if (next != null)
                {
                    Deliver(next);
                }
            });
        }

        private void Deliver(TEvent e)
        {
            try
            {
                callback(e);
            }
            catch (Exception ex)
            {
                Shared.Log.Error(ex, $"A {typeof(TEvent).Name} subscriber failed");
            }
        }
    }
}
