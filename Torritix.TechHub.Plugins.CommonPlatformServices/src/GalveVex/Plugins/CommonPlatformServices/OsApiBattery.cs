/*
 * Reads one battery's data from WMI through an injected IOsApiCaller, as the Windows IBattery
 * implementation. Each reader queries a class in ROOT\WMI and picks the object whose InstanceName
 * equals the battery instance ID, ignoring case. Some readers then take that object's DeviceName
 * and look up the ROOT\CIMV2 Win32_Battery or Win32_PortableBattery object with the same name, or
 * for portable batteries a prefix-matching one. Capacity readers return mWh by default; for mAh
 * they divide by a voltage from the voltage readers. Failures are handled in three ways: log and
 * return a default (0, -1 or an empty string), log and rethrow, or throw DtpException when nothing
 * matched, while many IBattery members throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Versioning;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.GalveVex.Plugins.CommonPlatformServices
{
    /// <summary>
    /// The attribute marks the class as Windows-only, because the queries return System.Management
    /// objects; the platform compatibility analyzer warns on calls from code not guarded for
    /// Windows.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsApiBattery : IBattery
    {
        #region Constants
        /// <summary>
        /// Namespace for BatteryStaticData, BatteryFullChargedCapacity, BatteryStatus and
        /// BatteryCycleCount; every object read there is matched to this battery by comparing its
        /// InstanceName with BatteryInstanceId, ignoring case.
        /// </summary>
        internal const string RootWmiNamespace = @"ROOT\WMI";
        /// <summary>
        /// Namespace for Win32_Battery and Win32_PortableBattery, whose objects are matched by
        /// their Name property against a DeviceName read first from BatteryStaticData, not by the
        /// instance ID.
        /// </summary>
        internal const string RootCimv2Namespace = @"ROOT\CIMV2";
        internal const string Win32BatteryClass = "Win32_Battery";
        internal const string Win32PortableBatteryClass = "Win32_PortableBattery";
        /// <summary>
        /// BatteryStaticData is read for DesignedCapacity, DeviceName, ManufactureName and
        /// SerialNumber, and it is also the bridge from the instance ID to the device name used in
        /// ROOT\CIMV2.
        /// </summary>
        internal const string BatteryStaticDataClass = "BatteryStaticData";
        internal const string BatteryFCCapacityClass = "BatteryFullChargedCapacity";
        /// <summary>
        /// BatteryStatus is read for Voltage, RemainingCapacity, ChargeRate and DischargeRate, all
        /// keyed by InstanceName.
        /// </summary>
        internal const string BatteryStatusClass = "BatteryStatus";
        internal const string BatteryCycleCountClass = "BatteryCycleCount";

        #endregion Constants

        #region Private Fields

        /// <summary>
        /// May be null: every use goes through ?., so a missing logger turns logging off without
        /// failing. In chains like Info(...).Debug(ex), a null logger skips the whole chain.
        /// </summary>
        private IDtpLog _log;
        /// <summary>
        /// May be null: each query is made with ?., so a missing caller yields a null result set.
        /// Depending on the method, that is treated as a DtpException or as a silent default.
        /// </summary>
        private readonly IOsApiCaller _osApiCaller;

        #endregion Private Fields

        #region IBattery Implementation

        /// <summary>
        /// No argument is validated here; a null osApiCaller or log only shows up later as null
        /// query results or skipped logging.
        /// </summary>
        public OsApiBattery(string instanceId, IOsApiCaller osApiCaller, IDtpLog log)
        {
            // Compared against each WMI object's InstanceName with OrdinalIgnoreCase;
            // IsPortableBatteryActive alone also accepts a prefix match.
            BatteryInstanceId = instanceId;
            _log = log;
            _osApiCaller = osApiCaller;
        }

        /// <summary>
        /// This property and every member below whose body is a single throw have no implementation
        /// here, so callers of this class must expect NotSupportedException from them.
        /// </summary>
        public BatteryLocation BatteryLocation => throw new NotSupportedException();

        public string BatteryInstanceId { get; }

        public void ControlBatteryAnalytics(AnalyticsCommand cmdCode)
        {
            throw new NotSupportedException();
        }

        public bool GetAlarmMode()
        {
            throw new NotSupportedException();
        }

        public byte[] GetBatteryRawAnalytics()
        {
            throw new NotSupportedException();
        }

        public BitArray GetBatteryStatus()
        {
            throw new NotSupportedException();
        }

        public int GetBattman3Capability()
        {
            throw new NotSupportedException();
        }

        public bool GetCapacityMode()
        {
            throw new NotSupportedException();
        }

        public bool GetChargeControllerEnabled()
        {
            throw new NotSupportedException();
        }

        public bool GetChargeMode()
        {
            throw new NotSupportedException();
        }

        public bool GetConditionFlag()
        {
            throw new NotSupportedException();
        }

        public int GetCurrent()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns 0 when the caller is null, when no object matches, or when the query or the
        /// property read throws, so a 0 result does not show which of these happened.
        /// </summary>
        public int GetCycleCount()
        {
            int batteryCycleCount = 0;

            try
            {
                // The using declaration disposes the result set when the method exits, whether by
                // the return, a break or the catch.
                using var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryCycleCountClass);
                if (objects != null)
                {
                    foreach (var obj in objects)
                    {
                        string? instance = obj["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            // The value is unboxed as uint, and an unbox must name the exact boxed
                            // type, so any other boxed type throws InvalidCastException and the
                            // catch returns 0; the uint-to-int step wraps values above
                            // int.MaxValue to negatives in an unchecked context.
                            batteryCycleCount = (int)(uint)obj["CycleCount"];
                            _log?.Info($"OS API: {nameof(GetCycleCount)} : battery cycle count {batteryCycleCount}");
                            // The first matching object wins; any later object with the same
                            // InstanceName is ignored.
                            break;
                        }
                    }
                }

                return batteryCycleCount;
            }
            catch (Exception ex)
            {
                // Only the message is logged, at Debug; the exception is swallowed and the default
                // 0 is returned below.
                _log?.Debug("Exception when handling OS battery cycle count " + ex.Message);
            }
            return batteryCycleCount;
        }

        public int GetDesignCapacity(CapacityUnits? units = null)
        {
            // Returns DesignedCapacity of the first object whose InstanceName matches, or null
            // when none matches; a null query result throws DtpException, which reaches the outer
            // catch. A failed read on one object is logged and the scan moves on to the next
            // object.
            int? GetDesignCapacity()
            {
                using DisposableEnumerable<System.Management.ManagementObject>? managementObjects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass);
                if (managementObjects == null)
                {
                    throw new DtpException($@"Cannot reach the {RootWmiNamespace}\{BatteryStaticDataClass}");
                }
                foreach (var managementObject in managementObjects)
                {
                    try
                    {
                        string? instance = managementObject["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            return (int)(uint)managementObject["DesignedCapacity"];
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the object's WMI path at Info and the full exception at Debug;
                        // Path?.ToString() guards a missing path with the "(unknown)" text.
                        _log?.Info($"Cannot retrieve a property for battery {BatteryInstanceId} (WMI path is {managementObject.Path?.ToString() ?? "(unknown)"})")
                              .Debug(ex);
                    }
                }
                return null;
            }

            // A null units means mWh, so GetDesignCapacity() and
            // GetDesignCapacity(CapacityUnits.mWh) give the same result.
            var cu = units ?? CapacityUnits.mWh;
            // Rejects values cast from integers outside the enum, for example (CapacityUnits)99,
            // before any WMI query runs; this throw is outside the try and is not logged.
            if (!Enum.IsDefined(cu))
            {
                throw new ArgumentOutOfRangeException(nameof(units));
            }
            try
            {
                // Null means the set was reachable but no object yielded a value, which is turned
                // into a DtpException here.
                int? designCap = GetDesignCapacity();
                if (!designCap.HasValue)
                {
                    throw new DtpException($"The {BatteryInstanceId} battery's design capacity could not be retrieved");
                }
                _log?.Info($"OS API: {nameof(GetDesignCapacity)} : WMI battery design capacity {designCap}");
                switch (cu)
                {
                    case CapacityUnits.mAh:
                        // Scales the design voltage by 0.001, millivolts to volts, so that
                        // dividing mWh by volts yields mAh; GetDesignVoltage throws rather than
                        // returning a marker, so an unreadable voltage aborts the call.
                        double volt = GetDesignVoltage() * 0.001;
                        // The mAh case is reached only when units was given as mAh, since a null
                        // units becomes mWh, so the second test always holds here; only a reported
                        // voltage of zero is caught.
                        if (volt == 0 && units!.Value == CapacityUnits.mAh)
                        {
                            throw new DtpException("OS API battery design capacity in mAh cannot be computed because its voltage is 0.");
                        }

                        // Example: 50000 mWh with a design voltage of 11400 gives 11.4 V and 50000
                        // / 11.4 = 4385.96, which the int cast truncates to 4385.
                        return (int)(designCap / volt)!.Value;
                    case CapacityUnits.mWh:
                        return designCap.Value;
                    default:
                        // Reached only by a defined CapacityUnits value other than mAh and mWh.
                        throw new ArgumentException($"Unknown {cu} unit", "units");
                }
            }
            catch (Exception ex)
            {
                // Logs the message at Info and the full exception at Debug, then rethrows with
                // throw; so the original exception and stack trace reach the caller, including the
                // DtpExceptions raised above.
                _log?.Info("Exception when handling OS API battery design capacity " + ex.Message)
                      .Debug(ex);
                throw;
            }
        }

        /// <summary>
        /// Looks up the battery's DeviceName in BatteryStaticData, then reads DesignVoltage from
        /// the Win32_Battery object whose Name equals it, ignoring case. A null result set, a
        /// missing name or a missing match throws DtpException, and every exception is logged at
        /// Debug and rethrown, so this method never returns -1.
        /// </summary>
        public int GetDesignVoltage()
        {
            int designVoltage = -1;

            try
            {
                string battName;
                using (DisposableEnumerable<System.Management.ManagementObject>? objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass))
                {
                    if (objects == null)
                    {
                        throw new DtpException("No valid data returned by osApiCaller from BatteryStaticDataClass");
                    }

                    // Takes DeviceName from the first static object whose InstanceName matches;
                    // the result is null when none matches or DeviceName is not a string, and the
                    // check below rejects both cases. The ! only silences the nullable warning.
                    battName = objects
                        .Where(bat =>
                        {
                            string? instance = bat["InstanceName"] as string;
                            return instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase);
                        })
                        .Select(bat => bat["DeviceName"] as string)
                        .FirstOrDefault()!;

                    if (string.IsNullOrEmpty(battName))
                    {
                        throw new DtpException("Battery Name returned by osApiCaller from BatteryStaticDataClass is invalid");
                    }

                    // Nested so the ROOT\CIMV2 set is disposed first, at the end of its own block,
                    // and the static-data set after it.
                    using (DisposableEnumerable<System.Management.ManagementObject>? cimv2Objects = _osApiCaller?.MakeOsWmiQuery(RootCimv2Namespace, Win32BatteryClass))
                    {
                        if (cimv2Objects == null)
                        {
                            throw new DtpException("No valid data returned by osApiCaller from Win32BatteryClass");
                        }

                        // The Win32_Battery lookup runs once per static-data object and is logged
                        // each time; designVoltage keeps the result of the last pass, or stays -1
                        // if no pass runs.
                        foreach (var obj in objects)
                        {
                            designVoltage = cimv2Objects
                                .Where(bat =>
                                {
                                    string? name = bat["Name"] as string;
                                    return name != null && string.Equals(battName, name, StringComparison.OrdinalIgnoreCase);
                                })
                                .Select(bat => (int)(ulong)bat["DesignVoltage"])
                                .DefaultIfEmpty(-1)
                                .FirstOrDefault();

                            _log?.Info($"OS API: {nameof(GetDesignVoltage)} : battery design voltage {designVoltage}");
                        }

                        // -1 is the not-found marker set both at the start and by DefaultIfEmpty.
                        if (designVoltage == -1)
                        {
                            throw new DtpException("Unable to read battery design voltage using osApiCaller");
                        }

                        return designVoltage;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the message, at Debug, then rethrows the original exception.
                _log?.Debug("Exception when handling OS API battery design voltage " + ex.Message);
                throw;
            }
        }

        public string GetDeviceChemistry()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an empty string when the caller is null, nothing matches, or the read throws. It
        /// returns null when the matching object's DeviceName is not a string, because as yields
        /// null.
        /// </summary>
        public string GetDeviceName()
        {
            string deviceName = string.Empty;

            try
            {
                using var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass);
                if (objects != null)
                {
                    foreach (var obj in objects)
                    {
                        string? instance = obj["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            // The first matching object wins; the break below skips any later
                            // duplicates.
                            deviceName = obj["DeviceName"] as string;
                            _log?.Info("OS API: GetDeviceName : battery name " + deviceName);
                            break;
                        }
                    }
                }

                return deviceName;
            }
            catch (Exception ex)
            {
                // The exception is swallowed after a Debug log, and the value gathered so far is
                // returned.
                _log?.Debug("Exception when handling OS API battery device name " + ex.Message);
            }
            return deviceName;
        }

        public string GetEppid()
        {
            throw new NotSupportedException();
        }

        public int GetFullChargeCapacity(CapacityUnits? units = null)
        {
            // Returns FullChargedCapacity of the first matching object, or null when none matches.
            // A null query result throws DtpException, while a failed read on one object is logged
            // and skipped.
            int? GetFullChargeCapacity()
            {
                using DisposableEnumerable<System.Management.ManagementObject>? managementObjects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryFCCapacityClass);
                if (managementObjects == null)
                {
                    throw new DtpException($@"Cannot reach the {RootWmiNamespace}\{BatteryFCCapacityClass}");
                }
                foreach (var managementObject in managementObjects)
                {
                    try
                    {
                        string? instance = managementObject["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            return (int)(uint)managementObject["FullChargedCapacity"];
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Info($"Cannot retrieve a property for battery {BatteryInstanceId} (WMI path is {managementObject.Path?.ToString() ?? "(unknown)"})")
                              .Debug(ex);
                    }
                }
                return null;
            }

            // Null units defaults to mWh, the unit WMI reports, so no voltage query is made in
            // that case.
            var cu = units ?? CapacityUnits.mWh;
            if (!Enum.IsDefined(cu))
            {
                throw new ArgumentOutOfRangeException(nameof(units));
            }

            try
            {
                // Uses the battery's current voltage from GetVoltage for conversion, unlike
                // GetDesignCapacity, which uses the design voltage.
                var fullChargeCapacity = GetFullChargeCapacity();
                if (!fullChargeCapacity.HasValue)
                {
                    throw new DtpException($"The {BatteryInstanceId} battery's full charge capacity could not be retrieved");
                }
                _log?.Info($"OS API: {nameof(GetFullChargeCapacity)} : battery full charged capacity {fullChargeCapacity}");
                switch (cu)
                {
                    case CapacityUnits.mAh:
                        // GetVoltage returns -1 instead of throwing when it cannot read the value.
                        // In that case volt is -0.001 rather than 0, so this check also rejects
                        // negative values.
                        double volt = GetVoltage() * 0.001;
                        if (volt <= 0 && units!.Value == CapacityUnits.mAh)
                        {
                            throw new DtpException("OS API battery full charge capacity in mAh cannot be computed because its voltage is 0.");
                        }

                        // Example: 45000 mWh at a voltage of 12000 gives 12.0 V and 45000 / 12.0 =
                        // 3750 mAh; fractions are truncated by the int cast.
                        return (int)(fullChargeCapacity / volt)!.Value;
                    case CapacityUnits.mWh:
                        // mWh is returned as read, with no voltage query.
                        return fullChargeCapacity.Value;
                    default:
                        throw new ArgumentException($"Unknown {cu} unit", "units");
                }
            }
            catch (Exception ex)
            {
                // Logs at Info and Debug, then rethrows, so every failure, including the
                // DtpExceptions above, reaches the caller.
                _log?.Info("Exception when handling OS API battery full charge capacity " + ex.Message)
                      .Debug(ex);
                throw;
            }
        }

        public bool GetInternalChargeController()
        {
            throw new NotSupportedException();
        }

        public int GetIPScale()
        {
            throw new NotSupportedException();
        }

        public DateTime GetManufactureDate()
        {
            throw new NotSupportedException();
        }

        public uint GetManufacturerAccess()
        {
            throw new NotSupportedException();
        }

        public byte[] GetManufacturerData()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the ManufactureName property the same way GetDeviceName reads DeviceName. It
        /// returns an empty string on no match or failure, and null if the value is not a string.
        /// </summary>
        public string GetManufacturerName()
        {
            string manufacturerName = string.Empty;

            try
            {
                using var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass);
                if (objects != null)
                {
                    foreach (var obj in objects)
                    {
                        string? instance = obj["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            // as string yields null for a missing or non-string value, which is
                            // then logged and returned.
                            manufacturerName = obj["ManufactureName"] as string;
                            _log?.Info("OS API: GetManufacturerName : battery manufacturer name " + manufacturerName);
                            break;
                        }
                    }
                }

                return manufacturerName;
            }
            catch (Exception ex)
            {
                _log?.Debug("Exception when handling OS API battery manufacturer name " + ex.Message);
            }
            return manufacturerName;
        }

        public BitArray GetMode()
        {
            throw new NotSupportedException();
        }

        public bool GetPrimaryBattery()
        {
            throw new NotSupportedException();
        }

        public bool GetPrimaryBatterySupport()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the same two-step lookup as GetDesignVoltage, but reads EstimatedChargeRemaining
        /// from Win32_Battery. Every failure is logged at Debug and rethrown, so -1 is never
        /// returned.
        /// </summary>
        public int GetRelativeStateOfCharge()
        {
            int estimatedChargeRemaining = -1;

            try
            {
                string battName;
                using (DisposableEnumerable<System.Management.ManagementObject>? objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass))
                {
                    if (objects == null)
                    {
                        throw new DtpException("No valid data returned by osApiCaller from BatteryStaticDataClass");
                    }

                    // Null when no static object matches or DeviceName is not a string; the
                    // IsNullOrEmpty check below turns both into a DtpException.
                    battName = objects
                        .Where(bat =>
                        {
                            string? instance = bat["InstanceName"] as string;
                            return instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase);
                        })
                        .Select(bat => bat["DeviceName"] as string)
                        .FirstOrDefault()!;

                    if (string.IsNullOrEmpty(battName))
                    {
                        throw new DtpException("Battery Name returned by osApiCaller from BatteryStaticDataClass is invalid");
                    }

                    using (DisposableEnumerable<System.Management.ManagementObject>? cimv2Objects = _osApiCaller?.MakeOsWmiQuery(RootCimv2Namespace, Win32BatteryClass))
                    {
                        if (cimv2Objects == null)
                        {
                            throw new DtpException("No valid data returned by osApiCaller from Win32BatteryClass");
                        }

                        // EstimatedChargeRemaining is unboxed as ushort, then widened to int;
                        // DefaultIfEmpty(-1) supplies -1 when no Win32_Battery Name matches.
                        estimatedChargeRemaining = cimv2Objects
                            .Where(bat =>
                            {
                                string? name = bat["Name"] as string;
                                return name != null && string.Equals(battName, name, StringComparison.OrdinalIgnoreCase);
                            })
                            .Select(bat => (int)(ushort)bat["EstimatedChargeRemaining"])
                            .DefaultIfEmpty(-1)
                            .FirstOrDefault();

                        _log?.Info($"OS API: {nameof(GetRelativeStateOfCharge)} : battery estimated charge remaining {estimatedChargeRemaining}");
                        // A widened ushort lies in 0 to 65535, so -1 can only come from the
                        // DefaultIfEmpty marker.
                        if (estimatedChargeRemaining == -1)
                        {
                            throw new DtpException("Unable to read Estimated Charge Remaining using osApiCaller");
                        }

                        return estimatedChargeRemaining;
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Debug("Exception when handling OS API battery relative state of charge " + ex.Message);
                throw;
            }
        }

        public int GetRemainingCapacity(CapacityUnits? units = null)
        {
            // Returns RemainingCapacity from the first BatteryStatus object whose InstanceName
            // matches, or null when none matches. A null query result throws DtpException, and a
            // failed read on one object is logged and skipped.
            int? GetRemainingCapacity()
            {
                using DisposableEnumerable<System.Management.ManagementObject>? managementObjects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStatusClass);
                if (managementObjects == null)
                {
                    throw new DtpException($@"Cannot reach the {RootWmiNamespace}\{BatteryStatusClass}");
                }
                foreach (var managementObject in managementObjects)
                {
                    try
                    {
                        string? instance = managementObject["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            return (int)(uint)managementObject["RemainingCapacity"];
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Info($"Cannot retrieve a property for battery {BatteryInstanceId} (WMI path is {managementObject.Path?.ToString() ?? "(unknown)"})")
                             .Debug(ex);
                    }
                }
                return null;
            }

            // Null units means mWh; undefined enum values are rejected before any query runs.
            var cu = units ?? CapacityUnits.mWh;
            if (!Enum.IsDefined(cu))
            {
                throw new ArgumentOutOfRangeException(nameof(units));
            }
            try
            {
                var remainingCapacity = GetRemainingCapacity();
                if (!remainingCapacity.HasValue)
                {
                    throw new DtpException($"The {BatteryInstanceId} battery's remaining capacity could not be retrieved");
                }
                _log?.Info($"OS API: {nameof(GetRemainingCapacity)} : WMI battery remaining capacity {remainingCapacity}");
                switch (cu)
                {
                    case CapacityUnits.mAh:
                        // GetVoltage returns -1 rather than throwing when the voltage cannot be
                        // read, which scales to -0.001; the <= 0 test below rejects that as well
                        // as a reported zero.
                        double volt = GetVoltage() * 0.001;
                        if (volt <= 0 && units!.Value == CapacityUnits.mAh)
                        {
                            throw new DtpException("OS API battery remaining capacity in mAh cannot be computed because its voltage is 0");
                        }

                        // Example: 30000 mWh at a voltage of 11100 gives 11.1 V and 30000 / 11.1 =
                        // 2702.7, which truncates to 2702.
                        return (int)(remainingCapacity / volt)!.Value;
                    case CapacityUnits.mWh:
                        return remainingCapacity.Value;
                    default:
                        throw new ArgumentException($"Unknown {cu} unit", "units");
                }
            }
            catch (Exception ex)
            {
                _log?.Info("Exception when handling OS API battery remaining capacity " + ex.Message)
                     .Debug(ex);
                throw;
            }
        }

        public int GetRevision()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns SerialNumber from the first matching object that converts. Objects whose read or
        /// conversion fails are logged and skipped, and DtpException is thrown when none succeeds.
        /// </summary>
        public int GetSerialNumber()
        {
            var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass);
            if (objects == null)
            {
                throw new DtpException($@"Cannot reach {RootWmiNamespace}\{BatteryStaticDataClass}");
            }
            // The using starts only after the null check, so the null case throws without anything
            // to dispose.
            using (objects)
            {
                const string name = "Battery Serial Number";
                foreach (var obj in objects)
                {
                    try
                    {
                        string? instance = obj["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            // Convert.ToInt32 accepts numeric values and numeric strings. A
                            // non-numeric string throws FormatException, a value outside int range
                            // throws OverflowException, and both are caught below; a null value
                            // converts to 0.
                            return Convert.ToInt32(obj["SerialNumber"], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Info($"Exception when handling OS API - {name}. WMI path is {obj.Path?.ToString() ?? "(unknown)"}.")
                              .Debug(ex);
                    }
                }
                // Reached when no object matched, or when every matching object failed to read or
                // convert.
                throw new DtpException($"Cannot get ({BatteryInstanceId})'s {name} from {RootWmiNamespace}\\{BatteryStaticDataClass}");
            }
        }

        public uint GetSpecificationInfo()
        {
            throw new NotSupportedException();
        }

        public int GetTemperature()
        {
            throw new NotSupportedException();
        }

        public int GetVersion()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the Voltage of the first matching BatteryStatus object, or -1 on any failure.
        /// The catch also swallows the DtpException thrown below, so callers must test for -1
        /// rather than catch.
        /// </summary>
        public int GetVoltage()
        {
            int voltage = -1;

            try
            {
                using var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStatusClass);
                if (objects != null)
                {
                    foreach (var obj in objects)
                    {
                        string? instance = obj["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            // Unboxed as uint, then reinterpreted as int, as in GetCycleCount.
                            voltage = (int)(uint)obj["Voltage"];
                            _log?.Info($"OS API: {nameof(GetVoltage)} : battery voltage {voltage}");
                            break;
                        }
                    }
                }

                // -1 is still set when the caller is null, the query returned null, or no
                // InstanceName matched.
                if (voltage == -1)
                {
                    throw new DtpException("Unable to read battery voltage using osApiCaller");
                }

                return voltage;
            }
            catch (Exception ex)
            {
                _log?.Debug("Exception when handling OS API battery voltage " + ex.Message);
                // Returns -1 for every failure path; the mAh branches of GetFullChargeCapacity and
                // GetRemainingCapacity depend on this and reject it with their volt <= 0 check.
                return voltage;
            }
        }

        public int GetVScale()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the Status string of the Win32_Battery object whose Name equals the battery's
        /// DeviceName. "Unknown" is returned only if the second lookup throws, and null is returned
        /// when no Name matches. DtpExceptions for null result sets or a missing device name reach
        /// the caller, as there is no outer catch.
        /// </summary>
        public string GetStatus()
        {
            string batteryStatus = "Unknown";

            using (DisposableEnumerable<System.Management.ManagementObject>? objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass))
            {
                if (objects == null)
                {
                    throw new DtpException("No valid data returned by osApiCaller from BatteryStaticDataClass");
                }

                // The ?. yields null when no static object matches. A non-string DeviceName makes
                // the (string?) cast throw InvalidCastException, outside any try.
                string? battName = (string?)objects
                    .FirstOrDefault(bat =>
                    {
                        string? instance = bat["InstanceName"] as string;
                        return instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase);
                    })?["DeviceName"];

                if (string.IsNullOrEmpty(battName))
                {
                    throw new DtpException("Battery Name returned by osApiCaller from BatteryStaticDataClass is invalid");
                }

                using (DisposableEnumerable<System.Management.ManagementObject>? cimv2Objects = _osApiCaller?.MakeOsWmiQuery(RootCimv2Namespace, Win32BatteryClass))
                {
                    if (cimv2Objects == null)
                    {
                        throw new DtpException("No valid data returned by osApiCaller from Win32BatteryClass");
                    }

                    // Only the Win32_Battery lookup is guarded; a failure there is logged with the
                    // full exception and leaves "Unknown" as the result.
                    try
                    {
                        // FirstOrDefault returns null when no Name matches, and ?. then passes
                        // null through to the return value.
                        batteryStatus = (string?)cimv2Objects
                            .FirstOrDefault(bat =>
                            {
                                string? name = bat["Name"] as string;
                                return name != null && string.Equals(battName, name, StringComparison.OrdinalIgnoreCase);
                            })?["Status"];
                    }
                    catch (Exception ex)
                    {
                        _log?.Info($"Exception when handling OS API battery status {ex}");
                    }
                    return batteryStatus;
                }
            }
        }

        #endregion IBattery Implementation

        #region Additionnal Public Methods

        /// <summary>
        /// Represents the maximum allowed percentage error for the battery data.
        /// Error percentages greater than this value indicate potential inaccuracies.
        /// </summary>
        public uint GetMaximumErrorPercentageInBatteryData()
        {
            // Finds the static-data object whose InstanceName equals the instance ID, then scans
            // Win32_PortableBattery for a Name sharing a prefix with its DeviceName, and returns
            // that object's MaxBatteryError. Failed reads on single objects are logged and
            // skipped, and DtpException is thrown when nothing yields a value.
            var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass);
            if (objects == null)
            {
                throw new DtpException($@"Cannot reach {RootWmiNamespace}\{BatteryStaticDataClass}");
            }
            using (objects)
            {
                // Both result sets are opened before the loops and are disposed in reverse order
                // by the nested using blocks; the portable set is enumerated again for each
                // matching static-data object.
                var portableBatteryObjects = _osApiCaller?.MakeOsWmiQuery(RootCimv2Namespace, Win32PortableBatteryClass);
                if (portableBatteryObjects == null)
                {
                    throw new DtpException($@"Cannot reach {RootCimv2Namespace}\{Win32PortableBatteryClass}");
                }
                using (portableBatteryObjects)
                {
                    // Stays null when no static object matches, and the final exception message
                    // then shows an empty name.
                    string? batName = null;

                    const string name = "Maximum Error % in Battery Data";
                    foreach (var obj in objects)
                    {
                        try
                        {
                            string? instance = obj["InstanceName"] as string;
                            if (instance == null || !string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // The direct cast throws InvalidCastException for a non-string
                            // DeviceName, caught by the outer catch. A null value passes through
                            // and then never matches, because IsSameStartingString returns false
                            // for null.
                            batName = (string)obj["DeviceName"];

                            foreach (var portableBatObj in portableBatteryObjects)
                            {
                                try
                                {
                                    string? infoBatName = portableBatObj["Name"] as string;
                                    // A prefix match is accepted because the two classes can
                                    // report names that differ only in trailing text. For example,
                                    // "TORRITIX 7V" and "TORRITIX 7V69" match.
                                    if (infoBatName != null && IsSameStartingString(infoBatName, batName))
                                    {
                                        // Convert.ToUInt32 throws OverflowException for negative
                                        // values and FormatException for non-numeric strings;
                                        // either is logged and the next portable object is tried.
                                        return Convert.ToUInt32(portableBatObj["MaxBatteryError"], System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _log?.Info($"Exception when handling OS API - {name}. WMI path is {portableBatObj.Path?.ToString() ?? "(unknown)"}.")
                                          .Debug(ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _log?.Info($"Exception when handling OS API - {name}. WMI path is {obj.Path?.ToString() ?? "(unknown)"}.")
                                  .Debug(ex);
                        }
                    }
                    // Reached when no static object matched, or when no portable battery name
                    // matched or converted.
                    throw new DtpException($"Cannot get ({BatteryInstanceId})({batName})'s {name} from {RootCimv2Namespace}\\{Win32PortableBatteryClass}");
                }
            }
        }

        /// <summary>
        /// The capacity multiplier is an attribute returned by the Win32 Portable battery class
        /// Battery Design Capacity Multiplier = (Design Capacity (mAh or mWH)/Capacity Multiplier)
        /// </summary>
        public uint GetDesignCapacityMultiplier()
        {
            // Uses the same two-stage lookup as GetMaximumErrorPercentageInBatteryData, with an
            // exact instance-ID match and a prefix name match, but returns the CapacityMultiplier
            // property.
            var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass);
            if (objects == null)
            {
                throw new DtpException($@"Cannot reach {RootWmiNamespace}\{BatteryStaticDataClass}");
            }
            using (objects)
            {
                var portableBatteryObjects = _osApiCaller?.MakeOsWmiQuery(RootCimv2Namespace, Win32PortableBatteryClass);
                if (portableBatteryObjects == null)
                {
                    throw new DtpException($@"Cannot reach {RootCimv2Namespace}\{Win32PortableBatteryClass}");
                }
                using (portableBatteryObjects)
                {
                    string? batName = null;
                    const string name = "Battery Design Capacity Multiplier";
                    foreach (var obj in objects)
                    {
                        try
                        {
                            string? instance = obj["InstanceName"] as string;
                            if (instance == null || !string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // A non-string DeviceName throws here and is logged by the outer
                            // catch; a null value never matches any portable name.
                            batName = (string)obj["DeviceName"];

                            foreach (var portableBatObj in portableBatteryObjects)
                            {
                                try
                                {
                                    string? infoBatName = portableBatObj["Name"] as string;
                                    if (infoBatName != null && IsSameStartingString(infoBatName, batName))
                                    {
                                        // The first prefix-matching portable object that converts
                                        // wins; a conversion failure moves on to the next one.
                                        return Convert.ToUInt32(portableBatObj["CapacityMultiplier"], System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _log?.Info($"Exception when handling OS API - {name}. WMI path is {portableBatObj.Path?.ToString() ?? "(unknown)"}.")
                                          .Debug(ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _log?.Info($"Exception when handling OS API - {name}. WMI path is {obj.Path?.ToString() ?? "(unknown)"}.")
                                  .Debug(ex);
                        }
                    }
                    // batName in the message is the DeviceName of the last static object that
                    // matched the instance ID, or null if none did.
                    throw new DtpException($"Cannot get ({BatteryInstanceId})({batName})'s {name} from {RootCimv2Namespace}\\{Win32PortableBatteryClass}");
                }
            }
        }

        /// <summary>
        /// True if Battery is active
        /// </summary>
        public bool IsPortableBatteryActive()
        {
            var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStaticDataClass);
            if (objects == null)
            {
                throw new DtpException($@"Cannot reach {RootWmiNamespace}\{BatteryStaticDataClass}");
            }
            using (objects)
            {
                var portableBatteryObjects = _osApiCaller?.MakeOsWmiQuery(RootCimv2Namespace, Win32PortableBatteryClass);
                if (portableBatteryObjects == null)
                {
                    throw new DtpException($@"Cannot reach {RootCimv2Namespace}\{Win32PortableBatteryClass}");
                }
                using (portableBatteryObjects)
                {
                    string? batName = null;
                    const string name = "Portable Battery Active";
                    foreach (var obj in objects)
                    {
                        try
                        {
                            string? instance = obj["InstanceName"] as string;
                            // Prefix matching here means an InstanceName such as "AB" also accepts
                            // an instance ID "ABC", and the reverse also holds; the first such
                            // static object is the one used.
                            if (instance == null || !IsSameStartingString(BatteryInstanceId, instance))
                            {
                                continue;
                            }
                            batName = (string)obj["DeviceName"];

                            foreach (var portableBatObj in portableBatteryObjects)
                            {
                                try
                                {
                                    string? infoBatName = portableBatObj["Name"] as string;
                                    if (infoBatName != null && IsSameStartingString(infoBatName, batName))
                                    {
                                        // Only the presence of a matching portable object is
                                        // checked; none of its properties is read.
                                        return true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _log?.Info($"Exception when handling OS API - {name}. WMI path is {portableBatObj.Path?.ToString() ?? "(unknown)"}.")
                                          .Debug(ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _log?.Info($"Exception when handling OS API - {name}. WMI path is {obj.Path?.ToString() ?? "(unknown)"}.")
                                  .Debug(ex);
                        }
                    }
                    // Reached when no static object matched, or when none of its device names
                    // matched a portable battery Name.
                    throw new DtpException($"Cannot get ({BatteryInstanceId})({batName})'s instance of {RootCimv2Namespace}\\{Win32PortableBatteryClass}. {name} is unknown.");
                }
            }
        }

        /// <summary>
        /// Indicates battery charge rate in mW
        /// </summary>
        public int GetChargeRateInmW()
        {
            // Returns ChargeRate from the first BatteryStatus object whose InstanceName matches
            // exactly; a failed read is logged and the next object is tried, and DtpException is
            // thrown when none succeeds.
            var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStatusClass);
            if (objects == null)
            {
                throw new DtpException($@"Cannot reach the {RootWmiNamespace}\{BatteryStatusClass}");
            }
            using (objects)
            {
                const string name = "Battery Charge Rate in mW";
                foreach (var obj in objects)
                {
                    try
                    {
                        string? instance = obj["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            // Unboxing with (int) needs a value boxed as int; any other boxed type
                            // throws InvalidCastException, which is logged below before the scan
                            // continues.
                            return (int)obj["ChargeRate"];
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Info($"Exception when handling OS API - {name}. WMI path is {obj.Path?.ToString() ?? "(unknown)"}.")
                              .Debug(ex);
                    }
                }
                // Reached when no object matched or every matching object failed to unbox.
                throw new DtpException($"Cannot get ({BatteryInstanceId})'s {name} from {RootWmiNamespace}\\{BatteryStatusClass}");
            }
        }

        /// <summary>
        /// Indicates battery discharge rate in mW
        /// </summary>
        public int GetDischargeRateInmW()
        {
            // Mirrors GetChargeRateInmW, reading DischargeRate from the same BatteryStatus
            // objects.
            var objects = _osApiCaller?.MakeOsWmiQuery(RootWmiNamespace, BatteryStatusClass);
            if (objects == null)
            {
                throw new DtpException($@"Cannot reach the {RootWmiNamespace}\{BatteryStatusClass}");
            }
            using (objects)
            {
                const string name = "Battery Discharge Rate in mW";
                foreach (var obj in objects)
                {
                    try
                    {
                        string? instance = obj["InstanceName"] as string;
                        if (instance != null && string.Equals(BatteryInstanceId, instance, StringComparison.OrdinalIgnoreCase))
                        {
                            // As with ChargeRate, the boxed value must be exactly int or the read
                            // fails and the scan moves on.
                            return (int)obj["DischargeRate"];
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Info($"Exception when handling OS API - {name}. WMI path is {obj.Path?.ToString() ?? "(unknown)"}.")
                              .Debug(ex);
                    }
                }
                throw new DtpException($"Cannot get ({BatteryInstanceId})'s {name} from {RootWmiNamespace}\\{BatteryStatusClass}");
            }
        }

        #endregion Additionnal Public Methods

        #region Private Methods

        ///<summary>
        /// Success : returns a bool indicating if the strings are same
        /// Exception : Exception bubbles up
        /// </summary>
        private bool IsSameStartingString(string string1, string string2)
        {
            // Guards the null DeviceName or Name values that reach here from the lookups above.
            if (string1 == null || string2 == null)
                return false;

            // An exact match, ignoring case, returns before the prefix test and without logging.
            if (string.Equals(string1, string2, StringComparison.OrdinalIgnoreCase))
                return true;

            // Either string may be the prefix. Example: "AB12" and "ab1" match because "AB12"
            // starts with "ab1" when case is ignored, while "AB12" and "AC" do not match.
            if (string1.StartsWith(string2, StringComparison.OrdinalIgnoreCase) || string2.StartsWith(string1, StringComparison.OrdinalIgnoreCase))
            {
                _log?.Debug("Strings are sharing same starting string thus considering they are the same : " + string1 + " " + string2);
                return true;
            }
            else
            {
                // Each mismatch is logged at Info, so scanning many portable batteries writes one
                // line per name that does not match.
                _log?.Info("Strings don't share the same start string: " + string1 + " " + string2);
                return false;
            }
        }

        #endregion Private Methods
    }
}
