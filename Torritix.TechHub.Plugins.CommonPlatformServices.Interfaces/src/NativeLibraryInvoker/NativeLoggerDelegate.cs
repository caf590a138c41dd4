using System.Runtime.InteropServices;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.NativeLibraryInvoker;

/// <summary>
/// The log callback a native library calls with one line of text (const char*).
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
public delegate void NativeLoggerDelegate(string message);
