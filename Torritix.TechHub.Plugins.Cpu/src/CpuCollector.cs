/*
 * Core of the CPU collector plugin: fields shared by the partial class files, small helpers and
 * OnStart, which sets up every part. OnStart resolves the Common Platform Services plugin into a
 * local that later steps capture, then builds the static-info retriever, the IPF client, the
 * performance counters, the OSSystemPerf counters and the power data, in that order. Each step
 * runs in its own try/catch, so a failing step is logged and the next still runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins
{
    [DtpPlugin(
        "{84f09267-20fc-4db2-9423-b47f13676b39}",
        "Cpu Collector Plugin",
        "Collect CPU static and dynamic information")]
    [PluginRequires(Id = "{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}", Version = "1.0.0.0")]
    public partial class CpuCollector : BaseCollectorPlugin
    {
        private const string Id = "{84f09267-20fc-4db2-9423-b47f13676b39}";
        private const string Name = "Cpu Collector Plugin";
        private const string LogId = "CpuColl";
        private const string Description = "Collect CPU static and dynamic information";
        internal const string ErrorMessage = "Failure during the collection of CPU information.";

        private ICpuStaticInfoRetriever _staticRetriever;

        private IIntelIpfClient _ipfClient;

        #region CPU dynamic performance - IPF and PHD

        private ICpuMmioTapp _mmioTappReader;

        private IMsrTapp _msrTappReader;

        /// <summary>
        /// Scale factors from the RAPL power-unit register, null until read; values multiplied by a
        /// null unit stay null.
        /// </summary>
        private float? _powerUnit;
        private float? _energyUnit;

        /// <summary>
        /// Grouped by SocketId to form the "Cpu_{n}" items of the power data.
        /// </summary>
        private IEnumerable<IProcessorAffinity> _allProcessorAffinities;
        #endregion

        #region OSSystemPerf

        private enum PerfCounterIndex
        {
            ProcessorQueueLength = 0,
            Threads = 1,
            Processes = 2,
            SystemUpTime = 3, // seconds

            //! WMI System.FormatType=Uint64 from the following performance counters leads to WMI type conversion issues
            FileReadBytesPerSec = 4,
            FileReadOperationsPerSec = 5,
            FileWriteBytesPerSec = 6,
            FileWriteOperationsPerSec = 7
        }

        private IPdhQuery _osPerfQuery;

        /// <summary>
        /// Holds only counters that were created; a missing key makes GetCounterValue return null.
        /// </summary>
        private readonly Dictionary<PerfCounterIndex, IPdhCounter> _counterMap = new();

        #endregion

        #region utilities

        /// <summary>
        /// Uses uint parsing, so "-1" and "_Total" are not integers.
        /// </summary>
        internal static bool IsInt(string str)
        {
            return uint.TryParse(str, out _);
        }

        internal static string TranslateCpuId(string id)
        {
            // Example: "CPU1" becomes "Cpu_1", matched case-insensitively; null or empty gives an
            // empty string.
            return String.IsNullOrEmpty(id) ? String.Empty : id.Replace("CPU", "Cpu_", StringComparison.OrdinalIgnoreCase);
        }

        private void OnStart_IpfClient(ICommonPlatformServices cps)
        {
            _ipfClient = cps?.GetIntelIpfClient();
        }

        private void ResetPowerUnit()
        {
            // Same unit computation as OnStart_CpuPowerData_Raw; _msrTappReader must be set.
            var energyStatus = _msrTappReader.RaplPowerUnit;

            _powerUnit = 1.0f / (1 << (int)energyStatus.PowerUnits);
            _energyUnit = 1.0f / (1 << (int)energyStatus.EnergyStatusUnits);
        }

        /// <summary>
        /// Same per-socket seeding as OnStart_CpuPowerData_Raw; Add throws if the socket is already
        /// present.
        /// </summary>
        private void InitializeKeyItems((ItemId, IGrouping<uint, IProcessorAffinity>) socket)
        {
            EnergyStatusData data = new EnergyStatusData();
            _socketEnergyStatusData.Add(socket.Item1, data);
            socket.Item2.First().Run(() => { Update(data); });
        }

        private T? GetCounterValue<T>(PerfCounterIndex index) where T : struct
        {
            try
            {
                // A read failure or a missing key is logged and returned as null.
                return _counterMap[index].ReadValue<T>();
            }
            catch (Exception e)
            {
                _log.Error($"failed to read value from counter '{index}': {e.Message}");
                return null;
            }
        }

        #endregion

        public CpuCollector(IAgent agent)
            : base(LogId)
        {
            // Nothing to do
        }

        public override void OnStart()
        {
            ICommonPlatformServices cps = null;

            // Order matters: cps is set by the first action and read by later ones, and _ipfClient
            // must exist before the dynamic and power steps.
            Action[] actions =
            {
                () =>
                {
                    IPluginManager pluginManager = _agent.PluginManager;
                    cps = pluginManager?.FindPluginsByType<ICommonPlatformServices>().FirstOrDefault();

                    if (cps is null)
                    {
                        _log.Error(ErrorMessage).Debug("The Common Platform Services plugin could not be resolved.");
                    }
                },
                () => { _staticRetriever = new CpuStaticInfoRetriever(_log, cps); },
                () => { OnStart_IpfClient(cps); },
                OnStart_CpuDynamicData,
                OnStart_OSSystemPerf,
                () => { OnStart_CpuPowerData(cps); }
            };

            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }
        }
    }
}
