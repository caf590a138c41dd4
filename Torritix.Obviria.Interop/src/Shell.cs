using System.Runtime.InteropServices;

namespace Torritix.Obviria.Interop;

/// <summary>shlwapi path helpers.</summary>
public static class Shell
{
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "PathIsURLW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool PathIsURL(string path);
}
