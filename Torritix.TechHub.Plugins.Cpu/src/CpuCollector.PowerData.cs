/*
 * Reports per-socket CPU power data by combining IPF values from the "Platform.SOC.Power" domain
 * with MSR and MMIO register reads. At start, OnStart_CpuPowerData obtains the register readers,
 * derives _powerUnit and _energyUnit from the RAPL power-unit register and stores a first energy
 * reading per socket in _socketEnergyStatusData. Each dynamic collection reads the energy counters
 * again, and RateCalculator turns the change since the previous reading into a per-second value.
 * Sockets are the "Cpu_{SocketId}" groups of _allProcessorAffinities, and their register reads run
 * inside the Run of the socket's first processor affinity. Static collection prefers IPF values
 * and fills only the gaps from MSR.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Datatypes;
using System;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Plugins.CommonPlatformServices.Utilities;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Method and logic for CPU power data
    /// </summary>
    public partial class CpuCollector
    {
        /// <summary>
        /// Turns successive readings of a growing counter into a rate per second: setting 120.0 two
        /// seconds after 100.0 gives Rate 10.0. The first assignment leaves Rate unchanged because
        /// no earlier time exists, and a decrease or a null value sets Rate to null.
        /// </summary>
        public class RateCalculator
        {
            private float? _value;
            private DateTime? _timestamp;

            public float? Value
            {
                private get => _value;
                set
                {
                    var now = DateTime.Now;
                    // Elapsed is null on the first call because _timestamp is null; a zero or
                    // negative interval leaves Rate as it was.
                    var elapsedSeconds = (float?)(now - _timestamp)?.TotalSeconds;
                    if (elapsedSeconds is > 0)
                    {
                        var inc = value - _value;
                        Rate = inc >= 0 ? inc / elapsedSeconds : null;
                    }

                    _value = value;
                    _timestamp = now;
                }
            }

            public virtual float? Rate { get; private set; }
        }

        /// <summary>
        /// One calculator per energy counter of a socket; the instance must live across collections
        /// because each rate depends on the previous reading.
        /// </summary>
        public class EnergyStatusData
        {
            public RateCalculator PlatformEnergy = new();
            public RateCalculator IACorePower = new();
            public RateCalculator GTCorePower = new();
            public RateCalculator PackagePower = new();
        }

        // Path examples:  "Platform.SOC.Power.PSys";
        private const string IpfSocPowerDomain = "Platform.SOC.Power";

        /// <summary>
        /// Keyed by socket item id such as "Cpu_0"; entries are created at start or by the first
        /// collection that sees the socket.
        /// </summary>
        private readonly Dictionary<ItemId, EnergyStatusData> _socketEnergyStatusData = new();

        /// <summary>
        /// Each pair maps a flag of the CorePerfLimitReasons register to the reported reason; list
        /// order is the order in which active reasons are added.
        /// </summary>
        private readonly List<(CpuDynamicPowerData.Types.CorePerfLimitReason, Func<CorePerfLimitReasons, bool>)> _cplrEnums = new()
        {
            (CpuDynamicPowerData.Types.CorePerfLimitReason.Prochot, x => x.PochotStatus),
            (CpuDynamicPowerData.Types.CorePerfLimitReason.Thermal, x => x.ThermalStatus),
            (CpuDynamicPowerData.Types.CorePerfLimitReason.PackageLevelPowerLimitingPl1, x => x.PackageLevelPowerLimitingPL1Status),
            (CpuDynamicPowerData.Types.CorePerfLimitReason.PackageLevelPowerLimitingPl2, x => x.PackageLevelPowerLimitingPL2Status),
            (CpuDynamicPowerData.Types.CorePerfLimitReason.CorePowerLimiting, x => x.CorePowerLimitingStatus),
            (CpuDynamicPowerData.Types.CorePerfLimitReason.VrThermAlert, x => x.VRThermAlertStatus),
            (CpuDynamicPowerData.Types.CorePerfLimitReason.MaxTurboLimit, x => x.MaxTurboLimitStatus),
            (CpuDynamicPowerData.Types.CorePerfLimitReason.ElectricalDesignPoint, x => x.ElectricalDesignPointStatus),
            (CpuDynamicPowerData.Types.CorePerfLimitReason.TurboTransitionAttenuation, x => x.TurboTransitionAttenuationStatus)
        };

        /// <summary>
        /// Example: "PL1.Limit" becomes "Platform.SOC.Power.PL1.Limit".
        /// </summary>
        private string Path(string name)
        {
            return $"{IpfSocPowerDomain}.{name}";
        }

        /// <summary>
        /// Any exception from the read is logged and turned into null, so callers treat a failed
        /// read like a missing value.
        /// </summary>
        private T? GetValue<T>(Func<T> func) where T : struct
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error(("failed to read MMIO/register"));
                _log.Debug(ex.Message);
                return null;
            }
        }

        #region POWER - IPF

        /// <summary>
        /// Only logs, at Trace level, which IPF power properties exist; nothing is stored.
        /// </summary>
        private void OnStart_CpuPowerData_Ipf()
        {
            if (_ipfClient is null)
            {
                return;
            }

            string domain = IpfSocPowerDomain;

            try
            {
                var data = _ipfClient.GetProperties(domain);
                var lines = new List<string> { $"data items supported at domain '{domain}':" };
                lines.AddRange(from kvp in data
                               let path = kvp.Key
                               let type = kvp.Value
                               select $"  {path}: {type}");

                _log.Trace(String.Join(Environment.NewLine, lines));
            }
            catch (Exception ex)
            {
                _log.Error($"failed to query IPF information at domain '{domain}':")
                    .Debug(ex);
            }
        }

        #endregion

        #region POWER - MSR registers

        private void OnStart_CpuPowerData_Raw(ICommonPlatformServices cps)
        {
            // Either reader may be missing; later code checks each for null before use.
            _mmioTappReader = cps?.GetTapp<ICpuMmioTapp>();
            if (_mmioTappReader is null)
            {
                _log.Error("failed to obtain MMIO reader");
            }

            _msrTappReader = cps?.GetTapp<IMsrTapp>();
            if (_msrTappReader is null)
            {
                _log.Error("failed to obtain MSR reader");
            }

            _allProcessorAffinities = ProcessorAffinity.GetAllProcessorAffinities(_log);

            // goingTo names the step in progress, so the error log tells which of the two steps
            // failed.
            string goingTo = null;
            try
            {
                goingTo = "read the units of power/ energy";
                _allProcessorAffinities.FirstOrDefault()?.Run(() =>
                {
                    var raplPowerUnit = _msrTappReader.RaplPowerUnit;

                    // Each unit is 1 / 2^n of the register field, e.g. PowerUnits 3 gives 0.125.
                    // If this step fails both units stay null, and every value scaled by them
                    // becomes null.
                    _powerUnit = 1.0f / (1 << (int)raplPowerUnit.PowerUnits);
                    _energyUnit = 1.0f / (1 << (int)raplPowerUnit.EnergyStatusUnits);
                });

                goingTo = "read the initial energy status";
                // Reading every socket once gives its RateCalculators a previous value, so the
                // first collection can already report rates; Add throws if a socket key is already
                // present.
                _allProcessorAffinities
                    .GroupBy(p => p.SocketId)
                    .Select(sk => (new ItemId($"Cpu_{sk.Key}"), sk)).ToList()
                    .ForEach(socket =>
                    {
                        EnergyStatusData data = new EnergyStatusData();
                        _socketEnergyStatusData.Add(socket.Item1, data);
                        socket.Item2.First().Run(() => { Update(data); });
                    });
            }
            catch (Exception e)
            {
                _log.Error($"failed to {goingTo}");
                _log.Debug(e.Message);
            }
        }

        #endregion

        private void OnStart_CpuPowerData(ICommonPlatformServices cps)
        {
            OnStart_CpuPowerData_Ipf();

            OnStart_CpuPowerData_Raw(cps);
        }

        private void Update(EnergyStatusData data)
        {
            if (_msrTappReader is null)
            {
                return;
            }

            // A failed read or a null unit gives null, which RateCalculator turns into a null
            // Rate.
            data.PlatformEnergy.Value = GetValue(() => _msrTappReader.PlatformEnergyCounter) * _energyUnit;
            data.IACorePower.Value = GetValue(() => _msrTappReader.Pp0EnergyStatus) * _energyUnit;
            data.GTCorePower.Value = GetValue(() => _msrTappReader.Pp1EnergyStatus) * _energyUnit;
            data.PackagePower.Value = GetValue(() => _msrTappReader.PkgEnergyStatus) * _energyUnit;
        }

        private bool? GetPowerLimitEnabledState(string data)
        {
            // Only the exact strings "Enabled" and "Disabled" are recognized; null or other text
            // gives null, so the MMIO or MSR fallback can still fill the value.
            return data switch
            {
                "Enabled" => true,
                "Disabled" => false,
                _ => null,
            };
        }

        public IEnumerable<(ItemId, CpuDynamicPowerData)> GetCpuDynamicPowerData(ItemId itemId)
        {
            // make sure we can read the cpu power information
            List<(ItemId SocketItemdId, uint SocketId, CpuDynamicPowerData msg, IProcessorAffinity[] processors)>
                cpuList = _allProcessorAffinities.GroupBy(p => p.SocketId)
                    .Select(socket => (new ItemId($"Cpu_{socket.Key}"), socket))
                    .Where(i => itemId.IsAll || itemId == i.Item1)
                    .Select(i => (i.Item1, i.Item2.Key, new CpuDynamicPowerData(), i.Item2.ToArray())).ToList();

            // IPF values go only on socket 0's message. When itemId excludes socket 0,
            // FirstOrDefault returns the default tuple (null, 0, null, null) and this block is
            // skipped.
            var expected = cpuList.FirstOrDefault(socket => socket.SocketId == 0);
            if (expected != (null, 0u, null, null))
            {
                // add common data items to each CpuDynamicPowerData
                CpuDynamicPowerData msg = expected.msg;
                // IPF readings are divided by 1000; a missing client or value leaves the field
                // null for the register fallback below.
                msg.PackagePower = _ipfClient?.GetValue<uint>(Path("PSys"), true, _log)/1000f;
                msg.IACorePower = _ipfClient?.GetValue<uint>(Path("IA"), true, _log)/1000f;
                msg.GTCorePower = _ipfClient?.GetValue<uint>(Path("IntegratedGfx"), true, _log)/1000f;
                msg.PackagePowerLimit1 = _ipfClient?.GetValue<uint>(Path("PL1.Limit"), true, _log)/1000f;
                msg.PackagePowerLimit2 = _ipfClient?.GetValue<uint>(Path("PL2.Limit"), true, _log)/1000f;
                msg.PackagePowerLimit1Enabled = GetPowerLimitEnabledState(_ipfClient?.GetString(Path("PL1.Enable"), true, _log));
                msg.PackagePowerLimit2Enabled = GetPowerLimitEnabledState(_ipfClient?.GetString(Path("PL2.Enable"), true, _log));
            }

            foreach ((ItemId socketItemId, uint _, CpuDynamicPowerData msg, IProcessorAffinity[] processors) in cpuList)
            {
                // A socket not seen at start gets a fresh EnergyStatusData here, so its rates stay
                // null until the next collection.
                if (!_socketEnergyStatusData.TryGetValue(socketItemId, out var data))
                {
                    data = new EnergyStatusData();
                    _socketEnergyStatusData.Add(socketItemId, data);
                }

                processors[0].Run(() =>
                {
                    if (_msrTappReader is not null)
                    {
                        CorePerfLimitReasons? cplr = GetValue(() => _msrTappReader.CorePerfLimitReasons);
                        if (cplr.HasValue)
                        {
                            // Active flags are added in _cplrEnums order; e.g. Thermal and PL1
                            // active give [Thermal, PackageLevelPowerLimitingPl1].
                            msg.CorePerfLimitReasons.AddRange(_cplrEnums
                                .Where(i => i.Item2(cplr.Value))
                                .Select(i => i.Item1));

                            msg.BelowMaximumEfficiencyFrequency = cplr.Value.MaximumEfficiencyFrequencyStatus;
                        }
                    }

                    // PlatformPower always comes from the MSR rate, while IA, GT and package power
                    // keep socket 0's IPF reading and otherwise take the rate.
                    Update(data);

                    msg.PlatformPower = data.PlatformEnergy.Rate;
                    msg.IACorePower ??= data.IACorePower.Rate;
                    msg.GTCorePower ??= data.GTCorePower.Rate;
                    msg.PackagePower ??= data.PackagePower.Rate;

                    if (_mmioTappReader is not null)
                    {
                        var configurableTDPLevel1 = GetValue(() => _mmioTappReader.ConfigurableTDPLevel1);
                        if (configurableTDPLevel1.HasValue)
                        {
                            var d1 = configurableTDPLevel1.Value;
                            // A zero minimum or maximum is reported as null; the ratio is
                            // multiplied by 100, so ratio 24 gives 2400 MHz.
                            msg.MinimumPackagePowerLevel1 =
                                d1.MinimumPackagePower == 0 ? null : d1.MinimumPackagePower * _powerUnit;
                            msg.MaximumPackagePowerLevel1 =
                                d1.MaximumPackagePower == 0 ? null : d1.MaximumPackagePower * _powerUnit;
                            msg.ConfigurableTdpLevel1 = d1.PackageDtp * _powerUnit;
                            msg.TdpRatioLevel1InMHz = d1.DtpRatio * 100;
                        }

                        var configurableTDPLevel2 = GetValue(() => _mmioTappReader.ConfigurableTDPLevel2);
                        if (configurableTDPLevel2.HasValue)
                        {
                            var d2 = configurableTDPLevel2.Value;
                            msg.MinimumPackagePowerLevel2 =
                                d2.MinimumPackagePower == 0 ? null : d2.MinimumPackagePower * _powerUnit;
                            msg.MaximumPackagePowerLevel2 =
                                d2.MaximumPackagePower == 0 ? null : d2.MaximumPackagePower * _powerUnit;
                            msg.ConfigurableTdpLevel2 = d2.PackageDtp * _powerUnit;
                            msg.TdpRatioLevel2InMHz = d2.DtpRatio * 100;
                        }

                        var pl = GetValue(() => _mmioTappReader.PackagePowerLimit);
                        if (pl.HasValue)
                        {
                            var ppl = pl.Value;
                            // MMIO limits and enable states fill only fields IPF left empty.
                            if (!msg.PackagePowerLimit1.HasValue)
                            {
                                msg.PackagePowerLimit1 = ppl.PackagePowerLimit1 * _powerUnit;
                            }

                            if (!msg.PackagePowerLimit2.HasValue)
                            {
                                msg.PackagePowerLimit2 = ppl.PackagePowerLimit2 * _powerUnit;
                            }

                            msg.PackagePowerLimit1Enabled ??= ppl.PackagePowerLimit1Enabled;
                            msg.PackagePowerLimit2Enabled ??= ppl.PackagePowerLimit2Enabled;
                        }
                    }
                });
            }

            // ToList runs the pipeline now; the Run callbacks above have already filled each
            // message.
            return cpuList
                .Select(cpu => (cpu.SocketItemdId, cpu.msg)).ToList();
        }

        [CollectionMethodAttribute]
        private List<CollectionDatatypeItem<CpuDynamicPowerData>> CollectDynamicPowerData(ItemId itemId, CancellationToken _)
        {
            var data = GetCpuDynamicPowerData(itemId);
            // A specific id matching no socket throws; an "all" request with no sockets returns an
            // empty list.
            if (itemId.IsSpecific && !data.Any())
            {
                throw new ArgumentOutOfRangeException($"{itemId}");
            }

            return data.Select(i => new CollectionDatatypeItem<CpuDynamicPowerData>(i.Item2, i.Item1, DateTimeOffset.UtcNow)).ToList();
        }

        public IEnumerable<(ItemId, CpuStaticPowerData)> GetCpuStaticPowerData(ItemId itemId)
        {
            // Throws only when both sources are missing; with one missing, that source is skipped
            // and logged.
            if (_msrTappReader is null && _ipfClient is null)
            {
                throw new InvalidOperationException("capability for IPF and MSR read is not available");
            }

            return _allProcessorAffinities
                .GroupBy(p => p.SocketId)
                .Select(socket => (new ItemId($"Cpu_{socket.Key}"), socket))
                .Where(socket => itemId.IsAll || itemId == socket.Item1)
                .Select(socket =>
                {
                    var msg = new CpuStaticPowerData();
                    socket.Item2.First().Run(() =>
                    {
                        // PL1
                        if (_ipfClient is not null)
                        {
                            msg.PackagePowerLimit1 = _ipfClient.GetValue<uint>(Path("PL1.Limit"), true, _log)/1000f;
                            msg.PackagePowerLimit2 = _ipfClient.GetValue<uint>(Path("PL2.Limit"), true, _log)/1000f;
                            msg.PackagePowerLimit4 = _ipfClient.GetValue<uint>(Path("PL4.Limit"), true, _log)/1000f;
                            msg.PackagePowerLimit1Enabled = GetPowerLimitEnabledState(_ipfClient.GetString(Path("PL1.Enable"), true, _log));
                            msg.PackagePowerLimit2Enabled = GetPowerLimitEnabledState(_ipfClient.GetString(Path("PL2.Enable"), true, _log));
                        }
                        else
                        {
                            _log.Debug($"CpuStaticPowerData: Capability for IPF read is not available");
                        }

                        // When IPF supplied all five values, the MSR read is skipped.
                        if (msg is {
                            PackagePowerLimit1: not null, 
                            PackagePowerLimit2: not null, 
                            PackagePowerLimit4: not null,
                            PackagePowerLimit1Enabled: not null,                        
                            PackagePowerLimit2Enabled: not null})
                            return;

                        if (_msrTappReader is null)
                        {
                            _log.Debug($"CpuStaticPowerData: Capability for MSR read is not available");
                            return;
                        }

                        var packagePowerLimit1Data = GetValue(() => _msrTappReader.PkgPowerLimit);
                        if (packagePowerLimit1Data.HasValue)
                        {
                            var msrData = packagePowerLimit1Data!.Value;

                            // The ??= keeps IPF values and fills only empty fields from the MSR
                            // register, scaled by _powerUnit.
                            msg.PackagePowerLimit1 ??= msrData.PackagePowerLimit1 * _powerUnit;
                            msg.PackagePowerLimit2 ??= msrData.PackagePowerLimit2 * _powerUnit;

                            msg.PackagePowerLimit1Enabled ??= msrData.PackagePowerLimit1Enabled;
                            msg.PackagePowerLimit2Enabled ??= msrData.PackagePowerLimit2Enabled;
                        }
                        else
                        {
                            _log.Debug($"CpuStaticPowerData: PackagePowerLimit data is not available");
                        }

                        // PL4 falls back to VrCurrentConfig.Pl4Value times 0.125, so 800 gives
                        // 100; a failed read leaves it null.
                        msg.PackagePowerLimit4 ??= GetValue(() => _msrTappReader.VrCurrentConfig.Pl4Value) * .125f;

                        return;
                    });
                    // msg is filled inside Run before it is returned, and the closing ToList does
                    // this for every socket before the method returns.
                    return (socket.Item1, msg);
                }).ToList();
        }
        [CollectionMethodAttribute]
        private List<CollectionDatatypeItem<CpuStaticPowerData>> CollectStaticPowerData(ItemId itemId, CancellationToken _)
        {
            var datatypeInstances = GetCpuStaticPowerData(itemId);

            if (itemId.IsSpecific && !datatypeInstances.Any())
            {
                throw new ArgumentOutOfRangeException($"{itemId}");
            }

            return datatypeInstances.Select(i => new CollectionDatatypeItem<CpuStaticPowerData>(i.Item2, i.Item1, DateTimeOffset.UtcNow)).ToList();
        }

    }
}
