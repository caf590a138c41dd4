namespace Torritix.UUE.VideoPlugin.Core;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

/// <summary>
/// ColorProfilewin32 is an Externally facing win32 dll.
/// </summary>
[ExcludeFromCodeCoverage]
[SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original Color Profile Application.")]
public static class ColorProfileWin32
{
    /// <summary>
    /// Determine if the platform supports the ColorProfile Application.
    /// </summary>
    /// <returns>1 if the platform is supported, otherwise 0.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern byte IsPlatformSupported();

    /// <summary>
    /// Start the ColorProfile Application.
    /// </summary>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void Start();

    /// <summary>
    /// Stop the ColorProfile Application.
    /// </summary>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void Stop();

    /// <summary>
    /// Get the current ColorProfile Status.
    /// </summary>
    /// <returns>DPCC status enumeration.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern DPCCStatus GetDPCCStatus();

    /// <summary>
    /// Gets the supported Displays.
    /// </summary>
    /// <param name="pMonitorInfo">Monitor Info reference.</param>
    /// <returns>1 if the display is supported, otherwise 0.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetSupportedDisplays(ref MonitorInfo pMonitorInfo);

    /// <summary>
    /// Gets the current HDR status of the display.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    /// <returns>HDR status.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetHDRStatusEx(int display_index);

    /// <summary>
    /// Flag the Win32 Dll for the Display index started by the UEM.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SelectDisplay(int display_index);

    /// <summary>
    /// Gets the Main Color Profile features supported by display.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    /// <returns>Enumeration defines main Color Profile feature sets.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetFeatures(int display_index);

    /// <summary>
    /// Get the Value of a VCP on a display.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    /// <param name="vcp">DDC/CIT code.</param>
    /// <param name="min">Minimum Value of the VCP.</param>
    /// <param name="max">Maximum Value of the VCP.</param>
    /// <param name="current">Current value of the VCP.</param>
    /// <returns>True means success, false means failure.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern bool GetVCPValue(int display_index, int vcp, ref int min, ref int max, ref int current);

    /// <summary>
    /// Gets the capabilities of the VCP on a display.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    /// <param name="vcp">DDC/CIT code.</param>
    /// <param name="buffer">Pointer to buffer that will be filled with the capabilities.</param>
    /// <param name="size">Size of buffer.</param>
    /// <returns> 1 means success, 0 means failure.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern bool GetVCPCaps(int display_index, int vcp, nint buffer, ref int size);

    /// <summary>
    /// Sets the VCP of the primary display.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    /// <param name="vcp">DDC/CIT code.</param>
    /// <param name="value">Value of the VCP.</param>
    /// <returns> 1 means success, 0 means failure.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern bool SetVCPValue(int display_index, int vcp, int value);

    /// <summary>
    /// Resets a Display to Factory Mode.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern bool Reset(int display_index);

    /// <summary>
    /// Resets a Display to Factory Mode.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern bool ResetAll(int display_index);

    /// <summary>
    /// Sets a Display to Off Mode.
    /// </summary>
    /// <param name="display_index">Displayed index.</param>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern bool SetModeOff(int display_index);

    /// <summary>
    /// Register the CSharpEventHandler with NativeAPI.
    /// PendingStandardChange = 101
    /// PendingExternalChange = 102
    /// CacheSaved = 103
    /// ExternalModeChanged = 104
    /// CacheUpdated = 105.
    /// </summary>
    /// <param name="handler">Event enumeration.</param>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void SetEventHandler(DpccEvtHandler handler);

    /// <summary>
    /// Deliver the Profile Root Folder to Native DLL.
    /// </summary>
    /// <param name="pathPtr">String Source.</param>
    /// <param name="size">Length of pathPtr.</param>
    /// <returns>bool.</returns>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern bool SetProfileFolder(nint pathPtr, int size);

    /// <summary>
    /// Search for new display.
    /// </summary>
    [DllImport("DPCC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void ReEnumerate();

    /// <summary>
    /// Delegate function to register the Event Handler.
    /// </summary>
    /// <param name="evt">Event Code.</param>
    public delegate void DpccEvtHandler(int evt);

    /// <summary>
    /// Enumeration of the Color Profile Status.
    /// </summary>
    public enum DPCCStatus
    {
        /// <summary>
        /// Not Ready.
        /// </summary>
        NOT_READY,

        /// <summary>
        /// Initializing.
        /// </summary>
        INITIALIZING,

        /// <summary>
        /// Ready.
        /// </summary>
        READY,

        /// <summary>
        /// Stopped.
        /// </summary>
        STOPPED,
    }

    /// <summary>
    /// Enumeration for Color Profile Features.
    /// </summary>
    [SuppressMessage("SonarLint", "S2344:S2344", Justification = "External Requirement")]
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original Win32 library.")]
    [SuppressMessage("SonarLint", "S6562", Justification = "External Requirement")]
    public enum FEATURE
    {
        /// <summary>
        /// Each value is a single bit, so the mask returned by GetFeatures can be tested with
        /// bitwise AND; new members must use an unused bit.
        /// </summary>
        MODES = 0x00000001,
        GAMMA = 0x00000004,
        WHITEPOINT = 0x00000008,
        BRIGHTNESS = 0x00000010,
        CONTRAST = 0x00000020,
        RGB = 0x00000040,
        SATURATION = 0x00000080,
        BLACK_LEVEL = 0x00000100,
        LBL_SCHEDULE = 0x00000200,
        HDR = 0x00000400,
        CALIBRATION = 0x00000800,
        LUT_CLIENT = 0x00001000,
    }

    /// <summary>
    /// Enumeration for DPCC Data Types.
    /// </summary>
    public enum DPCCDataType
    {
        /// <summary>
        /// Most values repeat the VCP codes below, for example BRIGHTNESS 0x10 and MODE 0xDC, while
        /// DISPLAY, HDR and APPSTATUS sit above 0xFF and cannot be one-byte VCP codes.
        /// </summary>
        UNKNOWN = 0x0000,
        BRIGHTNESS = 0x0010,
        CONTRAST = 0x0012,
        COLORTEMP = 0x0014,
        REDGAIN = 0x0016,
        GREENGAIN = 0x0018,
        BLUEGAIN = 0x001A,
        INPUT = 0x0060,
        MODE = 0x00DC,
        DISPLAY = 0x0100,
        HDR = 0x0101,
        APPSTATUS = 0x0102,
    }

    /// <summary>
    /// Codes passed as the vcp argument of GetVCPValue, SetVCPValue and GetVCPCaps; GAMMA,
    /// SATURATION and BLACK_LEVEL use values above 0xFF, outside the one-byte range of the other
    /// codes.
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
#pragma warning disable CA1008
    public enum VCP
#pragma warning restore CA1008
    {
        /// <summary>
        /// No member is zero, so default(VCP) is not a valid code, which is why CA1008 is
        /// suppressed.
        /// </summary>
        MODE = 0x00DC,
        BRIGHTNESS = 0x0010,
        CONTRAST = 0x0012,
        WHITE_POINT = 0x0014,
        RED_GAIN = 0x0016,
        GREEN_GAIN = 0x0018,
        BLUE_GAIN = 0x001A,
        GAMMA = 0x0100,
        SATURATION = 0x0101,
        BLACK_LEVEL = 0x0102,
    }

    /// <summary>
    /// Mode numbers as set through VCP.MODE; the panel enums below take their values from here so
    /// both views always agree numerically.
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
    public enum MODE
    {
        VIBRANT = 0,
        INTERNET = 1,
        PHOTO = 2,
        CINEMA = 3,
        HDVIDEO = 4,
        CUSTOM = 8,
        OFF = 10,
        MOVIE = 11,
        SPORTS = 12,
        ANIMATION = 13,
        COMFORTVIEW = 14,
        /// <summary>
        /// External monitor modes start at 20, which keeps them apart from internal panel modes 0
        /// to 14; the numbering has gaps such as 23, 25, 26 and 40.
        /// </summary>
        EXTERNALMONITOR_STANDARD = 20,
        EXTERNALMONITOR_MULTIMEDIA = 21,
        EXTERNALMONITOR_MOVIE = 22,
        EXTERNALMONITOR_GAME = 24,
        EXTERNALMONITOR_ADOBERGB = 27,
        EXTERNALMONITOR_ADOBERGB1 = 28,
        EXTERNALMONITOR_ADOBERGB2 = 29,
        EXTERNALMONITOR_XVMODE = 30,
        EXTERNALMONITOR_DICOM = 31,
        EXTERNALMONITOR_CALI = 32,
        EXTERNALMONITOR_SRGB = 33,
        EXTERNALMONITOR_5000K = 34,
        EXTERNALMONITOR_5700K = 35,
        EXTERNALMONITOR_WARM = 36,
        EXTERNALMONITOR_6500K = 37,
        EXTERNALMONITOR_7500K = 38,
        EXTERNALMONITOR_9300K = 39,
        EXTERNALMONITOR_10000K = 41,
        EXTERNALMONITOR_COMFORTVIEW = 42,
        EXTERNALMONITOR_HDR10 = 57,
        EXTERNALMONITOR_HLG = 58,
        EXTERNALMONITOR_CUSTOMER_COLOR = 59,
        EXTERNALMONITOR_CAL2 = 60,
        EXTERNALMONITOR_REC709 = 61,
        EXTERNALMONITOR_DCIP3 = 62,
        EXTERNALMONITOR_BT2020 = 63,
        EXTERNALMONITOR_CUSTOM2 = 64,
        EXTERNALMONITOR_CUSTOM3 = 65,
        EXTERNALMONITOR_CUSTOM1 = 66,
        EXTERNALMONITOR_PAPER = 67,
        EXTERNALMONITOR_NATIVE = 68,
    }

    /// <summary>
    /// Advanced colour mode ids the display DLL lists for the application presets. The DLL's own numbers are in no
    /// file here; these only keep the names apart, above the MODE range.
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
    public enum DEFAULTMODE
    {
        ARM_DEFAULT_MODE = 100,
        ARM_TRUE_COLOR,
        ARM_ADOBE_RGB,
        ARM_UHD_THX,
        ARM_COLORVIVID,
        ARM_OLED_VIVID,
    }

    /// <summary>
    /// Internal panel advanced mode ids (see DEFAULTMODE).
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
    public enum PANELMODE
    {
        ARM_INTERNALPANEL_DEFAULT_MODE = 120,
        ARM_INTERNALPANEL_TEXT,
        ARM_INTERNALPANEL_COLORACCURACY,
        ARM_INTERNALPANEL_CINEMA,
        ARM_INTERNALPANEL_MOVIE,
    }

    /// <summary>
    /// The 8-bit SDR and 10-bit HDR mode ids of monitors with both (see DEFAULTMODE).
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
    public enum BITDEPTHMODE
    {
        ARM_8BIT_SDR = 140,
        ARM_10BIT_HDR,
    }

    /// <summary>
    /// Subset of MODE for external monitors; every value is copied from MODE, so casting between
    /// the two keeps the number.
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
    public enum EXTERNALPANELMODE
    {
        // External Monitor Modes
        EXTERNALMONITOR_STANDARD = MODE.EXTERNALMONITOR_STANDARD,
        EXTERNALMONITOR_MULTIMEDIA = MODE.EXTERNALMONITOR_MULTIMEDIA,
        EXTERNALMONITOR_MOVIE = MODE.EXTERNALMONITOR_MOVIE,
        EXTERNALMONITOR_GAME = MODE.EXTERNALMONITOR_GAME,
        EXTERNALMONITOR_ADOBERGB = MODE.EXTERNALMONITOR_ADOBERGB,
        EXTERNALMONITOR_ADOBERGB1 = MODE.EXTERNALMONITOR_ADOBERGB1,
        EXTERNALMONITOR_ADOBERGB2 = MODE.EXTERNALMONITOR_ADOBERGB2,
        EXTERNALMONITOR_XVMODE = MODE.EXTERNALMONITOR_XVMODE,
        EXTERNALMONITOR_DICOM = MODE.EXTERNALMONITOR_DICOM,
        EXTERNALMONITOR_CALI = MODE.EXTERNALMONITOR_CALI,
        EXTERNALMONITOR_SRGB = MODE.EXTERNALMONITOR_SRGB,
        EXTERNALMONITOR_5000K = MODE.EXTERNALMONITOR_5000K,
        EXTERNALMONITOR_5700K = MODE.EXTERNALMONITOR_5700K,
        EXTERNALMONITOR_WARM = MODE.EXTERNALMONITOR_WARM,
        EXTERNALMONITOR_6500K = MODE.EXTERNALMONITOR_6500K,
        EXTERNALMONITOR_7500K = MODE.EXTERNALMONITOR_7500K,
        EXTERNALMONITOR_9300K = MODE.EXTERNALMONITOR_9300K,
        EXTERNALMONITOR_10000K = MODE.EXTERNALMONITOR_10000K,
        EXTERNALMONITOR_COMFORTVIEW = MODE.EXTERNALMONITOR_COMFORTVIEW,
        EXTERNALMONITOR_HDR10 = MODE.EXTERNALMONITOR_HDR10,
        EXTERNALMONITOR_HLG = MODE.EXTERNALMONITOR_HLG,
        EXTERNALMONITOR_CUSTOMER_COLOR = MODE.EXTERNALMONITOR_CUSTOMER_COLOR,
        EXTERNALMONITOR_CAL2 = MODE.EXTERNALMONITOR_CAL2,
        EXTERNALMONITOR_REC709 = MODE.EXTERNALMONITOR_REC709,
        EXTERNALMONITOR_DCIP3 = MODE.EXTERNALMONITOR_DCIP3,
        EXTERNALMONITOR_BT2020 = MODE.EXTERNALMONITOR_BT2020,
        EXTERNALMONITOR_CUSTOM2 = MODE.EXTERNALMONITOR_CUSTOM2,
        EXTERNALMONITOR_CUSTOM3 = MODE.EXTERNALMONITOR_CUSTOM3,
        EXTERNALMONITOR_CUSTOM1 = MODE.EXTERNALMONITOR_CUSTOM1,
        EXTERNALMONITOR_PAPER = MODE.EXTERNALMONITOR_PAPER,
        EXTERNALMONITOR_NATIVE = MODE.EXTERNALMONITOR_NATIVE,
    }

    /// <summary>
    /// Subset of MODE for internal panels, values 0 to 14 taken from MODE.
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
    public enum INTERNALPANELMODE
    {
        VIBRANT = MODE.VIBRANT,
        INTERNET = MODE.INTERNET,
        PHOTO = MODE.PHOTO,
        CINEMA = MODE.CINEMA,
        HDVIDEO = MODE.HDVIDEO,
        CUSTOM = MODE.CUSTOM,
        OFF = MODE.OFF,
        MOVIE = MODE.MOVIE,
        SPORTS = MODE.SPORTS,
        ANIMATION = MODE.ANIMATION,
        COMFORTVIEW = MODE.COMFORTVIEW,
    }

    /// <summary>
    /// Modes listed as unavailable while HDR is off.
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
    public enum HDROFF_UnsupportedModes
    {
        EXTERNALMONITOR_HDR10 = MODE.EXTERNALMONITOR_HDR10,
        EXTERNALMONITOR_HLG = MODE.EXTERNALMONITOR_HLG,
    }

    /// <summary>
    /// Modes listed as unavailable while HDR is on; HLG appears in both lists, so it is excluded
    /// whether HDR is on or off.
    /// </summary>
    [SuppressMessage("SonarLint", "S101", Justification = "This is a naming convention inherited from the original OSD DDC.")]
    public enum HDRON_UnsupportedModes
    {
        EXTERNALMONITOR_ADOBERGB1 = MODE.EXTERNALMONITOR_ADOBERGB1,
        EXTERNALMONITOR_ADOBERGB2 = MODE.EXTERNALMONITOR_ADOBERGB2,
        EXTERNALMONITOR_SRGB = MODE.EXTERNALMONITOR_SRGB,
        EXTERNALMONITOR_HLG = MODE.EXTERNALMONITOR_HLG,
        EXTERNALMONITOR_REC709 = MODE.EXTERNALMONITOR_REC709,
        EXTERNALMONITOR_DCIP3 = MODE.EXTERNALMONITOR_DCIP3,
        EXTERNALMONITOR_BT2020 = MODE.EXTERNALMONITOR_BT2020,
        EXTERNALMONITOR_NATIVE = MODE.EXTERNALMONITOR_NATIVE,
    }

#pragma warning disable S1104
    /// <summary>
    /// A struct to send back to C# that holds the number of monitors present as well as their friendly names.
    /// </summary>
    /// <remarks>
    /// Maximum supported displays is 8, hence the struct value of 8 here.
    /// </remarks>
    public struct MonitorInfo
    {
        /// <summary>
        /// Gets or sets count of how many monitors the native function found.
        /// </summary>
        [SuppressMessage("SonarLint", "S1104:S1104", Justification = "Naming convension inherited from Original Application.")]
        public int Count;

        /// <summary>
        /// Fixed at 8 entries so the marshaller copies an inline array matching the native layout;
        /// assign an array of exactly 8 before passing by ref, and read only the first Count
        /// entries.
        /// </summary>
        [SuppressMessage("SonarLint", "S1104:S1104", Justification = "Naming convension inherited from Original Application.")]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public MonitorName[] MonitorNameList;
    }

    /// <summary>
    /// One monitor name as a fixed 200-byte inline buffer; the encoding and terminator come from
    /// the native side, and the byte length must stay 200 to keep the struct layout.
    /// </summary>
    public struct MonitorName
    {
        /// <summary>
        /// Gets or sets name of the current monitor.
        /// </summary>
        [SuppressMessage("SonarLint", "S1104:S1104", Justification = "Naming convension inherited from Original Application.")]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
        public byte[] Name;
    }
#pragma warning restore S1104
}
