/*
 * Builds a list of monitor descriptions on Windows by combining the monitor driver's registry
 * enumeration, the EDID bytes stored per device, WMI and the User32 display APIs. GetAllMonitors
 * reads a count and, for each index, CreateMonitorInfoExByIndex resolves the same indexed registry
 * value to a device instance path, parses that device's EDID and fills a MonitorInfo.
 * FillDriverData then adds driver details, the current resolution and the DeviceKey, and
 * FillMonitorId reads that DeviceKey to match a WMIMonitorID instance and hash a stable id.
 * Whether a monitor is built in comes from QueryDisplayConfig, which runs again on every read of
 * InternalMonitorId. A monitor whose collection fails is logged and left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Win32;
using PInvoke;
using static PInvoke.User32;
namespace Torritix.TechHub.Plugins;
public class MonitorInfoRetriever : IMonitorInfoRetriever
{
    /// <summary>
    /// Opened by full name, so it carries the HKLM prefix; its values are named by decimal index
    /// ("0", "1", ...) and each holds a device instance path that is appended to
    /// ControlSetEnumRegistryPath.
    /// </summary>
    private const string MonitorEnumRegistryPath = @"HKLM\System\CurrentControlSet\Services\monitor\Enum";
    /// <summary>
    /// Relative to HKLM: callers that open by full name prepend "HKLM\", while FillDriverData
    /// passes the relative form straight to GetRegKeyString.
    /// </summary>
    private const string ControlSetEnumRegistryPath = @"SYSTEM\CurrentControlSet\Enum";
    /// <summary>
    /// Joined with the device's Driver value to reach the driver class key that holds
    /// DriverVersion, DriverDate and ProviderName.
    /// </summary>
    private const string ControlClassEnumRegistryPath = @"System\CurrentControlSet\Control\Class";
    /// <summary>
    /// Its LogPixels value becomes TextDpi for every monitor; a missing value gives 0.
    /// </summary>
    private const string FontDpiRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\FontDPI";
    private const string LogPixelsRegistryKey = "LogPixels";

    private readonly Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog _log;

    /// <summary>
    /// Not cached, so each read runs a full display-config query.
    /// </summary>
    private uint? InternalMonitorId => GetInternalMonitorId();

    public MonitorInfoRetriever(Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog log) => _log = log;

    /// <summary>
    /// Resolves index to instance path, then reads the binary EDID value under that instance's
    /// Device Parameters subkey; returns null when the key or value is missing.
    /// </summary>
    private byte[] GetEDIDByIndex(int index)
    {
        using RegistryKey monitorEnumRegistryKey = RegistryHelper.OpenRegistryKeyFromFullName(MonitorEnumRegistryPath);
        string monitorKeyAtIndex = RegistryHelper.GetRegKeyString(monitorEnumRegistryKey, index.ToString(), "");
        string eDIDRegkeyPath = "HKLM" + @"\" + ControlSetEnumRegistryPath + @"\" + monitorKeyAtIndex + @"\Device Parameters";
        using RegistryKey eDIDkey = RegistryHelper.OpenRegistryKeyFromFullName(eDIDRegkeyPath);
        if (eDIDkey == null)
        {
            _log.Error("Failure during the collection of Monitor information.").Debug("GetEDIDByIndex: Registry " + eDIDRegkeyPath + " cannot be opened.");
            return null;
        }
        object eDIDObject = eDIDkey.GetValue("EDID");
        if (eDIDObject == null)
        {
            _log.Error("Failure during the collection of Monitor information.").Debug("GetEDIDByIndex: Registry value EDID does not exist under " + eDIDRegkeyPath + ".");
            return null;
        }
        // The as-cast also gives null for a value that is not binary, which the caller handles
        // like a missing EDID.
        return eDIDObject as byte[];
    }

    /// <summary>
    /// Returns the first HardwareID entry with everything up to and including its first backslash
    /// removed, e.g. "MONITOR\ABC1234" becomes "ABC1234"; an absent or empty value gives an empty
    /// string.
    /// </summary>
    private static string GetHardwareIdByIndex(int index)
    {
        string hardwareIdPath;
        using (RegistryKey registryKey = RegistryHelper.OpenRegistryKeyFromFullName(MonitorEnumRegistryPath))
        {
            string monitorKeyAtIndex = RegistryHelper.GetRegKeyString(registryKey, index.ToString(), "");
            hardwareIdPath = "HKLM" + @"\" + ControlSetEnumRegistryPath + @"\" + monitorKeyAtIndex;
        }
        using RegistryKey key = RegistryHelper.OpenRegistryKeyFromFullName(hardwareIdPath);
        string hardwareId = (key.GetValue("HardwareID") as string[])?.FirstOrDefault();
        if (string.IsNullOrEmpty(hardwareId))
        {
            return string.Empty;
        }
        // An entry with no backslash is returned whole.
        int separatorIndex = hardwareId.IndexOf('\\');
        if (separatorIndex != -1)
        {
            hardwareId = hardwareId.Substring(separatorIndex + 1, hardwareId.Length - (separatorIndex + 1));
        }
        return hardwareId;
    }

    /// <summary>
    /// Also sets DeviceKey, which CreateMonitorInfoExByIndex needs afterwards for FillMonitorId,
    /// InstanceId and the internal-monitor test.
    /// </summary>
    private void FillDriverData(int index, MonitorInfo monitorInfo)
    {
        // DriverDate is read as month-day-year, e.g. "06-21-2006" is 21 June 2006, then tagged as
        // UTC without shifting; text that does not parse leaves DriverDate unset.
        string dateFormat = "MM-dd-yyyy";
        DateTimeFormatInfo format = new DateTimeFormatInfo
        {
            ShortDatePattern = dateFormat
        };
        using RegistryKey monitorEnumRegistryKey = RegistryHelper.OpenRegistryKeyFromFullName(MonitorEnumRegistryPath);
        string monitorKeyAtIndex = RegistryHelper.GetRegKeyString(monitorEnumRegistryKey, index.ToString(), "");
        string key = ControlSetEnumRegistryPath + @"\" + monitorKeyAtIndex;
        // Driver names the subkey under the Class key; Service names the driver service whose path
        // is looked up through WMI.
        string driverKey = RegistryHelper.GetRegKeyString(key, "Driver", "");
        string driverPath = WmiQueryHelper.QuerySystemDriverProperty(RegistryHelper.GetRegKeyString(key, "Service", ""));
        string driverClassPath = ControlClassEnumRegistryPath + @"\" + driverKey;
        string driverVersion = RegistryHelper.GetRegKeyString(driverClassPath, "DriverVersion", "");
        string driverDate = RegistryHelper.GetRegKeyString(driverClassPath, "DriverDate", "");
        string driverProvider = RegistryHelper.GetRegKeyString(driverClassPath, "ProviderName", "");
        monitorInfo.DriverVersion = driverVersion;
        monitorInfo.DriverPath = driverPath;
        monitorInfo.DriverProvider = driverProvider;
        monitorInfo.DeviceKey = monitorKeyAtIndex;
        if (DateTime.TryParse(driverDate, format, DateTimeStyles.None, out var result))
        {
            monitorInfo.DriverDate = Timestamp.FromDateTime(DateTime.SpecifyKind(result, DateTimeKind.Utc));
        }
        // Matched against the DeviceKey strings reported by EnumDisplayDevices; null leaves the
        // four resolution fields unset.
        ScreenResolution screenResolution = GetScreenResolution(driverKey);
        if (screenResolution != null)
        {
            monitorInfo.HorizontalResolution = screenResolution?.HorizontalResolution;
            monitorInfo.VerticalResolution = screenResolution.VerticalResolution;
            monitorInfo.BitsPerPixel = screenResolution.BitsPerPel;
            monitorInfo.DisplayFrequencyInHz = screenResolution.DisplayFrequency;
        }
        else
        {
            _log.Error("Failure during the collection of Monitor information.").Debug($"No screen resolution data found for the monitor with index {index}");
        }
        using RegistryKey registryKey = RegistryHelper.OpenRegistryKeyFromFullName($"{Registry.LocalMachine}\\{key}");

        // Keeps the full first entry, prefix included, unlike Name, which uses the stripped form.
        string[] hardwareIds = (string[])registryKey.GetValue("HardwareID");
        monitorInfo.HardwareId = hardwareIds.FirstOrDefault();
    }

    /// <summary>
    /// Any exception inside is logged and turned into null, which GetAllMonitors skips.
    /// </summary>
    private MonitorInfoEx CreateMonitorInfoExByIndex(int index)
    {
        try
        {
            // Taken before the registry and WMI work, so CollectionTime marks the start of
            // collection.
            DateTimeOffset utcNow = DateTimeOffset.UtcNow;
            byte[] eDIDByIndex = GetEDIDByIndex(index);
            if (eDIDByIndex == null)
            {
                _log.Trace($"{"CreateMonitorInfoExByIndex"}: Fail to retrieve EDID with index {index}");
                return null;
            }
            string refreshRate = string.Empty;
            EdidParser edidParser = new EdidParser(eDIDByIndex);
            using DisposableEnumerable<System.Management.ManagementObject> monitorSettingWmiObjects = new SmarterWmiHelper2("root\\CIMV2", "Win32_DisplayControllerConfiguration").Get();
            // Only the first Win32_DisplayControllerConfiguration instance is read, so every
            // monitor gets the same refresh rate; none leaves it empty.
            System.Management.ManagementObject managementObject = monitorSettingWmiObjects?.ToList()?.FirstOrDefault();
            if (managementObject != null)
            {
                refreshRate = managementObject.GetValueOrDefault<string>("RefreshRate", (string)null);
            }
            string hardwareIdByIndex = GetHardwareIdByIndex(index);
            // Name falls back to "Monitor" plus the index, e.g. "Monitor2". PreferredTimingMode is
            // pixels, "@", rate and "Hz", so a rate of "60" ends in "@60Hz". The boolean flags
            // become 0 or 1 plus one, and Enum.Parse reads the text as the numeric value:
            // IsDigital true gives SignalType 2, false gives 1.
            MonitorInfo monitorInfo = new MonitorInfo
            {
                Name = (string.IsNullOrEmpty(hardwareIdByIndex) ? ("Monitor" + index) : hardwareIdByIndex),
                Description = "Monitor",
                IsTorritixMonitor = edidParser.TorritixMonitor,
                ModelName = edidParser.ModelName,
                SerialNumber = edidParser.Serial,
                HasServiceTag = edidParser.HasServiceTag,
                VendorSpecificData = edidParser.VendorData,
                WidthInMillimeters = edidParser.WidthInMillimeters,
                HeightInMillimeters = edidParser.HeightInMillimeters,
                DiagonalInInches = edidParser.DiagonalInInches,
                TextDpi = ReadIntegerValueFromRegistry(FontDpiRegistryPath, LogPixelsRegistryKey),
                ManufacturedYear = edidParser.ManufactureYear,
                ManufacturedWeek = edidParser.ManufactureWeek,
                ManufacturedWeekYear = edidParser.ManufacturedWeekYear,
                PreferredTimingMode = edidParser.PreferredHorizontalVerticalPixels + "@" + refreshRate + "Hz",
                SignalType = System.Enum.Parse<SignalType>((Convert.ToInt32(edidParser.IsDigital) + 1).ToString()),
                DisplayFrequencyType = System.Enum.Parse<DisplayFrequencyType>((Convert.ToInt32(edidParser.IsDisplayContinuousFrequency) + 1).ToString()),
                IsPreferredTimingModeIncludesNativeInformation = edidParser.IsPreferredTimingModeIncludesNativeInformation,
                IsStandardSRgbColorSpace = edidParser.IsStandardSRgbColorSpace,
                IsActiveOffSupported = edidParser.IsActiveOffSupported,
                IsSuspendModeSupported = edidParser.IsSuspendModeSupported,
                IsStandbyModeSupported = edidParser.IsStandbyModeSupported,
                EdidVersion = edidParser.EdidVersion.ToString(),
                GammaValue = edidParser.GammaValue
            };
            monitorInfo.Capability.Add("Monitor");
            // Both optional codes are shifted by one like the flags; a code without a value leaves
            // its field unset. The variable is reused for ColorBitDepthCode.
            ulong? dviStandardSupportCode = edidParser.DviStandardSupportCode;
            if (dviStandardSupportCode.HasValue)
            {
                monitorInfo.DviStandardSupport = System.Enum.Parse<DviStandardSupport>((dviStandardSupportCode + 1).ToString());
            }
            dviStandardSupportCode = edidParser.ColorBitDepthCode;
            if (dviStandardSupportCode.HasValue)
            {
                monitorInfo.ColorBitDepth = System.Enum.Parse<ColorBitDepth>((dviStandardSupportCode + 1).ToString());
            }
            // Digital codes are offset by 10 to keep them apart from analog ones: digital code 2
            // becomes 12 and parses as 13, while analog code 2 parses as 3.
            ulong colorEncodingFormatCode = edidParser.IsDigital ? (edidParser.ColorEncodingFormatCode + 10) : edidParser.ColorEncodingFormatCode;
            monitorInfo.ColorEncodingFormat = System.Enum.Parse<ColorEncodingFormat>((colorEncodingFormatCode + 1).ToString());
            // Order matters: FillMonitorId and the lines below read DeviceKey, which only
            // FillDriverData sets; before it, the key would be empty and the id skipped.
            FillDriverData(index, monitorInfo);
            FillMonitorId(monitorInfo.DeviceKey, monitorInfo);
            // "DISPLAY" is dropped and backslashes become underscores, e.g.
            // "DISPLAY\ABC1234\5&1a2b&0&UID4353" gives InstanceId
            // "Monitor_ABC1234_5&1a2b&0&UID4353"; without a DeviceKey it is "Monitor_" plus Name.
            string instanceSuffix = ((!string.IsNullOrWhiteSpace(monitorInfo.DeviceKey)) ? monitorInfo.DeviceKey.Replace("DISPLAY", "", StringComparison.OrdinalIgnoreCase).Replace("\\", "_") : ("_" + monitorInfo.Name));
            // Substring test: an internal target id of 4353 marks any DeviceKey containing
            // "UID4353". InternalMonitorId is read twice here, so the display config is queried
            // twice.
            monitorInfo.IsInternalMonitor = InternalMonitorId.HasValue && monitorInfo.DeviceKey.Contains("UID" + Convert.ToString(InternalMonitorId));
            return new MonitorInfoEx
            {
                InstanceId = "Monitor" + instanceSuffix,
                CollectionTime = utcNow,
                Info = monitorInfo
            };
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Monitor information.").Debug(ex, "CreateMonitorInfoExByIndex: An exception occurred while creating MonitorInfoEx");
            return null;
        }
    }

    /// <summary>
    /// Internal panels and embedded DisplayPort or UDI outputs count as built in.
    /// </summary>
    private static bool IsInternalVideoOutput(DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY videoOutputTechnologyType)
    {
        if (videoOutputTechnologyType == DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY.DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL || videoOutputTechnologyType == DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY.DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EMBEDDED || videoOutputTechnologyType == DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY.DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EMBEDDED)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the two-step pattern: ask for buffer sizes, then query into unmanaged buffers. It
    /// returns the target Id of the first path, including inactive ones, whose output technology is
    /// built in, and null when there is none or any step fails.
    /// </summary>
    private uint? GetInternalMonitorId()
    {
        uint pathCount = 0u;
        uint modeCount = 0u;
        if (GetDisplayConfigBufferSizes(QDC_FLAGS.QDC_ALL_PATHS, ref pathCount, ref modeCount) != 0)
        {
            _log.Trace("GetInternalMonitorId: Fail to retrieve display config buffer size.");
            return null;
        }
        IntPtr pathBuffer = IntPtr.Zero;
        IntPtr modeBuffer = IntPtr.Zero;
        try
        {
            pathBuffer = Marshal.AllocHGlobal((int)pathCount * Marshal.SizeOf(typeof(DISPLAYCONFIG_PATH_INFO)));
            modeBuffer = Marshal.AllocHGlobal((int)modeCount * Marshal.SizeOf(typeof(DISPLAYCONFIG_MODE_INFO)));
            // The call may lower pathCount to the number of entries actually written, and the loop
            // below uses that updated count.
            if (QueryDisplayConfig(QDC_FLAGS.QDC_ALL_PATHS, ref pathCount, pathBuffer, ref modeCount, modeBuffer, IntPtr.Zero) != 0)
            {
                _log.Trace("GetInternalMonitorId: Fail to query display config.");
                return null;
            }
            DISPLAYCONFIG_PATH_INFO[] paths = new DISPLAYCONFIG_PATH_INFO[pathCount];
            foreach (int item in Enumerable.Range(0, (int)pathCount))
            {
                int pathSize = Marshal.SizeOf(typeof(DISPLAYCONFIG_PATH_INFO));
                // Each entry is copied out of the unmanaged block at offset index times the struct
                // size.
                paths[item] = (DISPLAYCONFIG_PATH_INFO)Marshal.PtrToStructure(pathBuffer + item * pathSize, typeof(DISPLAYCONFIG_PATH_INFO));
                if (IsInternalVideoOutput(paths[item].TargetInfo.OutputTechnology))
                {
                    // Returning here still runs the finally block, so both buffers are freed.
                    return paths[item].TargetInfo.Id;
                }
            }
        }
        catch (Exception ex)
        {
            _log.Trace("GetInternalMonitorId: " + ex.Message);
        }
        finally
        {
            // FreeHGlobal does nothing for IntPtr.Zero, so this is also correct when allocation
            // failed early.
            Marshal.FreeHGlobal(pathBuffer);
            Marshal.FreeHGlobal(modeBuffer);
        }
        return null;
    }

    /// <summary>
    /// Collects indexes 0 to Count-1 of the monitor Enum key; a missing Count gives 0 and an empty
    /// list.
    /// </summary>
    public List<MonitorInfoEx> GetAllMonitors()
    {
        int monitorCount = RegistryHelper.GetRegKeyInt(@"System\CurrentControlSet\Services\monitor\Enum", "Count", 0);
        _log.Debug($"{"GetAllMonitors"}: The number of active monitor is {monitorCount}.");
        List<MonitorInfoEx> monitors = new(monitorCount);
        foreach (int item in Enumerable.Range(0, monitorCount))
        {
            MonitorInfoEx monitorInfoEx = CreateMonitorInfoExByIndex(item);
            if (monitorInfoEx == null)
            {
                _log.Error("Failure during the collection of Monitor information.").Debug($"{"GetAllMonitors"}: Fail to get monitor{item} info, skip to next.");
            }
            else
            {
                monitors.Add(monitorInfoEx);
            }
        }

        return monitors;
    }

    /// <summary>
    /// Returns 0 when the value is absent.
    /// </summary>
    private static int ReadIntegerValueFromRegistry(string path, string name)
    {
        using RegistryKey key = RegistryHelper.OpenRegistryKeyFromFullName(path);
        return RegistryHelper.GetRegKeyInt(key, name, 0);
    }

    /// <summary>
    /// The outer loop walks adapters and the inner loop walks each adapter's monitors. One struct
    /// is reused, so the adapter name is kept before the inner calls overwrite it. The first
    /// monitor whose DeviceKey contains the given key yields the settings of its adapter; an empty
    /// key matches the first monitor found.
    /// </summary>
    private ScreenResolution GetScreenResolution(string displayDeviceKey)
    {
        DisplayDevice displayDevice = default(DisplayDevice);
        displayDevice.SizeOfStruct = Marshal.SizeOf(displayDevice);
        try
        {
            uint adapterIndex = 0u;
            while (EnumDisplayDevices(null, adapterIndex++, ref displayDevice, 0u))
            {
                string deviceName = displayDevice.DeviceName;
                uint monitorIndex = 0u;
                while (EnumDisplayDevices(deviceName, monitorIndex++, ref displayDevice, 0u))
                {
                    if (displayDevice.DeviceKey.Contains(displayDeviceKey, StringComparison.OrdinalIgnoreCase))
                    {
                        return GetCurrentResolutionSettings(deviceName);
                    }
                }
                // The inner calls leave the struct holding monitor data, so its size field is set
                // again before the next adapter query.
                displayDevice.SizeOfStruct = Marshal.SizeOf(displayDevice);
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Monitor information.").Debug(ex, "displayDeviceKey: An exception occurred while fetching screen resolution");
        }
        return null;
    }

    private static ScreenResolution GetCurrentResolutionSettings(string deviceName)
    {
        int iModeNum = -2;
        DevMode lpDevMode = default(DevMode);
        // The size field must be set before the call so the API knows the struct layout.
        lpDevMode.Size = (ushort)Marshal.SizeOf(lpDevMode);
        if (EnumDisplaySettings(deviceName, iModeNum, ref lpDevMode))
        {
            return new ScreenResolution
            {
                HorizontalResolution = lpDevMode.PelsWidth,
                VerticalResolution = lpDevMode.PelsHeight,
                BitsPerPel = lpDevMode.BitsPerPel,
                DisplayFrequency = lpDevMode.DisplayFrequency
            };
        }
        return null;
    }

    /// <summary>
    /// Picks the WMIMonitorID instance whose InstanceName, up to its first underscore, equals
    /// deviceKey regardless of case, e.g. "DISPLAY\ABC1234\5&amp;1a2b&amp;0&amp;UID4353_0". It
    /// copies three name fields and hashes them together with EDID fields into MonitorId.
    /// </summary>
    private void FillMonitorId(string deviceKey, MonitorInfo monitorInfo)
    {
        if (string.IsNullOrEmpty(deviceKey))
        {
            _log.Error("Invalid deviceKey. Skip filling the MonitorId.");
            return;
        }
        using DisposableEnumerable<System.Management.ManagementObject> monitorIDWmiObjects = new SmarterWmiHelper2("root\\WMI", "WMIMonitorID")
            .Get();

        List<System.Management.ManagementObject> items = monitorIDWmiObjects?.ToList();

        if (items == null || !items.Any())
        {
            _log.Error("Cannot enumerate any WMIMonitorID instances. Skip filling the MonitorId.");
            return;
        }
        string monitorIdSource = string.Empty;
        try
        {
            System.Management.ManagementObject managementObject = items.FirstOrDefault((System.Management.ManagementObject m) => string.Equals((m.GetValueOrDefault<string>("InstanceName", (string)null) ?? string.Empty).Split('_')[0], deviceKey, StringComparison.OrdinalIgnoreCase));
            if (managementObject == null)
            {
                _log.Error("Unable to find a correspond MonitorId instance at monitor " + deviceKey + ". Skip filling the MonitorId.");
                return;
            }
            monitorInfo.UserFriendlyName = AsciiCharsToString(managementObject.GetValueOrDefault<ushort[]>("UserFriendlyName", (ushort[])null));
            monitorInfo.ProductCode = AsciiCharsToString(managementObject.GetValueOrDefault<ushort[]>("ProductCodeID", (ushort[])null));
            monitorInfo.ManufacturerName = AsciiCharsToString(managementObject.GetValueOrDefault<ushort[]>("ManufacturerName", (ushort[])null));
            // Order and content fix the id, so changing either changes every MonitorId; null parts
            // join as empty text.
            monitorIdSource = monitorInfo.ManufacturerName + monitorInfo.ManufacturedYear + monitorInfo.ProductCode + monitorInfo.SerialNumber + monitorInfo.ManufacturedWeek + monitorInfo.UserFriendlyName;
            if (!string.IsNullOrEmpty(monitorIdSource))
            {
                using SHA256 sha256 = SHA256.Create();
                // Lowercase hex of the SHA-256 digest: 64 characters.
                monitorInfo.MonitorId = string.Concat(from item in sha256.ComputeHash(Encoding.UTF8.GetBytes(monitorIdSource))
                                                      select item.ToString("x2"));
                return;
            }
            _log.Error("Empty concatenated string for hashing a MonitorId at monitor " + deviceKey + ".");
            monitorInfo.MonitorId = string.Empty;
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Monitor information.").Debug(ex, "FillMonitorId: An exception occurred while filling monitorId at monitor " + deviceKey);
        }
    }

    /// <summary>
    /// Narrows each code unit to a byte; Convert.ToByte throws for values above 255, which
    /// FillMonitorId catches. NULs are trimmed from both ends, so {65, 66, 0, 0} gives "AB".
    /// </summary>
    private static string AsciiCharsToString(ushort[] asciiChars)
    {
        if (asciiChars == null)
        {
            return string.Empty;
        }
        return Encoding.ASCII.GetString(asciiChars.Select(Convert.ToByte).ToArray()).Trim('\0');
    }
}
