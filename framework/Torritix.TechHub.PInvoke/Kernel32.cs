using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.TechHub.PInvoke;

/// <summary>Flags of LoadLibraryEx.</summary>
public enum LoadLibraryFlags : uint
{
    LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008,
    LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800
}

/// <summary>kernel32.dll (and its K32 psapi exports).</summary>
public static class Kernel32
{
    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool K32EnumDeviceDrivers([Out] nint[]? lpImageBase, uint cb, out uint lpcbNeeded);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern uint K32GetDeviceDriverBaseName(nint imageBase, StringBuilder lpBaseName, uint nSize);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern uint K32GetDeviceDriverFileName(nint imageBase, StringBuilder lpFilename, uint nSize);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern nint LoadLibraryEx(string lpFileName, nint hFile, uint dwFlags);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
    public static extern nint GetProcAddress(nint hModule, string procName);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool FreeLibrary(nint hModule);
}
