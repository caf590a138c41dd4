using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

using sb = System.Text.StringBuilder;
using ss = System.String;
using b = System.Boolean;
using h = System.IntPtr;
using dw = System.UInt32;
using w = System.UInt16;
using i = System.Int32;
using sdw = System.Int32;
using ulong_ptr = System.UIntPtr;

namespace Torritix.Obviria.Interop;

public static class Kernel {
    /// <summary>
    /// Field order and sizes must match the native power status structure exactly: four single
    /// bytes, then two 32-bit integers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SystemPowerStatus {
        public ACLineStatus LineStatus;
        public BatteryFlag flgBattery;
        /// <summary>
        /// 0 to 100, or 255 when the percentage is unknown.
        /// </summary>
        public byte BatteryLifePercent;
        public byte Reserved1;
        /// <summary>
        /// Seconds of battery life remaining, or -1 when unknown.
        /// </summary>
        public i BatteryLifeTime;
        public i BatteryFullLifeTime;
    }

    /// <summary>
    /// Values combine as bits, so Directory | UnprivilegedCreate is 3.
    /// </summary>
    [Flags]
    public enum SymbolicLink : dw {
        File = 0,
        Directory = 1,
        UnprivilegedCreate = 2
    }

    public enum ACLineStatus : byte {
        Offline = 0,
        Online = 1,
        Unknown = 255
    }
    /// <summary>
    /// These values are single bits even without [Flags], so a charging battery at high level reads
    /// 9 (High | Charging), which matches no single member.
    /// </summary>
    public enum BatteryFlag : byte {
        High = 1,
        Low = 2,
        Critical = 4,
        Charging = 8,
        NoSystemBattery = 128,
        Unknown = 255
    }

    /// <summary>
    /// Generic rights occupy the top four bits of the access mask.
    /// </summary>
    [Flags]
    public enum EDesiredAccess : uint {
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000,
        GenericExecute = 0x20000000,
        GenericAll = 0x10000000,
    }

    [Flags]
    public enum EShareMode : uint {
        FileShareNone = 0x0,
        FileShareRead = 0x1,
        FileShareWrite = 0x2,
        FileShareDelete = 0x4,
    }

    public enum ECreationDisposition : uint {
        New = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5,
    }

    /// <summary>
    /// File attributes use the low bits and open flags use the high bits, so both can be combined:
    /// Normal | Overlapped is 0x40000080.
    /// </summary>
    [Flags]
    public enum EFlagsAndAttributes : uint {
        Readonly = 0x00000001,
        Hidden = 0x00000002,
        System = 0x00000004,
        Directory = 0x00000010,
        Archive = 0x00000020,
        Device = 0x00000040,
        Normal = 0x00000080,
        Temporary = 0x00000100,
        SparseFile = 0x00000200,
        ReparsePoint = 0x00000400,
        Compressed = 0x00000800,
        Offline = 0x00001000,
        NotContentIndexed = 0x00002000,
        Encrypted = 0x00004000,
        Write_Through = 0x80000000,
        Overlapped = 0x40000000,
        NoBuffering = 0x20000000,
        RandomAccess = 0x10000000,
        SequentialScan = 0x08000000,
        DeleteOnClose = 0x04000000,
        BackupSemantics = 0x02000000,
        PosixSemantics = 0x01000000,
        OpenReparsePoint = 0x00200000,
        OpenNoRecall = 0x00100000,
        FirstPipeInstance = 0x00080000
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern dw GetLastError();

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr OpenProcess(dw dwDesiredAccess, b bInheritHandle, dw dwProcessId);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern b GetNamedPipeClientProcessId(h ptrPipe, out dw dwClientProcessId);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool GetNamedPipeHandleState(h hNamedPipe, out dw lpState, out dw lpCurInstances, dw[] lpMaxCollectionCount, dw[] lpCollectDataTimeout, sb lpUserName, dw nMaxUserNameSize);

    /// <summary>
    /// On input the length is the buffer capacity in characters. On output it is the length needed
    /// or written.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern i GetCurrentPackageFullName(ref int packageFullNameLength, sb packageFullName);

    /// <summary>
    /// lpdwSize goes in as the buffer capacity and comes back as the number of characters written.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern b QueryFullProcessImageName(h hProcess, i dwFlags, sb lpExeName, ref i lpdwSize);

    [DllImport("kernel32.dll")]
    public static extern dw WTSGetActiveConsoleSessionId();

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool CloseHandle(h handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool GetSystemPowerStatus(out SystemPowerStatus sps);

    /// <summary>
    /// Failure returns INVALID_HANDLE_VALUE (-1), not zero.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern h CreateFile(ss lpFileName, EDesiredAccess dwDesiredAccess, EShareMode dwShareMode, h lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFlagsAndAttributes dwFlagsAndAttributes, h hTemplateFile);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern b DeviceIoControl(h hDevice, dw dwIoControlCode, h InBuffer, i nInBufferSize, h OutBuffer, i nOutBufferSize, out i pBytesReturned, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, SymbolicLink dwFlags);

    /// <summary>
    /// If the buffer is too small, the return value is the size required instead of the length
    /// copied. Zero means failure.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern uint GetFinalPathNameByHandle(h hFile, [MarshalAs(UnmanagedType.LPTStr)] sb lpszFilePath, uint cchFilePath, Global.FinalPathFlags dwFlags);
}
