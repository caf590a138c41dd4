/*
 * Reads AMD GPU data through the ADL native library: driver version, adapter count and details,
 * BIOS version, temperature, fan speed, memory size, activity and overdrive parameters. The
 * constructor checks the signature of atiadlxx.dll in the system directory, resolves the native
 * delegates, then creates the ADL and ADL2 contexts; IsInitialized is true only when both
 * creations succeed. Each query method calls one or two AdlDelegator functions, traces the raw
 * results, and turns a failed status or a caught exception into null, 0 or false instead of
 * throwing. Dispose releases the contexts through ReleaseAdl, which relies on the flags and the
 * ADL2 context handle set during initialization.
 */
using AmdDisplayLibrary;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// ADL (AMD Display Library) wrapper
/// </summary>
public class AdlWrapper : DebugExProperty, IDisposable
{
    /// <summary>
    /// Static, so every instance shares one validator; InitializeAdl calls it before any native
    /// delegate is resolved.
    /// </summary>
    private static ISignatureValidator _signatureValidator = new SignatureValidatorPrivate();

    /// <summary>
    /// Private adapter that lets the static field hold the SignatureValidator helper behind the
    /// ISignatureValidator interface.
    /// </summary>
    private class SignatureValidatorPrivate : ISignatureValidator
    {
        public void Validate(string path)
        {
            // An exception thrown here reaches the catch in InitializeAdl, which leaves both
            // creation flags false, so IsInitialized reports failure.
            SignatureValidator.ValidateAnySignature(path);
        }
    }

    /// <summary>
    /// Logger
    /// </summary>
    private readonly IDtpLog _log;

    /// <summary>
    /// Indicates whether overdrive N (overdrive version >= 8) is supported
    /// </summary>
    private bool _overdriveNSupported;

    /// <summary>
    /// ADL2 context
    /// </summary>
    private IntPtr _adl2Context = IntPtr.Zero;

    /// <summary>
    /// Indicates the value of ADL_Main_Control_Create
    /// </summary>
    private bool _isAdCreated;

    /// <summary>
    /// Indicates the value of ADL2_Main_Control_Create
    /// </summary>
    private bool _isAd2Created;

    /// <summary>
    /// memory allocation function provided by the caller, adl_xx.dll will call this function
    /// </summary>
    /// <param name="size">the size of memory to allocate</param>
    /// <returns>the pointer to the allocated memory</returns>
    private USER_Main_Memory_Alloc_Func _memoryAllocate =
        (size) =>
        {
            // Memory allocation for AMD ADL adl_xx.dll
            return Marshal.AllocCoTaskMem(size);
        };

    public AdlWrapper(IDtpLog log)
        : base(log)
    {
        // The logger must be assigned before InitializeAdl runs, because initialization traces
        // every native call through it.
        _log = log;

        // InitializeAdl catches its own exceptions, so a failed setup does not make the
        // constructor throw; callers must check IsInitialized before relying on the query methods.
        InitializeAdl();

        if (!IsInitialized)
        {
            // This error entry is the only signal of a failed setup apart from IsInitialized.
            _log.Error("failed to initialize AMD's ADL library");
        }
    }

    /// <summary>
    /// Indicates whether ADL library has been initialized successfully
    /// </summary>
    public bool IsInitialized => _isAdCreated && _isAd2Created;

