// Stands in for the debugger engine (dbgeng.dll) COM interfaces: real interop declarations of the members the
// BSOD retriever calls. _VtblGapN_M members hold the vtable slots of the methods nobody calls.
using System.Runtime.InteropServices;

namespace Torritix.TechHub.Sdk.Common.Utilities.DebuggerEngine.Helper;

[ComImport, Guid("27fe5639-8407-4f47-8364-ee118fb08ac8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDebugClient
{
    void _VtblGap1_16(); // AttachKernel ... SetProcessOptions

    void OpenDumpFile([In, MarshalAs(UnmanagedType.LPStr)] string dumpFile);

    void _VtblGap2_14(); // WriteDumpFile ... GetOutputCallbacks

    void SetOutputCallbacks([In, MarshalAs(UnmanagedType.Interface)] IDebugOutputCallbacks callbacks);
}

[ComImport, Guid("5182e668-105e-416e-ad92-24ef800424ba"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDebugControl
{
    void _VtblGap1_63(); // GetInterrupt ... CoerceValues

    void Execute([In] int outputControl, [In, MarshalAs(UnmanagedType.LPStr)] string command, [In] int flags);

    void _VtblGap2_26(); // ExecuteCommandFile ... SetExceptionFilterSecondCommand

    void WaitForEvent([In] int flags, [In] int timeout);
}

[ComImport, Guid("4bf58045-d654-4c40-b0af-683090f356dc"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDebugOutputCallbacks
{
    void Output([In] int mask, [In, MarshalAs(UnmanagedType.LPStr)] string text);
}
