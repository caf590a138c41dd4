using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables;
using Torritix.Enterprise.Client.Framework.PowerManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement
{
    [PluginInfo("3364c806-0c87-4995-a8bf-8c4997648186",
       "PowerManagement",
       Version = "1.0",
       Description = "Power Management Plugin.")]
    public class PowerManagement : Plugin<PowerManagement>, IPowerManagement
    {
        #region Private members

        /// <summary>
        /// Log handler
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PowerManagement));

        /// <summary>
        /// Accessor for DSIS.
        /// </summary>
        private DSIS DSIS
        {
            get
            {
                return _DSIS.Value;
            }
        }

        /// <summary>
        /// Backing field of the accessor for DSIS.
        /// </summary>
        private readonly Lazy<DSIS> _DSIS = new Lazy<DSIS>();

        /// <summary>
        /// lock while validating the system serial number
        /// </summary>
        private object _mapLock = new object();

        /// <summary>
        /// A dictionary to map the DSIS battery index and the SMBIOS battery index.
        /// This battery index mapping is required as the indexing used in the DSIS BIOS tables and SMBIOS tables are different.
        /// DSIS uses 1-based index while SMBIOS uses 0-based index.
        /// </summary>
        private Dictionary<int, int> _dsisToSystemMap = new Dictionary<int, int>();

        /// <summary>
        /// Flag to indicate if the mapping needs to be refreshed
        /// Set <code>_isMapRefreshNeeded</code> to <code>true</code> when RefreshBatteryIndexMapping() fails to create the mapping.
        /// This flag is only be checked in GetAllBatteryInformation()
        /// </summary>
        private bool _isMapRefreshNeeded;

        #endregion // Private members

        #region Public methods

        /// <summary>
        /// Constructor for the PowerManagement Plugin.
        /// </summary>
        /// <param name="agent">Instance of the Agent that created this object.</param>
        public PowerManagement(IAgent agent)
            : base(agent)
        {
            // Builds the map at construction time; if it cannot be built, the flag is set and
            // GetAllBatteryInformation retries it later.
            RefreshBatteryIndexMapping();
        }

        /// <summary>
        /// Get the information of all batteries - static information that does not change.
        /// </summary>
        /// <returns>The battery information instances that represent the battery information.</returns>
        public IList<BatteryInformation> GetAllBatteryInformation()
        {
            try
            {
                // if the map change is flagged, this function will refresh the map at this time
                if (_isMapRefreshNeeded)
                {
                    _Logger.Warn("_dsisToSystemMap is not ready. Refresh it again.");
                    RefreshBatteryIndexMapping();
                }

                // The Lazy wrapper creates the DSIS instance on first use, so the first call into
                // it pays the creation cost.
                DSIS localDsis = DSIS;
                IList<BatteryInformation> batteries = localDsis.GetAllBatteryInformation();

                //
                // Fill in the system index values for each battery instance
                //
                lock (_mapLock)
                {
                    foreach (BatteryInformation battery in batteries)
                    {
                        // Batteries with no OS match keep the SystemIndex they came with, because
                        // only mapped batteries are assigned one.
                        if (_dsisToSystemMap.ContainsKey(battery.BatteryNumber))
                        {
                            battery.SystemIndex = _dsisToSystemMap[battery.BatteryNumber];
                        }
                    }
                }

                // Sorted by the 1-based firmware battery number, not by the system index.
                return batteries.OrderBy(t => t.BatteryNumber).ToList();
            }
            catch (Exception e)
            {
                _Logger.Error("Throws " + e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Get system battery real-time health information by system index
        /// </summary>
        /// <param name="systemIndex">System Index of battery</param>
        /// <returns>The battery health instance that represents the system health information.</returns>
        public BatteryHealth GetBatteryHealthInformation(int systemIndex)
        {
            try
            {
                // A system index with no entry in the map returns an InternalError result instead
                // of throwing.
                int? dsisIndex = SearchDsisIndex(systemIndex);

                if (dsisIndex.HasValue)
                {
                    return DSIS.GetBatteryHealthInformation(dsisIndex.Value);
                }
                else
                {
                    return new BatteryHealth() { Error = ErrorEnum.InternalError };
                }
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <summary>
        /// Get the battery units fail / safe detail information 
        /// </summary>
        /// <param name="systemIndex">System Index of battery</param>
        /// <returns>The battery property instance that represent the battery property html information</returns>
        public BatteryProperty GetBatteryProperty(int systemIndex)
        {
            try
            {
                int? dsisIndex = SearchDsisIndex(systemIndex);

                if (dsisIndex.HasValue)
                {
                    return DSIS.GetBatteryProperty(dsisIndex.Value);
                }
                else
                {
                    return new BatteryProperty() { Error = ErrorEnum.InternalError };
                }
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <param name="systemIndex">0-based index</param>
        public BatteryReport GetBatteryReport(int systemIndex)
        {
            try
            {
                // Only the mapping check uses the DSIS side; the report itself is queried by the
                // 0-based system index.
                if (!SearchDsisIndex(systemIndex).HasValue)
                {
                    // An unmapped index throws here, unlike the other index-based methods, which
                    // return InternalError.
                    throw new IndexOutOfRangeException("Invalid battery number");
                }

                return PlatformAPI.GetBatteryReport(systemIndex);
            }
            catch (Exception e)
            {
                _Logger.Error(string.Format("{0}: {1}: {2}", nameof(GetBatteryReport), systemIndex, e.Message), e);
                throw;
            }
        }

        public bool IsSystemPluggedIn()
        {
            try
            {
                return PlatformAPI.IsSystemPluggedIn();
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <summary>
        /// Enable/Disable Advanced Charging feature
        /// </summary>
        /// <returns>The ErrorEnum result of asserting the token</returns>
        public ErrorEnum EnableAdvancedCharge(bool enabled)
        {
            try
            {
                //
                // Set the SMBIOS token
                //
                uint tokenId = enabled ? 885u : 884u;
                return DSIS.AssertSmbiosToken(tokenId);
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <summary>
        /// Set advanced mode battery charge settings
        /// </summary>
        /// <param name="advancedChargeMode">Advanced charge settings</param>
        public ErrorEnum SetBatteryAdvancedChargeMode(AdvancedChargeMode advancedChargeMode)
        {
            try
            {
                return DSIS.SetBatteryAdvancedChargeMode(advancedChargeMode);
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <summary>
        /// Set battery charging mode by name
        /// </summary>
        /// <param name="mode">The new battery charging mode</param>
        /// <param name="systemIndex">0-based index of the battery of which to set the charge mode</param>
        public ErrorEnum SetBatteryChargingMode(BatteryChargeModeEnum mode, int systemIndex)
        {
            try
            {
                int? dsisIndex = SearchDsisIndex(systemIndex);

                if (dsisIndex.HasValue)
                {
                    return DSIS.SetBatteryChargingMode(mode, dsisIndex.Value);
                }
                else
                {
                    return ErrorEnum.InternalError;
                }
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <inhereitdoc />
        public ErrorEnum SetBatteryCustomChargingMode(int systemIndex, int startChargingLimit, int stopChargingLimit)
        {
            try
            {
                int? dsisIndex = SearchDsisIndex(systemIndex);

                if (dsisIndex.HasValue)
                {
                    // The limits go by reference, so DSIS may adjust them, but the adjusted values
                    // are not passed back to the caller.
                    return DSIS.SetBatteryCustomChargingMode(dsisIndex.Value, ref startChargingLimit, ref stopChargingLimit);
                }
                else
                {
                    return ErrorEnum.InternalError;
                }
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <inhereitdoc />
        public ThermalTables GetUsttInformation()
        {
            try
            {
                return DSIS.GetUsttInformation();
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <inhereitdoc />
        public ErrorEnum SetUsttInformation(ThermalModeEnum newValue, ThermalModeEnum AACvalue)
        {
            try
            {
                return DSIS.SetUsttInformation(newValue, AACvalue);
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <inhereitdoc />
        public PeakShift GetPeakShiftInformation()
        {
            try
            {
                return DSIS.GetPeakShiftInformation();
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <inhereitdoc />
        public ErrorEnum SetPeakShiftInformation(PeakShift newValue)
        {
            try
            {
                return DSIS.SetPeakShiftInformation(newValue);
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <inhereitdoc />
        public IList<ScreenTimeStatistic> GetScreenTimeStatistics(int durationInDays)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get feature information of keyboard illumination, such as available capacities and supported features
        /// </summary>
        /// <returns>KeyboardIlluminationFeatureInformation</returns>
        public KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation()
        {
            try
            {
                return DSIS.GetKeyboardIlluminationFeatureInformation();
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        /// <summary>
        /// Get current state of keyboard illumination
        /// </summary>
        /// <returns>KeyboardIlluminationCurrentState</returns>
        public KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState()
        {
            try
            {
                return DSIS.GetKeyboardIlluminationCurrentState();
            }
            catch (Exception e)
            {
                _Logger.Error("", e);
                throw;
            }
        }

        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Call this function to refresh the index map between system battery location which SMBIOS can offer, and the physical slot index which
        /// the DSIS interface calls. When these two index are successfully mapped, GetBatteryInfo is able to query the right battery information and 
        /// return it back to upper layer.
        /// It is necessary for the following reasons:
        ///   1. The battery physical slot index (starting from 1) can't not be directly translated into the system slot (Which should start from 0).
        ///   2. On some systems in such a configuration without a battery plugged in, the OS can't detect the battery although the dock battery is
        ///      physically plugged in. Therefore, one location index on the system batery aray become invalid.
        ///   3. There isn't such an SMBIOS table which can tell us the serial number mapping. The dock battery is considered as another battery in the
        ///      chassis battery array. 
        /// </summary>
        private void RefreshBatteryIndexMapping()
        {
            // The whole rebuild runs under the lock, and the map is cleared first, so a failure
            // part-way through leaves a partial or empty map with the retry flag set.
            lock (_mapLock)
            {
                try
                {
                    _dsisToSystemMap.Clear();

                    DSIS localDsis = DSIS;
                    IList<BatteryInformation> batteries = localDsis.GetAllBatteryInformation();
                    IList<string> systemSerialNumbers = PlatformAPI.GetAllBatteriesSerialNumbers();

                    _Logger.Info($"{nameof(RefreshBatteryIndexMapping)}: batteries: {batteries?.Count}, systemSerialNumbers: {systemSerialNumbers?.Count}");

                    if (batteries == null || systemSerialNumbers == null)
                    {
                        _Logger.Warn("RefreshBatteryIndexMapping: cannot create the mapping");
                        _isMapRefreshNeeded = true;
                        return;
                    }
                    else if (batteries.Count > systemSerialNumbers.Count && systemSerialNumbers.Count == 0)
                    {
                        // BIOS may indicate a battery is installed even when the OS reports none.
                        _Logger.Warn($"{nameof(RefreshBatteryIndexMapping)}: DSIS battery slot {batteries.Count}. Cannot find any batteries from OS");
                        _isMapRefreshNeeded = true;
                        return;
                    }
                    else if (batteries.Count == 1 && systemSerialNumbers.Count == 1)
                    {
                        // No dock or 2nd battery installed. The only battery is mapped directly.
                        _dsisToSystemMap[batteries[0].BatteryNumber] = 0;
                        _Logger.Info($"{nameof(RefreshBatteryIndexMapping)}: BatteryNumber: {batteries.FirstOrDefault()?.BatteryNumber}, SysIndex: 0.  1-1 mapping");
                    }
                    else
                    {
                        for (int systemIndex = 0; systemIndex < systemSerialNumbers.Count; systemIndex++)
                        {
                            // Empty OS serial numbers are skipped, so that system index stays
                            // unmapped and the index positions of the later batteries are kept.
                            if (systemSerialNumbers[systemIndex] != string.Empty)
                            {
                                // The firmware serial is parsed as hexadecimal and the OS serial
                                // as decimal, so "1A" matches "26". A serial that cannot be parsed
                                // throws, and the catch below sets the retry flag.
                                BatteryInformation battery = batteries.FirstOrDefault(batt => ulong.Parse(batt.SerialNumber, System.Globalization.NumberStyles.HexNumber) == ulong.Parse(systemSerialNumbers[systemIndex]));
                                if (battery != null)
                                {
                                    // If two OS entries match the same firmware battery, the later
                                    // system index wins.
                                    _dsisToSystemMap[battery.BatteryNumber] = systemIndex;
                                    _Logger.Info($"{nameof(RefreshBatteryIndexMapping)}: BatteryNumber: {battery.BatteryNumber}, SysIndex: {systemIndex}");
                                }
                            }
                        }
                    }

                    // Reached on the one-to-one path and the serial-matching path, even when the
                    // matching path mapped nothing.
                    _isMapRefreshNeeded = false;
                }
                catch (Exception e)
                {
                    _Logger.Error("RefreshBatteryIndexMapping " + e.Message, e);
                    _isMapRefreshNeeded = true;
                }
            }
        }

        /// <summary>
        /// This is a reverse lookup over the map values, so its cost grows with the map size. If
        /// values repeat, the first key in enumeration order is returned.
        /// </summary>
        private int? SearchDsisIndex(int systemIndex)
        {
            lock (_mapLock)
            {
                foreach (KeyValuePair<int, int> kvp in _dsisToSystemMap)
                {
                    if (kvp.Value == systemIndex)
                    {
                        return kvp.Key;
                    }
                }
                return null;
            }
        }

        #endregion // Private methods
    }
}
