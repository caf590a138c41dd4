using System.Management;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Session;
using Torritix.TechHub.Plugins.SystemNotification.ETW.Events;
using System.Runtime.InteropServices;
using Torritix.TechHub.Plugins.SystemNotification.Events;

namespace Torritix.TechHub.Plugins.SystemNotification.Providers;

/// <summary>
/// Delivers the events of a source other than the hidden window (WMI, powrprof callbacks) to one callback while it
/// runs: the source is opened on Run and closed on Stop.
/// </summary>
internal sealed class SourceEventListener<TEvent>(ISystemNotificationSupport.EventReceiveCallback<TEvent> callback, Func<Action<TEvent>, IDisposable> open)
    : IEventListener where TEvent : BaseEvent
{
    private IDisposable? _source;

    public void Run()
    {
        lock (this)
        {
            _source ??= open(Deliver);
        }
    }

    public Task RunAsync() => Task.Run(Run);

    public void Stop()
    {
        lock (this)
        {
            _source?.Dispose();
            _source = null;
        }
    }

    public void SetMaximumNumberOfCachedEvent(uint maxNumber)
    {
    }

    public void SetDelayInterval(TimeSpan delayInterval)
    {
    }

    public void Dispose() => Stop();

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

/// <summary>The event sources other than the hidden window.</summary>
internal static class EventSources
{
    /// <summary>Watches Win32_PnPEntity instances being created, modified and deleted.</summary>
    internal static IDisposable WatchPnpEntities(Action<DeviceStateChangedEvent> deliver)
    {
        var watcher = new ManagementEventWatcher(new WqlEventQuery("__InstanceOperationEvent", TimeSpan.FromSeconds(2), "TargetInstance ISA 'Win32_PnPEntity'"));
        watcher.EventArrived += (_, e) =>
        {
            DeviceStateChangedEvent.DeviceState? state = e.NewEvent.ClassPath.ClassName switch
            {
                "__InstanceCreationEvent" => DeviceStateChangedEvent.DeviceState.Added,
                "__InstanceModificationEvent" => DeviceStateChangedEvent.DeviceState.Changed,
                "__InstanceDeletionEvent" => DeviceStateChangedEvent.DeviceState.Removed,
                _ => null
            };
            if (state != null && e.NewEvent["TargetInstance"] is ManagementBaseObject device)
            {
                deliver(new DeviceStateChangedEvent(state.Value, device.Properties, DateTime.UtcNow));
            }
        };
        watcher.Start();
        return watcher;
    }

    /// <summary>
    /// Traces the kernel's TCP/IP sends and receives (IPv4 and IPv6) in a real-time session of its own; each
    /// becomes one <see cref="NetworkTraceEvent"/> of the bytes the process sent or received.
    /// </summary>
    internal static IDisposable WatchNetworkTrace(Action<NetworkTraceEvent> deliver)
    {
        var session = new TraceEventSession($"Torritix.TechHub.SystemNotification.Network.{Guid.NewGuid():N}");
        session.EnableKernelProvider(KernelTraceEventParser.Keywords.NetworkTCPIP);
        var kernel = session.Source.Kernel;
        kernel.TcpIpSend += d => deliver(new(d.ProcessID, d.ProcessName, d.saddr, d.daddr, d.size, 0, d.TimeStamp.ToUniversalTime()));
        kernel.TcpIpRecv += d => deliver(new(d.ProcessID, d.ProcessName, d.saddr, d.daddr, 0, d.size, d.TimeStamp.ToUniversalTime()));
        kernel.TcpIpSendIPV6 += d => deliver(new(d.ProcessID, d.ProcessName, d.saddr, d.daddr, d.size, 0, d.TimeStamp.ToUniversalTime()));
        kernel.TcpIpRecvIPV6 += d => deliver(new(d.ProcessID, d.ProcessName, d.saddr, d.daddr, 0, d.size, d.TimeStamp.ToUniversalTime()));
        _ = Task.Run(() => session.Source.Process());
        return session;
    }

    private delegate void EffectivePowerModeCallback(EFFECTIVE_POWER_MODE mode, nint context);

    [DllImport("powrprof.dll")]
    private static extern int PowerRegisterForEffectivePowerModeNotifications(uint version, EffectivePowerModeCallback callback, nint context, out nint registrationHandle);

    [DllImport("powrprof.dll")]
    private static extern int PowerUnregisterFromEffectivePowerModeNotifications(nint registrationHandle);

    /// <summary>Registers for effective power mode notifications (EFFECTIVE_POWER_MODE_V2); Windows calls back at once with the current mode.</summary>
    internal static IDisposable WatchEffectivePowerMode(Action<EffectivePowerModeEvent> deliver)
    {
        EffectivePowerModeCallback onMode = (mode, _) => deliver(new EffectivePowerModeEvent(mode, DateTime.UtcNow));
        Marshal.ThrowExceptionForHR(PowerRegisterForEffectivePowerModeNotifications(2, onMode, 0, out var handle));
        return new Registration(() =>
        {
            PowerUnregisterFromEffectivePowerModeNotifications(handle);
            GC.KeepAlive(onMode);
        });
    }

    private sealed class Registration(Action close) : IDisposable
    {
        public void Dispose() => close();
    }
}
