/*
 * Discovers AMD GPUs and keeps one wrapper per GPU in a static list, whose info objects GpuInfo
 * exposes. Initialize stores the logger and mode, then enumerates ADLX GPUs first. Unless limited
 * to ADLX, it then adds legacy ADL adapters on bus numbers not already covered. Bus number is the
 * deduplication key across both sources, so a GPU seen by ADLX is not added again through ADL. Any
 * exception during discovery empties the list and logs the message, so callers see either the full
 * set or none.
 */
namespace AmdCommonLibrary;

internal static class LibManager
{
    /// <summary>
    /// A tuner's position in this list is its index, since the index is taken from Count just
    /// before the Add.
    /// </summary>
    private static readonly List<IGpuTuner> _gpuTuners = [];
    private static Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog _log;
    private static bool _onlyInitGpuWithADLX = false;

    /// <summary>
    /// Builds a new array on each read; it is empty until Initialize has run.
    /// </summary>
    public static GpuInfo[] GpuInfo => [.. _gpuTuners.Select(g => g.Info)];
    public static void Initialize(Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog log, bool onlyInitGpuWithADLX = false)
    {
        _log = log;
        _gpuTuners.Clear();
        _onlyInitGpuWithADLX = onlyInitGpuWithADLX;
        InitGpuTuners();
    }

    private static void InitGpuTuners()
    {
        _gpuTuners.Clear();

        void InitAmd()
        {
            var adlxLibrary = new AMDDeviceLibraryExtra.Library();
            if (adlxLibrary.Initialize() == true && adlxLibrary.GetGPUs(out var gpuList) == AMDDeviceLibraryExtra.ADLXResults.ADLX_OK)
            {
                for (uint gpuIndex = gpuList.Begin(); gpuIndex < gpuList.End(); gpuIndex++)
                {
                    if (gpuList.At(gpuIndex, out var gpu) == AMDDeviceLibraryExtra.ADLXResults.ADLX_OK)
                    {
                        // A handle is kept only if its bus number is readable, not yet in the
                        // list, and its type query succeeds; the type value itself is not used.
                        if (gpu.PhysicalLocation(out var busNumber, out _, out _) == AMDDeviceLibraryExtra.ADLXResults.ADLX_OK && !_gpuTuners.Exists(g => g.Info.BusNumber == busNumber) && gpu.Type(out var gpuType) == AMDDeviceLibraryExtra.ADLXResults.ADLX_OK)
                        {
                            // The accepted handle and the library go to the tuner and are not
                            // disposed here.
                            _gpuTuners.Add(new AmdGpuTunerX(adlxLibrary, gpu, _gpuTuners.Count, _log));
                        }
                        else
                        {
                            // Rejected handles are released right away.
                            gpu.Dispose();
                            gpu = null;
                        }
                    }
                }
                gpuList.Dispose();
                gpuList = null;
            }

            // Skips the legacy ADL pass when ADLX alone was requested.
            if (_onlyInitGpuWithADLX) { return; }

            var adlLibrary = new AMDDisplayLibrary.Library();
            if (adlLibrary.Initialize() == true && adlLibrary.Adapter_AdapterInfo_Get(out var adapterInfos) == AMDDisplayLibrary.ADLResults.ADL_SUCCESS)
            {
                foreach (var adapter in adapterInfos)
                {
                    // The adapter must exist, report vendorId 1002, and sit on a new bus; because
                    // the list grows in this loop, a second ADL entry for the same bus is also
                    // dropped.
                    if (adapter.exist == true && adapter.vendorId == 1002 && _gpuTuners.Exists(g => g.Info.BusNumber == adapter.busNumber) == false)
                    {
                        // Only adapters whose ASIC family flags include discrete are considered.
                        if (adlLibrary.Adapter_ASICFamilyType_Get(adapter.adapterIndex, out var supports, out _) == AMDDisplayLibrary.ADLResults.ADL_SUCCESS && supports.HasFlag(AMDDisplayLibrary.ASICType.ASIC_DISCRETE))
                        {
                            if (adlLibrary.Overdrive_Caps(adapter.adapterIndex, out _, out _, out var adlOdLevel) == AMDDisplayLibrary.ADLResults.ADL_SUCCESS)
                            {
                                // Overdrive levels other than 7 and 8 add no tuner.
                                switch (adlOdLevel)
                                {
                                    case 7:
                                        {
                                            _gpuTuners.Add(new AmdGpuTuner7(adlLibrary, adapter, _gpuTuners.Count, _log));
                                            break;
                                        }
                                    case 8:
                                        {
                                            _gpuTuners.Add(new AmdGpuTuner8(adlLibrary, adapter, _gpuTuners.Count, _log));
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }
        }

        try
        {
            InitAmd();
        }
        catch (Exception e)
        {
            // Clearing drops any tuners added before the failure.
            _gpuTuners.Clear();
            _log.Error("InitGpuTuners: An exception occurred: " + e.Message);
        }
    }

    /// <summary>
    /// The info object is built in the field initializer, so GPU data is read when the tuner is
    /// constructed; the index and handles are only stored.
    /// </summary>
    private sealed class AmdGpuTuner7(AMDDisplayLibrary.Library lib, AMDDisplayLibrary.AdapterInfo adapter, int gpuIndex, Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog log) : IGpuTuner
    {
        private readonly AMDDisplayLibrary.Library _lib = lib;
        private readonly AMDDisplayLibrary.AdapterInfo _adapter = adapter;
        private readonly int _gpuIndex = gpuIndex;
        private readonly AmdGpuInfo7 _info = new(lib, adapter, log);

        public GpuInfo Info => this._info;
    }
    private sealed class AmdGpuTuner8(AMDDisplayLibrary.Library lib, AMDDisplayLibrary.AdapterInfo adapter, int gpuIndex, Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog log) : IGpuTuner
    {
        private readonly AMDDisplayLibrary.Library _lib = lib;
        private readonly AMDDisplayLibrary.AdapterInfo _adapter = adapter;
        private readonly int _gpuIndex = gpuIndex;
        private readonly AmdGpuInfo8 _info = new(lib, adapter, log);

        public GpuInfo Info => this._info;
    }
    private sealed class AmdGpuTunerX(AMDDeviceLibraryExtra.Library lib, AMDDeviceLibraryExtra.ADLXGPU gpu, int gpuIndex, Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog log) : IGpuTuner
    {
        private readonly AMDDeviceLibraryExtra.Library _lib = lib;
        private readonly AMDDeviceLibraryExtra.ADLXGPU _gpu = gpu;
        private readonly int _gpuIndex = gpuIndex;
        private readonly AmdGpuInfoX _info = new(lib, gpu, log);

        public GpuInfo Info => this._info;
    }

    /// <summary>
    /// Info is the only member the manager reads from a tuner.
    /// </summary>
    private interface IGpuTuner
    {
        GpuInfo Info { get; }
    }
}
