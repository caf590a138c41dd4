/*
 * Collects static details, live charge readings and analytics bytes for each battery enumerated
 * through the platform services, and wraps each battery's result with an item id and a UTC
 * collection time. Each public query enumerates batteries through SMBIOS and builds one record per
 * battery, skipping batteries whose record fails; it returns null only when enumeration yields
 * null or throws. TryGet isolates single readings, so a failing getter leaves only its own field
 * unset. Invoke tries an SMBIOS lookup keyed by the battery's serial number first, then falls back
 * to the battery object's own getter. After construction no state changes; the two maps are fixed
 * lookup tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// As implemented by BatteryDataRetriever, each query returns one entry per enumerated battery
    /// that produced a record, an empty list when none did, and null when enumeration returns null
    /// or throws.
    /// </summary>
    public interface IBatteryDataRetriever
    {
        List<BatteryStaticDataEx> GetBatteryStaticInformation();

        List<BatteryDynamicDataEx> GetBatteryDynamicInformation();

        /// <summary>
        /// Each entry carries both the parsed analytics bytes and the raw bytes they were cut from.
        /// </summary>
        List<BatteryAnalyticsDataEx> GetBatteryAnalytics();
    }

    /// <summary>
    /// Every query enumerates the batteries again, so results reflect the hardware at call time and
    /// nothing is cached between calls.
    /// </summary>
    public class BatteryDataRetriever : IBatteryDataRetriever
    {
        private readonly IDtpLog _log;
        /// <summary>
        /// Supplies battery enumeration and the optional SmBiosInstance; when SmBiosInstance is
        /// null, the ?. in each primary lambda yields null and every Invoke uses its fallback.
        /// </summary>
        private readonly ICommonPlatformServices _cps;

        /// <summary>
        /// Unknown and any other unlisted platform location are absent, so
        /// CreateBatteryStaticDataEx stores Unspecified for them, while LocationInText still
        /// carries the enum name.
        /// </summary>
        private readonly IReadOnlyDictionary<BatteryLocation, BatteryStaticData.Types.BatteryLocation>
            _batteryGetLocation = new Dictionary<BatteryLocation, BatteryStaticData.Types.BatteryLocation>
        {
            { BatteryLocation.Bay1, BatteryStaticData.Types.BatteryLocation.Bay1 },
            { BatteryLocation.Bay2, BatteryStaticData.Types.BatteryLocation.Bay2 },
            { BatteryLocation.Bay3, BatteryStaticData.Types.BatteryLocation.Bay3 },
            { BatteryLocation.Bay4, BatteryStaticData.Types.BatteryLocation.Bay4 },
            { BatteryLocation.Primary, BatteryStaticData.Types.BatteryLocation.Primary },
            { BatteryLocation.Secondary, BatteryStaticData.Types.BatteryLocation.Secondary },
            { BatteryLocation.Right, BatteryStaticData.Types.BatteryLocation.Right },
            { BatteryLocation.Left, BatteryStaticData.Types.BatteryLocation.Left },
        };

        // https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-battery#capabilities
        private readonly
            IReadOnlyDictionary<string, BatteryDynamicData.Types.BatteryStatus> _batteryStatus =
                new Dictionary<string, BatteryDynamicData.Types.BatteryStatus>
                {
                    { "OK", BatteryDynamicData.Types.BatteryStatus.Ok },
                    { "Error", BatteryDynamicData.Types.BatteryStatus.Error },
                    { "Degraded", BatteryDynamicData.Types.BatteryStatus.Degraded },
                    { "Unknown", BatteryDynamicData.Types.BatteryStatus.Unknown },
                    { "Predict Failure", BatteryDynamicData.Types.BatteryStatus.PredictFailure },
                    { "Starting", BatteryDynamicData.Types.BatteryStatus.Starting },
                    { "Stopping", BatteryDynamicData.Types.BatteryStatus.Stopping },
                    { "Service", BatteryDynamicData.Types.BatteryStatus.Service },
                    { "Stressed", BatteryDynamicData.Types.BatteryStatus.Stressed },
                    { "NonRecover", BatteryDynamicData.Types.BatteryStatus.NonRecover },
                    { "No Contact", BatteryDynamicData.Types.BatteryStatus.NoContact },
                    { "Lost Comm", BatteryDynamicData.Types.BatteryStatus.LostComm },
                };

        /// <summary>
        /// Initializes a new instance of the <see cref="BatteryDataRetriever"/> class.
        /// </summary>
        /// <param name="log">A logger to log events (info/error/warning)</param>
        /// <param name="cps">The CommonPlatformServices interface to collect the raw battery data.</param>
        public BatteryDataRetriever(IDtpLog log, ICommonPlatformServices cps)
        {
            _cps = cps;
            _log = log;
        }

        /// <summary>
        /// Uses the location name unless it is Unknown, in which case the instance id is used
        /// instead; for example, Bay2 gives "Battery_Bay2". Static, dynamic and analytics records
        /// for the same battery therefore share one id.
        /// </summary>
        private ItemId GetBatteryItemId(IBattery b)
        {
            var id = $"Battery_{(b.BatteryLocation == BatteryLocation.Unknown ? b.BatteryInstanceId : b.BatteryLocation)}";
            return new ItemId(id);
        }

        // Return the parameterized value from the primary approach; If exception(s) happened or
        // indicated failure message(string type only) was returned, the alternative approach would be invoked to
        // get value.
        // Of course, it's possilbe or not that the value is null in the community builds, which means there is nothing
        // for caller to get for sure.
        private T Invoke<T>(Func<T> primary, Func<T> alternative)
        {
            // A primary result is kept only when T is string and the text is not blank, or when T
            // is uint?, bool? or DateTime? and the value is non-null. For any other T the
            // alternative always runs. For example, a primary returning "  " for a string falls
            // through to the alternative.
            try
            {
                var result = primary.Invoke();
                if (result != null)
                {
                    var type = typeof(T);
                    if (type.Equals(typeof(string)))
                    {
                        if (!string.IsNullOrWhiteSpace(result.ToString()))
                        {
                            return result;
                        }
                    }
                    else if (type.Equals(typeof(uint?)))
                    {
                        return result;
                    }
                    else if (type.Equals(typeof(bool?)))
                    {
                        return result;
                    }
                    else if (type.Equals(typeof(DateTime?)))
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Primary failures are logged only at debug level, because the alternative still
                // gets a chance to supply the value.
                _log.Debug($"Invoke for primary approach failed: {ex.Message}");
            }

            try
            {
                // The alternative's result is returned as is, even when it is null or blank.
                return alternative.Invoke();
            }
            catch (Exception ex)
            {
                _log.Debug($"Invoke for alternative approach failed: {ex.Message}");
                // default(T) is null for string and the nullable types used here, so a failing
                // fallback looks to the caller the same as a source with no value.
                return default;
            }
        }

        /// <summary>
        /// Runs one getter and swallows any exception: the error log names the value and the
        /// message goes to debug. The field being assigned keeps whatever it held before, and the
        /// caller carries on with the next value.
        /// </summary>
        private void TryGet(Action getter, string name)
        {
            try
            {
                getter.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error($"failed to retrieve value for '{name}'")
                    .Debug(ex.Message);
            }
        }

        /// <summary>
        /// Fills a BatteryStaticData field by field. Getter-only values go through TryGet, and
        /// values that SMBIOS can also supply go through Invoke with the serial number as key. An
        /// exception outside those wrappers returns null, which the caller logs and skips.
        /// </summary>
        private BatteryStaticDataEx CreateBatteryStaticDataEx(IBattery battery)
        {
            try
            {
                // The serial number is read first because every SMBIOS lookup below is keyed on
                // it.
                int? serialNumber = null;
                TryGet(
                    () =>
                    {
                        serialNumber = battery.GetSerialNumber();
                    },
                    nameof(battery.GetSerialNumber));

                var location = battery.BatteryLocation;
                var info = new BatteryStaticData
                {
                    LocationInText = location.ToString(),
                    Location = _batteryGetLocation.TryGetValue(location, out var l) ?
                        l :
                        BatteryStaticData.Types.BatteryLocation.Unspecified,
                };

                // Capability and Description are fixed text, not values read from the battery.
                info.Capability.Add("Battery");
                info.SerialNumber = serialNumber;
                info.Description = "Battery";

                // Each unit is read in a separate call, so a failure in mAh still lets the mWh
                // value be stored.
                TryGet(
                    () => { info.FullChargeCapacityInmAh = battery.GetFullChargeCapacity(CapacityUnits.Mah); },
                    $"{nameof(battery.GetFullChargeCapacity)} with Mah");

                TryGet(
                    () => { info.FullChargeCapacityInmWh = battery.GetFullChargeCapacity(CapacityUnits.Mwh); },
                    $"{nameof(battery.GetFullChargeCapacity)} with Mwh");

                TryGet(
                    () => { info.DesignCapacityInmAh = battery.GetDesignCapacity(CapacityUnits.Mah); },
                    $"{nameof(battery.GetDesignCapacity)} with Mah");

                TryGet(
                    () => { info.DesignCapacityInmWh = battery.GetDesignCapacity(CapacityUnits.Mwh); },
                    $"{nameof(battery.GetDesignCapacity)} with Mwh");

                TryGet(
                    () => { info.DesignVoltageInmV = battery.GetDesignVoltage(); },
                    nameof(battery.GetDesignVoltage));

                TryGet(
                    () => { info.BattmanCapability = battery.GetBattman3Capability(); },
                    nameof(battery.GetBattman3Capability));

                TryGet(
                    () => { info.SpecificationInfo = battery.GetSpecificationInfo(); },
                    nameof(battery.GetSpecificationInfo));

                TryGet(
                    () => { info.Revision = battery.GetRevision(); },
                    nameof(battery.GetRevision));

                TryGet(
                   () => { info.Version = battery.GetVersion(); },
                   nameof(battery.GetVersion));

                // A missing serial number becomes 0, and the SMBIOS lookups below are then made
                // with 0 as the key.
                var sn = serialNumber ?? 0;
                _log.Trace($"{nameof(this.CreateBatteryStaticDataEx)}: Battery serial number is {sn}");

                // Alternative to retrieve smbios/WMI data for community builds which will use default "GetManufactureDate()" always.
                // Ps: the "null" could also be the actual returned value(battery1~4 manufacturer date) from BIOS, by design.
                // If "null" was returned anyway, just log as debug and continue.
                var batteryManufactureDate =
                    Invoke(
                        () => { return _cps.SmBiosInstance?.GetBatteryManufactureDate(sn); },
                        () => { return battery.GetManufactureDate(); });
                // Both sources may return no date; the field is then left unset rather than
                // failing the record.
                if (!batteryManufactureDate.HasValue)
                {
                    _log.Debug($"{nameof(this.CreateBatteryStaticDataEx)}: " +
                               $"We can not get valid manufacture date neither from smbios nor {nameof(IBattery)}. " +
                               "Leave it null and continue");
                }
                else
                {
                    // Timestamp.FromDateTime accepts only UTC-kind values. ToLocalTime then
                    // ToUniversalTime gives a UTC-kind result, and an Unspecified-kind input is
                    // treated as already UTC, since ToLocalTime assumes that.
                    info.ManufactureDate = Timestamp.FromDateTime(batteryManufactureDate.Value.ToLocalTime().ToUniversalTime());
                }

                // Alternative to retrieve smbios/WMI data for community builds
                info.Manufacturer =
                    Invoke(
                        () => { return _cps.SmBiosInstance?.GetBatteryManufacturer(sn); },
                        () => { return battery.GetManufacturerName(); });

                info.Name =
                    Invoke(
                        () => { return _cps.SmBiosInstance?.GetBatteryDeviceName(sn); },
                        () => { return battery.GetDeviceName(); });

                info.Chemistry =
                    Invoke(
                        () => { return _cps.SmBiosInstance?.GetBatteryChemistry(sn); },
                        () => { return battery.GetDeviceChemistry(); });

                // Ps: even for commercial builds, most of devices will return no "used" in BatteryDataXXX to caller,
                // which means:there is nothing for caller to get for alternative approach;
                // Just return null for this scenario. Same to other invokes
                info.Eppid =
                    Invoke(
                        () => { return _cps.SmBiosInstance?.GetBatteryEppid(sn); },
                        () => { return battery.GetEppid(); });

                // Battery endpoint "GetMaximumErrorPercentageInBatteryData" is not available in most of MTLs commercial builds
                info.MaximumErrorPercentageInBatteryData =
                    Invoke(
                        () => { return _cps.SmBiosInstance?.GetBatteryMaximumErrorPercentInBatteryData(sn); },
                        () => { return battery.GetMaximumErrorPercentageInBatteryData(); });

                info.DesignCapacityMultiplier =
                    Invoke(
                        () => { return _cps.SmBiosInstance?.GetBatteryDesignCapacityMultiplier(sn); },
                        () => { return battery.GetDesignCapacityMultiplier(); });

                info.IsPortableBatteryActive =
                    Invoke(
                        () => { return _cps.SmBiosInstance?.IsPortableBatteryActive(sn); },
                        () => { return battery.IsPortableBatteryActive(); });

                // The collection time is taken once the record is complete, not when reading
                // started.
                return new BatteryStaticDataEx()
                {
                    ItemId = this.GetBatteryItemId(battery),
                    CollectionTime = DateTimeOffset.UtcNow,
                    Info = info,
                };
            }
            catch (Exception ex)
            {
                // Reaching here means a read outside TryGet or Invoke threw, for example reading
                // BatteryLocation; null tells GetBatteryStaticInformation to skip this battery.
                _log.Error("Failure during the collection of Battery information.").Debug(ex, $"{nameof(this.CreateBatteryStaticDataEx)}: An exception occurred while collecting Info");
                return null;
            }
        }

        /// <summary>
        /// Query internal Info from battery devices.
        /// The instances returned represent the physical batteries belonging to this system.
        /// </summary>
        /// <returns>
        /// A list of BatteryStaticDataEx objects, each containing information about a specific battery.
        /// Returns null if an exception occurs during the query.
        /// </returns>
        public List<BatteryStaticDataEx> GetBatteryStaticInformation()
        {
            try
            {
                var batteries = new List<BatteryStaticDataEx>();
                // A null enumeration returns null, which callers can tell apart from an empty list
                // meaning no batteries were found.
                var cBatteries = _cps.EnumerateBatteries(SupportedDataRetrievalInterface.Smbios);
                if (cBatteries == null)
                {
                    return null;
                }

                foreach (var cBattery in cBatteries)
                {
                    // Batteries whose record came back null are logged and left out, so the list
                    // can be shorter than the enumeration.
                    var batteryInfo = this.CreateBatteryStaticDataEx(cBattery);
                    if (batteryInfo == null)
                    {
                        _log.Error("Failure during the collection of Battery information.")
                            .Debug($"{nameof(this.GetBatteryStaticInformation)}: Fail to get battery data, skip to next.");
                        continue;
                    }

                    batteries.Add(batteryInfo);
                }

                return batteries;
            }
            catch (Exception ex)
            {
                // Any exception here, including one thrown while enumerating, discards the records
                // already gathered and returns null.
                _log.Error("Failure during the collection of Battery information.").Debug(ex, $"{nameof(this.GetBatteryStaticInformation)}: An exception occurred.");
                return null;
            }
        }

        /// <summary>
        /// Builds one BatteryDynamicData from the battery's current readings and the system power
        /// status. Fields are read in a fixed order because ChargingMode and the time estimates
        /// depend on values set earlier. A failure outside the TryGet wrappers returns null.
        /// </summary>
        private BatteryDynamicDataEx CreateBatteryDynamicDataEx(IBattery battery)
        {
            try
            {
                // If GetStatus fails, this initial value stays in place, and since it is not a key
                // in _batteryStatus the status becomes Unspecified.
                string battStatus = string.Empty;

                TryGet(
                    () => { battStatus = battery.GetStatus(); },
                    nameof(battery.GetStatus));

                var location = battery.BatteryLocation;
                // ChargeStatus is read from PowerStatusHelper without any reference to this
                // battery. The status lookup uses the dictionary's default comparer, so it is
                // exact and case-sensitive: "OK" maps to Ok, while "ok" gives Unspecified.
                var info = new BatteryDynamicData
                {
                    // Get power status
                    ChargeStatus = PowerStatusHelper.GetCurrentPowerStatus(),
                    Status = _batteryStatus.TryGetValue(battStatus, out var result) ? result : BatteryDynamicData.Types.BatteryStatus.Unspecified,
                };

                // The battery's raw reading is divided by 10 before it is stored as Kelvin.
                TryGet(
                    () => { info.TemperatureInKelvin = battery.GetTemperature() / 10; },
                    nameof(battery.GetTemperature));

                TryGet(
                    () => { info.ManufacturerAccessCode = battery.GetManufacturerAccess(); },
                    nameof(battery.GetManufacturerAccess));

                TryGet(
                    () => { info.VoltageInmV = battery.GetVoltage(); },
                    nameof(battery.GetVoltage));

                // The raw battery current is negative when discharging and positive when charging, so we need to takes its absolute value.
                TryGet(
                    () => { info.CurrentInmA = Math.Abs(battery.GetCurrent()); },
                     nameof(battery.GetCurrent));

                // Like the other readings, a failing getter here leaves only this field unset.
                TryGet(
                    () => { info.CurrentChargePercentage = battery.GetRelativeStateOfCharge(); },
                    nameof(battery.GetRelativeStateOfCharge));

                TryGet(
                    () => { info.CycleCount = battery.GetCycleCount(); },
                    nameof(battery.GetCycleCount));

                TryGet(
                    () => { info.RemainingCapacityInmAh = battery.GetRemainingCapacity(CapacityUnits.Mah); },
                    $"{nameof(battery.GetRemainingCapacity)} with Mah");

                TryGet(
                    () => { info.RemainingCapacityInmWh = battery.GetRemainingCapacity(CapacityUnits.Mwh); },
                    $"{nameof(battery.GetRemainingCapacity)} with Mwh");

                TryGet(
                    () => { info.FullChargeCapacityInmAh = battery.GetFullChargeCapacity(CapacityUnits.Mah); },
                    $"{nameof(battery.GetFullChargeCapacity)} with Mah");

                TryGet(
                    () => { info.FullChargeCapacityInmWh = battery.GetFullChargeCapacity(CapacityUnits.Mwh); },
                    $"{nameof(battery.GetFullChargeCapacity)} with Mwh");

                // Requires ManufacturerAccessCode to be read first. Null gives ModeUnspecified. If
                // all bits of 0x708 are set the mode is None; otherwise bit 0x8 gives
                // ExpressCharge, and anything else gives PrimaryCharge. For example, 0x70C gives
                // None, 0x008 gives ExpressCharge and 0x700 gives PrimaryCharge.
                info.ChargingMode = info.ManufacturerAccessCode != null ?
                                    (info.ManufacturerAccessCode & 0x708) == 0x708 ? BatteryDynamicData.Types.ChargingModes.None :
                                    (info.ManufacturerAccessCode & 0x8) == 0x8 ? BatteryDynamicData.Types.ChargingModes.ExpressCharge :
                                    BatteryDynamicData.Types.ChargingModes.PrimaryCharge :
                                    BatteryDynamicData.Types.ChargingModes.ModeUnspecified;

                // Both rates must be stored before GetTimeToFull runs, since it decides its result
                // from them.
                TryGet(
                    () => { info.ChargeRateInmW = battery.GetChargeRateInmW(); },
                    nameof(battery.GetChargeRateInmW));

                TryGet(
                    () => { info.DischargeRateInmW = battery.GetDischargeRateInmW(); },
                    nameof(battery.GetDischargeRateInmW));

                // When the battery is discharging, estimate the remaining lifetime of the battery.
                if (info.ChargeStatus == PowerStatus.DischargingOnBattery)
                {
                    // Only one estimate is attempted, based on ChargeStatus; any other power
                    // status leaves both TimeToEmpty and TimeToFull unset.
                    TryGet(
                    () => { info.TimeToEmpty = GetTimeToEmpty(); },
                    nameof(GetTimeToEmpty));
                }

                // If device is charging, estimate how long it will take to fully charge the battery.
                else if (info.ChargeStatus == PowerStatus.ChargingFromBattery)
                {
                    // Passes info itself, so the capacities and rates read above feed the
                    // estimate.
                    TryGet(
                    () => { info.TimeToFull = GetTimeToFull(info); },
                    nameof(GetTimeToFull));
                }

                // Shares its ItemId scheme with the static and analytics records for the same
                // battery.
                return new BatteryDynamicDataEx()
                {
                    ItemId = this.GetBatteryItemId(battery),
                    CollectionTime = DateTimeOffset.UtcNow,
                    Info = info,
                };
            }
            catch (Exception ex)
            {
                // Any exception outside the TryGet calls lands here and returns null, and
                // GetBatteryDynamicInformation then skips this battery.
                _log.Error("Failure during the collection of Battery information.").Debug(ex, $"{nameof(this.CreateBatteryDynamicDataEx)}: An exception occurred while collecting Info");
                return null;
            }
        }

        /// <summary>
        /// Reads the system-wide remaining battery lifetime in seconds; it takes no battery
        /// argument, so every discharging battery gets the same value. For example, 5400 becomes a
        /// 1 h 30 min Duration.
        /// </summary>
        private static Duration GetTimeToEmpty()
        {
            var batteryTimeToEmpty = PowerStatusHelper.GetBatteryLifeTime();

            // -1 indicates the time is unknown.
            if (batteryTimeToEmpty == -1)
            {
                // Returning null leaves TimeToEmpty unset instead of storing a negative duration.
                return null;
            }

            return Duration.FromTimeSpan(TimeSpan.FromSeconds(batteryTimeToEmpty));
        }

        /// <summary>
        /// Both rates zero gives a zero duration. A positive charge rate gives the missing mWh
        /// divided by the charge rate per second, rounded up to whole seconds. Any other case, such
        /// as a zero charge rate with a non-zero discharge rate, returns null.
        /// </summary>
        private static Duration GetTimeToFull(BatteryDynamicData info)
        {
            if (info.ChargeRateInmW == 0 && info.DischargeRateInmW == 0)
            {
                return Duration.FromTimeSpan(TimeSpan.Zero);
            }
            else if (info.ChargeRateInmW > 0)
            {
                // Missing energy in mWh; for example, 50000 full minus 40000 remaining gives
                // 10000.
                var remainingCapacity = info.FullChargeCapacityInmWh - info.RemainingCapacityInmWh;

                // Cast to double for accuracy
                var chargeRateInWh = info.ChargeRateInmW * 1.0;

                // Convert milliwatts to milliwatt-hours per second
                var chargeRateInWm = (chargeRateInWh / 60) / 60;

                // Worked case: 20000 mW divided by 3600 is about 5.556 mWh per second, and 10000
                // divided by that is 1800 seconds, which stays 1800 after Math.Ceiling.
                var timeToFull = (double?)remainingCapacity / chargeRateInWm;
                return Duration.FromTimeSpan(TimeSpan.FromSeconds(Math.Ceiling(timeToFull.Value)));
            }

            // Reached when the charge rate is not positive and at least one rate is non-zero.
            return null;
        }

        /// <summary>
        /// Query battery dynamic data and power status for each device battery.
        /// The BatteryDynamicData retrieved from multiple battery devices is returned as separate instances in a list/collection.
        /// </summary>
        /// <returns>
        /// A list of BatteryDynamicDataEx instances, each representing an individual battery along with its status information.
        /// Returns null if an exception occurs during the query.
        /// </returns>
        public List<BatteryDynamicDataEx> GetBatteryDynamicInformation()
        {
            try
            {
                var batteryDynamics = new List<BatteryDynamicDataEx>();
                // Batteries are enumerated again for this query, so the set can differ from an
                // earlier static query.
                var cBatteries = _cps.EnumerateBatteries(SupportedDataRetrievalInterface.Smbios);
                if (cBatteries == null)
                {
                    return null;
                }

                foreach (var cBattery in cBatteries)
                {
                    // As in the static query, a null record is logged and skipped while the rest
                    // are still collected.
                    var batteryInfo = this.CreateBatteryDynamicDataEx(cBattery);
                    if (batteryInfo == null)
                    {
                        _log.Error("Failure during the collection of Battery information.")
                            .Debug($"{nameof(this.GetBatteryDynamicInformation)}: Fail to get battery data at location, skip to next.");
                        continue;
                    }

                    batteryDynamics.Add(batteryInfo);
                }

                return batteryDynamics;
            }
            catch (Exception ex)
            {
                _log.Error("Failure during the collection of Battery information.").Debug(ex, $"{nameof(this.GetBatteryDynamicInformation)}: An exception occurred.");
                // Records gathered before the exception are discarded.
                return null;
            }
        }

        /// <summary>
        /// Retrieves battery analytics from raw data and extracts relevant information.
        /// </summary>
        /// <param name="inRawData">The raw byte data obtained for battery analytics.</param>
        /// <returns>
        /// A byte array containing the extracted battery analytics data from the raw data.
        /// Returns null if the input raw data is empty or if there are issues with data extraction.
        /// </returns>
        public byte[] GetBatteryAnalyticsFromRawData(byte[] inRawData)
        {
            // Inputs shorter than one 32-byte block are rejected before the header bytes at
            // indexes 1 and 2 are read.
            if (inRawData == null || inRawData.Length < 32)
            {
                _log.Error("Failure during the collection of Battery information.")
                    .Debug($"{nameof(this.GetBatteryAnalyticsFromRawData)}: The battery analytics data is too small or empty.");
                return null;
            }

            // Bytes 1 and 2 form a 16-bit length with byte 2 as the high byte; for example, 0x3C
            // at index 1 and 0x00 at index 2 give 60.
            int lengthLeftToExtract = inRawData[2] << 8 | inRawData[1];

            // Each 32-byte block carries at most 29 payload bytes, so 60 bytes need
            // Math.Ceiling(60 / 29) = 3 blocks, or 96 bytes. The Span reads below stay inside the
            // array only because this check passed.
            double expectedSize = Math.Ceiling(lengthLeftToExtract / 29F) * 32;
            if (expectedSize > inRawData.Length)
            {
                _log.Error("Failure during the collection of Battery information.")
                    .Debug($"{nameof(this.GetBatteryAnalyticsFromRawData)}: The size of battery analytics data({inRawData.Length}) is less than expected({expectedSize}).");
                return null;
            }

            // Extract the data
            var finalData = new List<byte>();
            // Extraction starts at offset 3, just past the header of the first 32-byte block. Each later
            // chunk starts 32 bytes after the previous one.
            int offset = 0 + 3;
            // For a length of 60, the loop copies 29 bytes from offset 3, 29 from offset 35 and 2
            // from offset 67; the remaining length then drops below zero and the loop ends.
            while (lengthLeftToExtract > 0)
            {
                finalData.AddRange(new Span<byte>(inRawData, offset, Math.Min(29, lengthLeftToExtract)).ToArray());
                lengthLeftToExtract -= 29;
                offset += 32;
            }

            // A header length of 0 skips the loop and returns an empty array, which
            // GetBatteryAnalytics stores as null Analytics.
            return finalData.ToArray();
        }

        /// <summary>
        /// Query the battery analytics data from the system.
        /// The BatteryAnalyticsData retrieved from multiple battery devices is returned as separate instances in a list/collection.
        /// </summary>
        /// <returns>
        /// A list of BatteryAnalyticsDataEx instances, each representing an individual battery device along with its analytics information.
        /// Returns null if an exception occurs during the query.
        /// </returns>
        public List<BatteryAnalyticsDataEx> GetBatteryAnalytics()
        {
            try
            {
                var batteryAnalytics = new List<BatteryAnalyticsDataEx>();
                // As in the other queries, a null enumeration returns null instead of an empty
                // list.
                var cBatteries = _cps.EnumerateBatteries(SupportedDataRetrievalInterface.Smbios);
                if (cBatteries == null)
                {
                    return null;
                }

                foreach (var cBattery in cBatteries)
                {
                    // The try sits inside the loop, so a throwing getter or parse skips only this
                    // battery's entry. A parse that merely returns null still produces an entry.
                    try
                    {
                        var location = cBattery.BatteryLocation;
                        var rawData = cBattery.GetBatteryRawAnalytics();
                        var parsedData = this.GetBatteryAnalyticsFromRawData(rawData);

                        // Analytics is null when parsing rejected the data or produced nothing.
                        // RawAnalytics keeps the original bytes even when parsing fails, and is
                        // null only when they are missing or empty.
                        var analyticalData = new BatteryAnalyticsDataEx
                        {
                            ItemId = this.GetBatteryItemId(cBattery),
                            CollectionTime = DateTimeOffset.UtcNow,
                            Info = new BatteryAnalyticsData
                            {
                                Analytics = parsedData == null || parsedData.Length == 0 ? null : ByteString.CopyFrom(parsedData),
                                RawAnalytics = rawData == null || rawData.Length == 0 ? null : ByteString.CopyFrom(rawData),
                            },
                        };

                        batteryAnalytics.Add(analyticalData);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failure during the collection of Battery information.").Debug(ex, $"{nameof(this.GetBatteryAnalytics)}: An exception occurred while collecting Info");
                    }
                }

                // The list may hold fewer entries than there are batteries when some raised
                // exceptions.
                return batteryAnalytics;
            }
            catch (Exception ex)
            {
                _log.Error("Failure during the collection of Battery information.").Debug(ex, $"{nameof(this.GetBatteryAnalytics)}: An exception occurred.");
                // Any entries already built are dropped when enumeration or the loop itself
                // throws.
                return null;
            }
        }
    }
}
