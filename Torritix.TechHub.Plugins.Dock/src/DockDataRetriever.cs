/*
 * Collects details of attached docks through a diagnostic wrapper, and turns device arrival and
 * removal, automatic resume and a periodic timer into DockStateEvent notifications. StartUp runs
 * one collection in the background and subscribes through the system notification plugin, with
 * device events filtered to the supported list. CloseDown disposes the listeners and cancels the
 * timer. The set of connected device paths is the shared state: device events add and remove
 * entries, GetAllDockData replaces the whole set, resume compares snapshots taken before and after
 * a fresh collection, and the periodic loop reports every entry. Each of these takes the set's
 * lock, and collection also locks the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.SystemNotification;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using DockDiag;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Encapsulates the logic for dock data collection and related events (connect/disconnect, resume).
/// </summary>
public interface IDockDataRetriever
{
    /// <inheritdoc cref="IPlugin.StartUp" />
    void StartUp();

    /// <inheritdoc cref="IPlugin.CloseDown" />
    void CloseDown();

    /// <summary>
    /// Reads current dock data:
    /// - Includes only <b>connected devices</b>.
    /// - Sets the internal state of the system to connected.
    /// </summary>
    /// <returns>All currently connected dock device list with read time.</returns>
    List<(ItemId id, DockInfo info, DateTimeOffset now)> GetAllDockData();

    /// <summary>
    /// Raised when a dock is attached, detached or its state is reported.
    /// </summary>
    public event EventHandler<(ItemId id, DockStateEvent data, DateTimeOffset time)> DockEventReceived;
}

/// <summary>
/// Implement <see cref="IDockDataRetriever" />
/// </summary>
public class DockDataRetriever : DebugExProperty, IDockDataRetriever
{
    /// <summary>
    /// Device interface class GUIDs used as keys of _classNameMap; CreateDockStateEvent parses the
    /// last '#' segment of a device path back against them.
    /// </summary>
    private static readonly Guid GUID_HID = new("{4D1E55B2-F16F-11CF-88CB-001111000030}"); // "HID"
    private static readonly Guid GUID_USB_HUB = new("F18A0E88-C30C-11D0-8815-00A0C906BED8"); // "USB_HUB"

    /// <summary>
    /// OnDeviceEvent drops events whose ClassId is not a key here, while CreateDockStateEvent just
    /// leaves DeviceClass null for an unknown GUID.
    /// </summary>
    private readonly Dictionary<Guid, string> _classNameMap = new()
    {
        { GUID_HID, "HID" },
        { GUID_USB_HUB, "USB_HUB" }
    };

    /// <summary>
    /// Each pair becomes a DeviceChangeEvent filter in Event_StartUp: the class GUID plus the
    /// "ENUMERATOR\\id" string that Match compares with the first two '#' segments of the device
    /// name.
    /// </summary>
    private readonly List<(Guid, string)> _supporedDeviceList =
    [
        (GUID_HID, "HID\\VID_413C&PID_B06E")
    ];

    /// <summary>
    /// Turns the value from GetModuleType into ModuleTypeName; a value missing here gives a null
    /// name while ModuleType still carries the number.
    /// </summary>
    private static readonly Dictionary<uint, string> ModuleTypeNames = new()
    {
        { 0, "CABLE_ID_ADAPTER" },
        { 1, "CABLE_ID_45W_TBT" },
        { 2, "CABLE_ID_45W" },
        { 3, "CABLE_ID_130W_TBT" },
        { 4, "CABLE_ID_130W_DP" },
        { 5, "CABLE_ID_130W_UNIVERSAL" },
        { 6, "CABLE_ID_240W_TRIN" },
        { 7, "CABLE_ID_210W_DUAL_C" },
        { 8, "CABLE_ID_130W_TBT4" },
        { 254, "CABLE_ID_UNKNOWN" }
    };

    private IEventListener? _dockEventListener;
    private IEventListener? _resumeEventListener;
    private readonly IDtpLog _log;

    /// <summary>
    /// Gap between DetectState rounds in PeriodicReportStateAsync, which first waits 10 seconds.
    /// </summary>
    private readonly TimeSpan _reportInterval = TimeSpan.FromHours(1);
    /// <summary>
    /// Case-insensitive so mixed-case names from device events and uppercased HID paths from
    /// GetAllDockData match the same entry; the set is also its own lock object.
    /// </summary>
    private readonly HashSet<string> _connectedDevicePaths = new(StringComparer.OrdinalIgnoreCase);
    private readonly IAgent _agent;


    /// <summary>
    /// Locked for a whole GetAllDockData run so enumeration and per-tag queries from the startup
    /// task, the resume handler and outside callers do not interleave.
    /// </summary>
    private readonly DiagWrapper _dockDiagWrapper = new();

    /// <summary>
    /// Recreated by every Event_StartUp and cancelled by CloseDown; the periodic loop reads its
    /// token once when it starts.
    /// </summary>
    private CancellationTokenSource? _reportCts;

    #region Event


    /// <inheritdoc />
    public event EventHandler<(ItemId id, DockStateEvent data, DateTimeOffset time)>? DockEventReceived;

    /// <summary>
    /// To convert an event to internal data, and notify the sender.
    /// </summary>
    /// <param name="e">received event</param>
    /// <exception cref="Exception">a callback is not returned normally</exception>
    private void OnDeviceEvent(DeviceChangeEvent e)
    {
        // Only arrival and remove-complete map to Attach and Detach; any other type is logged and
        // ignored.
        if (e.Type != DeviceChangeEvent.EventType.DeviceArrival &&
            e.Type != DeviceChangeEvent.EventType.DeviceRemoveComplete)
        {
            _log.Error("internal error").Debug("check the definition of DeviceChangeEvent.EventType");
            return;
        }

        if (_classNameMap.TryGetValue(e.ClassId, out string? deviceClass) == false)
        {
            _log.Error("internal error").Debug($"received unexpected class Guid: {e.ClassId}");
            return;
        }

        bool isConnect = e.Type == DeviceChangeEvent.EventType.DeviceArrival;

        // The path is uppercased inside, so this id equals the ids that OnResume and the periodic
        // loop build for the same device.
        var itemId = ToDockEventItemId(e.DeviceName);

        var data = new DockStateEvent
        {
            DeviceClassGuid = e.ClassId.ToString(),
            DeviceClass = deviceClass,
            DevicePath = e.DeviceName.ToUpper(),
            StateType = isConnect
                ? DockStateEvent.Types.DockStateType.Attach
                : DockStateEvent.Types.DockStateType.Detach,
            Timestamp = Timestamp.FromDateTime(e.OccurrenceTime)
        };

        // Handlers run before the set is updated; a handler that throws leaves the set unchanged,
        // since the update below runs only after Invoke returns.
        DockEventReceived?.Invoke(this, (itemId, data, e.OccurrenceTime));

        lock (_connectedDevicePaths)
        {
            if (isConnect)
            {
                // Adding a path that is already present, or removing one that is absent, changes
                // nothing.
                _connectedDevicePaths.Add(e.DeviceName);
            }
            else
            {
                _connectedDevicePaths.Remove(e.DeviceName);
            }
        }
    }

    private ItemId ToDockEventItemId(string path)
    {
        // For example "\\?\hid#x" becomes "DockEvent_\\?\HID#X".
        return new ItemId("DockEvent_" + path.ToUpper());
    }

    /// <summary>
    /// Creates DockStateEvent data.
    /// </summary>
    /// <param name="type">state type</param>
    /// <param name="devicePath">system device path (the URI)</param>
    /// <param name="now">current timestamp</param>
    /// <returns>created data</returns>
    private DockStateEvent CreateDockStateEvent(DockStateEvent.Types.DockStateType type, string devicePath,
        DateTimeOffset now)
    {
        var data = new DockStateEvent
        {
            DevicePath = devicePath.ToUpper(),
            StateType = type,
            Timestamp = Timestamp.FromDateTimeOffset(now)
        };

        // For "\\?\HID#VID_413C&PID_B06E#8&e6818d8&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}"
        // the last segment is the braced GUID, which Guid.TryParse accepts; ToString gives it
        // without braces, and it is then uppercased.
        string[] deviceIds = devicePath.Split('#');

        if (deviceIds.Length > 0 && Guid.TryParse(deviceIds.Last(), out Guid classId))
        {
            data.DeviceClassGuid = classId.ToString().ToUpper();
            data.DeviceClass = _classNameMap.TryGetValue(classId, out string? deviceClass) ? deviceClass : null;
        }
        else
        {
            // reaching here means the bug
            _log.Error("invalid device path: does not contain a legal Device Class GUID");
        }

        return data;
    }

    /// <summary>
    /// To notify to the sender that the dock was disconnected at the time of recovery.
    /// </summary>
    /// <param name="e">received event</param>
    private void OnResume(SuspendResumeNotificationEvent e)
    {
        // Only automatic resume triggers reconciliation; other suspend and resume types are
        // ignored.
        if (e.Type != SuspendResumeNotificationEvent.SuspendResumeType.ResumeAutomatic)
        {
            return;
        }

        // Cache current condition
        HashSet<string> prevPaths;
        // The copy is taken under the lock because GetAllDockData clears and refills the set.
        lock (_connectedDevicePaths)
        {
            prevPaths = _connectedDevicePaths.ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        // get all date
        GetAllDockData();

        // reconcile current devices
        lock (_connectedDevicePaths)
        {
            // Paths present now but not before become Attach, and the reverse become Detach; for
            // example, prev {A,B} and now {B,C} give C Attach, then A Detach.
            var diffPath = _connectedDevicePaths.Except(prevPaths, StringComparer.OrdinalIgnoreCase)
                .Select(path => (path, state: DockStateEvent.Types.DockStateType.Attach)).ToList();

            diffPath.AddRange(prevPaths.Except(_connectedDevicePaths, StringComparer.OrdinalIgnoreCase)
                .Select(path => (path, state: DockStateEvent.Types.DockStateType.Detach)));

            // The data timestamp is the current time, but the event tuple carries the resume
            // event's occurrence time.
            var currentTime = DateTimeOffset.UtcNow;

            foreach (var item in diffPath)
            {
                string path = item.path;
                DockStateEvent.Types.DockStateType state = item.state;

                var itemId = ToDockEventItemId(path);
                var data = CreateDockStateEvent(state, path, currentTime);
                
                // Each delivery is guarded, so one failing handler does not stop the remaining
                // differences from being sent.
                try
                {
                    DockEventReceived?.Invoke(this, (itemId, data, e.OccurrenceTime));
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "unexpected error in delivering DockStateEvent");
                }
            }
        }
    }

    /// <summary>
    /// Notify the deliver of its status at regular intervals.
    /// </summary>
    /// <seealso cref="_reportInterval" />
    private async Task PeriodicReportStateAsync()
    {
        // Because the token is captured once, replacing _reportCts later does not affect this
        // loop; only cancelling the source it came from ends it.
        var token = _reportCts?.Token ?? CancellationToken.None;
        // The empty continuation absorbs the cancellation of the delay, so the loop ends through
        // the while check instead of throwing.
        await Task.Delay(TimeSpan.FromSeconds(10), token).ContinueWith(_ => { });
        while (!token.IsCancellationRequested)
        {
            lock (_connectedDevicePaths)
            {
                var currentTime = DateTimeOffset.UtcNow;
                // Every connected path is reported as DetectState with one shared timestamp per
                // round.
                foreach (var path in _connectedDevicePaths)
                {
                    var itemId = ToDockEventItemId(path);
                    var data = CreateDockStateEvent(DockStateEvent.Types.DockStateType.DetectState, path, currentTime);

                    try
                    {
                        DockEventReceived?.Invoke(this, (itemId, data, currentTime));
                    }
                    catch (Exception e)
                    {
                        _log.Error(e, "unexpected error in delivering DockStateEvent");
                    }
                }
            }

            await Task.Delay(_reportInterval, token).ContinueWith(_ => { });
        }
    }

    #endregion


    /// <summary>
    /// Only stores dependencies; nothing is collected or subscribed until StartUp.
    /// </summary>
    public DockDataRetriever(IAgent agent, IDtpLog log)
    {
        _agent = agent;
        _log = log;
    }

    /// <inheritdoc />
    public void StartUp()
    {
        // The initial collection runs on the thread pool, so StartUp does not wait on the wrapper;
        // it fills the set that the periodic loop later reports.
        _ = Task.Run(() => GetAllDockData());
        
        Event_StartUp();
    }

    /// <inheritdoc />
    public void CloseDown()
    {
        Event_CloseDown();
    }

    #region Event Management

    private void Event_StartUp()
    {
        // Each supported entry becomes its class GUID paired with a predicate that runs Match
        // against that entry's expected id.
        var arg = new DeviceChangeEvent.UserArgument(
            _supporedDeviceList
                .Select(dev => (dev.Item1,
                    new Func<string, bool>(rawName => Match(rawName, dev.Item2)))).ToList());

        // Records the step in progress so the failure log names the step that threw.
        string stage = null!;
        try
        {
            stage = "finding SNS";
            var plugin = _agent.PluginManager.FindPlugin<ISystemNotificationSupport>();

            if (plugin == null)
            {
                throw new PluginNotReadyException("plugin of ISystemNotificationSupport is not found");
            }

            stage = "subscribe for DeviceChangeEvent";
            _dockEventListener = plugin.GetEventListener<DeviceChangeEvent>(OnDeviceEvent, arg);
            stage = "subscribe for SuspendResumeNotificationEvent";
            _resumeEventListener = plugin.GetEventListener<SuspendResumeNotificationEvent>(OnResume);
            _resumeEventListener.SetDelayInterval(TimeSpan.FromSeconds(20));
        }
        catch (Exception e)
        {
            // Failure is only logged; any listener created before the failure is still started
            // below.
            _log.Error("DockCollector: failed to " + stage).Debug(e);
        }

        _dockEventListener?.RunAsync();
        _resumeEventListener?.RunAsync();

        // The periodic report starts even when subscription failed, and it is stopped by
        // CloseDown.
        _reportCts?.Cancel();
        // The previous source is cancelled first, so calling StartUp again does not leave an older
        // loop running with a live token.
        _reportCts = new CancellationTokenSource();
        _ = PeriodicReportStateAsync();
        return;

        // Trace: after the leading "\\", IndexOf finds the backslash after '?', the rest splits on
        // '#' into "HID" and "VID_413C&PID_B06E", and these are joined with a backslash and
        // compared ignoring case.
        bool Match(string rawName, string expectedName)
        {
            // convert: \\?\HID#VID_413C&PID_B06E#8&e6818d8&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}
            // to: HID\VID_413C&PID_B06E

            // Remove leading '\\' and "?\" and extract the relevant portion (HID part)
            if (!rawName.StartsWith(@"\\") || rawName.Length <= 2)
            {
                // this is an internal error.
                // impossible to receive different format of name.
                _log.Trace("invalid device path received: " + rawName);
                return false;
            }

            int slashIndex = rawName.IndexOf('\\', 2);
            if (slashIndex < 0 || (slashIndex + 1) >= rawName.Length)
            {
                // this is an internal error.
                // impossible to receive different format of name.
                _log.Trace("invalid device path received: " + rawName);
                return false;
            }

            string relevantPart = rawName.Substring(slashIndex + 1);
            string[] segments = relevantPart.Split('#');

            // '\\?\HID#VID_413C&PID_B06E#...' then ["HID", "VID_413C&PID_B06E", ...]
            if (segments.Length < 2)
            {
                _log.Error("invalid device name").Debug("device name: " + rawName);
                return false;
            }

            string hidDevicePath = $"{segments[0]}\\{segments[1]}";

            return string.Equals(hidDevicePath, expectedName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Each Dispose is guarded separately, so a failure in the first still disposes the second and
    /// cancels the timer.
    /// </summary>
    private void Event_CloseDown()
    {
        try
        {
            _dockEventListener?.Dispose();
        }
        catch (Exception e)
        {
            _log.Error("DockCollector: failed to unsubscribe DeviceChangeEvent").Debug(e);
        }

        try
        {
            _resumeEventListener?.Dispose();
        }
        catch (Exception e)
        {
            _log.Error("DockCollector: failed to unsubscribe SuspendResumeNotificationEvent").Debug(e);
        }

        _dockEventListener = null;
        _resumeEventListener = null;

        // Cancelling ends the periodic loop at its current or next delay.
        _reportCts?.Cancel();
        _reportCts = null;
    }

    #endregion

    #region ***** Dock Data Getter *************************************************

    /// <summary>
    /// See <see cref="IDockDataRetriever.GetAllDockData" />.
    /// </summary>
    public List<(ItemId id, DockInfo info, DateTimeOffset now)> GetAllDockData()
    {
        var result = new List<(ItemId id, DockInfo info, DateTimeOffset now)>();

        lock (_dockDiagWrapper)
        {
            try
            {
                // The configuration holds one line per dock, each with three comma-separated
                // fields: the first is used as marketing name and the second as service tag.
                string configList = _dockDiagWrapper.GetConfiguration() ??
                                    throw new DtpException("GetConfiguration() returned null");

                var configs = configList.Split(['\n'], StringSplitOptions.RemoveEmptyEntries);
                foreach (var config in configs)
                {
                    var items = config.Split(',').Select(s => s.Trim()).ToArray();

                    string servicetag;
                    // A line without exactly three fields, or with a blank tag, is logged and
                    // skipped, and later lines are still processed.
                    if (items.Length != 3 || (servicetag = items[1]) is null || string.IsNullOrWhiteSpace(servicetag))
                    {
                        _log.Error("invalid dock configure string").Debug("dock configure string: "+ config);
                        continue;
                    }

                    // need to call Enumerate() before calling other methods
                    _dockDiagWrapper.Enumerate(servicetag);

                    // Uppercased so that set entries and "Dock_" ids use one casing.
                    string? path = _dockDiagWrapper.GetHidPath(servicetag)?.ToUpper();
                    if (path is null || string.IsNullOrWhiteSpace(path))
                    {
                        _log.Error("HID path of the dock is null or empty").Debug("serviceTag of the dock: " + servicetag);
                        continue;
                    }

                    // For example, a value of 3 gives "CABLE_ID_130W_TBT", while an unlisted value
                    // such as 9 gives a null name.
                    var moduleTypeValue = (uint)_dockDiagWrapper.GetModuleType(servicetag);
                    var dock = new DockInfo
                    {
                        Description = "Dock",
                        ServiceTag = servicetag,
                        MarketingName = !string.IsNullOrWhiteSpace(items[0])
                            ? items[0]
                            : _dockDiagWrapper.GetMarketingName(servicetag),
                        FirmwareVersion = _dockDiagWrapper.GetFirmwareVersion(servicetag),
                        DevicePath = path,
                        ModuleType = moduleTypeValue,
                        ModuleTypeName = ModuleTypeNames.TryGetValue(moduleTypeValue, out string? name) ? name : null
                    };

                    dock.Capability.Add("Dock");
                    // "Dock_" ids keep dock records apart from the "DockEvent_" ids of state
                    // events; each dock gets its own read time.
                    result.Add((new ItemId("Dock_" + path), dock, DateTimeOffset.UtcNow));
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining lines, but docks already gathered are kept and
                // returned.
                _log.Error("failed to collect dock device information").Debug(e);
            }

            // The set is replaced by the result even after a failure, so a dock missed by this run
            // no longer counts as connected.
            lock (_connectedDevicePaths)
            {
                _connectedDevicePaths.Clear();
                foreach (var item in result)
                {
                    _connectedDevicePaths.Add(item.info.DevicePath);
                }
            }
        }

        return result;
    }
    #endregion
}
