/*
 * Turns device-change notifications into queued DeviceState records and hands them out in batches.
 * OnStart finds the system-notification plugin and runs a listener that calls
 * OnDeviceStateChangeEventHandler, and OnStop disposes that listener. The handler reads the WMI
 * property data of the device and derives its function from the PnP class. It derives its
 * connection from the device ID prefix or from known Bluetooth serials, and adds USB port details
 * for USB devices. It then enqueues the record and raises a value-changed notification.
 * CollectDeviceStateEvent drains the queue under the same lock the handler uses, so each queued
 * record is returned once and in arrival order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.SystemNotification;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;
using Google.Protobuf.WellKnownTypes;
using DeviceState = Torritix.TechHub.Datatypes.DeviceState;


namespace Torritix.TechHub.Plugins
{
    [DtpPlugin($"{Id}", $"{Name}", $"{Description}")]
    public class DeviceStateCollector : BaseCollectorPlugin
    {
        private const string Id = "{f815391e-8dc8-4e34-9ef0-59138e407e8f}";
        private const string Name = "Device-state Collector Plugin";
        private const string LogId = "DevState";
        private const string Description = "Collect the information of device-state";

        private IEventListener? _eventListener;
        private readonly ItemId _itemId = new ItemId("DeviceState");

        /// <summary>
        /// The datatype ID is read from the metadata of a throwaway DeviceState, so it matches the
        /// records the handler builds.
        /// </summary>
        private readonly DatatypeId _datatypeId = new DeviceState().Metadata.DatatypeId;

        /// <summary>
        /// Pending records between collections. The handler and CollectDeviceStateEvent both touch
        /// it only while holding a lock on the queue itself.
        /// </summary>
        private readonly Queue<DeviceState> _cachedDeviceEvents = new();

        public DeviceStateCollector(IAgent agent) : base(LogId)
        {
        }

        public override void OnStart()
        {
            using (DebugEx.TraceEntryAndExit())
            {
                try
                {
                    // If the notification plugin is not loaded, the exception thrown below is
                    // caught and only logged. OnStart then returns normally and _eventListener
                    // stays null.
                    var tempSupport = _agent.PluginManager.FindPlugin<ISystemNotificationSupport>();
                    if (tempSupport == null)
                    {
                        throw new PluginNotReadyException($"plugin of {nameof(ISystemNotificationSupport)} is not found");
                    }
                    // The listener delivers each DeviceStateChangedEvent to
                    // OnDeviceStateChangeEventHandler once RunAsync has started it.
                    _eventListener = tempSupport.GetEventListener<DeviceStateChangedEvent>(OnDeviceStateChangeEventHandler);
                    _eventListener.RunAsync();

                }
                catch (Exception ex)
                {
                    _log.Error($"{nameof(DeviceStateCollector)}: failed to register DeviceStateChangedEvent")
                        .Debug(ex);
                }
            }
        }

        public override void OnStop()
        {
            using (DebugEx.TraceEntryAndExit())
            {
                try
                {
                    // If OnStart never assigned the listener, this dereference throws, and the
                    // catch logs it as a failed deregistration.
                    _eventListener!.Dispose();
                }
                catch (Exception ex)
                {
                    _log.Error($"{nameof(DeviceStateCollector)}: failed to deregister {nameof(DeviceStateChangedEvent)}")
                        .Debug(ex);
                }
            }
        }

        public void OnDeviceStateChangeEventHandler(DeviceStateChangedEvent arg)
        {
            try
            {
                // Only Added and Changed events are accepted. Any other state throws here, is
                // caught at the end of the method and logged, and nothing is queued or notified.
                if (!(arg.State == DeviceStateChangedEvent.DeviceState.Added || arg.State == DeviceStateChangedEvent.DeviceState.Changed))
                {
                    throw new ArgumentException($"invalid device state from {nameof(DeviceStateChangedEvent)}: {(uint) arg.State}");
                }
                // Added maps to EventType.Add and Changed maps to EventType.Change. The event's
                // own time is kept as TimeOfOccurrence.
                DeviceState datatypeDeviceState = new DeviceState
                {
                    Type = arg.State == DeviceStateChangedEvent.DeviceState.Added
                        ? DeviceState.Types.EventType.Add
                        : DeviceState.Types.EventType.Change,
                    //The time when the event occurred
                    TimeOfOccurrence = Timestamp.FromDateTime(arg.OccurrenceTime)
                };
                _log.Debug($"device state: {datatypeDeviceState.Type}");

                // A null result means the function type was Unknown or building the data failed.
                // The event is then dropped without a notification.
                var deviceDataEx = CreateDeviceDataEx(datatypeDeviceState.Type, arg.PropertyData);
                if (deviceDataEx == null)
                {
                    return;
                }
                DeviceState data = deviceDataEx.Data;
                // Fields are copied from the built record, so Description ends up as the fixed
                // text "DeviceState" set in CreateDeviceDataEx.
                datatypeDeviceState.IsPresent = data.IsPresent;

                if(data.Capability != null)
                {
                    datatypeDeviceState.Capability.Add(data.Capability);
                }
                datatypeDeviceState.Caption = data.Caption;
                datatypeDeviceState.Description = data.Description;
                datatypeDeviceState.Manufacturer = data.Manufacturer;
                datatypeDeviceState.DeviceClass = data.DeviceClass;
                datatypeDeviceState.DeviceID = data.DeviceID;
                datatypeDeviceState.PnPClass = data.PnPClass;
                datatypeDeviceState.FunctionType = data.FunctionType;
                datatypeDeviceState.ConnectionType = data.ConnectionType;

                // For USB connections, the port number and capability come from a fresh
                // enumeration of USB data. When no port matches, a default UsbData supplies these
                // values.
                if(datatypeDeviceState.ConnectionType == DeviceState.Types.DeviceConnectionType.Usb)
                {
                    var portData = GetUsbPortData(datatypeDeviceState.DeviceID);
                    datatypeDeviceState.PortNumber = portData.PortNumber;
                    datatypeDeviceState.Capability.Add(portData.Capability);
                }

                // The record is enqueued before the notification is raised, so a collection
                // prompted by that notification can find it.
                lock (_cachedDeviceEvents)
                {
                    _cachedDeviceEvents.Enqueue(datatypeDeviceState);
                }
                
                // The notification carries only the event time and the datatype and item IDs; the
                // record itself waits in the queue.
                OnDatatypeValueChanged(new DatatypeValueChangedArg(arg.OccurrenceTime, _datatypeId,_itemId));
            }
            catch (Exception e)
            {
                _log.Error($"{nameof(DeviceStateCollector)}:Failed to wrap device-state")
                    .Debug(e);
            }
        }

        /// <summary>
        /// Returns an empty list when nothing is queued; otherwise it empties the whole queue into
        /// the result.
        /// </summary>
        [CollectionMethod]
        private List<CollectionDatatypeItem<DeviceState>> CollectDeviceStateEvent(ItemId itemId, CancellationToken t)
        {
            var returnValue = new List<CollectionDatatypeItem<DeviceState>>();
            lock (_cachedDeviceEvents)
            {
                // The first record is peeked before draining so that its timestamp can be reused
                // for the whole batch.
                if (!_cachedDeviceEvents.TryPeek(out var firstDeviceState))
                {
                    return returnValue;
                }

                while (_cachedDeviceEvents.Any())
                {
                    // Every item gets the first record's time. For example, records at t1 and then
                    // t2 both come back stamped t1.
                    returnValue.Add(new CollectionDatatypeItem<DeviceState>(_cachedDeviceEvents.Dequeue(),
                        _itemId, firstDeviceState.TimeOfOccurrence.ToDateTimeOffset()));
                }

            }

            return returnValue;
        }

       

        /// <summary>
        /// Returns null, and so drops the event, when the PnP class maps to Unknown or when any
        /// step throws.
        /// </summary>
        private DeviceDataEx? CreateDeviceDataEx(DeviceState.Types.EventType eventType, PropertyDataCollection propertyData) {
            try
            {
                //Get function type and connection type based on device ID
                var (functionType, connectionType) = GetFunctionTypeConnectionTypeOfDevice(propertyData);
                if(functionType == DeviceState.Types.DeviceFunctionType.Unknown)
                    return null;
                
                //Collect device data specific to the event
                var deviceEx = new DeviceDataEx() {
                    ItemId = new ItemId("DeviceState"),
                    CollectionTime = DateTimeOffset.UtcNow,
                    Data = new DeviceState() {
                        Type = eventType,
                        DeviceID = propertyData["DeviceID"]?.Value?.ToString() ?? string.Empty,
                        Description = "DeviceState",
                        Manufacturer = propertyData["Manufacturer"]?.Value?.ToString() ?? string.Empty,
                        Caption = propertyData["Caption"]?.Value?.ToString() ?? string.Empty,
                        PnPClass = propertyData["PnPClass"]?.Value?.ToString() ?? string.Empty,
                        IsPresent = Convert.ToBoolean(propertyData["Present"]?.Value),
                        FunctionType = functionType,
                        ConnectionType = connectionType
                    }
                };

                return deviceEx;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to create DeviceDataEx")
                    .Debug(ex, "An exception occurred while creating DeviceDataEx");

                return null;
            }
        }
        
        /// <summary>
        /// The checks run in order and the first match wins. Bluetooth comes first, so an ID
        /// starting with "USB" whose serial appears in the Bluetooth data is classed as Bluetooth.
        /// If no check matches, the result is Unknown.
        /// </summary>
        private DeviceState.Types.DeviceConnectionType GetConnectionType(string? deviceId)
        {
            if (IsBluetoothDevice(deviceId)) return DeviceState.Types.DeviceConnectionType.Bluetooth;
            if (IsUsbDevice(deviceId)) return DeviceState.Types.DeviceConnectionType.Usb;
            if (IsHdmiDevice(deviceId)) return DeviceState.Types.DeviceConnectionType.Hdmi;
            if (IsAudioJackDevice(deviceId)) return DeviceState.Types.DeviceConnectionType.Audiojack;
            if (IsMediaCardDevice(deviceId)) return DeviceState.Types.DeviceConnectionType.Mediacard;
            return DeviceState.Types.DeviceConnectionType.Unknown;
        }

        private (DeviceState.Types.DeviceFunctionType function, DeviceState.Types.DeviceConnectionType connection) GetFunctionTypeConnectionTypeOfDevice(PropertyDataCollection propertyData)
        {
            // A blank DeviceID, or a PNPClass value that is not a string, returns Unknown for both
            // types. The prefix checks below rely on this for a non-null ID.
            var deviceId = propertyData["DeviceID"]?.Value.ToString();
            var functionType = DeviceState.Types.DeviceFunctionType.Unknown;
            var connectionType = DeviceState.Types.DeviceConnectionType.Unknown;

            if (string.IsNullOrWhiteSpace(deviceId) || propertyData["PNPClass"].Value is not string pnpClass)
            {
                return (functionType, connectionType);
            }

            // Matching is case-insensitive through ToUpper. For example, "AudioEndpoint" and
            // "Media" both map to Audio, and any class not listed maps to Unknown.
            functionType = pnpClass.ToUpper() switch
            {
                "MOUSE" => DeviceState.Types.DeviceFunctionType.Mouse,
                "AUDIOENDPOINT" => DeviceState.Types.DeviceFunctionType.Audio,
                "MEDIA" => DeviceState.Types.DeviceFunctionType.Audio,
                "MONITOR" => DeviceState.Types.DeviceFunctionType.Monitor,
                "USB" => DeviceState.Types.DeviceFunctionType.Usb,
                "CAMERA" => DeviceState.Types.DeviceFunctionType.Camera,
                "KEYBOARD" => DeviceState.Types.DeviceFunctionType.Keyboard,
                _ => DeviceState.Types.DeviceFunctionType.Unknown
            };
            connectionType = GetConnectionType(deviceId);

            return (functionType, connectionType);
        }

        private bool IsUsbDevice(string? deviceId)
        {
            // The null-forgiving operator holds because the only caller passes an ID that has
            // already passed the blank check.
            return deviceId!.StartsWith("USB", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// All Bluetooth static data is read again on every call, once for each event that reaches
        /// connection classification.
        /// </summary>
        private bool IsBluetoothDevice(string? deviceId)
        {
            //Get data from BluetoothCollector
            List<BluetoothStaticDataEx> bluetoothStaticData = new BluetoothStaticRetriever(_log).GetAllBluetoothStaticData();

            //Split the device ID to get the serial number
            var deviceID = deviceId!.Split('_').Last();
            // The serial is the text after the last '_', cut at the first '&'. For example,
            // "ABC_12AB&0" gives "12AB".
            if (deviceID.Contains('&'))
            {
                deviceID = deviceID.Split('&').First();
            }

            //Check the serial number exist in the bluetooth static data or not
            var bluetoothCount = bluetoothStaticData.Where(b => b.ItemId.ToString().Contains(deviceID)).Count();

            // The device also counts as Bluetooth when its ID starts with "BL", even with no
            // serial match.
            return bluetoothCount > 0 || deviceId.StartsWith("BL", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsHdmiDevice(string? deviceId)
        {
            return deviceId!.StartsWith("DISPLAY", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsAudioJackDevice(string? deviceId)
        {
            return deviceId!.StartsWith("SWD", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The query flattens two levels of UsbPorts. The first level keeps ports whose
        /// DeviceInstanceId differs from deviceID. The second keeps their child ports whose ID
        /// equals deviceID, ignoring case. The first match is returned, or a new UsbData if none is
        /// found.
        /// </summary>
        private UsbData GetUsbPortData(string deviceID)
        {
            //Get data from UsbCollector
            List<UsbDataEx> usbData = new UsbRetriever(_log).GetAllUSBData();

            //Get UsbData in UsbData
            IEnumerable<UsbData> usbPortData = usbData
                                     .SelectMany(usb => usb.Data.UsbPorts
                                     .Where(p => string.Compare(p.DeviceInstanceId, deviceID, StringComparison.OrdinalIgnoreCase) != 0))
                                     .SelectMany(p => p.UsbPorts
                                     .Where(port => string.Compare(port.DeviceInstanceId, deviceID, StringComparison.OrdinalIgnoreCase) == 0));

            //Get the first data to be returned
            return usbPortData.FirstOrDefault() ?? new UsbData();
        }

        private bool IsMediaCardDevice(string? deviceId)
        {
            return deviceId!.StartsWith("MED", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Holds one built DeviceState with its item ID and UTC creation time; the handler reads
        /// only Data.
        /// </summary>
        public class DeviceDataEx
        {
            public ItemId ItemId { get; init; }
            public DateTimeOffset CollectionTime { get; init; }
            public DeviceState Data { get; init; }
        }
    }
}
