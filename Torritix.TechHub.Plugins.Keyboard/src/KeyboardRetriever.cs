/*
 * Enumerates the devices of one device class, builds a KeyboardDataEx for each, and returns them.
 * A device whose record cannot be built is logged and skipped. The result is null when the
 * enumeration finds no device. It can be an empty list when every device fails.
 */
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins;

public interface IKeyboardRetriever
{
    List<KeyboardDataEx>? GetAllKeyboardData();
}

public class KeyboardRetriever(IDtpLog log) : IKeyboardRetriever
{
    private readonly IDtpLog _log = log;
    /// <summary>
    /// This class GUID is passed to the enumeration, so only devices of that class are returned.
    /// </summary>
    private const string KeyboardGUID = "{4d36e96b-e325-11ce-bfc1-08002be10318}";
    /// <summary>
    /// Get keyboard data
    /// </summary>
    public List<KeyboardDataEx>? GetAllKeyboardData()
    {
        var keyboardInfosList = new List<DeviceEnumeration.DeviceInformation>();
        // The enumeration fills the list passed in rather than returning one.
        DeviceEnumeration.GetAllDevInfoForClassGuid(KeyboardGUID, keyboardInfosList);

        // Null here means no device was found. The collector turns it into an empty result.
        if ((keyboardInfosList == null)
            || keyboardInfosList.Count == 0)
        {
            return null;
        }

        var result = new List<KeyboardDataEx>(keyboardInfosList.Count);

        foreach (var keyboardInfo in keyboardInfosList)
        {
            var deviceData = CreateKeyboardDataEx(keyboardInfo);
            // A null record means the builder already caught and logged an exception. The device
            // is left out, so the result can be shorter than the device list.
            if (deviceData == null)
            {
                _log.Error(KeyboardCollector.ErrorMessage)
                    .Debug($"{nameof(GetAllKeyboardData)}: Fail to get this product {keyboardInfo.DeviceId} info, skip to next.");
            }
            else
            {
                result.Add(deviceData);
            }
        }
        return result;
    }

    private KeyboardDataEx? CreateKeyboardDataEx(DeviceEnumeration.DeviceInformation? keyboardInfo)
    {
        try
        {
            // The WMI driver query runs only when the device names a service; otherwise DriverName
            // stays null. Any exception it throws is caught below.
            var driverName = string.IsNullOrEmpty(keyboardInfo!.Service) ? null : WmiQueryHelper.QuerySystemDriverProperty(keyboardInfo.Service);

            var deviceDataEx = new KeyboardDataEx()
            {
                ItemId = new ItemId($"Keyboard_{keyboardInfo.DeviceId}"),
                CollectionTime = DateTimeOffset.UtcNow,
                Data = new KeyboardData()
                {
                    Name = keyboardInfo.Name,
                    IsPresent = keyboardInfo.IsPresent,
                    DeviceID = keyboardInfo.DeviceId,
                    Description = "Keyboard",
                    Enumerator = keyboardInfo.Enumerator,
                    Manufacturer = keyboardInfo.Manufacturer,
                    PDO = keyboardInfo.PDO,
                    Service = keyboardInfo.Service,
                    PnPClass = keyboardInfo.PnPClass,
                    DriverName = driverName,
                    DriverVersion = keyboardInfo.DriverVersion,
                    DriverDateTimeStamp = Timestamp.FromDateTime(DateTime.SpecifyKind(keyboardInfo.DriverDate, DateTimeKind.Utc)),
                    DriverProvider = keyboardInfo.DriverProvider
                }
            };
            // These repeated fields are filled after the object initializer, once the message
            // exists.
            deviceDataEx.Data.Capability.Add("Keyboard");
            deviceDataEx.Data.HardwareIds.Add(keyboardInfo.HardwareIds);
            return deviceDataEx;
        }
        catch (Exception e)
        {
            // Any failure in building a device's record returns null, so one bad device does not
            // stop the others from being collected.
            _log.Error(KeyboardCollector.ErrorMessage)
                .Debug($"{nameof(CreateKeyboardDataEx)}: An exception occurred while creating {nameof(KeyboardDataEx)} : {e}");
            return null;
        }
    }
}
