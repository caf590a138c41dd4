using System.Management;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins;

/// <summary>A Bluetooth device as the device-state collector compares against it: its item id is its device instance id.</summary>
public class BluetoothStaticDataEx
{
    public ItemId ItemId { get; init; }
}

/// <summary>Reads the paired Bluetooth devices (Win32_PnPEntity of the Bluetooth class).</summary>
public class BluetoothStaticRetriever(IDtpLog log)
{
    public List<BluetoothStaticDataEx> GetAllBluetoothStaticData()
    {
        using var searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_PnPEntity WHERE PNPClass = 'Bluetooth'");
        using var devices = searcher.Get();
        var result = devices.Cast<ManagementBaseObject>().Select(d => new BluetoothStaticDataEx { ItemId = new ItemId((string)d["DeviceID"]) }).ToList();
        log.Debug($"{result.Count} Bluetooth device(s)");
        return result;
    }
}

/// <summary>A USB controller with the hubs below it, each with its ports.</summary>
public class UsbDataEx
{
    public ItemId ItemId { get; init; }

    public UsbData Data { get; init; } = new();
}

/// <summary>
/// Reads the USB tree: each controller (Win32_USBController), the hubs on it (Win32_USBControllerDevice) and the
/// devices each hub holds, with the port number of their location ("Port_#0002.Hub_#0001").
/// </summary>
public class UsbRetriever(IDtpLog log)
{
    private static readonly string[] Keys = ["DEVPKEY_Device_Parent", "DEVPKEY_Device_LocationInfo"];

    public List<UsbDataEx> GetAllUSBData()
    {
        var result = new List<UsbDataEx>();
        var parents = new Dictionary<string, List<(string Id, uint Port)>>(StringComparer.OrdinalIgnoreCase);
        using (var devices = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB%'").Get())
        {
            foreach (ManagementObject device in devices)
            {
                var keys = device.GetMethodParameters("GetDeviceProperties");
                keys["devicePropertyKeys"] = Keys;
                var properties = ((ManagementBaseObject[])device.InvokeMethod("GetDeviceProperties", keys, null)["deviceProperties"])
                    .ToDictionary(p => (string)p["KeyName"], p => p["Data"] as string);
                var location = properties.GetValueOrDefault("DEVPKEY_Device_LocationInfo") ?? string.Empty;
                var port = location.StartsWith("Port_#") && location.Length >= 10 && uint.TryParse(location[6..10], out var n) ? n : 0;
                var parent = properties.GetValueOrDefault("DEVPKEY_Device_Parent") ?? string.Empty;
                if (!parents.TryGetValue(parent, out var children))
                {
                    parents[parent] = children = [];
                }

                children.Add(((string)device["DeviceID"], port));
            }
        }

        UsbData Node(string id, uint port)
        {
            var node = new UsbData { DeviceInstanceId = id, PortNumber = port };
            node.UsbPorts.Add(parents.GetValueOrDefault(id, []).Select(c => Node(c.Id, c.Port)));
            return node;
        }

        using (var controllers = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_USBController").Get())
        {
            foreach (ManagementBaseObject controller in controllers)
            {
                var id = (string)controller["DeviceID"];
                result.Add(new UsbDataEx { ItemId = new ItemId(id), Data = Node(id, 0) });
            }
        }

        log.Debug($"{result.Count} USB controller(s)");
        return result;
    }
}
