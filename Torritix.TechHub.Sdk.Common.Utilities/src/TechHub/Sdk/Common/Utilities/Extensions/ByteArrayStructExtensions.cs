using System.Runtime.InteropServices;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class ByteArrayStructExtensions
{
    /// <summary>
    /// Reads a T from the marshalled bytes starting at offset; the bytes after it are ignored.
    /// </summary>
    public static T BytesToStruct<T>(this byte[] bytes, int offset) where T : struct
    {
        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        using (new Disposable(() => handle.Free()))
        {
            return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject() + offset);
        }
    }
}