    /// <summary>
    /// Initializes the ADL library
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void InitializeAdl()
    {
        // The steps run in a fixed order: validate the DLL, resolve the delegates, create the ADL
        // context, then the ADL2 context. An exception at any step skips the remaining ones and
        // leaves later flags false.
        try
        {
            // Verify AMD ADL2 dll signature first
            _signatureValidator.Validate(Environment.SystemDirectory + @"\atiadlxx.dll");

            // Delegates must be resolved before any AdlDelegator function is invoked; every query
            // method below depends on this step having succeeded.
            AdlDelegator.ResolveDelegates();

            // The allocation delegate is handed to the library, which calls it for memory it
            // allocates; because it is held in an instance field, it stays reachable for as long
            // as this wrapper is.
            AdlStatus adlStatus = AdlDelegator.ADL_Main_Control_Create.Invoke(_memoryAllocate, 1);
            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Main_Control_Create)} returns {adlStatus}");
            _isAdCreated = AdlDelegator.IsSucceeded(adlStatus);
            if (!_isAdCreated)
            {
                // Without the first context the ADL2 context is never created, so _isAd2Created
                // stays false and IsInitialized is false.
                return;
            }

            // _adl2Context receives the handle that IsApu passes to ADL2_Display_DisplayInfo_Get
            // and that ReleaseAdl later destroys or frees.
            adlStatus = AdlDelegator.ADL2_Main_Control_Create.Invoke(_memoryAllocate, 1, out _adl2Context);
            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL2_Main_Control_Create)} returns {adlStatus}");
            // Overdrive support is probed before _isAd2Created is recorded and whatever the ADL2
            // status was; the result later decides whether ReleaseAdl calls
            // ADL2_Main_Control_Destroy.
            _overdriveNSupported = IsOverdriveNSupported();
            _isAd2Created = AdlDelegator.IsSucceeded(adlStatus);
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Debug("exception: " + e.Message);
        }
    }

    /// <summary>
    /// Releases the ADL library
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void ReleaseAdl()
    {
        try
        {
            // Each context is torn down only if its creation flag was set, so a partly failed
            // initialization releases only what was created.
            if (_isAdCreated)
            {
                AdlStatus adlStatus = AdlDelegator.ADL_Main_Control_Destroy.Invoke();

                _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Main_Control_Destroy)} returns {adlStatus}");
            }

            if (_isAd2Created)
            {
                // ADL2_Main_Control_Destroy is called only when overdrive N was detected during
                // initialization; otherwise the handle goes straight to FreeCoTaskMem below.
                if (_overdriveNSupported)
                {
                    AdlStatus adlStatus = AdlDelegator.ADL2_Main_Control_Destroy.Invoke(_adl2Context);

                    _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL2_Main_Control_Destroy)} returns {adlStatus}");
                }

                // Skipped when ADL2 creation left the handle at zero.
                if (_adl2Context != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(_adl2Context);
                }
            }
        }
        catch (Exception e)
        {
            // Exceptions during release are logged and swallowed, so Dispose does not throw from
            // here.
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }
    }

    /// <summary>
    /// Gets the driver version
    /// </summary>
    /// <returns>the driver version; null if failed to retrieve it from driver</returns>
    public string? GetDriverVersion()
    {
        // Stays null unless the native status is a success; on failure the returned struct is only
        // traced.
        string? driverVersion = null;

        try
        {
            AdlStatus adlStatus = AdlDelegator.ADL_Graphics_Versions_Get.Invoke(out ADLVersionsInfo adlVersionsInfo);

            // The driver version field is traced even when the call fails, so the log can show a
            // value from an unsuccessful call.
            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Graphics_Versions_Get)} returns {adlStatus}, {AdlDelegator.Name(() => adlVersionsInfo.DriverVersion)}: {adlVersionsInfo.DriverVersion}");

            if (AdlDelegator.IsSucceeded(adlStatus))
            {
                driverVersion = adlVersionsInfo.DriverVersion;
            }
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }

        return driverVersion;
    }

    /// <summary>
    /// Gets the number of adapters
    /// </summary>
    /// <returns>the gotten number of adapters</returns>
    public int GetNumberOfAdapters()
    {
        try
        {
            int numberOfAdapters = 0;
            // The count starts at 0 and is passed by ref, so the trace shows 0 if the native side
            // leaves it untouched.
            AdlStatus adlStatus = AdlDelegator.ADL_Adapter_NumberOfAdapters_Get.Invoke(ref numberOfAdapters);

            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Adapter_NumberOfAdapters_Get)} returns {adlStatus}, {AdlDelegator.Name(() => numberOfAdapters)}: {numberOfAdapters}");

            // A failed status and an exception both map to 0, so a caller cannot tell a failed
            // query from a machine with no AMD adapters.
            return AdlDelegator.IsSucceeded(adlStatus) ? numberOfAdapters : 0;
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
            return 0;
        }
    }

    /// <summary>
    /// Determines if the adapter is an apu or a discrete gpu.
    /// </summary>
    /// <returns>true if the adapter is an apu, otherwise false</returns>
    public bool IsApu()
    {
        // Declared outside the try so the display loop below can still run after the native call
        // throws.
        int numDisplays = 0;
        IntPtr displayInfoArray = IntPtr.Zero;

        try
        {
            // Only adapter 0 is inspected, so the answer reflects the first adapter as seen
            // through the ADL2 context.
            const int adapterIndex = 0;
            const int forceDetect = 1;
            AdlStatus adlStatus = AdlDelegator.ADL2_Display_DisplayInfo_Get.Invoke(_adl2Context, adapterIndex, ref numDisplays, out displayInfoArray, forceDetect);
            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL2_Display_DisplayInfo_Get)} returns {adlStatus}, displayAmount: {numDisplays}, forceDetect: {forceDetect}");

            // A failed status returns false at once; only an exception falls through to the loop
            // with whatever count and pointer were set.
            if (!AdlDelegator.IsSucceeded(adlStatus))
            {
                _log.Trace("Cannot retrieve display info. Assume it is a discrete gpu.");
                return false;
            }
        }
        catch (Exception e)
        {
            // An exception here is only traced, not treated as a discrete gpu; the loop below
            // still runs and decides.
            _log.Trace($"exception at {AdlDelegator.Name(() => AdlDelegator.ADL2_Display_DisplayInfo_Get)}; " + e.Message);
        }

        // Zero or negative counts are raised to 1 so the first entry is still read; if no buffer
        // came back, that read yields null or throws, and both cases end in the catch below
        // returning false.
        if (numDisplays <= 0)
        {
            numDisplays = 1; // Get display info at least once
            _log.Trace("Set displayAmount to 1 to retrieve display info at least once");
        }

        for (int i = 0; i < numDisplays; i++)
        {
            try
            {
                // Entry i sits at the base pointer plus i times the marshalled ADLDisplayInfo
                // size; if the struct were 100 bytes, entry 2 would start 200 bytes past the base.
                // ToInt64 keeps the address arithmetic in 64 bits.
                ADLDisplayInfo displayInfo = (ADLDisplayInfo?)Marshal.PtrToStructure(new IntPtr(displayInfoArray.ToInt64() + i * Marshal.SizeOf(typeof(ADLDisplayInfo))), typeof(ADLDisplayInfo))
                    ?? throw new DtpException("buffer is marshalled into a null ADLDisplayInfo instance");
                _log.Trace(
                    $"{nameof(displayInfo.DisplayID.DisplayLogicalIndex)} = {displayInfo.DisplayID.DisplayLogicalIndex}," +
                    $" {nameof(displayInfo.DisplayID.DisplayPhysicalIndex)} = {displayInfo.DisplayID.DisplayPhysicalIndex}," +
                    $" {nameof(displayInfo.DisplayID.DisplayLogicalAdapterIndex)} = {displayInfo.DisplayID.DisplayLogicalAdapterIndex}," +
                    $" {nameof(displayInfo.DisplayID.DisplayPhysicalAdapterIndex)} = {displayInfo.DisplayID.DisplayPhysicalAdapterIndex}," +
                    $" {nameof(displayInfo.DisplayControllerIndex)} = {displayInfo.DisplayControllerIndex}," +
                    $" {nameof(displayInfo.DisplayName)} = {displayInfo.DisplayName}," +
                    $" {nameof(displayInfo.DisplayManufacturerName)} = {displayInfo.DisplayManufacturerName}," +
                    $" {nameof(displayInfo.DisplayType)} = {displayInfo.DisplayType}," +
                    $" {nameof(displayInfo.DisplayOutputType)} = {displayInfo.DisplayOutputType}," +
                    $" {nameof(displayInfo.DisplayConnector)} = {displayInfo.DisplayConnector}," +
                    $" {nameof(displayInfo.DisplayInfoMask)} = 0x{displayInfo.DisplayInfoMask:X}," +
                    $" {nameof(displayInfo.DisplayInfoValue)} = 0x{displayInfo.DisplayInfoValue:X}");

                // Bit 0x10000, the flag the traces call MannerSupportedNStretch1Gpu, must be set
                // in both DisplayInfoMask and DisplayInfoValue. With mask 0x10000 and value 0 the
                // AND is 0 and the adapter is judged discrete; with both at 0x10000 the loop moves
                // on to the next display, so a single display lacking the bit decides false.
                if ((displayInfo.DisplayInfoMask & displayInfo.DisplayInfoValue & 0x10000) == 0)
                {
                    _log.Trace("MannerSupportedNStretch1Gpu is specified. It's a discrete gpu.");
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any marshalling error, including a null structure, is reported as a discrete gpu
                // rather than rethrown.
                _log.Trace("Cannot retrieve display info. Assume it is a discrete gpu. Exception: " + e.Message);
                return false;
            }
        }

        // Reached only when every examined display entry had the bit set in both mask and value.
        _log.Trace("MannerSupportedNStretch1Gpu is not specified on any DisplayInfo. It's a apu.");
        return true;
    }

    /// <summary>
    /// Determines if an adapter is active
    /// </summary>
    /// <param name="adapterIndex">specified adapter index</param>
    /// <returns>true if the specified adapter is active, otherwise false</returns>
    public bool IsAdapterActive(int adapterIndex)
    {
        try
        {
            int adlActive = 0;

            // True requires both a success status and adlActive equal to exactly 1; any other
            // value, such as 0, counts as inactive.
            return AdlDelegator.IsSucceeded(AdlDelegator.ADL_Adapter_Active_Get.Invoke(adapterIndex, ref adlActive)) && adlActive == 1;
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Determines if overdrive N is supported
    /// </summary>
    /// <returns>true if overdrive N is supported, otherwise false</returns>
    public bool IsOverdriveNSupported()
    {
        try
        {
            // Queries adapter 0 only, through the ADL rather than the ADL2 entry point, so no
            // context handle is passed.
            AdlStatus adlStatus = AdlDelegator.ADL_Overdrive_Caps.Invoke(0, out int supported, out int enabled, out int overdriveVersion);

            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Overdrive_Caps)} returns {adlStatus}, {nameof(supported)}: {supported}, {nameof(enabled)}: {enabled}, {nameof(overdriveVersion)}: {overdriveVersion}");

            // The status is traced but not checked; the result rests only on overdriveVersion, so
            // 7 gives false and 8 gives true.
            return overdriveVersion >= 8;
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Gets the Amd VGA BIOS version for specified adapter
    /// </summary>
    /// <param name="adapterIndex">the specified adapter index</param>
    /// <returns>the gotten BIOS version; null means the version is not gotten</returns>
    public string? GetBiosVersion(int adapterIndex)
    {
        string? version = null;

        try
        {
            ADLBiosInfo adlBiosInfo = new ADLBiosInfo();

            // version stays null unless the native status is a success.
            if (AdlDelegator.IsSucceeded(AdlDelegator.ADL_Adapter_VideoBiosInfo_Get.Invoke(adapterIndex, ref adlBiosInfo)))
            {
                version = adlBiosInfo.Version;
            }
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }

        return version;
    }

    /// <summary>
    /// Gets the Amd adapter temperature in Celsius
    /// </summary>
    /// <param name="adapterIndex">specified adapter index</param>
    /// <returns>the gotten temperature (in Celsius), null if not able to get it</returns>
    public float? GetTemperature(int adapterIndex)
    {
        float? temperature = null;

        try
        {
            // Size is set to the marshalled size of the struct before it is passed by ref to the
            // native call.
            ADLTemperature adlTemperature = new ADLTemperature
            {
                Size = Marshal.SizeOf(typeof(ADLTemperature))
            };

            _log.Trace($"sizeof({nameof(ADLTemperature)}): {Marshal.SizeOf(typeof(ADLTemperature))}");

            AdlStatus adlStatus = AdlDelegator.ADL_Overdrive5_Temperature_Get.Invoke(adapterIndex, 0, ref adlTemperature);

            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Overdrive5_Temperature_Get)} returns {adlStatus}, temperature: {adlTemperature.Temperature}");

            if (AdlDelegator.IsSucceeded(adlStatus))
            {
                // The raw reading is scaled by 0.001, so a value of 45000 becomes 45.0 degrees
                // Celsius.
                temperature = adlTemperature.Temperature * 0.001f;
            }
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }

        return temperature;
    }

    /// <summary>
    /// Gets the Amd fan speed as a percentage.
    /// </summary>
    /// <param name="adapterIndex">specified adapter index</param>
    /// <returns>the gotten fan speed percentage; null means the percentage is not gotten</returns>
    public float? GetFanPercentage(int adapterIndex)
    {
        // Speed type codes written into ADLFanSpeedValue.SpeedType: 1 requests a percentage and 2
        // requests RPM; the conversion below branches on the same values.
        const int speedTypePercent = 1;
        const int speedTypeRpm = 2;
        float? percentage = null;

        try
        {
            ADLFanSpeedInfo adlFanInfo = new ADLFanSpeedInfo
            {
                Size = Marshal.SizeOf(typeof(ADLFanSpeedInfo))
            };
            _log.Trace($"sizeof({nameof(ADLFanSpeedInfo)}): {Marshal.SizeOf(typeof(ADLFanSpeedInfo))}");

            AdlStatus adlStatus = AdlDelegator.ADL_Overdrive5_FanSpeedInfo_Get.Invoke(adapterIndex, 0, ref adlFanInfo);

            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Overdrive5_FanSpeedInfo_Get)} returns {adlStatus}");
            _log.Trace($"{AdlDelegator.Name(() => adlFanInfo.Flags)}: {adlFanInfo.Flags}");
            _log.Trace($"{AdlDelegator.Name(() => adlFanInfo.MaxRPM)}: {adlFanInfo.MaxRPM}, {AdlDelegator.Name(() => adlFanInfo.MinRPM)}: {adlFanInfo.MinRPM}");
            _log.Trace($"{AdlDelegator.Name(() => adlFanInfo.MaxPercent)}: {adlFanInfo.MaxPercent}, {AdlDelegator.Name(() => adlFanInfo.MinPercent)}: {adlFanInfo.MinPercent}");

            if (!AdlDelegator.IsSucceeded(adlStatus))
            {
                return percentage;
            }

            // If both RPM limits or both percent limits are zero, no speed is read and null is
            // returned.
            if ((adlFanInfo.MaxRPM == 0 && adlFanInfo.MinRPM == 0) ||
                (adlFanInfo.MaxPercent == 0 && adlFanInfo.MinPercent == 0))
            {
                return percentage;
            }

            // Bit 0x1 of Flags selects the percent type; without it the speed is requested in RPM
            // and converted to a percentage below.
            ADLFanSpeedValue fanSpeedValue = new ADLFanSpeedValue
            {
                SpeedType = (adlFanInfo.Flags & 0x1) == 0x1 ? speedTypePercent : speedTypeRpm
            };

            adlStatus = AdlDelegator.ADL_Overdrive5_FanSpeed_Get.Invoke(adapterIndex, 0, ref fanSpeedValue);

            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Overdrive5_FanSpeed_Get)} returns {adlStatus}, {AdlDelegator.Name(() => fanSpeedValue.SpeedType)}: {fanSpeedValue.SpeedType}, {fanSpeedValue.FanSpeed}");

            if (AdlDelegator.IsSucceeded(adlStatus))
            {
                // RPM readings are clamped to the range 0..MaxRPM and divided by MaxRPM: 1500 of
                // 3000 gives 50, and 3600 of 3000 is clamped to 3000 and gives 100.
                percentage = (fanSpeedValue.SpeedType == speedTypePercent)
                    ? fanSpeedValue.FanSpeed // if speed type PERCENT, then the value already is a percentage
                    : ((fanSpeedValue.FanSpeed > adlFanInfo.MaxRPM) ? adlFanInfo.MaxRPM : ((fanSpeedValue.FanSpeed < 0) ? 0 : fanSpeedValue.FanSpeed)) * 100f / adlFanInfo.MaxRPM;
            }
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }

        return percentage;
    }

    /// <summary>
    /// Gets the Amd adapter framebuffer memory size in MB
    /// </summary>
    /// <param name="adapterIndex">specified adapter index</param>
    /// <returns>the gotten Amd adapter framebuffer memory size in MB, null if not able to get it</returns>
    public ulong? GetFramebufferMB(int adapterIndex)
    {
        ulong? framebufferMB = null;

        try
        {
            ADLMemoryInfo adlMemoryInfo = new ADLMemoryInfo();
            AdlStatus adlStatus = AdlDelegator.ADL_Adapter_MemoryInfo_Get.Invoke(adapterIndex, ref adlMemoryInfo);

            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Adapter_MemoryInfo_Get)} returns {adlStatus}");
            _log.Trace($"{AdlDelegator.Name(() => adlMemoryInfo.MemorySize)}: {adlMemoryInfo.MemorySize}");
            _log.Trace($"{AdlDelegator.Name(() => adlMemoryInfo.MemoryBandwidth)}: {adlMemoryInfo.MemoryBandwidth}");
            _log.Trace("MemoryType: " + adlMemoryInfo.MemoryType);

            if (AdlDelegator.IsSucceeded(adlStatus))
            {
                // MemorySize is cast to ulong and divided by 1024 twice, treating it as bytes:
                // 4294967296 becomes 4096 MB, and integer division drops any remainder below 1 MB.
                framebufferMB = (ulong)adlMemoryInfo.MemorySize / 1024 / 1024;
            }
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }

        return framebufferMB;
    }

    /// <summary>
    /// Gets the Amd adapter ADL performance management activity.
    /// </summary>
    /// <param name="adapterIndex">specified adapter index</param>
    /// <returns>the gotten Amd adapter ADL performance management activity, null if not able to get it</returns>
    public ADLPMActivity? GetActivity(int adapterIndex)
    {
        ADLPMActivity? adlpmActivity = null;

        try
        {
            ADLPMActivity adlPMActivity = new ADLPMActivity();
            AdlStatus adlStatus = AdlDelegator.ADL_Overdrive5_CurrentActivity_Get.Invoke(adapterIndex, ref adlPMActivity);

            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Overdrive5_CurrentActivity_Get)} returns {adlStatus}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.Size)}: {adlPMActivity.Size}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.EngineClock)}: {adlPMActivity.EngineClock}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.MemoryClock)}: {adlPMActivity.MemoryClock}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.Vddc)}: {adlPMActivity.Vddc}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.ActivityPercent)}: {adlPMActivity.ActivityPercent}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.CurrentPerformanceLevel)}: {adlPMActivity.CurrentPerformanceLevel}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.CurrentBusSpeed)}: {adlPMActivity.CurrentBusSpeed}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.CurrentBusLanes)}: {adlPMActivity.CurrentBusLanes}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.MaximumBusLanes)}: {adlPMActivity.MaximumBusLanes}");
            _log.Trace($"{AdlDelegator.Name(() => adlPMActivity.Reserved)}: {adlPMActivity.Reserved}");

            // A successful call is still rejected when ActivityPercent lies outside 0..100, so
            // callers only receive readings in that range.
            if (AdlDelegator.IsSucceeded(adlStatus) && (adlPMActivity.ActivityPercent >= 0) && (adlPMActivity.ActivityPercent <= 100))
            {
                adlpmActivity = adlPMActivity;
            }
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }

        return adlpmActivity;
    }

    /// <summary>
    /// Gets the information of adapters
    /// </summary>
    /// <param name="numberOfAdapters">specidied number of adapters</param>
    /// <returns>the information of adapters; null for failure on getting them.</returns>
    public ADLAdapterInfoArray? GetAdapterInfoArray(int numberOfAdapters)
    {
        ADLAdapterInfoArray adlAdapterInfoArray = new ADLAdapterInfoArray();

        // Allocate native buffer to make ADL calls in case caller may live in a runtime with GC
        IntPtr buffer = IntPtr.Zero;
        AdlStatus adlStatus = AdlStatus.Err;

        try
        {
            // The marshalled size of the whole struct sets both the native buffer size and the
            // size argument passed to ADL_Adapter_AdapterInfo_Get.
            int size = Marshal.SizeOf(typeof(ADLAdapterInfoArray));
            buffer = Marshal.AllocCoTaskMem(size); // Try to allocate memory for initializing instance
            // Copies the freshly constructed struct into the native buffer before the call; false
            // means no earlier contents of the buffer are freed first.
            Marshal.StructureToPtr(adlAdapterInfoArray, buffer, false);
            adlStatus = AdlDelegator.ADL_Adapter_AdapterInfo_Get.Invoke(buffer, size);
            _log.Trace($"{AdlDelegator.Name(() => AdlDelegator.ADL_Adapter_AdapterInfo_Get)} returns {adlStatus}, buffer size: {size}");

            // Marshals the filled buffer back into a managed copy before the finally block frees
            // the native memory.
            adlAdapterInfoArray = (ADLAdapterInfoArray?)Marshal.PtrToStructure(buffer, adlAdapterInfoArray.GetType())
                ?? throw new DtpException("buffer is marshalled into a null ADLAdapterInfoArray instance");

            // The loop count comes from a fresh GetNumberOfAdapters call, which overwrites the
            // value passed in.
            numberOfAdapters = GetNumberOfAdapters();
            for (int i = 0; i < numberOfAdapters; i++)
            {
                _log.Trace($"Adapter info, index: {i}");
                _log.Trace($"AdapterIndex: {adlAdapterInfoArray.ADLAdapterInfo[i].AdapterIndex}, Udid: {adlAdapterInfoArray.ADLAdapterInfo[i].Udid}");
                _log.Trace($"BusNumber: {adlAdapterInfoArray.ADLAdapterInfo[i].BusNumber}, DriverNumber: {adlAdapterInfoArray.ADLAdapterInfo[i].DriverNumber}, FunctionNumber: {adlAdapterInfoArray.ADLAdapterInfo[i].FunctionNumber}, VendorID: {adlAdapterInfoArray.ADLAdapterInfo[i].VendorID}");
                _log.Trace($"AdapterName: {adlAdapterInfoArray.ADLAdapterInfo[i].AdapterName}, DisplayName: {adlAdapterInfoArray.ADLAdapterInfo[i].DisplayName}, Present: {adlAdapterInfoArray.ADLAdapterInfo[i].Present}, Exist: {adlAdapterInfoArray.ADLAdapterInfo[i].Exist}");
                _log.Trace("DriverPath: " + adlAdapterInfoArray.ADLAdapterInfo[i].DriverPath);
                _log.Trace("DriverPathExt: " + adlAdapterInfoArray.ADLAdapterInfo[i].DriverPathExt);
                _log.Trace("PNPString: " + adlAdapterInfoArray.ADLAdapterInfo[i].PnpString);
            }
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }
        finally
        {
            // The buffer is freed on every path, including after an exception; the zero check
            // covers an exception thrown before allocation completed.
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(buffer); // Release the native buffer
            }
        }

        // The result depends only on the ADL status, so null means the native call failed or was
        // never reached.
        return AdlDelegator.IsSucceeded(adlStatus) ? adlAdapterInfoArray : null;
    }

    /// <summary>
    /// Gets the overdrive parameters
    /// </summary>
    /// <param name="adapterIndex">specified adapter id</param>
    /// <returns>the gotten overdrive parameters; null for failure to get them</returns>
    public ADLODParameters? GetParameters(int adapterIndex)
    {
        ADLODParameters? adlodParameters = null;

        try
        {
            // All fields are traced before the status is checked, so the log can show values from
            // a failed call.
            AdlStatus adlStatus = AdlDelegator.ADL_Overdrive5_ODParameters_Get.Invoke(adapterIndex, out ADLODParameters adlOdParameters);
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.Size)}: {adlOdParameters.Size}");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.NumberOfPerformanceLevels)}: {adlOdParameters.NumberOfPerformanceLevels}");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.ActivityReportingSupported)}: {adlOdParameters.ActivityReportingSupported}");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.DiscretePerformanceLevels)}: {adlOdParameters.DiscretePerformanceLevels}");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.EngineClock.Max)}: {adlOdParameters.EngineClock.Max} 10KHz");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.EngineClock.Min)}: {adlOdParameters.EngineClock.Min} 10KHz");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.EngineClock.Step)}: {adlOdParameters.EngineClock.Step} 10KHz");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.MemoryClock.Max)}: {adlOdParameters.MemoryClock.Max} 10KHz");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.MemoryClock.Min)}: {adlOdParameters.MemoryClock.Min} 10KHz");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.MemoryClock.Step)}: {adlOdParameters.MemoryClock.Step} 10KHz");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.Vddc.Max)}: {adlOdParameters.Vddc.Max} 10KHz");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.Vddc.Min)}: {adlOdParameters.Vddc.Min} 10KHz");
            _log.Trace($"{AdlDelegator.Name(() => adlOdParameters.Vddc.Step)}: {adlOdParameters.Vddc.Step} 10KHz");

            if (!AdlDelegator.IsSucceeded(adlStatus))
            {
                return adlodParameters;
            }

            if (AdlDelegator.IsSucceeded(adlStatus))
            {
                // On success each range is multiplied by 10; for the clocks this moves from the 10
                // kHz units shown in the traces above to kHz, so an EngineClock.Max of 110000
                // becomes 1100000.
                adlOdParameters.EngineClock.Max *= 10;
                adlOdParameters.EngineClock.Min *= 10;
                adlOdParameters.EngineClock.Step *= 10;
                adlOdParameters.MemoryClock.Max *= 10;
                adlOdParameters.MemoryClock.Min *= 10;
                adlOdParameters.MemoryClock.Step *= 10;
                adlOdParameters.Vddc.Max *= 10;
                adlOdParameters.Vddc.Min *= 10;
                adlOdParameters.Vddc.Step *= 10;

                adlodParameters = adlOdParameters;
            }
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + e.Message);
        }

        return adlodParameters;
    }

    /// <summary>
    /// implementation of IDisposable.Dispose
    /// </summary>
    public void Dispose()
    {
        // Only the native contexts are released here; the creation flags and the context handle
        // keep their values.
        ReleaseAdl();
    }
}
